using System.Text;

namespace Norvinia.Media
{
    /// <summary>
    /// Matches a specified word in an input stream 
    /// </summary>
    public class WMatch
    {
        private byte[] _wtm;    //wanted match
        private int _actualPos; //actual position
        private int _pats;      //patterns counter

        /// <summary>
        /// Constructor accept stream for matching
        /// </summary>
        /// <param name="mFor">stream</param>
        public WMatch (string mFor)
        {
            this._wtm = this.GetBytes (mFor);
        }

        /// <summary>
        /// Constructor accept stream for matching
        /// </summary>
        /// <param name="mFor">stream</param>
        public WMatch (byte[] mFor)
        {
            _wtm = mFor;
        }
        /// <summary>
        /// Get string as array of bytes - UTF8 format
        /// </summary>
        /// <param name="toConv"></param>
        /// <returns></returns>
        private byte[] GetBytes (string toConv)
        {
            return new UTF8Encoding ().GetBytes (toConv);
        }
        /// <summary>
        /// Returns the length of the stream 
        /// </summary>
        /// <returns></returns>
        public int GetLength ()
        {
            return this._wtm.Length;
        }

        /// <summary>
        /// Check if the byte matches the predefined word
        /// </summary>
        /// <param name="check"></param>
        /// <returns></returns>
        public bool CheckNextByte (byte check)
        {
            if (check == this._wtm [this._actualPos])
            {
                this._actualPos = this._actualPos + 1;
                if (this._actualPos >= this._wtm.Length)
                {
                    this._actualPos = 0;
                    this._pats = this._pats + 1;
                    return true;
                }
            }
            else
            {
                this._actualPos = global::Protocol.ByteSequenceMatcher.FallbackIndex (this._wtm, this._actualPos, check);
            }
            return false;
        }
    }
}
