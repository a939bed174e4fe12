using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace SchiesssportManagerW
{
    /// <summary>
    /// Cloud-folder settings of this installation (w2500-einstellungen.xml in the data folder).
    /// Device names this installation, Group the data set that may be merged: snapshots of another
    /// group are refused. The password is only kept protected for the current Windows user.
    /// </summary>
    public sealed class W2500Settings
    {
        public string Device { get; set; } = "";
        public string Group { get; set; } = "";
        public string Folder { get; set; } = "";
        public string Username { get; set; } = "";
        public string ProtectedPassword { get; set; } = "";
        public bool SyncEnabled { get; set; }
        public bool BackupEnabled { get; set; }
        [XmlIgnore]
        public string RememberedPassword { set { ProtectedPassword = W2500LocalState.ProtectPassword(value); } }
        public W2500Settings Clone() { return (W2500Settings)MemberwiseClone(); }
    }

    /// <summary>
    /// One item of the W data: an element of a list of AppData (key Collection/Id, or the text of a
    /// plain string item) or a single object such as Settings. Fields hold each child element as
    /// XML ("#text" for a plain value). Clock is a version vector: device → number of changes.
    /// </summary>
    internal sealed class W2500Record
    {
        internal string Collection = "", Key = "";
        internal bool Deleted;
        internal Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.Ordinal);
        internal Dictionary<string, long> Clock { get; } = new Dictionary<string, long>(StringComparer.Ordinal);
    }

    internal sealed class W2500Snapshot
    {
        internal string Group = "", Device = "", SnapshotId = "";
        internal List<W2500Record> Records = new List<W2500Record>();
    }

    internal sealed class W2500Conflict
    {
        internal string RecordKey, Field, Local, Remote;
    }

    /// <summary>
    /// The cloud folder is a plain folder (one that OneDrive or a similar client keeps in sync).
    /// It counts as remote when it is a network path.
    /// </summary>
    internal sealed class W2500CloudFolder
    {
        readonly string folder;

        internal W2500CloudFolder(W2500Settings settings)
        {
            folder = settings == null || settings.Folder == null ? "" : settings.Folder.Trim();
            if (folder.Length == 0 || !Path.IsPathRooted(folder)) throw new InvalidOperationException("Es ist kein gültiger Cloud-Ordner eingestellt.");
        }

        internal bool IsRemote
        {
            get
            {
                if (folder.StartsWith(@"\\", StringComparison.Ordinal)) return true;
                try { return new DriveInfo(Path.GetPathRoot(folder)).DriveType == DriveType.Network; } catch { return false; }
            }
        }

        internal void Create() { Directory.CreateDirectory(folder); }

        internal List<string> List(string prefix)
        {
            if (!Directory.Exists(folder)) throw new DirectoryNotFoundException("Der Cloud-Ordner ist nicht erreichbar: " + folder);
            return Directory.GetFiles(folder, "*.json").Select(Path.GetFileName)
                .Where(x => x.StartsWith(prefix ?? "", StringComparison.Ordinal)).OrderBy(x => x, StringComparer.Ordinal).ToList();
        }

        internal string Read(string name) { return File.ReadAllText(PathOf(name), new UTF8Encoding(false, true)); }

        /// <summary>Writes through a temporary file, then reads the file back and checks it.</summary>
        internal void WriteVerified(string name, W2500Snapshot snapshot)
        {
            string text = W2500SyncCore.Encode(snapshot);
            W2510FormatsCore.Atomic(PathOf(name), temporary => File.WriteAllText(temporary, text, new UTF8Encoding(false)), delegate(string temporary)
            {
                if (W2500SyncCore.Hash(File.ReadAllText(temporary, new UTF8Encoding(false, true))) != W2500SyncCore.Hash(text)) throw new IOException("Die Sync-Datei wurde nicht korrekt geschrieben: " + name);
            });
            string written = Read(name);
            if (W2500SyncCore.Hash(written) != W2500SyncCore.Hash(text) || W2500SyncCore.Decode(written, snapshot.Group).SnapshotId != snapshot.SnapshotId)
                throw new IOException("Die Sync-Datei im Cloud-Ordner stimmt nach dem Schreiben nicht: " + name);
        }

        string PathOf(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name != Path.GetFileName(name) || name.Contains("..")) throw new ArgumentException("Ungültiger Dateiname: " + name);
            return Path.Combine(folder, name);
        }
    }

    /// <summary>
    /// Snapshots of the W data (the XML of AppData split into records) and their three-way merge.
    /// </summary>
    internal static class W2500SyncCore
    {
        const string Format = "W2500-SYNC";

        internal static string Hash(string text)
        {
            return W1101Installation.Sha256Hex(Encoding.UTF8.GetBytes(text ?? ""));
        }

        /// <summary>Parses XML with DTDs and external resolving switched off.</summary>
        internal static XElement SafeXml(string xml)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var reader = XmlReader.Create(new StringReader(xml ?? ""), settings)) return XElement.Load(reader);
        }

        /// <summary>0 equal, 1 a is newer, -1 b is newer, 2 both changed independently.</summary>
        internal static int Compare(Dictionary<string, long> a, Dictionary<string, long> b)
        {
            bool aNewer = false, bNewer = false;
            foreach (string device in a.Keys.Union(b.Keys))
            {
                long x, y; a.TryGetValue(device, out x); b.TryGetValue(device, out y);
                if (x > y) aNewer = true; else if (y > x) bNewer = true;
            }
            return aNewer && bNewer ? 2 : aNewer ? 1 : bNewer ? -1 : 0;
        }

        internal static W2500Record Copy(W2500Record record)
        {
            var copy = new W2500Record { Collection = record.Collection, Key = record.Key, Deleted = record.Deleted, Fields = new Dictionary<string, string>(record.Fields, StringComparer.Ordinal) };
            foreach (var tick in record.Clock) copy.Clock[tick.Key] = tick.Value;
            return copy;
        }

        /// <summary>
        /// Records of the data as it is now. A record that differs from the previous snapshot, and
        /// every record that has disappeared (kept as deleted), gets one more tick of this device.
        /// Unchanged data keeps the previous snapshot id.
        /// </summary>
        internal static W2500Snapshot Capture(string xml, W2500Snapshot previous, string group, string device)
        {
            var before = previous == null ? new Dictionary<string, W2500Record>() : previous.Records.ToDictionary(x => x.Key, StringComparer.Ordinal);
            var result = new W2500Snapshot { Group = group, Device = device, SnapshotId = Guid.NewGuid().ToString("N") };
            bool changed = previous == null;
            foreach (W2500Record record in Split(SafeXml(xml)))
            {
                W2500Record old;
                if (before.TryGetValue(record.Key, out old)) { foreach (var tick in old.Clock) record.Clock[tick.Key] = tick.Value; before.Remove(record.Key); }
                if (old == null || old.Deleted || !SameFields(old, record)) { Tick(record, device); changed = true; }
                result.Records.Add(record);
            }
            foreach (W2500Record gone in before.Values)
            {
                W2500Record tombstone = Copy(gone);
                if (!gone.Deleted) { tombstone.Deleted = true; tombstone.Fields.Clear(); Tick(tombstone, device); changed = true; }
                result.Records.Add(tombstone);
            }
            if (!changed) result.SnapshotId = previous.SnapshotId;
            return result;
        }

        /// <summary>
        /// Writes the snapshot's records into the AppData XML: every list of AppData holds exactly
        /// the snapshot's live records of that collection, single objects are replaced.
        /// </summary>
        internal static string ApplyToXml(string xml, W2500Snapshot snapshot)
        {
            XElement root = SafeXml(xml);
            foreach (var property in typeof(AppData).GetProperties())
            {
                List<W2500Record> records = snapshot.Records.Where(x => x.Collection == property.Name && !x.Deleted).ToList();
                XElement element = root.Element(property.Name);
                Type item = ListItem(property.PropertyType);
                if (item == null)
                {
                    if (records.Count == 0) continue;
                    XElement replacement = Build(property.Name, records[0]);
                    if (element == null) root.Add(replacement); else element.ReplaceWith(replacement);
                    continue;
                }
                if (element == null) { if (records.Count == 0) continue; root.Add(element = new XElement(property.Name)); }
                XElement first = element.Elements().FirstOrDefault();
                string itemName = first != null ? first.Name.LocalName : item == typeof(string) ? "string" : item.Name;
                element.RemoveNodes();
                foreach (W2500Record record in records) element.Add(Build(itemName, record));
            }
            return root.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Three-way merge of two snapshots against their last common baseline. The newer version
        /// of a record wins; when both changed, each field changed on one side only is taken from
        /// that side, and a field (or a delete) changed differently on both sides is a conflict:
        /// it is reported and chooseRemote decides (true = cloud value).
        /// </summary>
        internal static W2500Snapshot Merge(W2500Snapshot local, W2500Snapshot remote, W2500Snapshot baseline, Func<W2500Conflict, bool> chooseRemote, List<W2500Conflict> conflicts)
        {
            var remoteByKey = remote.Records.ToDictionary(x => x.Key, StringComparer.Ordinal);
            var baseByKey = baseline == null ? new Dictionary<string, W2500Record>() : baseline.Records.ToDictionary(x => x.Key, StringComparer.Ordinal);
            var result = new W2500Snapshot { Group = local.Group, Device = local.Device, SnapshotId = Guid.NewGuid().ToString("N") };
            foreach (W2500Record mine in local.Records)
            {
                W2500Record theirs, common;
                if (!remoteByKey.TryGetValue(mine.Key, out theirs)) { result.Records.Add(Copy(mine)); continue; }
                remoteByKey.Remove(mine.Key);
                baseByKey.TryGetValue(mine.Key, out common);
                int order = Compare(mine.Clock, theirs.Clock);
                W2500Record merged;
                if (order == -1) merged = Copy(theirs);
                else if (order == 1 || (mine.Deleted == theirs.Deleted && SameFields(mine, theirs))) merged = Copy(mine);
                else merged = MergeFields(mine, theirs, common, chooseRemote, conflicts);
                foreach (var tick in mine.Clock.Concat(theirs.Clock)) { long seen; merged.Clock.TryGetValue(tick.Key, out seen); merged.Clock[tick.Key] = Math.Max(seen, tick.Value); }
                result.Records.Add(merged);
            }
            foreach (W2500Record theirs in remote.Records) if (remoteByKey.ContainsKey(theirs.Key)) result.Records.Add(Copy(theirs));
            return result;
        }

        static W2500Record MergeFields(W2500Record mine, W2500Record theirs, W2500Record common, Func<W2500Conflict, bool> chooseRemote, List<W2500Conflict> conflicts)
        {
            bool commonLive = common != null && !common.Deleted;
            if (mine.Deleted || theirs.Deleted)
            {
                W2500Record live = mine.Deleted ? theirs : mine;
                if (mine.Deleted && theirs.Deleted) return Copy(mine);
                // A delete wins over an unchanged side; a side that changed after the common state
                // against a delete on the other side is a conflict about the whole record.
                if (commonLive && SameFields(live, common)) return Copy(mine.Deleted ? mine : theirs);
                if (!commonLive && common != null) return Copy(live);
                return Copy(Decide(mine.Key, "#deleted", mine.Deleted ? null : Build("Record", mine).ToString(), theirs.Deleted ? null : Build("Record", theirs).ToString(), chooseRemote, conflicts) ? theirs : mine);
            }
            W2500Record merged = Copy(mine);
            foreach (string field in mine.Fields.Keys.Concat(theirs.Fields.Keys).Distinct().ToList())
            {
                string a = Value(mine, field), b = Value(theirs, field), c = commonLive ? Value(common, field) : null, chosen;
                if (a == b || b == c) chosen = a;
                else if (a == c) chosen = b;
                else chosen = Decide(mine.Key, field, a, b, chooseRemote, conflicts) ? b : a;
                if (chosen == null) merged.Fields.Remove(field); else merged.Fields[field] = chosen;
            }
            return merged;
        }

        static bool Decide(string key, string field, string local, string remote, Func<W2500Conflict, bool> chooseRemote, List<W2500Conflict> conflicts)
        {
            var conflict = new W2500Conflict { RecordKey = key, Field = field, Local = local, Remote = remote };
            if (conflicts != null) conflicts.Add(conflict);
            return chooseRemote != null && chooseRemote(conflict);
        }

        internal static string Encode(W2500Snapshot snapshot)
        {
            var records = snapshot.Records.Select(r => new Dictionary<string, object> {
                { "Collection", r.Collection }, { "Key", r.Key }, { "Deleted", r.Deleted }, { "Clock", r.Clock }, { "Fields", r.Fields } }).ToList();
            return Json().Serialize(new Dictionary<string, object> {
                { "Format", Format }, { "Group", snapshot.Group }, { "Device", snapshot.Device }, { "SnapshotId", snapshot.SnapshotId }, { "Records", records } });
        }

        /// <summary>Reads an encoded snapshot; one of another group (when a group is given) is refused.</summary>
        internal static W2500Snapshot Decode(string encoded, string group)
        {
            var root = Json().DeserializeObject(encoded) as Dictionary<string, object>;
            if (root == null || Text(root, "Format") != Format) throw new InvalidDataException("Keine W-Sync-Datei.");
            var snapshot = new W2500Snapshot { Group = Text(root, "Group"), Device = Text(root, "Device"), SnapshotId = Text(root, "SnapshotId") };
            if (group != null && snapshot.Group != group) throw new InvalidDataException("Die Sync-Datei gehört zu einer anderen W-Gruppe (" + snapshot.Group + ").");
            foreach (Dictionary<string, object> item in ((object[])root["Records"]).Cast<Dictionary<string, object>>())
            {
                var record = new W2500Record { Collection = Text(item, "Collection"), Key = Text(item, "Key"), Deleted = Convert.ToBoolean(item["Deleted"]) };
                foreach (var tick in (Dictionary<string, object>)item["Clock"]) record.Clock[tick.Key] = Convert.ToInt64(tick.Value);
                foreach (var field in (Dictionary<string, object>)item["Fields"]) record.Fields[field.Key] = Convert.ToString(field.Value);
                snapshot.Records.Add(record);
            }
            return snapshot;
        }

        static JavaScriptSerializer Json() { return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }; }
        static string Text(Dictionary<string, object> map, string key) { object value; return map.TryGetValue(key, out value) ? Convert.ToString(value) : ""; }
        static string Value(W2500Record record, string field) { string value; return record.Fields.TryGetValue(field, out value) ? value : null; }
        static void Tick(W2500Record record, string device) { long n; record.Clock.TryGetValue(device ?? "", out n); record.Clock[device ?? ""] = n + 1; }

        static bool SameFields(W2500Record a, W2500Record b)
        {
            return a.Fields.Count == b.Fields.Count && a.Fields.All(f => { string v; return b.Fields.TryGetValue(f.Key, out v) && v == f.Value; });
        }

        static Type ListItem(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }

        static IEnumerable<W2500Record> Split(XElement root)
        {
            var keys = new HashSet<string>(StringComparer.Ordinal);
            foreach (XElement collection in root.Elements())
            {
                var property = typeof(AppData).GetProperty(collection.Name.LocalName);
                if (property == null) continue;
                IEnumerable<XElement> items = ListItem(property.PropertyType) == null ? new[] { collection } : collection.Elements();
                foreach (XElement item in items)
                {
                    var record = new W2500Record { Collection = collection.Name.LocalName };
                    XElement id = item.Element("Id");
                    string key = record.Collection + (item == collection ? "" : "/" + (id != null ? id.Value : item.HasElements ? Hash(item.ToString(SaveOptions.DisableFormatting)) : item.Value));
                    record.Key = key;
                    for (int n = 2; !keys.Add(record.Key); n++) record.Key = key + "#" + n;
                    if (!item.HasElements) record.Fields["#text"] = item.Value;
                    foreach (XElement child in item.Elements())
                    {
                        string name = child.Name.LocalName;
                        for (int n = 2; record.Fields.ContainsKey(name); n++) name = child.Name.LocalName + "#" + n;
                        record.Fields[name] = child.ToString(SaveOptions.DisableFormatting);
                    }
                    yield return record;
                }
            }
        }

        static XElement Build(string name, W2500Record record)
        {
            string text;
            if (record.Fields.Count == 1 && record.Fields.TryGetValue("#text", out text)) return new XElement(name, text);
            return new XElement(name, record.Fields.Where(x => x.Key != "#text").Select(x => SafeXml(x.Value)));
        }
    }

    /// <summary>
    /// This installation's side of the sync, in the folder W2500 of the data folder: the settings,
    /// tracked.json (the data as last captured) and baseline.json (the state last merged with the
    /// cloud, the common base of the next merge).
    /// </summary>
    internal static class W2500LocalState
    {
        static readonly object Gate = new object();
        static readonly byte[] Entropy = Encoding.UTF8.GetBytes("W2500-Cloud-Ordner");

        static string Folder
        {
            get
            {
                string folder = Path.Combine(W1703DataSeparation.DataRoot(W1703EditionConfig.DataSubfolder), "W2500");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        internal static W2500Settings LoadSettings()
        {
            lock (Gate)
            {
                string file = Path.Combine(Folder, "w2500-einstellungen.xml");
                W2500Settings settings = null;
                if (File.Exists(file)) using (var stream = File.OpenRead(file)) settings = (W2500Settings)new XmlSerializer(typeof(W2500Settings)).Deserialize(stream);
                settings = settings ?? new W2500Settings();
                if (string.IsNullOrWhiteSpace(settings.Device) || string.IsNullOrWhiteSpace(settings.Group))
                {
                    if (string.IsNullOrWhiteSpace(settings.Device)) settings.Device = Environment.MachineName + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                    if (string.IsNullOrWhiteSpace(settings.Group)) settings.Group = W1703EditionConfig.CustomerId;
                    SaveSettings(settings);
                }
                return settings;
            }
        }

        internal static void SaveSettings(W2500Settings settings)
        {
            lock (Gate)
            {
                string file = Path.Combine(Folder, "w2500-einstellungen.xml");
                W2510FormatsCore.Atomic(file, delegate(string temporary) { using (var stream = new FileStream(temporary, FileMode.Create)) new XmlSerializer(typeof(W2500Settings)).Serialize(stream, settings); }, delegate { });
            }
        }

        /// <summary>Protected with DPAPI for the current user; an empty password stays empty.</summary>
        internal static string ProtectPassword(string password)
        {
            if (string.IsNullOrEmpty(password)) return "";
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), Entropy, DataProtectionScope.CurrentUser));
        }

        /// <summary>Null when the file is missing or belongs to another group.</summary>
        internal static W2500Snapshot Read(string name, W2500Settings settings)
        {
            lock (Gate)
            {
                string file = Path.Combine(Folder, Path.GetFileName(name));
                if (!File.Exists(file)) return null;
                W2500Snapshot snapshot = W2500SyncCore.Decode(File.ReadAllText(file, Encoding.UTF8), null);
                return settings != null && snapshot.Group != settings.Group ? null : snapshot;
            }
        }

        internal static void Write(string name, W2500Snapshot snapshot)
        {
            lock (Gate)
            {
                string file = Path.Combine(Folder, Path.GetFileName(name));
                W2510FormatsCore.Atomic(file, temporary => File.WriteAllText(temporary, W2500SyncCore.Encode(snapshot), new UTF8Encoding(false)), delegate { });
            }
        }

        /// <summary>Captures the data against tracked.json and stores the result when it changed.</summary>
        internal static W2500Snapshot Track(string xml, W2500Settings settings)
        {
            lock (Gate)
            {
                W2500Snapshot previous = Read("tracked.json", settings);
                W2500Snapshot snapshot = W2500SyncCore.Capture(xml, previous, settings.Group, settings.Device);
                if (previous == null || previous.SnapshotId != snapshot.SnapshotId) Write("tracked.json", snapshot);
                return snapshot;
            }
        }
    }
}
