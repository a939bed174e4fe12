/*
 * Runs the closing check for the open competition and serves the hub dialogs that start the
 * completion, import/export and catalog actions. It also shows the discipline catalog read-only
 * with a count of incomplete entries, offers deletion of stored competitions, and stages a return
 * package for LAN transfer. ShowW1805ClosureAudit writes the form controls into `current` and
 * collects issues from W1805ClosureIssues. Only when the list is empty does it mark the record as
 * checked, store it in data.Competitions and save. Each hub method passes label/handler pairs to
 * ShowW1805Hub, which lays them out two per row above a back button.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using System.IO.Compression;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Returns human-readable open points, and an empty list means the competition may be
        /// closed; with no open competition the single message is returned at once and nothing else
        /// is checked.
        /// </summary>
        List<string> W1805ClosureIssues() {
            List<string> issues = new List<string>();
            if (current == null) { issues.Add("Kein Wettkampf geöffnet."); return issues; }
            if (string.IsNullOrWhiteSpace(current.Name)) issues.Add("W-01.30 Bezeichnung fehlt.");
            if (string.IsNullOrWhiteSpace(current.HostClub)) issues.Add("W-01.50 Gastgeber fehlt.");
            // A director that, after trimming and Canonical mapping, equals the placeholder "Bitte
            // eingeben" in any letter case counts as missing, just like a blank one.
            if (string.IsNullOrWhiteSpace(current.Director) || string.Equals(W500Localization.Canonical(current.Director.Trim()), "Bitte eingeben", StringComparison.OrdinalIgnoreCase)) issues.Add("W-01.80 Wettkampfleitung fehlt.");
            if (string.IsNullOrWhiteSpace(current.Federation)) issues.Add("W-02.10 Verband fehlt.");
            if (string.IsNullOrWhiteSpace(current.DisciplineName) && string.IsNullOrWhiteSpace(current.DisciplineCode)) issues.Add("W-02.50 Disziplin fehlt.");
            // The per-participant range checks below run only when this is true, because their
            // limits are built from SeriesCount, ShotsPerSeries and MaxPerShot.
            bool scoring = HasCompleteScoringConfiguration(current);
            if (!scoring) issues.Add("W-02.71 bis W-02.73: Wertung ist nicht vollständig mit Werten größer als 0 festgelegt.");
            if (current.Participants == null || current.Participants.Count == 0) issues.Add("W-04 enthält keine Teilnehmer und Ergebnisse.");
            else {
                // Start numbers are compared trimmed and case-insensitively under the current
                // culture, so "12" and " 12" are reported as one duplicate key; null participants
                // and blank start numbers are ignored.
                List<string> duplicateStarts = current.Participants.Where(x => x != null && !string.IsNullOrWhiteSpace(x.StartNumber)).GroupBy(x => x.StartNumber.Trim(), StringComparer.CurrentCultureIgnoreCase).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
                if (duplicateStarts.Count > 0) issues.Add("Doppelte Startnummern: " + string.Join(", ", duplicateStarts.ToArray()));
                foreach (ParticipantResult p in current.Participants.Where(x => x != null)) {
                    string label = string.IsNullOrWhiteSpace(p.FullName) ? "Unbenannter Teilnehmer" : p.FullName;
                    if (string.IsNullOrWhiteSpace(p.FullName)) issues.Add(label + ": Vor- oder Nachname fehlt.");
                    if (scoring) {
                        // The number of series values must match SeriesCount exactly; a null list
                        // is reported here, and the next range check then skips it.
                        if (p.SeriesValues == null || p.SeriesValues.Count != current.SeriesCount) issues.Add(label + ": W-03.50 enthält nicht genau " + current.SeriesCount + " Serienwerte.");
                        // Highest possible value of one series, e.g. 10 shots at 10.9 per shot
                        // gives 109.
                        decimal seriesMaximum = current.ShotsPerSeries * current.MaxPerShot;
                        if (p.SeriesValues != null && p.SeriesValues.Any(v => v < 0m || v > seriesMaximum)) issues.Add(label + ": Serienwert außerhalb 0 bis " + seriesMaximum.ToString("0.##") + ".");
                        decimal calculated = current.SeriesCount * seriesMaximum;
                        // A positive OfficialMaximumResultSnapshot takes precedence; otherwise the
                        // limit is the calculated value, e.g. 6 series at 109 gives 654.
                        decimal limit = current.OfficialMaximumResultSnapshot > 0m ? current.OfficialMaximumResultSnapshot : calculated;
                        if (p.Total < 0m || p.Total > limit) issues.Add(label + ": Gesamtergebnis außerhalb 0 bis " + limit.ToString("0.##") + ".");
                    }
                    // This check runs whether or not scoring is complete: a flagged total
                    // correction needs a non-blank reason.
                    if (p.HasTotalCorrection && string.IsNullOrWhiteSpace(p.TotalCorrectionReason)) issues.Add(label + ": W-03.55.3 Korrekturgrund fehlt.");
                }
                // Participants are grouped by effective ranking class (case-insensitive), then by
                // equal Total; only groups with more than one member are kept as ties.
                var ties = current.Participants.Where(x => x != null).GroupBy(x => GetEffectiveRankingClass(x), StringComparer.CurrentCultureIgnoreCase).SelectMany(g => g.GroupBy(x => x.Total).Where(t => t.Count() > 1));
                // A tie counts as undecided if any member in it has neither an entered tie
                // distance nor a ManualPriority above 0; one such tie is enough to add the issue.
                if (ties.Count(t => t.Any(x => !x.TieDistanceEntered && !(x.ManualPriority > 0))) > 0) issues.Add("Mindestens ein Gleichstand ist in W-03.60/W-03.62 noch nicht nachvollziehbar entschieden.");
            }
            return issues;
        }
        void ShowW1805ClosureAudit() {
            // Values still held only in the form controls are copied into `current` first, so the
            // check sees the edited state.
            ReadControlsToCurrent();
            List<string> issues = W1805ClosureIssues();
            string message = issues.Count == 0 ? "Die Abschlussprüfung hat keine offenen Pflichtpunkte gefunden. Der Status wird auf 'Geprüft' gesetzt." : "Offene Punkte:\n\n- " + string.Join("\n- ", issues.ToArray());
            if (issues.Count == 0 && current != null) {
                // Revision becomes at least 2: a revision of 0 or 1 becomes 2, and 5 becomes 6.
                current.Status = "Geprüft"; current.ModifiedAt = DateTime.Now; current.Revision = Math.Max(1, current.Revision) + 1;
                // The record is matched by Id and replaced in place; if it is not stored yet, it
                // is appended before saving.
                int index = data.Competitions.FindIndex(x => x != null && x.Id == current.Id);
                if (index >= 0) data.Competitions[index] = current; else data.Competitions.Add(current);
                SaveData(); RefreshHistory(current.Id); RefreshParticipantViews();
            }
            // The message is shown in both cases; the icon is Information only when no issues were
            // found.
            W500Localization.ShowMessage(message, "6.1 Wettkampf vor Abschluss prüfen", MessageBoxButtons.OK, issues.Count == 0 ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
        }
        void ShowW1805CompletionHub() {
            // Each pair is a button label and the action it starts; the labels are passed to
            // ShowW1805Hub unchanged.
            ShowW1805Hub("6.0 Wettkampf abschließen und sichern", new[] {
                Tuple.Create("6.1 Wettkampf vor Abschluss prüfen", new EventHandler((a,b)=>ShowW1805ClosureAudit())),
                Tuple.Create("6.2 Wettkampf abschließen", new EventHandler((a,b)=>CompleteCompetition())),
                Tuple.Create("6.3 Sicherung erstellen", new EventHandler((a,b)=>BackupData())),
                Tuple.Create("6.4 Sicherung prüfen und einlesen", new EventHandler((a,b)=>RestoreData()))});
        }
        void ShowW1805MobileHub() {
            ShowW1805Hub("5.0 M-Daten, Import und Export", new[] {
                Tuple.Create("5.6 " + W2520LanText.T("Title"), new EventHandler((a,b)=>ShowW2520Lan())),
                Tuple.Create("5.1 M-Daten importieren (.smx)", new EventHandler((a,b)=>ImportMobileSmx(null,null,null))),
                Tuple.Create("5.2 Importierte M-Daten anzeigen", new EventHandler((a,b)=>ShowImportedMobileData())),
                Tuple.Create("5.3 Daten als CSV exportieren", new EventHandler((a,b)=>ExportCsv())),
                Tuple.Create("5.5 " + W2510FormatsText.T("Title"), new EventHandler((a,b)=>ShowW2510Formats())),
                Tuple.Create(W1101Text.T("PersonalExchange"), new EventHandler((a,b)=>ShowW2103ReturnExchange(false))),
                Tuple.Create("Wettkämpfe außerhalb", new EventHandler((a,b)=>ShowW1101ExternalCompetitions())),
                Tuple.Create("Leistungsentwicklung", new EventHandler((a,b)=>ShowW1101PersonalDevelopment()))});
        }
        void ShowW1805CatalogCenter() {
            ShowW1805Hub("4.0 Katalogzentrum", new[] {
                Tuple.Create("4.1 Verbände, Organisationen und Mitgliedschaften", new EventHandler((a,b)=>ShowW3MasterData())),
                Tuple.Create("4.2 Verbands- und Disziplinkatalog anzeigen", new EventHandler((a,b)=>ShowW1805CatalogBrowser())),
                Tuple.Create("4.3 Freie Disziplinen", new EventHandler((a,b)=>ShowCustomDisciplines())),
                Tuple.Create("4.4 Katalogergänzung importieren und prüfen", new EventHandler((a,b)=>ImportW1800CatalogContribution())),
                Tuple.Create("4.5 Katalogdaten prüfen", new EventHandler((a,b)=>ShowW1805CatalogAudit())),
                Tuple.Create("4.6 Freie Disziplinen austauschen", new EventHandler((a,b)=>ShowW6400DisciplineExchange())),
                Tuple.Create("4.7 " + W2103CatalogText.T("Import"), new EventHandler((a,b)=>ImportW2103SharedCatalog())),
                Tuple.Create("4.8 " + W2103CatalogText.T("Export"), new EventHandler((a,b)=>ExportW2103SharedCatalog()))});
        }
        void ShowW1805CatalogBrowser() {
            // The dialog is disposed when the using block ends, after the modal display returns.
            using (Form dialog = new Form()) {
                dialog.Text = "4.2 Verbands- und Disziplinkatalog anzeigen"; dialog.StartPosition = FormStartPosition.CenterParent; dialog.Size = new Size(1160, 720); dialog.MinimumSize = new Size(900, 560);
                DataGridView grid = NewGrid(); grid.Dock = DockStyle.Fill; grid.ReadOnly = true;
                grid.BorderStyle = BorderStyle.None; grid.AccessibleDescription = "W_NO_UNIFORM_FRAME";
                grid.Columns.Add("Federation", "Verband"); grid.Columns.Add("Weapon", "Waffenart"); grid.Columns.Add("Code", "Code"); grid.Columns.Add("Name", "Disziplin"); grid.Columns.Add("Distance", "Entfernung"); grid.Columns.Add("Series", "Serien"); grid.Columns.Add("Shots", "Schüsse je Serie"); grid.Columns.Add("Max", "Max. Ringwert je Schuss");
                // Rows are sorted by federation, weapon type and code, built up front and added in
                // one AddRange call; the maximum per shot is shown with at most two decimals.
                DataGridViewRow[] rows = disciplines.Values.OrderBy(x => x.Federation).ThenBy(x => x.WeaponType).ThenBy(x => x.Code).Select(p => { var row = new DataGridViewRow(); row.CreateCells(grid, p.Federation, p.WeaponType, p.Code, p.Name, p.Distance, p.SeriesCount, p.ShotsPerSeries, p.MaxPerShot.ToString("0.##")); return row; }).ToArray(); grid.Rows.AddRange(rows);
                dialog.Controls.Add(grid); W400ThemeManager.ShowDialogPrepared(dialog, this);
            }
        }
        /// <summary>
        /// Counts catalog profiles with missing fields or non-positive scoring values; the warning
        /// icon depends only on missing code, name or federation, not on incomplete scoring.
        /// </summary>
        void ShowW1805CatalogAudit() {
            int total = disciplines.Count;
            int missingCode = disciplines.Values.Count(x => string.IsNullOrWhiteSpace(x.Code));
            int missingName = disciplines.Values.Count(x => string.IsNullOrWhiteSpace(x.Name));
            int missingFederation = disciplines.Values.Count(x => string.IsNullOrWhiteSpace(x.Federation));
            int incompleteScoring = disciplines.Values.Count(x => x.SeriesCount <= 0 || x.ShotsPerSeries <= 0 || x.MaxPerShot <= 0);
            W500Localization.ShowMessage("Katalogprofile: " + total + "\nFehlender Verband: " + missingFederation + "\nFehlender Code: " + missingCode + "\nFehlender Name: " + missingName + "\nUnvollständige Wertungsangaben: " + incompleteScoring, "4.5 Katalogdaten prüfen", MessageBoxButtons.OK, missingCode + missingName + missingFederation > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }
        /// <summary>
        /// Delegates to ShowW2530AdministrationHub.
        /// </summary>
        void ShowW1805AdministrationHub() { ShowW2530AdministrationHub(); }
        /// <summary>
        /// Shows a modal two-column grid of buttons with a header row and a back row; a null
        /// actions array gives an empty hub.
        /// </summary>
        void ShowW1805Hub(string title, params Tuple<string,EventHandler>[] actions) {
            using (Form form = new Form()) {
                List<Tuple<string,EventHandler>> items = actions == null ? new List<Tuple<string,EventHandler>>() : actions.ToList();
                form.Text = W2530Navigation.Path(title); form.StartPosition = FormStartPosition.CenterParent; form.Size = new Size(1040, 700); form.MinimumSize = new Size(860, 600);
                // One row per two buttons, rounded up and at least one: 8 items give 4 rows, 5
                // give 3, 0 give 1.
                int rowsCount = Math.Max(1, (items.Count + 1) / 2);
                // The two extra rows are the header at row 0 and the back button after the last
                // button row.
                TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = rowsCount + 2, Padding = new Padding(18), AutoScroll = false };
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f)); panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
                // Header and back rows have fixed heights of 86 and 62 pixels; the button rows
                // share the remaining height equally.
                panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 86)); for (int i = 0; i < rowsCount; i++) panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / rowsCount)); panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 62));
                Label header = new Label { Text = W2530Navigation.Path(title), Dock = DockStyle.Fill, Height = 80, Font = new Font("Segoe UI", 13F, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(8), Tag = "NO_LOCALIZE;NO_NUMBER" };
                panel.Controls.Add(header, 0, 0); panel.SetColumnSpan(header, 2);
                // Buttons fill left then right before moving to the next row; only the first one
                // (row 1, column 0) gets true as the third argument. Navigation keys are
                // registered by exact label text or the "9.1 " and "4.3 " prefixes, so changing
                // these labels stops the registration.
                int row = 1, column = 0; foreach (var item in items) { Button button = W1805HubButton(item.Item1, (sender,e)=>item.Item2(sender,e), row == 1 && column == 0); panel.Controls.Add(button, column, row); if (item.Item1 == "Wettkämpfe außerhalb") W1101UiSettings.RegisterNavigation(button, "external"); if (item.Item1 == "Leistungsentwicklung") W1101UiSettings.RegisterNavigation(button, "development"); if (item.Item1.StartsWith("9.1 ", StringComparison.Ordinal)) W1101UiSettings.RegisterNavigation(button, "club-directory"); if (item.Item1.StartsWith("4.3 ", StringComparison.Ordinal)) W1101UiSettings.RegisterNavigation(button, "free-disciplines"); column++; if (column > 1) { column = 0; row++; } }
                // The back button spans both columns in the last row and only closes this hub.
                Button back = W1805HubButton("← Zurück", (a,b)=>form.Close(), false); panel.Controls.Add(back, 0, rowsCount + 1); panel.SetColumnSpan(back, 2); form.Controls.Add(panel); W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }
        void ShowCompetitionManagementDialog() {
            using (Form form = new Form()) {
                form.Text = "W-01.21 Gespeicherte Wettkämpfe verwalten"; form.StartPosition = FormStartPosition.CenterParent; form.Size = new Size(820, 520);
                ListBox list = new ListBox { Dock = DockStyle.Fill, Font = new Font("Segoe UI", 10F) };
                // Records are listed newest date first; the ListBox shows each record through its
                // ToString.
                foreach (CompetitionRecord record in data.Competitions.OrderByDescending(x => x.Date)) list.Items.Add(record);
                FlowLayoutPanel actions = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 62, FlowDirection = FlowDirection.RightToLeft };
                Button close = MakeButton("Schließen", (a,b)=>form.Close(), false);
                Button delete = MakeButton("Ausgewählten Wettkampf endgültig löschen", null, false); delete.BackColor = Color.FromArgb(254,226,226); delete.ForeColor = Color.FromArgb(153,27,27);
                // Deletion needs a selection and a confirmed prompt that shows the number of
                // participants. All records with the selected Id are removed and saved. If the
                // deleted record was the open one, a new competition is started before the history
                // is refreshed.
                delete.Click += delegate { CompetitionRecord selected = list.SelectedItem as CompetitionRecord; if (selected == null) return; if (!W343DeletionSafety.Confirm(form, "Wettkampf endgültig löschen", selected.ToString(), "Abhängige Teilnehmer und Ergebnisse: " + (selected.Participants == null ? 0 : selected.Participants.Count))) return; bool current = this.current != null && this.current.Id == selected.Id; data.Competitions.RemoveAll(x => x != null && x.Id == selected.Id); SaveData(); if (current) NewCompetition(false); RefreshHistory(this.current == null ? "" : this.current.Id); list.Items.Remove(selected); };
                // With right-to-left flow, the close button, added first, ends up at the right
                // edge.
                actions.Controls.Add(close); actions.Controls.Add(delete); form.Controls.Add(list); form.Controls.Add(actions); W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }

        /// <summary>
        /// Stages a return package on the started LAN session; if a received package is pending, it
        /// must have been imported and its sender Id must equal this package's recipient Id,
        /// otherwise an IOException is thrown.
        /// </summary>
        void W2520StageReturn(SmxJsonNode package) {
            if (w2520Lan == null) throw new IOException(W2520LanText.T("StartFirst"));
            string recipient = SmxString(package.Get("Recipient"), "Id");
            if (w2520Pending != null) { if (!w2520Imported) throw new IOException(W2520LanText.T("ReviewFirst")); SmxJsonNode pendingPackage = SmxJsonParser.Parse(w2520Pending.Payload); string sender = SmxString(pendingPackage.Get("Sender"), "Id"); if (sender != recipient) throw new IOException(W2520LanText.T("SameShooter")); }
            // Staging comes before the commit, so if Stage throws, the pending package and its
            // imported flag stay unchanged.
            w2520Lan.Stage(package.ToCompactJson(false));
            // The pending package is committed by its Id, remembered as the last one, and cleared
            // so the next return needs a new import.
            if (w2520Pending != null) { w2520Lan.Commit(w2520Pending.Id); w2520LastId = w2520Pending.Id; w2520Pending = null; w2520Imported = false; }
            if (w2520Status != null) w2520Status.Text = W2520LanText.T("Ready");
        }
    }
}
