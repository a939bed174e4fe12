/*
 * Opens the club directory dialog and wires in two callbacks: one loads a snapshot and one commits
 * an import plan and adopts the result into the editor. Also finds the logo of an active club by
 * name, and draws an image scaled to fit and centered in a rectangle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        private void ShowClubDirectory()
        {
            // The current data object is captured so both callbacks work on the same editor data.
            // The commit compares it by reference with this.data to choose between the editor copy
            // and the other editor copy.
            AppData editorData = this.data;
            // Declared before the callbacks so that commit can reach the dialog. It is assigned by
            // the using statement before the dialog is shown.
            W31ClubDirectoryForm directory = null;
            Func<AppData> loadSnapshot = delegate
            {
                return W2510ClubCommit.LoadSnapshot(editorData, this.dataDirectory,
                    delegate(AppData token) { VerifyW2510ClubImportEditor(token); });
            };
            Func<W2510ClubImportPlan, string> commit = delegate(W2510ClubImportPlan plan)
            {
                try
                {
                    W2510ClubCommitResult result = W2510ClubCommit.Commit(plan, editorData, this.dataDirectory,
                        delegate(AppData token) { VerifyW2510ClubImportEditor(token); });
                    W2510ClubCommit.AdoptPreparedClubSections(editorData, result.EditorCopy);
                    string adopted = AdoptW2510ClubImport(result,
                        object.ReferenceEquals(editorData, this.data) ? result.EditorCopy : result.OtherEditorCopy);
                    // Further editing in the dialog stops when the write was blocked or when
                    // adoption returned a message. The receipt and any adoption message are joined
                    // by a blank line.
                    if (result.WriteBlocked || adopted.Length > 0)
                    {
                        directory.BlockFurtherEditing();
                    }
                    return result.Receipt + (adopted.Length == 0 ? "" : "\r\n\r\n" + adopted);
                }
                catch (W2510ClubCommitException ex)
                {
                    // A blocked write also blocks club writes in the main form with the
                    // exception's message. The exception is then rethrown so the dialog still sees
                    // the failure.
                    if (ex.WriteBlocked)
                    {
                        BlockW2510ClubWrites(ex.Message);
                        directory.BlockFurtherEditing();
                    }
                    throw;
                }
            };
            using (directory = new W31ClubDirectoryForm(editorData, delegate
            {
                this.SaveDataEditorState(editorData);
            }, this.readOnlyMode || this.dataWriteBlocked, loadSnapshot, commit))
            {
                W400ThemeManager.ShowDialogPrepared(directory, this);
            }
        }

        private Image GetClubDirectoryLogo(string clubName)
        {
            return W31ClubDirectoryTools.ImageFromRecord(data == null || data.ClubDirectory == null
                ? null
                : System.Linq.Enumerable.FirstOrDefault(data.ClubDirectory,
                    delegate(ClubDirectoryRecord x)
                    {
                        // Only active records match, by exact name ignoring case, with null names
                        // compared as empty. Null data or a null directory passes null to
                        // ImageFromRecord.
                        return x != null && x.Active && string.Equals(x.Name ?? "", clubName ?? "", StringComparison.OrdinalIgnoreCase);
                    }));
        }

        private void DrawClubDirectoryLogo(Graphics graphics, Image image, RectangleF bounds)
        {
            if (graphics == null || image == null || bounds.Width <= 0 || bounds.Height <= 0) { return; }
            // A uniform scale keeps the aspect ratio. Example: bounds 100×50 and an image 200×200
            // give scale min(0.5, 0.25) = 0.25, so the image is drawn 50×50 at left+25, top+0.
            float scale = Math.Min(bounds.Width / image.Width, bounds.Height / image.Height);
            float width = image.Width * scale;
            float height = image.Height * scale;
            RectangleF target = new RectangleF(bounds.Left + (bounds.Width - width) / 2f,
                bounds.Top + (bounds.Height - height) / 2f, width, height);
            graphics.DrawImage(image, target);
        }
    }
}
