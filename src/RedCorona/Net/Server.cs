/*
 * A TCP server: listens on a port on every interface, hands each new client to a ClientEvent
 * handler, keeps and reads from the clients that it accepts, and broadcasts bytes to them all or to
 * those that a filter picks.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace RedCorona.Net
{
	public class Server
	{
		private readonly Socket listener;
		private readonly ClientEvent connect;
		private readonly List<ClientInfo> clients = new List<ClientInfo>();

		public Server(int port, ClientEvent handler)
		{
			connect = handler;
			listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			listener.Bind(new IPEndPoint(IPAddress.Any, port));
			listener.Listen(10);
			listener.BeginAccept(AcceptCallback, null);
		}

		public void Broadcast(byte[] bytes, Predicate<ClientInfo> to = null)
		{
			ClientInfo[] kept;
			lock (clients)
				kept = clients.ToArray();
			foreach (ClientInfo client in kept)
			{
				if (to != null && !to(client))
					continue;
				try
				{
					client.Send(bytes);
				}
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
				{
					lock (clients)
						clients.Remove(client);
				}
			}
		}

		private void AcceptCallback(IAsyncResult result)
		{
			Socket socket = listener.EndAccept(result);
			listener.BeginAccept(AcceptCallback, null);

			ClientInfo client = new ClientInfo(socket, false);
			if (connect(this, client))
			{
				lock (clients)
					clients.Add(client);
				client.BeginReceive();
			}
			else
				socket.Close();
		}
	}
}
