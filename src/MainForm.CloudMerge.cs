/*
 * Runs the settings dialog for cloud-folder sync, backup and restore, and adds a few helper types
 * and layout panels for the main form. Merge and restore share one path: load the authoritative
 * data with its generation, build snapshots, apply them to the serialized XML, and show a preview
 * and a confirmation. They then re-check that the cloud files and the local data are unchanged,
 * write a safety snapshot and save with the original generation. Sync snapshots are files named
 * "W-sync-…" and backups are "W-backup-…", and both names carry a sortable UTC timestamp. The two
 * panel classes shift their bounds by a lift in millimetres while keeping chosen children in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

namespace SchiesssportManagerW
{
public partial class MainForm
    {
        /// <summary>
        /// Exact-format date patterns, from day-first dotted or slashed dates through ISO dates
        /// with times to the round-trip form, where FFFFFFF drops trailing zero fractions and K
        /// takes an optional zone.
        /// </summary>
        private static readonly string[] StableImportedDateFormats = new string[] { "dd.MM.yyyy", "d.M.yyyy", "yyyy-MM-dd", "dd/MM/yyyy", "d/M/yyyy", "dd.MM.yyyy HH:mm:ss", "d.M.yyyy H:mm:ss", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFFK" };
        private static readonly string[] DocumentLanguageCodes = new string[] { "DE", "RU", "EN", "NL", "FR", "ES", "PT", "EL" };

        /// <summary>
        /// The settings must have sync enabled and there must be no unsaved edits, otherwise it
        /// throws before any file is read. W2500Authority is called with false here and with true
        /// again before the re-checks that precede the save.
        /// </summary>
        private async Task W2500Merge(Form owner, W2500Settings settings)
        {
            W2500Authority(false);
            if (!settings.SyncEnabled) throw new InvalidOperationException(W2500Text.T("Off"));
            if (hasUnsavedChanges) throw new InvalidOperationException(W2500Text.T("Changed"));
            long generation;
            // The generation read here is passed to the save later, and it is compared again just
            // before the save.
            AppData loadedRemote = W6100MultiUser.LoadAuthoritativeData(out generation);
            NormalizeLoadedData(loadedRemote);
            // beforeXml is the state every later check compares against, and it is the input that
            // the merged snapshot is applied onto.
            string beforeXml = W2500Xml(loadedRemote);
            W2500Snapshot local = W2500LocalState.Track(beforeXml, settings);
            // The snapshot stored in baseline.json is passed to every Merge call as its baseline.
            W2500Snapshot baseline = W2500LocalState.Read("baseline.json", settings);
            var cloud = new W2500CloudFolder(settings);
            // names and hashes are filled on the background thread and kept, so the cloud folder
            // can be re-checked after the user confirms.
            List<string> names=null; var hashes=new Dictionary<string,string>();
            var remoteSnapshots = await Task.Run(() =>
            {
                // The read limit counts UTF-8 bytes across all sync files together. For example,
                // three files of 100,000,000 bytes pass the first two reads and throw on the
                // third, because the running total reaches 300,000,000.
                names = cloud.List("W-sync-"); var result = new List<W2500Snapshot>(); long total = 0;
                foreach (string name in names)
                {
                    string encoded = cloud.Read(name); total += Encoding.UTF8.GetByteCount(encoded);
                    if (total>256000000L) throw new InvalidDataException("Sync-Leselimit");
                    // Each file's hash is taken from the raw encoded text before decoding, so a
                    // later re-read can be compared without decoding again.
                    hashes[name]=W2500SyncCore.Hash(encoded); result.Add(W2500SyncCore.Decode(encoded, settings.Group));
                }
                return W2500Maximal(result);
            });
            // Remote snapshots are folded in one after another, so each merge starts from the
            // result of the previous one. The callback returns true to keep the cloud value and
            // false to keep the local one.
            W2500Snapshot merged = local;
            foreach (W2500Snapshot remote in remoteSnapshots)
            {
                var conflicts = new List<W2500Conflict>();
                merged = W2500SyncCore.Merge(merged, remote, baseline, conflict =>
                {
                    using (var chooser = new Form { Text=W2500Text.T("Conflict"), Size=new Size(980,620), StartPosition=FormStartPosition.CenterParent, Font=new Font("Segoe UI",10), Tag="NO_LOCALIZE" })
                    {
                        // The record is looked up first in the merge so far, then in the remote
                        // snapshot. First throws if neither has the key.
                        W2500Record current = merged.Records.FirstOrDefault(x => x.Key==conflict.RecordKey) ?? remote.Records.First(x => x.Key==conflict.RecordKey);
                        var head = new Label { Text = W2500Friendly(current) + "\r\n" + W2500FieldName(conflict.Field), Dock=DockStyle.Top, Height=70, Padding=new Padding(12), Tag="NO_LOCALIZE" };
                        var table = new TableLayoutPanel { Dock=DockStyle.Fill, ColumnCount=2, Padding=new Padding(12) }; table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,50)); table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,50));
                        table.Controls.Add(new TextBox { Text=W2500DisplayValue(conflict.Local), ReadOnly=true, Multiline=true, Dock=DockStyle.Fill, ScrollBars=ScrollBars.Vertical },0,0);
                        table.Controls.Add(new TextBox { Text=W2500DisplayValue(conflict.Remote), ReadOnly=true, Multiline=true, Dock=DockStyle.Fill, ScrollBars=ScrollBars.Vertical },1,0);
                        var buttons = new FlowLayoutPanel { Dock=DockStyle.Bottom, AutoSize=true, Padding=new Padding(10) }; bool chosen=false; bool useRemote=false;
                        buttons.Controls.Add(W2500Button("Local", (s,e) => { chosen=true; chooser.DialogResult=DialogResult.OK; })); buttons.Controls.Add(W2500Button("Cloud", (s,e) => { chosen=true; useRemote=true; chooser.DialogResult=DialogResult.OK; })); buttons.Controls.Add(W2500Button("Close", (s,e) => { chooser.DialogResult=DialogResult.Cancel; }));
                        chooser.Controls.Add(table); chooser.Controls.Add(head); chooser.Controls.Add(buttons); W400ThemeManager.ApplyNow(chooser);
                        // A window closed without pressing Local or Cloud throws
                        // OperationCanceledException, which aborts the whole merge before anything
                        // is saved or written. The Close button has the same effect.
                        if (chooser.ShowDialog(owner)!=DialogResult.OK || !chosen) throw new OperationCanceledException(); return useRemote;
                    }
                }, conflicts);
            }
            string mergedXml = W2500SyncCore.ApplyToXml(beforeXml, merged);
            // The merged XML is parsed and normalized before the preview, so a result that cannot
            // be read fails before the user is asked anything.
            AppData candidate = W2500ReadData(mergedXml); NormalizeLoadedData(candidate);
            // The preview shows the local state and the merged state side by side. A cancel
            // returns quietly.
            if (!W2500Review(owner, W2500Text.T("Preview"), W2500Changes(local, merged, false), W2500Changes(local, merged, true), "Apply")) return;
            W2500Authority(true); if (!W2500Confirm(owner, W2500Text.T("Merge"))) return;
            // The file list must match the earlier one name for name and in the same order
            // (SequenceEqual), and every file's hash must be unchanged, or the merge stops.
            await Task.Run(() => { var currentNames=cloud.List("W-sync-"); if (!currentNames.SequenceEqual(names)) throw new InvalidOperationException(W2500Text.T("Changed")); foreach (string name in names) if (W2500SyncCore.Hash(cloud.Read(name))!=hashes[name]) throw new InvalidOperationException(W2500Text.T("Changed")); });
            W2500Authority(true);
            long currentGeneration; AppData currentData=W6100MultiUser.LoadAuthoritativeData(out currentGeneration); NormalizeLoadedData(currentData);
            // The local data must still have the same generation and the same serialized content
            // as when the merge began.
            if (currentGeneration != generation || W2500SyncCore.Hash(W2500Xml(currentData))!=W2500SyncCore.Hash(beforeXml)) throw new InvalidOperationException(W2500Text.T("Changed"));
            // The current data is written into the data directory's recovery folder before it is
            // overwritten, and the returned text is shown to the user in both the success message
            // and the failure message.
            string safety = W6100DataSafety.CreateVerifiedMergedSnapshot(currentData, Path.Combine(dataDirectory,"Datenrettung"), "VOR-ONEDRIVE-ABGLEICH");
            // The selected competition is remembered by Id and looked up again in the saved data.
            // It becomes null if no competition with that Id remains.
            string selectedCompetition = current == null ? "" : current.Id;
            // Saving with the original generation ties the write to the state that was checked.
            // The known generation is then copied so later loads compare against the new one.
            data=W6100MultiUser.SaveAuthoritativeData(candidate,generation); w6100LoadedGeneration=W6100MultiUser.KnownGeneration; NormalizeLoadedData(data);
            current=data.Competitions.FirstOrDefault(x=>x!=null && x.Id==selectedCompetition);
            RefreshHistory(); RefreshParticipantViews();
            W2500Snapshot applied=W2500SyncCore.Capture(W2500Xml(data), merged, settings.Group, settings.Device);
            // The invariant-culture timestamp yyyyMMdd-HHmmss makes ordinal name order match time
            // order.
            string filename="W-sync-"+DateTime.UtcNow.ToString("yyyyMMdd-HHmmss",System.Globalization.CultureInfo.InvariantCulture)+"-"+applied.SnapshotId+".json";
            // tracked.json is written first and the cloud file second. baseline.json advances only
            // after the cloud write succeeds. If any step fails, the local save has already
            // happened, so the message says so and includes the safety snapshot text.
            try { W2500LocalState.Write("tracked.json",applied); await Task.Run(()=>cloud.WriteVerified(filename,applied)); W2500LocalState.Write("baseline.json",applied); }
            catch(Exception ex){ throw new InvalidOperationException(W2500Text.T("LocalAppliedCloudPending")+"\r\n"+safety+"\r\n"+ex.Message,ex); }
            MessageBox.Show(owner, W2500Text.T("Verified")+"\r\n\r\n"+safety, W2500Text.T("Title"));
        }
        /// <summary>
        /// Returns false when the user cancels the review or the confirmation, and true once the
        /// backup file has been written.
        /// </summary>
        private async Task<bool> W2500Backup(Form owner, W2500Settings settings)
        {
            W2500Authority(false); if (!settings.BackupEnabled) throw new InvalidOperationException(W2500Text.T("Off"));
            long generation; AppData loaded=W6100MultiUser.LoadAuthoritativeData(out generation); NormalizeLoadedData(loaded);
            // The same snapshot is shown on both sides of the review, because a backup only copies
            // the current state.
            W2500Snapshot snapshot=W2500LocalState.Track(W2500Xml(loaded),settings);
            if (!W2500Review(owner, W2500Text.T("MakeBackup"), W2500Summary(snapshot), W2500Summary(snapshot), "MakeBackup")) return false;
            if (!W2500Confirm(owner,W2500Text.T("MakeBackup"))) return false;
            string name="W-backup-"+DateTime.UtcNow.ToString("yyyyMMdd-HHmmss",System.Globalization.CultureInfo.InvariantCulture)+"-"+snapshot.SnapshotId+".json";
            await Task.Run(()=>new W2500CloudFolder(settings).WriteVerified(name,snapshot));
            return true;
        }
        /// <summary>
        /// Follows the merge path, but the applied snapshot comes from one backup file the user
        /// picks instead of from the merged sync files.
        /// </summary>
        private async Task W2500Restore(Form owner, W2500Settings settings)
        {
            W2500Authority(false); if (!settings.BackupEnabled) throw new InvalidOperationException(W2500Text.T("Off"));
            if (hasUnsavedChanges) throw new InvalidOperationException(W2500Text.T("Changed"));
            var cloud=new W2500CloudFolder(settings); var names=await Task.Run(()=>cloud.List("W-backup-"));
            if (names.Count==0){ MessageBox.Show(owner,W2500Text.T("Empty"),W2500Text.T("Title")); return; }
            // Names sort ordinally in descending order, so the newest timestamp comes first.
            // Preview closes the list only while an item is selected, so selected is set whenever
            // OK is returned.
            string selected; using (var choose=new Form{Text=W2500Text.T("Restore"),StartPosition=FormStartPosition.CenterParent,Size=new Size(880,500),Font=new Font("Segoe UI",10),Tag="NO_LOCALIZE"})
            { var list=new ListBox{Dock=DockStyle.Fill}; foreach(string n in names.OrderByDescending(x=>x,StringComparer.Ordinal)) list.Items.Add(n); var buttons=new FlowLayoutPanel{Dock=DockStyle.Bottom,AutoSize=true,Padding=new Padding(10)}; buttons.Controls.Add(W2500Button("Preview",(s,e)=>{if(list.SelectedItem!=null)choose.DialogResult=DialogResult.OK;})); buttons.Controls.Add(W2500Button("Close",(s,e)=>{choose.DialogResult=DialogResult.Cancel;})); choose.Controls.Add(list); choose.Controls.Add(buttons); W400ThemeManager.ApplyNow(choose); if(choose.ShowDialog(owner)!=DialogResult.OK) return; selected=list.SelectedItem.ToString(); }
            string payload=await Task.Run(()=>cloud.Read(selected)); var snapshot=W2500SyncCore.Decode(payload,settings.Group);
            long generation; AppData loaded=W6100MultiUser.LoadAuthoritativeData(out generation); NormalizeLoadedData(loaded); string beforeXml=W2500Xml(loaded);
            W2500Snapshot local=W2500LocalState.Track(beforeXml,settings);
            // The backup snapshot is applied onto the current XML and parsed before the review, so
            // an unreadable backup fails early.
            string outXml=W2500SyncCore.ApplyToXml(beforeXml,snapshot); AppData candidate=W2500ReadData(outXml); NormalizeLoadedData(candidate);
            if (!W2500Review(owner, W2500Text.T("Restore"), W2500Changes(local, snapshot, false), W2500Changes(local, snapshot, true), "Restore")) return;
            W2500Authority(true);
            if (!W2500Confirm(owner,W2500Text.T("Restore"))) return;
            // The chosen file is read again after confirmation. Its hash must equal the hash of
            // the payload that was previewed.
            if (W2500SyncCore.Hash(await Task.Run(()=>cloud.Read(selected)))!=W2500SyncCore.Hash(payload)) throw new InvalidOperationException(W2500Text.T("Changed")); W2500Authority(true); long currentGeneration; AppData currentData=W6100MultiUser.LoadAuthoritativeData(out currentGeneration); NormalizeLoadedData(currentData);
            if (currentGeneration != generation || W2500SyncCore.Hash(W2500Xml(currentData))!=W2500SyncCore.Hash(beforeXml)) throw new InvalidOperationException(W2500Text.T("Changed"));
            string safety=W6100DataSafety.CreateVerifiedMergedSnapshot(currentData,Path.Combine(dataDirectory,"Datenrettung"),"VOR-ONEDRIVE-WIEDERHERSTELLUNG");
            string selectedCompetition = current == null ? "" : current.Id;
            data=W6100MultiUser.SaveAuthoritativeData(candidate,generation); w6100LoadedGeneration=W6100MultiUser.KnownGeneration; NormalizeLoadedData(data);
            current=data.Competitions.FirstOrDefault(x=>x!=null && x.Id==selectedCompetition);
            // After saving, the restored data is tracked as the new local state.
            RefreshHistory(); RefreshParticipantViews(); W2500LocalState.Track(W2500Xml(data),settings);
            MessageBox.Show(owner,W2500Text.T("Verified")+"\r\n\r\n"+safety,W2500Text.T("Title"));
        }
        /// <summary>
        /// A null value is shown as "∅". XML with one plain element shows its text. Nested XML
        /// shows one "field: value" line for each leaf descendant, so
        /// "&lt;a&gt;&lt;b&gt;1&lt;/b&gt;&lt;c&gt;2&lt;/c&gt;&lt;/a&gt;" gives two lines for b and
        /// c. If parsing throws, the raw string is returned.
        /// </summary>
        private static string W2500DisplayValue(string value)
        {
            if (value == null) return "∅";
            try { XElement elementValue=W2500SyncCore.SafeXml(value); if (!elementValue.HasElements) return elementValue.Value; return string.Join("\r\n",elementValue.Descendants().Where(x => !x.HasElements).Select(x => W2500FieldName(x.Name.LocalName)+": "+x.Value)); }
            catch { return value; }
        }
        /// <summary>
        /// Builds the preview text for one side of a comparison. Records are matched by Key, keys
        /// are walked in ordinal order, and records are skipped when the Deleted flag, the field
        /// count and every field value are equal. ToDictionary throws if a snapshot holds the same
        /// key twice.
        /// </summary>
        private static string W2500Changes(W2500Snapshot before, W2500Snapshot after, bool showAfter)
        {
            var sb=new StringBuilder();
            var b=before.Records.ToDictionary(x=>x.Key); var a=after.Records.ToDictionary(x=>x.Key);
            foreach (string key in b.Keys.Union(a.Keys).OrderBy(x=>x,StringComparer.Ordinal))
            {
                W2500Record old,changed; b.TryGetValue(key,out old); a.TryGetValue(key,out changed);
                if (old != null && changed != null && old.Deleted==changed.Deleted && old.Fields.Count==changed.Fields.Count && old.Fields.All(f => changed.Fields.ContainsKey(f.Key) && f.Value==changed.Fields[f.Key])) continue;
                // The header always names the record from the newer side when it exists. The
                // listed fields come from the side chosen by showAfter. For example, a key that
                // exists only in after, shown with showAfter false, gets its name from the new
                // record and the line "∅".
                W2500Record record=showAfter ? changed : old;
                sb.AppendLine(W2500Friendly(changed ?? old));
                if (record == null || record.Deleted) sb.AppendLine("  ∅");
                else foreach(var field in record.Fields) sb.AppendLine("  "+W2500FieldName(field.Key)+": "+W2500DisplayValue(field.Value));
                sb.AppendLine();
            }
            // When no record differs, the summary of the chosen snapshot is shown instead of an
            // empty text.
            if (sb.Length==0) return W2500Summary(showAfter?after:before);
            return sb.ToString();
        }
        /// <summary>
        /// In client mode the dialog is refused with a message, and nothing else opens.
        /// </summary>
        private void ShowW2500OneDrive()
        {
            if (W6100MultiUser.ClientModeSelected || W6100MultiUser.IsClient) { MessageBox.Show(this,W2500Text.T("W1"),W2500Text.T("Title")); return; }
            var settings=W2500LocalState.LoadSettings();
            using (var form=new Form { Text=W2500Text.T("Title"), StartPosition=FormStartPosition.CenterParent, Size=new Size(970,660), MinimumSize=new Size(750,500), Font=new Font("Segoe UI",10), Tag="NO_LOCALIZE" })
            {
                // Rows 0 and 1 hold the checkboxes, rows 2 to 4 the labelled text boxes, row 5 the
                // buttons and row 6 the status.
                var layout=new TableLayoutPanel{Dock=DockStyle.Fill,Padding=new Padding(18),ColumnCount=2,RowCount=7,AutoScroll=true}; layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,35)); layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,65));
                var sync=new CheckBox { Text=W2500Text.T("Sync"), Checked=settings.SyncEnabled, AutoSize=true, Tag="NO_LOCALIZE" };
                var backup=new CheckBox { Text=W2500Text.T("Backup"), Checked=settings.BackupEnabled, AutoSize=true, Tag="NO_LOCALIZE" };
                var username=new TextBox { Text=settings.Username, Dock=DockStyle.Fill };
                var password=new TextBox { UseSystemPasswordChar=true, Dock=DockStyle.Fill };
                var folder=new TextBox { Text=settings.Folder, Dock=DockStyle.Fill };
                var status=new Label { AutoSize=true, MaximumSize=new Size(850,0), Tag="NO_LOCALIZE" };
                layout.Controls.Add(sync,0,0); layout.SetColumnSpan(sync,2); layout.Controls.Add(backup,0,1); layout.SetColumnSpan(backup,2);
                var fields=new Control[]{username,password,folder}; var labels=new[]{"User","Password","Folder"};
                for(int i=0;i<fields.Length;i++){ layout.Controls.Add(new Label{Text=W2500Text.T(labels[i]),AutoSize=true,MaximumSize=new Size(280,0),Tag="NO_LOCALIZE"},0,i+2); layout.Controls.Add(fields[i],1,i+2); }
                var actions=new FlowLayoutPanel{Dock=DockStyle.Fill,AutoSize=true,WrapContents=true}; layout.Controls.Add(actions,0,5); layout.SetColumnSpan(actions,2); layout.Controls.Add(status,0,6); layout.SetColumnSpan(status,2);
                // The password is stored only when something was typed, and the box is then
                // cleared, so an empty box keeps the remembered password. The username and folder
                // are trimmed before saving.
                Action persist=()=>{ W2500Settings s=W2500LocalState.LoadSettings(); s.SyncEnabled=sync.Checked; s.BackupEnabled=backup.Checked; s.Username=username.Text.Trim(); s.Folder=folder.Text.Trim(); if(!string.IsNullOrWhiteSpace(password.Text)) s.RememberedPassword=password.Text; W2500LocalState.SaveSettings(s); password.Text=""; };
                // saveFlags writes only the two checkboxes and leaves the other stored settings as
                // loaded. After Create sets resetFlags, run stops calling saveFlags for the rest
                // of this dialog.
                Action saveFlags=()=>{ W2500Settings s=W2500LocalState.LoadSettings(); s.SyncEnabled=sync.Checked; s.BackupEnabled=backup.Checked; W2500LocalState.SaveSettings(s); }; bool resetFlags=false;
                // Each action reads the stored settings when it starts and begins on the UI thread,
                // which its dialogs need. Task failures arrive wrapped, so the inner exception is what
                // the user sees. The form is disabled until the continuation re-enables it on the UI thread.
                Action<Func<Task>> run=function =>{ if(!resetFlags) saveFlags(); settings=W2500LocalState.LoadSettings(); form.UseWaitCursor=form.Enabled=false; function().ContinueWith(t=>{ form.BeginInvoke(new Action(()=>{ form.UseWaitCursor=form.Enabled=true; if(t.IsFaulted){ status.Text=W2500Error(t.Exception==null?null:t.Exception.InnerException); MessageBox.Show(form,status.Text,W2500Text.T("Title"),MessageBoxButtons.OK,MessageBoxIcon.Warning); } else status.Text=W2500Summary(); })); }); };
                // Each action lambda reads the captured settings variable only when run invokes
                // it, which is after run has reloaded the settings, so actions see the current
                // stored values. Create passes a clone.
                actions.Controls.Add(W2500Button("Browse",(s,e)=>{ using(var dialog=new FolderBrowserDialog{SelectedPath=folder.Text}) if(dialog.ShowDialog(form)==DialogResult.OK) folder.Text=dialog.SelectedPath; })); actions.Controls.Add(W2500Button("Save",(s,e)=>{ persist(); status.Text=W2500Summary(); })); actions.Controls.Add(W2500Button("Test",(s,e)=>run(()=>W2500Test(form,settings)))); actions.Controls.Add(W2500Button("Create",(s,e)=>{ resetFlags=true; run(()=>W2500Enable(form,settings.Clone())); })); actions.Controls.Add(W2500Button("Merge",(s,e)=>run(()=>W2500Merge(form,settings)))); actions.Controls.Add(W2500Button("MakeBackup",(s,e)=>run(()=>W2500Backup(form,settings)))); actions.Controls.Add(W2500Button("Restore",(s,e)=>run(()=>W2500Restore(form,settings)))); actions.Controls.Add(W2500Button("Help",(s,e)=>MessageBox.Show(form,W2500Text.T("HelpText"),W2500Text.T("Title")))); actions.Controls.Add(W2500Button("Close",(s,e)=>form.DialogResult=DialogResult.Cancel));
                // A checkbox change is stored at once, without pressing Save.
                sync.CheckedChanged += (s,e)=>saveFlags(); backup.CheckedChanged += (s,e)=>saveFlags();
                form.Controls.Add(layout); W400ThemeManager.ApplyNow(form); W400ThemeManager.ShowDialogPrepared(form,this);
            }
        }

        /// <summary>
        /// Holds one mobile session, competition and participant result as a single choice.
        /// </summary>
        private sealed class W2103ReturnChoice
        {
            internal MobileSessionRecord Mobile;
            internal CompetitionRecord Competition;
            internal ParticipantResult Participant;
        }

        /// <summary>
        /// The text shown for an entry in a list: the member's full name, followed by " · " and the
        /// club when the club is not blank. With no member it shows the localized all-shooters
        /// text.
        /// </summary>
        private sealed class W1101ShooterChoice : ShooterRow
        {
            public override string ToString()
            {
                if (Member != null) return Member.FullName + (string.IsNullOrWhiteSpace(Member.Club) ? "" : " · " + Member.Club);
                return W1101Text.T("AllShooters");
            }
        }

        /// <summary>
        /// Holds the period selector, the from and to pickers, and the panel that contains them.
        /// </summary>
        private sealed class W1101PeriodControls
        {
            internal ComboBox Period;
            internal DateTimePicker From;
            internal DateTimePicker To;
            internal FlowLayoutPanel Panel;
        }

        /// <summary>
        /// Derives from InvalidOperationException, so handlers for that type also catch it, while a
        /// handler for this type alone can tell a generation conflict apart.
        /// </summary>
        private sealed class W6100GenerationConflictException : InvalidOperationException
        {
            internal W6100GenerationConflictException(string message, Exception innerException) : base(message, innerException) { }
        }

        /// <summary>
        /// Moves itself up by a lift given in millimetres and grows by the same amount, so its
        /// bottom edge stays where its layout put it. Registered children are then moved back down.
        /// </summary>
        private sealed class W10ButtonLiftTableLayoutPanel : TableLayoutPanel
        {
            private readonly double liftMillimetres;
            private bool applyingStationaryBounds;
            private Rectangle lastRequestedBounds;
            private Rectangle lastAppliedBounds;
            private bool hasLastAppliedBounds;
            private int lastAppliedDpi;
            private readonly HashSet<Control> stationaryControls = new HashSet<Control>();

            internal W10ButtonLiftTableLayoutPanel(double liftMillimetres)
            {
                // A negative lift is clamped to zero, which turns the panel into a plain
                // TableLayoutPanel.
                this.liftMillimetres = Math.Max(0d, liftMillimetres);
            }

            /// <summary>
            /// A null array and null entries are ignored. The set ignores duplicates.
            /// </summary>
            internal void KeepAtOriginalVerticalPosition(params Control[] controls)
            {
                if (controls == null) return;
                foreach (Control control in controls)
                    if (control != null) stationaryControls.Add(control);
            }

            /// <summary>
            /// Without a parent, or with no lift, bounds pass through unchanged and the remembered
            /// state is cleared, so the next lifted call starts fresh.
            /// </summary>
            protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
            {
                if (Parent == null || liftMillimetres <= 0d)
                {
                    base.SetBoundsCore(x, y, width, height, specified);
                    hasLastAppliedBounds = false;
                    return;
                }
                int dpi = W2309DeviceDpi(this);
                int lift = W2309LogicalMillimetres(this, liftMillimetres);
                bool everything = specified == BoundsSpecified.None;
                bool setsY = everything || (specified & BoundsSpecified.Y) != 0;
                bool setsHeight = everything || (specified & BoundsSpecified.Height) != 0;
                bool sameDpi = hasLastAppliedBounds && dpi == lastAppliedDpi;
                // An incoming y that equals the y applied last time, and differs from the y last
                // requested, is the panel's own applied bound being sent back. It is not lifted
                // again. For example, with a lift of 8, a request for y 100 and height 50 applies
                // y 92 and height 58. A later call with y 92 is treated as an echo, so the panel
                // does not creep up another 8 each time. A DPI change turns echo detection off
                // because the lift in pixels changes.
                bool echoedY = sameDpi && setsY && y == lastAppliedBounds.Y && y != lastRequestedBounds.Y;
                bool echoedHeight = sameDpi && setsHeight && height == lastAppliedBounds.Height && height != lastRequestedBounds.Height;
                int appliedY = setsY && !echoedY ? y - lift : y;
                int appliedHeight = setsHeight && !echoedHeight ? height + lift : height;
                // requested keeps the bounds callers asked for, before the lift, and takes over
                // only the parts named in specified.
                Rectangle requested = hasLastAppliedBounds ? lastRequestedBounds : Bounds;
                if (everything || (specified & BoundsSpecified.X) != 0) requested.X = x;
                if (setsY && !echoedY) requested.Y = y;
                if (everything || (specified & BoundsSpecified.Width) != 0) requested.Width = width;
                if (setsHeight && !echoedHeight) requested.Height = height;
                base.SetBoundsCore(x, appliedY, width, appliedHeight, specified);
                lastRequestedBounds = requested;
                lastAppliedBounds = Bounds;
                hasLastAppliedBounds = true;
                lastAppliedDpi = dpi;
            }

            /// <summary>
            /// The stationary children are adjusted after the base layout has placed them, so the
            /// lift is added once for each pass.
            /// </summary>
            protected override void OnLayout(LayoutEventArgs levent)
            {
                base.OnLayout(levent);
                ApplyStationaryBounds();
            }

            private void ApplyStationaryBounds()
            {
                // The flag stops re-entry when moving a child triggers another layout.
                // ResumeLayout(false) ends the batch without forcing a new pass.
                if (applyingStationaryBounds || stationaryControls.Count == 0) return;
                applyingStationaryBounds = true;
                SuspendLayout();
                try
                {
                    int lift = W2309LogicalMillimetres(this, liftMillimetres);
                    foreach (Control control in stationaryControls)
                    {
                        // Only children still hosted by this panel and not disposed are moved.
                        if (control == null || control.IsDisposed || control.Parent != this) continue;
                        Rectangle bounds = control.Bounds;
                        // Moving a child down by the lift cancels the panel's own upward shift, so
                        // its top stays at the unlifted position. Shrinking the height by the same
                        // amount keeps its bottom where the layout put it, with a floor of 1 pixel
                        // when the child is shorter than the lift.
                        control.SetBounds(bounds.X, bounds.Y + lift, bounds.Width, Math.Max(1, bounds.Height - lift), BoundsSpecified.Y | BoundsSpecified.Height);
                    }
                }
                finally
                {
                    ResumeLayout(false);
                    applyingStationaryBounds = false;
                }
            }
        }

        private sealed partial class W10StationaryFlowLayoutPanel : FlowLayoutPanel
        {
            private readonly double compensationMillimetres;
            private bool applyingStationaryBounds;
            private readonly HashSet<Control> stationaryControls = new HashSet<Control>();
            /// <summary>
            /// Maps each stationary child to an int bottom-margin value.
            /// </summary>
            private readonly Dictionary<Control, int> stationaryBaseBottomMargins = new Dictionary<Control, int>();

            internal W10StationaryFlowLayoutPanel(double compensationMillimetres)
            {
                // A negative compensation is clamped to zero.
                this.compensationMillimetres = Math.Max(0d, compensationMillimetres);
            }
        }
    }
}
