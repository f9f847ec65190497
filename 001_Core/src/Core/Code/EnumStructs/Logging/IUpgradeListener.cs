/*
 * Callbacks receiving a LogMessage when an operation starts and when it finishes.
 */
using System.Timers;

namespace App.Logging
{
    public interface IUpgradeListener
    {
        void NotifyStarted(LogMessage operationStatus);
        void NotifyFinished(LogMessage operationStatus);
    }
}
