using System;
using System.Collections.Generic;

namespace Norvinia.Protocol
{
    /// <summary>
    /// Wrapper handling queue information for Job processing
    /// </summary>
    public class JobQueueMeta : IDisposable
    {
        public int iJobId;              // External Job ID queue number

        public int ThreadIndex;         // Queue worker thread information

        public int ThreadCount;

        public int JobsExecuted;        // Worker previous executions number

        protected bool disposed = false;

        public JobQueueMeta()
        {
        }

        /// <summary>
        /// Trace Identification 
        /// </summary>
        public string GetTraceId(string name)
        {
            return (name + df.gs.Hj() + ThreadIndex.ToString() + df.gs.HK() + ThreadCount.ToString() + df.gs.aJ() + JobsExecuted.ToString());
        }

        #region Disposable Implementation

        public void Dispose()
        {
            // Cleanup
            if (!disposed)
            {
                Dispose(true);
            }

            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// standard practice implementation
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                // If you need thread safety, use a lock around these  
                // operations, as well as in your methods that use the resource. 
                return;

            // Indicate that the instance has been disposed.
            disposed = true;
        }

        ~JobQueueMeta()
        {
            Dispose(false);
        }

        #endregion
    }
}
