/*
 * Receives packages from the app over a minimal HTTP/1.1 listener, hands each one to a callback
 * and serves its later outcome. The constructor checks the address, draws a six-digit access code,
 * binds a free port and starts a background accept thread. Each connection runs on its own task:
 * Serve reads the request line, headers and body, and Handle dispatches by method and path. The
 * per-package state, the committed return packages, the acknowledgements and the one staged return
 * package are all guarded by gate. The expected order is: the callback receives a pending packet,
 * the host calls Stage and then Commit, or it calls Reject or Fail, the app polls /status and
 * fetches /rueckpaket, and finally it posts /quittung.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SchiesssportManagerW
{
    /// <summary>
    /// The LAN receiver the M app sends an .smx package to (MainForm.LanReceiver.cs). A small HTTP/1.1
    /// server on one private address and a free port; every request carries the access code shown
    /// in the dialog as "?code=...":
    ///   POST /paket          body = the .smx JSON (UTF-8, at most 25 MB) → {"id":"…","state":"pending"}
    ///   GET  /status?id=…    → {"id":"…","state":"pending|committed|rejected|failed","return":true|false}
    ///   GET  /rueckpaket?id=… the return package committed with that package, exactly as staged;
    ///                        without id the one staged while no package is pending (204 when none)
    ///   POST /quittung?id=…  the app confirms it has the outcome (and the return package)
    /// A wrong code gets 403. An accepted package goes to the callback; W then stages a return
    /// package and commits, or rejects, or fails the package.
    /// </summary>
    internal sealed class W2520LanServer : IDisposable
    {
        internal sealed class Packet
        {
            internal string Id;
            internal string Payload;
        }

        /// <summary>
        /// 25 × 1024 × 1024 bytes, the 25 MB body limit checked against Content-Length.
        /// </summary>
        const int MaxPayload = 26214400;
        readonly TcpListener listener;
        readonly Action<Packet> received;
        readonly object gate = new object();
        /// <summary>
        /// Maps a package id to "pending", "committed", "rejected" or "failed"; an id absent here
        /// gets 404 from the id-based requests.
        /// </summary>
        readonly Dictionary<string, string> states = new Dictionary<string, string>(StringComparer.Ordinal);
        readonly Dictionary<string, string> returns = new Dictionary<string, string>(StringComparer.Ordinal);
        readonly HashSet<string> acknowledged = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// The return package waiting for the next Commit; it is null when none is staged.
        /// </summary>
        string staged;

        internal string Address { get; private set; }
        internal string Code { get; private set; }

        /// <summary>Refuses any address that PrivateAddress does not accept.</summary>
        internal W2520LanServer(IPAddress address, Action<Packet> received, bool allowLoopback)
        {
            if (address == null || !PrivateAddress(address, allowLoopback))
                throw new ArgumentException("Der Empfang ist nur auf einer privaten Adresse im lokalen Netz erlaubt: " + address);
            this.received = received;
            byte[] random = new byte[4];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(random);
            // A random 32-bit value modulo 900000 lies in 0..899999, and adding 100000 gives
            // 100000..999999, so the code always has six digits. For example, 4000000000 % 900000
            // = 400000, which gives the code 500000.
            Code = (BitConverter.ToUInt32(random, 0) % 900000 + 100000).ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Port 0 lets the system pick a free port; the port is read back from LocalEndpoint
            // after Start.
            listener = new TcpListener(address, 0);
            listener.Start();
            Address = "http://" + address + ":" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            // A background thread does not keep the process alive after the dialog closes.
            new Thread(AcceptLoop) { IsBackground = true, Name = "W2520 LAN" }.Start();
        }

        /// <summary>
        /// 10/8, 172.16/12 and 192.168/16 are private. Loopback counts only when allowed or with the
        /// setting W_LOOPBACK=1, which then admits loopback instead of the private ranges.
        /// </summary>
        internal static bool PrivateAddress(IPAddress address, bool allowLoopback)
        {
            if (address == null) return false;
            if (IPAddress.IsLoopback(address)) return allowLoopback || W6100NetworkSettings.LoopbackOnly;
            // Under LoopbackOnly every non-loopback address is refused, and any non-IPv4 address
            // is refused in all cases.
            if (W6100NetworkSettings.LoopbackOnly || address.AddressFamily != AddressFamily.InterNetwork) return false;
            byte[] b = address.GetAddressBytes();
            return b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] <= 31) || (b[0] == 192 && b[1] == 168);
        }

        /// <summary>The return package for the app; it goes out with the next Commit or by GET /rueckpaket.</summary>
        internal void Stage(string payload)
        {
            // CheckJson throws before the lock is taken, so an invalid payload leaves any earlier
            // staged package in place.
            CheckJson(payload);
            lock (gate) staged = payload;
        }

        internal void Commit(string id) { Finish(id, "committed", true); }
        internal void Reject(string id) { Finish(id, "rejected", false); }
        internal void Fail(string id) { Finish(id, "failed", false); }
        internal bool Acknowledged(string id) { lock (gate) return id != null && acknowledged.Contains(id); }

        void Finish(string id, string state, bool withReturn)
        {
            lock (gate)
            {
                // An unknown id throws, while a known id has its state overwritten even when it is
                // already finished.
                if (id == null || !states.ContainsKey(id)) throw new InvalidOperationException("Unbekanntes Paket: " + id);
                states[id] = state;
                // Only Commit takes the staged package, binding it to this id and clearing it.
                // Reject and Fail leave it staged for a later Commit or for GET /rueckpaket
                // without an id.
                if (withReturn && staged != null) { returns[id] = staged; staged = null; }
            }
        }

        public void Dispose() { try { listener.Stop(); } catch { } }

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient connection;
                // Stopping the listener in Dispose makes AcceptTcpClient throw, and that ends this
                // loop.
                try { connection = listener.AcceptTcpClient(); } catch { return; }
                // Serving on the thread pool means a slow client does not hold up further accepts.
                Task.Run(() => Serve(connection));
            }
        }

        void Serve(TcpClient connection)
        {
            using (connection)
            {
                try
                {
                    // A read or write that exceeds 30 s throws, and the catch below closes the
                    // connection without a reply.
                    connection.ReceiveTimeout = connection.SendTimeout = 30000;
                    NetworkStream stream = connection.GetStream();
                    string[] request = ReadLine(stream).Split(' ');
                    int length = 0;
                    for (string header = ReadLine(stream); header.Length > 0; header = ReadLine(stream))
                        if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(header.Substring(15).Trim());
                    int status; string body;
                    if (request.Length < 2) { status = 400; body = "{}"; }
                    else if (length < 0 || length > MaxPayload) { status = 413; body = "{\"error\":\"zu gross\"}"; }
                    else
                    {
                        byte[] content = new byte[length];
                        // A single Read may return fewer bytes than asked for, so reading loops
                        // until the declared length. A client that closes early raises
                        // EndOfStreamException.
                        for (int read = 0; read < length;)
                        {
                            int n = stream.Read(content, read, length - read);
                            if (n <= 0) throw new EndOfStreamException();
                            read += n;
                        }
                        status = Handle(request[0], request[1], content, out body);
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                    // One request is served per connection, hence Connection: close. The reason
                    // phrase is only "OK" or "Error".
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " " + (status < 300 ? "OK" : "Error") + "\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(bytes, 0, bytes.Length);
                }
                catch { }
            }
        }

        int Handle(string method, string target, byte[] content, out string body)
        {
            body = "{}";
            int q = target.IndexOf('?');
            string path = q < 0 ? target : target.Substring(0, q);
            var query = new Dictionary<string, string>(StringComparer.Ordinal);
            if (q >= 0)
                foreach (string pair in target.Substring(q + 1).Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    // A pair with no '=' or an empty name is skipped, and a repeated name keeps
                    // its last value.
                    if (eq > 0) query[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
            string code, id;
            // The code is checked before the path, so a wrong or missing code gets 403 on every
            // path, including unknown ones.
            if (!query.TryGetValue("code", out code) || code != Code) { body = "{\"error\":\"Zugangscode falsch\"}"; return 403; }
            query.TryGetValue("id", out id);
            if (method == "POST" && path == "/paket")
            {
                string payload;
                // A decoder that throws on invalid UTF-8 is used, so bad bytes and non-object JSON
                // alike give 400.
                try { payload = new UTF8Encoding(false, true).GetString(content); CheckJson(payload); }
                catch { body = "{\"error\":\"kein gültiges SMX-JSON\"}"; return 400; }
                var packet = new Packet { Id = Guid.NewGuid().ToString("N"), Payload = payload };
                // The state is recorded before the callback runs, so a /status query made during
                // the callback already sees "pending".
                lock (gate) states[packet.Id] = "pending";
                // The callback runs on this connection's task, so the response waits for it. If it
                // throws, the package is marked failed and the reply is 503.
                try { received(packet); }
                catch { lock (gate) states[packet.Id] = "failed"; body = "{\"id\":\"" + packet.Id + "\",\"state\":\"failed\"}"; return 503; }
                body = "{\"id\":\"" + packet.Id + "\",\"state\":\"pending\"}";
                return 200;
            }
            lock (gate)
            {
                string state, back = null;
                if (id != null) returns.TryGetValue(id, out back);
                // This is handled before the id check. Without an id it returns the currently
                // staged package; with an id it returns that id's committed return package. An
                // empty result, including one for an unknown id, gives 204.
                if (method == "GET" && path == "/rueckpaket") { body = (id == null ? staged : back) ?? ""; return body.Length == 0 ? 204 : 200; }
                if (id == null || !states.TryGetValue(id, out state)) { body = "{\"error\":\"unbekanntes Paket\"}"; return 404; }
                if (method == "GET" && path == "/status")
                {
                    body = "{\"id\":\"" + id + "\",\"state\":\"" + state + "\",\"return\":" + (back == null ? "false" : "true") + "}";
                    return 200;
                }
                // An acknowledgement counts only once the package has an outcome; posting one
                // while the package is still pending falls through to 400.
                if (method == "POST" && path == "/quittung" && state != "pending") { acknowledged.Add(id); return 200; }
            }
            body = "{\"error\":\"unbekannte Anfrage\"}";
            return 400;
        }

        static void CheckJson(string payload)
        {
            if (SmxJsonParser.Parse(payload).Kind != SmxJsonKind.Object) throw new InvalidDataException("Das Paket ist kein JSON-Objekt.");
        }

        static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            // Each byte becomes one char, a CR is dropped and the line ends at LF. A line longer
            // than 8192 chars or a stream that ends before the LF throws.
            for (int c = stream.ReadByte(); c != '\n'; c = stream.ReadByte())
            {
                if (c < 0) throw new EndOfStreamException();
                if (c != '\r') line.Append((char)c);
                if (line.Length > 8192) throw new InvalidDataException();
            }
            return line.ToString();
        }
    }
}
