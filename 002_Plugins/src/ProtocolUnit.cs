namespace App.Proxy
{
    /// <summary>A line unit of the protocol, handed to a NamedHandler's callback.</summary>
    public class ProtocolUnit
    {
    }
}
