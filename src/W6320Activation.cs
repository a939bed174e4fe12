/*
 * Parses and verifies signed W license files in two line-based text formats, a 29-field one and a
 * 35-field one that adds edit policies and two embedded PNG logos. Each TryParseAndVerify rejects
 * the text as soon as a check fails, returning false with a German message. The checks run in
 * order: size and encoding, line layout, field names in fixed order, fixed field values,
 * identifiers and dates, decoding of the Base64 personal fields, then the RSA signature over all
 * lines but the last. Only after the signature matches is a W2000LicensedIdentity built and
 * wrapped in an activation state holding the original text.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace SchiesssportManagerW {
    /// <summary>
    /// Immutable holder for the decoded license holder, the organization and the signed ids, built
    /// only after a license has passed every check.
    /// </summary>
    internal sealed class W2000LicensedIdentity {
        internal readonly string FirstName;
        internal readonly string LastName;
        internal readonly string FullName;
        internal readonly string Street;
        internal readonly string PostalCode;
        internal readonly string City;
        internal readonly string Email;
        internal readonly string Phone;
        internal readonly string OrganizationName;
        internal readonly string OrganizationPostalCode;
        internal readonly string OrganizationCity;
        internal readonly string OrganizationEmail;
        internal readonly string CustomerId;
        internal readonly string LicenseId;
        internal readonly string VisibleVersion;
        internal readonly string Build;
        internal readonly string InstallationId;
        internal readonly DateTime IssuedUtc;

        /// <summary>
        /// Policy strings are compared by exact ordinal equality in the properties below, so any
        /// other spelling or case counts as not editable or not fixed.
        /// </summary>
        internal readonly string LicenseFormat;
        internal readonly string NamePolicy;
        internal readonly string AddressPolicy;
        internal readonly string OrganizationPolicy;
        internal readonly string LogoPolicy;
        /// <summary>
        /// Private copies of the logo bytes; the getters below clone again, so callers never share
        /// or change the stored arrays.
        /// </summary>
        private readonly byte[] logoLeftPng;
        private readonly byte[] logoRightPng;
        internal bool IsV6 { get { return LicenseFormat == "BS-LIZENZ-6"; } }
        internal bool NameEditable { get { return NamePolicy == "EDITABLE"; } }
        internal bool AddressEditable { get { return AddressPolicy == "EDITABLE"; } }
        internal bool OrganizationEditable { get { return OrganizationPolicy == "EDITABLE"; } }
        internal bool LogosFixed { get { return LogoPolicy == "LICENSE_FIXED"; } }
        internal byte[] LogoLeftPng { get { return (byte[])logoLeftPng.Clone(); } }
        internal byte[] LogoRightPng { get { return (byte[])logoRightPng.Clone(); } }
        internal string LogoLeftPngBase64 { get { return Convert.ToBase64String(logoLeftPng); } }
        internal string LogoRightPngBase64 { get { return Convert.ToBase64String(logoRightPng); } }

        /// <summary>
        /// Used for the 29-field format: name FIXED, address and organization EDITABLE, an empty
        /// logo policy and no logos, so IsV6 and LogosFixed are false and NameEditable is false.
        /// </summary>
        internal W2000LicensedIdentity(string[] values, string[] personal, DateTime issuedUtc)
            : this(values, personal, issuedUtc, "BS-LIZENZ-5", "FIXED", "EDITABLE", "EDITABLE", "", new byte[0], new byte[0]) {
        }

        internal W2000LicensedIdentity(string[] values, string[] personal, DateTime issuedUtc,
                                       string licenseFormat, string namePolicy, string addressPolicy, string organizationPolicy,
                                       string logoPolicy, byte[] leftLogo, byte[] rightLogo) {
            // The personal array follows PersonalMaximums order, with 0 first name through 11
            // organization email; values holds raw fields by key index, so 7 is LICENSE_ID and 8
            // is CUSTOMER_ID, which are both at those positions in both key lists.
            FirstName = personal[0]; LastName = personal[1]; FullName = personal[2]; Street = personal[3];
            PostalCode = personal[4]; City = personal[5]; Email = personal[6]; Phone = personal[7];
            OrganizationName = personal[8]; OrganizationPostalCode = personal[9]; OrganizationCity = personal[10];
            OrganizationEmail = personal[11];
            CustomerId = values[8]; LicenseId = values[7]; VisibleVersion = values[2]; Build = values[3];
            InstallationId = values[5]; IssuedUtc = issuedUtc;
            LicenseFormat = licenseFormat; NamePolicy = namePolicy; AddressPolicy = addressPolicy; OrganizationPolicy = organizationPolicy;
            // A null logo becomes an empty array, so the Base64 properties return "" rather than
            // throwing.
            LogoPolicy = logoPolicy; logoLeftPng = leftLogo == null ? new byte[0] : (byte[])leftLogo.Clone();
            logoRightPng = rightLogo == null ? new byte[0] : (byte[])rightLogo.Clone();
        }
    }

    internal static class W2000LicenseV5 {
        internal const string Format = "BS-LIZENZ-5";
        /// <summary>
        /// Limit in UTF-8 bytes: 131072.
        /// </summary>
        internal const int MaximumBytes = 128 * 1024;
        /// <summary>
        /// No BOM, and throwOnInvalid is true, so lone surrogates throw EncoderFallbackException
        /// when counting bytes, and bad byte sequences throw DecoderFallbackException in
        /// TryDecodeText.
        /// </summary>
        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false, true);
        /// <summary>
        /// Order matters: each line must start with the key at the same index, and the parser reads
        /// values by these positions.
        /// </summary>
        private static readonly string[] Keys = new string[] {
            "FORMAT", "PRODUCT", "VISIBLE_VERSION", "BUILD", "ROLE", "INSTALLATION_ID",
            "SHOOTER_ID", "LICENSE_ID", "CUSTOMER_ID", "FIRST_NAME_B64", "LAST_NAME_B64",
            "FULL_NAME_B64", "STREET_B64", "POSTAL_CODE_B64", "CITY_B64", "EMAIL_B64",
            "PHONE_B64", "ORGANIZATION_NAME_B64", "ORGANIZATION_POSTAL_CODE_B64",
            "ORGANIZATION_CITY_B64", "ORGANIZATION_EMAIL_B64", "LICENSE_TYPE",
            "ADDITIONAL_WORKSTATIONS", "SERVER_PERMISSION", "VALID_FROM_UTC", "VALID_UNTIL_UTC",
            "ISSUED_UTC", "SIGNATURE_ALGORITHM", "SIGNATURE"
        };
        /// <summary>
        /// Maximum decoded length in UTF-16 chars for each of the 12 personal fields, which sit at
        /// key indexes 9 to 20.
        /// </summary>
        private static readonly int[] PersonalMaximums = new int[] {
            120, 120, 250, 180, 24, 160, 254, 80, 200, 24, 160, 254
        };

        /// <summary>
        /// state starts Inactive, so every early false return leaves an inactive state.
        /// </summary>
        internal static bool TryParseAndVerify(string text, out W6320ActivationState state, out string error) {
            state = W6320ActivationState.Inactive();
            error = "";
            // Each char encodes to at least one UTF-8 byte, so a char count above the limit
            // already proves the byte count is too large, and this skips the full count.
            if (string.IsNullOrEmpty(text) || text.Length > MaximumBytes) return Reject(out error, "Die W-Lizenzdatei ist leer oder zu gross.");
            try { if (Utf8.GetByteCount(text) > MaximumBytes) return Reject(out error, "Die W-Lizenzdatei ist zu gross."); }
            catch (EncoderFallbackException) { return Reject(out error, "Die W-Lizenzdatei enthaelt ungueltigen Unicode."); }
            // Exactly one trailing LF is required, with no CR anywhere and no leading BOM;
            // together with the next check this keeps a single byte form of the signed text.
            if (text[0] == '\uFEFF' || text.IndexOf('\r') >= 0 || !text.EndsWith("\n", StringComparison.Ordinal) || text.EndsWith("\n\n", StringComparison.Ordinal))
                return Reject(out error, "Die W-Lizenzdatei benoetigt UTF-8 ohne BOM und genau die originalen LF-Zeilenenden.");
            // Tabs and C1 controls are rejected too; only LF is allowed.
            foreach (char character in text) if (char.IsControl(character) && character != '\n') return Reject(out error, "Die W-Lizenzdatei enthaelt unzulaessige Steuerzeichen.");
            // Dropping the final LF before splitting gives one entry per field; a stray blank line
            // would give 30 entries and fail the count check.
            string[] lines = text.Substring(0, text.Length - 1).Split(new char[] { '\n' });
            if (lines.Length != Keys.Length) return Reject(out error, "Die W-Lizenzdatei besitzt nicht die erwarteten 29 Felder.");
            string[] values = new string[Keys.Length];
            for (int i = 0; i < Keys.Length; i++) {
                string prefix = Keys[i] + "=";
                if (!lines[i].StartsWith(prefix, StringComparison.Ordinal)) return Reject(out error, "Feldname oder Feldreihenfolge der W-Lizenzdatei ist ungueltig.");
                values[i] = lines[i].Substring(prefix.Length);
                // A value with leading or trailing whitespace fails, because it differs from its
                // trimmed form.
                if (!string.Equals(values[i], values[i].Trim(), StringComparison.Ordinal)) return Reject(out error, "Ein Lizenzfeld enthaelt unzulaessige Rand-Leerzeichen.");
            }
            // Product checks come before the edition gate, so a foreign file is reported as
            // foreign even on an edition that accepts no W license.
            if (values[0] != Format || values[1] != "W") return Reject(out error, "Diese signierte Lizenz gehoert nicht zum Produkt W.");
            if (!W1703EditionConfig.AllowsWliz3Activation) return Reject(out error, "Diese W-Ausgabe nimmt keine personalisierte W-Lizenz an.");
            if (!Regex.IsMatch(values[2], @"\A[0-9]+\.[0-9]+\.[0-9]+\.[0-9]+\z", RegexOptions.CultureInvariant) ||
                !Regex.IsMatch(values[3], @"\AA[0-9]{5,10}\z", RegexOptions.CultureInvariant)) {
                return Reject(out error, "Die signierte Version oder Baukennung ist ungueltig.");
            }
            // ROLE, SHOOTER_ID, LICENSE_TYPE, SERVER_PERMISSION and SIGNATURE_ALGORITHM must hold
            // exactly these fixed values.
            if (values[4] != "MAIN" || values[6] != "-" || values[21] != "VOLLVERSION" || values[23] != "1" || values[27] != "RSA-SHA256")
                return Reject(out error, "Die W-Lizenz enthaelt ungueltige Produkt-, Rollen- oder Vollversionsrechte.");
            if (!W6320Activation.IsCanonicalInstallationId(values[5]) || !IsIdentifier(values[7]) || !IsIdentifier(values[8]))
                return Reject(out error, "Die signierte Installations-, Lizenz- oder Kundenkennung ist ungueltig.");
            int additionalWorkstations;
            // NumberStyles.None bars signs and spaces, and the round-trip compare bars leading
            // zeros: "07" parses to 7 but "7" is not "07", so it fails.
            if (!int.TryParse(values[22], NumberStyles.None, CultureInfo.InvariantCulture, out additionalWorkstations)
                || additionalWorkstations < 0 || additionalWorkstations > 10
                || values[22] != additionalWorkstations.ToString(CultureInfo.InvariantCulture))
                return Reject(out error, "Die signierte Arbeitsplatzanzahl muss zwischen 0 und 10 liegen.");
            DateTime issued;
            // VALID_FROM_UTC must equal ISSUED_UTC as text, and VALID_UNTIL_UTC must be "-",
            // meaning no expiry.
            if (!W6320Activation.TryParseCanonicalUtc(values[26], out issued) || values[24] != values[26] || values[25] != "-")
                return Reject(out error, "Die unbefristete W-Vollversion besitzt ungueltige Zeitangaben.");
            // Allows up to ten minutes of clock skew between the issuing machine and this one.
            if (issued > DateTime.UtcNow.AddMinutes(10)) return Reject(out error, "Der Ausstellungszeitpunkt der W-Lizenz liegt unzulaessig in der Zukunft.");
            string[] personal = new string[PersonalMaximums.Length];
            // Field i is read from key index 9 + i, so the value and maximum arrays must stay
            // aligned.
            for (int i = 0; i < personal.Length; i++)
                if (!TryDecodeText(values[9 + i], PersonalMaximums[i], out personal[i]))
                    return Reject(out error, "Die signierten Personen- oder Vereinsangaben sind nicht kanonisch UTF-8/Base64-codiert.");
            // Full name must equal first and last name joined by a space and trimmed: first X and
            // last Y give "X Y". An empty first name would give "Y", but here first, last and
            // organization names must all be non-empty.
            if (personal[0].Length == 0 || personal[1].Length == 0 || personal[8].Length == 0 || personal[2] != (personal[0] + " " + personal[1]).Trim())
                return Reject(out error, "Vorname, Nachname, vollstaendiger Name oder Verein der Lizenz sind ungueltig.");
            byte[] signature;
            try { signature = Convert.FromBase64String(values[28]); }
            catch (FormatException) { return Reject(out error, "Die W-Lizenzsignatur ist kein gueltiges Base64."); }
            // 384 bytes is 3072 bits. The round-trip compare rejects other Base64 spellings of the
            // same bytes, such as different padding bits.
            if (signature.Length != 384 || Convert.ToBase64String(signature) != values[28])
                return Reject(out error, "Die W-Lizenzsignatur ist nicht kanonisch RSA-3072.");
            // Signs the first 28 lines joined by LF, without the SIGNATURE line and without a
            // trailing LF, so the exact text layout checked above is what gets verified.
            string signable = string.Join("\n", lines, 0, Keys.Length - 1);
            if (!W6320Activation.VerifySignature(Utf8.GetBytes(signable), signature, false))
                return Reject(out error, "Die digitale Signatur der W-Lizenz ist ungueltig.");
            var identity = new W2000LicensedIdentity(values, personal, issued);
            // Channel and source customer id are fixed constants, not taken from the file; the
            // address is street, then a line with postal code and city, trimmed so empty parts
            // leave no stray space or newline.
            state = new W6320ActivationState { IsValid = true, LicenseFormat = Format, PersonalIdentity = identity,
                PackageChannel = "W-DEMO-NEUGENERATION",
                SourceCustomerId = "W-DEMO-NEUGENERATION",
                CustomerId = identity.CustomerId, LicenseId = identity.LicenseId,
                TargetW1InstallationId = identity.InstallationId, Edition = "Vollversion", IssuedUtc = issued,
                FullVersion = true, AdditionalWorkstations = additionalWorkstations,
                ClubName = identity.OrganizationName,
                Address = (identity.Street + "\n" + (identity.PostalCode + " " + identity.City).Trim()).Trim(),
                ContactPerson = identity.FullName, DataSubfolder = "DATEN", SignedDataSubfolder = "",
                SourceText = text };
            return true;
        }
        /// <summary>
        /// Accepts 1 to 128 letters, digits, dots, underscores or hyphens that start and end with a
        /// letter or digit and hold no "..": "K-100.2" passes, while "a..b" and "-a" fail.
        /// </summary>
        private static bool IsIdentifier(string value) { return !string.IsNullOrEmpty(value) && value.Length <= 128 && value.IndexOf("..", StringComparison.Ordinal) < 0 && Regex.IsMatch(value, @"\A[A-Za-z0-9](?:[A-Za-z0-9._-]*[A-Za-z0-9])?\z", RegexOptions.CultureInvariant); }
        /// <summary>
        /// Rejects oversized input before decoding: with maximum 120 the encoded text may hold at
        /// most 488 chars, and the decoded text at most 120 chars.
        /// </summary>
        private static bool TryDecodeText(string encoded, int maximum, out string value) {
            value = "";
            if (encoded.Length > maximum * 4 + 8) return false;
            try {
                byte[] bytes = Convert.FromBase64String(encoded);
                // Non-canonical Base64 fails even if it decodes, so each signed value has only one
                // accepted spelling.
                if (Convert.ToBase64String(bytes) != encoded) return false;
                string decoded = Utf8.GetString(bytes);
                if (decoded.Length > maximum) return false;
                // Rejects C0 controls and DEL but allows tab, LF and CR inside decoded personal
                // text.
                foreach (char character in decoded) if (character <= 0x08 || character == 0x0B || character == 0x0C || (character >= 0x0E && character <= 0x1F) || character == 0x7F) return false;
                value = decoded; return true;
            } catch (FormatException) { return false; } catch (DecoderFallbackException) { return false; }
        }
        /// <summary>
        /// Lets each check set the message and return false in one expression.
        /// </summary>
        private static bool Reject(out string error, string message) { error = message; return false; }
    }

    /// <summary>
    /// Same pipeline as the 29-field parser, with 35 fields, a 1 MiB limit, signed edit policies
    /// and two optional logos. Most later indexes shift by six: LICENSE_TYPE is 27, workstations
    /// 28, SERVER_PERMISSION 29, the dates 30 to 32, the algorithm 33 and the signature 34.
    /// </summary>
    internal static class W2100LicenseV6 {
        internal const string Format = "BS-LIZENZ-6";
        internal const int MaximumBytes = 1024 * 1024;
        /// <summary>
        /// 262144 bytes per decoded logo.
        /// </summary>
        internal const int MaximumLogoBytes = 256 * 1024;
        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false, true);
        /// <summary>
        /// The personal fields keep indexes 9 to 20 as in the 29-field list; policies take 21 to 24
        /// and logos 25 and 26.
        /// </summary>
        private static readonly string[] Keys = new string[] {
            "FORMAT", "PRODUCT", "VISIBLE_VERSION", "BUILD", "ROLE", "INSTALLATION_ID", "SHOOTER_ID",
            "LICENSE_ID", "CUSTOMER_ID", "FIRST_NAME_B64", "LAST_NAME_B64", "FULL_NAME_B64",
            "STREET_B64", "POSTAL_CODE_B64", "CITY_B64", "EMAIL_B64", "PHONE_B64",
            "ORGANIZATION_NAME_B64", "ORGANIZATION_POSTAL_CODE_B64", "ORGANIZATION_CITY_B64",
            "ORGANIZATION_EMAIL_B64", "NAME_POLICY", "ADDRESS_POLICY", "ORGANIZATION_POLICY",
            "LOGO_POLICY", "LOGO_LEFT_PNG_B64", "LOGO_RIGHT_PNG_B64", "LICENSE_TYPE",
            "ADDITIONAL_WORKSTATIONS", "SERVER_PERMISSION", "VALID_FROM_UTC", "VALID_UNTIL_UTC",
            "ISSUED_UTC", "SIGNATURE_ALGORITHM", "SIGNATURE"
        };
        private static readonly int[] PersonalMaximums = new int[] {
            120, 120, 250, 180, 24, 160, 254, 80, 200, 24, 160, 254
        };

        internal static bool TryParseAndVerify(string text, out W6320ActivationState state, out string error) {
            state = W6320ActivationState.Inactive();
            error = "";
            if (string.IsNullOrEmpty(text) || text.Length > MaximumBytes) return Reject(out error, "Die W-Lizenzdatei ist leer oder zu gross.");
            try { if (Utf8.GetByteCount(text) > MaximumBytes) return Reject(out error, "Die W-Lizenzdatei ist groesser als 1 MiB."); }
            catch (EncoderFallbackException) { return Reject(out error, "Die W-Lizenzdatei enthaelt ungueltigen Unicode."); }
            if (text[0] == '\uFEFF' || text.IndexOf('\r') >= 0 || !text.EndsWith("\n", StringComparison.Ordinal) || text.EndsWith("\n\n", StringComparison.Ordinal))
                return Reject(out error, "Die W-Lizenzdatei benoetigt UTF-8 ohne BOM und die originalen LF-Zeilenenden.");
            foreach (char character in text) if (char.IsControl(character) && character != '\n') return Reject(out error, "Die W-Lizenzdatei enthaelt unzulaessige Steuerzeichen.");
            string[] lines = text.Substring(0, text.Length - 1).Split(new char[] { '\n' });
            if (lines.Length != Keys.Length) return Reject(out error, "Die W-Lizenzdatei besitzt nicht die erwarteten 35 Felder.");
            string[] values = new string[Keys.Length];
            for (int i = 0; i < Keys.Length; i++) {
                string prefix = Keys[i] + "=";
                if (!lines[i].StartsWith(prefix, StringComparison.Ordinal)) return Reject(out error, "Feldname oder Feldreihenfolge der W-Lizenzdatei ist ungueltig.");
                values[i] = lines[i].Substring(prefix.Length);
                if (!string.Equals(values[i], values[i].Trim(), StringComparison.Ordinal)) return Reject(out error, "Ein Lizenzfeld enthaelt unzulaessige Rand-Leerzeichen.");
            }
            if (values[0] != Format || values[1] != "W") return Reject(out error, "Diese signierte Lizenz gehoert nicht zum Produkt W.");
            if (!W1703EditionConfig.AllowsWliz3Activation) return Reject(out error, "Diese W-Ausgabe nimmt keine personalisierte W-Lizenz an.");
            if (!Regex.IsMatch(values[2], @"\A[0-9]+\.[0-9]+\.[0-9]+\.[0-9]+\z", RegexOptions.CultureInvariant) ||
                !Regex.IsMatch(values[3], @"\AA[0-9]{5,10}\z", RegexOptions.CultureInvariant)) {
                return Reject(out error, "Die signierte Version oder Baukennung ist ungueltig.");
            }
            if (values[4] != "MAIN" || values[6] != "-" || values[27] != "VOLLVERSION" || values[29] != "1" || values[33] != "RSA-SHA256")
                return Reject(out error, "Die W-Lizenz enthaelt ungueltige Produkt-, Rollen- oder Vollversionsrechte.");
            if (!W6320Activation.IsCanonicalInstallationId(values[5]) || !IsIdentifier(values[7]) || !IsIdentifier(values[8]))
                return Reject(out error, "Die signierte Installations-, Lizenz- oder Kundenkennung ist ungueltig.");
            int additionalWorkstations;
            if (!int.TryParse(values[28], NumberStyles.None, CultureInfo.InvariantCulture, out additionalWorkstations)
                || additionalWorkstations < 0 || additionalWorkstations > 10
                || values[28] != additionalWorkstations.ToString(CultureInfo.InvariantCulture)) {
                return Reject(out error, "Die signierte Arbeitsplatzanzahl muss zwischen 0 und 10 liegen.");
            }
            DateTime issued;
            if (!W6320Activation.TryParseCanonicalUtc(values[32], out issued) || values[30] != values[32] || values[31] != "-")
                return Reject(out error, "Die unbefristete W-Vollversion besitzt ungueltige Zeitangaben.");
            if (issued > DateTime.UtcNow.AddMinutes(10)) return Reject(out error, "Der Ausstellungszeitpunkt der W-Lizenz liegt unzulaessig in der Zukunft.");
            string[] personal = new string[PersonalMaximums.Length];
            for (int i = 0; i < personal.Length; i++)
                if (!TryDecodeText(values[9 + i], PersonalMaximums[i], out personal[i]))
                    return Reject(out error, "Die signierten Personen- oder Vereinsangaben sind nicht kanonisch UTF-8/Base64-codiert.");
            // Looser than the 29-field rule: an organization name alone is enough, and without one
            // both first and last name are needed. The full-name equality still holds in every
            // case.
            if ((personal[8].Length == 0 && (personal[0].Length == 0 || personal[1].Length == 0))
                || personal[2] != (personal[0] + " " + personal[1]).Trim())
                return Reject(out error, "Der signierte Lizenzinhaber oder vollstaendige Name ist ungueltig.");
            // Only one policy set is accepted: name and address EDITABLE, organization FIXED and
            // logos LICENSE_FIXED. The identity therefore always reports NameEditable true and
            // OrganizationEditable false for this format.
            if (values[21] != "EDITABLE" || values[22] != "EDITABLE" || values[23] != "FIXED" || values[24] != "LICENSE_FIXED")
                return Reject(out error, "Die signierten Bearbeitungsregeln der W-Lizenz sind ungueltig.");
            byte[] leftLogo, rightLogo;
            string logoError;
            // If the left logo fails, the right one is not decoded, and logoError carries the left
            // logo's message.
            if (!TryDecodeLogo(values[25], out leftLogo, out logoError) || !TryDecodeLogo(values[26], out rightLogo, out logoError))
                return Reject(out error, logoError);
            byte[] signature;
            try { signature = Convert.FromBase64String(values[34]); }
            catch (FormatException) { return Reject(out error, "Die W-Lizenzsignatur ist kein gueltiges Base64."); }
            if (signature.Length != 384 || Convert.ToBase64String(signature) != values[34])
                return Reject(out error, "Die W-Lizenzsignatur ist nicht kanonisch RSA-3072.");
            string signable = string.Join("\n", lines, 0, Keys.Length - 1);
            if (!W6320Activation.VerifySignature(Utf8.GetBytes(signable), signature, false))
                return Reject(out error, "Die digitale Signatur der W-Lizenz ist ungueltig.");
            // Policies are passed as read, and were already checked against the one accepted set
            // above.
            var identity = new W2000LicensedIdentity(values, personal, issued, Format, values[21], values[22], values[23], values[24], leftLogo, rightLogo);
            state = new W6320ActivationState { IsValid = true, LicenseFormat = Format, PersonalIdentity = identity,
                PackageChannel = "W-DEMO-NEUGENERATION",
                SourceCustomerId = "W-DEMO-NEUGENERATION",
                CustomerId = identity.CustomerId, LicenseId = identity.LicenseId,
                TargetW1InstallationId = identity.InstallationId, Edition = "Vollversion", IssuedUtc = issued,
                FullVersion = true, AdditionalWorkstations = additionalWorkstations,
                ClubName = identity.OrganizationName,
                Address = (identity.Street + "\n" + (identity.PostalCode + " " + identity.City).Trim()).Trim(),
                ContactPerson = identity.FullName, DataSubfolder = "DATEN", SignedDataSubfolder = "",
                SourceText = text };
            return true;
        }
        /// <summary>
        /// Inverse of TryDecodeLogo: null or empty becomes "", which decodes back to an empty
        /// array, and an invalid PNG throws InvalidDataException instead of returning false.
        /// </summary>
        internal static string EncodeLogo(byte[] bytes) {
            if (bytes == null || bytes.Length == 0) return "";
            string error;
            if (!TryValidateLogo(bytes, out error)) throw new InvalidDataException(error);
            return Convert.ToBase64String(bytes);
        }
        internal static bool TryDecodeLogo(string encoded, out byte[] bytes, out string error) {
            bytes = new byte[0]; error = "";
            // An empty field means no logo and is accepted without further checks.
            if (encoded == "") return true;
            // 349528 is the Base64 length of exactly 256 KiB, as ((262144 + 2) / 3) * 4, so longer
            // text cannot decode within the limit.
            if (encoded == null || encoded.Length > ((MaximumLogoBytes + 2) / 3) * 4)
                return Reject(out error, "Ein Lizenzlogo ist groesser als 256 KiB.");
            try {
                byte[] value = Convert.FromBase64String(encoded);
                if (Convert.ToBase64String(value) != encoded) return Reject(out error, "Ein Lizenzlogo ist nicht kanonisch Base64-codiert.");
                if (!TryValidateLogo(value, out error)) return false;
                bytes = value; return true;
            } catch (FormatException) { return Reject(out error, "Ein Lizenzlogo ist kein gueltiges Base64."); }
        }
        /// <summary>
        /// Walks the PNG chunk chain instead of decoding the image: the first chunk must be IHDR,
        /// no second IHDR may follow, IDAT must come before IEND, and IEND must end the buffer
        /// exactly.
        /// </summary>
        internal static bool TryValidateLogo(byte[] bytes, out string error) {
            error = "";
            // 45 bytes is the smallest frame the walk can accept: an 8-byte signature, a 25-byte
            // IHDR chunk and a 12-byte IEND chunk.
            if (bytes == null || bytes.Length < 45 || bytes.Length > MaximumLogoBytes) return Reject(out error, "Ein Logo muss eine PNG-Datei mit hoechstens 256 KiB sein.");
            // The eight-byte PNG file signature, which must open the buffer.
            byte[] signature = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            for (int i = 0; i < signature.Length; i++) if (bytes[i] != signature[i]) return Reject(out error, "Das Logo ist keine PNG-Datei.");
            int offset = 8; bool first = false, imageData = false;
            // Each chunk needs at least 12 bytes: a 4-byte length, a 4-byte type and a 4-byte CRC
            // around its data.
            while (offset <= bytes.Length - 12) {
                uint length = ReadUInt32(bytes, offset);
                // The sum is computed as long, so a huge length read from the file cannot overflow
                // and pass the bounds check.
                if (length > MaximumLogoBytes || offset + 12L + length > bytes.Length) return Reject(out error, "Das Logo besitzt eine ungueltige PNG-Blocklaenge.");
                int dataLength = (int)length; int typeOffset = offset + 4;
                for (int i = 0; i < 4; i++) {
                    byte value = bytes[typeOffset + i];
                    // Chunk type bytes must be ASCII letters.
                    if (!(value >= (byte)'A' && value <= (byte)'Z') && !(value >= (byte)'a' && value <= (byte)'z'))
                        return Reject(out error, "Das Logo besitzt einen ungueltigen PNG-Block.");
                }
                // CRC covers the type and data, not the length, as PNG defines it.
                if (ReadUInt32(bytes, offset + 8 + dataLength) != Crc32(bytes, typeOffset, 4 + dataLength))
                    return Reject(out error, "Das Logo besitzt einen fehlerhaften PNG-Pruefwert.");
                string type = Encoding.ASCII.GetString(bytes, typeOffset, 4);
                if (!first) {
                    if (type != "IHDR" || dataLength != 13) return Reject(out error, "Das Logo beginnt nicht mit einem gueltigen PNG-Kopf.");
                    uint width = ReadUInt32(bytes, offset + 8), height = ReadUInt32(bytes, offset + 12);
                    // Each side must be 1 to 10000 and the area at most 25,000,000 pixels: 5000 by
                    // 5000 passes, while 10000 by 2501 gives 25,010,000 and fails. The product is
                    // taken as ulong.
                    if (width < 1 || height < 1 || width > 10000 || height > 10000 || (ulong)width * height > 25000000)
                        return Reject(out error, "Das Logo besitzt unzulaessige Bildabmessungen.");
                    first = true;
                } else if (type == "IHDR") return Reject(out error, "Das Logo enthaelt mehr als einen PNG-Kopf.");
                if (type == "IDAT") imageData = true;
                // && binds tighter than ||, so this returns true when IDAT was seen, IEND is empty
                // and ends the buffer exactly; otherwise Reject sets the message and returns
                // false.
                if (type == "IEND") return imageData && dataLength == 0 && offset + 12 == bytes.Length || Reject(out error, "Das Logo besitzt kein vollstaendiges PNG-Ende.");
                offset += 12 + dataLength;
            }
            // Reached when the chain runs out of bytes before any IEND chunk.
            return Reject(out error, "Das Logo besitzt eine abgeschnittene PNG-Blockkette.");
        }
        /// <summary>
        /// Reads a big-endian value, the byte order PNG uses for lengths, dimensions and CRCs.
        /// </summary>
        private static uint ReadUInt32(byte[] bytes, int offset) { return ((uint)bytes[offset] << 24) | ((uint)bytes[offset + 1] << 16) | ((uint)bytes[offset + 2] << 8) | bytes[offset + 3]; }
        /// <summary>
        /// Bitwise CRC-32 with the reflected polynomial, starting at all ones and inverted at the
        /// end, the variant PNG chunks use.
        /// </summary>
        private static uint Crc32(byte[] bytes, int offset, int count) {
            uint crc = 0xFFFFFFFFu;
            for (int i = offset; i < offset + count; i++) { crc ^= bytes[i]; for (int bit = 0; bit < 8; bit++) crc = ((crc & 1) != 0) ? (0xEDB88320u ^ (crc >> 1)) : (crc >> 1); }
            return crc ^ 0xFFFFFFFFu;
        }
        private static bool IsIdentifier(string value) { return !string.IsNullOrEmpty(value) && value.Length <= 128 && value.IndexOf("..", StringComparison.Ordinal) < 0 && Regex.IsMatch(value, @"\A[A-Za-z0-9](?:[A-Za-z0-9._-]*[A-Za-z0-9])?\z", RegexOptions.CultureInvariant); }
        private static bool TryDecodeText(string encoded, int maximum, out string value) {
            value = "";
            if (encoded.Length > maximum * 4 + 8) return false;
            try {
                byte[] bytes = Convert.FromBase64String(encoded);
                if (Convert.ToBase64String(bytes) != encoded) return false;
                string decoded = Utf8.GetString(bytes);
                if (decoded.Length > maximum) return false;
                foreach (char character in decoded) if (character <= 0x08 || character == 0x0B || character == 0x0C || (character >= 0x0E && character <= 0x1F) || character == 0x7F) return false;
                value = decoded; return true;
            } catch (FormatException) { return false; } catch (DecoderFallbackException) { return false; }
        }
        private static bool Reject(out string error, string message) { error = message; return false; }
    }

    /// <summary>
    /// Carries only a message and adds nothing to Exception.
    /// </summary>
    internal sealed class W6100W2StartupBlockedException : Exception {
        internal W6100W2StartupBlockedException(string message) : base(message) {}
    }
}
