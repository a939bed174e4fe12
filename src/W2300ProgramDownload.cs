/*
 * Shows a modal dialog with the installed version, update hints and buttons to check for updates,
 * open the download in the shell, and close. A Local button is added only when includeLocal is
 * true. ChooseLocal returns true only after that button is used, since it is the only code here
 * that sets DialogResult.OK.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    internal static class W2300ProgramDownload
    {
        internal static bool ChooseLocal(IWin32Window owner, string version, bool includeLocal)
        {
            using (var form = new Form
            {
                Text = W2300UpdateText.T("Title"),
                StartPosition = FormStartPosition.CenterParent,
                Size = new Size(780, 470),
                MinimumSize = new Size(640, 450),
                AutoScaleMode = AutoScaleMode.Dpi,
                MinimizeBox = false,
                MaximizeBox = false
            })
            {
                // Row 0 takes all remaining height for the text; row 1 is fixed at 105 pixels so
                // the buttons can wrap onto a second line.
                var panel = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(16), ColumnCount = 1, RowCount = 2, Tag = "NO_LOCALIZE;NO_NUMBER" };
                panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 105f));
                TextBox text; panel.Controls.Add(text = new TextBox { Text = W2300UpdateText.T("Installed") + " " + version + "\r\n\r\n" + W2300AutoUpdateText.T("SettingsHint") + "\r\n\r\nhttps://downloads.example/updates/ww.zip\r\n\r\n" + W2300UpdateText.T("Instructions"), Multiline = true, ReadOnly = true, BorderStyle = BorderStyle.None, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Tag = "NO_LOCALIZE;NO_NUMBER" }, 0, 0);
                var row = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.LeftToRight, WrapContents = true, Tag = "NO_LOCALIZE;NO_NUMBER" };
                var download = Button("Download"); var close = Button("Close");
                var check = new Button { Text = W2300AutoUpdateText.T("Check"), AutoSize = true, MinimumSize = new Size(200, 42), Margin = new Padding(4), Tag = "NO_LOCALIZE;NO_NUMBER" };
                check.Click += delegate { W2300AutoUpdateUi.Check(form, true); }; row.Controls.Add(check);
                // If opening the download fails, the error is shown in a message box and the
                // dialog stays open.
                download.Click += delegate { try { MainForm.ShellOpen("https://downloads.example/updates/ww.zip"); } catch (Exception ex) { MessageBox.Show(form, W2300UpdateText.T("DownloadFailed") + "\r\n\r\n" + ex.Message, form.Text, MessageBoxButtons.OK, MessageBoxIcon.Error); } }; row.Controls.Add(download);
                if (includeLocal) { var local = Button("Local"); local.Click += delegate { form.DialogResult = DialogResult.OK; form.Close(); }; row.Controls.Add(local); }
                // Setting CancelButton lets Escape act like Close, which leads to a false result.
                close.Click += delegate { form.DialogResult = DialogResult.Cancel; form.Close(); }; row.Controls.Add(close); form.CancelButton = close;
                panel.Controls.Add(row, 0, 1); form.Controls.Add(panel); W400ThemeManager.ShowDialogPrepared(form, owner);
                return form.DialogResult == DialogResult.OK;
            }
        }
        /// <summary>
        /// Shared button factory: the caption comes from W2300UpdateText by key, with a 150×42
        /// minimum size.
        /// </summary>
        private static Button Button(string key) { return new Button { Text = W2300UpdateText.T(key), AutoSize = true, MinimumSize = new Size(150, 42), Margin = new Padding(4), Tag = "NO_LOCALIZE;NO_NUMBER" }; }
    }
}
