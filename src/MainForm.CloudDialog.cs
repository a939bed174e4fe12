/*
 * Holds the state and event handlers behind a cloud-settings dialog and its help window.
 * CloudSettingsScope carries the owning MainForm and the current W2500Settings, and
 * CloudDialogScope links the dialog form to that shared record. CloudControlsScope wires the
 * dialog's controls: button and checkbox handlers hand their work to the run delegate, and Run
 * disables the form, reports failures and then resets both checkboxes from the stored settings.
 * Persist and SaveFlags each build a fresh settings object, save it and swap it into the shared
 * scope, so every later action reads the newest values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm
    {
        /// <summary>
        /// Shared holder for the owner and the current settings; Persist and SaveFlags replace the
        /// settings object as a whole instead of changing its fields.
        /// </summary>
        private sealed class CloudSettingsScope
        {
            public MainForm owner;
            public W2500Settings settings;
        }

        private sealed class CloudDialogScope
        {
            public Form form;
            public MainForm.CloudSettingsScope settingsScope;

            internal void ShowHelp(object sender, EventArgs e)
            {
                using (Form helpForm = new Form
                {
                    Text = W2500Text.T("Help"), Size = new Size(900, 680), MinimumSize = new Size(650, 400),
                    StartPosition = FormStartPosition.CenterParent, Tag = "NO_LOCALIZE"
                })
                {
                    TextBox helpTextBox = new TextBox
                    {
                        Text = W2500Text.Help().Replace("\n", "\r\n"), Dock = DockStyle.Fill, Multiline = true,
                        ReadOnly = true, ScrollBars = ScrollBars.Vertical, Font = new Font("Segoe UI", 11F)
                    };
                    // The Close button is docked below the text box and also set as CancelButton,
                    // so Escape closes the help window too.
                    Button helpOk = W2500Button("Close", delegate { helpForm.Close(); });
                    helpOk.Dock = DockStyle.Bottom;
                    helpForm.Controls.Add(helpTextBox);
                    helpForm.Controls.Add(helpOk);
                    helpForm.CancelButton = helpOk;
                    W400ThemeManager.ApplyNow(helpForm);
                    // Shown modally over the cloud dialog; the using block disposes the help form
                    // once ShowDialog returns.
                    helpForm.ShowDialog(form);
                }
            }

            internal void CloseForm(object sender, EventArgs e)
            {
                form.Close();
            }
        }

        private sealed partial class CloudControlsScope
        {
            public TextBox folder;
            public CheckBox sync;
            public CheckBox backup;
            public TextBox username;
            public TextBox password;
            /// <summary>
            /// True only while Run's finally block writes the checkboxes back, so the
            /// CheckedChanged handlers don't start another run from that programmatic change.
            /// </summary>
            public bool resetFlags;
            public Action<Func<Task>> run;
            public Action persist;
            public Label status;
            public Action saveFlags;
            public MainForm.CloudDialogScope dialogScope;

            /// <summary>
            /// Saves every dialog field: folder, username, both flags and an optionally typed
            /// password, after checking whether the folder changed.
            /// </summary>
            internal void Persist()
            {
                W2500Settings settings = dialogScope.settingsScope.settings;
                dialogScope.settingsScope.owner.W2500Authority(false);
                // The comparison trims the box and ignores case, so a stored "C:\Data" and a typed
                // "c:\data " count as the same folder and raise no prompt.
                if (!string.Equals(settings.Folder, folder.Text.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    // The switch belongs to the new folder/device pair. Reuse an old synchronized
                    // baseline only through an explicit merge, never automatically.
                    if (W2500LocalState.Read("baseline.json", settings) != null && !W2500Confirm(dialogScope.form, W2500Text.T("Folder")))
                        throw new OperationCanceledException();
                }
                W2500Settings updated = new W2500Settings
                {
                    Device = settings.Device,
                    Group = settings.Group,
                    SyncEnabled = sync.Checked,
                    BackupEnabled = backup.Checked,
                    Username = username.Text.Trim(),
                    Folder = folder.Text.Trim(),
                    ProtectedPassword = settings.ProtectedPassword
                };
                // An empty password box keeps the stored ProtectedPassword; only typed text
                // replaces it, after being passed through ProtectPassword.
                if (password.Text.Length != 0)
                    updated.ProtectedPassword = W2500LocalState.ProtectPassword(password.Text);
                W2500LocalState.SaveSettings(updated);
                dialogScope.settingsScope.settings = updated;
                // Clearing after a successful save means a later Persist with an empty box keeps
                // the just-stored password instead of protecting it again.
                password.Clear();
            }

            /// <summary>
            /// Saves only the two checkbox states; folder and username come from the stored
            /// settings, so unsaved text edits in the dialog are not written.
            /// </summary>
            internal void SaveFlags()
            {
                W2500Settings settings = dialogScope.settingsScope.settings;
                dialogScope.settingsScope.owner.W2500Authority(false);
                W2500Settings updated = new W2500Settings
                {
                    Device = settings.Device, Group = settings.Group,
                    SyncEnabled = sync.Checked, BackupEnabled = backup.Checked,
                    Username = settings.Username, Folder = settings.Folder,
                    ProtectedPassword = settings.ProtectedPassword
                };
                W2500LocalState.SaveSettings(updated);
                dialogScope.settingsScope.settings = updated;
            }

            /// <summary>
            /// Async void, so every exception must be handled here; the catches below keep faults
            /// from escaping to the UI thread.
            /// </summary>
            internal async void Run(Func<Task> action)
            {
                // Disabling the form prevents a second save/dialog while the UI thread is awaiting. The finally below
                // is the sole reset point for every return branch (Cancel, close, success and exception).
                Form form = dialogScope.form;
                form.Enabled = false;
                try { await action(); }
                catch (OperationCanceledException) { /* user cancelled; defaults restored below */ }
                catch (Exception ex)
                {
                    MessageBox.Show(form, W2500Text.T("Failed") + "\r\n\r\n" + ex.Message, W2500Text.T("Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                finally
                {
                    // Closing the dialog during the await disposes the form; the guard skips
                    // touching its controls then.
                    if (!form.IsDisposed)
                    {
                        // Setting Checked raises CheckedChanged, so the flag stops those handlers
                        // from starting run again. After a failed save the boxes revert to the
                        // last stored flags; after a success they already match them.
                        resetFlags = true;
                        sync.Checked = dialogScope.settingsScope.settings.SyncEnabled;
                        backup.Checked = dialogScope.settingsScope.settings.BackupEnabled;
                        resetFlags = false;
                        form.Enabled = true;
                    }
                }
            }

            internal void BrowseFolder(object sender, EventArgs e)
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    dialog.Description = W2500Text.T("Folder");
                    if (dialog.ShowDialog(dialogScope.form) == DialogResult.OK) folder.Text = dialog.SelectedPath;
                }
            }

            internal void SyncNowClicked(object sender, EventArgs e)
            {
                run(SyncNowAsync);
            }

            internal async Task SyncNowAsync()
            {
                // Computed before persist, because persist stores sync.Checked and afterwards both
                // sides would agree. Stored false with the box checked gives true and the merge
                // runs; if sync was already on, only the save happens.
                bool enabledNow = !dialogScope.settingsScope.settings.SyncEnabled && sync.Checked;
                persist();
                status.Text = W2500Text.T("Save") + " ✓";
                if (!enabledNow) return;
                await dialogScope.settingsScope.owner.W2500Merge(dialogScope.form, dialogScope.settingsScope.settings);
            }

            internal void TestAccessClicked(object sender, EventArgs e)
            {
                run(async delegate
                {
                    persist();
                    W2500CloudFolder cloud = new W2500CloudFolder(dialogScope.settingsScope.settings);
                    // List runs on a thread pool thread to keep the UI responsive; its result is
                    // discarded, and only success or an exception (reported by Run) matters.
                    await Task.Run(() => cloud.List("W-"));
                    status.Text = W2500Text.T(cloud.IsRemote ? "ConnectedRemote" : "ConnectedLocal");
                });
            }

            internal void CreateFolderClicked(object sender, EventArgs e)
            {
                run(async delegate
                {
                    persist();
                    // persist has already saved the settings, so declining here still keeps them;
                    // only the folder creation is skipped and the status text stays unchanged.
                    if (!W2500Confirm(dialogScope.form, W2500Text.T("Create"))) return;
                    await Task.Run(delegate { new W2500CloudFolder(dialogScope.settingsScope.settings).Create(); });
                    status.Text = W2500Text.T("Create") + " ✓";
                });
            }

            internal void FirstCloudActionClicked(object sender, EventArgs e)
            {
                run(FirstCloudActionAsync);
            }

            internal void SecondCloudActionClicked(object sender, EventArgs e)
            {
                run(SecondCloudActionAsync);
            }

            internal void ThirdCloudActionClicked(object sender, EventArgs e)
            {
                run(ThirdCloudActionAsync);
            }

            internal void BackupCheckedChanged(object sender, EventArgs e)
            {
                // Ignored while Run resets the checkbox, since that change comes from code and not
                // from the user.
                if (!resetFlags) run(BackupCheckedChangedAsync);
            }

            internal void SyncCheckedChanged(object sender, EventArgs e)
            {
                if (!resetFlags) run(delegate
                {
                    // With backup checked the full Persist runs, including the folder-change
                    // prompt; otherwise only the flags are saved. The work is synchronous, so a
                    // completed task is returned.
                    if (backup.Checked) persist();
                    else saveFlags();
                    return Task.FromResult(0);
                });
            }
        }
    }
}
