/*
 * Bundles an accepted socket with its protocol name and connection id, storing the socket twice:
 * as SocketMedia and as ConnectionBase.
 */
namespace App.Logging
{    
     public class ClientConnection
     {
    	public Messages2.SocketMedia socketclient;
    	public string protocol;
        public Protocol.ConnectionBase media;
    	public string uniqueConnId;
    	public ClientConnection(Messages2.SocketMedia socketcliento,string protocola,string newId)
    	{ socketclient=socketcliento; media=socketcliento; protocol=protocola;uniqueConnId=newId;
    	}
     }
}
