/*
 * Helpers that open sockets.
 */
using System.Net.Sockets;

namespace RedCorona.Net
{
	public static class Sockets
	{
		/// <summary>
		/// Connects to host on port over TCP; throws when nothing answers there.
		/// </summary>
		public static Socket CreateTCPSocket(string host, int port)
		{
			Socket socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
			socket.Connect(host, port);
			return socket;
		}
	}
}
