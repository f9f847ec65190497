/*
 * Delegate type for callbacks that receive a single text message.
 */
namespace Conversions
{
    public delegate void LogHandler(string message);
}
