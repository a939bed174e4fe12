/*
 * Lets a club exchange competition starter lists as files and import catalog additions. On the
 * sending side, the user picks a stored invitation, ticks active members in a grid, writes a
 * submission file and records it in the exchange store. On the receiving side, submission files
 * are checked and previewed entry by entry, then applied to members and start registrations once
 * the user confirms. Both imports follow the same order: preview with counts, confirmation, a
 * safety backup, a deep copy of the data, the changes, SaveData, and on any exception a hand-off
 * of the copy to the recovery routine before rethrowing. The exchange store is loaded from disk
 * fresh each time it is updated, then saved again with the package and an audit record.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Xml.Linq;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Shows stored invitation packages in a small modal dropdown dialog and returns the chosen
        /// package, or null when none exist or the user cancels.
        /// </summary>
        private W1800StarterPackage SelectW1800Invitation()
        {
            // Null entries and packages of any other type are dropped, and sorting by CreatedAt
            // descending puts the newest invitation at index 0, which is then preselected.
            List<W1800StarterPackage> invitations = W1800Storage.LoadExchangeStore(dataDirectory).Invitations
                .Where(x => x != null && x.PackageType == "Invitation")
                .OrderByDescending(x => x.CreatedAt).ToList();
            // With nothing to choose from, the dialog is never shown and null tells the caller to
            // stop.
            if (invitations.Count == 0) { W500Localization.ShowMessage("Es wurde noch kein Einladungspaket eingelesen."); return null; }
            using (Form form = new Form())
            {
                form.Text = W1800Text.T("Einladung auswählen"); form.StartPosition = FormStartPosition.CenterParent;
                form.ClientSize = new Size(780, 190); form.FormBorderStyle = FormBorderStyle.FixedDialog;
                ComboBox combo = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList, Height = 34 };
                // Each package is wrapped in a choice object whose Package property is read back
                // after the dialog closes.
                foreach (W1800StarterPackage invitation in invitations) combo.Items.Add(new W1800PackageChoice(invitation));
                combo.SelectedIndex = 0;
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 58, FlowDirection = FlowDirection.RightToLeft };
                // Giving the buttons a DialogResult closes the modal form without click handlers,
                // and AcceptButton/CancelButton map Enter and Escape to them.
                Button ok = MakeButton(W1800Text.T("Übernehmen"), null, true); Button cancel = MakeButton(W1800Text.T("Abbrechen"), null, false); ok.DialogResult = DialogResult.OK; cancel.DialogResult = DialogResult.Cancel;
                // In a RightToLeft flow the first control sits at the right edge, so Cancel ends
                // up rightmost with the OK button to its left.
                buttons.Controls.Add(cancel); buttons.Controls.Add(ok); form.Controls.Add(combo); form.Controls.Add(buttons); form.AcceptButton = ok; form.CancelButton = cancel;
                // The selection is read after the dialog has closed, and the as-cast with ?.
                // yields null instead of throwing if the item is not a choice object.
                return W400ThemeManager.ShowDialogPrepared(form, this) == DialogResult.OK ? (combo.SelectedItem as W1800PackageChoice)?.Package : null;
            }
        }

        /// <summary>
        /// Builds a submission for one invitation: a grid of active members with dropdowns limited
        /// to the invitation's allowed values, and a create button that writes the file and logs it
        /// in the exchange store.
        /// </summary>
        private void CreateW1800SubmissionPackage()
        {
            // A null invitation means there was nothing to pick or the user cancelled.
            W1800StarterPackage invitation = SelectW1800Invitation(); if (invitation == null) return;
            // DateTime.MinValue stands for no deadline. Only the date parts are compared, so on
            // the deadline day itself no question is asked, and from the next day on the user must
            // confirm, with No as the default.
            if (invitation.Deadline != DateTime.MinValue && DateTime.Today > invitation.Deadline.Date &&
                W500Localization.ShowMessage("Die Meldefrist ist abgelaufen. Trotzdem eine Meldung erstellen?", "Meldefrist", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            // Demo and inactive members never appear, and the grid rows follow this last name,
            // first name order.
            List<MemberRecord> members = data.Members.Where(x => x != null && x.Active && !x.IsDemo).OrderBy(x => x.LastName).ThenBy(x => x.FirstName).ToList();
            if (members.Count == 0) { W500Localization.ShowMessage("Es sind keine aktiven Mitglieder vorhanden."); return; }
            using (Form form = new Form())
            {
                form.Text = W1800Text.T("Schützen melden") + " - " + invitation.CompetitionName; form.StartPosition = FormStartPosition.CenterParent; form.Size = new Size(1180, 760); form.MinimumSize = new Size(900, 600);
                // With AllowUserToAddRows off, the grid has no empty placeholder row, so every row
                // walked later carries a member in its Tag.
                DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
                // The window's binding context exists before a cell is edited: Mono creates it only
                // when the first edited combo cell resets its box, and the grid then ends that edit
                // at once, writing the still empty box's text into the cell.
                form.BindingContext = new BindingContext();
                // The column names given here are the keys the create handler uses to read cells,
                // so renaming one breaks that lookup.
                DataGridViewCheckBoxColumn selected = new DataGridViewCheckBoxColumn { Name = "Selected", HeaderText = W1800Text.T("Melden"), FillWeight = 45 }; grid.Columns.Add(selected);
                grid.Columns.Add("Name", W1800Text.T("Schütze")); grid.Columns.Add("Club", W1800Text.T("Verein"));
                // Each dropdown column offers only the values the invitation allows, and the rows
                // below preselect the first of them.
                DataGridViewComboBoxColumn discipline = new DataGridViewComboBoxColumn { Name = "Discipline", HeaderText = W1800Text.T("Disziplin"), FlatStyle = FlatStyle.Flat }; foreach (string item in invitation.AllowedDisciplines) discipline.Items.Add(item); grid.Columns.Add(discipline);
                DataGridViewComboBoxColumn classItem = new DataGridViewComboBoxColumn { Name = "Class", HeaderText = W1800Text.T("Klasse"), FlatStyle = FlatStyle.Flat }; foreach (string item in invitation.AllowedClasses) classItem.Items.Add(item); grid.Columns.Add(classItem);
                DataGridViewComboBoxColumn start = new DataGridViewComboBoxColumn { Name = "Start", HeaderText = W1800Text.T("Start"), FlatStyle = FlatStyle.Flat }; foreach (string item in invitation.AllowedStarts) start.Items.Add(item); grid.Columns.Add(start);
                grid.Columns.Add("Team", W1800Text.T("Mannschaft")); grid.Columns.Add("Status", W1800Text.T("Meldestatus"));
                foreach (MemberRecord member in members)
                {
                    // Cell values follow the column order: unticked, name, club, first allowed
                    // discipline, class and start (or empty when a list is empty), empty team,
                    // status "neu". The member object goes into the row Tag so the handler does
                    // not depend on the displayed name text.
                    int row = grid.Rows.Add(false, member.FullName, member.Club, invitation.AllowedDisciplines.FirstOrDefault() ?? "", invitation.AllowedClasses.FirstOrDefault() ?? "", invitation.AllowedStarts.FirstOrDefault() ?? "", "", "neu");
                    grid.Rows[row].Tag = member;
                }
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 62, FlowDirection = FlowDirection.RightToLeft };
                Button create = MakeButton(W1800Text.T("Meldedatei erstellen"), null, true); Button cancel = MakeButton(W1800Text.T("Abbrechen"), null, false);
                // Setting the form's DialogResult closes the modal form.
                cancel.Click += (s, e) => form.DialogResult = DialogResult.Cancel;
                // Returning early from this handler leaves the dialog open with the user's
                // selections intact; only a completed save closes it.
                create.Click += (s, e) =>
                {
                    // The package copies the invitation's identity and rule fields, links back to
                    // it through ParentPackageId, uses the guest club as sender, and starts at
                    // revision 1 with a fresh 32-hex-digit GUID. ToList gives the package its own
                    // allowed-value lists.
                    W1800StarterPackage package = new W1800StarterPackage { PackageId = Guid.NewGuid().ToString("N"), PackageType = "Submission", ParentPackageId = invitation.PackageId, Revision = 1, SenderName = invitation.GuestClubName, SenderVersion = W1800Text.AppVersion, CreatedAt = DateTime.Now, CompetitionId = invitation.CompetitionId, CompetitionName = invitation.CompetitionName, ClubId = invitation.ClubId, HostClubName = invitation.HostClubName, GuestClubId = invitation.GuestClubId, GuestClubName = invitation.GuestClubName, Contact = invitation.Contact, Deadline = invitation.Deadline, AllowedDisciplines = invitation.AllowedDisciplines.ToList(), AllowedClasses = invitation.AllowedClasses.ToList(), AllowedStarts = invitation.AllowedStarts.ToList() };
                    int count = 0;
                    foreach (DataGridViewRow row in grid.Rows)
                    {
                        // A row counts only when its checkbox value is a bool that is true and its
                        // Tag is a member. Each entry gets its own new RecordId at revision 1,
                        // takes club id and name from the invitation's guest club rather than from
                        // the member, and turns null cells into empty strings.
                        if (!(row.Cells["Selected"].Value is bool b) || !b || !(row.Tag is MemberRecord member)) continue;
                        package.Entries.Add(new W1800StarterEntry { RecordId = Guid.NewGuid().ToString("N"), Revision = 1, MemberId = member.Id, ExternalMemberId = member.ExternalId, ClubId = invitation.GuestClubId, ClubName = invitation.GuestClubName, FirstName = member.FirstName, LastName = member.LastName, Gender = member.Gender, BirthDate = member.BirthDate, Discipline = row.Cells["Discipline"].Value?.ToString() ?? "", ClassName = row.Cells["Class"].Value?.ToString() ?? "", StartLabel = row.Cells["Start"].Value?.ToString() ?? "", Team = row.Cells["Team"].Value?.ToString() ?? "", Status = "neu" });
                        count++;
                    }
                    // With no ticked row, nothing is written and the dialog stays open.
                    if (count == 0) { W500Localization.ShowMessage("Bitte mindestens einen Schützen auswählen."); return; }
                    // A second confirmation defaults to No, and declining keeps the dialog open.
                    if (W500Localization.ShowMessage(W1800Text.T("Die Startermeldung ist signiert. Die personenbezogenen Daten sind nur für die Wettkampforganisation bestimmt. Weitergeben?"), W1800Text.T("Datei erstellen"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
                    // The suggested file name joins competition, guest club and a fixed suffix,
                    // sanitized into a single hyphenated word.
                    string safe = SanitizeW1800FileName(invitation.CompetitionName + " " + invitation.GuestClubName + " Startermeldung");
                    using (SaveFileDialog save = new SaveFileDialog { Filter = "W-Starteraustausch mit Signatur (*.wss)|*.wss", FileName = safe + ".wss" })
                    {
                        // Cancelling the save dialog also keeps the grid open, so the selections
                        // are not lost.
                        if (save.ShowDialog(this) != DialogResult.OK) return;
                        // The file is written before the store is touched, so the audit record is
                        // added only after the output exists.
                        W1800Storage.SaveStarterPackage(save.FileName, package);
                        // The store is loaded fresh here, gains the submission and an audit record
                        // whose NewRecords is the number of ticked rows, and is saved straight
                        // back.
                        W1800ExchangeStoreData store = W1800Storage.LoadExchangeStore(dataDirectory); store.Submissions.Add(package); store.Audit.Add(new W1800ExchangeAuditRecord { Action = W1800Text.T("Startermeldung erstellt"), PackageId = package.PackageId, ParentPackageId = package.ParentPackageId, CompetitionId = package.CompetitionId, ClubName = package.GuestClubName, Revision = 1, NewRecords = count, OutputFile = save.FileName }); W1800Storage.SaveExchangeStore(dataDirectory, store);
                    }
                    form.DialogResult = DialogResult.OK;
                };
                // The fill-docked grid is added before the bottom-docked panel, so the panel
                // claims its strip first and the grid takes only the remaining space.
                buttons.Controls.Add(cancel); buttons.Controls.Add(create); form.Controls.Add(grid); form.Controls.Add(buttons); W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }

        /// <summary>
        /// Reads one or more submission files. Each file is handled in its own try block, so a
        /// rejected file is audited and reported while the loop moves on to the next file.
        /// </summary>
        private void ImportW1800SubmissionPackages()
        {
            using (OpenFileDialog open = new OpenFileDialog { Filter = "W-Starteraustausch (*.wss;*.wsx)|*.wss;*.wsx", Multiselect = true, Title = W1800Text.T("Starterliste einlesen") })
            {
                // These totals add up over all chosen files and feed the final summary.
                if (open.ShowDialog(this) != DialogResult.OK) return; int imported = 0, changed = 0, removed = 0, rejected = 0;
                foreach (string file in open.FileNames)
                {
                    try
                    {
                        // A wrong package type is raised as an exception so that the per-file
                        // catch logs and reports it like any other rejection.
                        W1800StarterPackage package = W1800Storage.LoadStarterPackage(file); if (package.PackageType != "Submission") throw new InvalidDataException("Die Datei ist keine Startermeldung.");
                        // The submission can only be applied to a competition that already exists
                        // locally with the same Id.
                        CompetitionRecord competition = data.Competitions.FirstOrDefault(x => x != null && x.Id == package.CompetitionId); if (competition == null) throw new InvalidDataException("Die Wettkampfkennung ist in diesem W-Datenbestand unbekannt.");
                        // The per-file counters new, changed, removed and skipped come from a dry
                        // run that makes the same decisions in the same order as
                        // ApplyW1800StarterEntry.
                        StringBuilder preview = new StringBuilder(); int pn = 0, pc = 0, pr = 0, ps = 0;
                        foreach (W1800StarterEntry entry in package.Entries)
                        {
                            // Exchange records are stored under "wsx-" plus the sender's RecordId,
                            // so a repeated or revised entry finds the registration made by an
                            // earlier import.
                            string id = "wsx-" + entry.RecordId; StartRegistration old = data.StartRegistrations.FirstOrDefault(x => x != null && x.Id == id); string action;
                            // The revision test comes first, so even a withdrawal is skipped when
                            // not newer. For example, stored revision 2 and incoming 2 gives skip;
                            // incoming 3 with status "abgemeldet" gives removal; incoming 1 with
                            // no stored record gives new.
                            if (old != null && old.Revision >= entry.Revision) { action = W500Localization.ProgramText("ÜBERSPRINGEN - gleiche/ältere Revision"); ps++; }
                            else if (entry.Status == "abgemeldet") { action = old == null ? W500Localization.ProgramText("ÜBERSPRINGEN - keine vorhandene Meldung") : W500Localization.ProgramText("ABMELDEN"); if (old == null) ps++; else pr++; }
                            else if (old == null) { action = W500Localization.ProgramText("NEU"); pn++; }
                            else { action = W500Localization.ProgramText("ÄNDERN"); pc++; }
                            // A shooter is known when the local member Id matches or a non-blank
                            // external id matches, the same rule ApplyW1800StarterEntry uses
                            // before it creates a member.
                            if (!data.Members.Any(x => x != null && (x.Id == entry.MemberId || (!string.IsNullOrWhiteSpace(entry.ExternalMemberId) && x.ExternalId == entry.ExternalMemberId)))) action += " | " + W500Localization.ProgramText("unbekannter Schütze - wird nach Bestätigung angelegt");
                            // Each check runs only when the package's allowed list is non-empty. A
                            // conflict is noted in the preview but does not stop the entry from
                            // being applied.
                            if (package.AllowedDisciplines.Count > 0 && !package.AllowedDisciplines.Contains(entry.Discipline)) action += " | " + W500Localization.ProgramText("KONFLIKT Disziplin"); if (package.AllowedClasses.Count > 0 && !package.AllowedClasses.Contains(entry.ClassName)) action += " | " + W500Localization.ProgramText("KONFLIKT Klasse"); if (package.AllowedStarts.Count > 0 && !package.AllowedStarts.Contains(entry.StartLabel)) action += " | " + W500Localization.ProgramText("KONFLIKT Start");
                            preview.AppendLine(entry.FirstName + " " + entry.LastName + " | " + entry.Discipline + " | " + entry.ClassName + " | " + entry.StartLabel + " | " + action);
                        }
                        ShowTextPreview(W500Localization.ProgramText("Importvorschau") + " - " + package.CompetitionName, W500Localization.ProgramText("Datei: ") + file + "\r\n" + W500Localization.ProgramText("Wettkampfkennung: ") + package.CompetitionId + "\r\n" + W500Localization.ProgramText("Vereinskennung: ") + package.GuestClubId + "\r\n" + W500Localization.ProgramText("Revision: ") + package.Revision + "\r\n\r\n" + preview);
                        // Declining counts every entry of this file as rejected and continues with
                        // the next file; No is the default.
                        if (W500Localization.ShowMessage("Die Startermeldung enthält:\nNeu: " + pn + "\nGeändert: " + pc + "\nAbgemeldet: " + pr + "\nÜbersprungen: " + ps + "\n\nJetzt mit Sicherung und Transaktion übernehmen?", "Import bestätigen", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) { rejected += package.Entries.Count; continue; }
                        // The backup and the XML deep copy are taken before any change, so the
                        // copy reflects the state that recovery returns to.
                        string backup = CreateW1703ImportSafetyBackup(); var original = CloneW1800AppData(data);
                        // All entries, the follow-up update and SaveData run as one block. On any
                        // exception, the recovery routine gets the copy, its returned text is
                        // appended to the message, and the rethrown exception reaches the per-file
                        // catch, so the totals below are not increased.
                        try { foreach (var entry in package.Entries) ApplyW1800StarterEntry(package, competition, entry); UpdateW2007FromSubmission(package); SaveData(); }
                        catch (Exception exception) { string recovery = RecoverFailedDataMutation(original, exception, "Starterimport"); throw new InvalidOperationException(exception.Message + recovery, exception); }
                        // The store is reloaded only after the data has been saved, and the audit
                        // record reuses the preview counts rather than counting again during the
                        // apply.
                        var store = W1800Storage.LoadExchangeStore(dataDirectory); store.Submissions.Add(package);
                        store.Audit.Add(new W1800ExchangeAuditRecord { Action = "Startermeldung übernommen", PackageId = package.PackageId, ParentPackageId = package.ParentPackageId, CompetitionId = package.CompetitionId, ClubName = package.GuestClubName, Revision = package.Revision, NewRecords = pn, UpdatedRecords = pc, RemovedRecords = pr, SkippedRecords = ps, SourceFile = file, Details = "Sicherung: " + backup });
                        // Entries skipped during the preview go into the rejected total along with
                        // whole-file rejections.
                        W1800Storage.SaveExchangeStore(dataDirectory, store); imported += pn; changed += pc; removed += pr; rejected += ps;
                    }
                    catch (Exception ex) { rejected++; var store = W1800Storage.LoadExchangeStore(dataDirectory); store.Audit.Add(new W1800ExchangeAuditRecord { Action = "Startermeldung abgelehnt", SourceFile = file, SkippedRecords = 1, Details = ex.Message }); W1800Storage.SaveExchangeStore(dataDirectory, store); W500Localization.ShowMessage("Datei abgelehnt:\n" + file + "\n\n" + ex.Message, "Starterimport fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Error); }
                }
                // The last figure mixes skipped entries with failed files, each of which counts as
                // one.
                W500Localization.ShowMessage("Starterlistenimport abgeschlossen.\nNeu: " + imported + "\nGeändert: " + changed + "\nAbgemeldet: " + removed + "\nÜbersprungen/abgelehnt: " + rejected, "Starterlistenimport", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Applies one exchange entry: ignores it when not newer, removes the registration on
        /// withdrawal, and otherwise finds or creates the member and creates or updates the
        /// registration.
        /// </summary>
        private void ApplyW1800StarterEntry(W1800StarterPackage package, CompetitionRecord competition, W1800StarterEntry entry)
        {
            // Inside the import, this exception aborts the whole file through the recovery path.
            if (entry == null || string.IsNullOrWhiteSpace(entry.RecordId))
                throw new InvalidDataException("Eine Startermeldung besitzt keine Datensatzkennung.");
            string id = "wsx-" + entry.RecordId;
            StartRegistration existing = data.StartRegistrations.FirstOrDefault(x => x != null && x.Id == id);
            // An equal or older revision leaves the stored registration untouched.
            if (existing != null && existing.Revision >= entry.Revision) return;
            // A withdrawal deletes an existing registration, and with none stored it does nothing.
            if (entry.Status == "abgemeldet")
            {
                if (existing != null) data.StartRegistrations.Remove(existing);
                return;
            }
            // Matching is by local member Id, or by external id when the entry has a non-blank
            // one.
            MemberRecord member = data.Members.FirstOrDefault(x => x != null && (x.Id == entry.MemberId ||
                (!string.IsNullOrWhiteSpace(entry.ExternalMemberId) && x.ExternalId == entry.ExternalMemberId)));
            if (member == null)
            {
                // A created member keeps the sender's MemberId when given, otherwise gets a new
                // GUID, and its revision is at least 1, so an entry at revision 0 gives revision
                // 1.
                member = new MemberRecord
                {
                    Id = string.IsNullOrWhiteSpace(entry.MemberId) ? Guid.NewGuid().ToString("N") : entry.MemberId,
                    ExternalId = entry.ExternalMemberId, FirstName = entry.FirstName, LastName = entry.LastName,
                    Club = entry.ClubName, SourceSystem = "W-W", Revision = Math.Max(1, entry.Revision), RecordStatus = "aktiv"
                };
                // The member's club name is also passed to AddClub.
                data.Members.Add(member); AddClub(member.Club);
            }
            // An existing registration is updated in place and keeps its list position; only a new
            // one is appended at the end.
            StartRegistration registration = existing ?? new StartRegistration();
            registration.Id = id; registration.MemberId = member.Id; registration.CompetitionId = competition.Id;
            registration.CompetitionName = competition.Name; registration.CompetitionDate = competition.Date;
            registration.GuestClub = entry.ClubName; registration.DisciplineCode = entry.Discipline;
            // Class goes into Execution and the start label into Sight.
            registration.Execution = entry.ClassName; registration.Sight = entry.StartLabel; registration.Team = entry.Team;
            registration.Note = "W-W Starteraustausch | Paket " + package.PackageId + " | Status " + entry.Status;
            registration.ImportedAt = DateTime.Now; registration.OrganizationIdSnapshot = entry.ClubId;
            // The member number snapshot comes from the matched or created local member, while the
            // organization fields come from the entry.
            registration.OrganizationNameSnapshot = entry.ClubName; registration.MemberNumberSnapshot = member.MemberNumber;
            // Storing max(1, revision) means a later import at the same revision is skipped by the
            // check above.
            registration.ModifiedAt = DateTime.Now; registration.Revision = Math.Max(1, entry.Revision);
            registration.SourceSystem = "W-W"; registration.RecordStatus = "aktiv";
            if (existing == null) data.StartRegistrations.Add(registration);
        }
        /// <summary>
        /// Deep-copies the data by serializing to XML in memory and reading it back, so the copy
        /// shares no objects with the source; only what XmlSerializer can write and read survives
        /// the round trip.
        /// </summary>
        private AppData CloneW1800AppData(AppData source)
        {
            var serializer = new XmlSerializer(typeof(AppData));
            using (MemoryStream stream = new MemoryStream()) { serializer.Serialize(stream, source); stream.Position = 0; return (AppData)serializer.Deserialize(stream); }
        }
        /// <summary>
        /// Imports a catalog package of disciplines and organizations, only adding records that
        /// match no existing one and never overwriting existing data. It is blocked in read-only
        /// mode.
        /// </summary>
        private void ImportW1800CatalogContribution()
        {
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            using (OpenFileDialog open = new OpenFileDialog { Filter = "W/M-Katalogergänzung (*.wcat)|*.wcat|XML-Dateien (*.xml)|*.xml" })
            {
                if (open.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    // Load or format errors fall through to the outer catch and are shown as a
                    // rejected package.
                    W1800CatalogPackage package = W1800Storage.LoadCatalogPackage(open.FileName);
                    int newDisciplines = 0, duplicateDisciplines = 0, newOrganizations = 0, duplicateOrganizations = 0;
                    StringBuilder preview = new StringBuilder();
                    preview.AppendLine(W500Localization.ProgramText("KATALOGERGÄNZUNG - PRÜFVORSCHAU"));
                    preview.AppendLine(W500Localization.ProgramText("Absender: ") + package.SenderName);
                    preview.AppendLine(W500Localization.ProgramText("Paket: ") + package.PackageId);
                    preview.AppendLine();
                    foreach (W1800CatalogDiscipline item in package.Disciplines)
                    {
                        // A discipline is a duplicate only when both code and name match, ignoring
                        // case in the current culture, so the same code with a different name
                        // counts as new.
                        bool duplicate = data.CustomDisciplines.Any(x => x != null && string.Equals(x.Code, item.Code, StringComparison.CurrentCultureIgnoreCase) && string.Equals(x.Name, item.Name, StringComparison.CurrentCultureIgnoreCase));
                        if (duplicate) duplicateDisciplines++; else newDisciplines++;
                        preview.AppendLine(W500Localization.ProgramText(duplicate ? "DUBLETTE" : "NEU") + " " + W500Localization.ProgramText("Disziplin: ") + item.Federation + " " + item.Code + " - " + W500Localization.ProfileNameText(item.Name) + " | " + W500Localization.RuleStatusText(item.RuleVersion));
                    }
                    foreach (W1800CatalogOrganization item in package.Organizations)
                    {
                        // An organization is a duplicate when a non-blank code matches, ignoring
                        // case, or when the name matches. A blank code can therefore only match by
                        // name.
                        bool duplicate = data.Organizations.Any(x => x != null && ((!string.IsNullOrWhiteSpace(item.OrganizationCode) && string.Equals(x.OrganizationCode, item.OrganizationCode, StringComparison.OrdinalIgnoreCase)) || string.Equals(x.Name, item.Name, StringComparison.CurrentCultureIgnoreCase)));
                        if (duplicate) duplicateOrganizations++; else newOrganizations++;
                        preview.AppendLine(W500Localization.ProgramText(duplicate ? "DUBLETTE" : "NEU") + " " + W500Localization.ProgramText("Organisation: ") + item.OrganizationCode + " - " + item.Name + " | " + item.Federation);
                    }
                    ShowTextPreview(W500Localization.ProgramText("Katalogergänzung"), preview.ToString());
                    // Declining returns before the backup is taken, so nothing is changed.
                    if (W500Localization.ShowMessage("Neue Disziplinen: " + newDisciplines + "\nDubletten Disziplinen: " + duplicateDisciplines + "\nNeue Organisationen: " + newOrganizations + "\nDubletten Organisationen: " + duplicateOrganizations + "\n\nNur neue, geprüfte Datensätze übernehmen?", "Katalogergänzung bestätigen", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
                    string backup = CreateW1703ImportSafetyBackup(); var original = CloneW1800AppData(data);
                    try
                    {
                        // The duplicate test is run again against the live list, so an item
                        // repeated in the package is added once. Ids are kept when given, series
                        // count and shots per series are raised to at least 1, and a zero or
                        // negative points-per-shot value becomes 10.
                        foreach (W1800CatalogDiscipline item in package.Disciplines)
                            if (!data.CustomDisciplines.Any(x => x != null && string.Equals(x.Code, item.Code, StringComparison.CurrentCultureIgnoreCase) && string.Equals(x.Name, item.Name, StringComparison.CurrentCultureIgnoreCase)))
                                data.CustomDisciplines.Add(new CustomDisciplineRecord { Id = string.IsNullOrWhiteSpace(item.Id) ? Guid.NewGuid().ToString("N") : item.Id, Code = item.Code, Name = item.Name, WeaponType = item.WeaponType, Distance = item.Distance, SeriesCount = Math.Max(1, item.SeriesCount), ShotsPerSeries = Math.Max(1, item.ShotsPerSeries), MaxPerShot = item.MaxPerShot <= 0 ? 10m : item.MaxPerShot, TimeText = item.TimeText, Position = item.Position, Target = item.Target, RuleVersion = item.RuleVersion, Note = "Geprüfte Entwickler-Ergänzung aus " + package.SourceSystem + ". " + item.SourceNote, SourceSystem = "CATALOG-IMPORT", Revision = 1, RecordStatus = "aktiv" });
                        // Each new organization's name is also passed to AddClub.
                        foreach (W1800CatalogOrganization item in package.Organizations)
                            if (!data.Organizations.Any(x => x != null && ((!string.IsNullOrWhiteSpace(item.OrganizationCode) && string.Equals(x.OrganizationCode, item.OrganizationCode, StringComparison.OrdinalIgnoreCase)) || string.Equals(x.Name, item.Name, StringComparison.CurrentCultureIgnoreCase))))
                            { data.Organizations.Add(new OrganizationRecord { Id = string.IsNullOrWhiteSpace(item.Id) ? Guid.NewGuid().ToString("N") : item.Id, OrganizationCode = item.OrganizationCode, Name = item.Name, ShortName = item.ShortName, OrganizationType = item.OrganizationType, Federation = item.Federation, Region = item.Region, SourceSystem = "CATALOG-IMPORT", Revision = 1, RecordStatus = "aktiv" }); AddClub(item.Name); }
                        // The log entry uses the counts from the preview.
                        data.ImportLogs.Add(new ImportLogRecord { SourceSystem = package.SourceSystem, SourceFile = open.FileName, ImportType = "Katalogergänzung 1.0", NewRecords = newDisciplines + newOrganizations, UpdatedRecords = 0, SkippedRecords = duplicateDisciplines + duplicateOrganizations, Details = "Paket " + package.PackageId + "; Sicherung " + backup });
                        SaveData();
                    }
                    catch (Exception exception) { string recovery = RecoverFailedDataMutation(original, exception, "Katalogimport"); throw new InvalidOperationException(exception.Message + recovery, exception); }
                    // The success message appears only after SaveData has returned.
                    W500Localization.ShowMessage("Die geprüften Katalogergänzungen wurden ohne Überschreiben vorhandener Daten übernommen.\n\nSicherung: " + backup, "Katalog aktualisiert", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    // This also catches the rethrown exception from a failed change, whose message
                    // already includes the recovery text.
                    W500Localization.ShowMessage("Katalogpaket abgelehnt.\n\n" + ex.Message, "Katalogimport fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Blank text becomes "Wettkampf". Every character the platform forbids in file names and
        /// every space becomes a hyphen, so "Kreis Cup A/B" turns into "Kreis-Cup-A-B".
        /// </summary>
        private string SanitizeW1800FileName(string text)
        {
            string safe = string.IsNullOrWhiteSpace(text) ? "Wettkampf" : text.Trim(); foreach (char c in Path.GetInvalidFileNameChars()) safe = safe.Replace(c, '-'); return safe.Replace(' ', '-');
        }
    }
}
