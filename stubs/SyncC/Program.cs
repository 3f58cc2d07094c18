/*
 * Stand-in for SyncC.exe, the program on the main POS that sends its database to a remote.
 * It reads the remote's address from the Configuration row Key='IP' of data/config.db, connects
 * to SyncS there, sends sync/db.db, and exits.
 */
using System.Data.SQLite;
using System.IO;
using System.Net.Sockets;

namespace SyncC
{
    public static class Program
    {
        // The port that SyncS listens on
        private const int Port = 8091;

        public static void Main()
        {
            string address;
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=data/config.db"))
            {
                connection.Open();
                SQLiteCommand command = new SQLiteCommand("SELECT Value FROM [Configuration] WHERE Key='IP'", connection);
                address = command.ExecuteScalar().ToString();
            }

            using (TcpClient receiver = new TcpClient(address, Port))
            using (FileStream database = File.OpenRead("sync/db.db"))
            {
                database.CopyTo(receiver.GetStream());
            }
        }
    }
}
