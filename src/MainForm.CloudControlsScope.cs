/*
 * Four awaited actions of the cloud-folder dialog. Each action first saves the dialog's state
 * through persist or saveFlags. It then hands the dialog form and the settings object to a W2500
 * method on the owning form, so any work on the cloud folder runs against the values just saved.
 */
namespace SchiesssportManagerW
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing.Drawing2D;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Threading.Tasks;
    using System.Web.Script.Serialization;
    using System.Windows.Forms;
    using System.Windows.Forms.VisualStyles;

    /// <summary>
    /// Provides the Winforms based main user interface for Schiesssport Manager.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// The four awaited actions of the cloud-folder dialog (MainForm.CloudDialog.cs), joined into its
        /// control scope: dialogScope.settingsScope.owner is the form, dialogScope.form the dialog.
        /// </summary>
        private sealed partial class CloudControlsScope
        {
            private async Task FirstCloudActionAsync()
            {
                this.persist();
                await this.dialogScope.settingsScope.owner.W2500Merge(this.dialogScope.form, this.dialogScope.settingsScope.settings);
            }

            private async Task SecondCloudActionAsync()
            {
                this.persist();
                // The status label changes only when W2500Backup returns true; on false it keeps
                // its previous text.
                if (await this.dialogScope.settingsScope.owner.W2500Backup(this.dialogScope.form, this.dialogScope.settingsScope.settings)) status.Text = W2500Text.T("Verified");
            }

            private async Task ThirdCloudActionAsync()
            {
                this.persist();
                await this.dialogScope.settingsScope.owner.W2500Restore(this.dialogScope.form, this.dialogScope.settingsScope.settings);
            }

            private async Task BackupCheckedChangedAsync()
            {
                // This is read before persist or saveFlags runs, so it compares the stored
                // SyncEnabled with the new check state. It is true only when the stored value is
                // off and the box is now checked.
                bool restore = !this.dialogScope.settingsScope.settings.SyncEnabled && this.sync.Checked;
                // Only a checked box goes through persist; clearing the box saves just the flags
                // through saveFlags.
                if (this.sync.Checked) this.persist(); else this.saveFlags();
                // A merge runs only when sync is being switched on and a non-blank folder is set;
                // whitespace alone counts as no folder.
                if (restore && !String.IsNullOrWhiteSpace(this.dialogScope.settingsScope.settings.Folder)) await this.dialogScope.settingsScope.owner.W2500Merge(this.dialogScope.form, this.dialogScope.settingsScope.settings);
            }
        }
    }
}
