/*
 * Reads a filled-in Excel participant registration workbook, checks its shooter and start sheets,
 * shows a preview and, once the user confirms, merges the shooters into data.Members and adds
 * start registrations to data.StartRegistrations before saving. Control runs from
 * ImportExcelRegistration through validation into FindExistingMember and FillMember for each
 * shooter, then builds starts from the member Id recorded for each registration ID. The data
 * fingerprint and loaded generation captured before any dialog are compared again before and after
 * the safety backup, so the import aborts if the data changed while the user was reviewing. A
 * clone taken just before mutation is passed to RecoverFailedDataMutation if anything throws
 * before the save commits. Small helpers normalize cell values, dates and discipline codes, and
 * two modal dialogs ask for the guest club and show the preview text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Runs the whole import; every exception thrown inside the outer try, including the
        /// rethrow after rollback, ends in the single error message box at the outer catch.
        /// </summary>
        private void ImportExcelRegistration()
        {
                                                                // The read-only check comes first; the second guard
                                                                // shows dataLoadFailure when writes are blocked and
                                                                // the W1 text for multi-user client mode.
                                                                if (readOnlyMode) { ShowExpiredNotice(); return; }
                            if (W6100MultiUser.ClientModeSelected || W6100MultiUser.IsClient || dataWriteBlocked) { W500Localization.ShowMessage(dataWriteBlocked ? dataLoadFailure : W2500Text.T("W1"), W2510FormatsText.T("Title"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk); return; }
                            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = W500Localization.ProgramText("Ausgefüllte Excel-Teilnehmermeldung auswählen");
                dlg.Filter = W500Localization.ProgramText("Excel-Arbeitsmappe (*.xlsx)|*.xlsx");
                // Opens in the folder remembered from the last successful import, which is updated
                // further down.
                if (!string.IsNullOrWhiteSpace(data.Settings.TemplateFolder) && Directory.Exists(data.Settings.TemplateFolder)) dlg.InitialDirectory = data.Settings.TemplateFolder;
                if (dlg.ShowDialog(this) != DialogResult.OK) return;

                try
                {
                                        // Records the fingerprint and generation as the baseline
                                        // for the checks after confirmation; the workbook is read
                                        // only after this, so any change from here on is detected.
                                        W2500Authority(true); string expectedImportFingerprint = W2510FormatsCore.Fingerprint(data); long expectedImportGeneration = w6100LoadedGeneration; RegistrationImportFile import = XlsxLite.ReadRegistrationTemplate(dlg.FileName);
                    // A blank guest club in the workbook is asked for interactively; cancelling or
                    // leaving the prompt empty returns without a message and without changing
                    // anything.
                    if (string.IsNullOrWhiteSpace(import.GuestClub)) import.GuestClub = PromptText("Gastverein", "Name des Gastvereins:", "");
                    if (string.IsNullOrWhiteSpace(import.GuestClub)) return;
                    List<string> errors = new List<string>();
                    List<string> warnings = new List<string>();
                    // Keys are case-insensitive, so "a1" and "A1" count as the same registration
                    // ID and the second row is reported as a duplicate.
                    Dictionary<string, Dictionary<string, string>> rowsById = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
                    // Rows missing an ID or a name never enter rowsById, so they are not counted
                    // in the preview, but their error blocks the import anyway.
                    foreach (Dictionary<string, string> row in import.MemberRows)
                    {
                        string id = Value(row, "Melde-ID"), first = Value(row, "Vorname"), last = Value(row, "Nachname");
                        if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(first) || string.IsNullOrWhiteSpace(last)) errors.Add(W500Localization.ProgramText("Schützenblatt: Melde-ID, Vorname oder Nachname fehlt."));
                        else if (rowsById.ContainsKey(id)) errors.Add(W500Localization.ProgramText("Schützenblatt: Melde-ID ") + id + W500Localization.ProgramText(" ist doppelt vorhanden."));
                        else rowsById[id] = row;
                    }
                    // Each start row must name a registration ID present on the shooter sheet; an
                    // unknown discipline code only warns, because the code is later stored as
                    // given.
                    foreach (Dictionary<string, string> start in import.StartRows)
                    {
                        string id = Value(start, "Melde-ID");
                        string code = NormalizeDisciplineCode(Value(start, "Disziplin"));
                        if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(code)) errors.Add(W500Localization.ProgramText("Startblatt: Melde-ID oder Disziplin fehlt."));
                        else if (!rowsById.ContainsKey(id)) errors.Add(W500Localization.ProgramText("Startblatt: Die Melde-ID ") + id + W500Localization.ProgramText(" ist im Blatt Schützen nicht vorhanden."));
                        // This check is independent of the error branch, so a row with an unknown
                        // ID and an unknown code produces both an error and a warning.
                        if (!string.IsNullOrWhiteSpace(code) && !IsKnownDisciplineCode(code)) warnings.Add(W500Localization.ProgramText("Disziplin") + " " + code + W500Localization.ProgramText(" ist nicht im aktuellen Katalog hinterlegt und wird als freie Angabe übernommen."));
                    }

                    StringBuilder preview = new StringBuilder();
                    preview.AppendLine(W500Localization.ProgramText("Wettkampf: ") + import.CompetitionName);
                    preview.AppendLine(W500Localization.ProgramText("Datum: ") + import.CompetitionDate.ToString("dd.MM.yyyy"));
                    preview.AppendLine(W500Localization.ProgramText("Gastverein: ") + import.GuestClub);
                    // Shooters counts distinct valid IDs, while Starts counts every start row,
                    // including rows that will later be skipped as duplicates.
                    preview.AppendLine(W500Localization.ProgramText("Schützen: ") + rowsById.Count.ToString());
                    preview.AppendLine(W500Localization.ProgramText("Starts: ") + import.StartRows.Count.ToString());
                    preview.AppendLine();
                    if (errors.Count > 0)
                    {
                        preview.AppendLine(W500Localization.ProgramText("FEHLER – Import ist noch nicht möglich:"));
                        // Distinct merges identical messages, e.g. three rows without names give
                        // one bullet, while the blocking check still uses the full list.
                        foreach (string e in errors.Distinct()) preview.AppendLine("• " + e);
                    }
                    if (warnings.Count > 0)
                    {
                        preview.AppendLine();
                        preview.AppendLine(W500Localization.ProgramText("HINWEISE:"));
                        foreach (string w in warnings.Distinct()) preview.AppendLine("• " + w);
                    }
                    if (errors.Count == 0) preview.AppendLine(W500Localization.ProgramText("Die Datei ist importbereit."));
                    ShowTextPreview(W500Localization.ProgramText("Importvorschau"), preview.ToString());
                    // The preview is shown even when there are errors; the import stops here in
                    // that case.
                    if (errors.Count > 0) return;
                    if (W500Localization.ShowMessage(string.Format(W500Localization.ProgramText("Sollen die {0} Schützen und {1} Starts jetzt eingelesen werden?"), rowsById.Count, import.StartRows.Count), "Import bestätigen", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                                                                                // The authority check is repeated both before and
                                                                                // after creating the safety backup, so a change
                                                                                // during backup creation also aborts; these throws
                                                                                // lie outside the inner try, so nothing needs
                                                                                // rolling back. importSnapshot is the rollback point
                                                                                // for everything below.
                                                                                W2500Authority(true); if (expectedImportGeneration != w6100LoadedGeneration || W2510FormatsCore.Fingerprint(data) != expectedImportFingerprint) throw new InvalidOperationException(W2510FormatsText.T("Changed")); string importBackup = CreateW1703ImportSafetyBackup(); W2500Authority(true); if (expectedImportGeneration != w6100LoadedGeneration || W2510FormatsCore.Fingerprint(data) != expectedImportFingerprint) throw new InvalidOperationException(W2510FormatsText.T("Changed")); AppData importSnapshot = CloneW1800AppData(data);
                    // Maps each workbook registration ID to the Id of the created or matched
                    // MemberRecord; the start loop resolves members only through this map.
                    Dictionary<string, string> importedMemberIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    int newMembers = 0, updatedMembers = 0, newStarts = 0, skippedStarts = 0;
                    // Becomes true only after SaveAuthoritativeData returns, which separates
                    // failures after the data is saved (warn only) from failures before it (roll
                    // back).
                    bool importCommitted = false;
                    try
                    {
                        // A new member is appended to data.Members before FillMember, so a later
                        // row in the same file with, say, the same federation number is matched to
                        // it instead of creating a second record.
                        foreach (KeyValuePair<string, Dictionary<string, string>> kv in rowsById)
                        {
                            Dictionary<string, string> row = kv.Value;
                            MemberRecord member = FindExistingMember(row, import.GuestClub);
                            if (member == null) { member = new MemberRecord(); data.Members.Add(member); newMembers++; }
                            else updatedMembers++;
                            FillMember(member, row, import.GuestClub, kv.Key);
                            importedMemberIds[kv.Key] = member.Id;
                            AddClub(import.GuestClub);
                        }
                        foreach (Dictionary<string, string> startRow in import.StartRows)
                        {
                            string oldId = Value(startRow, "Melde-ID");
                            string memberId;
                            // Validation already blocked start rows with a missing or unknown ID,
                            // so each remaining row should resolve here; one that does not is
                            // skipped without being counted.
                            if (!importedMemberIds.TryGetValue(oldId, out memberId)) continue;
                            string code = NormalizeDisciplineCode(Value(startRow, "Disziplin"));
                            string execution = W500Localization.Canonical(Value(startRow, "Ausführung"));
                            string sight = W500Localization.Canonical(Value(startRow, "Visierung"));
                            string team = Value(startRow, "Mannschaft");
                            // A start is a duplicate when member, competition name, competition
                            // date (date part only), normalized discipline, execution, sight and
                            // team all match case-insensitively, with null treated as empty.
                            // Re-importing the same file therefore adds no starts, and a row
                            // repeated inside one file is skipped the second time because the
                            // first was already added.
                            bool duplicate = data.StartRegistrations.Any(x => x.MemberId == memberId && string.Equals(x.CompetitionName ?? "", import.CompetitionName ?? "", StringComparison.OrdinalIgnoreCase) && x.CompetitionDate.Date == import.CompetitionDate.Date && string.Equals(NormalizeDisciplineCode(x.DisciplineCode), code, StringComparison.OrdinalIgnoreCase) && string.Equals(x.Execution ?? "", execution ?? "", StringComparison.OrdinalIgnoreCase) && string.Equals(x.Sight ?? "", sight ?? "", StringComparison.OrdinalIgnoreCase) && string.Equals(x.Team ?? "", team ?? "", StringComparison.OrdinalIgnoreCase));
                            if (duplicate) { skippedStarts++; continue; }
                            // CompetitionId is set only when the currently open competition has
                            // the same name (case-insensitive) and date; otherwise it is empty and
                            // the start carries just name and date. Organization snapshots come
                            // from the organization named like the guest club, and the member
                            // number from the member's membership in that club, or empty.
                            data.StartRegistrations.Add(new StartRegistration { MemberId = memberId, CompetitionId = current != null && string.Equals(current.Name, import.CompetitionName, StringComparison.OrdinalIgnoreCase) && current.Date.Date == import.CompetitionDate.Date ? current.Id : "", CompetitionName = import.CompetitionName, CompetitionDate = import.CompetitionDate, GuestClub = import.GuestClub, FederationSnapshot = W3DataTools.FindByName(data, import.GuestClub) == null ? "" : W3DataTools.FindByName(data, import.GuestClub).Federation, OrganizationIdSnapshot = W3DataTools.FindByName(data, import.GuestClub) == null ? "" : W3DataTools.FindByName(data, import.GuestClub).Id, OrganizationNameSnapshot = import.GuestClub, MemberNumberSnapshot = data.Memberships.Where(m => m != null && m.MemberId == memberId && string.Equals(m.OrganizationName, import.GuestClub, StringComparison.OrdinalIgnoreCase)).Select(m => m.MemberNumber).FirstOrDefault() ?? "", DisciplineCode = code, Execution = execution, Sight = sight, Team = team, Note = Value(startRow, "Bemerkung"), ImportedAt = DateTime.Now });
                            newStarts++;
                        }
                        // Remembers the workbook folder as the start folder for the next import
                        // dialog.
                        data.Settings.TemplateFolder = Path.GetDirectoryName(dlg.FileName) ?? data.Settings.TemplateFolder;
                        // NewRecords adds new members and new starts, UpdatedRecords counts
                        // matched members and SkippedRecords counts duplicate starts; Details
                        // includes the backup path returned by CreateW1703ImportSafetyBackup.
                        data.ImportLogs.Add(new ImportLogRecord { SourceSystem = "Excel", SourceFile = dlg.FileName, ImportType = "Teilnehmermeldung", NewRecords = newMembers + newStarts, UpdatedRecords = updatedMembers, SkippedRecords = skippedStarts, Details = "Gastverein: " + import.GuestClub + "; Wettkampf: " + import.CompetitionName + "; Sicherung: " + importBackup });
                                                // Normalization happens before the save;
                                                // importCommitted is set right after it, so failures
                                                // in the generation update, automatic snapshot or
                                                // state tracking count as post-commit. A
                                                // state-tracking failure is only shown in the status
                                                // bar.
                                                UpdateW2007FromRegistrationImport(import); NormalizeLoadedData(data); W6100MultiUser.SaveAuthoritativeData(data, expectedImportGeneration); importCommitted = true; w6100LoadedGeneration = W6100MultiUser.KnownGeneration; CreateAutomaticSnapshot(); try { W2500LocalState.Track(W2500Xml(data), W2500LocalState.LoadSettings()); } catch (Exception stateEx) { UpdateStatus(W2510FormatsText.T("Done") + " | " + stateEx.Message); }
                        W500Localization.ShowMessage("Import abgeschlossen.\n\nNeue Schützen: " + newMembers.ToString() + "\nVorhandene Schützen ergänzt/zugeordnet: " + updatedMembers.ToString() + "\nNeue Starts: " + newStarts.ToString() + "\nDoppelte Starts übersprungen: " + skippedStarts.ToString(), "Teilnehmermeldung importiert", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        ShowMembersAndStarts();
                    }
                    catch (Exception mutationEx)
                    {
                        // The data is already saved, so instead of rolling back, the Done text,
                        // the backup path and the error are shown as a warning.
                        if (importCommitted)
                        {
                            W500Localization.ShowMessage(W2510FormatsText.T("Done") + "\n\n" + importBackup + "\n\n" + mutationEx.Message, W2510FormatsText.T("Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            // Restores the pre-mutation state from importSnapshot, appends the
                            // recovery report to the message and rethrows so the outer catch shows
                            // it.
                            string report = RecoverFailedDataMutation(importSnapshot, mutationEx, "Excel-Import");
                            throw new InvalidOperationException(mutationEx.Message + report, mutationEx);
                        }
                    }
                }
                catch (Exception ex)
                {
                    W500Localization.ShowMessage("Die Meldedatei konnte nicht eingelesen werden.\n\n" + ex.Message, "Importfehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Non-blank cells overwrite fields and blank cells keep existing values through Prefer;
        /// ExternalId is always replaced with the registration ID. It also ensures an organization,
        /// a user code and a membership for the club, then bumps the revision.
        /// </summary>
        private void FillMember(MemberRecord member, Dictionary<string, string> row, string club, string externalId)
        {
            member.ExternalId = externalId;
            member.FirstName = Prefer(Value(row, "Vorname"), member.FirstName);
            member.LastName = Prefer(Value(row, "Nachname"), member.LastName);
            member.BirthDate = Prefer(NormalizeDateText(Value(row, "Geburtsdatum")), member.BirthDate);
            member.Gender = Prefer(W500Localization.Canonical(Value(row, "Geschlecht")), member.Gender);
            member.Club = Prefer(club, member.Club);
            member.MemberNumber = Prefer(Value(row, "Mitgliedsnummer"), member.MemberNumber);
            member.FederationNumber = Prefer(Value(row, "Verbandsnummer"), member.FederationNumber);
            member.StateFederationNumber = Prefer(Value(row, "Landesverbandsnummer"), member.StateFederationNumber);
            member.Email = Prefer(Value(row, "E-Mail"), member.Email);
            member.Phone = Prefer(Value(row, "Telefon"), member.Phone);
            // Aktiv changes only when the cell is non-blank; a canonical "Nein" or "0" gives false
            // and any other text, such as "Ja" or "x", gives true.
            string active = Value(row, "Aktiv");
            if (!string.IsNullOrWhiteSpace(active))
            {
                string tag = W500Localization.Canonical(active.Trim());
                member.Active = !tag.Equals("Nein", StringComparison.OrdinalIgnoreCase) && tag != "0";
            }
            member.Note = Prefer(Value(row, "Bemerkung"), member.Note);
            OrganizationRecord importedOrganization = W3DataTools.FindByName(data, member.Club);
            // Creates an organization for a club not yet known by name, with the next code and an
            // empty federation, which is what the start's federation snapshot then receives.
            if (importedOrganization == null && !string.IsNullOrWhiteSpace(member.Club)) { importedOrganization = new OrganizationRecord { OrganizationCode = W3DataTools.NextOrganizationCode(data), Name = member.Club, ShortName = member.Club, OrganizationType = "Verein / lokale Organisation", Federation = "" }; data.Organizations.Add(importedOrganization); }
            // The user code is assigned only once; its prefix is the organization code, or the
            // software organization ID when no organization code exists.
            if (string.IsNullOrWhiteSpace(member.UserCode)) member.UserCode = W3DataTools.NextUserCode(data, importedOrganization == null || string.IsNullOrWhiteSpace(importedOrganization.OrganizationCode) ? W1703EditionConfig.SoftwareOrganizationId : importedOrganization.OrganizationCode);
            MembershipRecord membership = data.Memberships.FirstOrDefault(x => x != null && x.MemberId == member.Id && ((importedOrganization != null && x.OrganizationId == importedOrganization.Id) || string.Equals(x.OrganizationName, member.Club, StringComparison.OrdinalIgnoreCase)));
            // An existing membership matches by organization Id or by club name. A new one is
            // primary only if the member has no other membership, and SortOrder is the existing
            // count times 10 plus 10, e.g. two existing memberships give 30. An existing
            // membership only gets its number refreshed when the member has one.
            if (membership == null && importedOrganization != null) { membership = new MembershipRecord { MemberId = member.Id, Federation = importedOrganization.Federation, OrganizationId = importedOrganization.Id, OrganizationName = importedOrganization.Name, MemberNumber = member.MemberNumber, IsPrimary = !data.Memberships.Any(x => x != null && x.MemberId == member.Id), SortOrder = data.Memberships.Count(x => x != null && x.MemberId == member.Id) * 10 + 10 }; data.Memberships.Add(membership); }
            else if (membership != null && !string.IsNullOrWhiteSpace(member.MemberNumber)) membership.MemberNumber = member.MemberNumber;
            // The revision is at least 2 after any fill: 0 or 1 becomes 2, and 5 becomes 6.
            member.ModifiedAt = DateTime.Now; member.Revision = Math.Max(1, member.Revision) + 1;
        }

        /// <summary>
        /// Matching goes in order: federation number in any club, then member number within the
        /// club, then first and last name within the club; the first hit wins.
        /// </summary>
        private MemberRecord FindExistingMember(Dictionary<string, string> row, string club)
        {
            string federation = Value(row, "Verbandsnummer");
            string memberNo = Value(row, "Mitgliedsnummer");
            string first = Value(row, "Vorname");
            string last = Value(row, "Nachname");
            string birth = NormalizeDateText(Value(row, "Geburtsdatum"));
            if (!string.IsNullOrWhiteSpace(federation))
            {
                MemberRecord byFed = data.Members.FirstOrDefault(x => string.Equals(x.FederationNumber, federation, StringComparison.OrdinalIgnoreCase));
                if (byFed != null) return byFed;
            }
            if (!string.IsNullOrWhiteSpace(memberNo))
            {
                MemberRecord byNo = data.Members.FirstOrDefault(x => string.Equals(x.MemberNumber, memberNo, StringComparison.OrdinalIgnoreCase) && string.Equals(x.Club, club, StringComparison.OrdinalIgnoreCase));
                if (byNo != null) return byNo;
            }
            // The birth date must match only when the row gives one, compared as normalized text;
            // a row without a birth date matches a same-named member of the club whatever date is
            // stored.
            return data.Members.FirstOrDefault(x => string.Equals(x.FirstName, first, StringComparison.OrdinalIgnoreCase) && string.Equals(x.LastName, last, StringComparison.OrdinalIgnoreCase) && (string.IsNullOrWhiteSpace(birth) || string.Equals(x.BirthDate, birth, StringComparison.OrdinalIgnoreCase)) && string.Equals(x.Club, club, StringComparison.OrdinalIgnoreCase));
        }

        private string Value(Dictionary<string, string> row, string key)
        {
            string value;
            // A null row, a missing key and a null cell all give ""; other values are trimmed.
            return row != null && row.TryGetValue(key, out value) ? (value ?? "").Trim() : "";
        }
        private string Prefer(string newValue, string oldValue)
        {
            // A whitespace-only new value counts as blank; a null old value becomes "".
            return !string.IsNullOrWhiteSpace(newValue) ? newValue.Trim() : (oldValue ?? "");
        }
        /// <summary>
        /// Parses only the exact StableImportedDateFormats with the invariant culture, so the
        /// machine's regional settings cannot change how a date is read.
        /// </summary>
        private static bool TryParseStableDate(string value, out DateTime date)
        {
            return DateTime.TryParseExact(
                (value ?? "").Trim(),
                StableImportedDateFormats,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AllowWhiteSpaces,
                out date);
        }
        /// <summary>
        /// Returns dd.MM.yyyy when the text matches a stable format, or is an Excel serial number
        /// strictly between 1 and 100000 that FromOADate accepts; anything else comes back trimmed
        /// and unchanged.
        /// </summary>
        private string NormalizeDateText(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return "";
            DateTime dt;
            if (TryParseStableDate(value, out dt))
                return dt.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
            double serial;
            if (double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out serial) && serial > 1 && serial < 100000)
            {
                try { dt = DateTime.FromOADate(serial); return dt.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture); }
                catch { }
            }
            return value.Trim();
        }
        /// <summary>
        /// Upper-cases and removes all whitespace, e.g. " ab 1 2 " becomes "AB12", so codes compare
        /// regardless of spacing and case.
        /// </summary>
        private string NormalizeDisciplineCode(string value)
        {
            return Regex.Replace((value ?? "").Trim().ToUpperInvariant(), @"\s+", "");
        }
        /// <summary>
        /// Looks in the built-in disciplines first, then in the custom disciplines, comparing
        /// normalized codes on both sides.
        /// </summary>
        private bool IsKnownDisciplineCode(string code)
        {
            string normalized = NormalizeDisciplineCode(code);
            if (disciplines.Values.Any(x => NormalizeDisciplineCode(x.Code) == normalized)) return true;
            return data.CustomDisciplines.Any(x => x != null && NormalizeDisciplineCode(x.Code) == normalized);
        }

        /// <summary>
        /// Modal one-line prompt that returns the trimmed text on OK and "" on cancel or close;
        /// callers treat "" as cancelled.
        /// </summary>
        private string PromptText(string title, string labelText, string initial)
        {
            using (Form form = new Form())
            {
                form.Text = title;
                form.StartPosition = FormStartPosition.CenterParent;
                form.Size = new Size(560, 175);
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                TableLayoutPanel p = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 3, ColumnCount = 1, Padding = new Padding(14) };
                p.RowStyles.Add(new RowStyle(SizeType.Absolute, 32));
                p.RowStyles.Add(new RowStyle(SizeType.Absolute, 38));
                p.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                p.Controls.Add(new Label { Text = labelText, Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleLeft }, 0, 0);
                TextBox box = NewText(); box.Text = initial ?? "";
                p.Controls.Add(box, 0, 1);
                FlowLayoutPanel bp = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
                Button ok = MakeButton("Übernehmen", null, true); Button cancel = MakeButton("Abbrechen", null, false);
                ok.Click += delegate { form.DialogResult = DialogResult.OK; form.Close(); };
                cancel.Click += delegate { form.DialogResult = DialogResult.Cancel; form.Close(); };
                bp.Controls.Add(ok); bp.Controls.Add(cancel);
                p.Controls.Add(bp, 0, 2);
                form.Controls.Add(p);
                form.AcceptButton = ok; form.CancelButton = cancel;
                // ShowDialogPrepared shows the form modally over this window; the result decides
                // whether the text box content is returned.
                return W400ThemeManager.ShowDialogPrepared(form, this) == DialogResult.OK ? box.Text.Trim() : "";
            }
        }

        /// <summary>
        /// Shows text in a read-only, scrollable, modal window with a localized heading.
        /// </summary>
        private void ShowTextPreview(string title, string text)
        {
            using (Form form = new Form())
            {
                string heading = W500Localization.ProgramText(title);
                // If the whole title has no translation, the part before the first " - " is
                // translated and the rest is appended unchanged, e.g. "Importvorschau - X" keeps "
                // - X"; dash > 0 requires a non-empty prefix.
                if (string.Equals(heading, title, StringComparison.Ordinal))
                {
                    int dash = title == null ? -1 : title.IndexOf(" - ", StringComparison.Ordinal);
                    if (dash > 0)
                    {
                        string prefix = title.Substring(0, dash);
                        string translated = W500Localization.ProgramText(prefix);
                        if (!string.Equals(translated, prefix, StringComparison.Ordinal)) heading = translated + title.Substring(dash);
                    }
                }
                form.Text = heading;
                form.StartPosition = FormStartPosition.CenterParent;
                form.Size = new Size(780, 620);
                form.MinimumSize = new Size(620, 460);
                // The whole body text is passed through ProgramText as one string before display.
                TextBox preview = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = true, Font = new Font("Segoe UI", 10F), BackColor = Color.White, Text = W500Localization.ProgramText(text) };
                form.Controls.Add(preview);
                W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }
    }
}
