using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace SchiesssportManagerW
{
    /// <summary>
    /// The state of a licence file after W2000LicenseV5 / W2100LicenseV6 have checked it. Only a
    /// state with IsValid set activates anything.
    /// </summary>
    internal sealed class W6320ActivationState
    {
        public bool IsValid;
        public bool FullVersion;
        public int AdditionalWorkstations;
        public DateTime IssuedUtc = DateTime.MinValue;
        public string Address = "", ClubName = "", ContactPerson = "", CustomerId = "", DataSubfolder = "", Edition = "",
            LicenseFormat = "", LicenseId = "", PackageChannel = "", SignedDataSubfolder = "", SourceCustomerId = "",
            SourceText = "", TargetW1InstallationId = "";
        public W2000LicensedIdentity PersonalIdentity;

        internal static W6320ActivationState Inactive() { return new W6320ActivationState(); }
    }

    internal sealed class W6320ActivationImportResult
    {
        /// <summary>True when the file was a W licence (format 5 or 6), even if it was refused.</summary>
        public bool Recognized;
        public bool Success;
        public string Message = "";
        public W6320ActivationState State = W6320ActivationState.Inactive();
    }

    /// <summary>
    /// The activated licence of this installation. An imported licence is kept as
    /// lizenz-w6320.wliz in the data folder and checked again at every Refresh; nothing else
    /// activates the program. Without a verified licence every value falls back to the edition.
    /// </summary>
    internal static class W6320Activation
    {
        private const string LicenseFileName = "lizenz-w6320.wliz";
        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false, true);
        private static W6320ActivationState current;
        private static string loadFailure = "";

        internal static W6320ActivationState Current { get { if (current == null) Refresh(); return current; } }
        /// <summary>Why a stored licence file was refused at the last Refresh; "" when none was stored.</summary>
        internal static string LoadFailure { get { if (current == null) Refresh(); return loadFailure; } }

        internal static bool IsActivated { get { return Current.IsValid; } }
        internal static bool IsFullVersion { get { return Current.IsValid && Current.FullVersion; } }
        internal static W2000LicensedIdentity VerifiedPersonalIdentity { get { return Current.IsValid ? Current.PersonalIdentity : null; } }
        /// <summary>
        /// The licensed W2 seats; the demo allows its fixed two (server plus two clients).
        /// </summary>
        internal static int AdditionalWorkstations { get { return Current.IsValid ? Current.AdditionalWorkstations : W1703EditionConfig.BaseDemoAdditionalWorkstations; } }
        internal static bool HasLicenseFixedLogos { get { W2000LicensedIdentity identity = VerifiedPersonalIdentity; return identity != null && identity.LogosFixed; } }
        internal static bool HasSignedLogo
        {
            get { W2000LicensedIdentity identity = VerifiedPersonalIdentity; return identity != null && (identity.LogoLeftPngBase64.Length > 0 || identity.LogoRightPngBase64.Length > 0); }
        }

        private static string Or(string value, string fallback) { return Current.IsValid && !string.IsNullOrWhiteSpace(value) ? value : fallback; }
        internal static string AddressOr(string fallback) { return Or(Current.Address, fallback); }
        internal static string ClubNameOr(string fallback) { return Or(Current.ClubName, fallback); }
        internal static string ContactOr(string fallback) { return Or(Current.ContactPerson, fallback); }
        internal static string ContactFirstNameOr(string fallback) { W2000LicensedIdentity i = VerifiedPersonalIdentity; return Or(i == null ? "" : i.FirstName, fallback); }
        internal static string ContactLastNameOr(string fallback) { W2000LicensedIdentity i = VerifiedPersonalIdentity; return Or(i == null ? "" : i.LastName, fallback); }
        internal static string CustomerIdOr(string fallback) { return Or(Current.CustomerId, fallback); }
        internal static string OrganizationIdOr(string fallback) { return Or(Current.CustomerId, fallback); }
        internal static string LicenseFamilyIdOr(string fallback) { return Or(Current.LicenseId, fallback); }
        internal static string EditionTextOr(string fallback) { return Or(Current.Edition, fallback); }
        /// <summary>Licences name no product line and no user code, so these stay the edition's.</summary>
        internal static string EditionNameOr(string fallback) { return fallback; }
        internal static string UserCodeOr(string fallback) { return fallback; }

        /// <summary>
        /// The licence's own logo, written beside the licence file, for the left or right slot;
        /// the fallback while the licence carries none.
        /// </summary>
        internal static string SignedLogoFileOr(bool left, string fallback)
        {
            W2000LicensedIdentity identity = VerifiedPersonalIdentity;
            if (identity == null || (left ? identity.LogoLeftPngBase64 : identity.LogoRightPngBase64).Length == 0) return fallback;
            try { return LogoFile(left); } catch { return fallback; }
        }

        internal static string LogoFile(bool left)
        {
            return Path.Combine(W1703DataSeparation.DataRoot(W1703EditionConfig.DataSubfolder), left ? "lizenz-logo-links.png" : "lizenz-logo-rechts.png");
        }

        internal static bool IsCanonicalInstallationId(string value) { return Regex.IsMatch(value ?? "", @"\A[0-9a-f]{32}\z", RegexOptions.CultureInvariant); }

        /// <summary>
        /// Accepts only "yyyy-MM-ddTHH:mm:ssZ", so each instant has exactly one spelling.
        /// </summary>
        internal static bool TryParseCanonicalUtc(string text, out DateTime utc)
        {
            return DateTime.TryParseExact(text ?? "", "yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out utc)
                && utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture) == text;
        }

        /// <summary>
        /// RSA-SHA256 check of a licence signature. The public key of the licence issuer is not
        /// part of these sources, and none is made here: no signature can be verified, so every
        /// licence file is refused with the parsers' signature message.
        /// </summary>
        internal static bool VerifySignature(byte[] signedContent, byte[] signature, bool legacyKey)
        {
            return false;
        }

        /// <summary>Reads and checks the stored licence file again.</summary>
        internal static void Refresh()
        {
            W6320ActivationState state = W6320ActivationState.Inactive();
            string failure = "";
            try
            {
                string path = LicenseFile;
                if (File.Exists(path))
                {
                    string text = Utf8.GetString(ReadLimited(path));
                    if (TryVerify(text, out state, out failure))
                    {
                        W2000LicensedIdentity identity = state.PersonalIdentity;
                        if (identity.LogoLeftPngBase64.Length > 0) File.WriteAllBytes(LogoFile(true), identity.LogoLeftPng);
                        if (identity.LogoRightPngBase64.Length > 0) File.WriteAllBytes(LogoFile(false), identity.LogoRightPng);
                    }
                }
            }
            catch (Exception e) { state = W6320ActivationState.Inactive(); failure = e.Message; }
            current = state; loadFailure = failure;
        }

        internal static W6320ActivationImportResult ImportFile(string path) { return ImportFile(path, null); }

        /// <summary>
        /// Imports a .wliz file. With expectedSha256 (lowercase hex of the file bytes), the file
        /// must still be the one the user confirmed in the preview. Only a licence that the
        /// parsers accept for this installation id is stored.
        /// </summary>
        internal static W6320ActivationImportResult ImportFile(string path, string expectedSha256)
        {
            var result = new W6320ActivationImportResult();
            try
            {
                byte[] bytes = ReadLimited(path);
                string text = Utf8.GetString(bytes);
                result.Recognized = text.StartsWith("FORMAT=BS-LIZENZ-5\n", StringComparison.Ordinal) || text.StartsWith("FORMAT=BS-LIZENZ-6\n", StringComparison.Ordinal);
                if (!result.Recognized) { result.Message = "Die Datei ist keine W-Lizenzdatei (BS-LIZENZ-5 oder BS-LIZENZ-6)."; return result; }
                if (expectedSha256 != null && W1101Installation.Sha256Hex(bytes) != expectedSha256)
                { result.Message = "Die Lizenzdatei wurde nach der Vorschau verändert. Bitte erneut importieren."; return result; }
                if (!W1703InstalledRole.IsW1 || W1101RoleSetup.RoleChangePending || W1101LicenseMove.IsDeactivated)
                { result.Message = "Nur ein aktiver W1-Hauptarbeitsplatz nimmt eine W-Lizenz an."; return result; }
                W6320ActivationState state; string error;
                if (!TryVerify(text, out state, out error)) { result.Message = error; return result; }
                W1101Installation.WriteAtomic(LicenseFile, text);
                Refresh();
                result.Success = IsFullVersion;
                result.State = Current;
                result.Message = result.Success ? "Die W-Vollversion ist freigeschaltet." : LoadFailure;
            }
            catch (Exception e) { result.Success = false; result.Message = e.Message; }
            return result;
        }

        private static string LicenseFile { get { return Path.Combine(W1703DataSeparation.DataRoot(W1703EditionConfig.DataSubfolder), LicenseFileName); } }

        private static bool TryVerify(string text, out W6320ActivationState state, out string error)
        {
            bool parsed = text.StartsWith("FORMAT=BS-LIZENZ-6\n", StringComparison.Ordinal)
                ? W2100LicenseV6.TryParseAndVerify(text, out state, out error)
                : W2000LicenseV5.TryParseAndVerify(text, out state, out error);
            if (parsed && state.TargetW1InstallationId != W6320ProLicense.InstallationId)
            {
                state = W6320ActivationState.Inactive();
                error = "Die W-Lizenz gehört zu einer anderen Installations-ID.";
                return false;
            }
            return parsed;
        }

        private static byte[] ReadLimited(string path)
        {
            if (new FileInfo(path).Length > W2100LicenseV6.MaximumBytes) throw new InvalidDataException("Die W-Lizenzdatei ist zu gross.");
            return File.ReadAllBytes(path);
        }
    }

    /// <summary>
    /// The installation id (32 lowercase hex digits) that requests and licences are bound to,
    /// created once in the data folder, and the workstation count of the licence.
    /// </summary>
    internal static class W6320ProLicense
    {
        private const string IdFileName = "installation-w6320.id";
        private static string installationId;

        internal static string InstallationId
        {
            get
            {
                if (installationId != null) return installationId;
                string path = Path.Combine(W1703DataSeparation.DataRoot(W1703EditionConfig.DataSubfolder), IdFileName);
                string value = File.Exists(path) ? File.ReadAllText(path, Encoding.ASCII).Trim() : "";
                if (!W6320Activation.IsCanonicalInstallationId(value))
                {
                    byte[] random = new byte[16];
                    using (RandomNumberGenerator generator = RandomNumberGenerator.Create()) generator.GetBytes(random);
                    value = BitConverter.ToString(random).Replace("-", "").ToLowerInvariant();
                    W1101Installation.WriteAtomic(path, value);
                }
                installationId = value;
                return value;
            }
        }

        internal static int TotalWorkstations { get { return 1 + W6320Activation.AdditionalWorkstations; } }

        internal static string StatusText
        {
            get
            {
                if (W1101LicenseMove.IsDeactivated) return "Deaktiviert (Lizenzumzug) – Nur-Lesen";
                if (W6320Activation.IsFullVersion) return "Vollversion · Lizenz " + W6320Activation.Current.LicenseId;
                return W1703EditionConfig.EditionText;
            }
        }

        internal static void Refresh() { installationId = null; }
    }

    /// <summary>
    /// Everything the demo prints or exports is marked as demo output.
    /// </summary>
    internal static class W6320DemoOutput
    {
        internal static bool IsDemo { get { return !W6320Activation.IsFullVersion; } }

        /// <summary>
        /// Draws a pale diagonal "DEMO" across the page bounds; nothing for a full version.
        /// </summary>
        internal static void DrawWatermark(Graphics g, Rectangle bounds)
        {
            if (!IsDemo || g == null || bounds.Width <= 0 || bounds.Height <= 0) return;
            GraphicsState saved = g.Save();
            try
            {
                g.TranslateTransform(bounds.Left + bounds.Width / 2f, bounds.Top + bounds.Height / 2f);
                g.RotateTransform(-35f);
                float size = Math.Max(12f, Math.Min(bounds.Width, bounds.Height) / 5f);
                using (Font font = new Font(FontFamily.GenericSansSerif, size, FontStyle.Bold, GraphicsUnit.Pixel))
                using (Brush brush = new SolidBrush(Color.FromArgb(40, 120, 120, 120)))
                using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                    g.DrawString("DEMO", font, brush, PointF.Empty, format);
            }
            finally { g.Restore(saved); }
        }
    }
}
