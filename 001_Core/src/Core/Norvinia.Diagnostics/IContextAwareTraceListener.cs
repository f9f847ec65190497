/*
 * Declares one method through which a listener receives a whole LogEntry.
 */
namespace Norvinia.Diagnostics
{
    public interface IContextAwareTraceListener
    {
        void WriteLineLE(LogEntry le);
    }
}
