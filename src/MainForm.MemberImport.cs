/*
 * Imports members from an XLSX, CSV or JSON file into the loaded data, and builds the sheet lists
 * used to export either all members or the current competition. An import reads the file into
 * rows, builds a plan against the current data, and stops on any plan error. Otherwise it shows a
 * review dialog whose ticks are written back into each change's Apply flag, then asks for consent.
 * It then re-checks generation and fingerprint before and after writing a backup, and finally
 * applies, logs, normalizes and saves. If saving fails before commit, the clone taken before
 * review is handed to recovery.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
        public partial class MainForm
        {
            /// <summary>
            /// Returns true only when the dialog closes with OK via the Apply button. While it is
            /// open, every change in plan.Changes has its Apply flag rewritten from the checkboxes,
            /// so the caller applies exactly what was ticked. The original data is read only to
            /// fill the Before column.
            /// </summary>
            private static bool F2510Review(IWin32Window owner, AppData original, W2510MemberPlan plan)
            {
                using (var f = new Form { Text = F2510("Preview"), StartPosition = FormStartPosition.CenterParent, Size = new Size(1150, 800), MinimumSize = new Size(800, 580), Font = new Font("Segoe UI", 10), Tag = "NO_LOCALIZE" })
                {
                    var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4, Padding = new Padding(12) };
                    // The rule text gets a fixed 86 pixels and the buttons 60; the change grid and
                    // the diff grid split the remaining height 55 to 45.
                    layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 86)); layout.RowStyles.Add(new RowStyle(SizeType.Percent, 55)); layout.RowStyles.Add(new RowStyle(SizeType.Percent, 45)); layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 60));
                    var text = new TextBox { Text = F2510("BlankRule"), Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };
                    var grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, Tag = "NO_LOCALIZE" };
                    grid.Columns.Add(new DataGridViewCheckBoxColumn { Name = "apply", HeaderText = F2510("Use"), FillWeight = 14 });
                    grid.Columns.Add("row", F2510("Row")); grid.Columns.Add("name", F2510("Name")); grid.Columns.Add("club", F2510("Club")); grid.Columns.Add("status", F2510("Status"));
                    grid.Columns[1].FillWeight = 12; grid.Columns[4].FillWeight = 80;
                    // Skip(1) leaves only the checkbox column editable.
                    foreach (DataGridViewColumn c in grid.Columns.Cast<DataGridViewColumn>().Skip(1)) c.ReadOnly = true;
                    foreach (var change in plan.Changes)
                    {
                        // Status is Same when nothing differs, New when no existing member matched
                        // (empty ExistingId), and Conflict otherwise. FirstName and LastName are
                        // read by direct indexing, so both keys must be present; Club falls back
                        // to an empty string.
                        int idx = grid.Rows.Add(change.Apply, change.Input.Number, change.Input.Fields["FirstName"] + " " + change.Input.Fields["LastName"], change.Input.Fields.ContainsKey("Club") ? change.Input.Fields["Club"] : "", F2510(change.Same ? "Same" : (change.ExistingId == "" ? "New" : "Conflict")));
                        // The Tag ties each grid row to its change, so update and showDiff can
                        // read it back from the row.
                        grid.Rows[idx].Tag = change;
                        // Rows with no difference get a locked checkbox; update also forces their
                        // Apply to false whatever the cell holds.
                        if (change.Same) grid.Rows[idx].Cells[0].ReadOnly = true;
                    }
                    var diff = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, Tag = "NO_LOCALIZE" };
                    diff.Columns.Add("field", F2510("Field")); diff.Columns.Add("before", F2510("Before")); diff.Columns.Add("after", F2510("After"));
                    // Rebuilds the lower grid for the selected row. It lists only non-empty input
                    // fields other than Id, so blank inputs never appear as changes, and pairs
                    // each one with the old value from the clone.
                    Action showDiff = () =>
                    {
                        diff.Rows.Clear();
                        if (grid.CurrentRow == null) return;
                        var change = (W2510MemberChange)grid.CurrentRow.Tag;
                        var before = original.Members.SingleOrDefault(x => x.Id == change.ExistingId);
                        // For a new member there is no match, so an empty dictionary leaves every
                        // Before cell blank.
                        var old = before == null ? new Dictionary<string, string>() : W2510FormatsCore.MemberFields(before);
                        foreach (var kv in change.Input.Fields.Where(x => x.Key != "Id" && x.Value != ""))
                        {
                            string b;
                            // TryGetValue leaves b null when the old member lacks the field, and
                            // the ?? below shows that as blank.
                            old.TryGetValue(kv.Key, out b);
                            diff.Rows.Add(F2510(kv.Key), b ?? "", kv.Value);
                        }
                    };
                    grid.SelectionChanged += (o, e) => showDiff();
                    var bottom = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
                    var summary = new Label { AutoSize = true, Margin = new Padding(10, 14, 10, 0), Tag = "NO_LOCALIZE" };
                    var cancel = F2510Button("Cancel", (o, e) => { f.DialogResult = DialogResult.Cancel; });
                    // EndEdit finishes a pending cell edit before the dialog closes with OK.
                    var apply = F2510Button("Apply", (o, e) => { grid.EndEdit(); f.DialogResult = DialogResult.OK; });
                    Action update = () =>
                    {
                        // Copies the ticks back into the plan. Equals(value, true) treats an unset
                        // or null cell as not ticked.
                        foreach (DataGridViewRow row in grid.Rows) { var c = (W2510MemberChange)row.Tag; c.Apply = !c.Same && Equals(row.Cells[0].Value, true); }
                        // Counts ticked new members (n) and ticked updates (a). With 10 changes, 3
                        // ticked new and 2 ticked conflicts, the summary shows 3, 2 and 5; the
                        // last figure covers Same rows and unticked rows.
                        int n = plan.Changes.Count(x => x.Apply && !x.Same && x.ExistingId == "");
                        int a = plan.Changes.Count(x => x.Apply && !x.Same && x.ExistingId != "");
                        summary.Text = string.Format(CultureInfo.CurrentCulture, F2510("Summary"), n, a, plan.Changes.Count - n - a);
                        // Apply stays disabled until at least one new member or update is ticked.
                        apply.Enabled = n + a > 0;
                    };
                    // Commits a checkbox click at once, so CellValueChanged and update run
                    // immediately instead of when the cell loses focus.
                    grid.CurrentCellDirtyStateChanged += (o, e) => { if (grid.IsCurrentCellDirty) grid.CommitEdit(DataGridViewDataErrorContexts.Commit); };
                    grid.CellValueChanged += (o, e) => update();
                    bottom.Controls.Add(cancel); bottom.Controls.Add(apply); bottom.Controls.Add(summary);
                    layout.Controls.Add(text, 0, 0); layout.Controls.Add(grid, 0, 1); layout.Controls.Add(diff, 0, 2); layout.Controls.Add(bottom, 0, 3);
                    f.Controls.Add(layout); f.CancelButton = cancel;
                    // The initial call sets every Apply flag from the initial cell values and
                    // fills the diff before the dialog is shown.
                    update(); showDiff();
                    W400ThemeManager.ApplyNow(f);
                    return f.ShowDialog(owner) == DialogResult.OK;
                }
            }
            /// <summary>
            /// Returns true once the data has been saved, even if the later refresh fails. It
            /// returns false on any cancel, on plan errors, and on any exception, whose message is
            /// shown in an error box.
            /// </summary>
            private bool ImportW2510Members()
            {
                try
                {
                    // The generation is captured before any dialog, so a save made elsewhere while
                    // the user is choosing and reviewing shows up later as a mismatch.
                    W2500Authority(true); long generation = w6100LoadedGeneration;
                    using (var ofd = new OpenFileDialog { Title = F2510("Import"), Filter = "XLSX (*.xlsx)|*.xlsx|CSV UTF-8 (*.csv)|*.csv|W-MEMBERS-1 (*.json)|*.json", CheckFileExists = true })
                    {
                        if (ofd.ShowDialog(this) != DialogResult.OK) return false;
                        // The extension alone selects the reader; a name typed with another
                        // extension reaches the throw below.
                        var ext = Path.GetExtension(ofd.FileName).ToLowerInvariant();
                        List<W2510ImportRow> rows;
                        if (ext == ".json") rows = W2510FormatsCore.ReadMembersJson(ofd.FileName);
                        else
                        {
                            W2510Table table; Dictionary<string, int> map;
                            // A null choice means the user cancelled, which ends the import
                            // without changes.
                            if (ext == ".xlsx") { string sheet = F2510Choose(this, F2510("Sheet"), W2510FormatsCore.SheetNames(ofd.FileName)); if (sheet == null) return false; table = W2510FormatsCore.ReadXlsx(ofd.FileName, sheet); }
                            else if (ext == ".csv") { string d = F2510Choose(this, F2510("Delimiter"), new[] { ";", ",", "TAB" }); if (d == null) return false; table = W2510FormatsCore.ReadCsv(ofd.FileName, d == "TAB" ? '\t' : d[0]); }
                            else throw new InvalidDataException(F2510("JsonSchema"));
                            // A null map means the mapping dialog was cancelled.
                            map = F2510Map(this, table); if (map == null) return false; rows = W2510FormatsCore.Map(table, map);
                        }
                        var plan = W2510FormatsCore.Plan(data, rows);
                        // Any plan error stops the import before review, and all errors are shown
                        // joined by newlines.
                        if (plan.Errors.Count > 0) { ShowTextPreview(F2510("Preview"), string.Join(Environment.NewLine, plan.Errors)); return false; }
                        // The clone serves two roles: the review dialog reads old values from it,
                        // and recovery restores from it if writing fails.
                        AppData original = W6100MultiUser.CloneForTransaction(data);
                        if (!F2510Review(this, original, plan)) return false;
                        // Button2 makes No the default, so pressing Enter does not confirm.
                        if (MessageBox.Show(this, F2510("Consent"), F2510("Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return false;
                        W2500Authority(true);
                        // The data must still match both the generation and the fingerprint the
                        // plan was built from; otherwise the throw reaches the outer catch and
                        // nothing is written.
                        if (w6100LoadedGeneration != generation || W2510FormatsCore.Fingerprint(data) != plan.Fingerprint)
                            throw new InvalidOperationException(F2510("Changed"));
                        string backups = W1703DataSeparation.ValidateLocalCStoragePolicy(Path.Combine(dataDirectory, "Import-Sicherungen"), F2510("Import"));
                        Directory.CreateDirectory(backups);
                        // A millisecond timestamp plus eight characters of a new GUID keeps two
                        // backups written close together from sharing a name.
                        string backup = Path.Combine(backups, "VOR-FORMAT-IMPORT-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".xml");
                        string verification = W6100DataSafety.SaveVerifiedFullBackup(data, backup);
                        // Writes the verification string returned by the backup call, two spaces
                        // and the backup file name, UTF-8 without BOM.
                        File.WriteAllText(backup + ".sha256.txt", verification + "  " + Path.GetFileName(backup) + Environment.NewLine, new UTF8Encoding(false));
                        W2500Authority(true);
                        // Checked again because writing the backup takes time, during which the
                        // stored data could change.
                        if (w6100LoadedGeneration != generation || W2510FormatsCore.Fingerprint(data) != plan.Fingerprint)
                            throw new InvalidOperationException(F2510("Changed"));
                        bool committed = false;
                        // Remembers the current competition's Id so the selection can be rebound
                        // to the object held in data after normalization.
                        string currentId = current == null ? "" : current.Id;
                        try
                        {
                            W2510FormatsCore.Apply(data, plan);
                            // These counts use the same rules as the review summary; skipped
                            // covers unticked changes as well as Same ones.
                            data.ImportLogs.Add(new ImportLogRecord { SourceSystem = "W-Formate", SourceFile = Path.GetFileName(ofd.FileName), ImportType = "W-MEMBERS-1", NewRecords = plan.Changes.Count(x => x.Apply && !x.Same && x.ExistingId == ""), UpdatedRecords = plan.Changes.Count(x => x.Apply && !x.Same && x.ExistingId != ""), SkippedRecords = plan.Changes.Count(x => !x.Apply || x.Same), Details = backup });
                            NormalizeLoadedData(data);
                            // Storing the new known generation keeps later checks from treating
                            // this save as an outside change.
                            W6100MultiUser.SaveAuthoritativeData(data, generation); committed = true; w6100LoadedGeneration = W6100MultiUser.KnownGeneration;
                        }
                        catch (Exception writeError)
                        {
                            // Once the save has gone through, a later error only produces a
                            // warning and the import still counts as done; no recovery runs.
                            if (committed) { MessageBox.Show(this, F2510("Done") + Environment.NewLine + backup + Environment.NewLine + writeError.Message, F2510("Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning); return true; }
                            // Before commit, the clone is used to recover, and the recovery
                            // summary is appended to the thrown message that the outer catch
                            // displays.
                            string recoverySummary = RecoverFailedDataMutation(original, writeError, "W-MEMBERS-1"); throw new InvalidOperationException(writeError.Message + recoverySummary, writeError);
                        }
                        try
                        {
                            // Keeps the old object if no competition with that Id remains.
                            if (currentId != "") current = data.Competitions.FirstOrDefault(x => x != null && x.Id == currentId) ?? current;
                            CreateAutomaticSnapshot(); W2500LocalState.Track(W2500Xml(data), W2500LocalState.LoadSettings()); RefreshClubCombos(); UpdateStatus(F2510("Done")); MessageBox.Show(this, F2510("Done") + Environment.NewLine + backup, F2510("Title"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        catch (Exception refreshError)
                        {
                            // Refresh errors only warn, since the import has already been saved.
                            MessageBox.Show(this, F2510("Done") + Environment.NewLine + backup + Environment.NewLine + refreshError.Message, F2510("Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        return true;
                    }
                }
                catch (Exception ex) { MessageBox.Show(this, ex.Message, F2510("Title"), MessageBoxButtons.OK, MessageBoxIcon.Error); return false; }
            }
            /// <summary>
            /// With members true, returns a members sheet and a notes sheet. Otherwise it returns
            /// ranking, series, competition and notes sheets for the current competition, and
            /// throws when there is no current competition or it has no participants.
            /// </summary>
            private List<W2510Sheet> F2510Sheets(bool members)
            {
                var sheets = new List<W2510Sheet>();
                if (members)
                {
                    var s = new W2510Sheet { Name = F2510("Members"), Headers = W2510FormatsCore.Fields.Select(F2510).ToArray(), Widths = new double[] { 35, 19, 23, 16, 27, 18, 18, 21, 14, 29, 23, 14, 45 } };
                    // Null members are skipped, and rows are sorted by last name, then first name.
                    foreach (var member in data.Members.Where(x => x != null).OrderBy(x => x.LastName).ThenBy(x => x.FirstName))
                    {
                        var values = W2510FormatsCore.MemberFields(member);
                        // values is indexed directly, so MemberFields must supply every key listed
                        // in Fields.
                        s.Rows.Add(W2510FormatsCore.Fields.Select(x => (object)values[x]).ToArray());
                    }
                    sheets.Add(s);
                }
                else
                {
                    if (current == null || current.Participants.Count == 0) throw new InvalidOperationException(F2510("NoRows"));
                    var ranking = new W2510Sheet { Name = F2510("Ranking"), Headers = new[] { "Place", "StartNumber", "Name", "Club", "ValueClass", "Series", "Total", "Decision", "Id" }.Select(F2510).ToArray(), Widths = new double[] { 10, 17, 29, 27, 25, 40, 16, 30, 35 } };
                    foreach (var r in BuildRanking()) ranking.Rows.Add(new object[] { r.Place, r.StartNumber ?? "", r.Name ?? "", r.Club ?? "", W500Localization.T(r.ValueClass), W500Localization.ProgramText(r.Series), r.Total, W500Localization.ProgramText(r.Decision), r.ParticipantId ?? "" });
                    sheets.Add(ranking);
                    var series = new W2510Sheet { Name = F2510("Series"), Headers = new[] { "Id", "StartNumber", "Name", "SeriesNumber", "Total", "Correction", "Note" }.Select(F2510).ToArray(), Widths = new double[] { 35, 18, 30, 18, 16, 18, 45 } };
                    // Writes one row per series value, numbered from 1, and treats null
                    // SeriesValues as empty. The correction is shown only when set, formatted
                    // "0.##", so 97.5 gives "97.5" and 98 gives "98".
                    foreach (var p in current.Participants) for (int i = 0; i < (p.SeriesValues ?? new List<decimal>()).Count; i++) series.Rows.Add(new object[] { p.Id ?? "", p.StartNumber ?? "", p.FullName, i + 1, p.SeriesValues[i], p.HasTotalCorrection ? p.CorrectedTotal.ToString("0.##", CultureInfo.InvariantCulture) : "", p.TotalCorrectionReason ?? "" });
                    sheets.Add(series);
                    var comp = new W2510Sheet { Name = F2510("Competition"), Headers = new[] { F2510("Field"), F2510("After") }, Widths = new double[] { 30, 75 } };
                    comp.Rows.Add(new object[] { F2510("Name"), current.Name ?? "" }); comp.Rows.Add(new object[] { F2510("DateLabel"), current.Date }); comp.Rows.Add(new object[] { F2510("Club"), current.HostClub ?? "" }); comp.Rows.Add(new object[] { W500Localization.T("Disziplin"), current.DisciplineCode + " – " + current.DisciplineName }); comp.Rows.Add(new object[] { W500Localization.T("Regelversion"), current.RuleVersion ?? "" });
                    sheets.Add(comp);
                }
                // Both export modes end with this notes sheet; the demo row is added only when
                // IsDemo is true.
                var notes = new W2510Sheet { Name = F2510("Notes"), Headers = new[] { F2510("Field"), F2510("After") }, Widths = new double[] { 26, 95 } };
                notes.Rows.Add(new object[] { "Version", "SSV-W-2.0.0-R1-ID2533" }); notes.Rows.Add(new object[] { F2510("DateLabel"), DateTime.Now }); notes.Rows.Add(new object[] { F2510("Notes"), F2510("Help") });
                if (W6320DemoOutput.IsDemo) notes.Rows.Add(new object[] { "DEMO", F2510("Demo") });
                sheets.Add(notes); return sheets;
            }
        }
}
