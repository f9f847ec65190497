/*
 * Event-style delegate taking a sender and a TimerElapsedEventArgs.
 */
using System.IO.Ports;
using System.Timers;

namespace App.Logging
{
    public delegate void StatusHandler(object sender, TimerElapsedEventArgs ea);
}
