/*
 * Keeps this installation's network role in a small settings file and routes every load, save and
 * participant lock of the data store through one of three paths: a single workstation or a server
 * reads and writes the file pair directly under one shared lock (Gate), while a client sends each
 * request as one TCP exchange through Link. A save must name the generation it was loaded at, and
 * CurrentGeneration compares a recorded stamp of both files, so an outside change counts too. On a
 * server, AcceptLoop hands each connection to Serve and then Handle, which admits clients,
 * refreshes their last-seen time and answers through the same local methods; SearchLoop answers
 * the UDP search. Initialize must run before any other call, since without it the file paths are
 * empty and CurrentGeneration throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace SchiesssportManagerW
{
    /// <summary>
    /// The network role of this installation, kept as plain "key=value" lines in w6100-netzwerk.ini
    /// beside the data files (Rolle=Local|Server|Client, Server=host[:port] of the server a client
    /// uses (empty: search by UDP 52101), Code=pairing code (the server creates its own, a client
    /// holds the one the server shows), Port=TCP port (52100), Arbeitsplatz=this workstation's id).
    /// The role dialog writes it and calls W6100MultiUser.Initialize again to switch.
    /// </summary>
    internal sealed class W6100NetworkSettings
    {
        internal const string FileName = "w6100-netzwerk.ini";
        /// <summary>
        /// A missing settings file leaves these defaults, so an installation without the file works
        /// as a single workstation.
        /// </summary>
        internal W6100NetworkRole Role = W6100NetworkRole.Local;
        internal string Server = "", Code = "", Workstation = "";
        internal int Port = 52100;

        /// <summary>
        /// The setting W_LOOPBACK=1 (environment) keeps every network use of W on 127.0.0.1: the
        /// server listens there, the UDP search asks there instead of broadcasting, and the LAN
        /// receiver offers the loopback address instead of the private ones.
        /// </summary>
        internal static bool LoopbackOnly { get { return Environment.GetEnvironmentVariable("W_LOOPBACK") == "1"; } }

        /// <summary>
        /// Keys the method does not know are skipped, and a key that appears twice keeps its last
        /// value.
        /// </summary>
        internal static W6100NetworkSettings Load(string file)
        {
            var result = new W6100NetworkSettings();
            if (!File.Exists(file)) return result;
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                // The line is split at its first '=', so "Server=host:52100" gives the key
                // "Server" and the value "host:52100"; lines without '=' or that begin with it are
                // skipped.
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                string key = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1).Trim();
                // The match ignores case. If the text does not parse, TryParse still writes the
                // enum's default value into Role, and int.TryParse on a bad Port writes 0, which
                // makes the server pick a free port.
                if (key == "Rolle") Enum.TryParse(value, true, out result.Role);
                else if (key == "Server") result.Server = value;
                else if (key == "Code") result.Code = value;
                else if (key == "Port") int.TryParse(value, out result.Port);
                else if (key == "Arbeitsplatz") result.Workstation = value;
            }
            return result;
        }

        internal void Save(string file)
        {
            // Writes all five keys every time and replaces the whole file. Role is written by its
            // enum name, which Load parses back.
            File.WriteAllText(file, "Rolle=" + Role + "\r\nServer=" + Server + "\r\nCode=" + Code + "\r\nPort=" + Port + "\r\nArbeitsplatz=" + Workstation + "\r\n", new UTF8Encoding(false));
        }
    }

    /// <summary>
    /// The one way MainForm reads and writes its data. A single workstation and the server keep the
    /// authoritative pair w-wettkaempfe.xml / gemeinsame-stammdaten.xml in the data folder
    /// (W1703DataSeparation); every save names the generation it was loaded at, and a save against
    /// an older generation is refused with "Der Datenstand wurde inzwischen ..." (MainForm.DataStore.cs
    /// turns that into W6100GenerationConflictException). The generation lives in
    /// w6100-generation.txt together with a stamp of both files, so a change made outside this
    /// process also counts as a new generation. A server serves the same store to client
    /// workstations over TCP 52100 (pairing code required, at most W6320ProLicense.TotalWorkstations
    /// minus the server) and answers the search on UDP 52101; a client reads and writes only
    /// through its server.
    /// </summary>
    internal static class W6100MultiUser
    {
        internal const int DiscoveryPort = 52101;
        const string ServerHolder = "Server";
        const string Conflict = "Der Datenstand wurde inzwischen von einem anderen Arbeitsplatz geändert";
        /// <summary>
        /// Guards clients, locks, maintenance, known and every read or write of the data and
        /// manifest files; the server threads and the UI thread all take it.
        /// </summary>
        static readonly object Gate = new object();
        static readonly XmlSerializer Serializer = new XmlSerializer(typeof(AppData));
        /// <summary>
        /// Maps a client workstation id to the UTC time of its last admitted request; Prune drops
        /// entries older than 20 s.
        /// </summary>
        static readonly Dictionary<string, DateTime> clients = new Dictionary<string, DateTime>(StringComparer.Ordinal);
        /// <summary>
        /// Maps "competitionId/participantId" to its holder, either a client workstation id or
        /// "Server" for this process.
        /// </summary>
        static readonly Dictionary<string, string> locks = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// maintenance is null when no exclusive maintenance runs, and otherwise holds its reason.
        /// serverError holds the last start failure of the TCP listener or of the UDP search.
        /// </summary>
        static string dataFile = "", sharedFile = "", settingsFile = "", maintenance, serverError = "";
        static W6100NetworkSettings settings = new W6100NetworkSettings();
        static TcpListener tcp;
        static UdpClient udp;
        static Link link;
        /// <summary>
        /// The generation this process last loaded, saved or accepted. A client starts at 0 until
        /// its first load.
        /// </summary>
        static long known;

        internal static long KnownGeneration { get { lock (Gate) return known; } }
        /// <summary>
        /// A W2 installation is always a client, whatever the settings file says.
        /// </summary>
        internal static W6100NetworkRole ConfiguredRole { get { return W1703InstalledRole.IsW2 ? W6100NetworkRole.Client : settings.Role; } }
        internal static bool ClientModeSelected { get { return ConfiguredRole == W6100NetworkRole.Client; } }
        /// <summary>
        /// Becomes true only after the listener has started, so a server whose port could not be
        /// opened reports false.
        /// </summary>
        internal static bool IsServer { get { return tcp != null; } }
        /// <summary>True while a selected client mode has a working, admitted server connection.</summary>
        internal static bool IsClient { get { return ClientModeSelected && link != null && link.Admitted && link.Healthy; } }
        /// <summary>Asks the server again (at most every 10 s) when the last exchange is older than 5 s.</summary>
        internal static bool ClientConnectionHealthy { get { return ClientModeSelected && link != null && link.Probe(); } }
        internal static bool ClientWritesAllowed { get { return ClientConnectionHealthy && link.Admitted; } }
        /// <summary>
        /// Prunes first, so workstations silent for over 20 s are not counted.
        /// </summary>
        internal static int ConnectedClientCount { get { lock (Gate) { Prune(); return IsServer ? clients.Count : 0; } } }
        /// <summary>
        /// A six-digit code is shown in two groups, e.g. "123456" as "123 456". Handle strips the
        /// space again, so either form is accepted.
        /// </summary>
        internal static string ServerPairingCodeDisplay { get { string c = settings.Code ?? ""; return c.Length == 6 ? c.Substring(0, 3) + " " + c.Substring(3) : c; } }
        /// <summary>The TCP port the server actually listens on (Port=0 in the settings picks a free one).</summary>
        internal static int ServerPort { get { var l = tcp; return l == null ? 0 : ((IPEndPoint)l.LocalEndpoint).Port; } }

        /// <summary>
        /// Unavailable means the configured role is not running: the server did not start, or the
        /// client has no healthy, admitted connection.
        /// </summary>
        internal static W6100NetworkRole ActiveRole
        {
            get
            {
                switch (ConfiguredRole)
                {
                    case W6100NetworkRole.Server: return IsServer ? W6100NetworkRole.Server : W6100NetworkRole.Unavailable;
                    case W6100NetworkRole.Client: return IsClient ? W6100NetworkRole.Client : W6100NetworkRole.Unavailable;
                    default: return W6100NetworkRole.Local;
                }
            }
        }

        internal static string StatusMessage
        {
            get
            {
                switch (ConfiguredRole)
                {
                    case W6100NetworkRole.Server:
                        // serverError is appended even while the server runs. There it can only
                        // hold the UDP search failure, which starts with a space.
                        return IsServer ? "Server aktiv auf TCP " + ServerPort + " (Suche UDP " + DiscoveryPort + "): " + ConnectedClientCount + " von " + MaxClients + " Client-Arbeitsplätzen verbunden." + serverError
                            : "Der Server konnte nicht gestartet werden: " + serverError;
                    case W6100NetworkRole.Client:
                        if (link == null) return "Client-Arbeitsplatz ohne Serververbindung.";
                        return IsClient ? "Verbunden mit dem Server " + link.Endpoint + " (Datenstand " + KnownGeneration + ")."
                            : "Keine Schreibfreigabe vom Server: " + link.LastError;
                    default: return "Einzelplatz: Die Daten liegen im W-Datenordner dieses Computers.";
                }
            }
        }

        /// <summary>
        /// One licence place belongs to the server. For example, 3 workstations allow 2 clients,
        /// while 1 or 0 allow none, so every new client is refused.
        /// </summary>
        static int MaxClients { get { return Math.Max(0, W6320ProLicense.TotalWorkstations - 1); } }

        /// <summary>
        /// Reads the role and starts it. Calling it again (after the role dialog changed
        /// w6100-netzwerk.ini) stops the previous server or client first.
        /// </summary>
        internal static void Initialize(string competitionFile, string sharedDataFile)
        {
            // Everything runs under Gate, so server threads never see a half-switched role.
            // StopNetwork first says goodbye from the old client link and closes the old
            // listeners.
            lock (Gate)
            {
                StopNetwork();
                dataFile = competitionFile; sharedFile = sharedDataFile;
                // The settings file lives in the folder of the competition file.
                settingsFile = Path.Combine(Path.GetDirectoryName(competitionFile), W6100NetworkSettings.FileName);
                settings = W6100NetworkSettings.Load(settingsFile);
                // The workstation id is made once from the machine name and 8 hex digits, then
                // saved. If the save fails, a new id is made on the next start.
                if (string.IsNullOrWhiteSpace(settings.Workstation)) { settings.Workstation = Environment.MachineName + "-" + Guid.NewGuid().ToString("N").Substring(0, 8); TrySaveSettings(); }
                // Clients, locks and maintenance belong to the previous role and are dropped.
                clients.Clear(); locks.Clear(); maintenance = null; serverError = "";
                // A client never touches the data files, so no local generation is read. known
                // stays 0 until the server answers a load.
                if (ConfiguredRole == W6100NetworkRole.Client)
                {
                    link = new Link(settings.Server, settings.Port, settings.Code, settings.Workstation);
                    known = 0;
                    return;
                }
                // This may already raise the generation when the files changed since the manifest
                // was written.
                known = CurrentGeneration();
                if (ConfiguredRole == W6100NetworkRole.Server) StartServer();
            }
        }

        /// <summary>Accepts the files MigrateLegacy just wrote as a new generation.</summary>
        internal static void ReloadServerDataFromDiskAfterMigration()
        {
            // Only the process that owns the files can accept them.
            if (ClientModeSelected) return;
            lock (Gate) known = CurrentGeneration();
        }

        internal static AppData LoadAuthoritativeData() { long ignored; return LoadAuthoritativeData(out ignored); }

        internal static AppData LoadAuthoritativeData(out long generation)
        {
            if (ClientModeSelected)
            {
                // A refused or unreachable server surfaces as the IOException from Link.Call.
                Reply reply = RequireLink().Call("load", 0, "", "", "");
                lock (Gate) known = generation = reply.Number;
                return FromXml(reply.Xml);
            }
            // Reading the generation and the files under Gate keeps a concurrent server save from
            // landing between the two.
            lock (Gate)
            {
                generation = CurrentGeneration();
                AppData result = LoadPair();
                known = generation;
                return result;
            }
        }

        /// <summary>
        /// Stores data if the store is still at expectedGeneration. A single workstation and the
        /// server return the object they saved; a client returns the state as the server now holds it.
        /// </summary>
        internal static AppData SaveAuthoritativeData(AppData data, long expectedGeneration)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (ClientModeSelected)
            {
                // The method returns a new object deserialized from the XML it sent, not the
                // caller's instance.
                string xml = ToXml(data);
                Reply reply = RequireLink().Call("save", expectedGeneration, "", "", xml);
                lock (Gate) known = reply.Number;
                return FromXml(xml);
            }
            // Local saves use the "Server" holder, so exclusive maintenance started in this
            // process does not block its own saves.
            long stored = SaveLocal(data, expectedGeneration, ServerHolder);
            lock (Gate) known = stored;
            return data;
        }

        /// <summary>
        /// Every failure, including an unreachable server or a broken file pair, gives false with
        /// data null, so a polling caller just tries again later.
        /// </summary>
        internal static bool TryGetNewerData(long generation, out AppData data)
        {
            data = null;
            try
            {
                if (ClientModeSelected)
                {
                    Reply reply = RequireLink().Call("newer", generation, "", "", "");
                    // The server sends an empty Xml when its generation is not newer than the one
                    // asked about.
                    if (string.IsNullOrEmpty(reply.Xml)) return false;
                    data = FromXml(reply.Xml);
                    lock (Gate) known = reply.Number;
                    return true;
                }
                lock (Gate)
                {
                    long current = CurrentGeneration();
                    // For example, asking with 7 while the store is at 7 gives false, and at 8 it
                    // loads the pair and records 8.
                    if (current <= generation) return false;
                    data = LoadPair();
                    known = current;
                    return true;
                }
            }
            catch { data = null; return false; }
        }

        /// <summary>
        /// A deep copy by an XML round trip, so only what XmlSerializer writes for AppData
        /// survives.
        /// </summary>
        internal static AppData CloneForTransaction(AppData data) { return FromXml(ToXml(data)); }

        internal static bool TryAcquireParticipantLock(string competitionId, string participantId, out string message)
        {
            message = "";
            // On this process a lock is held as "Server". Taking a lock one already holds succeeds
            // again.
            if (!ClientModeSelected) return TryLock(ServerHolder, competitionId, participantId, out message);
            // Both kinds of failure, a refused or unreachable server and a lock held elsewhere,
            // are turned into message and false.
            try { RequireLink().Call("lock", 0, competitionId, participantId, ""); return true; }
            catch (Exception ex) { message = ex.Message; return false; }
        }

        internal static void ReleaseParticipantLock(string competitionId, string participantId)
        {
            if (!ClientModeSelected) { Unlock(ServerHolder, competitionId, participantId); return; }
            // Unlock failures are ignored. The server drops a silent client's locks after 20 s on
            // its own.
            try { RequireLink().Call("unlock", 0, competitionId, participantId, ""); } catch { }
        }

        /// <summary>
        /// Exclusive maintenance runs only where the data lives, and on a server only while no
        /// client workstation is connected; during it clients can neither save nor lock.
        /// </summary>
        internal static bool TryBeginExclusiveMaintenance(string reason, out string error)
        {
            error = "";
            if (ClientModeSelected) { error = "Diese Wartung ist nur am Server-Arbeitsplatz möglich."; return false; }
            lock (Gate)
            {
                Prune();
                // Only one maintenance runs at a time; a second request is refused with the reason
                // of the running one.
                if (maintenance != null) { error = "Es läuft bereits eine exklusive Wartung: " + maintenance; return false; }
                // Prune has just removed silent clients, so only workstations heard from in the
                // last 20 s block maintenance.
                if (clients.Count > 0) { error = "Exklusive Wartung (" + reason + ") ist nicht möglich, solange " + clients.Count + " Client-Arbeitsplatz/-plätze verbunden sind. Bitte die Clients zuerst beenden."; return false; }
                maintenance = string.IsNullOrWhiteSpace(reason) ? "Wartung" : reason;
                return true;
            }
        }

        /// <summary>The saved state is already stored; clients pick it up through its generation.</summary>
        internal static void CompleteExclusiveMaintenance(AppData saved)
        {
            // saved is not used here; the save itself already raised the generation.
            lock (Gate) maintenance = null;
        }

        internal static void CancelExclusiveMaintenance() { lock (Gate) maintenance = null; }

        // ---- the store (single workstation and server) ----

        static string ManifestFile { get { return Path.Combine(Path.GetDirectoryName(dataFile), "w6100-generation.txt"); } }

        /// <summary>
        /// Gives "length@ticks" per file, or "-" for a missing one, joined by '|'. When both files
        /// are missing it gives "", which matches a manifest with no second line.
        /// </summary>
        static string Stamp()
        {
            var w = new FileInfo(dataFile); var s = new FileInfo(sharedFile);
            if (!w.Exists && !s.Exists) return "";
            return (w.Exists ? w.Length + "@" + w.LastWriteTimeUtc.Ticks : "-") + "|" + (s.Exists ? s.Length + "@" + s.LastWriteTimeUtc.Ticks : "-");
        }

        /// <summary>A stamp that differs from the recorded one (a change outside W) is a new generation.</summary>
        static long CurrentGeneration()
        {
            // Every store path needs the file paths set by Initialize.
            if (string.IsNullOrEmpty(dataFile)) throw new InvalidOperationException("Die W-Datenhaltung ist nicht initialisiert.");
            // The manifest's first line is the generation and its second the stamp. For example, a
            // manifest "5" with a stamp that no longer matches the files gives 6, and 6 is written
            // back. Without a manifest and without files the result is 0. A manifest missing while
            // files exist gives 1. An unreadable first line parses as 0.
            string[] lines = File.Exists(ManifestFile) ? File.ReadAllLines(ManifestFile) : new string[0];
            long generation = 0;
            if (lines.Length > 0) long.TryParse(lines[0], out generation);
            string recorded = lines.Length > 1 ? lines[1] : "", now = Stamp();
            if (recorded != now) { generation++; WriteManifest(generation); }
            return generation;
        }

        /// <summary>
        /// The stamp is taken when the manifest is written, after the files, so the next
        /// CurrentGeneration finds it equal and does not count our own save twice.
        /// </summary>
        static void WriteManifest(long generation)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ManifestFile));
            File.WriteAllText(ManifestFile, generation + "\n" + Stamp() + "\n");
        }

        /// <summary>Both files or neither: a pair with one file missing is never completed from defaults.</summary>
        static AppData LoadPair()
        {
            // With no files at all the store starts empty. With only one file it throws rather
            // than filling the other half with defaults.
            bool w = File.Exists(dataFile), s = File.Exists(sharedFile);
            if (!w && !s) return new AppData();
            if (!w || !s) throw new InvalidDataException("Von den beiden W-Datendateien fehlt " + (w ? sharedFile : dataFile) + ". Der Datenstand wird nicht aus einer Einzeldatei ergänzt.");
            return W1703DataSeparation.Merge(W1703DataSeparation.TryLoad(dataFile), W1703DataSeparation.TryLoad(sharedFile));
        }

        /// <summary>
        /// Exclusive maintenance blocks only client saves. Saves held by "Server" still pass.
        /// </summary>
        static long SaveLocal(AppData data, long expectedGeneration, string holder)
        {
            lock (Gate)
            {
                if (maintenance != null && holder != ServerHolder)
                    throw new InvalidOperationException("Am Server läuft eine exklusive Wartung (" + maintenance + "). Speichern ist bis zu ihrem Ende gesperrt.");
                // An outside change raises the generation inside this call. For example, data
                // loaded at 4 and saved while the store is still at 4 writes, records 5 and
                // returns 5. If a client saved in between, the store is at 5 and the save throws
                // the conflict text without writing.
                long current = CurrentGeneration();
                if (current != expectedGeneration)
                    throw new InvalidOperationException(Conflict + " (geladen: " + expectedGeneration + ", aktuell: " + current + "). Der eigene Stand wurde nicht gespeichert.");
                // Both files are written before the manifest. If a write fails partway, the
                // manifest keeps the old stamp, so the next CurrentGeneration sees changed files
                // and counts a new generation.
                W1703DataSeparation.SaveCompetition(data, dataFile);
                W1703DataSeparation.SaveShared(data, sharedFile);
                WriteManifest(current + 1);
                return current + 1;
            }
        }

        /// <summary>
        /// The key joins both ids with '/', with null read as "", e.g. "c1/p7". A lock held by the
        /// same holder is taken again without error.
        /// </summary>
        static bool TryLock(string holder, string competitionId, string participantId, out string message)
        {
            message = "";
            string key = (competitionId ?? "") + "/" + (participantId ?? ""), owner;
            lock (Gate)
            {
                Prune();
                // During maintenance only the "Server" holder may lock.
                if (maintenance != null && holder != ServerHolder) { message = "Am Server läuft eine exklusive Wartung (" + maintenance + ")."; return false; }
                if (locks.TryGetValue(key, out owner) && owner != holder)
                {
                    message = "Dieser Teilnehmer wird gerade am Arbeitsplatz " + (owner == ServerHolder ? "Server" : owner) + " bearbeitet. Bitte später erneut versuchen.";
                    return false;
                }
                locks[key] = holder;
                return true;
            }
        }

        /// <summary>
        /// Only the holder releases its lock; a release by anyone else, or of a key never locked,
        /// does nothing.
        /// </summary>
        static void Unlock(string holder, string competitionId, string participantId)
        {
            string key = (competitionId ?? "") + "/" + (participantId ?? ""), owner;
            lock (Gate) if (locks.TryGetValue(key, out owner) && owner == holder) locks.Remove(key);
        }

        /// <summary>A client silent for 20 s (it polls every 2.5 s) is gone, and so are its locks.</summary>
        static void Prune()
        {
            // Callers hold Gate. For example, a client last heard at 10:00:00 is removed on any
            // call after 10:00:20.
            foreach (string id in clients.Where(x => DateTime.UtcNow - x.Value > TimeSpan.FromSeconds(20)).Select(x => x.Key).ToList())
                Forget(id);
        }

        /// <summary>
        /// Locks are removed together with their client, so a crashed workstation cannot block a
        /// participant for ever.
        /// </summary>
        static void Forget(string id)
        {
            clients.Remove(id);
            foreach (string key in locks.Where(x => x.Value == id).Select(x => x.Key).ToList()) locks.Remove(key);
        }

        /// <summary>
        /// One serializer serves all calls. FromXml throws on XML that is not AppData, which Serve
        /// turns into an error reply.
        /// </summary>
        static string ToXml(AppData data) { using (var writer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture)) { Serializer.Serialize(writer, data); return writer.ToString(); } }
        static AppData FromXml(string xml) { using (var reader = new StringReader(xml)) return (AppData)Serializer.Deserialize(reader); }

        /// <summary>
        /// A failed settings write is ignored; the values stay in memory for this run.
        /// </summary>
        static void TrySaveSettings() { try { settings.Save(settingsFile); } catch { } }

        /// <summary>
        /// link is read once, so a concurrent Initialize that sets it to null cannot strike between
        /// the check and the use.
        /// </summary>
        static Link RequireLink()
        {
            Link current = link;
            if (current == null) throw new IOException("Client-Arbeitsplatz ohne Serververbindung.");
            return current;
        }

        // ---- server ----

        static void StartServer()
        {
            // The pairing code is six digits from 100000 to 999999. It is made once and saved, so
            // clients keep working after a restart.
            if (string.IsNullOrWhiteSpace(settings.Code)) { settings.Code = new Random().Next(100000, 1000000).ToString(System.Globalization.CultureInfo.InvariantCulture); TrySaveSettings(); }
            IPAddress bind = W6100NetworkSettings.LoopbackOnly ? IPAddress.Loopback : IPAddress.Any;
            try
            {
                // tcp is set only after Start succeeds, so a port already in use leaves IsServer
                // false with the reason in serverError.
                var listener = new TcpListener(bind, settings.Port);
                listener.Start();
                tcp = listener;
                new Thread(() => AcceptLoop(listener)) { IsBackground = true, Name = "W6100 TCP" }.Start();
            }
            catch (Exception ex) { serverError = ex.Message; return; }
            // A missing UDP search does not stop the server. Clients with a configured address
            // still connect, and the message is appended to the active status.
            try
            {
                var search = new UdpClient(new IPEndPoint(bind, DiscoveryPort));
                udp = search;
                new Thread(() => SearchLoop(search)) { IsBackground = true, Name = "W6100 UDP" }.Start();
            }
            catch (Exception ex) { serverError = " Suche UDP " + DiscoveryPort + " nicht verfügbar: " + ex.Message; }
        }

        static void StopNetwork()
        {
            // The goodbye is best effort. It lets the server free this workstation's place and
            // locks at once rather than after 20 s.
            if (link != null) { try { link.Call("bye", 0, "", "", ""); } catch { } link = null; }
            // Stopping the listener makes AcceptTcpClient throw, which ends AcceptLoop. Closing
            // the UDP client ends SearchLoop the same way.
            if (tcp != null) { try { tcp.Stop(); } catch { } tcp = null; }
            if (udp != null) { try { udp.Close(); } catch { } udp = null; }
        }

        /// <summary>
        /// Each connection carries exactly one request and is served on the thread pool, so a slow
        /// client does not hold up the next accept.
        /// </summary>
        static void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient connection;
                try { connection = listener.AcceptTcpClient(); } catch { return; }
                Task.Run(() => Serve(connection));
            }
        }

        /// <summary>
        /// A SocketException ends the loop only once this socket is no longer the current one; on
        /// the live socket the loop keeps listening.
        /// </summary>
        static void SearchLoop(UdpClient search)
        {
            while (true)
            {
                try
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] request = search.Receive(ref from);
                    // Only the exact text is answered. The answer carries just the TCP port, and
                    // the client takes the address from the sender of the datagram.
                    if (Encoding.ASCII.GetString(request) != "W6100-SUCHE") continue;
                    byte[] answer = Encoding.ASCII.GetBytes("W6100-SERVER;" + ServerPort);
                    search.Send(answer, answer.Length, from);
                }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { if (udp != search) return; }
            }
        }

        /// <summary>
        /// Reads one request in the order Link.Call writes it: the magic, op, id, code, an Int64
        /// number, a, b and xml, with strings length-prefixed by BinaryWriter. It answers with a
        /// byte state, the message, an Int64 number and xml.
        /// </summary>
        static void Serve(TcpClient connection)
        {
            using (connection)
            {
                // Read, write and timeout faults end the exchange silently and the connection is
                // closed; the client sees a failed read.
                try
                {
                    connection.ReceiveTimeout = connection.SendTimeout = 15000;
                    var stream = connection.GetStream();
                    var reader = new BinaryReader(stream, Encoding.UTF8);
                    var writer = new BinaryWriter(stream, Encoding.UTF8);
                    // A wrong magic closes the connection without any reply.
                    if (reader.ReadString() != Link.Magic) return;
                    string op = reader.ReadString(), id = reader.ReadString(), code = reader.ReadString();
                    long number = reader.ReadInt64();
                    string a = reader.ReadString(), b = reader.ReadString(), xml = reader.ReadString();
                    Reply reply;
                    // Failures inside Handle, such as a generation conflict or maintenance, reach
                    // the client as state 2 with their message.
                    try { reply = Handle(op, id, code, number, a, b, xml); }
                    catch (Exception ex) { reply = new Reply { State = 2, Message = ex.Message }; }
                    writer.Write(reply.State); writer.Write(reply.Message ?? ""); writer.Write(reply.Number); writer.Write(reply.Xml ?? "");
                    writer.Flush();
                }
                catch { }
            }
        }

        /// <summary>
        /// Admission first: the pairing code must match, and a workstation not yet known is
        /// refused while maintenance runs or when the licence's client places are taken.
        /// </summary>
        static Reply Handle(string op, string id, string code, long number, string a, string b, string xml)
        {
            // All requests run under Gate, so client saves, local saves and locks are strictly
            // serialized.
            lock (Gate)
            {
                // Spaces are removed before the ordinal comparison, so both the displayed "123
                // 456" and "123456" match.
                if (string.IsNullOrWhiteSpace(id) || !string.Equals(code.Replace(" ", ""), settings.Code, StringComparison.Ordinal))
                    return new Reply { State = 1, Message = "Der Kopplungscode passt nicht zu diesem Server." };
                // A goodbye is handled before admission, so a client can leave even when all
                // places are taken.
                if (op == "bye") { Forget(id); return new Reply(); }
                Prune();
                // Admission is checked only for unknown workstations. A client already counted
                // stays admitted during maintenance, though SaveLocal and TryLock then refuse its
                // saves and locks.
                if (!clients.ContainsKey(id))
                {
                    if (maintenance != null) return new Reply { State = 1, Message = "Am Server läuft eine exklusive Wartung (" + maintenance + ")." };
                    if (clients.Count >= MaxClients) return new Reply { State = 1, Message = "Die Lizenz erlaubt " + MaxClients + " Client-Arbeitsplätze; alle sind belegt." };
                }
                // Every admitted request refreshes the last-seen time, including one that then
                // fails.
                clients[id] = DateTime.UtcNow;
                switch (op)
                {
                    case "hello": return new Reply { Number = CurrentGeneration() };
                    case "load": { long g = CurrentGeneration(); return new Reply { Number = g, Xml = ToXml(LoadPair()) }; }
                    // For example, a client at 7 with the server at 9 gets the full data and 9. At
                    // 9 it gets only the number.
                    case "newer": { long g = CurrentGeneration(); return new Reply { Number = g, Xml = g > number ? ToXml(LoadPair()) : "" }; }
                    // The client's id is the holder, so maintenance refuses the save, and a stale
                    // generation throws the conflict text.
                    case "save": return new Reply { Number = SaveLocal(FromXml(xml), number, id) };
                    case "lock": { string message; return TryLock(id, a, b, out message) ? new Reply() : new Reply { State = 2, Message = message }; }
                    case "unlock": Unlock(id, a, b); return new Reply();
                    default: return new Reply { State = 2, Message = "Unbekannte Anfrage: " + op };
                }
            }
        }

        /// <summary>
        /// State 0 is success, 1 is refused admission (wrong code, maintenance or no free place),
        /// and 2 is a failed request.
        /// </summary>
        internal sealed class Reply { internal byte State; internal string Message = "", Xml = ""; internal long Number; }

        /// <summary>
        /// A client's connection to its server: one short TCP exchange per request. Without a
        /// configured address the server is searched by UDP 52101 (broadcast, or 127.0.0.1 with
        /// W_LOOPBACK=1).
        /// </summary>
        internal sealed class Link
        {
            /// <summary>
            /// Both sides send and check it as the first string; any other value ends the exchange
            /// at the server.
            /// </summary>
            internal const string Magic = "W6100/1";
            readonly string server, code, id;
            readonly int port;
            string endpoint;
            /// <summary>
            /// lastProbe is set at the start of every Call, so any request, not just Probe, counts
            /// as an attempt for the 10 s wait.
            /// </summary>
            DateTime lastSuccess = DateTime.MinValue, lastProbe = DateTime.MinValue;
            internal bool Healthy, Admitted;
            internal string LastError = "noch nicht verbunden";
            internal string Endpoint { get { return endpoint ?? server; } }

            internal Link(string server, int port, string code, string id)
            {
                this.server = server ?? ""; this.port = port; this.code = code ?? ""; this.id = id;
            }

            /// <summary>
            /// For example, healthy with the last success 3 s ago gives true without network
            /// traffic. Unhealthy with the last attempt 6 s ago gives false without traffic.
            /// Otherwise a "hello" decides.
            /// </summary>
            internal bool Probe()
            {
                if (Healthy && DateTime.UtcNow - lastSuccess < TimeSpan.FromSeconds(5)) return true;
                if (!Healthy && DateTime.UtcNow - lastProbe < TimeSpan.FromSeconds(10)) return false;
                try { Call("hello", 0, "", "", ""); } catch { }
                return Healthy;
            }

            /// <summary>Throws IOException when the server is unreachable or refuses, and the server's own message otherwise.</summary>
            internal Reply Call(string op, long number, string a, string b, string xml)
            {
                lastProbe = DateTime.UtcNow;
                Reply reply;
                try
                {
                    // The endpoint is resolved once and then reused. A configured name without a
                    // colon gets the port added, e.g. "pc1" with 52100 becomes "pc1:52100"; with
                    // no name the server is searched.
                    if (endpoint == null) endpoint = string.IsNullOrWhiteSpace(server) ? Discover() : (server.Contains(":") ? server : server + ":" + port);
                    // The split is at the last colon. A port that is not a number makes int.Parse
                    // throw, which is reported as an unreachable server.
                    int colon = endpoint.LastIndexOf(':');
                    using (var connection = new TcpClient())
                    {
                        // Connecting may take at most 3 s. A failed connect surfaces from Wait as
                        // an AggregateException, which the catch unwraps.
                        if (!connection.ConnectAsync(endpoint.Substring(0, colon), int.Parse(endpoint.Substring(colon + 1))).Wait(3000))
                            throw new IOException("Zeitüberschreitung beim Verbinden mit " + endpoint + ".");
                        connection.ReceiveTimeout = connection.SendTimeout = 15000;
                        var stream = connection.GetStream();
                        var writer = new BinaryWriter(stream, Encoding.UTF8);
                        writer.Write(Magic); writer.Write(op); writer.Write(id); writer.Write(code); writer.Write(number);
                        writer.Write(a ?? ""); writer.Write(b ?? ""); writer.Write(xml ?? ""); writer.Flush();
                        var reader = new BinaryReader(stream, Encoding.UTF8);
                        reply = new Reply { State = reader.ReadByte(), Message = reader.ReadString(), Number = reader.ReadInt64(), Xml = reader.ReadString() };
                    }
                }
                catch (Exception ex)
                {
                    // The inner exception gives the user the socket's own message rather than the
                    // wrapper's.
                    Exception inner = ex is AggregateException && ex.InnerException != null ? ex.InnerException : ex;
                    // A searched endpoint is forgotten on failure, so the next call searches
                    // again, for example after the server moved. A configured address is kept.
                    if (string.IsNullOrWhiteSpace(server)) endpoint = null;
                    Healthy = false; LastError = "Server nicht erreichbar: " + inner.Message;
                    throw new IOException(LastError, inner);
                }
                // Healthy means the server answered, even with a refusal. Admitted tracks only
                // state 1.
                Healthy = true; lastSuccess = DateTime.UtcNow;
                if (reply.State == 1) { Admitted = false; LastError = reply.Message; throw new IOException(reply.Message); }
                Admitted = true; LastError = "";
                // State 2 means the workstation is admitted but the request failed, and the
                // server's text, e.g. the generation conflict, is passed on unchanged.
                if (reply.State == 2) throw new InvalidOperationException(reply.Message);
                return reply;
            }

            /// <summary>
            /// Sends one request and takes the first answer within 1.5 s. A timeout throws a
            /// SocketException, which Call reports as an unreachable server.
            /// </summary>
            static string Discover()
            {
                using (var search = new UdpClient(new IPEndPoint(W6100NetworkSettings.LoopbackOnly ? IPAddress.Loopback : IPAddress.Any, 0)))
                {
                    search.EnableBroadcast = !W6100NetworkSettings.LoopbackOnly;
                    byte[] request = Encoding.ASCII.GetBytes("W6100-SUCHE");
                    search.Send(request, request.Length, new IPEndPoint(W6100NetworkSettings.LoopbackOnly ? IPAddress.Loopback : IPAddress.Broadcast, DiscoveryPort));
                    search.Client.ReceiveTimeout = 1500;
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    string answer = Encoding.ASCII.GetString(search.Receive(ref from));
                    if (!answer.StartsWith("W6100-SERVER;", StringComparison.Ordinal)) throw new IOException("Kein W-Server im Netz gefunden.");
                    // Skips the 13 characters of "W6100-SERVER;". An answer "W6100-SERVER;52100"
                    // from a sender gives that sender's address followed by ":52100".
                    return from.Address + ":" + answer.Substring(13);
                }
            }
        }
    }
}
