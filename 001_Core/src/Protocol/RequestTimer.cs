/*
 * Records when a request started, when an acknowledgement was sent and received, and when the
 * request ended, and reports each as whole milliseconds since the start.
 */
using System;

namespace Protocol
{
    public class RequestTimer
    {
        DateTime _reqStart;

        DateTime _reqEndTime;
        DateTime _ackOKTime;
        DateTime _ackSentTime;
        public RequestTimer ()
        {
            // All marks start equal to the start time, so an event that was never marked reports
            // an empty string.
            _ackSentTime = _ackOKTime =  _reqEndTime = _reqStart = DateTime.Now;
        }
        public void MarkAckReceived()
        {
             _ackOKTime = DateTime.Now;
        }

        public void MarkAckSent()
        {
             _ackSentTime = DateTime.Now;
        }
        public void MarkRequestEnded()
        {
            _reqEndTime = DateTime.Now;
        }
        /// <summary>
        /// Truncates toward zero, so 250.7 ms gives "250"; zero or negative spans give an empty
        /// string.
        /// </summary>
        private string FormatElapsed(DateTime start, DateTime end)
        {
            TimeSpan elapsed = end - start;
            if (elapsed.TotalMilliseconds <= 0.0)
            {
                return string.Empty;
            }
            return ((int)elapsed.TotalMilliseconds).ToString();
        }
        public string GetTotalElapsed()
        {
            return FormatElapsed(_reqStart,_reqEndTime);
        }

        public string GetAckElapsed()
        {
            return FormatElapsed(_reqStart, _ackOKTime);
        }

        public string GetAckSentElapsed()
        {
            return FormatElapsed(_reqStart, _ackSentTime);
        }

    }
}
