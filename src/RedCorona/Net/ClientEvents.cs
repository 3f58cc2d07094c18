/*
 * Declares the callback signatures used with ClientInfo connections and a Server: plain
 * notification, text, raw bytes, coded messages, partial coded messages, closing, and a new-client
 * event that returns a bool.
 */
namespace RedCorona.Net
{
	public delegate void ConnectionNotify (ClientInfo ci);
	public delegate void ConnectionRead (ClientInfo ci, string text);
	public delegate void ConnectionReadBytes (ClientInfo ci, byte[] bytes, int len);
	public delegate void ConnectionReadMessage (ClientInfo ci, uint code, byte[] bytes, int len);
	/// <summary>
	/// Like ConnectionReadMessage, but adds start, read, sofar and totallength counts for a message
	/// that is handled in pieces.
	/// </summary>
	public delegate void ConnectionReadPartialMessage (ClientInfo ci, uint code, byte[] bytes, int start, int read, int sofar, int totallength);
	public delegate void ConnectionClosed (ClientInfo ci);
	public delegate bool ClientEvent (Server serv, ClientInfo new_client);
}
