using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace SchiesssportManagerW
{
    /// <summary>
    /// Where the installation lives. The program runs from ProductRoot\PROGRAMM (W2300AutoUpdateUi
    /// installs ProductRoot\PROGRAMM\W.exe), so the product root is the parent of the program
    /// folder and the data folder is ProductRoot\DATEN. The installation file W-INSTALLATION.ini in
    /// the product root holds the installed role and the values an older installation handed on.
    /// </summary>
    internal static class W1101Installation
    {
        internal const string InstallationFileName = "W-INSTALLATION.ini";

        /// <summary>
        /// Set only by tests, before the first data access, to put the product root (and with it
        /// the data folder and the trial state) into a temporary folder.
        /// </summary>
        internal static string ProductRootOverride;

        internal static string ProductRoot
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(ProductRootOverride)) return Path.GetFullPath(ProductRootOverride);
                // The program folder is validated like every data path; its parent is the root.
                string program = W1703DataSeparation.ValidateProgramBaseDirectory();
                return Path.GetDirectoryName(program) ?? program;
            }
        }

        /// <summary>
        /// The data folder name of this edition. Licences carry no own data folder (both parsers
        /// set SignedDataSubfolder to ""), so it is always the edition's base folder.
        /// </summary>
        internal static string DataSubfolder { get { return W1703EditionConfig.BaseDataSubfolder; } }

        /// <summary>
        /// A value the installer or an older installation stored under this key in
        /// W-INSTALLATION.ini; the fallback when the key is missing or blank. The callers'
        /// identifiers are checked for canonical form by W1703DataSeparation afterwards.
        /// </summary>
        internal static string CompatibilityValue(string key, string fallback)
        {
            string value;
            return ReadValues(W1703DataSeparation.ProductRoot).TryGetValue(key ?? "", out value) && !string.IsNullOrWhiteSpace(value) ? value.Trim() : fallback;
        }

        /// <summary>
        /// key=value lines, keys ignoring case. A missing or unreadable file gives no values.
        /// </summary>
        internal static Dictionary<string, string> ReadValues(string productRoot)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                string path = Path.Combine(productRoot, InstallationFileName);
                if (!File.Exists(path)) return values;
                foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                {
                    int split = line.IndexOf('=');
                    if (split > 0) values[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                }
            }
            catch { }
            return values;
        }

        internal static void WriteValues(string productRoot, Dictionary<string, string> values)
        {
            var lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in values) lines.Add(pair.Key + "=" + pair.Value);
            WriteAtomic(Path.Combine(productRoot, InstallationFileName), string.Join("\n", lines) + "\n");
        }

        /// <summary>
        /// Writes beside the target and then replaces it, so a failed write leaves the old file.
        /// </summary>
        internal static void WriteAtomic(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            W2510FormatsCore.Atomic(path, temp => File.WriteAllText(temp, text, new UTF8Encoding(false)), delegate { });
        }

        internal static string Sha256Hex(byte[] bytes)
        {
            using (SHA256 sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
        }
    }

    /// <summary>
    /// W1 is the main workstation that holds the licence; W2 is a client workstation. The role is
    /// read once per start from W-INSTALLATION.ini (Role=W2; anything else is W1). A client role
    /// stored by W1101RoleSetup takes effect at the next start.
    /// </summary>
    internal static class W1703InstalledRole
    {
        private static readonly object Gate = new object();
        private static W1703WorkstationRole? role;

        internal static bool IsW2 { get { return Role == W1703WorkstationRole.W2; } }
        internal static bool IsW1 { get { return !IsW2; } }
        internal static string FolderName { get { return Role.ToString(); } }

        private static W1703WorkstationRole Role
        {
            get
            {
                lock (Gate)
                {
                    if (role.HasValue) return role.Value;
                    string root = W1703DataSeparation.ProductRoot;
                    Dictionary<string, string> values = W1101Installation.ReadValues(root);
                    string stored, pending;
                    values.TryGetValue("Role", out stored);
                    // A role change stored in an earlier run becomes the installed role now.
                    if (values.TryGetValue("PendingRole", out pending) && pending == "W2")
                    {
                        values["Role"] = stored = "W2";
                        values.Remove("PendingRole");
                        try { W1101Installation.WriteValues(root, values); } catch { }
                    }
                    role = stored == "W2" ? W1703WorkstationRole.W2 : W1703WorkstationRole.W1;
                    return role.Value;
                }
            }
        }
    }

    internal static class W1101RoleSetup
    {
        private static bool storedThisRun;

        /// <summary>
        /// True from the moment the client role is stored until the program ends. The next start
        /// runs as W2 (see W1703InstalledRole).
        /// </summary>
        internal static bool RoleChangePending { get { return storedThisRun; } }

        /// <summary>
        /// Records the switch of this W1 installation to a W2 client, together with the verified
        /// backup taken just before and its SHA-256. From now on no data is written here.
        /// </summary>
        internal static void StoreClientRole(string productRoot, string backupFile, string backupSha256)
        {
            if (string.IsNullOrWhiteSpace(backupFile) || !File.Exists(backupFile))
                throw new FileNotFoundException("Die Sicherung vor der W2-Einrichtung fehlt.", backupFile);
            Dictionary<string, string> values = W1101Installation.ReadValues(productRoot);
            values["PendingRole"] = "W2";
            values["PendingBackup"] = Path.GetFullPath(backupFile);
            values["PendingBackupSha256"] = backupSha256;
            values["PendingSinceUtc"] = DateTime.UtcNow.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
            W1101Installation.WriteValues(productRoot, values);
            storedThisRun = true;
        }
    }

    internal static class W2520InstallationGuard
    {
        /// <summary>
        /// Runs before every data write. Once this installation has stored its switch to W2 or has
        /// been deactivated for a licence move, its data stay as the verified backup or proof
        /// recorded them.
        /// </summary>
        internal static void Check()
        {
            if (W1101RoleSetup.RoleChangePending)
                throw new InvalidOperationException("Die Umstellung auf einen W2-Arbeitsplatz ist gespeichert. Bis zum Neustart werden hier keine Daten mehr geschrieben.");
            if (W1101LicenseMove.IsDeactivated)
                throw new InvalidOperationException("Diese Installation ist für den Lizenzumzug deaktiviert. Es werden keine Daten mehr geschrieben.");
        }
    }

    /// <summary>
    /// The older licence move: a full version is deactivated here after a verified backup, and the
    /// proof (BSMOVE1.payload.checksum) travels with the request from the new device. The proof is
    /// kept in lizenz-umzug-w1101.dat in the data folder; while it exists the installation is
    /// read-only.
    /// </summary>
    internal static class W1101LicenseMove
    {
        private const string FileName = "lizenz-umzug-w1101.dat";
        private static readonly Regex ProofPattern = new Regex(@"\ABSMOVE1\.[A-Za-z0-9_-]+\.[A-Za-z0-9_-]+\z", RegexOptions.CultureInvariant);
        private static string proof;

        internal static bool IsDeactivated { get { return DeactivationProof.Length > 0; } }

        internal static string DeactivationProof
        {
            get
            {
                if (proof != null) return proof;
                string value = "";
                try
                {
                    string path = ProofFile;
                    if (File.Exists(path)) value = File.ReadAllText(path, Encoding.UTF8).Trim();
                }
                catch { }
                // A file that does not hold a proof in the request's format does not deactivate.
                proof = ProofPattern.IsMatch(value) && value.Length <= 16384 ? value : "";
                return proof;
            }
        }

        internal static string Deactivate(string backupPath, DateTime firstStartUtc)
        {
            if (IsDeactivated) return DeactivationProof;
            if (!W6320Activation.IsFullVersion)
                throw new InvalidOperationException("Nur eine freigeschaltete Vollversion kann für den Umzug deaktiviert werden.");
            if (string.IsNullOrWhiteSpace(backupPath) || !File.Exists(backupPath))
                throw new FileNotFoundException("Die Datensicherung für den Umzug fehlt.", backupPath);
            string payload = string.Join("|", new[] {
                "W", W6320ProLicense.InstallationId, W6320Activation.Current.LicenseId,
                firstStartUtc.ToUniversalTime().ToString("o", System.Globalization.CultureInfo.InvariantCulture),
                W1101Installation.Sha256Hex(File.ReadAllBytes(backupPath)),
                DateTime.UtcNow.ToString("o", System.Globalization.CultureInfo.InvariantCulture) });
            byte[] bytes = Encoding.UTF8.GetBytes(payload);
            string value = "BSMOVE1." + Base64Url(bytes) + "." + Base64Url(Encoding.ASCII.GetBytes(W1101Installation.Sha256Hex(bytes)));
            W1101Installation.WriteAtomic(ProofFile, value);
            proof = value;
            return value;
        }

        private static string ProofFile { get { return Path.Combine(W1703DataSeparation.DataRoot(W1703EditionConfig.DataSubfolder), FileName); } }

        private static string Base64Url(byte[] bytes) { return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_'); }
    }

    /// <summary>
    /// User interface preferences stored by W1101UiSettings.
    /// </summary>
    public sealed class W1101UiPreferenceData
    {
        public bool AutomaticUpdatesEnabled { get; set; } = true;
        /// <summary>The UTC day ("yyyy-MM-dd") of the last automatic update check.</summary>
        public string LastAutomaticUpdateUtcDay { get; set; } = "";
    }
}
