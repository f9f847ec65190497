/*
 * Three string fields, type, id and data, all null by default.
 */
using System.Timers;

namespace App.Logging
{
    public struct CommandRequest
    {
        public string type;
        public string id;
        public string data;
    }
}
