// Stand-in for Pomelo's NetWorkState: the connection states PomeloClient reports.
namespace Pomelo.DotNetClient
{
	public enum NetWorkState
	{
		CLOSED,
		CONNECTING,
		CONNECTED,
		DISCONNECTED,
		TIMEOUT,
		ERROR
	}
}
