/*
 * Builds and shows a modal, read-only dialog with two tabbed grids, both newest first: the
 * operation log lines found under the data directory, and the import log entries of the
 * authoritative saved data. Show first resolves the directory and loads the data. If either step
 * throws, it warns and returns before any window exists. It then fills two grids made by Grid and
 * titles each tab with its row count.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    /// <summary>
    /// The program history (11.7), newest first: what the program did on this installation (the
    /// operation history of W6400OperationStore: backups, document updates, diagnostics, network
    /// steps, discipline exchange), and every import and correction it wrote into the saved data
    /// (AppData.ImportLogs: Excel registrations, W formats, catalogue contributions, M corrections,
    /// external statistics), read from the saved state as every workstation sees it.
    /// </summary>
    internal static class W2510History
    {
        internal static string MenuText { get { return "Programmhistorie"; } }

        internal static void Show(MainForm owner)
        {
            AppData data; string dataDirectory;
            // Both reads share one try, so a failure in either ends Show with the warning plus the
            // exception's message.
            try { dataDirectory = W1703DataSeparation.DataRoot(W1703EditionConfig.DataSubfolder); data = W6100MultiUser.LoadAuthoritativeData(); }
            catch (Exception ex)
            {
                W500Localization.ShowMessage(owner, W500Localization.ProgramText("Der gespeicherte Datenstand konnte nicht gelesen werden.") + "\r\n\r\n" + ex.Message, "11.7 " + MenuText, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            using (Form form = new Form())
            {
                form.Text = "11.7 " + MenuText; form.StartPosition = FormStartPosition.CenterParent;
                form.Size = new Size(1080, 640); form.MinimumSize = new Size(760, 420); form.AutoScaleMode = AutoScaleMode.Dpi;
                TabControl tabs = new TabControl { Dock = DockStyle.Fill };

                // History lines read "time | category | text | workstation".
                DataGridView operations = Grid("Zeit", "Bereich", "Vorgang", "Arbeitsplatz");
                operations.Columns[2].FillWeight = 300;
                // Recent is asked for int.MaxValue lines, the largest count possible, and its
                // result is reversed so the grid starts with the line Recent returned last.
                foreach (string line in Enumerable.Reverse(W6400OperationStore.Recent(dataDirectory, int.MaxValue)))
                {
                    // A split limit of 4 keeps any further '|' in the last part: "10:05 | Backup |
                    // done | PC1 | x" yields the workstation cell "PC1 | x".
                    string[] parts = line.Split(new[] { '|' }, 4).Select(x => x.Trim()).ToArray();
                    // Missing parts become empty cells, so a line without any '|' lands wholly in
                    // the time column.
                    operations.Rows.Add(parts.Length > 0 ? parts[0] : "", parts.Length > 1 ? parts[1] : "", parts.Length > 2 ? parts[2] : "", parts.Length > 3 ? parts[3] : "");
                }

                DataGridView imports = Grid("Nr.", "Quelle", "Art", "Datei", "Neu", "Geändert", "Übersprungen", "Details");
                imports.Columns[0].FillWeight = 30; imports.Columns[4].FillWeight = imports.Columns[5].FillWeight = imports.Columns[6].FillWeight = 40; imports.Columns[7].FillWeight = 200;
                // The log only grows, so its position is its order: the last entry is the newest.
                var entries = (data == null || data.ImportLogs == null ? Enumerable.Empty<ImportLogRecord>() : data.ImportLogs.Where(x => x != null)).ToList();
                // Counting down shows the newest entry first. The number column is the position in
                // the null-free list, counted from 1, so three entries list as 3, 2, 1.
                for (int i = entries.Count - 1; i >= 0; i--)
                {
                    ImportLogRecord entry = entries[i];
                    imports.Rows.Add((i + 1).ToString(CultureInfo.CurrentCulture), entry.SourceSystem, entry.ImportType, entry.SourceFile, entry.NewRecords, entry.UpdatedRecords, entry.SkippedRecords, entry.Details);
                }

                foreach (var page in new[] { Tuple.Create("Betriebshistorie", operations), Tuple.Create("Importe und Korrekturen", imports) })
                {
                    // Rows.Count is read after filling. With AllowUserToAddRows off no blank row
                    // is counted, so twelve log lines give "(12)".
                    TabPage tab = new TabPage(W500Localization.ProgramText(page.Item1) + " (" + page.Item2.Rows.Count.ToString(CultureInfo.CurrentCulture) + ")") { Tag = "NO_LOCALIZE" };
                    tab.Controls.Add(page.Item2); tabs.TabPages.Add(tab);
                }
                Button close = new Button { Text = "Schließen", Dock = DockStyle.Bottom, Height = 44, DialogResult = DialogResult.OK };
                form.Controls.Add(tabs); form.Controls.Add(close);
                // As both accept and cancel button, it lets Enter and Escape close the dialog too.
                form.AcceptButton = close; form.CancelButton = close;
                W400ThemeManager.ShowDialogPrepared(form, owner);
            }
        }

        static DataGridView Grid(params string[] headers)
        {
            // Each column gets the same string as name and header text. Fill mode shares width by
            // FillWeight, which Show raises for the wide text columns.
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            foreach (string header in headers) grid.Columns.Add(header, header);
            return grid;
        }
    }
}
