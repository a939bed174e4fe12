/*
 * Imports an exchange package from a JSON file into the in-memory `data` and then saves it. The
 * file is size-checked, read as strict UTF-8, parsed, structurally validated and, when a SHA-256
 * checksum is present, verified. The user then confirms twice: a per-record preview and a summary
 * dialog. After a safety backup and an in-memory clone, the code upserts the sender member, the
 * organization and the membership, then applies each previewed session record. It writes an import
 * log and calls SaveData. Any exception after the clone restores the clone through
 * RecoverFailedDataMutation; if that restore itself fails, further writes are blocked.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace SchiesssportManagerW {
    public partial class MainForm : Form {
        /// <summary>
        /// Can run without the dialog when suppliedPath is given. afterSaved runs only after a
        /// successful SaveData. afterFailed receives any exception caught inside the try block,
        /// before rollback is attempted. Returning early at any confirmation leaves `data`
        /// untouched.
        /// </summary>
        private void ImportMobileSmx(string suppliedPath = null, Action afterSaved = null, Action<Exception> afterFailed = null) {
            // Read-only mode and client-mode workstations stop here, before any file is opened.
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            if (W6100MultiUser.ClientModeSelected) {
                W500Localization.ShowMessage("SMX-Dateien werden ausschließlich am Server-Arbeitsplatz importiert. Ergebnis-Arbeitsplätze bearbeiten nur vorhandene Schützen.",
                    "Server-Aufgabe", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            using (OpenFileDialog dialog = new OpenFileDialog()) {
                dialog.Filter = W500Localization.ProgramText("Schießsport-Manager-Austausch (*.smx)|*.smx|JSON-Dateien (*.json)|*.json|Alle Dateien (*.*)|*.*");
                dialog.Title = W500Localization.ProgramText("M-Austauschpaket auswählen");
                // With a supplied path the dialog is never shown. Its FileName property just
                // carries the path through the rest of the method.
                if (suppliedPath == null) { if (dialog.ShowDialog(this) != DialogResult.OK) return; }
                else { dialog.FileName = suppliedPath; }
                // These two values drive rollback in the catch block. A restore happens only when
                // the clone exists and mutation has started, so failures during parsing,
                // validation or confirmation never touch `data`.
                AppData originalData = null; bool mutationStarted = false;
                try {
                    FileInfo smxInfo = new FileInfo(dialog.FileName);
                    // Rejects files over 26214400 bytes, which the message reports as 25 MB,
                    // before the whole file is read into memory.
                    if (smxInfo.Length > 26214400) throw new InvalidDataException("Die Austauschdatei ist größer als 25 MB.");
                    // The second constructor argument makes decoding throw on invalid byte
                    // sequences instead of substituting characters, so a corrupt file ends in the
                    // error dialog.
                    string jsonText = File.ReadAllText(dialog.FileName, new UTF8Encoding(false, true));
                    SmxJsonNode root = SmxJsonParser.Parse(jsonText);
                    ValidateSmxRoot(root);
                    string algorithm = SmxString(root, "ChecksumAlgorithm");
                    string checksum = SmxString(root, "Checksum");
                    string checksumMessage = "nicht vorhanden";
                    bool checksumValid = false;
                    // Verification runs only when the algorithm is SHA-256 (case-insensitive) and
                    // a checksum is non-blank. Any other algorithm value skips it and leaves
                    // checksumValid false.
                    if (String.Equals(algorithm, "SHA-256", StringComparison.OrdinalIgnoreCase) && !String.IsNullOrWhiteSpace(checksum)) {
                        string unsignedJson = root.ToCompactJson(true);
                        // The hash of the compact JSON text is compared with the stored checksum,
                        // ignoring case, so upper- and lower-case hex digits both match.
                        checksumValid = String.Equals(SmxSha256(unsignedJson), checksum, StringComparison.OrdinalIgnoreCase);
                        checksumMessage = checksumValid ? "gültig" : "UNGÜLTIG";
                        if (!checksumValid) throw new InvalidDataException("Die SHA-256-Prüfsumme stimmt nicht. Die Datei wurde nicht importiert.");
                    }
                    // Extended packages cannot fall back to the unchecked path: they need the
                    // checksum branch above to have succeeded.
                    if (W1101Exchange.IsExtended(root) && !checksumValid) throw new InvalidDataException("Erweiterte SMX-Dateien benötigen eine gültige SHA-256-Prüfsumme.");
                    var preview = W1101Exchange.Preview(root, data.MobileSessions);
                    bool? externalStatisticsChoice;
                    // The preview dialog also yields externalStatisticsChoice. It stays null when
                    // no choice applies, and the member's current setting is then kept.
                    if (!W1101ConfirmExchangePreview(root, preview, out externalStatisticsChoice)) return;
                    SmxJsonNode sender = root.Get("Sender"); SmxJsonNode membership = root.Get("Membership");
                    List<SmxJsonNode> records = root.Get("Records").ArrayItems;
                    string senderName = (SmxString(sender, "FirstName") + " " + SmxString(sender, "LastName")).Trim();
                    string senderCode = SmxString(sender, "UserCode");
                    // Treats both a missing Membership key and an explicit JSON null as "no
                    // organization".
                    string organizationText = membership == null || membership.Kind == SmxJsonKind.Null ? "keine Organisationszuordnung" : SmxString(membership, "OrganizationName");
                    string releaseLevel = SmxString(root, "ReleaseLevel");
                    SmxJsonNode summary = root.Get("Summary");
                    StringBuilder confirmation = new StringBuilder();
                    confirmation.AppendLine("Die SMX-Datei wurde geprüft und ist importbereit.");
                    confirmation.AppendLine();
                    confirmation.AppendLine("Absender: " + senderName);
                    confirmation.AppendLine("Nutzerkennung: " + senderCode);
                    confirmation.AppendLine("Organisation: " + organizationText);
                    confirmation.AppendLine("Freigabestufe: " + (releaseLevel == "full" ? "vollständige Daten" : "Zusammenfassung"));
                    confirmation.AppendLine("Datensätze: " + records.Count);
                    confirmation.AppendLine("Zeitraum: " + SmxString(summary, "FirstDate") + " bis " + SmxString(summary, "LastDate"));
                    confirmation.AppendLine("Schüsse gesamt: " + SmxInt(summary, "TotalShots"));
                    confirmation.AppendLine("Prüfsumme: " + checksumMessage);
                    // Reaching this point with checksumValid false means no checksum was checked
                    // at all, because a mismatch has already thrown. The dialog icon also switches
                    // to Warning for this case.
                    if (!checksumValid) {
                        confirmation.AppendLine(); confirmation.AppendLine("ACHTUNG: Das Paket enthält keine prüfbare SHA-256-Prüfsumme.");
                    }
                    confirmation.AppendLine();
                    confirmation.AppendLine("Die bestätigten Entscheidungen der Vorschau werden angewendet. Vorher wird eine vollständige Sicherung erstellt.");
                    confirmation.AppendLine();
                    confirmation.AppendLine("M-Daten jetzt in W übernehmen?");
                    MessageBoxIcon confirmationIcon = checksumValid ? MessageBoxIcon.Question : MessageBoxIcon.Warning;
                    // The default button is the second one (No), so pressing Enter does not start
                    // the import.
                    if (W500Localization.ShowMessage(confirmation.ToString(), "SMX-Import bestätigen", MessageBoxButtons.YesNo, confirmationIcon, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
                    // The backup is taken before mutationStarted is set. If the backup throws, no
                    // rollback is attempted, because nothing has changed yet.
                    string safetyBackupPath = CreateW1703ImportSafetyBackup();
                    originalData = CloneW1800AppData(data); mutationStarted = true;
                    int createdMembers = 0, updatedMembers = 0, createdMemberships = 0, updatedMemberships = 0;
                    // Member, organization and membership are upserted in this order because the
                    // membership needs both the member and the organization resolved first.
                    MemberRecord importedMember = UpsertSmxMember(sender, membership, ref createdMembers, ref updatedMembers);
                    if (externalStatisticsChoice.HasValue) importedMember.ExternalResultsInOverallStatistics = externalStatisticsChoice.Value;
                    OrganizationRecord organization = UpsertSmxOrganization(membership);
                    UpsertSmxMembership(membership, importedMember, organization, ref createdMemberships, ref updatedMemberships);
                    int created = 0, updated = 0, skipped = 0; StringBuilder details = new StringBuilder();
                    foreach (var itemPreview in preview) {
                        SmxJsonNode item = itemPreview.Incoming;
                        string id = SmxString(item, "Id");
                        // Records without an Id are counted as skipped and noted in the details,
                        // never imported.
                        if (String.IsNullOrWhiteSpace(id)) { skipped++; details.Append("UUID fehlt: Datensatz ohne eindeutige Kennung abgelehnt. | "); continue; }
                        // A missing, zero or negative Revision is treated as 1.
                        int incomingRevision = Math.Max(1, SmxInt(item, "Revision"));
                        MobileSessionRecord existing = itemPreview.Existing;
                        // A record is skipped when the user did not choose to apply it or when the
                        // preview marks the incoming state as not applicable. The log line keeps
                        // both revisions and the preview status.
                        if (!itemPreview.Apply || !itemPreview.CanApplyIncoming) { skipped++; details.Append("UUID=" + id + "; Vorhanden=" + (existing == null ? 0 : existing.Revision) + "; Eingehend=" + incomingRevision + "; Vorschau=" + itemPreview.Status + "; Entscheidung=W-Stand/Überspringen. | "); continue; }
                        // An existing record keeps its own Id. FillMobileSession overwrites Id
                        // with the incoming value, so preservedId is written back right after the
                        // call.
                        MobileSessionRecord target = existing ?? new MobileSessionRecord(); int existingRevision = existing == null ? 0 : existing.Revision; string preservedId = existing == null ? id : existing.Id;
                        FillMobileSession(target, item, root, importedMember, dialog.FileName); target.Id = preservedId;
                        // On a conflict the revision goes past both sides. For example, existing 3
                        // and incoming 2 give 4. The `checked` block makes an int overflow throw,
                        // which triggers rollback. Without a conflict, the target keeps the
                        // incoming revision set by FillMobileSession.
                        if (itemPreview.Conflict) target.Revision = checked(Math.Max(existingRevision, incomingRevision) + 1);
                        target.LocalDisciplineKey = itemPreview.LocalDisciplineKey;
                        target.ConfirmedRuleChecksum = itemPreview.RuleChecksum;
                        if (!String.IsNullOrEmpty(itemPreview.ExternalCompetitionId)) {
                            target.ExternalCompetitionId = itemPreview.ExternalCompetitionId;
                        }
                        details.Append("UUID=").Append(id).Append("; Vorschau=").Append(itemPreview.Status).Append("; Entscheidung=M-Stand; Revision=").Append(target.Revision).Append(" | ");
                        // Only new records are added to the list; existing ones were changed in
                        // place through the shared reference.
                        if (existing == null) { data.MobileSessions.Add(target); created++; }
                        else updated++;
                    }
                    // One log entry is written per import. Its Details also carry the backup path
                    // and the member and membership counters, and a "keine" placeholder when no
                    // per-record notes exist.
                    data.ImportLogs.Add(new ImportLogRecord {
                        SourceSystem = "M", SourceFile = dialog.FileName,
                        ImportType = W1101Exchange.IsExtended(root) ? "SMX 1.0 / Schema 9 / M1970-Erweiterung" : "SMX 1.0", NewRecords = created,
                        UpdatedRecords = updated, SkippedRecords = skipped,
                        Details = "Absender: " + senderName + "; Nutzerkennung: " + senderCode +
                                  "; Organisation: " + organizationText + "; Freigabestufe: " + releaseLevel + "; Prüfsumme: " + checksumMessage + "; Sicherung vor Import: " + safetyBackupPath +
                                  "; Mitglied neu/aktualisiert: " + createdMembers + "/" + updatedMembers + "; Mitgliedschaft neu/aktualisiert: " + createdMemberships + "/" + updatedMemberships +
                                  "; Revisionsablehnungen: " + (details.Length == 0 ? "keine" : details.ToString().Trim())
                    });
                    // mutationStarted is cleared right after saving. An exception thrown later by
                    // afterSaved or by the final message still reaches the catch block but does
                    // not roll back the already saved data.
                    SaveData(); mutationStarted = false;
                    if (afterSaved != null) {
                        afterSaved();
                    }
                    W500Localization.ShowMessage("SMX-Import abgeschlossen.\n\nNeue M-Datensätze: " + created + "\nAktualisierte M-Datensätze: " + updated + "\nÜbersprungen: " + skipped + "\n\nMitglied neu/aktualisiert: " + createdMembers + "/" + updatedMembers + "\nMitgliedschaft neu/aktualisiert: " + createdMemberships + "/" + updatedMemberships + "\n\nSicherung vor Import:\n" + safetyBackupPath, "M-Daten importiert", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception x) {
                    // The callback runs before any restore, so it sees `data` as it was when the
                    // failure happened.
                    if (afterFailed != null) {
                        afterFailed(x);
                    }
                    string safetyRestoreMessage = "";
                    if (mutationStarted && originalData != null) {
                        try { safetyRestoreMessage = RecoverFailedDataMutation(originalData, x, "SMX-Import"); }
                        catch (Exception safetyEx) {
                            // If the restore throws, writing is blocked and the reason is stored
                            // in dataLoadFailure. The error dialog then reports both failures.
                            dataWriteBlocked = true;
                            dataLoadFailure = "SMX-Rücksetzung konnte nicht sicher abgeschlossen werden: " + safetyEx.Message;
                            safetyRestoreMessage = "\n\nW wurde sicherheitshalber schreibgesperrt. Die Rücksetzung konnte nicht sicher abgeschlossen werden: " + safetyEx.Message;
                        }
                    }
                    W500Localization.ShowMessage("Das M-Austauschpaket konnte nicht importiert werden.\n\n" + x.Message + safetyRestoreMessage, "SMX-Import fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// The checks run in order and the first failure throws. Every one of them runs before any
        /// checksum work or user prompt.
        /// </summary>
        private void ValidateSmxRoot(SmxJsonNode root)
        {
            if (root == null || root.Kind != SmxJsonKind.Object) throw new InvalidDataException("Die Datei enthält kein gültiges JSON-Objekt.");
            if (SmxString(root, "Format") != "SCHIESSSPORT-MANAGER-EXCHANGE") throw new InvalidDataException("Unbekanntes Austauschformat.");
            if (SmxString(root, "FormatVersion") != "1.0") throw new InvalidDataException("Die SMX-Formatversion wird nicht unterstützt.");
            if (SmxInt(root, "SchemaVersion") != 9) throw new InvalidDataException("Die SMX-Schemaversion wird nicht unterstützt. Erwartet wird Schema 9.");
            if (SmxString(root, "SourceSystem") != "M") throw new InvalidDataException("Das Paket stammt nicht aus Schießsport-Manager Mobile.");
            string level = SmxString(root, "ReleaseLevel");
            if (level != "summary" && level != "full") throw new InvalidDataException("Unbekannte Freigabestufe.");
            if (root.Get("Sender") == null || root.Get("Sender").Kind != SmxJsonKind.Object) throw new InvalidDataException("Absenderdaten fehlen.");
            if (root.Get("Records") == null || root.Get("Records").Kind != SmxJsonKind.Array) throw new InvalidDataException("Datensätze fehlen.");
            if (root.Get("Summary") == null || root.Get("Summary").Kind != SmxJsonKind.Object) throw new InvalidDataException("Zusammenfassung fehlt.");
            // Caps the package at 50000 records.
            if (root.Get("Records").ArrayItems.Count > 50000) throw new InvalidDataException("Zu viele Datensätze im SMX-Paket.");
        }

        /// <summary>
        /// Returns the member record that the imported sessions will point to. It creates the
        /// member when W1101Exchange.ResolveMember finds none, and increments created or updated
        /// only when fields are actually written.
        /// </summary>
        private MemberRecord UpsertSmxMember(SmxJsonNode sender, SmxJsonNode membership, ref int created, ref int updated) {
            string id = SmxString(sender, "Id");
            string userCode = SmxString(sender, "UserCode");
            MemberRecord member = W1101Exchange.ResolveMember(data.Members, sender, data.MobileSessions);
            if (member != null) {
                // `&&` binds tighter than `||`. The member is rejected if its own stored shooter
                // id differs from the incoming Id, or if any of its sessions carries a different
                // non-empty shooter id.
                if (!String.IsNullOrEmpty(member.MExchangeShooterId) && !String.Equals(member.MExchangeShooterId, id, StringComparison.Ordinal) ||
                    data.MobileSessions.Any(x => x != null && String.Equals(x.MemberId, member.Id, StringComparison.OrdinalIgnoreCase) && !String.IsNullOrEmpty(x.ExchangeShooterId) && x.ExchangeShooterId != id))
                    throw new InvalidDataException("Dieses Mitglied ist bereits mit einer anderen M-Schützenkennung verbunden.");
            }
            int incomingRevision = Math.Max(1, SmxInt(sender, "Revision")); bool isNew = member == null;
            // A new member takes the incoming Id when it is non-blank; otherwise it keeps the Id
            // its constructor gave it.
            if (isNew) { member = new MemberRecord(); if (!String.IsNullOrWhiteSpace(id)) member.Id = id; data.Members.Add(member); created++; }
            // The shooter id link is set even when the field update below is skipped.
            member.MExchangeShooterId = id;
            // Fields are written for a new member, for a strictly higher incoming revision, or
            // when the stored record's source is not "M". For example, a stored "M" member at
            // revision 5 receiving revision 5 is left unchanged.
            if (isNew || incomingRevision > member.Revision || !String.Equals(member.SourceSystem, "M", StringComparison.OrdinalIgnoreCase)) {
                member.ExternalId = SmxPrefer(SmxString(sender, "ExternalId"), member.ExternalId); member.UserCode = SmxPrefer(userCode, member.UserCode);
                member.FirstName = SmxPrefer(SmxString(sender, "FirstName"), member.FirstName); member.LastName = SmxPrefer(SmxString(sender, "LastName"), member.LastName);
                member.Club = SmxPrefer(membership != null && membership.Kind == SmxJsonKind.Object ? SmxString(membership, "OrganizationName") : SmxString(sender, "Club"), member.Club);
                member.Email = SmxPrefer(SmxString(sender, "Email"), member.Email); member.Phone = SmxPrefer(SmxString(sender, "Phone"), member.Phone);
                // Only a RecordStatus of "inaktiv" (any case) deactivates the member; any other
                // value, including a missing one, makes it active.
                member.Active = !String.Equals(SmxString(sender, "RecordStatus"), "inaktiv", StringComparison.OrdinalIgnoreCase);
                // An existing CreatedAt is kept as the fallback; DateTime.MinValue counts as unset
                // and falls back to now.
                member.CreatedAt = SmxDate(SmxString(sender, "CreatedAt"), member.CreatedAt == DateTime.MinValue ? DateTime.Now : member.CreatedAt);
                member.ModifiedAt = SmxDate(SmxString(sender, "ModifiedAt"), DateTime.Now); member.Revision = incomingRevision;
                member.SourceSystem = "M"; member.RecordStatus = SmxPrefer(SmxString(sender, "RecordStatus"), "aktiv");
                if (!isNew) updated++;
            }
            // The club name is registered even when no field changed.
            AddClub(member.Club); return member;
        }

        /// <summary>
        /// Returns null when there is no membership object or when neither a code nor a name is
        /// available. UpsertSmxMembership accepts that null.
        /// </summary>
        private OrganizationRecord UpsertSmxOrganization(SmxJsonNode membership) {
            if (membership == null || membership.Kind != SmxJsonKind.Object) return null;
            string code = SmxPrefer(SmxString(membership, "OrganizationCode"), SmxString(membership, "OrganizationId")); string name = SmxString(membership, "OrganizationName");
            if (String.IsNullOrWhiteSpace(code) && String.IsNullOrWhiteSpace(name)) return null;
            // The first organization matching the code (against OrganizationCode or Id, ignoring
            // case) or the name (culture-aware, ignoring case) is used. A blank code or name never
            // matches.
            OrganizationRecord organization = data.Organizations.FirstOrDefault(x => x != null && ((!String.IsNullOrWhiteSpace(code) && (String.Equals(x.OrganizationCode, code, StringComparison.OrdinalIgnoreCase) || String.Equals(x.Id, code, StringComparison.OrdinalIgnoreCase))) || (!String.IsNullOrWhiteSpace(name) && String.Equals(x.Name, name, StringComparison.CurrentCultureIgnoreCase))));
            int incomingRevision = Math.Max(1, SmxInt(membership, "Revision"));
            if (organization == null) {
                // A new organization uses the name for both Name and ShortName.
                organization = new OrganizationRecord { OrganizationCode = code, Name = name, ShortName = name, OrganizationType = SmxString(membership, "OrganizationType"), Federation = SmxString(membership, "Federation"), Region = SmxString(membership, "Region"), Revision = incomingRevision, SourceSystem = "M", RecordStatus = SmxPrefer(SmxString(membership, "RecordStatus"), "aktiv"), CreatedAt = SmxDate(SmxString(membership, "CreatedAt"), DateTime.Now), ModifiedAt = SmxDate(SmxString(membership, "ModifiedAt"), DateTime.Now) }; data.Organizations.Add(organization);
            }
            else if (incomingRevision > organization.Revision) {
                // Unlike the member upsert, a non-"M" source does not force an update here; only a
                // strictly higher revision does.
                organization.OrganizationCode = SmxPrefer(code, organization.OrganizationCode); organization.Name = SmxPrefer(name, organization.Name); organization.ShortName = SmxPrefer(name, organization.ShortName);
                organization.OrganizationType = SmxPrefer(SmxString(membership, "OrganizationType"), organization.OrganizationType); organization.Federation = SmxPrefer(SmxString(membership, "Federation"), organization.Federation);
                organization.Region = SmxPrefer(SmxString(membership, "Region"), organization.Region); organization.Revision = incomingRevision; organization.ModifiedAt = SmxDate(SmxString(membership, "ModifiedAt"), DateTime.Now); organization.SourceSystem = "M"; organization.RecordStatus = SmxPrefer(SmxString(membership, "RecordStatus"), organization.RecordStatus);
            }
            AddClub(organization.Name); return organization;
        }

        /// <summary>
        /// Finds a membership by its Id first, then by member, organization and federation. It
        /// refuses a membership owned by another member, and updates it under the same revision
        /// rules as the member upsert.
        /// </summary>
        private void UpsertSmxMembership(SmxJsonNode source, MemberRecord member, OrganizationRecord organization, ref int created, ref int updated) {
            if (source == null || source.Kind != SmxJsonKind.Object || member == null) return;
            string id = SmxString(source, "Id"); string organizationName = SmxString(source, "OrganizationName");
            MembershipRecord membership = data.Memberships.FirstOrDefault(x => x != null && !String.IsNullOrWhiteSpace(id) && String.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase));
            // The fallback match needs the same member, then the resolved organization Id or the
            // same organization name, then the same federation. A null federation on either side
            // counts as an empty string.
            if (membership == null) membership = data.Memberships.FirstOrDefault(x => x != null && x.MemberId == member.Id && ((organization != null && x.OrganizationId == organization.Id) || String.Equals(x.OrganizationName, organizationName, StringComparison.CurrentCultureIgnoreCase)) && String.Equals(x.Federation ?? "", SmxString(source, "Federation") ?? "", StringComparison.CurrentCultureIgnoreCase));
            // Runs before any change, so a rejection leaves the matched membership as it was.
            if (membership != null) W1101Exchange.ValidateMembershipOwner(membership.MemberId, member.Id);
            int incomingRevision = Math.Max(1, SmxInt(source, "Revision")); bool isNew = membership == null;
            if (isNew) { membership = new MembershipRecord(); if (!String.IsNullOrWhiteSpace(id)) membership.Id = id; data.Memberships.Add(membership); created++; }
            if (isNew || incomingRevision > membership.Revision || !String.Equals(membership.SourceSystem, "M", StringComparison.OrdinalIgnoreCase)) {
                // The resolved organization's Id wins; without one, the raw OrganizationId from
                // the package is stored.
                membership.MemberId = member.Id; membership.Federation = SmxPrefer(SmxString(source, "Federation"), membership.Federation); membership.OrganizationId = organization == null ? SmxString(source, "OrganizationId") : organization.Id;
                membership.OrganizationName = SmxPrefer(organizationName, membership.OrganizationName); membership.MemberNumber = SmxPrefer(SmxString(source, "MemberNumber"), membership.MemberNumber);
                // Active defaults to true when the package omits it.
                membership.Active = SmxBool(source, "Active", true); membership.SortOrder = SmxInt(source, "SortOrder");
                membership.CreatedAt = SmxDate(SmxString(source, "CreatedAt"), membership.CreatedAt == DateTime.MinValue ? DateTime.Now : membership.CreatedAt);
                membership.ModifiedAt = SmxDate(SmxString(source, "ModifiedAt"), DateTime.Now); membership.Revision = incomingRevision; membership.SourceSystem = "M"; membership.RecordStatus = SmxPrefer(SmxString(source, "RecordStatus"), "aktiv");
                if (!isNew) updated++;
            }
        }

        /// <summary>
        /// Overwrites every session field from the incoming record, including Id and Revision. The
        /// caller restores the kept Id and adjusts the revision on conflict.
        /// </summary>
        private void FillMobileSession(MobileSessionRecord target, SmxJsonNode source, SmxJsonNode package, MemberRecord member, string sourceFile) {
            target.Id = SmxString(source, "Id"); target.MemberId = member == null ? "" : member.Id; target.SenderName = member == null ? "" : member.FullName; target.UserCode = member == null ? "" : member.UserCode;
            target.Type = SmxString(source, "Type"); target.InputMode = SmxString(source, "InputMode"); target.ScoreUnit = SmxString(source, "ScoreUnit"); target.ScoreDirection = SmxString(source, "ScoreDirection");
            target.DerivedMetricsAvailable = SmxBool(source, "DerivedMetricsAvailable", false); target.ChampionshipLevel = SmxString(source, "ChampionshipLevel"); target.Date = SmxString(source, "Date"); target.StartTime = SmxString(source, "StartTime"); target.EndTime = SmxString(source, "EndTime");
            target.DisciplineId = SmxString(source, "DisciplineId"); target.DisciplineCode = SmxString(source, "DisciplineCode"); target.DisciplineName = SmxString(source, "DisciplineName"); target.Federation = SmxString(source, "Federation"); target.WeaponType = SmxString(source, "WeaponType"); target.RuleVersion = SmxString(source, "RuleVersion");
            target.MembershipId = SmxString(source, "MembershipId"); target.OrganizationIdSnapshot = SmxString(source, "OrganizationIdSnapshot"); target.OrganizationNameSnapshot = SmxString(source, "OrganizationNameSnapshot"); target.MemberNumberSnapshot = SmxString(source, "MemberNumberSnapshot");
            // ModifiedAt falls back to the CreatedAt just computed, not to the current time.
            // ReleaseLevel comes from the package, not from the record.
            target.ShotCount = SmxInt(source, "ShotCount"); target.Total = SmxDecimal(source, "Total"); target.MaxScore = SmxDecimal(source, "MaxScore"); target.Percent = SmxDecimal(source, "Percent"); target.AveragePerShot = SmxDecimal(source, "AveragePerShot"); target.BestSeries = SmxDecimal(source, "BestSeries"); target.WorstSeries = SmxDecimal(source, "WorstSeries"); target.Distance = SmxString(source, "Distance"); target.Position = SmxString(source, "Position"); target.Caliber = SmxString(source, "Caliber"); target.TimeRule = SmxString(source, "TimeRule"); target.Note = SmxString(source, "Note"); target.ReleaseLevel = SmxString(package, "ReleaseLevel"); target.SourceFile = sourceFile; target.ImportedAt = DateTime.Now; target.CreatedAt = SmxDate(SmxString(source, "CreatedAt"), DateTime.Now); target.ModifiedAt = SmxDate(SmxString(source, "ModifiedAt"), target.CreatedAt); target.Revision = Math.Max(1, SmxInt(source, "Revision")); target.SourceSystem = "M"; target.RecordStatus = SmxPrefer(SmxString(source, "RecordStatus"), "aktiv"); target.WithdrawnAt = SmxString(source, "WithdrawnAt");
            // Shot series are rebuilt from scratch on each fill, so a re-import replaces the old
            // series instead of appending to them.
            target.ShotSeries = new List<MobileShotSeries>();
            SmxJsonNode shots = source.Get("ShotValues");
            if (shots != null && shots.Kind == SmxJsonKind.Array) {
                // Series are numbered from 1 in array order. For example, [[10,9],[8]] gives
                // series 1 with 10 and 9 and series 2 with 8. A non-array entry still takes a
                // number but has no values.
                int number = 1;
                foreach (SmxJsonNode seriesNode in shots.ArrayItems) {
                    MobileShotSeries series = new MobileShotSeries { Number = number++ };
                    if (seriesNode != null && seriesNode.Kind == SmxJsonKind.Array) foreach (SmxJsonNode value in seriesNode.ArrayItems) series.Values.Add(value.AsDecimal());
                    target.ShotSeries.Add(series);
                }
            }
            // Runs after all fields and series are set, so it sees the finished target.
            W1101Exchange.Capture(target, source, package);
        }
    }
}
