/*
 * Tests W6100MultiUser's generation-checked saving, its server, client link and locks, and
 * W2520LanServer's address filter and package exchange with an external Python sender. Each test
 * gets its own temp folder. The constructor sets W_LOOPBACK=1, and Start writes an optional
 * network ini and initializes multi-user on the folder's two XML files. Dispose deletes the ini,
 * initializes again without it and removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace SchiesssportManagerW.Tests
{
    /// <summary>W6100MultiUser and W2520LanServer: one class, because both use the process-wide W_LOOPBACK setting.</summary>
    public class NetworkTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the Guid gives each test its own folder.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "w-net-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Set again before every test, because the LAN test clears it.
        /// </summary>
        public NetworkTests() { Directory.CreateDirectory(folder); Environment.SetEnvironmentVariable("W_LOOPBACK", "1"); }

        public void Dispose()
        {
            File.Delete(Path.Combine(folder, W6100NetworkSettings.FileName));
            // Initializes again now that the settings file is gone, so the next test does not
            // start from this test's role.
            Start(null);
            // Errors while deleting the folder are ignored.
            try { Directory.Delete(folder, true); } catch { }
        }

        void Start(string ini)
        {
            // With null no file is written; a file from earlier is removed only by Dispose.
            if (ini != null) File.WriteAllText(Path.Combine(folder, W6100NetworkSettings.FileName), ini);
            W6100MultiUser.Initialize(Path.Combine(folder, "w-wettkaempfe.xml"), Path.Combine(folder, "gemeinsame-stammdaten.xml"));
        }

        [Fact]
        public void SecondSaveAgainstTheSameGenerationIsAConflict()
        {
            Start(null);
            long generation;
            // The out value is the generation the data was loaded at; both copies below start from
            // it.
            AppData first = W6100MultiUser.LoadAuthoritativeData(out generation);
            AppData second = W6100MultiUser.CloneForTransaction(first);
            first.Clubs.Add("SV Nord");
            W6100MultiUser.SaveAuthoritativeData(first, generation);
            // A save at the current generation g succeeds and moves the known generation to g + 1.
            Assert.Equal(generation + 1, W6100MultiUser.KnownGeneration);
            second.Clubs.Add("SV Süd");
            // The second copy still names g while the store is at g + 1, so its save is refused
            // and the store keeps only "SV Nord".
            var conflict = Assert.Throws<InvalidOperationException>(() => W6100MultiUser.SaveAuthoritativeData(second, generation));
            Assert.Contains("Datenstand wurde inzwischen", conflict.Message);
            Assert.Equal(new[] { "SV Nord" }, W6100MultiUser.LoadAuthoritativeData().Clubs);

            // A change made outside W is a new generation too, and the sync timer gets it.
            File.SetLastWriteTimeUtc(Path.Combine(folder, "w-wettkaempfe.xml"), DateTime.UtcNow.AddMinutes(1));
            AppData newer;
            Assert.True(W6100MultiUser.TryGetNewerData(generation + 1, out newer));
            // The file's newer write time counts as one more generation: g + 1 becomes g + 2.
            Assert.Equal(generation + 2, W6100MultiUser.KnownGeneration);
        }

        [Fact]
        public void ServerAndClientShareDataLocksAndGenerations()
        {
            // Port=0 is given in the ini; the port in use is read from ServerPort.
            Start("Rolle=Server\r\nPort=0\r\nCode=123456\r\n");
            Assert.True(W6100MultiUser.IsServer);
            // The six-digit code is shown in two groups of three.
            Assert.Equal("123 456", W6100MultiUser.ServerPairingCodeDisplay);
            int port = W6100MultiUser.ServerPort;
            // A link with the wrong code fails already at "hello", while a code typed with a space
            // below is accepted.
            Assert.Throws<IOException>(() => new W6100MultiUser.Link("127.0.0.1", port, "654321", "fremd").Call("hello", 0, "", "", ""));
            var client = new W6100MultiUser.Link("127.0.0.1", port, "123 456", "Platz-2");

            // The client loads and saves through the server.
            var loaded = client.Call("load", 0, "", "", "");
            AppData data = W6100MultiUser.CloneForTransaction(W6100MultiUser.LoadAuthoritativeData());
            data.Clubs.Add("SV Client");
            // A save sent with the loaded generation returns the next one.
            long clientGeneration = client.Call("save", loaded.Number, "", "", Xml(data)).Number;
            Assert.Equal(loaded.Number + 1, clientGeneration);
            long serverGeneration;
            AppData onServer = W6100MultiUser.LoadAuthoritativeData(out serverGeneration);
            Assert.Contains("SV Client", onServer.Clubs);
            // Only the client with the right code is counted.
            Assert.Equal(1, W6100MultiUser.ConnectedClientCount);

            // A participant lock held by the server is refused to the client until it is released.
            string message;
            Assert.True(W6100MultiUser.TryAcquireParticipantLock("wk1", "t1", out message));
            Assert.Throws<InvalidOperationException>(() => client.Call("lock", 0, "wk1", "t1", ""));
            W6100MultiUser.ReleaseParticipantLock("wk1", "t1");
            client.Call("lock", 0, "wk1", "t1", "");
            // Once the client holds the lock, the server is refused, and the message names the
            // client's seat "Platz-2".
            Assert.False(W6100MultiUser.TryAcquireParticipantLock("wk1", "t1", out message));
            Assert.Contains("Platz-2", message);

            // Exclusive maintenance waits for connected clients.
            Assert.False(W6100MultiUser.TryBeginExclusiveMaintenance("Komplettreset", out message));

            // The server saves; the client's stale save is a conflict, and it sees the newer generation.
            onServer.Clubs.Add("SV Server");
            W6100MultiUser.SaveAuthoritativeData(onServer, serverGeneration);
            // The server's save moved the generation on, so the client's save at its old
            // generation is refused.
            var stale = Assert.Throws<InvalidOperationException>(() => client.Call("save", clientGeneration, "", "", Xml(data)));
            Assert.Contains("Datenstand wurde inzwischen", stale.Message);
            var newer = client.Call("newer", clientGeneration, "", "", "");
            Assert.Equal(serverGeneration + 1, newer.Number);
            Assert.Contains("SV Server", newer.Xml);
            // Asking with the current generation returns empty XML: nothing is newer.
            Assert.Equal("", client.Call("newer", newer.Number, "", "", "").Xml);
        }

        static string Xml(AppData data)
        {
            // Serializes AppData with XmlSerializer as the payload of a client's save.
            using (var writer = new StringWriter()) { new System.Xml.Serialization.XmlSerializer(typeof(AppData)).Serialize(writer, data); return writer.ToString(); }
        }

        [Fact]
        public void LanReceiverTakesAPackageFromTheMSenderAndRefusesAWrongCode()
        {
            Assert.True(W2520LanServer.PrivateAddress(IPAddress.Loopback, false));
            Assert.False(W2520LanServer.PrivateAddress(IPAddress.Parse("192.168.1.20"), false));
            Environment.SetEnvironmentVariable("W_LOOPBACK", null);
            Assert.True(W2520LanServer.PrivateAddress(IPAddress.Parse("172.20.0.4"), false));
            Assert.False(W2520LanServer.PrivateAddress(IPAddress.Parse("172.32.0.4"), false));
            Assert.False(W2520LanServer.PrivateAddress(IPAddress.Loopback, false));
            // With false as last argument the constructor refuses loopback; the server below is
            // built on loopback with true.
            Assert.Throws<ArgumentException>(() => new W2520LanServer(IPAddress.Loopback, p => { }, false));

            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
            string package = Path.Combine(folder, "m-paket.smx");
            // The package is copied so the answer file lands in the temp folder next to the copy.
            File.Copy(Path.Combine(root, "tests", "SchiesssportManagerW.Tests", "Data", "m-paket.smx"), package);
            W2520LanServer.Packet received = null;
            // Set from the receive callback, so the test can wait with a timeout.
            var arrived = new ManualResetEventSlim();
            using (var server = new W2520LanServer(IPAddress.Loopback, p => { received = p; arrived.Set(); }, true))
            {
                Assert.StartsWith("http://127.0.0.1:", server.Address);
                Func<string, Process> send = code => Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(root, "stubs", "m-app-sender.py") + "\" " + server.Address + " " + code + " \"" + package + "\" --wait 30") { UseShellExecute = false, RedirectStandardOutput = true });

                using (Process wrong = send("000000"))
                {
                    Assert.True(wrong.WaitForExit(30000));
                    // With a wrong code the sender exits with 1 and nothing is received.
                    Assert.Equal(1, wrong.ExitCode);
                    Assert.Null(received);
                }
                using (Process sender = send(server.Code))
                {
                    Assert.True(arrived.Wait(30000));
                    Assert.Equal(File.ReadAllText(package), received.Payload);
                    // A received package stays unacknowledged until Commit.
                    Assert.False(server.Acknowledged(received.Id));
                    string answer = "{\"Format\":\"SCHIESSSPORT-MANAGER-EXCHANGE\",\"Direction\":\"W-TO-M\",\"Recipient\":{\"Id\":\"a3f1c9e27b5d4e8f9a0b1c2d3e4f5a6b\"}}";
                    server.Stage(answer);
                    // The answer is staged before Commit. The sender then exits with 0, and the
                    // answer is written next to the package as .rueck.smx.
                    server.Commit(received.Id);
                    Assert.True(sender.WaitForExit(30000));
                    Assert.Equal(0, sender.ExitCode);
                    Assert.True(server.Acknowledged(received.Id));
                    Assert.Equal(answer, File.ReadAllText(package + ".rueck.smx"));
                }
            }
        }
    }
}
