/*
 * Groups a protocol, a CommandRequest, its response string, a subunit and an id.
 */
namespace App.Logging
{
    public struct IdentificationStep
    {
        public string protocol;
        public CommandRequest request;
        public string response;
        public string subunit;
        public string id;
    }
}
