/*
 * These tests run a Server and clients over loopback, with "\nf&" as the delimiter, and check
 * three things. Each message must reach OnRead whole and in order. A broadcast must reach every
 * accepted client and, when filtered, only the chosen ones. Framing must hold however the bytes
 * are split across sends. Each test gets its own free port. OnRead handlers feed
 * BlockingCollections, which the test thread drains with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RedCorona.Net;
using Xunit;

namespace RedCorona.Tests
{
    public class MessagingTests
    {
        private const string Delimiter = "\nf&";

        /// <summary>
        /// Binding to port 0 lets the system choose an unused port. The probe then stops so that a
        /// Server can bind that port.
        /// </summary>
        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // A server as the main POS starts it: each client reads with the protocol's delimiter
        private static int StartServer(BlockingCollection<string> received, Func<bool> keep = null)
        {
            int port = FreePort();
            new Server(port, (serv, client) =>
            {
                client.Delimiter = Delimiter;
                client.OnRead += (ci, text) => received.Add(text);
                // With no keep function, every connecting client is kept.
                return keep == null || keep();
            });
            return port;
        }

        // A remote as StartClient connects it
        private static ClientInfo Connect(int port, BlockingCollection<string> received)
        {
            ClientInfo client = new ClientInfo(Sockets.CreateTCPSocket("127.0.0.1", port), false);
            client.OnRead += (ci, text) => received.Add(text);
            client.Delimiter = Delimiter;
            client.BeginReceive();
            return client;
        }

        private static string Next(BlockingCollection<string> received)
        {
            // Waits up to ten seconds for the next message, and fails the test if none comes.
            Assert.True(received.TryTake(out string text, TimeSpan.FromSeconds(10)), "no message arrived");
            return text;
        }

        [Fact]
        public void RemoteOrderMessagesReachServerWholeAndInOrder()
        {
            var atServer = new BlockingCollection<string>();
            ClientInfo remote = Connect(StartServer(atServer), new BlockingCollection<string>());

            // The '&' and '?' inside the text do not end a message, because only the whole "\nf&"
            // does.
            remote.Send("save?orderid?2?5?item&?3?1?empty" + Delimiter);
            remote.Send("updt?7?item&?4?2?no onion?1" + Delimiter);

            Assert.Equal("save?orderid?2?5?item&?3?1?empty", Next(atServer));
            Assert.Equal("updt?7?item&?4?2?no onion?1", Next(atServer));
        }

        [Fact]
        public void BroadcastReachesEveryKeptClientAndNotARefusedOne()
        {
            var atServer = new BlockingCollection<string>();
            int connected = 0;
            var kept = new BlockingCollection<ClientInfo>();
            int port = FreePort();
            Server server = new Server(port, (serv, client) =>
            {
                kept.Add(client);
                client.Delimiter = Delimiter;
                client.OnRead += (ci, text) => atServer.Add(text);
                // Only the second connection returns false, so the server closes that socket and
                // never adds it.
                return Interlocked.Increment(ref connected) != 2;
            });

            var atKitchen = new BlockingCollection<string>();
            ClientInfo kitchen = Connect(port, atKitchen);
            kitchen.Send("synk" + Delimiter);
            Assert.Equal("synk", Next(atServer));

            Socket refused = Sockets.CreateTCPSocket("127.0.0.1", port);
            refused.ReceiveTimeout = 10000;
            // The refused socket sees the server close it, so Receive returns 0 bytes before the
            // ten-second timeout.
            Assert.Equal(0, refused.Receive(new byte[16]));

            var atWaiter = new BlockingCollection<string>();
            ClientInfo waiter = Connect(port, atWaiter);
            waiter.Send("sync" + Delimiter);
            Assert.Equal("sync", Next(atServer));

            // With no filter, the broadcast goes to the kitchen and the waiter, the two clients
            // the server kept.
            server.Broadcast(Encoding.UTF8.GetBytes("syok" + Delimiter));

            Assert.Equal("syok", Next(atKitchen));
            Assert.Equal("syok", Next(atWaiter));

            // a filtered broadcast, as the main sends only to the remotes that gave its code
            ClientInfo kitchenAtServer = kept.First();
            // The kitchen connected first, so the first entry in kept is its server-side
            // ClientInfo.
            server.Broadcast(Encoding.UTF8.GetBytes("unrg" + Delimiter), ci => ci == kitchenAtServer);
            Assert.Equal("unrg", Next(atKitchen));
            Assert.False(atWaiter.TryTake(out _, 300));
        }

        public static IEnumerable<object[]> Framings()
        {
            // 300 KiB encodes to 409,600 Base64 characters, far more than one 8192-byte read.
            // Base64 contains no newline, so the delimiter cannot appear inside the image.
            string image = "fil-" + Convert.ToBase64String(Enumerable.Range(0, 300 * 1024).Select(i => (byte)(i * 7)).ToArray());
            byte[] letters = Encoding.UTF8.GetBytes("save?orderid?2?Terrasse été?item&?3?1?çok acı" + Delimiter);
            // The index of the first 0xC3 byte, which is the lead byte of "é" in UTF-8, plus one
            // splits the sends between that character's two bytes.
            int inLetter = Array.IndexOf(letters, (byte)0xC3) + 1;

            // one message split over several sends, the delimiter among them
            yield return new object[] { new[] { "clos?4?1?", "12.50?empty?2", "?empty\n", "f&" }.Select(Encoding.UTF8.GetBytes).ToArray(),
                new[] { "clos?4?1?12.50?empty?2?empty" } };
            // several messages in one send
            yield return new object[] { new[] { Encoding.UTF8.GetBytes("vers" + Delimiter + "lang" + "no" + Delimiter + "unrg" + Delimiter) },
                new[] { "vers", "langno", "unrg" } };
            // an image as the main sends it, a few hundred kilobytes
            yield return new object[] { new[] { Encoding.UTF8.GetBytes(image + Delimiter) }, new[] { image } };
            // non-ASCII letters split in the middle of a character
            yield return new object[] { new[] { letters.Take(inLetter).ToArray(), letters.Skip(inLetter).ToArray() },
                new[] { "save?orderid?2?Terrasse été?item&?3?1?çok acı" } };
        }

        [Theory]
        [MemberData(nameof(Framings))]
        public void MessagesArriveWholeHoweverTheBytesAreSplit(byte[][] sends, string[] expected)
        {
            var atServer = new BlockingCollection<string>();
            Socket remote = Sockets.CreateTCPSocket("127.0.0.1", StartServer(atServer));
            // Disabling Nagle's algorithm and pausing between sends makes each piece likely to
            // reach the server in a separate read.
            remote.NoDelay = true;
            foreach (byte[] bytes in sends)
            {
                remote.Send(bytes);
                Thread.Sleep(100);
            }

            foreach (string message in expected)
                Assert.Equal(message, Next(atServer));
            // No extra or empty message may follow within 300 ms.
            Assert.False(atServer.TryTake(out _, 300));
        }

        [Fact]
        public void CreateTCPSocketThrowsWhenNothingListens()
        {
            // The port is free, so nothing listens there and the connection is refused.
            Assert.ThrowsAny<SocketException>(() => Sockets.CreateTCPSocket("127.0.0.1", FreePort()));
        }
    }
}
