namespace App.Proxy
{
    /// <summary>The connection a request came in on; RequestContext takes it by reference and reads nothing from it.</summary>
    public class ConnectionContext
    {
    }
}
