/*
 * Shows a modal dialog listing the saved members and start registrations, with buttons that act on
 * that data. From there the user can copy matching starts into the open competition, import
 * members, run the DSU Admiral-Pokal evaluation, write an e-mail to members, or delete a start.
 * The e-mail composer builds a mailto link that puts every recipient in BCC. The Admiral
 * evaluation gathers each athlete's best totals from stored K18–K23 competitions. The dialog
 * shares the fields data, current and readOnlyMode with the rest of the form, and actions that
 * change the data close the dialog and call ShowMembersAndStarts again so the grids and tab counts
 * are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Both grids are filled once when the dialog opens and never updated in place, so any
        /// action that changes the data has to rebuild the dialog to show the change.
        /// </summary>
        void ShowMembersAndStarts()
        {
            using (var form = new Form { Text = W500Localization.ProgramText("Mitglieder und gemeldete Starts – ") + VersionText, StartPosition = FormStartPosition.CenterParent, AutoScaleMode = AutoScaleMode.Dpi, AutoScroll = false })
            {
                W5209ResponsiveLayout.SuppressOuterFormScroll(form);
                form.Size = new Size(1180, 760);
                form.MinimumSize = new Size(900, 600);
                var root = new TableLayoutPanel { Name = "WMembersRoot", Dock = DockStyle.Fill, RowCount = 2, ColumnCount = 1, Padding = new Padding(10), AutoScroll = false };
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                // The fixed bottom row holds the three rows of action buttons; the tab control
                // takes all remaining height.
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 162));
                var tabs = new TabControl { Dock = DockStyle.Fill };
                var membersPage = new TabPage("Schützen (" + data.Members.Count + ")");
                var memberGrid = NewGrid();
                memberGrid.Name = "WMembersGrid";
                memberGrid.BorderStyle = BorderStyle.None;
                memberGrid.AccessibleDescription = "W_NO_UNIFORM_FRAME";
                memberGrid.MultiSelect = true;
                // The hidden Id column sits at index 9, and the mail and delete handlers read it
                // by that index, so inserting a column before it would make them read the wrong
                // cell.
                foreach (var h in new[] { "Name", "Verein", "Geburtsdatum", "Geschlecht", "Mitgliedsnr.", "Verbandsnr.", "E-Mail", "Telefon", "Aktiv", "Id" }) memberGrid.Columns.Add(h, h);
                // Interner Schlüssel wird nur zur eindeutigen Auswahl genutzt und daher ausgeblendet.
                memberGrid.Columns[9].Visible = false;
                // Rows are sorted by club, then last name, then first name, the same order the
                // e-mail composer uses for its list.
                foreach (var m in data.Members.OrderBy(x => x.Club).ThenBy(x => x.LastName).ThenBy(x => x.FirstName))
                    memberGrid.Rows.Add(m.FullName, m.Club, m.BirthDate, m.Gender, m.MemberNumber, m.FederationNumber, m.Email, m.Phone, m.Active ? "Ja" : "Nein", m.Id);
                membersPage.Controls.Add(memberGrid);
                var startsPage = new TabPage("Starts (" + data.StartRegistrations.Count + ")");
                var startGrid = NewGrid();
                startGrid.BorderStyle = BorderStyle.None;
                startGrid.AccessibleDescription = "W_NO_UNIFORM_FRAME";
                foreach (var h in new[] { "Wettkampf", "Datum", "Schütze", "Verein", "Disziplin", "Ausführung", "Visierung", "Mannschaft", "Bemerkung", "Id" }) startGrid.Columns.Add(h, h);
                startGrid.Columns[9].Visible = false;
                // Starts are listed newest date first; a start whose date is DateTime.MinValue
                // gets an empty date cell instead of 01.01.0001.
                foreach (var s in data.StartRegistrations.OrderByDescending(x => x.CompetitionDate).ThenBy(x => x.DisciplineCode))
                {
                    // Each start looks up its member by Id; a start whose member no longer exists
                    // is still listed, with "Unbekannt" as the name.
                    var member = data.Members.FirstOrDefault(x => x.Id == s.MemberId);
                    // The club column shows the start's GuestClub, not the club stored on the
                    // member.
                    startGrid.Rows.Add(s.CompetitionName, s.CompetitionDate == DateTime.MinValue ? "" : s.CompetitionDate.ToString("dd.MM.yyyy"), member == null ? "Unbekannt" : member.FullName, s.GuestClub, s.DisciplineCode, s.Execution, s.Sight, s.Team, s.Note, s.Id);
                }
                startsPage.Controls.Add(startGrid);
                tabs.TabPages.Add(membersPage); tabs.TabPages.Add(startsPage);
                root.Controls.Add(tabs, 0, 0);
                var actions = new TableLayoutPanel
                {
                    Name = "WMembersActions",
                    Dock = DockStyle.Fill,
                    ColumnCount = 2,
                    RowCount = 3,
                    AutoSize = false,
                    GrowStyle = TableLayoutPanelGrowStyle.FixedSize,
                    AutoScroll = false,
                    Margin = new Padding(0),
                    Padding = new Padding(0)
                };
                actions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
                actions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
                actions.RowStyles.Add(new RowStyle(SizeType.Percent, 100F / 3));
                actions.RowStyles.Add(new RowStyle(SizeType.Percent, 100F / 3));
                actions.RowStyles.Add(new RowStyle(SizeType.Percent, 100F / 3));

                var close = MakeButton("← Zurück", null, false); close.Click += (_, __) => form.Close();
                // The dialog closes only when at least one participant was added;
                // TransferMatchingStartsToCurrentCompetition shows its own message in every case,
                // so with nothing added the user stays in this dialog.
                var use = MakeButton("Passende Starts in aktuellen Wettkampf übernehmen", null, true); use.Click += (_, __) => { if (TransferMatchingStartsToCurrentCompetition() > 0) { form.Close(); RefreshParticipantViews(); } };
                // After a successful import the dialog is closed and opened again, which rebuilds
                // both grids and the member count in the tab title.
                var import = MakeButton("Mitglieder-CSV importieren", null, false); import.Click += (_, __) => { if (ImportMembersCsv()) { form.Close(); ShowMembersAndStarts(); } };
                var admiral = MakeButton("DSU Admiral-Pokal auswerten", null, false); admiral.Click += (_, __) => ShowAdmiralEvaluation();
                var mail = MakeButton("E-Mail an Mitglieder", null, false); mail.Click += (_, __) =>
                {
                    // Collects the hidden Ids of all selected member rows, skipping blank ones;
                    // with no selection an empty list is passed and the composer starts with
                    // nothing checked.
                    var selectedIds = new List<string>();
                    foreach (DataGridViewRow selected in memberGrid.SelectedRows)
                    {
                        var id = Convert.ToString(selected.Cells[9].Value);
                        if (!string.IsNullOrWhiteSpace(id)) selectedIds.Add(id);
                    }
                    ShowMemberEmailComposer(form, selectedIds);
                };
                // Deleting is refused in read-only mode and works only while the starts tab is
                // showing; with several rows selected, only the first selected row is deleted.
                // After confirmation the start is removed and saved, and the dialog is rebuilt so
                // the row and the tab count disappear.
                var best = MakeButton("Ausgewählten Start löschen", null, false); best.Click += (_, __) => { if (readOnlyMode) { ShowExpiredNotice(); return; } if (tabs.SelectedTab != startsPage || startGrid.SelectedRows.Count == 0) return; var id = Convert.ToString(startGrid.SelectedRows[0].Cells[9].Value); var s = data.StartRegistrations.FirstOrDefault(x => x.Id == id); if (s != null && W343DeletionSafety.Confirm(form, "Gemeldeten Start endgültig löschen", "Wettkampf: " + s.CompetitionName + "\r\nDisziplin: " + s.DisciplineCode, "Abhängige Startdatensätze: 1")) { data.StartRegistrations.Remove(s); SaveData(); form.Close(); ShowMembersAndStarts(); } };
                // The array order sets the layout: button i goes to column i % 2 and row i / 2, so
                // import and mail fill the first row, admiral and use the second, and delete and
                // back the third. Six buttons exactly fill the fixed 2×3 grid, which cannot grow.
                var memberButtons = new[] { import, mail, admiral, use, best, close };
                for (int i = 0; i < memberButtons.Length; i++)
                {
                    var button = memberButtons[i];
                    // AutoSize is off, the minimum size is cleared and Dock is Fill, so every
                    // button stretches to fill its cell.
                    button.AutoSize = false;
                    button.MinimumSize = Size.Empty;
                    button.Dock = DockStyle.Fill;
                    button.Margin = new Padding(4, 3, 4, 3);
                    actions.Controls.Add(button, i % 2, i / 2);
                }
                root.Controls.Add(actions, 0, 1);
                form.Controls.Add(root); W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }

        /// <summary>
        /// The candidates list and the list box items share the same index, so item i is always
        /// candidates[i]; the host-club button and the open button both rely on this.
        /// </summary>
        private void ShowMemberEmailComposer(IWin32Window owner, IEnumerable<string> preselectedIds)
        {
            // Null entries, inactive members and members without an address are dropped here, so a
            // preselected member who is inactive or has no e-mail does not appear at all.
            var candidates = data.Members.Where(x => x != null && x.Active && !string.IsNullOrWhiteSpace(x.Email))
                .OrderBy(x => x.Club).ThenBy(x => x.LastName).ThenBy(x => x.FirstName).ToList();
            if (candidates.Count == 0) { W500Localization.ShowMessage("Es sind keine aktiven Mitglieder mit E-Mail-Adresse vorhanden.", "Keine Empfänger", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            // Preselected Ids are matched case-insensitively, and a null sequence counts as an
            // empty one.
            var preselected = new HashSet<string>(preselectedIds ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            using (var form = new Form { Text = W500Localization.ProgramText("Mitglieder per E-Mail informieren"), StartPosition = FormStartPosition.CenterParent, Size = new Size(900, 720), MinimumSize = new Size(760, 600) })
            {
                var root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 5, Padding = new Padding(12) };
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 42));
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 45));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 92));
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 55));
                root.RowStyles.Add(new RowStyle(SizeType.Absolute, 54));
                root.Controls.Add(new Label { Dock = DockStyle.Fill, Text = "Empfänger werden aus Datenschutzgründen im BCC-Feld eingetragen. Der Versand erfolgt erst nach deiner Bestätigung im normalen E-Mail-Programm.", TextAlign = ContentAlignment.MiddleLeft }, 0, 0);
                var recipients = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, Font = new Font("Segoe UI", 9.5F) };
                for (int i = 0; i < candidates.Count; i++)
                {
                    var m = candidates[i];
                    // An item starts checked when its member Id was among the rows selected in the
                    // member grid.
                    recipients.Items.Add(m.FullName + " · " + m.Club + " · " + m.Email, preselected.Contains(m.Id));
                }
                root.Controls.Add(recipients, 0, 1);
                var recipientButtons = new FlowLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    FlowDirection = FlowDirection.LeftToRight,
                    WrapContents = true,
                    AutoSize = false,
                    Padding = new Padding(0, 7, 0, 0)
                };
                var all = MakeButton("Alle aktiven auswählen", null, false); all.Click += (_, __) => { for (int i = 0; i < recipients.Items.Count; i++) recipients.SetItemChecked(i, true); };
                var none = MakeButton("Auswahl aufheben", null, false); none.Click += (_, __) => { for (int i = 0; i < recipients.Items.Count; i++) recipients.SetItemChecked(i, false); };
                // The host club comes from the open competition, or from the default setting when
                // no competition is open; a null club on either side compares as an empty string.
                // Every item is set, so members of other clubs are unchecked.
                var hostOnly = MakeButton("Nur Gastgeberverein", null, false); hostOnly.Click += (_, __) => { var host = current == null ? data.Settings.DefaultHostClub : current.HostClub; for (int i = 0; i < candidates.Count; i++) recipients.SetItemChecked(i, string.Equals(candidates[i].Club ?? "", host ?? "", StringComparison.OrdinalIgnoreCase)); };
                recipientButtons.Controls.Add(all); recipientButtons.Controls.Add(none); recipientButtons.Controls.Add(hostOnly);
                root.Controls.Add(recipientButtons, 0, 2);
                W5209ResponsiveLayout.BindWrappedFlowHeight(recipientButtons, 92);

                var compose = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3, Padding = new Padding(0, 6, 0, 0) };
                compose.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130));
                compose.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                compose.RowStyles.Add(new RowStyle(SizeType.Absolute, 42));
                compose.RowStyles.Add(new RowStyle(SizeType.Absolute, 42));
                compose.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                var preset = NewCombo();
                preset.Items.AddRange(new object[] { "Freier Betreff", "Turnierhinweis", "Arbeitseinsatz am Schießstand" });
                preset.SelectedIndex = 0;
                var subject = NewText();
                var body = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, Font = new Font("Segoe UI", 10F) };
                // Only the two templates change the subject; choosing "Freier Betreff" again keeps
                // the current subject, and the body is never touched.
                preset.SelectedIndexChanged += (_, __) =>
                {
                    if (preset.SelectedIndex == 1) subject.Text = W500Localization.ProgramText("Anstehendes Turnier");
                    else if (preset.SelectedIndex == 2) subject.Text = W500Localization.ProgramText("Arbeitseinsatz am Schießstand");
                };
                compose.Controls.Add(NewRightLabel("Vorlage"), 0, 0); compose.Controls.Add(preset, 1, 0);
                compose.Controls.Add(NewRightLabel("Betreff"), 0, 1); compose.Controls.Add(subject, 1, 1);
                compose.Controls.Add(NewRightLabel("Nachricht"), 0, 2); compose.Controls.Add(body, 1, 2);
                root.Controls.Add(compose, 0, 3);
                var actions = new FlowLayoutPanel { AutoSize = false, Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, WrapContents = false, Padding = new Padding(0, 9, 0, 0) };
                var close = MakeButton("Schließen", null, false); close.Click += (_, __) => form.Close();
                var open = MakeButton("Im E-Mail-Programm öffnen", null, true);
                open.Click += (_, __) =>
                {
                    var recipientsList = new List<string>();
                    // CheckedIndices point into candidates by position; addresses are trimmed
                    // before use.
                    foreach (int i in recipients.CheckedIndices) recipientsList.Add(candidates[i].Email.Trim());
                    recipientsList = recipientsList.Where(x => x.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                    if (recipientsList.Count == 0) { W500Localization.ShowMessage("Bitte mindestens einen Empfänger auswählen.", "Keine Empfänger", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                    // The mailto address part is left empty and all recipients go, comma-joined,
                    // into the bcc parameter. Each part is escaped with Uri.EscapeDataString, so a
                    // subject of "Turnier am Samstag" becomes "Turnier%20am%20Samstag" and line
                    // breaks in the body become %0D%0A. The subject is trimmed, the body is not.
                    string uri = "mailto:?bcc=" + Uri.EscapeDataString(string.Join(",", recipientsList))
                        + "&subject=" + Uri.EscapeDataString(subject.Text.Trim()) + "&body=" + Uri.EscapeDataString(body.Text);
                    // If the mail program cannot be opened, the addresses are copied to the
                    // clipboard joined by semicolons; a clipboard failure is ignored, and the
                    // warning then shows the original exception message.
                    try { ShellOpen(uri); }
                    catch (Exception ex)
                    {
                        try { Clipboard.SetText(string.Join(";", recipientsList)); } catch { }
                        W500Localization.ShowMessage("Das Standard-E-Mail-Programm konnte nicht geöffnet werden. Die BCC-Adressen wurden nach Möglichkeit in die Zwischenablage kopiert.\n\n" + ex.Message, "E-Mail-Programm nicht verfügbar", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                };
                actions.Controls.Add(close); actions.Controls.Add(open);
                root.Controls.Add(actions, 0, 4);
                form.Controls.Add(root);
                W400ThemeManager.ShowDialogPrepared(form, owner);
            }
        }

        /// <summary>
        /// Builds a text report of the highest DSU Admiral-Pokal level each athlete has reached,
        /// using only results already stored in data.Competitions.
        /// </summary>
        void ShowAdmiralEvaluation()
        {
            // athletes maps an athlete key to a table of base discipline code and best total;
            // display keeps the printable name for the same key.
            var athletes = new Dictionary<string, Dictionary<string, decimal>>(StringComparer.OrdinalIgnoreCase);
            var display = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var c in data.Competitions)
            {
                var code = NormalizeDisciplineCode(c.DisciplineCode);
                // Only the six disciplines K18 to K23 and their LV variants count; every other
                // competition is skipped.
                if (code != "K18" && code != "K18LV" && code != "K19" && code != "K19LV" &&
                    code != "K20" && code != "K20LV" && code != "K21" && code != "K21LV" &&
                    code != "K22" && code != "K22LV" && code != "K23" && code != "K23LV") continue;
                foreach (var p in c.Participants)
                {
                    // The key is "name|club", trimmed and upper-cased, so the same person entered
                    // in different letter case in different competitions counts as one athlete.
                    var key = (p.FullName + "|" + p.Club).Trim().ToUpperInvariant();
                    if (!athletes.ContainsKey(key)) athletes[key] = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
                    // An LV suffix is stripped, so K20LV and K20 results are pooled under K20.
                    string baseCode = code.EndsWith("LV", StringComparison.OrdinalIgnoreCase) ? code.Substring(0, code.Length - 2) : code;
                    decimal old;
                    // Only the best total per base code is kept; a later, lower result does not
                    // replace an earlier, higher one.
                    if (!athletes[key].TryGetValue(baseCode, out old) || p.Total > old) athletes[key][baseCode] = p.Total;
                    display[key] = p.FullName + " – " + p.Club;
                }
            }
            var report = new StringBuilder();
            report.AppendLine(W500Localization.ProgramText("DSU Admiral-Pokal – Auswertung aus gespeicherten Ergebnissen"));
            report.AppendLine(W500Localization.ProgramText("Mindestleistung je benötigter Disziplin: 125 Punkte"));
            report.AppendLine();
            int anyCandidate = 0;
            foreach (var a in athletes.OrderBy(x => display[x.Key]))
            {
                // K18 and K19 can stand in for each other, so the higher of the two counts; with
                // K18 120 and K19 130, k18 is 130. A missing discipline counts as 0.
                decimal k18 = Math.Max(GetScore(a.Value, "K18"), GetScore(a.Value, "K19")), k20 = GetScore(a.Value, "K20"), k21 = GetScore(a.Value, "K21"), k22 = GetScore(a.Value, "K22"), k23 = GetScore(a.Value, "K23");
                string level = "noch keine Stufe";
                // The levels build on each other and each later check overrides the one before.
                // With k18 = 130, k20 = 126 and k21 = 124, the result is DSU-KADETT, because K21
                // is below 125.
                if (k18 >= 125) level = "DSU-KADETT";
                if (k18 >= 125 && k20 >= 125 && k21 >= 125) level = "DSU-KAPITÄN";
                if (k18 >= 125 && k20 >= 125 && k21 >= 125 && k22 >= 125 && k23 >= 125) level = "DSU-ADMIRAL";
                report.AppendLine(display[a.Key]);
                report.AppendLine("  K18/K19: " + k18.ToString("0.##") + " | K20: " + k20.ToString("0.##") + " | K21: " + k21.ToString("0.##") + " | K22: " + k22.ToString("0.##") + " | K23: " + k23.ToString("0.##"));
                report.AppendLine("  " + W500Localization.ProgramText("Höchste erreichte Stufe: ") + W500Localization.ProgramText(level));
                report.AppendLine();
                // Every athlete with at least one matching result is counted, even one who has not
                // reached a level, so the "no results" line appears only when no K18–K23
                // participant exists at all.
                anyCandidate++;
            }
            if (anyCandidate == 0) report.AppendLine(W500Localization.ProgramText("Noch keine passenden Ergebnisse aus K18 bis K23 gespeichert."));
            ShowTextPreview("DSU Admiral-Pokal", report.ToString());
        }
        /// <summary>
        /// Returns 0 for a code the athlete never shot, which makes the level checks above fail for
        /// that discipline.
        /// </summary>
        decimal GetScore(Dictionary<string, decimal> scores, string code) { decimal v; return scores.TryGetValue(code, out v) ? v : 0; }

        /// <summary>
        /// Returns the number of participants added, and 0 whenever a check fails; the checks run
        /// in order: read-only mode, open competition, complete scoring configuration, chosen
        /// discipline.
        /// </summary>
        int TransferMatchingStartsToCurrentCompetition()
        {
            if (readOnlyMode) { ShowExpiredNotice(); return 0; }
            if (current == null) { W500Localization.ShowMessage("Bitte zuerst einen Wettkampf anlegen oder öffnen."); return 0; }
            ReadControlsToCurrent();
            if (!HasCompleteScoringConfiguration(current)) { W500Localization.ShowMessage("Bitte zuerst die Wertungsfelder Serien, Schüsse je Serie und Maximalwert vollständig mit Werten größer als 0 eintragen.", "Wertungsdaten fehlen", MessageBoxButtons.OK, MessageBoxIcon.Warning); return 0; }
            string currentCode = NormalizeDisciplineCode(current.DisciplineCode);
            if (string.IsNullOrWhiteSpace(currentCode)) { W500Localization.ShowMessage("Bitte zuerst eine Disziplin für den aktuellen Wettkampf auswählen."); return 0; }
            // A start matches when its normalized discipline equals the current one and it either
            // has no CompetitionId, carries the current Id, or has the same name
            // (case-insensitive) and the same calendar date. A start without a CompetitionId
            // therefore matches every competition of that discipline.
            var starts = data.StartRegistrations.Where(x => NormalizeDisciplineCode(x.DisciplineCode) == currentCode && ((string.IsNullOrWhiteSpace(x.CompetitionId)) || x.CompetitionId == current.Id || (String.Equals(x.CompetitionName, current.Name, StringComparison.OrdinalIgnoreCase) && x.CompetitionDate.Date == current.Date.Date))).ToList();
            int added = 0;
            foreach (var start in starts)
            {
                var member = data.Members.FirstOrDefault(x => x.Id == start.MemberId);
                // Starts whose member has since been deleted are skipped without notice.
                if (member == null) continue;
                // A person already present with the same first name, last name and club, ignoring
                // case, is skipped, so a member with two matching starts is added only once.
                if (current.Participants.Any(x => String.Equals(x.FirstName, member.FirstName, StringComparison.OrdinalIgnoreCase) && String.Equals(x.LastName, member.LastName, StringComparison.OrdinalIgnoreCase) && String.Equals(x.Club, member.Club, StringComparison.OrdinalIgnoreCase))) continue;
                // SeriesValues get one zero per configured series, and Note joins team and note
                // with " · " while skipping blanks; Team "A" with an empty note gives "A".
                var part = new ParticipantResult{ StartNumber = NextStartNumber(), FirstName=member.FirstName, LastName=member.LastName, Club=member.Club, BirthDate=member.BirthDate, Gender=member.Gender, ValueClass=DetermineValueClass(member,current.Date), Execution=start.Execution, Sight=start.Sight, Team=start.Team, SeriesValues=Enumerable.Repeat(0m,current.SeriesCount).ToList(), Note=String.Join(" · ", new[]{start.Team,start.Note}.Where(x=>!String.IsNullOrWhiteSpace(x)).ToArray()) };
                current.Participants.Add(part); added++;
            }
            // Persisting and refreshing happen only when something was added.
            if (added > 0) { PersistCurrentSilently(); RefreshParticipantViews(); W500Localization.ShowMessage(added + " passende Starts wurden in den aktuellen Wettkampf übernommen."); }
            else W500Localization.ShowMessage("Es wurden keine neuen passenden Starts gefunden.");
            return added;
        }
        /// <summary>
        /// Takes the highest start number that parses as an integer and adds one; non-numeric
        /// numbers are ignored. "3", "7" and "X" give "8", and an empty list gives "1". Each call
        /// sees the participant added just before, so numbers keep rising within one transfer.
        /// </summary>
        string NextStartNumber() { int max=0; foreach(var p in current.Participants){ int n; if (Int32.TryParse(p.StartNumber, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out n)) max=Math.Max(max,n);} return (max+1).ToString(System.Globalization.CultureInfo.InvariantCulture); }
        bool ImportMembersCsv()
        {
            return ImportW2510Members();
        }
        /// <summary>
        /// Splits one line on the delimiter, honouring double quotes; the local StringBuilder named
        /// current hides the field of the same name within this method. With ';', the line
        /// a;"b;c";"d""e" yields a, b;c and d"e: quote characters toggle quoting and are dropped, a
        /// doubled quote inside quotes becomes one literal quote, and a delimiter inside quotes is
        /// kept.
        /// </summary>
        List<string> ParseDelimitedLine(string line, char delimiter)
        {
            var result = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            // A null line runs the loop zero times and yields one empty field, as does an empty
            // line.
            for (int i = 0; i < (line ?? "").Length; i++)
            {
                var ch = line[i];
                if (ch == '"')
                {
                    if (quoted && i + 1 < line.Length && line[i + 1] == '"') { current.Append('"'); i++; }
                    else quoted = !quoted;
                }
                else if (ch == delimiter && !quoted)
                {
                    result.Add(current.ToString()); current.Clear();
                }
                else current.Append(ch);
            }
            // The last field is always added, so a trailing delimiter produces a trailing empty
            // field.
            result.Add(current.ToString());
            return result;
        }


        static string[] ReadCsvLinesUtf8First(string path)
        {
            try
            {
                // The second UTF8Encoding argument makes invalid byte sequences throw
                // DecoderFallbackException instead of being silently replaced, which triggers the
                // fallback below; other I/O errors are not caught here.
                return System.IO.File.ReadAllLines(path, new UTF8Encoding(false, true));
            }
            catch (DecoderFallbackException)
            {
                // Ältere Excel-/Windows-CSV-Dateien sind teilweise nicht UTF-8.
                return System.IO.File.ReadAllLines(path, Encoding.Default);
            }
        }
    }
}
