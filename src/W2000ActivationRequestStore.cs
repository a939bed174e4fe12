/*
 * Keeps one activation profile and at most one pending activation request in an XML state file
 * under the data folder's "Freischaltung" subfolder, and moves that request from creation through
 * export, sending and activation. Every public operation takes an exclusive lock file, reads and
 * fully re-validates the stored state, changes it, and writes it back atomically with a ".bak"
 * copy of the previous file. A request is a fixed-order "KEY=value\n" text with Base64 text fields
 * and a final SHA256 line over all earlier lines; it is checked again each time it is parsed.
 * Callers run PrepareRequest first, then ExportPending and ConfirmSent, and finally
 * VerifyResponseAgainstPending and ConfirmActivated, passing the request id they were shown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
namespace SchiesssportManagerW
{
    internal sealed class W2000ActivationRequestStore
    {
        /// <summary>
        /// Upper bound on a request's length, checked in characters in ParseRequest and in bytes on
        /// the stored copy; both agree because a valid request is pure ASCII.
        /// </summary>
        internal const int MaximumRequestBytes = 1048576;
        /// <summary>
        /// Applied on both sides: to the file size in Read and to the serialized bytes in Write, so
        /// an oversized state is rejected before it can replace the file on disk.
        /// </summary>
        private const int MaximumStorageBytes = 4194304;
        /// <summary>
        /// No byte-order mark, and invalid bytes or unpaired surrogates throw instead of being
        /// silently replaced, so decoding and CheckText's byte count reject malformed text.
        /// </summary>
        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false, true);
        /// <summary>
        /// Line order of the older request format, with 24 keys. ParseRequest matches line i
        /// against entry i, so entries must not be reordered.
        /// </summary>
        private static readonly string[] LegacyKeys = new string[] { "FORMAT", "REQUEST_ID", "PRODUCT", "VISIBLE_VERSION", "BUILD", "INSTALLATION_ID", "KIND", "SHOOTER_ID", "FIRST_NAME_B64", "LAST_NAME_B64", "STREET_B64", "POSTAL_CODE_B64", "CITY_B64", "EMAIL_B64", "PHONE_B64", "ORGANIZATION_NAME_B64", "ORGANIZATION_POSTAL_CODE_B64", "ORGANIZATION_CITY_B64", "ORGANIZATION_EMAIL_B64", "CUSTOMER_REFERENCE_B64", "ORDER_REFERENCE_B64", "ADDITIONAL_CLIENTS", "DEACTIVATION_PROOF_B64", "SHA256" };
        /// <summary>
        /// Current format: the legacy keys plus LICENSE_FORMAT and the two logo keys, 27 in all.
        /// CreateRequest writes the first 26 from its field array and appends SHA256 itself.
        /// </summary>
        private static readonly string[] Keys = new string[] { "FORMAT", "LICENSE_FORMAT", "LOGO_LEFT_PNG_B64", "LOGO_RIGHT_PNG_B64", "REQUEST_ID", "PRODUCT", "VISIBLE_VERSION", "BUILD", "INSTALLATION_ID", "KIND", "SHOOTER_ID", "FIRST_NAME_B64", "LAST_NAME_B64", "STREET_B64", "POSTAL_CODE_B64", "CITY_B64", "EMAIL_B64", "PHONE_B64", "ORGANIZATION_NAME_B64", "ORGANIZATION_POSTAL_CODE_B64", "ORGANIZATION_CITY_B64", "ORGANIZATION_EMAIL_B64", "CUSTOMER_REFERENCE_B64", "ORDER_REFERENCE_B64", "ADDITIONAL_CLIENTS", "DEACTIVATION_PROOF_B64", "SHA256" };
        private readonly string root;
        private readonly string statePath;
        private readonly string lockPath;

        internal W2000ActivationRequestStore(string dataRoot)
        {
            if (string.IsNullOrWhiteSpace(dataRoot)) throw new ArgumentException("Der W-Datenordner fehlt.", "dataRoot");
            // Resolved to a full path once, so the prefix check in ExportPending compares against
            // a normalized folder.
            root = Path.GetFullPath(Path.Combine(dataRoot, "Freischaltung"));
            // Checked before CreateDirectory, so no folder is created through a redirected path
            // component.
            EnsureNoReparsePoints(root);
            Directory.CreateDirectory(root);
            statePath = Path.Combine(root, "Profil-Anfrage.xml");
            lockPath = Path.Combine(root, "Profil-Anfrage.lock");
        }

        /// <summary>
        /// Builds the profile to show for editing. Stored values are kept, except that fields fixed
        /// by the identity are always overwritten with the identity's values.
        /// </summary>
        internal W2000ActivationProfile LoadProfile(W2000LicensedIdentity identity)
        {
            using (Acquire())
            {
                // Must be checked before Read, because Read returns a default storage for a
                // missing file; only a first run is seeded from the identity.
                bool hadState = File.Exists(statePath);
                W2000ActivationProfile profile = Read().Profile.Copy();
                if (identity != null)
                {
                    if (!hadState)
                    {
                        profile.FirstName = identity.FirstName;
                        profile.LastName = identity.LastName;
                        profile.Street = identity.Street;
                        profile.PostalCode = identity.PostalCode;
                        profile.City = identity.City;
                        profile.Email = identity.Email;
                        profile.Phone = identity.Phone;
                        profile.OrganizationName = identity.OrganizationName;
                        profile.OrganizationPostalCode = identity.OrganizationPostalCode;
                        profile.OrganizationCity = identity.OrganizationCity;
                        profile.OrganizationEmail = identity.OrganizationEmail;
                        // The customer reference is seeded from the identity's CustomerId, but
                        // later edits to it are kept because no lock below covers it.
                        profile.CustomerReference = identity.CustomerId;
                    }
                    if (!identity.NameEditable)
                    {
                        profile.FirstName = identity.FirstName;
                        profile.LastName = identity.LastName;
                    }
                    if (!identity.OrganizationEditable)
                    {
                        profile.OrganizationName = identity.OrganizationName;
                        profile.OrganizationPostalCode = identity.OrganizationPostalCode;
                        profile.OrganizationCity = identity.OrganizationCity;
                        profile.OrganizationEmail = identity.OrganizationEmail;
                    }
                    if (identity.LogosFixed)
                    {
                        profile.LogoLeftPngBase64 = identity.LogoLeftPngBase64;
                        profile.LogoRightPngBase64 = identity.LogoRightPngBase64;
                    }
                }
                // complete=false checks only lengths, characters and e-mail syntax, so a partly
                // filled profile can still be returned.
                return NormalizeProfile(profile, false, false);
            }
        }

        /// <summary>
        /// Replaces only the stored profile; any pending request and its sent or activated markers
        /// stay as they are.
        /// </summary>
        internal void SaveProfile(W2000ActivationProfile profile, W2000LicensedIdentity identity)
        {
            // Normalizing and the locked-field check run before the lock is taken, so invalid
            // input never touches the file.
            W2000ActivationProfile normalized = NormalizeProfile(profile, false, false);
            AssertSignedName(normalized, identity);
            using (Acquire())
            {
                W2000ActivationStorage state = Read();
                state.Profile = normalized;
                Write(state);
            }
        }

        /// <summary>
        /// Returns the existing request unchanged unless regenerate is set. Otherwise it builds a
        /// new request with a fresh id and resets all sending and activation history, so a stale
        /// request id held elsewhere stops matching.
        /// </summary>
        internal W2000PendingActivationRequest PrepareRequest(W2000ActivationProfile profile, string installationId, string visibleVersion, string build, int additionalClients, string deactivationProof, bool regenerate, W2000LicensedIdentity identity, bool moveRequest = false)
        {
            AssertInstallation(installationId);
            // A null identity passes; a non-null one must belong to the same installation id.
            AssertIdentityDevice(identity, installationId);
            using (Acquire())
            {
                W2000ActivationStorage state = Read();
                // With regenerate false, the profile and other arguments are ignored and the
                // stored request is returned as it is.
                if (!regenerate && state.RequestBytes != null) return Snapshot(state, installationId, identity);
                // complete=true requires an organization name, or both first and last name, before
                // a request can be created.
                W2000ActivationProfile normalized = NormalizeProfile(profile, true, false);
                AssertSignedName(normalized, identity);
                string text = CreateRequest(normalized, installationId, visibleVersion, build, additionalClients, deactivationProof, Guid.NewGuid().ToString("D"), moveRequest);
                state.Profile = normalized;
                state.RequestBytes = Utf8.GetBytes(text);
                state.CreatedUtc = DateTime.UtcNow;
                state.Sent = false;
                state.SentUtc = DateTime.MinValue;
                state.ActivatedLicenseId = "";
                state.ActivatedUtc = DateTime.MinValue;
                Write(state);
                return Snapshot(state, installationId, identity);
            }
        }

        /// <summary>
        /// Returns null when no request exists. Otherwise it returns the same validated snapshot as
        /// PrepareRequest.
        /// </summary>
        internal W2000PendingActivationRequest LoadPending(string installationId, W2000LicensedIdentity identity)
        {
            AssertInstallation(installationId);
            using (Acquire())
            {
                W2000ActivationStorage state = Read();
                return state.RequestBytes == null ? null : Snapshot(state, installationId, identity);
            }
        }

        /// <summary>
        /// Writes the exact stored request text to a user-chosen file. The request must still be
        /// the one with the given id.
        /// </summary>
        internal void ExportPending(string path, string requestId, string installationId, W2000LicensedIdentity identity)
        {
            AssertInstallation(installationId);
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("Der Zielpfad fehlt.", "path");
            string full = Path.GetFullPath(path);
            // Ordinal comparison, so the extension must be lower case; for example
            // "anfrage.LZMREQ" is rejected.
            if (!string.Equals(Path.GetExtension(full), ".lzmreq", StringComparison.Ordinal)) throw new InvalidDataException("Die Anfrage muss als .lzmreq gespeichert werden.");
            string separator = Path.DirectorySeparatorChar.ToString();
            // A separator is appended to the trimmed root, so "…\Freischaltung\a.lzmreq" is
            // refused while a sibling such as "…\FreischaltungAlt\a.lzmreq" is allowed. The
            // comparison ignores case.
            if (full.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + separator, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Bitte die Anfrage außerhalb des internen Freischaltungsordners speichern.");
            using (Acquire())
            {
                W2000PendingActivationRequest pending = RequirePending(Read(), requestId, installationId, identity);
                // No backup is kept for an exported file; only the internal state file gets a
                // ".bak".
                WriteAtomic(full, Utf8.GetBytes(pending.RequestText), false);
            }
        }

        /// <summary>
        /// Marks the request as sent. A repeated call returns early, so SentUtc keeps the time of
        /// the first confirmation.
        /// </summary>
        internal void ConfirmSent(string requestId, string installationId, W2000LicensedIdentity identity)
        {
            AssertInstallation(installationId);
            using (Acquire())
            {
                W2000ActivationStorage state = Read();
                RequirePending(state, requestId, installationId, identity);
                if (state.Sent) return;
                state.Sent = true;
                state.SentUtc = DateTime.UtcNow;
                Write(state);
            }
        }

        /// <summary>
        /// Checks a received license against the open request before it is applied. Any mismatch
        /// throws, and nothing is written.
        /// </summary>
        internal void VerifyResponseAgainstPending(W2000LicensedIdentity identity, int additionalClients)
        {
            if (identity == null) throw new ArgumentNullException("identity");
            AssertInstallation(identity.InstallationId);
            if (additionalClients < 0 || additionalClients > 10) throw new InvalidDataException("Die geprüften Arbeitsplatzrechte sind ungültig.");
            using (Acquire())
            {
                W2000ActivationStorage state = Read();
                // There is nothing to compare when no request exists or one is already closed, so
                // the call succeeds silently.
                if (state.RequestBytes == null || !string.IsNullOrEmpty(state.ActivatedLicenseId)) return;
                W2000PendingActivationRequest pending = Snapshot(state, identity.InstallationId, identity);
                Dictionary<string, string> values = ParseRequest(pending.RequestText);
                // Request format 2 corresponds to license version 6; a legacy request must be
                // answered with a non-v6 identity, and the reverse.
                bool v6 = values["FORMAT"] == "BS-LZM-REQUEST-2";
                if (v6 != identity.IsV6) throw new InvalidDataException("Das Lizenzformat stimmt nicht mit der offenen Anfrage überein. Bitte die passende Antwort verwenden.");
                if (v6)
                {
                    W2000ActivationProfile requestedProfile = ProfileFrom(values);
                    if (requestedProfile.FirstName != identity.FirstName || requestedProfile.LastName != identity.LastName) throw new InvalidDataException("Die Antwort gehört nicht zur angefragten Person.");
                    // Logos are compared only when the request carried at least one logo. A
                    // request without logos accepts whatever logos the license has.
                    if (requestedProfile.LogoLeftPngBase64.Length > 0 || requestedProfile.LogoRightPngBase64.Length > 0)
                    {
                        if (requestedProfile.LogoLeftPngBase64 != identity.LogoLeftPngBase64 || requestedProfile.LogoRightPngBase64 != identity.LogoRightPngBase64)
                            throw new InvalidDataException("Die bestätigten Logos stimmen nicht mit der offenen Anfrage überein.");
                    }
                }
                // The license must grant exactly the number of extra workstations that was
                // requested; it may be neither fewer nor more.
                if (pending.AdditionalClients != additionalClients)
                    throw new InvalidDataException("Die Arbeitsplatzanzahl der Lizenz stimmt nicht mit der offenen Anfrage überein. Bitte mit DraleVex klären oder ausdrücklich eine passende neue Anfrage erstellen.");
            }
        }

        /// <summary>
        /// Closes the request with the license that was actually applied. A repeat with the same
        /// license id does nothing; a different id throws.
        /// </summary>
        internal void ConfirmActivated(string requestId, string installationId, W2000LicensedIdentity identity)
        {
            // This is checked before any file access, so a call without a real license id cannot
            // mark the request as activated.
            if (identity == null || string.IsNullOrWhiteSpace(identity.LicenseId)) throw new InvalidOperationException("Der Abschluss benötigt die tatsächlich geprüfte und übernommene Personenlizenz.");
            AssertInstallation(installationId);
            AssertIdentityDevice(identity, installationId);
            using (Acquire())
            {
                W2000ActivationStorage state = Read();
                RequirePending(state, requestId, installationId, identity);
                if (!string.IsNullOrEmpty(state.ActivatedLicenseId))
                {
                    if (state.ActivatedLicenseId != identity.LicenseId) throw new InvalidOperationException("Diese Anfrage wurde bereits mit einer anderen Lizenz abgeschlossen.");
                    return;
                }
                state.ActivatedLicenseId = identity.LicenseId;
                state.ActivatedUtc = DateTime.UtcNow;
                Write(state);
            }
        }

        /// <summary>
        /// Guards every operation that acts on a specific request: if PrepareRequest regenerated it
        /// in the meantime, the caller's id no longer matches and the call throws.
        /// </summary>
        private static W2000PendingActivationRequest RequirePending(W2000ActivationStorage state, string requestId, string installationId, W2000LicensedIdentity identity)
        {
            if (state.RequestBytes == null) throw new InvalidOperationException("Es wurde noch keine Anfrage erstellt.");
            W2000PendingActivationRequest pending = Snapshot(state, installationId, identity);
            if (!string.Equals(pending.RequestId, requestId, StringComparison.Ordinal)) throw new InvalidOperationException("Inzwischen wurde eine andere Anfrage erstellt. Bitte den aktuellen Stand erneut öffnen.");
            return pending;
        }

        /// <summary>
        /// Decodes and re-parses the stored bytes on every call, so a request that no longer
        /// validates cannot be returned or exported.
        /// </summary>
        private static W2000PendingActivationRequest Snapshot(W2000ActivationStorage state, string installationId, W2000LicensedIdentity identity)
        {
            AssertIdentityDevice(identity, installationId);
            string text = Utf8.GetString(state.RequestBytes);
            Dictionary<string, string> values = ParseRequest(text);
            if (!string.Equals(values["INSTALLATION_ID"], installationId, StringComparison.Ordinal))
                throw new InvalidDataException("Die gespeicherte Anfrage gehört zu einem anderen Gerät. Bitte ausdrücklich eine neue Anfrage erstellen.");
            W2000ActivationProfile profile = ProfileFrom(values);
            // Locked identity fields are compared only while the request is open. After activation
            // the identity may legitimately differ, so the comparison is skipped.
            if (string.IsNullOrEmpty(state.ActivatedLicenseId)) AssertSignedName(profile, identity, true);
            return new W2000PendingActivationRequest(text, values, state.CreatedUtc, state.Sent, state.SentUtc, state.ActivatedLicenseId, state.ActivatedUtc);
        }

        /// <summary>
        /// Builds the full request text: it writes the fields in Keys order, hashes the body, and
        /// then parses its own output to confirm it passes the same checks as a stored request.
        /// </summary>
        private static string CreateRequest(W2000ActivationProfile p, string installationId, string version, string build, int clients, string proof, string requestId, bool moveRequest)
        {
            if (!Regex.IsMatch(version ?? "", @"\A[0-9]+\.[0-9]+\.[0-9]+\.[0-9]+\z") || !Regex.IsMatch(build ?? "", @"\AA[0-9]{5,10}\z")) throw new InvalidDataException("Version oder Baukennung der Anfrage ist ungültig.");
            if (clients < 0 || clients > 10) throw new InvalidDataException("Zusätzliche W-Arbeitsplätze: bitte 0 bis 10 wählen.");
            proof = CheckText(proof, "Deaktivierungsnachweis", 16384, false);
            // An empty proof is allowed here; a non-empty one must be "BSMOVE1." followed by two
            // URL-safe Base64 segments separated by a dot.
            if (proof.Length > 0 && !Regex.IsMatch(proof, @"\ABSMOVE1\.[A-Za-z0-9_-]+\.[A-Za-z0-9_-]+\z")) throw new InvalidDataException("Für den W-Umzug wird der vollständige BSMOVE1-Deaktivierungsnachweis benötigt.");
            // KIND becomes MOVE when either the move flag is set or a proof is given. SHOOTER_ID
            // is always "-", which ParseRequest requires.
            string[] fields = new string[] { "BS-LZM-REQUEST-2", "BS-LIZENZ-6", p.LogoLeftPngBase64, p.LogoRightPngBase64, requestId, "W", version, build, installationId, (moveRequest || proof.Length > 0) ? "MOVE" : "ACTIVATION", "-", B64(p.FirstName), B64(p.LastName), B64(p.Street), B64(p.PostalCode), B64(p.City), B64(p.Email), B64(p.Phone), B64(p.OrganizationName), B64(p.OrganizationPostalCode), B64(p.OrganizationCity), B64(p.OrganizationEmail), B64(p.CustomerReference), B64(p.OrderReference), clients.ToString(CultureInfo.InvariantCulture), B64(proof) };
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < fields.Length; i++) builder.Append(Keys[i]).Append('=').Append(fields[i]).Append('\n');
            string body = builder.ToString();
            // Hash covers every "KEY=value\n" line before SHA256, including the final newline, and
            // is written as 64 lowercase hex characters.
            string text = body + "SHA256=" + Hash(Utf8.GetBytes(body)) + "\n";
            // The result is discarded; the call only throws if the generated text would fail to
            // load again later.
            ParseRequest(text);
            return text;
        }

        /// <summary>
        /// Strict parser for both request formats. The first line decides the format, and the text
        /// must be printable ASCII lines separated by a single LF, with keys in exact order and a
        /// matching hash. It returns the values keyed by field name.
        /// </summary>
        private static Dictionary<string, string> ParseRequest(string text)
        {
            // Only an exact first line "FORMAT=BS-LZM-REQUEST-1" selects the legacy key list and
            // its smaller 65536-character limit.
            bool legacy = text != null && text.StartsWith("FORMAT=BS-LZM-REQUEST-1\n", StringComparison.Ordinal);
            string[] expected = legacy ? LegacyKeys : Keys;
            // Rejects CR characters and a missing or doubled final LF; for example "…\n\n" would
            // otherwise split into an empty extra line.
            if (string.IsNullOrEmpty(text) || text.Length > (legacy ? 65536 : MaximumRequestBytes) || text.IndexOf('\r') >= 0 || !text.EndsWith("\n", StringComparison.Ordinal) || text.EndsWith("\n\n", StringComparison.Ordinal)) throw new InvalidDataException("Die gespeicherte Anfrage ist beschädigt oder zu groß.");
            foreach (char c in text) if (c > '~' || (c < ' ' && c != '\n')) throw new InvalidDataException("Die Anfrage enthält unzulässige Zeichen.");
            // The final LF is removed before splitting, so 27 lines produce exactly 27 entries.
            string[] lines = text.Substring(0, text.Length - 1).Split('\n');
            if (lines.Length != expected.Length) throw new InvalidDataException("Die Anfrage hat falsche Felder.");
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.Ordinal);
            for (int i = 0; i < lines.Length; i++)
            {
                string prefix = expected[i] + "=";
                if (!lines[i].StartsWith(prefix, StringComparison.Ordinal)) throw new InvalidDataException("Die Feldreihenfolge der Anfrage ist beschädigt.");
                string value = lines[i].Substring(prefix.Length);
                // Leading or trailing blanks in a value would make the text differ from what
                // CreateRequest produces, so they are refused rather than trimmed.
                if (value != value.Trim()) throw new InvalidDataException("Die Anfrage enthält unzulässige Rand-Leerzeichen.");
                values.Add(expected[i], value);
            }
            // The request id must round-trip through the "D" format, which forces lowercase; an
            // uppercase or all-zero GUID is rejected.
            if (values["FORMAT"] != (legacy ? "BS-LZM-REQUEST-1" : "BS-LZM-REQUEST-2") || (!legacy && values["LICENSE_FORMAT"] != "BS-LIZENZ-6") || values["PRODUCT"] != "W" || values["SHOOTER_ID"] != "-" || !(Guid.TryParseExact(values["REQUEST_ID"], "D", out Guid parsedId) && parsedId != Guid.Empty && parsedId.ToString("D") == values["REQUEST_ID"]) || !Regex.IsMatch(values["VISIBLE_VERSION"], @"\A[0-9]+\.[0-9]+\.[0-9]+\.[0-9]+\z") || !Regex.IsMatch(values["BUILD"], @"\AA[0-9]{5,10}\z")) throw new InvalidDataException("Format, Produkt oder Kennungen der Anfrage sind ungültig.");
            AssertInstallation(values["INSTALLATION_ID"]);
            // NumberStyles.None forbids signs and blanks, and the round-trip check forbids leading
            // zeros: "05" parses to 5 but formats back as "5", so it is rejected.
            if (!int.TryParse(values["ADDITIONAL_CLIENTS"], NumberStyles.None, CultureInfo.InvariantCulture, out int parsedClients) || parsedClients < 0 || parsedClients > 10 || parsedClients.ToString(CultureInfo.InvariantCulture) != values["ADDITIONAL_CLIENTS"]) throw new InvalidDataException("Die Anfrage enthält ungültige Arbeitsplatzrechte.");
            // Hash input is rebuilt from the received lines without the SHA256 line, in the same
            // way CreateRequest built it.
            string body = string.Join("\n", lines, 0, lines.Length - 1) + "\n";
            if (!string.Equals(Hash(Utf8.GetBytes(body)), values["SHA256"], StringComparison.Ordinal)) throw new InvalidDataException("Die Anfrage-Prüfsumme stimmt nicht. Es wird nichts versendet.");
            // Legacy requests require every contact field; current ones require only an
            // organization name or a complete personal name.
            NormalizeProfile(ProfileFrom(values), true, legacy);
            string proof = FromB64(values["DEACTIVATION_PROOF_B64"], "Deaktivierungsnachweis", 16384);
            // ACTIVATION must carry no proof. MOVE must carry a BSMOVE1 proof in legacy requests,
            // and in current ones may be empty but must be well formed if present. Any other KIND
            // is rejected.
            if ((values["KIND"] == "ACTIVATION" && proof.Length != 0) || (values["KIND"] == "MOVE" && ((legacy || proof.Length > 0) && !Regex.IsMatch(proof, @"\ABSMOVE1\.[A-Za-z0-9_-]+\.[A-Za-z0-9_-]+\z"))) || (values["KIND"] != "ACTIVATION" && values["KIND"] != "MOVE")) throw new InvalidDataException("Vorgangsart und Deaktivierungsnachweis passen nicht zusammen.");
            return values;
        }

        private static W2000ActivationProfile ProfileFrom(Dictionary<string, string> v)
        {
            // Each text field is decoded with its own limit. Legacy requests have no logo keys, so
            // their logos become empty strings.
            return new W2000ActivationProfile { FirstName = FromB64(v["FIRST_NAME_B64"], "Vorname", 120), LastName = FromB64(v["LAST_NAME_B64"], "Nachname", 120), Street = FromB64(v["STREET_B64"], "Straße", 180), PostalCode = FromB64(v["POSTAL_CODE_B64"], "PLZ", 24), City = FromB64(v["CITY_B64"], "Wohnort", 160), Email = FromB64(v["EMAIL_B64"], "E-Mail", 254), Phone = FromB64(v["PHONE_B64"], "Mobil/WhatsApp", 80), OrganizationName = FromB64(v["ORGANIZATION_NAME_B64"], "Vereinsname", 200), OrganizationPostalCode = FromB64(v["ORGANIZATION_POSTAL_CODE_B64"], "Vereins-PLZ", 24), OrganizationCity = FromB64(v["ORGANIZATION_CITY_B64"], "Vereinsort", 160), OrganizationEmail = FromB64(v["ORGANIZATION_EMAIL_B64"], "Vereins-E-Mail", 254), CustomerReference = FromB64(v["CUSTOMER_REFERENCE_B64"], "Kundenreferenz", 120), OrderReference = FromB64(v["ORDER_REFERENCE_B64"], "Auftragsreferenz", 160), LogoLeftPngBase64 = v.ContainsKey("LOGO_LEFT_PNG_B64") ? CheckLogo(v["LOGO_LEFT_PNG_B64"]) : "", LogoRightPngBase64 = v.ContainsKey("LOGO_RIGHT_PNG_B64") ? CheckLogo(v["LOGO_RIGHT_PNG_B64"]) : "" };
        }

        /// <summary>
        /// Returns a trimmed, checked copy and leaves the input untouched. With complete and legacy
        /// both set, all eleven contact fields become mandatory; the two reference fields are
        /// always optional.
        /// </summary>
        private static W2000ActivationProfile NormalizeProfile(W2000ActivationProfile profile, bool complete, bool legacy = false)
        {
            if (profile == null) throw new ArgumentNullException("profile");
            W2000ActivationProfile p = profile.Copy();
            bool allRequired = complete && legacy;
            p.FirstName = CheckText(p.FirstName, "Vorname", 120, allRequired);
            p.LastName = CheckText(p.LastName, "Nachname", 120, allRequired);
            p.Street = CheckText(p.Street, "Straße und Hausnummer", 180, allRequired);
            p.PostalCode = CheckText(p.PostalCode, "PLZ", 24, allRequired);
            p.City = CheckText(p.City, "Wohnort", 160, allRequired);
            p.Email = CheckText(p.Email, "E-Mail", 254, allRequired);
            p.Phone = CheckText(p.Phone, "Mobil/WhatsApp", 80, allRequired);
            p.OrganizationName = CheckText(p.OrganizationName, "Vereinsname", 200, allRequired);
            p.OrganizationPostalCode = CheckText(p.OrganizationPostalCode, "Vereins-PLZ", 24, allRequired);
            p.OrganizationCity = CheckText(p.OrganizationCity, "Vereinsort", 160, allRequired);
            p.OrganizationEmail = CheckText(p.OrganizationEmail, "Vereins-E-Mail", 254, allRequired);
            p.CustomerReference = CheckText(p.CustomerReference, "Kundenreferenz", 120, false);
            p.OrderReference = CheckText(p.OrderReference, "Auftragsreferenz", 160, false);
            p.LogoLeftPngBase64 = CheckLogo(p.LogoLeftPngBase64);
            p.LogoRightPngBase64 = CheckLogo(p.LogoRightPngBase64);
            // For a new request, either an organization name or both first and last name must be
            // present; the contact fields are optional.
            if (complete && !legacy && p.OrganizationName.Length == 0 && (p.FirstName.Length == 0 || p.LastName.Length == 0)) throw new InvalidDataException("Bitte einen Verein oder Vor- und Nachnamen angeben. Kontaktdaten sind freiwillig.");
            // Only a loose shape check: text without spaces, then "@", then text containing a dot.
            // Empty addresses pass.
            if ((p.Email.Length > 0 && !Regex.IsMatch(p.Email, @"\A[^\s@]+@[^\s@]+\.[^\s@]+\z")) || (p.OrganizationEmail.Length > 0 && !Regex.IsMatch(p.OrganizationEmail, @"\A[^\s@]+@[^\s@]+\.[^\s@]+\z"))) throw new InvalidDataException("Bitte eine gültige persönliche und eine gültige Vereins-E-Mail-Adresse eingeben.");
            return p;
        }

        /// <summary>
        /// Throws when a field that the identity locks differs from the profile. With pending set,
        /// the logo comparison is skipped when the profile has no logos, which matches a request
        /// made without logos.
        /// </summary>
        private static void AssertSignedName(W2000ActivationProfile p, W2000LicensedIdentity identity, bool pending = false)
        {
            if (identity != null && !identity.NameEditable && (!string.Equals(p.FirstName, identity.FirstName, StringComparison.Ordinal) || !string.Equals(p.LastName, identity.LastName, StringComparison.Ordinal))) throw new InvalidOperationException("Vor- und Nachname sind durch die geprüfte Vollversion festgelegt. Kontakt- und Vereinsdaten dürfen geändert werden.");
            if (identity != null && !identity.OrganizationEditable && (p.OrganizationName != identity.OrganizationName || p.OrganizationPostalCode != identity.OrganizationPostalCode || p.OrganizationCity != identity.OrganizationCity || p.OrganizationEmail != identity.OrganizationEmail)) throw new InvalidOperationException("Der Verein ist durch die geprüfte Vollversion festgelegt. Änderungen müssen von DraleVex bestätigt werden.");
            if (identity != null && identity.LogosFixed && (!pending || p.LogoLeftPngBase64.Length > 0 || p.LogoRightPngBase64.Length > 0) && (p.LogoLeftPngBase64 != identity.LogoLeftPngBase64 || p.LogoRightPngBase64 != identity.LogoRightPngBase64)) throw new InvalidOperationException("Die beiden Logo-Plätze sind durch die geprüfte Lizenz festgelegt.");
        }
        private static string CheckLogo(string value)
        {
            value = value ?? "";
            if (value.Length == 0) return "";
            // 349528 is the Base64 length of 262144 bytes (4 × ceil(262144/3) = 4 × 87382), which
            // matches the 256 KiB in the message.
            if (value.Length > 349528) throw new InvalidDataException("Ein Logo darf höchstens 256 KiB groß sein.");
            // The string must equal what EncodeLogo produces for its own decoded bytes, so each
            // logo has exactly one accepted spelling.
            string canonical = W2100LicenseV6.EncodeLogo(Convert.FromBase64String(value));
            if (value != canonical) throw new InvalidDataException("Die Logo-Kodierung ist nicht kanonisch.");
            return canonical;
        }

        /// <summary>
        /// Trims, then limits length in UTF-16 characters and rejects control characters other than
        /// tab, LF and CR. It returns the trimmed text, which callers store in place of the input.
        /// </summary>
        private static string CheckText(string text, string label, int maximum, bool required)
        {
            text = (text ?? "").Trim();
            if (text.Length > maximum || Regex.IsMatch(text, @"[\x00-\x08\x0B\x0C\x0E-\x1F\x7F]")) throw new InvalidDataException(label + " enthält unzulässige Zeichen oder ist zu lang.");
            if (required && string.IsNullOrWhiteSpace(text)) throw new InvalidDataException(label + " fehlt.");
            // The result is unused; with the throwing encoder this call rejects text that contains
            // an unpaired surrogate.
            Utf8.GetByteCount(text);
            return text;
        }

        private static string B64(string value) { return Convert.ToBase64String(Utf8.GetBytes(value)); }
        /// <summary>
        /// Decodes a Base64 UTF-8 field and requires that re-encoding it gives the same string. It
        /// also requires that the text was already trimmed and that it passes CheckText.
        /// </summary>
        private static string FromB64(string value, string label, int maximum)
        {
            // Cheap length cap before decoding. For example, a limit of 120 characters allows at
            // most 488 Base64 characters, which covers 120 characters of up to four UTF-8 bytes
            // each.
            if (value.Length > (maximum * 4 + 8)) throw new InvalidDataException(label + " ist zu lang.");
            byte[] bytes = Convert.FromBase64String(value);
            if (Convert.ToBase64String(bytes) != value || bytes.Length > maximum * 4) throw new InvalidDataException(label + " ist nicht kanonisch.");
            string text = Utf8.GetString(bytes), checked_ = CheckText(text, label, maximum, false);
            if (text != checked_) throw new InvalidDataException(label + " enthält Rand-Leerzeichen.");
            return text;
        }
        private static void AssertInstallation(string id)
        {
            // Exactly 32 lowercase hex digits; uppercase or braces are rejected.
            if (!Regex.IsMatch(id ?? "", @"\A[0-9a-f]{32}\z")) throw new InvalidDataException("Die W-Installations-ID ist ungültig.");
        }
        private static void AssertIdentityDevice(W2000LicensedIdentity identity, string installationId)
        {
            if (identity != null && !string.Equals(identity.InstallationId, installationId, StringComparison.Ordinal)) throw new InvalidDataException("Die geprüfte Personenlizenz gehört nicht zu dieser Installation.");
        }
        private static string Hash(byte[] bytes)
        {
            // Produces the lowercase hex form without separators that the SHA256 request line
            // stores and compares ordinally.
            using (SHA256 sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
        }
        /// <summary>
        /// Returns the open lock file; the caller's using block releases it. FileShare.None makes a
        /// second concurrent open fail with an IOException instead of letting two operations
        /// interleave.
        /// </summary>
        private FileStream Acquire()
        {
            EnsureNoReparsePoints(root);
            EnsureNoReparsePoints(lockPath);
            return new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        }
        private W2000ActivationStorage Read()
        {
            EnsureNoReparsePoints(statePath);
            // A missing file is the normal first-run case and gives a default storage with no
            // request.
            if (!File.Exists(statePath)) return new W2000ActivationStorage();
            FileInfo info = new FileInfo(statePath);
            if (info.Length <= 0 || info.Length > MaximumStorageBytes) throw new InvalidDataException("Der Freischaltungsstand ist leer oder zu groß. Die Sicherung wurde nicht überschrieben.");
            // DTDs are prohibited and no resolver is set, so the state file cannot pull in
            // external content.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, MaxCharactersInDocument = MaximumStorageBytes };
            W2000ActivationStorage state;
            using (var stream = new FileStream(statePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (XmlReader reader = XmlReader.Create(stream, settings))
                state = (W2000ActivationStorage)new XmlSerializer(typeof(W2000ActivationStorage)).Deserialize(reader);
            if (state == null || state.Format != 1 || state.Revision < 0 || state.Profile == null) throw new InvalidDataException("Der gespeicherte Freischaltungsstand ist ungültig.");
            state.ActivatedLicenseId = CheckText(state.ActivatedLicenseId, "Abgeschlossene Lizenz-ID", 128, false);
            // The license id and ActivatedUtc must be both set or both empty; a half-written
            // activation is refused.
            if ((state.ActivatedLicenseId.Length == 0) != (state.ActivatedUtc == DateTime.MinValue)) throw new InvalidDataException("Der gespeicherte Lizenzabschluss ist unvollständig.");
            // The stored profile goes through the same normalization as user input, so later code
            // can rely on trimmed, length-checked fields.
            state.Profile = NormalizeProfile(state.Profile, false, false);
            if (state.RequestBytes != null)
            {
                if (state.RequestBytes.Length == 0 || state.RequestBytes.Length > MaximumRequestBytes) throw new InvalidDataException("Die gespeicherte Anfrage ist ungültig.");
                ParseRequest(Utf8.GetString(state.RequestBytes));
                // Sent and SentUtc must agree in the same way, and a stored request must have a
                // creation time.
                if (state.CreatedUtc == DateTime.MinValue || state.Sent && state.SentUtc == DateTime.MinValue || !state.Sent && state.SentUtc != DateTime.MinValue) throw new InvalidDataException("Der Anfrage-Verlauf ist unvollständig.");
            }
            else if (state.Sent || state.SentUtc != DateTime.MinValue || state.CreatedUtc != DateTime.MinValue || state.ActivatedLicenseId.Length > 0) throw new InvalidDataException("Ein Versandstatus ohne zugehörige Anfrage wird nicht übernommen.");
            // Reached only when every field passed, so callers can modify and write the state
            // without re-checking it.
            return state;
        }
        private void Write(W2000ActivationStorage state)
        {
            // checked throws on overflow rather than wrapping the revision to a negative value,
            // which Read would then reject.
            state.Revision = checked(state.Revision + 1);
            // Entitize writes line breaks inside text as character references, so values
            // round-trip exactly.
            XmlWriterSettings settings = new XmlWriterSettings { Encoding = Utf8, Indent = true, NewLineChars = "\n", NewLineHandling = NewLineHandling.Entitize };
            byte[] bytes;
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, settings)) new XmlSerializer(typeof(W2000ActivationStorage)).Serialize(writer, state);
                bytes = stream.ToArray();
            }
            if (bytes.Length > MaximumStorageBytes) throw new InvalidDataException("Der Freischaltungsstand ist zu groß.");
            WriteAtomic(statePath, bytes, true);
        }
        /// <summary>
        /// Writes to a uniquely named temporary file beside the destination, forces it to disk,
        /// then swaps it in. The target therefore holds either the old or the new content in full,
        /// never a partial write.
        /// </summary>
        private static void WriteAtomic(string destination, byte[] bytes, bool retainBackup)
        {
            EnsureNoReparsePoints(destination);
            if (!Directory.Exists(Path.GetDirectoryName(destination))) throw new DirectoryNotFoundException("Der Zielordner wurde nicht gefunden.");
            string temp = destination + "." + Guid.NewGuid().ToString("N") + ".tmp";
            // Only the internal state keeps ".bak"; File.Replace moves the previous contents
            // there.
            string backup = retainBackup ? destination + ".bak" : null;
            if (backup != null) EnsureNoReparsePoints(backup);
            try
            {
                using (FileStream output = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough))
                {
                    output.Write(bytes, 0, bytes.Length);
                    output.Flush(true);
                }
                // Rechecked just before the swap, in case the destination became a link while the
                // temporary file was being written.
                EnsureNoReparsePoints(destination);
                if (File.Exists(destination)) File.Replace(temp, destination, backup);
                else File.Move(temp, destination);
            }
            finally { if (File.Exists(temp)) File.Delete(temp); }
        }
        /// <summary>
        /// Walks from the full path up to its root and throws if any existing component is a
        /// reparse point. Components that do not exist yet are skipped, and the loop ends when
        /// GetDirectoryName returns null at the root.
        /// </summary>
        private static void EnsureNoReparsePoints(string path)
        {
            string full = Path.GetFullPath(path);
            for (string cur = full; !string.IsNullOrEmpty(cur); cur = Path.GetDirectoryName(cur))
            {
                if ((File.Exists(cur) || Directory.Exists(cur)) && ((File.GetAttributes(cur) & FileAttributes.ReparsePoint) != 0))
                    throw new IOException("Der Freischaltungspfad darf keine Verknüpfung oder Umleitung enthalten.");
            }
        }
    }
}
