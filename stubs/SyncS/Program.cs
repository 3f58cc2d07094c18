/*
 * Stand-in for SyncS.exe, the program on a remote that receives the main POS's database.
 * It listens on its own TCP port, takes one database from the first connection, writes it to
 * data/db.db in the working folder, and exits.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace SyncS
{
    public static class Program
    {
        // The port that SyncC sends to
        private const int Port = 8091;

        public static void Main()
        {
            TcpListener listener = new TcpListener(IPAddress.Any, Port);
            listener.Start();
            using (TcpClient sender = listener.AcceptTcpClient())
            using (MemoryStream database = new MemoryStream())
            {
                listener.Stop();
                sender.GetStream().CopyTo(database);
                File.WriteAllBytes("data/db.db", database.ToArray());
            }
        }
    }
}
