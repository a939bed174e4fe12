/*
 * Adds main-form actions for moving a licence away from this installation, switching the
 * installation to a client role, reading a version from a zip package manifest, and exporting grid
 * contents as CSV, PDF or printout. The licence move and the client setup both write a verified
 * full backup before their state-changing step, and hand that backup's path or hash on to it. The
 * CSV and print routines pick the same columns and rows: visible columns in display order, and
 * visible rows that are not the new-row placeholder. Each action catches its own exceptions and
 * reports them in a message box instead of passing them on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm
    {
        /// <summary>
        /// Builds a modal dialog that enforces the order backup first, then deactivate. The local
        /// backupPath is the only link between the two buttons, so it lives only as long as this
        /// dialog is open.
        /// </summary>
        private void ShowW1101LegacyLicenseMove(IWin32Window owner)
        {
            using (var form = new Form())
            {
                form.Text = W1101LicenseWords.Move;
                form.StartPosition = FormStartPosition.CenterParent;
                form.ClientSize = new Size(830, 610); form.AutoScaleMode = AutoScaleMode.Dpi; form.MinimumSize = new Size(730, 500);
                var panel = new TableLayoutPanel{Dock=DockStyle.Fill,RowCount=5,ColumnCount=1,Padding=new Padding(16)};
                panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));panel.RowStyles.Add(new RowStyle(SizeType.Percent,100f));panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                panel.Controls.Add(new Label{Text=W1101LicenseWords.MoveHint,Dock=DockStyle.Fill,AutoSize=true,MaximumSize=new Size(760,0),Padding=new Padding(4)},0,0);
                string backupPath=null;
                // Once the licence is already deactivated, no new backup can be started from here.
                var backup=new Button{Text="1. "+W1101LicenseWords.Backup,AutoSize=true,Enabled=!W1101LicenseMove.IsDeactivated};
                // Stays disabled until a backup in this dialog succeeds.
                var deactivate=new Button{Text="2. "+W1101LicenseWords.Deactivate,AutoSize=true,Enabled=false,Margin=new Padding(3,12,3,12)};
                // Starts with any stored deactivation proof, so an earlier proof can be copied or
                // exported again.
                var proof=new TextBox{Multiline=true,ReadOnly=true,WordWrap=true,ScrollBars=ScrollBars.Vertical,Dock=DockStyle.Fill,Text=W1101LicenseMove.DeactivationProof,Font=new Font("Consolas",10)};
                // Saves pending data before the backup so the file includes it. If a later attempt
                // fails, backupPath is cleared and deactivate disabled again, which also withdraws
                // an earlier successful backup.
                backup.Click+=delegate{using(var dialog=new SaveFileDialog{Title=W1101LicenseWords.Backup,Filter="W (*.xml)|*.xml",FileName="W-Lizenzumzug-"+DateTime.Now.ToString("yyyyMMdd-HHmmss")+".xml",OverwritePrompt=true}){if(dialog.ShowDialog(form)!=DialogResult.OK)return;try{SaveData();W6100DataSafety.SaveVerifiedFullBackup(data,dialog.FileName);backupPath=dialog.FileName;deactivate.Enabled=true;backup.Text="✓ "+W1101LicenseWords.Backup+Environment.NewLine+backupPath;}catch(Exception ex){backupPath=null;deactivate.Enabled=false;W500Localization.ShowMessage(form,ex.Message,W1101LicenseWords.Backup,MessageBoxButtons.OK,MessageBoxIcon.Error);}}};
                // Needs a backup and an explicit Yes, with No as the default button. The
                // deactivation gets the backup path and the first-start time from a fresh licence
                // evaluation. On success both steps are locked and the licence state and UI are
                // refreshed. On failure the buttons stay as they were so the user can retry.
                deactivate.Click+=delegate{if(backupPath==null||MessageBox.Show(form,W1101LicenseWords.MoveHint,W1101LicenseWords.Deactivate,MessageBoxButtons.YesNo,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button2)!=DialogResult.Yes)return;try{proof.Text=W1101LicenseMove.Deactivate(backupPath,W1703LicenseManager.Evaluate(licenseFile).FirstStartUtc);backup.Enabled=false;deactivate.Enabled=false;EvaluateLicense();ApplyLicenseStateToUi();}catch(Exception ex){W500Localization.ShowMessage(form,ex.Message,W1101LicenseWords.Move,MessageBoxButtons.OK,MessageBoxIcon.Error);}};
                panel.Controls.Add(backup,0,1);panel.Controls.Add(deactivate,0,2);panel.Controls.Add(proof,0,3);
                var actions=new FlowLayoutPanel{AutoSize=true,Dock=DockStyle.Fill};var copy=new Button{Text=W1101LicenseWords.Copy,AutoSize=true};copy.Click+=delegate{if(!string.IsNullOrEmpty(proof.Text))Clipboard.SetText(proof.Text);};var export=new Button{Text=W1101LicenseWords.Proof+" → TXT",AutoSize=true};export.Click+=delegate{if(string.IsNullOrEmpty(proof.Text))return;using(var dialog=new SaveFileDialog{Filter="TXT (*.txt)|*.txt",FileName="W-Deaktivierungscode.txt",OverwritePrompt=true})if(dialog.ShowDialog(form)==DialogResult.OK)File.WriteAllText(dialog.FileName,proof.Text,new UTF8Encoding(false));};var close=new Button{Text=W500Localization.ProgramText("Schließen"),AutoSize=true,DialogResult=DialogResult.Cancel};actions.Controls.Add(copy);actions.Controls.Add(export);actions.Controls.Add(close);panel.Controls.Add(actions,0,4);
                form.CancelButton=close;form.Controls.Add(panel);W400ThemeManager.ShowDialogPrepared(form,owner);
            }
        }

        /// <summary>
        /// Each gate returns early: a pending role change, an ineligible installation, then the
        /// user's confirmation. After that the exclusive maintenance lock is held, and the finally
        /// block releases it on every later path, including cancelled dialogs.
        /// </summary>
        internal void ShowW1101ClientSetup()
        {
            // Falls back to the main form when no form is active.
            IWin32Window owner=Form.ActiveForm ?? this;
            if(W1101RoleSetup.RoleChangePending){
                MessageBox.Show(owner,W1101RoleSetupWords.PendingMessage,W1101RoleSetupWords.Title);return;}
            if(!W1703InstalledRole.IsW1||W6320Activation.IsFullVersion||W1101LicenseMove.IsDeactivated){
                MessageBox.Show(owner,W1101RoleSetupWords.Blocked,W1101RoleSetupWords.Title,MessageBoxButtons.OK,MessageBoxIcon.Information);return;}
            if(MessageBox.Show(owner,W1101RoleSetupWords.Hint,W1101RoleSetupWords.Title,MessageBoxButtons.YesNo,MessageBoxIcon.Information,MessageBoxDefaultButton.Button2)!=DialogResult.Yes)return;
            string maintenanceError;
            if(!W6100MultiUser.TryBeginExclusiveMaintenance(W1101RoleSetupWords.ConfirmTitle,out maintenanceError)){
                W500Localization.ShowMessage(owner,maintenanceError,W1101RoleSetupWords.Title,MessageBoxButtons.OK,MessageBoxIcon.Warning);return;}
            try{
                using(var save=new SaveFileDialog{Title=W1101LicenseWords.Backup,Filter="W (*.xml)|*.xml",FileName="W-vor-W2-Einrichtung-"+DateTime.Now.ToString("yyyyMMdd-HHmmss")+".xml",OverwritePrompt=true}){
                    if(save.ShowDialog(owner)!=DialogResult.OK)return;
                    string shutdownError;
                    // Aborts if dashboard shutdown preparation fails or unsaved changes or a
                    // participant draft remain. It uses the generic backup-failed text when no
                    // shutdown error message was given.
                    if(!TryPrepareDashboardShutdown(out shutdownError)||hasUnsavedChanges||W1805HasParticipantDraft())
                        throw new InvalidOperationException(string.IsNullOrEmpty(shutdownError)?W1101RoleSetupWords.BackupFailed:shutdownError);
                    if(dataWriteBlocked)
                        throw new InvalidDataException(W1101RoleSetupWords.BackupFailed);
                    // In read-only mode nothing is saved, and the backup is taken from the
                    // in-memory data as it is.
                    if(!readOnlyMode)
                        SaveData();
                    // The returned hash is stored with the role so the backup can be matched
                    // later.
                    string hash=W6100DataSafety.SaveVerifiedFullBackup(data,save.FileName);
                    // Declining here keeps the backup file but stores no role.
                    if(MessageBox.Show(owner,W1101RoleSetupWords.Confirm+"\r\n\r\n"+save.FileName,W1101RoleSetupWords.ConfirmTitle,MessageBoxButtons.YesNo,MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button2)!=DialogResult.Yes)return;
                    W1101RoleSetup.StoreClientRole(W1101Installation.ProductRoot,save.FileName,hash);
                    // The role change is only recorded here. The message tells the user it is
                    // still pending.
                    MessageBox.Show(owner,W1101RoleSetupWords.PendingMessage,W1101RoleSetupWords.Title,MessageBoxButtons.OK,MessageBoxIcon.Information);
                }
            }catch(Exception ex){W500Localization.ShowMessage(owner,ex.Message,W1101RoleSetupWords.Title,MessageBoxButtons.OK,MessageBoxIcon.Error);}
            finally{W6100MultiUser.CancelExclusiveMaintenance();}
        }

        /// <summary>
        /// Returns true and the version only when the archive holds exactly one manifest, at the
        /// root or under Dateien/, with the expected format tag and a four-part version. Any
        /// exception, such as a non-zip file or invalid UTF-8, yields false with version null.
        /// </summary>
        private static bool TryReadW1101PackageVersion(string file,out Version version)
        {
            version=null;
            try{
                using(var stream=File.OpenRead(file))
                using(var archive=new ZipArchive(stream,ZipArchiveMode.Read)){
                    var entries=archive.Entries.Where(x=>
                        x.FullName.Equals("W-PAKET.json",StringComparison.OrdinalIgnoreCase)||
                        x.FullName.Equals("Dateien/W-PAKET.json",StringComparison.OrdinalIgnoreCase)).ToArray();
                    // Rejects duplicates, for example both manifest paths, or entries whose names
                    // differ only in case. Also rejects sizes under 2 bytes or over 2 MiB (2 ×
                    // 1024 × 1024).
                    if(entries.Length!=1||entries[0].Length>2097152||entries[0].Length<2)return false;
                    bool root=entries[0].FullName=="W-PAKET.json",bundle=entries[0].FullName=="Dateien/W-PAKET.json";
                    if(!root&&!bundle)return false;
                    string text;
                    // The decoder throws on invalid byte sequences, and the catch below turns that
                    // into false. Byte-order-mark detection is off.
                    using(var reader=new StreamReader(entries[0].Open(),new UTF8Encoding(false,true),false))
                        text=reader.ReadToEnd();
                    var manifest=SmxJsonParser.Parse(text);
                    var format=manifest.Get("Format");var technical=manifest.Get("TechnicalVersion");
                    if(format==null||format.AsString()!="DRALEVEX-W-PAKET-1"||technical==null)return false;
                    string value=technical.AsString();
                    Version parsed;if(string.IsNullOrEmpty(value)||!System.Text.RegularExpressions.Regex.IsMatch(value,@"\A[0-9]+\.[0-9]+\.[0-9]+\.[0-9]+\z")||!Version.TryParse(value,out parsed)||parsed.Revision<0)return false;
                    version=parsed;return true;
                }
            }catch{version=null;return false;}
        }

        /// <summary>
        /// Writes the grid as semicolon-separated CSV, with a header row of column headers, using
        /// the cells' formatted values in the current culture so the file matches what is on
        /// screen.
        /// </summary>
        private void W1101ExportGridCsv(DataGridView grid)
        {
            try{
                var columns=grid.Columns.Cast<DataGridViewColumn>().Where(x=>x.Visible).OrderBy(x=>x.DisplayIndex).ToList();var rows=grid.Rows.Cast<DataGridViewRow>().Where(x=>!x.IsNewRow&&x.Visible).ToList();
                // Checked before the file dialog, so an empty grid never prompts for a file name.
                if(rows.Count==0){W500Localization.ShowMessage("Keine Daten zur Ausgabe vorhanden.");return;}
                using(var dialog=new SaveFileDialog{Filter="CSV (*.csv)|*.csv",FileName="W-Auswertung-"+DateTime.Now.ToString("yyyyMMdd-HHmmss")+".csv",OverwritePrompt=true}){
                    if(dialog.ShowDialog(this)!=DialogResult.OK)return;
                    var builder=new StringBuilder();builder.AppendLine(string.Join(";",columns.Select(x=>W1101ReportWriter.CsvCell(x.HeaderText)).ToArray()));
                    foreach(var row in rows){builder.AppendLine(string.Join(";",columns.Select(x=>W1101ReportWriter.CsvCell(Convert.ToString(row.Cells[x.Index].FormattedValue,System.Globalization.CultureInfo.CurrentCulture))).ToArray()));}
                    W1101ReportWriter.WriteCsv(dialog.FileName,builder.ToString());W500Localization.ShowMessage("CSV-Datei wurde gespeichert.");
                }
            }catch(Exception ex){W500Localization.ShowMessage(ex.Message,"CSV",MessageBoxButtons.OK,MessageBoxIcon.Error);}
        }

        /// <summary>
        /// Turns each row into a labelled text block, paginates the blocks, and lets the user save
        /// a PDF or print. Both outputs use the same page list.
        /// </summary>
        private void W1101PrintGrid(DataGridView grid,string title)
        {
            try{
                var columns=grid.Columns.Cast<DataGridViewColumn>().Where(x=>x.Visible).OrderBy(x=>x.DisplayIndex).ToList();var rows=grid.Rows.Cast<DataGridViewRow>().Where(x=>!x.IsNewRow&&x.Visible).ToList();
                // Each row gives a "[n]" line, one "Header: value" line per column, and a blank
                // line. Two rows with three columns give 2 × (1 + 3 + 1) = 10 lines.
                var lines=new List<string>();int number=0;foreach(var row in rows){number++;lines.Add("["+number.ToString(CultureInfo.InvariantCulture)+"]");foreach(var column in columns)lines.Add(column.HeaderText+": "+Convert.ToString(row.Cells[column.Index].FormattedValue,System.Globalization.CultureInfo.CurrentCulture));lines.Add("");}
                // Lines are empty only when there are no rows. Rows with no visible columns still
                // produce number and blank lines.
                if(lines.Count==0){W500Localization.ShowMessage("Keine Daten zur Ausgabe vorhanden.");return;}
                var pages=W1101ReportWriter.Paginate(lines);
                using(var choice=new Form{Text=W500Localization.ProgramText("Ausgabe wählen"),Size=new Size(530,190),MinimumSize=new Size(480,180),StartPosition=FormStartPosition.CenterParent})
                {
                    var buttons=new FlowLayoutPanel{Dock=DockStyle.Fill,Padding=new Padding(20),WrapContents=true};
                    // The choice dialog's result picks the output: Yes means PDF, No means print,
                    // Cancel does nothing.
                    var pdf=new Button{Text=W500Localization.ProgramText("PDF speichern"),AutoSize=true,Height=42,DialogResult=DialogResult.Yes};
                    var print=new Button{Text=W500Localization.ProgramText("Drucken"),AutoSize=true,Height=42,DialogResult=DialogResult.No};
                    var cancel=new Button{Text=W500Localization.ProgramText("Abbrechen"),AutoSize=true,Height=42,DialogResult=DialogResult.Cancel};
                    buttons.Controls.AddRange(new Control[]{pdf,print,cancel});choice.Controls.Add(buttons);choice.CancelButton=cancel;
                    var result=W400ThemeManager.ShowDialogPrepared(choice,this);
                    if(result==DialogResult.Yes)
                    {
                        using(var dialog=new SaveFileDialog{Filter="PDF (*.pdf)|*.pdf",FileName="W-Auswertung-"+DateTime.Now.ToString("yyyyMMdd-HHmmss")+".pdf",OverwritePrompt=true})
                            if(dialog.ShowDialog(this)==DialogResult.OK)W1101ReportWriter.WritePdf(dialog.FileName,title,pages);
                    }
                    else if(result==DialogResult.No)
                    using(var document=new PrintDocument())
                    using(var dialog=new PrintDialog{Document=document,UseEXDialog=true,AllowSelection=false,AllowSomePages=false})
                    {
                        // pageIndex is shared by the handlers below and counts pages across
                        // PrintPage calls.
                        document.DocumentName=title;int pageIndex=0;
                        // Resetting here makes each print run start again at the first page.
                        document.BeginPrint+=delegate{pageIndex=0;};
                        document.PrintPage+=delegate(object sender,PrintPageEventArgs args){
                            // Each page is rendered as a bitmap showing "page n of total" and is
                            // released after drawing.
                            using(var bitmap=W1101ReportWriter.Render(title,pages[pageIndex],pageIndex+1,pages.Count)){
                                // Fits the bitmap inside the margins and keeps its aspect ratio. A
                                // 1300×1500 bitmap in a 650×900 margin gives min(0.5, 0.6) = 0.5
                                // and is drawn at 650×750.
                                float scale=Math.Min(args.MarginBounds.Width/(float)bitmap.Width,args.MarginBounds.Height/(float)bitmap.Height);
                                args.Graphics.DrawImage(bitmap,args.MarginBounds.Left,args.MarginBounds.Top,bitmap.Width*scale,bitmap.Height*scale);
                            }
                            // Asks for another page until every page in the list has been drawn.
                            pageIndex++;args.HasMorePages=pageIndex<pages.Count;
                        };
                        if(dialog.ShowDialog(this)==DialogResult.OK)document.Print();
                    }
                }
            }catch(Exception ex){W500Localization.ShowMessage(ex.Message,"PDF / Druck",MessageBoxButtons.OK,MessageBoxIcon.Error);}
        }
    }
}
