/*
 * Keeps the club directory in the data store complete and lets the user edit it, attach logos and
 * import club lists. W31ClubDirectoryTools reduces names to search keys, and these keys decide
 * what counts as the same club. It also derives hash Ids from those keys, fills missing fields and
 * maps each club Id to a PNG in the Vereinslogos folder. The form shows the directory in a
 * name-sorted grid whose rows carry their records. Saving rebuilds the whole list from the grid.
 * The dirty flag is set by any cell change and cleared by loading, saving or blocking. The logo
 * actions, the import and the closing prompt all check that flag, because they work on stored
 * records rather than on grid edits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    /// <summary>Club directory helpers: defaults, search keys and the club logos kept in the data folder.</summary>
    internal static class W31ClubDirectoryTools
    {
        /// <summary>
        /// Lower case, umlauts spelled out, accents dropped and runs of white space made one space,
        /// so "Schützen-Gilde  Köln" and "schuetzen-gilde koeln" meet.
        /// </summary>
        internal static string SearchKey(string value)
        {
            // Umlauts and ß are spelled out before normalizing; otherwise FormD would split ä into
            // a plus a mark and keep only "a". ToLowerInvariant runs first, so "Ö" also becomes
            // "oe": "Köln" becomes "koeln".
            string text = (value ?? "").Trim().ToLowerInvariant().Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue").Replace("ß", "ss");
            // FormD splits other accented letters into a base letter and non-spacing marks, and
            // the marks are dropped: "é" becomes "e".
            text = new string(text.Normalize(NormalizationForm.FormD).Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray());
            // Trim already removed the ends, so only inner runs of spaces, tabs or line breaks
            // remain, and each becomes one space.
            return Regex.Replace(text, @"\s+", " ");
        }

        /// <summary>The Id a club gets from its name, so filling defaults twice gives the same data.</summary>
        internal static string StableId(string name)
        {
            // The Id is "club-" plus the first 24 hex digits, in lower case, of the SHA-256 of the
            // UTF-8 search key. Names with equal keys, such as "Köln" and "KOELN", get equal Ids.
            using (var sha = SHA256.Create()) return "club-" + BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(SearchKey(name)))).Replace("-", "").Substring(0, 24).ToLowerInvariant();
        }

        /// <summary>
        /// Drops empty entries, fills missing Ids and texts, and gives every club name the data knows
        /// (AppData.Clubs) an active directory entry, so it can be invited and its logo found.
        /// </summary>
        internal static void EnsureDefaults(AppData data)
        {
            // A null store is ignored.
            if (data == null) return;
            if (data.ClubDirectory == null) data.ClubDirectory = new List<ClubDirectoryRecord>();
            // Null entries are removed before the loop reads their properties.
            data.ClubDirectory.RemoveAll(x => x == null);
            foreach (ClubDirectoryRecord club in data.ClubDirectory)
            {
                // The name is trimmed here and stays trimmed in the record.
                club.Name = (club.Name ?? "").Trim();
                // Only blank Ids are replaced, so existing Ids, including the Guid Ids SaveGrid
                // gives new rows, are kept.
                if (string.IsNullOrWhiteSpace(club.Id)) club.Id = StableId(club.Name);
                club.City = club.City ?? ""; club.Federation = club.Federation ?? ""; club.Email = club.Email ?? ""; club.ContactName = club.ContactName ?? ""; club.ContactEmail = club.ContactEmail ?? "";
                // "E-Mail" is the same default dispatch that SaveGrid uses for an empty cell.
                if (string.IsNullOrWhiteSpace(club.PreferredDispatch)) club.PreferredDispatch = "E-Mail";
            }
            // Matching uses search keys, so "Schützen Köln" in Clubs and "schuetzen koeln" in the
            // directory count as one club. A name listed twice in Clubs is added once, because the
            // second pass finds the first entry.
            foreach (string name in (data.Clubs ?? new List<string>()).Where(x => !string.IsNullOrWhiteSpace(x)))
                if (!data.ClubDirectory.Any(x => SearchKey(x.Name) == SearchKey(name)))
                    data.ClubDirectory.Add(new ClubDirectoryRecord { Id = StableId(name), Name = name.Trim(), City = "", Federation = "", Email = "", ContactName = "", ContactEmail = "", PreferredDispatch = "E-Mail", Active = true });
        }

        /// <summary>
        /// club must not be null; ImageFromRecord and ChangeLogo check this before calling.
        /// </summary>
        internal static string LogoPath(ClubDirectoryRecord club)
        {
            // Only ASCII letters, digits, _ and - are kept as the file name. An Id made only of
            // other characters gives the bare name ".png".
            string id = Regex.Replace(club.Id ?? "", "[^A-Za-z0-9_-]", "");
            // The folder sits under W1703DataSeparation.DataRoot for the edition's data subfolder,
            // and the extension is always .png.
            return Path.Combine(W1703DataSeparation.DataRoot(W1703EditionConfig.DataSubfolder), "Vereinslogos", id + ".png");
        }

        /// <summary>The club's logo as a new bitmap the caller disposes, or null when there is none or it cannot be read.</summary>
        internal static Image ImageFromRecord(ClubDirectoryRecord club)
        {
            // A missing club or blank Id returns null without touching the disk.
            if (club == null || string.IsNullOrWhiteSpace(club.Id)) return null;
            try
            {
                string path = LogoPath(club);
                if (!File.Exists(path)) return null;
                // The file is read fully into memory and copied into a new Bitmap, so no file
                // handle stays open; ChangeLogo can replace or delete the logo while a copy is
                // shown. The copy also stays valid after the stream closes.
                using (var stream = new MemoryStream(File.ReadAllBytes(path))) using (Image image = Image.FromStream(stream)) return new Bitmap(image);
            }
            catch { return null; }
        }
    }

    /// <summary>
    /// Club directory (9.1): edit the clubs, choose their logos and import a club list. The import
    /// is planned against a fresh snapshot of the stored data, reviewed in W2510ClubImportUi and
    /// stored through the commit delegate; edits are stored through the save delegate.
    /// </summary>
    internal sealed class W31ClubDirectoryForm : Form
    {
        /// <summary>
        /// The labels match W2510ClubImportPlan.Fields by index, and those Fields become the column
        /// names. They must therefore supply, in this order, the names Cell reads in SaveGrid
        /// ("Name", "City" and so on).
        /// </summary>
        static readonly string[] Labels = { "Verein", "Ort", "Verband", "E-Mail", "Ansprechpartner", "Kontakt-E-Mail", "Versandart" };
        /// <summary>
        /// The live store; SaveGrid swaps its ClubDirectory list.
        /// </summary>
        readonly AppData data;
        readonly Action save;
        /// <summary>
        /// The import plans against this fresh snapshot, not against data.
        /// </summary>
        readonly Func<AppData> loadSnapshot;
        /// <summary>
        /// Writes an approved plan and returns the receipt text shown to the user.
        /// </summary>
        readonly Func<W2510ClubImportPlan, string> commit;
        readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToDeleteRows = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        readonly Label status = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
        /// <summary>
        /// The buttons that change data, which BlockFurtherEditing disables together.
        /// </summary>
        readonly List<Button> writers = new List<Button>();
        bool blocked, dirty;

        internal W31ClubDirectoryForm(AppData data, Action save, bool readOnly, Func<AppData> loadSnapshot, Func<W2510ClubImportPlan, string> commit)
        {
            this.data = data; this.save = save; this.loadSnapshot = loadSnapshot; this.commit = commit;
            Text = "Vereinsverzeichnis"; StartPosition = FormStartPosition.CenterParent; Size = new Size(1180, 680); MinimumSize = new Size(860, 500);
            for (int i = 0; i < Labels.Length; i++) grid.Columns.Add(W2510ClubImportPlan.Fields[i], Labels[i]);
            grid.Columns.Add(new DataGridViewCheckBoxColumn { Name = "Active", HeaderText = "Aktiv", FillWeight = 40 });
            // A checkbox click only marks its cell as dirty until the cell is left. Committing at
            // once raises CellValueChanged immediately, so dirty is set even if the user then
            // clicks a button.
            grid.CurrentCellDirtyStateChanged += delegate { if (grid.IsCurrentCellDirty) grid.CommitEdit(DataGridViewDataErrorContexts.Commit); };
            // LoadGrid resets the flag after filling, so changes raised while loading do not
            // count.
            grid.CellValueChanged += delegate { dirty = true; };
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, Padding = new Padding(10) };
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 30)); layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 52));
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
            // The flow runs right to left, so the first button added sits at the right edge and
            // "Logo wählen …" ends up leftmost. Only the close button is not a writer.
            buttons.Controls.Add(MakeButton("Schließen", false, delegate { Close(); }));
            buttons.Controls.Add(MakeButton("Speichern", true, delegate { SaveGrid(); }));
            buttons.Controls.Add(MakeButton("Vereinsliste importieren …", true, delegate { ImportList(); }));
            buttons.Controls.Add(MakeButton("Logo entfernen", true, delegate { ChangeLogo(false); }));
            buttons.Controls.Add(MakeButton("Logo wählen …", true, delegate { ChangeLogo(true); }));
            layout.Controls.Add(grid, 0, 0); layout.Controls.Add(status, 0, 1); layout.Controls.Add(buttons, 0, 2);
            Controls.Add(layout);
            // The grid does not allow deleting rows; a club is retired by clearing its Active box.
            status.Text = "Vereine werden nicht gelöscht: nicht mehr benötigte Einträge bitte auf „nicht aktiv“ setzen.";
            LoadGrid();
            // The grid is filled first, so read-only data can still be viewed.
            if (readOnly) BlockFurtherEditing();
            // The prompt appears only for unsaved, unblocked edits, and No is the default button.
            // Yes closes without writing anything, because grid edits reach data only through
            // SaveGrid.
            FormClosing += (s, e) => { if (dirty && !blocked && MessageBox.Show(this, "Ungespeicherte Änderungen verwerfen?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) e.Cancel = true; };
        }

        Button MakeButton(string text, bool writes, EventHandler click)
        {
            var button = new Button { Text = text, AutoSize = true, MinimumSize = new Size(120, 36), Margin = new Padding(6) };
            button.Click += click;
            if (writes) writers.Add(button);
            return button;
        }

        /// <summary>Stops every further change in this dialog (read-only data or a blocked write).</summary>
        internal void BlockFurtherEditing()
        {
            // Clearing dirty stops the closing prompt, and turning off AllowUserToAddRows removes
            // the empty new row.
            blocked = true; dirty = false; grid.ReadOnly = true; grid.AllowUserToAddRows = false;
            foreach (Button button in writers) button.Enabled = false;
            status.Text = "Änderungen sind in diesem Fenster gesperrt.";
        }

        void LoadGrid()
        {
            // The empty new row is offered only while editing is allowed; a null directory shows
            // an empty grid.
            grid.Rows.Clear(); grid.AllowUserToAddRows = !blocked;
            // The sort affects only the display. SaveGrid stores rows in grid order, so a save
            // also leaves the stored list in this order.
            foreach (ClubDirectoryRecord club in (data.ClubDirectory ?? new List<ClubDirectoryRecord>()).Where(x => x != null).OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase))
            {
                int index = grid.Rows.Add(club.Name, club.City, club.Federation, club.Email, club.ContactName, club.ContactEmail, club.PreferredDispatch, club.Active);
                // The Tag lets SaveGrid keep the record's Id and lets ChangeLogo find its logo.
                // Rows the user adds have no Tag.
                grid.Rows[index].Tag = club;
            }
            dirty = false;
        }

        /// <summary>
        /// Convert.ToString turns a null cell value into "", so an empty cell reads as "".
        /// </summary>
        static string Cell(DataGridViewRow row, string column) { return Convert.ToString(row.Cells[column].Value, CultureInfo.InvariantCulture).Trim(); }

        /// <summary>Writes the grid as a new directory list; a failed save puts the old list back.</summary>
        void SaveGrid()
        {
            // Commits the cell being edited, so its text is included.
            grid.EndEdit();
            var list = new List<ClubDirectoryRecord>();
            foreach (DataGridViewRow row in grid.Rows)
            {
                // The new-row placeholder and rows with an empty name are skipped, so a club whose
                // name is cleared drops out of the saved list.
                if (row.IsNewRow || Cell(row, "Name") == "") continue;
                var old = row.Tag as ClubDirectoryRecord;
                // Each row is checked only against rows already collected. The first duplicate,
                // such as "Köln SV" beside "koeln sv", cancels the whole save and leaves data
                // unchanged.
                if (list.Any(x => W31ClubDirectoryTools.SearchKey(x.Name) == W31ClubDirectoryTools.SearchKey(Cell(row, "Name")))) { MessageBox.Show(this, "Der Verein „" + Cell(row, "Name") + "“ ist doppelt eingetragen.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
                // A tagged row keeps its record's Id, and a new row gets a 32-digit Guid Id. A new
                // row whose box was never touched (null) counts as active; existing rows always
                // hold a bool.
                list.Add(new ClubDirectoryRecord { Id = old != null && !string.IsNullOrWhiteSpace(old.Id) ? old.Id : Guid.NewGuid().ToString("N"), Name = Cell(row, "Name"), City = Cell(row, "City"), Federation = Cell(row, "Federation"), Email = Cell(row, "Email"), ContactName = Cell(row, "ContactName"), ContactEmail = Cell(row, "ContactEmail"), PreferredDispatch = Cell(row, "PreferredDispatch") == "" ? "E-Mail" : Cell(row, "PreferredDispatch"), Active = Equals(row.Cells["Active"].Value, true) || (old == null && row.Cells["Active"].Value == null) });
            }
            // The old list is kept so a failed save can restore it.
            List<ClubDirectoryRecord> previous = data.ClubDirectory;
            data.ClubDirectory = list;
            // On success, LoadGrid re-tags the rows with the new records and clears dirty. On
            // failure the grid keeps the user's edits and stays dirty.
            try { save(); LoadGrid(); status.Text = "Gespeichert: " + list.Count + " Vereine."; }
            catch (Exception ex) { data.ClubDirectory = previous; MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        void ChangeLogo(bool choose)
        {
            // Rows the user added have no record, so they cannot take a logo until they are saved.
            var club = grid.CurrentRow == null ? null : grid.CurrentRow.Tag as ClubDirectoryRecord;
            if (club == null || dirty) { MessageBox.Show(this, "Bitte zuerst speichern und dann einen Verein auswählen.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            try
            {
                string path = W31ClubDirectoryTools.LogoPath(club);
                // The status reports removal even when no file existed.
                if (!choose) { if (File.Exists(path)) File.Delete(path); status.Text = "Logo entfernt: " + club.Name; return; }
                using (var dialog = new OpenFileDialog { Filter = "Bilder (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif" })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK) return;
                    // Creates the Vereinslogos folder on first use.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // Any readable format from the filter is re-encoded as PNG and overwrites the
                    // club's existing logo.
                    using (var stream = new MemoryStream(File.ReadAllBytes(dialog.FileName))) using (Image image = Image.FromStream(stream)) image.Save(path, ImageFormat.Png);
                    status.Text = "Logo gespeichert: " + club.Name;
                }
            }
            catch (Exception ex) { MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// Reads the first sheet of an XLSX or a CSV whose delimiter is the most frequent of ; , and
        /// tab in its first line, then plans, reviews and commits the import.
        /// </summary>
        void ImportList()
        {
            // The import plans against stored data and ends by refilling the grid, which would
            // discard unsaved edits.
            if (dirty) { MessageBox.Show(this, "Bitte zuerst die Änderungen speichern.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            using (var dialog = new OpenFileDialog { Filter = "Vereinsliste (*.xlsx;*.csv)|*.xlsx;*.csv" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    W2510Table table;
                    // Only the first sheet of the workbook is read.
                    if (Path.GetExtension(dialog.FileName).Equals(".xlsx", StringComparison.OrdinalIgnoreCase)) table = W2510FormatsCore.ReadXlsx(dialog.FileName, W2510FormatsCore.SheetNames(dialog.FileName).First());
                    else
                    {
                        string first = File.ReadLines(dialog.FileName).FirstOrDefault() ?? "";
                        // The delimiter counted most often in the first line wins.
                        // OrderByDescending is stable, so ties go to ';', then ',', then tab.
                        // Example: "Name;Ort,Land" has one of each and gives ';'. An empty file
                        // also gives ';'.
                        table = W2510FormatsCore.ReadCsv(dialog.FileName, new[] { ';', ',', '\t' }.OrderByDescending(c => first.Count(x => x == c)).First());
                    }
                    var plan = new W2510ClubImportPlan(loadSnapshot(), table);
                    // The exception sends an empty plan to the catch below, which shows its
                    // message as a warning.
                    if (plan.Rows.Count == 0) throw new InvalidDataException(W500Localization.ProgramText("Die Vereinsliste enthält keine zu übernehmenden Änderungen."));
                    // If the user declines the review, nothing is committed and the grid stays as
                    // it was.
                    if (!W2510ClubImportUi.Review(this, plan)) return;
                    string receipt = commit(plan);
                    // The grid is refilled from data.ClubDirectory before the receipt is shown.
                    LoadGrid();
                    MessageBox.Show(this, receipt, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex) { LoadGrid(); MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            }
        }
    }
}
