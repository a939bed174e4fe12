using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SchiesssportManagerW
{
    /// <summary>
    /// Full backups and emergency snapshots of the whole data store. A backup is a
    /// W-VOLLSICHERUNG envelope (W6100FullBackupEnvelope): the AppData XML as Base64 payload
    /// together with the SHA-256 of those payload bytes, so a changed or cut file is refused on
    /// reading instead of being restored half.
    /// </summary>
    internal static class W6100DataSafety
    {
        internal const string Contract = "W6100-VOLLSICHERUNG-1";

        /// <summary>
        /// Writes the envelope to path + ".tmp", reads it back through the same check a restore
        /// uses, and only then puts it in place. Returns the SHA-256 of the written file as 64
        /// lowercase hex characters, the value callers put into their ".sha256.txt" sidecar.
        /// </summary>
        internal static string SaveVerifiedFullBackup(AppData data, string path)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("Kein Sicherungsziel angegeben.", "path");
            string full = Path.GetFullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            byte[] payload;
            using (MemoryStream buffer = new MemoryStream())
            {
                new XmlSerializer(typeof(AppData)).Serialize(buffer, data);
                payload = buffer.ToArray();
            }
            W6100FullBackupEnvelope envelope = new W6100FullBackupEnvelope
            {
                Contract = Contract,
                ProductVersion = W1703EditionConfig.DisplayVersion,
                CreatedUtc = DateTime.UtcNow,
                PayloadSha256 = W1101Installation.Sha256Hex(payload),
                PayloadBase64 = Convert.ToBase64String(payload)
            };
            W2510FormatsCore.Atomic(full, delegate(string temporary)
            {
                using (FileStream stream = new FileStream(temporary, FileMode.Create, FileAccess.Write, FileShare.None))
                    new XmlSerializer(typeof(W6100FullBackupEnvelope)).Serialize(stream, envelope);
            }, delegate(string temporary)
            {
                AppData check; string error;
                if (!TryLoadVerifiedFullBackup(temporary, out check, out error))
                    throw new InvalidDataException("Die geschriebene Sicherung ist nicht lesbar: " + error);
            });
            return W1703DataSeparation.Sha256File(full);
        }

        /// <summary>
        /// Accepts a W-VOLLSICHERUNG envelope whose payload matches its hash, and the plain AppData
        /// file the store itself writes (a copy of the database has no envelope). Anything else,
        /// a damaged envelope or a payload that is not AppData, gives false with the reason in
        /// error and data null.
        /// </summary>
        internal static bool TryLoadVerifiedFullBackup(string path, out AppData data, out string error)
        {
            data = null; error = "";
            try
            {
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) { error = "Die Sicherungsdatei fehlt: " + path; return false; }
                string root;
                using (XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    reader.MoveToContent();
                    root = reader.LocalName;
                }
                if (root == "AppData")
                {
                    using (FileStream stream = File.OpenRead(path)) data = (AppData)new XmlSerializer(typeof(AppData)).Deserialize(stream);
                }
                else if (root == "W-VOLLSICHERUNG")
                {
                    W6100FullBackupEnvelope envelope;
                    using (FileStream stream = File.OpenRead(path)) envelope = (W6100FullBackupEnvelope)new XmlSerializer(typeof(W6100FullBackupEnvelope)).Deserialize(stream);
                    if (envelope == null || envelope.Contract != Contract) { error = "Die Sicherung hat ein unbekanntes Format: " + (envelope == null ? "" : envelope.Contract); return false; }
                    byte[] payload = Convert.FromBase64String(envelope.PayloadBase64 ?? "");
                    if (!string.Equals(W1101Installation.Sha256Hex(payload), envelope.PayloadSha256, StringComparison.OrdinalIgnoreCase)) { error = "Die SHA-256-Prüfsumme der Sicherung stimmt nicht. Die Datei ist beschädigt oder verändert."; return false; }
                    using (MemoryStream stream = new MemoryStream(payload)) data = (AppData)new XmlSerializer(typeof(AppData)).Deserialize(stream);
                }
                else { error = "Die Datei ist keine W-Sicherung (" + root + ")."; return false; }
                if (data == null) { error = "Die Sicherung enthält keinen Datenbestand."; return false; }
                return true;
            }
            catch (Exception ex)
            {
                // XML, Base64 and I/O faults all mean the same to the caller: not restorable.
                data = null;
                error = "Die Sicherung ist beschädigt oder nicht lesbar: " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Saves the merged store (competitions and master data in one AppData) as a verified full
        /// backup named prefix-yyyy-MM-dd-HHmmss-fff-xxxxxxxx.xml in folder and returns its path. An
        /// empty store has nothing to rescue and gives "" without writing.
        /// </summary>
        internal static string CreateVerifiedMergedSnapshot(AppData data, string folder, string prefix)
        {
            if (data == null || IsEmpty(data)) return "";
            string target = W1703DataSeparation.ValidateLocalCStoragePolicy(folder, "W-Datenrettung");
            Directory.CreateDirectory(target);
            string file = Path.Combine(target, (string.IsNullOrWhiteSpace(prefix) ? "W" : prefix.Trim()) + "-"
                + DateTime.Now.ToString("yyyy-MM-dd-HHmmss-fff", CultureInfo.InvariantCulture) + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".xml");
            SaveVerifiedFullBackup(data, file);
            return file;
        }

        private static bool IsEmpty(AppData data)
        {
            return Count(data.Competitions) + Count(data.Members) + Count(data.StartRegistrations) + Count(data.CustomDisciplines)
                + Count(data.Organizations) + Count(data.Memberships) + Count(data.MobileSessions) + Count(data.ClubDirectory)
                + Count(data.InvitationCampaigns) + Count(data.ImportLogs) + Count(data.Clubs) == 0;
        }

        private static int Count<T>(System.Collections.Generic.List<T> list) { return list == null ? 0 : list.Count; }
    }
}
