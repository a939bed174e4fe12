using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    /// <summary>
    /// The program history (11.7): every import and correction the program has written into the
    /// saved data (AppData.ImportLogs: Excel registrations, W formats, catalogue contributions,
    /// M corrections, external statistics), newest first, read from the saved state as every
    /// workstation sees it.
    /// </summary>
    internal static class W2510History
    {
        internal static string MenuText { get { return "Programmhistorie"; } }

        internal static void Show(MainForm owner)
        {
            AppData data;
            try { data = W6100MultiUser.LoadAuthoritativeData(); }
            catch (Exception ex)
            {
                W500Localization.ShowMessage(owner, W500Localization.ProgramText("Der gespeicherte Datenstand konnte nicht gelesen werden.") + "\r\n\r\n" + ex.Message, "11.7 " + MenuText, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            using (Form form = new Form())
            {
                form.Text = "11.7 " + MenuText; form.StartPosition = FormStartPosition.CenterParent;
                form.Size = new Size(1080, 640); form.MinimumSize = new Size(760, 420); form.AutoScaleMode = AutoScaleMode.Dpi;
                DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
                grid.Columns.Add("Number", "Nr."); grid.Columns.Add("Source", "Quelle"); grid.Columns.Add("Type", "Art");
                grid.Columns.Add("File", "Datei"); grid.Columns.Add("New", "Neu"); grid.Columns.Add("Updated", "Geändert");
                grid.Columns.Add("Skipped", "Übersprungen"); grid.Columns.Add("Details", "Details");
                grid.Columns[0].FillWeight = 30; grid.Columns[4].FillWeight = grid.Columns[5].FillWeight = grid.Columns[6].FillWeight = 40; grid.Columns[7].FillWeight = 200;
                // The log only grows, so its position is its order: the last entry is the newest.
                var entries = (data == null || data.ImportLogs == null ? Enumerable.Empty<ImportLogRecord>() : data.ImportLogs.Where(x => x != null)).ToList();
                for (int i = entries.Count - 1; i >= 0; i--)
                {
                    ImportLogRecord entry = entries[i];
                    grid.Rows.Add((i + 1).ToString(CultureInfo.CurrentCulture), entry.SourceSystem, entry.ImportType, entry.SourceFile, entry.NewRecords, entry.UpdatedRecords, entry.SkippedRecords, entry.Details);
                }
                Label summary = new Label { Dock = DockStyle.Top, Height = 40, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(8, 0, 0, 0), Tag = "NO_LOCALIZE",
                    Text = entries.Count == 0 ? W500Localization.ProgramText("Es wurden noch keine Importe oder Korrekturen aufgezeichnet.") : W500Localization.ProgramText("Aufgezeichnete Importe und Korrekturen") + ": " + entries.Count.ToString(CultureInfo.CurrentCulture) };
                Button close = new Button { Text = "Schließen", Dock = DockStyle.Bottom, Height = 44, DialogResult = DialogResult.OK };
                form.Controls.Add(grid); form.Controls.Add(summary); form.Controls.Add(close);
                form.AcceptButton = close; form.CancelButton = close;
                W400ThemeManager.ShowDialogPrepared(form, owner);
            }
        }
    }
}
