/*
 * One end of a TCP connection: sends text, and reads in the background, raising OnRead with each
 * message that the Delimiter ends. Text is UTF-8 both ways.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace RedCorona.Net
{
	public class ClientInfo
	{
		private readonly Socket socket;
		/// <summary>
		/// Each receive asks for at most 8192 bytes, so a longer message, such as the image in the
		/// tests, is built up over several callbacks.
		/// </summary>
		private readonly byte[] readBuffer = new byte[8192];
		/// <summary>
		/// One decoder is kept for the whole connection because it holds back a UTF-8 character
		/// that is cut between two reads and finishes it when the next read arrives.
		/// </summary>
		private readonly Decoder decoder = Encoding.UTF8.GetDecoder();
		private readonly StringBuilder received = new StringBuilder();
		private readonly object sendLock = new object();

		public string Delimiter = "\n";

		public event ConnectionRead OnRead;

		public ClientInfo(Socket socket, bool startNow)
		{
			this.socket = socket;
			if (startNow)
				BeginReceive();
		}

		public void BeginReceive()
		{
			socket.BeginReceive(readBuffer, 0, readBuffer.Length, SocketFlags.None, ReadCallback, null);
		}

		public void Send(string text)
		{
			Send(Encoding.UTF8.GetBytes(text));
		}

		internal void Send(byte[] bytes)
		{
			// Sends from different threads take turns here.
			lock (sendLock)
				socket.Send(bytes);
		}

		private void ReadCallback(IAsyncResult result)
		{
			int read;
			try
			{
				read = socket.EndReceive(result);
			}
			catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
			{
				read = 0;
			}
			// A read of zero bytes, or a socket error, closes the socket and does not start
			// another receive.
			if (read == 0)
			{
				socket.Close();
				return;
			}

			char[] chars = new char[decoder.GetCharCount(readBuffer, 0, read)];
			decoder.GetChars(readBuffer, 0, read, chars, 0);
			// Text already held was searched before and had no delimiter, so the search starts
			// only Delimiter.Length-1 characters back, to catch a delimiter cut between reads:
			// with 3 held characters and "\nf&", it starts at index 1.
			int searchFrom = Math.Max(0, received.Length - Delimiter.Length + 1);
			received.Append(chars);

			string text = received.ToString();
			int start = 0;
			int end;
			while ((end = text.IndexOf(Delimiter, Math.Max(start, searchFrom), StringComparison.Ordinal)) >= 0)
			{
				OnRead?.Invoke(this, text.Substring(start, end - start));
				start = end + Delimiter.Length;
			}
			// Only the unfinished tail after the last delimiter stays buffered.
			received.Remove(0, start);

			// The next receive starts only after this data is handled, so callbacks never overlap
			// and OnRead sees messages in order.
			BeginReceive();
		}
	}
}
