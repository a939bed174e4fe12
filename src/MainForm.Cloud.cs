using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// The cloud-folder dialog (routes 9.9 and the dashboard) built on the closure scopes of
        /// MainForm.CloudDialog.cs and MainForm.CloudControlsScope.cs, the fuller of the two versions of this dialog: a
        /// folder switch needs confirmation, writes are checked against W2500Authority, the
        /// password is stored protected, and every action is awaited on the UI thread with the
        /// form disabled, restoring the check boxes after a failure or cancel.
        /// </summary>
        private void ShowW2500CloudFolder()
        {
            // Clients cannot use this dialog; only a non-client instance can open it.
            if (W6100MultiUser.ClientModeSelected || W6100MultiUser.IsClient) { MessageBox.Show(this, W2500Text.T("W1"), W2500Text.T("Title")); return; }
            CloudSettingsScope settingsScope = new CloudSettingsScope { owner = this, settings = W2500LocalState.LoadSettings() };
            using (Form form = new Form { Text = W2500Text.T("Title"), StartPosition = FormStartPosition.CenterParent, Size = new Size(970, 660), MinimumSize = new Size(750, 500), Font = new Font("Segoe UI", 10), Tag = "NO_LOCALIZE" })
            {
                CloudDialogScope dialogScope = new CloudDialogScope { form = form, settingsScope = settingsScope };
                W2500Settings settings = settingsScope.settings;
                CloudControlsScope scope = new CloudControlsScope
                {
                    dialogScope = dialogScope,
                    sync = new CheckBox { Text = W2500Text.T("Sync"), Checked = settings.SyncEnabled, AutoSize = true, Tag = "NO_LOCALIZE" },
                    backup = new CheckBox { Text = W2500Text.T("Backup"), Checked = settings.BackupEnabled, AutoSize = true, Tag = "NO_LOCALIZE" },
                    username = new TextBox { Text = settings.Username, Dock = DockStyle.Fill },
                    password = new TextBox { UseSystemPasswordChar = true, Dock = DockStyle.Fill },
                    folder = new TextBox { Text = settings.Folder, Dock = DockStyle.Fill },
                    status = new Label { AutoSize = true, MaximumSize = new Size(850, 0), Tag = "NO_LOCALIZE", Text = W2500Summary() }
                };
                scope.persist = scope.Persist;
                scope.saveFlags = scope.SaveFlags;
                scope.run = scope.Run;
                var layout = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(18), ColumnCount = 2, RowCount = 7, AutoScroll = true };
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35)); layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 65));
                layout.Controls.Add(scope.sync, 0, 0); layout.SetColumnSpan(scope.sync, 2); layout.Controls.Add(scope.backup, 0, 1); layout.SetColumnSpan(scope.backup, 2);
                var fields = new Control[] { scope.username, scope.password, scope.folder }; var labels = new[] { "User", "Password", "Folder" };
                for (int i = 0; i < fields.Length; i++) { layout.Controls.Add(new Label { Text = W2500Text.T(labels[i]), AutoSize = true, MaximumSize = new Size(280, 0), Tag = "NO_LOCALIZE" }, 0, i + 2); layout.Controls.Add(fields[i], 1, i + 2); }
                var actions = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, WrapContents = true };
                layout.Controls.Add(actions, 0, 5); layout.SetColumnSpan(actions, 2); layout.Controls.Add(scope.status, 0, 6); layout.SetColumnSpan(scope.status, 2);
                // "Save" stores the entered values and merges once when sync is switched on.
                actions.Controls.Add(W2500Button("Browse", scope.BrowseFolder)); actions.Controls.Add(W2500Button("Save", scope.SyncNowClicked));
                actions.Controls.Add(W2500Button("Test", scope.TestAccessClicked)); actions.Controls.Add(W2500Button("Create", scope.CreateFolderClicked));
                actions.Controls.Add(W2500Button("Merge", scope.FirstCloudActionClicked)); actions.Controls.Add(W2500Button("MakeBackup", scope.SecondCloudActionClicked));
                actions.Controls.Add(W2500Button("Restore", scope.ThirdCloudActionClicked)); actions.Controls.Add(W2500Button("Help", dialogScope.ShowHelp));
                Button close = W2500Button("Close", dialogScope.CloseForm); actions.Controls.Add(close); form.CancelButton = close;
                scope.sync.CheckedChanged += scope.SyncCheckedChanged; scope.backup.CheckedChanged += scope.BackupCheckedChanged;
                form.Controls.Add(layout); W400ThemeManager.ApplyNow(form); W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }

        /// <summary>
        /// "Test" of the older dialog (ShowW2500OneDrive): the folder must be listable with the
        /// given settings. The listing runs on a worker thread and touches no control.
        /// </summary>
        private async Task W2500Test(Form owner, W2500Settings settings)
        {
            W2500Authority(false);
            var cloud = new W2500CloudFolder(settings);
            await Task.Run(() => cloud.List("W-"));
        }

        /// <summary>
        /// "Create" of the older dialog: after confirmation (asked on the UI thread) the cloud
        /// folder is created and sync and backup are switched on in the given copy of the settings,
        /// which is then stored.
        /// </summary>
        private async Task W2500Enable(Form owner, W2500Settings settings)
        {
            W2500Authority(false);
            bool confirmed = (bool)owner.Invoke(new Func<bool>(() => W2500Confirm(owner, W2500Text.T("Create"))));
            if (!confirmed) return;
            await Task.Run(() => new W2500CloudFolder(settings).Create());
            settings.SyncEnabled = true;
            settings.BackupEnabled = true;
            W2500LocalState.SaveSettings(settings);
        }

        /// <summary>
        /// User text for a failed cloud action; wrapped task exceptions show their first cause.
        /// </summary>
        private static string W2500Error(Exception error)
        {
            AggregateException aggregate = error as AggregateException;
            if (aggregate != null && aggregate.InnerExceptions.Count > 0) error = aggregate.InnerExceptions[0];
            return W2500Text.T("Failed") + (error == null || string.IsNullOrWhiteSpace(error.Message) ? "" : "\r\n\r\n" + error.Message);
        }

        /// <summary>
        /// Summary of the local state last tracked for the cloud sync (tracked.json); empty before
        /// the first tracking. A state that cannot be read shows its error instead.
        /// </summary>
        private static string W2500Summary()
        {
            try
            {
                W2500Snapshot tracked = W2500LocalState.Read("tracked.json", W2500LocalState.LoadSettings());
                return tracked == null ? "" : W2500Summary(tracked);
            }
            catch (Exception ex) { return ex.Message; }
        }
    }
}
