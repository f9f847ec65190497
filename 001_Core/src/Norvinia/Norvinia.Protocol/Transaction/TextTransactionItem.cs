/*
 * Holds one text frame in a TextFrameContent and converts it both ways. FromString splits a frame
 * into five header fields and a semicolon-separated data section of ID[index]:value atoms, and
 * ToStringPlainText rebuilds the same layout. The verb string and the trnType enum are linked
 * through GetTextTransactionItemTypeFromText and SetTextTransactionItemType. A lock-guarded list
 * of pending transaction IDs, sub-transaction counters and opaque reference slots let callers
 * track the work a transaction fans out into. The copy constructor carries routing, callbacks and
 * references from one item to a new one, either sharing the source content or building a
 * reply-shaped copy.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Collections.Generic;
using Norvinia.Diagnostics;
using Norvinia.Conversions;

namespace Norvinia.Protocol.Transaction
{
    /// <summary>
    /// Elementary system transaction, that exists within a transaction, processed between entities. 
    /// </summary>
    public class TextTransactionItem
    {
        public delegate void TextTrnCompletionHandler (object sender, TextTransactionItem TTi, object ctx); // callback for transaction complete
        /// <summary>
        /// Stored here and handed to derived items by _copySomeFromPrev; nothing in this class
        /// invokes it.
        /// </summary>
        protected TextTrnCompletionHandler _completionHandler = null;

        /// <summary>
        /// Starts at -1 until SetWorkQueueId assigns a queue; it is copied into derived items and
        /// written into the connection-error trace.
        /// </summary>
        protected int _iWorkQueueId = -1;                       // on which queue in q is it placed

        /// <summary>
        /// IncTotalToReceiveCount adds to the total, and _copySomeFromPrev resets both counters to
        /// zero so that a derived item starts its own count.
        /// </summary>
        public int SubTrnItemsTotal = 0;                        // how many sub-transactions are expected
        public int SubTrnItemsReceived = 0;                     // how many is already done

        public bool Aborted = false;
        public bool AbortedForClose = false;

        /// <summary>
        /// Transaction type, e.g. GET or SET towards the devices. The response carries it as well,
        /// so that the kind of operation is known there.
        /// </summary>
        public enum trnType
        {         // transaction type
            /// <summary>
            /// Unassigned type
            /// </summary>
            NOT_SET,
            /// <summary>
            /// GET transaction type
            /// </summary>
            GET,
            /// <summary>
            /// SET transaction type
            /// </summary>
            SET,
            /// <summary>
            /// VALUE transaction type
            /// </summary>
            VALUE,
            /// <summary>
            /// STATUS transaction type
            /// </summary>
            STATUS,
            /// <summary>
            /// PING transaction type
            /// </summary>
            PING,
            /// <summary>
            /// WINK transaction type
            /// </summary>
            WINK,
            /// <summary>
            /// RESTART transaction type
            /// </summary>
            RESTART,
            /// <summary>
            /// IDENTITY transaction type
            /// </summary>
            IDENTITY,
            /// <summary>
            /// SPONT transaction type
            /// </summary>
            SPONT,
            /// <summary>
            /// TEST transaction type
            /// </summary>
            TEST,
            /// <summary>
            /// OPEN transaction type
            /// </summary>
            OPEN,
            /// <summary>
            /// CLOSE transaction type
            /// </summary>
            CLOSE,
            /// <summary>
            /// TRANSP transaction type
            /// </summary>
            TRANSP,
            /// <summary>
            /// INTERNAL local transfer
            /// </summary>
            INTERNAL,
            /// <summary>
            /// GETVLD load send/receive thresholds of the specified modem
            /// </summary>
            GETVLD,
            /// <summary>
            /// SETVLD set new values in send/receive thresholds of the specified modem
            /// </summary>
            SETVLD,
            /// <summary>
            /// MEDIAEXCHANGE transaction type
            /// </summary>
            MEDIAEXCHANGE
        };

        /// <summary>
        /// Derived from the verb text by FromString and SetContent, and from an explicit value by
        /// SetTextTransactionItemType.
        /// </summary>
        protected TextTransactionItem.trnType _trnType = TextTransactionItem.trnType.NOT_SET;

        /// <summary>
        /// Opaque caller-owned slots; _copySomeFromPrev copies all four references into a derived
        /// item.
        /// </summary>
        private object _refObject = null;
        private object _refObject2 = null;
        private object _refObject3 = null;
        private object _refObject4 = null;

        /// <summary>
        /// Both start at the item's construction time and stay equal until a caller sets them.
        /// </summary>
        public DateTime dtExecutionStart = DateTime.Now;
        public DateTime dtExecutionEnd = DateTime.Now;

        public delegate void sendData(List<byte> data); // delegate, da se zove funkciata
        protected sendData _sendData = null;
        protected ManualResetEvent _mrevIsReady = new ManualResetEvent(false);

        /// <summary>
        /// Set only through SetResponse and SetOrigTTi; _copySomeFromPrev does not copy them, so a
        /// derived item starts unlinked.
        /// </summary>
        private TextTransactionItem _response = null;   // response transaction item, potvyrjdenie
        private TextTransactionItem _origTTi = null;   // original transaction item for a response

        /// <summary>
        /// Pending IDs are kept as strings, and the int overloads convert with ToString, so the int
        /// 42 and the string "42" are the same entry; every access goes through _ongoingLock.
        /// </summary>
        private List<string> _ongoingTrn = new List<string>();
        private object _ongoingLock = new object();

        private bool _execSubJobsStarted = false;
        private bool _execSubJobsEnded = false;

        /// <summary>
        /// Adds a transaction in the current list of uncompleted transactions
        /// </summary>
        /// <param name="trnID">Unique transaction identifyer</param>
        /// <returns>Returns the current number of pending transactions that are in process</returns>
        public int OngoingTrnAdd (int trnID)
        {
            // Delegates to the string overload, so duplicate detection and the returned count are
            // the same as for string IDs.
            return this.OngoingTrnAdd (trnID.ToString ());
        }

        /// <summary>
        /// Adds the ID only if it is absent; a duplicate is logged as an error and not added, so
        /// this method never stores an ID twice. The returned count is read inside the lock and
        /// reflects the list right after the attempt, e.g. {"5"} plus "9" returns 2, and adding "9"
        /// again returns 2 as well.
        /// </summary>
        public int OngoingTrnAdd (string trnID)
        {
            int ret = 0;
            lock (this._ongoingLock)
            {
                //check it
                bool bFound = this._ongoingTrn.Exists (delegate (string x) { if (x == trnID) return true; return false; });
                if (!bFound)
                {
                    this._ongoingTrn.Add (trnID);
                    Trace.Debug ("OngoingTrnAdd adding " + trnID + " count now: " + this._ongoingTrn.Count.ToString ());
                }
                else
                {
                    Trace.Error ("OngoingTrnAdd adding " + trnID + " ALREADY EXISTS count now: " + this._ongoingTrn.Count.ToString ());
                }
                ret = this._ongoingTrn.Count;
            }
            return ret;
        }

        /// <summary>
        /// Removes the ID if it is present and returns the remaining count. An unknown ID is logged
        /// as an error and leaves the list unchanged, e.g. {"5","9"} minus "5" returns 1, and
        /// removing "5" again logs and still returns 1.
        /// </summary>
        public int OngoingTrnRemove (string trnID)
        {
            int ret = 0;

            lock (this._ongoingLock)
            {
                //check it
                bool bFound = this._ongoingTrn.Exists (delegate (string x) { if (x == trnID) return true; return false; });
                if (bFound)
                {
                    this._ongoingTrn.Remove (trnID);
                    Trace.Debug ("OngoingTrnRemove removing " + trnID + " count now: " + this._ongoingTrn.Count.ToString ());
                }
                else
                {
                    Trace.Error ("OngoingTrnRemove removing " + trnID + " WAS NON EXISTENT count now: " + this._ongoingTrn.Count.ToString ());
                }
                ret = this._ongoingTrn.Count;
            }
            return ret;
        }
        /// <summary>
        /// The count is a snapshot taken under the lock; other threads may change the list as soon
        /// as it is released.
        /// </summary>
        public int OngoingTrnGetCount ()
        {
            int ret = 0;

            lock (this._ongoingLock)
            {
                ret = this._ongoingTrn.Count;
            }
            return ret;
        }
        /// <summary>
        /// Empties the pending list without logging, unlike the single-ID methods.
        /// </summary>
        public void OngoingClearAll ()
        {
            lock (this._ongoingLock)
            {
                this._ongoingTrn.Clear ();
            }
        }
        /// <summary>
        /// Converts with ToString, so it removes the same entry that the int overload of
        /// OngoingTrnAdd added.
        /// </summary>
        public int OngoingTrnRemove (int trnID)
        {
            return this.OngoingTrnRemove (trnID.ToString ());
        }

        public bool ExecSubJobsStarted
        {
            get
            {
                return this._execSubJobsStarted;
            }
            set
            {
                this._execSubJobsStarted = value;
            }
        }
        public bool ExecSubJobsEnded
        {
            set
            {
                this._execSubJobsEnded = value;
            }
        }

        /// <summary>
        /// The operation (verb) of the frame.
        /// </summary>
        public string operation
        {
            // Reads and writes Content.verb directly, so replacing Content changes what this
            // returns, and setting it does not update _trnType.
            get
            {
                return this.Content.verb;
            }
            set
            {
                this.Content.verb = value;
            }
        }

        /// <summary>
        /// Like the other header properties, this passes straight through to Content; Content is a
        /// public field, so these throw NullReferenceException if it has been set to null.
        /// </summary>
        public string protocol
        {
            get
            {
                return this.Content.prot;
            }
            set
            {
                this.Content.prot = value;
            }
        }
        public string network
        {
            get
            {
                return this.Content.network;
            }
            set
            {
                this.Content.network = value;
            }
        }
        public string fromdevice
        {
            get
            {
                return this.Content.fromdevice;
            }
            set
            {
                this.Content.fromdevice = value;
            }
        }

        public string todevice
        {
            get
            {
                return this.Content.todevice;
            }
            set
            {
                this.Content.todevice = value;
            }
        }
        /// <summary>
        /// Returns the live list inside Content, so callers that add atoms change what
        /// ToStringPlainText writes; FromString clears it before parsing.
        /// </summary>
        public List<TextDataAtom> Data
        {
            get
            {
                return this.Content.Data;
            }
        }
        /// <summary>
        /// Read-only here; CopySomeContent is what carries it from one item to another.
        /// </summary>
        public string ignoreerrors
        {
            get
            {
                return this.Content.ignoreerrors;
            }
        }

        /// <summary>
        /// The counting is done by Content, and this method only adds a trace line carrying the
        /// verb and queue id.
        /// </summary>
        public int IncConnErrorsOccured ()
        {
            Trace.Debug ("SATi | IncConnErrorsOccured - increment connection errors occurred for " + this.Content.verb + " " + this._iWorkQueueId.ToString ());
            return this.Content.IncConnErrorsOccured ();
        }
        public int GetConnErrorsOccured ()
        {
            return this.Content.connErrorsOccured;
        }
        /// <summary>
        /// Trims and upper-cases the text, then narrows by length and a key character before doing
        /// a full compare against the upper-cased constant. Any text that matches no constant
        /// returns NOT_SET, so an unknown verb and the null verb give the same result. A null
        /// argument throws at Trim.
        /// </summary>
        public TextTransactionItem.trnType GetTextTransactionItemTypeFromText (string t)
        {
            string sver = (t.Trim ()).ToUpper ();
            switch (sver.Length)
            {
                case 3:
                    switch (sver.ToCharArray () [0])
                    {
                        case 'G':
                            if (sver == NorviniaStrings.CONST20_GTX.ToUpper (CultureInfo.InvariantCulture))
                                return TextTransactionItem.trnType.GET;
                            break;

                        case 'S':
                            if (sver == NorviniaStrings.CONST21_STX.ToUpper (CultureInfo.InvariantCulture))
                                return TextTransactionItem.trnType.SET;
                            break;
                    }
                    break;

                case 4:
                    switch (sver.ToCharArray () [0])
                    {
                        case 'O':
                            if (sver == NorviniaStrings.CONST44_OPEN.ToUpper (CultureInfo.InvariantCulture))
                                return TextTransactionItem.trnType.OPEN;
                            break;

                        case 'P':
                            if (sver == NorviniaStrings.CONST35_PING.ToUpper (CultureInfo.InvariantCulture))
                                return TextTransactionItem.trnType.PING;
                            break;

                        case 'T':
                            if (sver == NorviniaStrings.CONST42_TEST.ToUpper (CultureInfo.InvariantCulture))
                                return TextTransactionItem.trnType.TEST;
                            break;

                        case 'W':
                            if (sver == NorviniaStrings.CONST39_WINK.ToUpper (CultureInfo.InvariantCulture))
                                return TextTransactionItem.trnType.WINK;
                            break;
                    }
                    break;

                case 5:
                    switch (sver.ToCharArray () [0])
                    {
                        case 'C':
                            if (sver == NorviniaStrings.CONST43_CLOSE.ToUpper (CultureInfo.InvariantCulture))
                                return TextTransactionItem.trnType.CLOSE;
                            break;

                        case 'S':
                            if (sver == NorviniaStrings.CONST10_SPONTAS.ToUpper (CultureInfo.InvariantCulture))
                                return TextTransactionItem.trnType.SPONT;
                            break;

                        case 'V':
                            if (sver == NorviniaStrings.CONST17_VALUE.ToUpper (CultureInfo.InvariantCulture))
                                return TextTransactionItem.trnType.VALUE;
                            break;
                    }
                    break;

                case 6:
                    switch (sver.ToCharArray () [0])
                    {
                        case 'G':
                            if (sver == NorviniaStrings.CONST27_GETVLD.ToUpper (CultureInfo.InvariantCulture))
                                return TextTransactionItem.trnType.GETVLD;
                            break;

                        case 'S':
                            // Two verbs share this length-and-letter branch, so they are compared
                            // in turn.
                            if (sver == NorviniaStrings.CONST19_STATUS.ToUpper (CultureInfo.InvariantCulture))
                                return TextTransactionItem.trnType.STATUS;
                            else
                                if (sver == NorviniaStrings.CONST28_SETVLD.ToUpper (CultureInfo.InvariantCulture))
                                return TextTransactionItem.trnType.SETVLD;
                            break;

                        case 'T':
                            if (sver == NorviniaStrings.CONST29_TRANSP.ToUpper (CultureInfo.InvariantCulture))
                                return TextTransactionItem.trnType.TRANSP;
                            break;
                    }
                    break;

                case 7:
                    switch (sver.ToCharArray () [0])
                    {
                        case 'N':
                            // Maps the null-verb constant back to NOT_SET, matching what
                            // GetTextTransactionItemTypeAsText writes for NOT_SET.
                            if (sver == NorviniaStrings.CONST15_NULL.ToUpper (CultureInfo.InvariantCulture))
                                return TextTransactionItem.trnType.NOT_SET;
                            break;

                        case 'R':
                            if (sver == NorviniaStrings.CONST33_RESTART.ToUpper (CultureInfo.InvariantCulture))
                                return TextTransactionItem.trnType.RESTART;
                            break;
                    }
                    break;

                case 8:
                    // This branch is keyed on index 6, the seventh character, rather than the
                    // first; the length check above makes that index always valid. Two different
                    // constants below both map to IDENTITY.
                    switch (sver.ToCharArray () [6])
                    {
                        case 'A':
                            if (sver == NorviniaStrings.CONST34_INTERNAL.ToUpper (CultureInfo.InvariantCulture))
                                return TextTransactionItem.trnType.INTERNAL;
                            break;

                        case 'F':
                            if (sver == NorviniaStrings.CONST41_IDENTIFY.ToUpper (CultureInfo.InvariantCulture))
                                return TextTransactionItem.trnType.IDENTITY;
                            break;

                        case 'T':
                            if (sver == NorviniaStrings.CONST40_IDENTITY.ToUpper (CultureInfo.InvariantCulture))
                                return TextTransactionItem.trnType.IDENTITY;
                            break;
                    }
                    break;

                case 11:
                    // A second spelling that also maps to TRANSP, next to the six-character one.
                    if (sver == NorviniaStrings.CONST31_TRANSPARENT.ToUpper (CultureInfo.InvariantCulture))
                        return TextTransactionItem.trnType.TRANSP;
                    break;

                case 13:
                    if (sver == NorviniaStrings.CONST45_MEDIAEXCHANGE.ToUpper (CultureInfo.InvariantCulture))
                        return TextTransactionItem.trnType.MEDIAEXCHANGE;
                    break;
            }
            // Reached for every length or key character not listed above, including the empty
            // string.
            return TextTransactionItem.trnType.NOT_SET;
        }
        /// <summary>
        /// The reverse of GetTextTransactionItemTypeFromText, with one canonical constant per enum
        /// value, so IDENTITY is always written with CONST40_IDENTITY and TRANSP with
        /// CONST29_TRANSP, even when the type came from the other spelling. The empty string is
        /// returned only for an enum value outside the declared set.
        /// </summary>
        public string GetTextTransactionItemTypeAsText ()
        {
            switch (this._trnType)
            {
                case TextTransactionItem.trnType.NOT_SET:
                    return NorviniaStrings.CONST15_NULL;
                case TextTransactionItem.trnType.GET:
                    return NorviniaStrings.CONST20_GTX;
                case TextTransactionItem.trnType.SET:
                    return NorviniaStrings.CONST21_STX;
                case TextTransactionItem.trnType.VALUE:
                    return NorviniaStrings.CONST17_VALUE;
                case TextTransactionItem.trnType.STATUS:
                    return NorviniaStrings.CONST19_STATUS;
                case TextTransactionItem.trnType.PING:
                    return NorviniaStrings.CONST35_PING;
                case TextTransactionItem.trnType.WINK:
                    return NorviniaStrings.CONST39_WINK;
                case TextTransactionItem.trnType.RESTART:
                    return NorviniaStrings.CONST33_RESTART;
                case TextTransactionItem.trnType.IDENTITY:
                    return NorviniaStrings.CONST40_IDENTITY;
                case TextTransactionItem.trnType.SPONT:
                    return NorviniaStrings.CONST10_SPONTAS;
                case TextTransactionItem.trnType.TEST:
                    return NorviniaStrings.CONST42_TEST;
                case TextTransactionItem.trnType.OPEN:
                    return NorviniaStrings.CONST44_OPEN;
                case TextTransactionItem.trnType.CLOSE:
                    return NorviniaStrings.CONST43_CLOSE;
                case TextTransactionItem.trnType.TRANSP:
                    return NorviniaStrings.CONST29_TRANSP;
                case TextTransactionItem.trnType.INTERNAL:
                    return NorviniaStrings.CONST34_INTERNAL;
                case TextTransactionItem.trnType.GETVLD:
                    return NorviniaStrings.CONST27_GETVLD;
                case TextTransactionItem.trnType.SETVLD:
                    return NorviniaStrings.CONST28_SETVLD;
                case TextTransactionItem.trnType.MEDIAEXCHANGE:
                    return NorviniaStrings.CONST45_MEDIAEXCHANGE;                    
            }
            return string.Empty;
        }
        /// <summary>
        /// Replaced as a whole by SetContent, which stores the instance it is given, and by the
        /// copy constructor when it builds reply content.
        /// </summary>
        public TextFrameContent Content = new TextFrameContent ();

        /// <summary>
        /// Appended by ToStringPlainText only when the type is TRANSP; FromString resets it to
        /// empty.
        /// </summary>
        public string transpframe = string.Empty;
        public TextTransactionItem ()
        {
            this.Aborted = false;
        }
        /// <summary>
        /// The field initializers have already created Content by the time FromString runs, so
        /// parsing fills an existing content object.
        /// </summary>
        public TextTransactionItem (string txi)
        {
            this.FromString (txi);
        }
        /// <summary>
        /// Resets the counters and Aborted, and copies the type, queue id, transparent frame, send
        /// delegate, completion handler and all four reference slots. With bWithAnsContent it
        /// builds new content from the source, then CopySomeContent reshapes it for a reply and
        /// status and errorStatus are copied. Otherwise SetContent stores the source's Content
        /// instance itself and re-derives _trnType from its verb. The pending-ID list, the response
        /// links and the execution times are not copied.
        /// </summary>
        protected void _copySomeFromPrev (TextTransactionItem txi, bool bWithAnsContent)
        {
            this.SubTrnItemsTotal = 0;
            this.SubTrnItemsReceived = 0;

            this.Aborted = false;
            this._trnType = txi._trnType;
            this._iWorkQueueId = txi._iWorkQueueId;

            this.transpframe = txi.transpframe;

            this._sendData = txi._sendData;
            this._completionHandler = txi._completionHandler;

            this._refObject = txi._refObject;
            this._refObject2 = txi._refObject2;
            this._refObject3 = txi._refObject3;
            this._refObject4 = txi._refObject4;

            if (bWithAnsContent == true)
            {
                // A new content object is built here so that the edits made by CopySomeContent
                // below do not reach the source item's Content.
                this.Content = new TextFrameContent (txi.Content);
                TextTransactionItem.CopySomeContent (txi, this);

                this.Content.status = txi.Content.status;
                this.Content.errorStatus = txi.Content.errorStatus;
            }
            else
            {
                // Assigns the source's Content instance instead of a copy, so changes to header
                // fields or Data through either item affect both.
                this.SetContent (txi.Content);
            }
        }
        /// <summary>
        /// bWithAnsContent picks between sharing the source content and building reply-shaped
        /// content; see _copySomeFromPrev.
        /// </summary>
        public TextTransactionItem (TextTransactionItem txi, bool bWithAnsContent)
        {
            this._copySomeFromPrev (txi, bWithAnsContent);
        }

        /// <summary>
        /// Copies portions of a standard content of one TTi to another TTi
        /// </summary>
        /// <param name="txiSrc"></param>
        /// <param name="txiDest"></param>
        public static void CopySomeContent (TextTransactionItem txiSrc, TextTransactionItem txiDest)
        {
            txiDest.Content.trnid = txiSrc.Content.trnid;
            // The verb is taken from origverb, not from verb, so the destination carries the
            // originating operation.
            txiDest.Content.verb = txiSrc.Content.origverb;
            txiDest.Content.verbattr = txiSrc.Content.verbattr;
            txiDest.Content.media = txiSrc.Content.media;
            // From and to are swapped, so the destination addresses the source's sender; e.g. from
            // A to B becomes from B to A.
            txiDest.Content.from = txiSrc.Content.to;
            txiDest.Content.to = txiSrc.Content.from;
            txiDest.Content.retrybudget = txiSrc.Content.retrybudget;
            txiDest.Content.meta1 = txiSrc.Content.meta1;
            txiDest.Content.parallelism = txiSrc.Content.parallelism;
            txiDest.Content.ignoreerrors = txiSrc.Content.ignoreerrors;
        }
        /// <summary>
        /// Adds value to the expected total, and a negative value lowers it, e.g. a total of 2 plus
        /// 3 gives 5. There is no bounds check, and in the default unchecked context an overflow
        /// wraps.
        /// </summary>
        public void IncTotalToReceiveCount (int value)
        {
            this.SubTrnItemsTotal = this.SubTrnItemsTotal + value;
        }
        public void SetRefObject (object _ref)
        {
            this._refObject = _ref;
        }
        public object GetRefObject ()
        {
            return this._refObject;
        }

        public void SetRefObject2 (object _ref)
        {
            this._refObject2 = _ref;
        }
        public object GetRefObject2 ()
        {
            return this._refObject2;
        }
        public void SetRefObject3 (object _ref)
        {
            this._refObject3 = _ref;
        }
        public object GetRefObject3 ()
        {
            return this._refObject3;
        }

        public void SetWorkQueueId (int qid)
        {
            this._iWorkQueueId = qid;
        }
        public int GetWorkQueueId ()
        {
            return this._iWorkQueueId;
        }
        public void SetOrigTTi (TextTransactionItem txi)
        {
            this._origTTi = txi;
        }
        public void SetResponse (TextTransactionItem txi)
        {
            this._response = txi;
        }
        /// <summary>
        /// Avtomatichno obnovqvane na traffic type
        /// </summary>
        /// <param name="_t"></param>
        public void SetTextTransactionItemType (TextTransactionItem.trnType _t)
        {
            // Overwrites Content.verb with the canonical text for the type, e.g. GET writes
            // CONST20_GTX, so any other spelling of the verb is replaced.
            this._trnType = _t;
            this.Content.verb = this.GetTextTransactionItemTypeAsText ();
        }
        public TextTransactionItem.trnType GetTextTransactionItemType ()
        {
            return this._trnType;
        }

        /// <summary>
        /// Stores cn itself, then derives the type from its verb. Setting the type rewrites the
        /// verb to canonical text, so the saved original verb is written back afterwards. For
        /// example, a verb of "get " yields type GET while operation stays "get ". The rewrite and
        /// restore both act on cn, which is now shared.
        /// </summary>
        public void SetContent (TextFrameContent cn)
        {
            string verb = cn.verb;
            this.Content = cn;
            this.SetTextTransactionItemType (GetTextTransactionItemTypeFromText (this.Content.verb));
            this.operation = verb;
        }

        public override string ToString ()
        {
            // Always includes the header.
            return this.ToStringPlainText ();
        }
        public string ToStringPlainText ()
        {
            return this.ToStringPlainText (false);
        }
        /// <summary>
        /// Writes operation, protocol, network, fromdevice and todevice, each followed by
        /// CONST8_SLASH, unless bIgnoreHeader is set, and then the data atoms with
        /// CONST48_SEMICOLON between them. An atom with an ID is written as ID, then SQBO index
        /// SQBC when ArrIdx is 0 or more, then CONST3_COL and Value. An atom without an ID is
        /// written as its Value alone, and any index it has is dropped. For example, ID "x", ArrIdx
        /// 2, Value "1" is written as x, SQBO, 2, SQBC, COL, 1.
        /// </summary>
        public string ToStringPlainText (bool bIgnoreHeader)
        {
            string toSend = string.Empty;

            if (bIgnoreHeader == false)
            {
                toSend = toSend + this.operation + NorviniaStrings.CONST8_SLASH + this.protocol + NorviniaStrings.CONST8_SLASH + this.network + NorviniaStrings.CONST8_SLASH + this.fromdevice + NorviniaStrings.CONST8_SLASH + this.todevice + NorviniaStrings.CONST8_SLASH;
            }
            else
            {
                //begins with data
            }
            bool bAddSeparator = false;

            if (this.Data.Count > 0)
            {
                string tmpIndex = string.Empty;
                foreach (TextDataAtom d_a in this.Data)
                {
                    // The separator goes before every atom except the first, so there is none at
                    // the start or the end.
                    if (bAddSeparator)
                        toSend = toSend + NorviniaStrings.CONST48_SEMICOLON;

                    if (d_a.ArrIdx >= 0)
                    {
                        tmpIndex = NorviniaStrings.CONST47_SQBO + d_a.ArrIdx.ToString () + NorviniaStrings.CONST47_SQBC;
                    }
                    else
                    {
                        tmpIndex = string.Empty;
                    }

                    if (string.IsNullOrEmpty (d_a.ID) == true)
                    {
                        toSend = toSend + d_a.Value;
                    }
                    else
                    {
                        // CONST3_COL is written even when Value is empty, so an atom that
                        // FromString parsed without a separator comes back with one.
                        toSend = toSend + d_a.ID + tmpIndex + NorviniaStrings.CONST3_COL + d_a.Value;
                    }

                    bAddSeparator = true;
                }
            }

            //ako e TRANSP togava i transpframe polucava forward i se dobavq na kraq
            if (this._trnType == TextTransactionItem.trnType.TRANSP)
            {
                // The transparent frame is appended straight after the data with no separator, and
                // every CONST8_SLASH in it is replaced by CONST36_EPP.
                toSend = toSend + this.transpframe.Replace (NorviniaStrings.CONST8_SLASH, NorviniaStrings.CONST36_EPP);
            }

            return toSend;
        }

        /// <summary>
        /// Parses a text transaction item from its string form
        /// </summary>
        /// <param name="txi"></param>
        public void FromString (string txi)
        {
            // Each token of the split is consumed by position; tokencounter gives its slot in the
            // header.
            int tokencounter = 0;
            string[] fullcontent = txi.Trim ().Split (NorviniaStrings.CONST8_SLASH.ToCharArray ());
            // s is everything after the fifth '/', found by chaining five IndexOf calls, and it is
            // computed only when the split gives more than five tokens. Because s keeps the whole
            // tail, slashes inside the data section stay in the data, e.g. "GET/P/N/A/B/x:1/y"
            // gives s = "x:1/y".
            string s = (fullcontent.Length > 5) ? s = txi.Substring (txi.IndexOf ('/', txi.IndexOf ('/', txi.IndexOf ('/', txi.IndexOf ('/', txi.IndexOf ('/') + 1) + 1) + 1) + 1) + 1) : s = string.Empty; ;

            // Only fromdevice and todevice are cleared here, so a frame with fewer than five
            // header fields leaves them empty. protocol and network keep any earlier value in that
            // case.
            this.fromdevice = string.Empty;
            this.todevice = string.Empty;

            this.Aborted = false;

            if (this.Content == null) { this.Content = new TextFrameContent (); }
            this.Data.Clear ();

            this.transpframe = string.Empty;

            foreach (string t in fullcontent)
            {
                switch (tokencounter)
                {
                    case 0:
                        // The type comes from the token, but operation stores the raw token, so
                        // the verb is not rewritten to canonical text as
                        // SetTextTransactionItemType would do.
                        _trnType = GetTextTransactionItemTypeFromText (t);
                        this.operation = t;
                        break;
                    case 1:
                        this.protocol = t;
                        break;
                    case 2:
                        this.network = t;
                        break;
                    case 3:
                        this.fromdevice = t;
                        break;
                    case 4:
                        this.todevice = t;
                        break;
                    // The data is parsed from s rather than from token t, so tokens beyond the
                    // sixth add nothing and fall to the default branch.
                    case 5:
                        #region Data cracking
                        // An empty or whitespace-only data section leaves Data empty.
                        if (!string.IsNullOrEmpty (s) && s.Trim ().Length > 0)
                        {
                            // Every field becomes one atom, empty fields included, so a trailing
                            // semicolon adds an atom with an empty ID and Value.
                            string[] fData = s.Split (NorviniaStrings.CONST48_SEMICOLON.ToCharArray ());
                            this.Data.Clear ();
                            string tmpSingleData = string.Empty;

                            //ArrOpen
                            int i_arrOpen = -1;
                            int i_arrClose = -1;
                            int i_arr_idx = -1;

                            foreach (string field in fData)
                            {
                                TextDataAtom n_atom = new TextDataAtom ();
                                i_arr_idx = -1;
                                tmpSingleData = field;

                                i_arrOpen = tmpSingleData.IndexOf ('[');
                                // i_arrClose holds the length of the text between the brackets,
                                // not a position. For "x[12]" the open bracket is at 1 and the
                                // close at 4, so the length is 4-1-1 = 2 and the substring is
                                // "12". The '[' must not be the first character and the brackets
                                // must enclose at least one character.
                                i_arrClose = tmpSingleData.IndexOf (']') - i_arrOpen - 1;
                                if (i_arrOpen > 0 && i_arrClose > 0)
                                {
                                    // A non-numeric index leaves i_arr_idx at -1 and the bracket
                                    // text stays in the ID.
                                    if (TypeConverter.TryParseInt (tmpSingleData.Substring (i_arrOpen + 1, i_arrClose).Trim (), out i_arr_idx) == false)
                                    {
                                        i_arr_idx = -1;
                                    }
                                    if (i_arr_idx >= 0)
                                    {
                                        // Removes the bracketed index so that the ID is stored
                                        // without it; this first pass over the whole field is what
                                        // is kept when the field has no CONST3_COL separator.
                                        tmpSingleData = tmpSingleData.Replace (NorviniaStrings.CONST47_SQBO + i_arr_idx.ToString () + NorviniaStrings.CONST47_SQBC, string.Empty);
                                    }
                                }


                                // The separator must come after the first character; a field that
                                // starts with it goes to the else branch and is stored whole as
                                // the ID.
                                if (field.IndexOf (NorviniaStrings.CONST3_COL) > 0)
                                {
                                    // The split is limited to two parts, so a value that itself
                                    // contains the separator stays whole in colmdata[1].
                                    string[] colmdata = field.Split (NorviniaStrings.CONST3_COL.ToCharArray (), 2);

                                    tmpSingleData = colmdata [0];

                                    // The index is parsed again on the ID part only, so brackets
                                    // inside the value are not taken for the ID's index.
                                    i_arrOpen = tmpSingleData.IndexOf ('[');
                                    i_arrClose = tmpSingleData.IndexOf (']') - i_arrOpen - 1;
                                    if (i_arrOpen > 0 && i_arrClose > 0)
                                    {
                                        if (TypeConverter.TryParseInt (tmpSingleData.Substring (i_arrOpen + 1, i_arrClose).Trim (), out i_arr_idx) == false)
                                        {
                                            i_arr_idx = -1;
                                        }
                                        if (i_arr_idx >= 0)
                                        {
                                            tmpSingleData = tmpSingleData.Replace (NorviniaStrings.CONST47_SQBO + i_arr_idx.ToString () + NorviniaStrings.CONST47_SQBC, string.Empty);
                                        }
                                    }

                                    n_atom.ID = tmpSingleData;
                                    n_atom.ArrIdx = i_arr_idx;
                                    n_atom.Value = colmdata [1];
                                }
                                else
                                {
                                    // A field without a separator becomes an ID with an empty
                                    // Value, using the text left by the first bracket pass.
                                    n_atom.ID = tmpSingleData;
                                    n_atom.Value = string.Empty;
                                    n_atom.ArrIdx = i_arr_idx;
                                }

                                this.Data.Add (n_atom);
                            }
                        }
                        #endregion
                        break;
                    default:
                        break;
                }
                // The counter advances for every token, including those after the sixth, which are
                // ignored.
                tokencounter++;
            }
        }
    }
}
