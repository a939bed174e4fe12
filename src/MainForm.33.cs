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
        private async Task SaveAndApplyW2500()
        {
            // Settings are saved first, so the merge gets the values now shown in the form.
            this.persist();
            await this.bwl.bwi.bwg.W2500Merge(this.bwl.f, this.bwl.bwi.settings);
        }

        private async Task BackupW2500()
        {
            this.persist();
            // The status changes only when the backup reports success.
            if (await this.bwl.bwi.bwg.W2500Backup(this.bwl.f, this.bwl.bwi.settings)) status.Text = W2500Text.T("Verified");
        }

        private async Task RestoreW2500()
        {
            this.persist();
            await this.bwl.bwi.bwg.W2500Restore(this.bwl.f, this.bwl.bwi.settings);
        }

        private async Task SavePathAndMaybeMergeW2500()
        {
            // Read before anything is saved, so it is true only when the stored settings still
            // have sync off and the checkbox now turns it on.
            bool restore = !this.bwl.bwi.settings.SyncEnabled && this.sync.Checked;
            if (this.sync.Checked) this.persist(); else this.saveFlags();
            // The merge runs only on that off-to-on switch, and only with a non-blank folder.
            if (restore && !String.IsNullOrWhiteSpace(this.bwl.bwi.settings.Folder)) await this.bwl.bwi.bwg.W2500Merge(this.bwl.f, this.bwl.bwi.settings);
        }
    }
}
