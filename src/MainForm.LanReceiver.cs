/*
 * Hosts a modal LAN receiver dialog plus static helpers that serialize, guard, confirm, review and
 * summarize W2500 data. The dialog starts a W2520LanServer on a chosen private address and moves
 * each incoming packet onto the UI thread as the one pending packet. The user can import that
 * packet through ImportMobileSmx via a temporary file; unless it is saved, the server is told the
 * packet failed or was rejected. Dialog state lives in the form's w2520 fields, which FormClosed
 * disposes and resets. The W2500 helpers convert AppData to and from XML, show before/after
 * comparisons, and reduce snapshot records to the versions no other copy supersedes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace SchiesssportManagerW {
    public partial class MainForm : Form {
        /// <summary>
        /// In read-only mode it shows a notice and opens no dialog, and in client mode it does
        /// nothing; otherwise it blocks until the dialog closes.
        /// </summary>
        private void ShowW2520Lan() {
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            if (W6100MultiUser.ClientModeSelected) return;
            using (var form = new Form {
                Text = W2520LanText.T("Title"), Size = new Size(850, 470), MinimumSize = new Size(680, 420),
                StartPosition = FormStartPosition.CenterParent
            }) {
                // Six rows from the top: hint, address picker, credentials, status (which takes
                // the remaining height), buttons and lifetime note, matching the RowStyles below
                // in that order.
                var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 6, Padding = new Padding(18) };
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 100));
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 38));
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 76));
                layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 48));
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 35));
                var hint = new Label { Text = W2520LanText.T("Hint"), Dock = DockStyle.Fill, Tag = "NO_LOCALIZE" };
                var address = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill, Tag = "NO_LOCALIZE" };
                // Offers only private addresses of interfaces that are up (loopback counts as up:
                // Mono reports it as Unknown; PrivateAddress admits it only with W_LOOPBACK=1).
                // Several interfaces can share an address, so duplicates are skipped.
                foreach (var item in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                    .Where(x => x.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up || x.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback))
                    foreach (var ip in item.GetIPProperties().UnicastAddresses)
                        if (W2520LanServer.PrivateAddress(ip.Address, false) && !address.Items.Contains(ip.Address.ToString())) address.Items.Add(ip.Address.ToString());
                // With no private address found, nothing is selected and Start stays disabled, so
                // the IPAddress.Parse in the Start handler only sees an address from this list.
                if (address.Items.Count > 0) address.SelectedIndex = 0;
                var credentials = new TextBox { ReadOnly = true, Multiline = true, Dock = DockStyle.Fill, Font = new Font(this.Font.FontFamily, 13), Tag = "NO_LOCALIZE" };
                w2520Status = new Label { Dock = DockStyle.Fill, Text = W2520LanText.T("Stopped"), Tag = "NO_LOCALIZE" };
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = true };
                var start = new Button { Text = W2520LanText.T("Start"), AutoSize = true, Enabled = address.Items.Count > 0 };
                var review = new Button { Text = W2520LanText.T("Review"), AutoSize = true, Enabled = false };
                var prepare = new Button { Text = W2520LanText.T("Prepare"), AutoSize = true, Enabled = false };
                var close = new Button { Text = W2520LanText.T("Close"), AutoSize = true };
                buttons.Controls.AddRange(new Control[] { start, review, prepare, close });
                // Ticks once per second after Start; it only reads the shared fields, because
                // packet arrival itself is posted through BeginInvoke.
                var polling = new Timer { Interval = 1000 };
                polling.Tick += delegate {
                    // Acknowledged appears only once w2520LastId is set and the server reports
                    // that id acknowledged; Review is enabled while a packet is pending and not
                    // yet imported.
                    if (w2520Lan != null && w2520LastId != null && w2520Lan.Acknowledged(w2520LastId))
                        w2520Status.Text = W2520LanText.T("Acknowledged");
                    review.Enabled = w2520Pending != null && !w2520Imported;
                };
                start.Click += delegate {
                    try {
                        // A second Start while a server exists is reported in the error box
                        // instead of replacing the running server.
                        if (w2520Lan != null) throw new IOException(W2520LanText.T("Already"));
                        var ip = IPAddress.Parse((String)address.SelectedItem);
                        // The callback is invoked by the server and touches no controls directly.
                        // Once the dialog is disposed, it throws so the delivery fails. Otherwise
                        // it posts the packet to the UI thread, where a newer packet replaces any
                        // earlier pending one and clears the imported flag.
                        w2520Lan = new W2520LanServer(ip, packet => {
                            if (form.IsDisposed) throw new IOException("Fenster geschlossen.");
                            form.BeginInvoke(new Action(delegate {
                                if (form.IsDisposed) return;
                                w2520Pending = packet; w2520Imported = false;
                                w2520Status.Text = W2520LanText.T("Pending"); review.Enabled = true;
                            }));
                        }, false);
                        credentials.Text = w2520Lan.Address + Environment.NewLine + W2520LanText.T("Code") + ": " + w2520Lan.Code;
                        // Address and Start lock once listening, because the server stays bound to
                        // that address until the dialog closes.
                        address.Enabled = start.Enabled = false; prepare.Enabled = true;
                        w2520Status.Text = W2520LanText.T("Waiting"); polling.Start();
                    } catch (Exception error) { W500Localization.ShowMessage(error.Message, W2520LanText.T("Title"), MessageBoxButtons.OK, MessageBoxIcon.Error); }
                };
                review.Click += delegate {
                    var packet = w2520Pending; if (packet == null || w2520Imported) return;
                    // A fresh GUID name per attempt keeps repeated reviews from colliding; the
                    // finally block deletes the file whatever the outcome.
                    var temp = Path.Combine(Path.GetTempPath(), "W-M-WLAN-" + Guid.NewGuid().ToString("N") + ".smx");
                    var saved = false; var failed = false;
                    try {
                        // Written as UTF-8 without a byte order mark; the encoder throws on
                        // invalid characters, which lands in the catch and fails the packet.
                        File.WriteAllText(temp, packet.Payload, new UTF8Encoding(false, true));
                        // The outcome depends on which callback ImportMobileSmx calls: the first
                        // sets saved, the second sets failed, and if it calls neither the packet
                        // counts as rejected.
                        ImportMobileSmx(temp, () => { saved = true; }, error => { failed = true; });
                        if (saved) {
                            w2520Imported = true; review.Enabled = false; w2520Status.Text = W2520LanText.T("Imported");
                        } else {
                            // An unsaved packet is reported to the server as failed or rejected
                            // and then dropped, so Review cannot reopen it; a saved one stays
                            // pending but is flagged imported.
                            if (failed) w2520Lan.Fail(packet.Id); else w2520Lan.Reject(packet.Id);
                            w2520Pending = null; w2520Status.Text = W2520LanText.T(failed ? "Failed" : "Rejected");
                        }
                    } catch (Exception error) {
                        // Any exception, a failed temp write included, fails the packet, drops it
                        // and shows the message.
                        w2520Lan.Fail(packet.Id); w2520Pending = null;
                        w2520Status.Text = W2520LanText.T("Failed"); W500Localization.ShowMessage(error.Message);
                    } finally { if (File.Exists(temp)) File.Delete(temp); }
                };
                prepare.Click += delegate { ShowW2103ReturnExchange(true); };
                close.Click += delegate { form.Close(); };
                // Clearing every shared field here means the next ShowW2520Lan call starts without
                // a server, so its Start passes the Already check.
                form.FormClosed += delegate {
                    polling.Stop(); polling.Dispose();
                    // Only Dispose depends on the null check; the resets after it always run.
                    if (w2520Lan != null) w2520Lan.Dispose(); w2520Lan = null; w2520Pending = null; w2520Status = null; w2520Imported = false; w2520LastId = null;
                };
                layout.Controls.Add(hint, 0, 0); layout.Controls.Add(address, 0, 1); layout.Controls.Add(credentials, 0, 2);
                layout.Controls.Add(w2520Status, 0, 3); layout.Controls.Add(buttons, 0, 4);
                layout.Controls.Add(new Label { Text = W2520LanText.T("Lifetime"), Dock = DockStyle.Fill, Tag = "NO_LOCALIZE" }, 0, 5);
                form.Controls.Add(layout); form.CancelButton = close;
                W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }

        /// <summary>
        /// Returns the XmlSerializer text of the whole AppData; because it is written to a
        /// StringWriter, the XML declaration names UTF-16.
        /// </summary>
        private static String W2500Xml(AppData value) { using (var writer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture)) { new XmlSerializer(typeof(AppData)).Serialize(writer, value); return writer.ToString(); } }
        private static AppData W2500ReadData(String xml) {
            // Any element that XmlSerializer cannot map onto AppData aborts the read with that
            // element's name instead of being skipped; the input is first parsed through
            // W2500SyncCore.SafeXml.
            var serializer = new XmlSerializer(typeof(AppData)); serializer.UnknownElement += (sender, e) => { throw new InvalidDataException("Unknown W data field: " + e.Element.LocalName); };
            using (var reader = W2500SyncCore.SafeXml(xml).CreateReader()) return (AppData)serializer.Deserialize(reader);
        }
        /// <summary>
        /// Checks in order: client mode, then a blocked data write (reporting dataLoadFailure),
        /// then read-only mode, which blocks only writes, so write=false still passes in read-only
        /// mode.
        /// </summary>
        private void W2500Authority(System.Boolean write) { if(W6100MultiUser.ClientModeSelected||W6100MultiUser.IsClient) throw new InvalidOperationException(W2500Text.T("W1")); if(dataWriteBlocked) throw new InvalidOperationException(dataLoadFailure); if(write&&readOnlyMode) throw new InvalidOperationException(W2500Text.T("ReadOnly")); }
        /// <summary>
        /// No is the default button, so pressing Enter alone does not confirm; the method returns
        /// true only for Yes.
        /// </summary>
        private static System.Boolean W2500Confirm(IWin32Window owner,String action) { return MessageBox.Show(owner,action+"\r\n\r\n"+W2500Text.T("Consent"),W2500Text.T("Title"),MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2)==DialogResult.Yes; }
        private static Button W2500Button(String key,EventHandler click) { var b=new Button{Text=W2500Text.T(key),AutoSize=true,MinimumSize=new Size(130,36),Margin=new Padding(5),Tag="NO_LOCALIZE"}; if(click!=null) b.Click+=click; return b; }
        /// <summary>
        /// Returns true only when the accept button closes the window; Close, Escape or the
        /// title-bar close button give false.
        /// </summary>
        private static System.Boolean W2500Review(IWin32Window owner,String title,String before,String after,String accept) {
            using(var form=new Form{Text=title,StartPosition=FormStartPosition.CenterParent,Size=new Size(1050,700),MinimumSize=new Size(740,450),Font=new Font("Segoe UI",10),Tag="NO_LOCALIZE"}) {
                var layout=new TableLayoutPanel{Dock=DockStyle.Fill,ColumnCount=2,RowCount=2,Padding=new Padding(12)};layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,50));layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,50));layout.RowStyles.Add(new RowStyle(SizeType.Absolute,40));layout.RowStyles.Add(new RowStyle(SizeType.Percent,100));
                layout.Controls.Add(new Label{Text=W500Localization.T("Vorher"),Dock=DockStyle.Fill,TextAlign=ContentAlignment.MiddleLeft},0,0);layout.Controls.Add(new Label{Text=W500Localization.T("Nachher"),Dock=DockStyle.Fill,TextAlign=ContentAlignment.MiddleLeft},1,0);
                layout.Controls.Add(new TextBox{Text=before,Multiline=true,ReadOnly=true,Dock=DockStyle.Fill,ScrollBars=ScrollBars.Both,WordWrap=true},0,1);layout.Controls.Add(new TextBox{Text=after,Multiline=true,ReadOnly=true,Dock=DockStyle.Fill,ScrollBars=ScrollBars.Both,WordWrap=true},1,1);
                // With right-to-left flow, Close is added first and so sits at the far right, with
                // the accept button to its left.
                var buttons=new FlowLayoutPanel{Dock=DockStyle.Bottom,AutoSize=true,FlowDirection=FlowDirection.RightToLeft,Padding=new Padding(10)};var cancel=W2500Button("Close",(a,b)=>{form.DialogResult=DialogResult.Cancel;});var ok=W2500Button(accept,(a,b)=>{form.DialogResult=DialogResult.OK;});buttons.Controls.Add(cancel);buttons.Controls.Add(ok);form.CancelButton=cancel;form.Controls.Add(layout);form.Controls.Add(buttons);W400ThemeManager.ApplyNow(form);return form.ShowDialog(owner)==DialogResult.OK;
            }
        }
        /// <summary>
        /// Joins the text of Name, Title, FirstName, LastName, Club and Code in that order, each
        /// read through SafeXml, and a #text field replaces the whole result. Example: a Members
        /// record with FirstName Anna and LastName Berg gives the Members label, a colon and "Anna
        /// Berg".
        /// </summary>
        private static String W2500Friendly(W2500Record record) {
            String text=""; foreach(var key in new[]{"Name","Title","FirstName","LastName","Club","Code"}) { String value; if(record.Fields.TryGetValue(key,out value)) text+=W2500SyncCore.SafeXml(value).Value+" "; } String leaf; if(record.Fields.TryGetValue("#text",out leaf)) text=leaf;
            // A blank joined text falls back to the localized Eintrag.
            return W2500FieldName(record.Collection)+": "+(String.IsNullOrWhiteSpace(text)?W500Localization.T("Eintrag"):text.Trim());
        }
        /// <summary>
        /// Known names map case-sensitively to fixed German labels. Any other name gets a space
        /// before each capital that follows a lower-case letter, so ScoreCards becomes Score Cards.
        /// Either result then goes through W500Localization.T.
        /// </summary>
        private static String W2500FieldName(String name) { var labels=new Dictionary<String,String>(StringComparer.Ordinal){{"Competitions","Wettkämpfe"},{"Clubs","Vereine"},{"Members","Mitglieder"},{"StartRegistrations","Startmeldungen"},{"CustomDisciplines","Eigene Disziplinen"},{"Organizations","Verbände"},{"Memberships","Mitgliedschaften"},{"ImportLogs","Importprotokolle"},{"MobileSessions","Mobile Erfassung"},{"ClubDirectory","Vereinsverzeichnis"},{"InvitationCampaigns","Einladungen"},{"Settings","Einstellungen"},{"FirstName","Vorname"},{"LastName","Nachname"},{"Name","Name"},{"Title","Titel"},{"Club","Verein"},{"Participants","Teilnehmer"},{"Date","Datum"},{"StartDate","Startdatum"},{"Email","E-Mail"},{"Phone","Telefon"},{"Street","Straße"},{"City","Ort"},{"ZipCode","Postleitzahl"},{"BirthDate","Geburtsdatum"},{"Id","Kennung"},{"#deleted","Gelöscht"}}; String label; if(!labels.TryGetValue(name,out label)) label=Regex.Replace(name,"(?<=[a-z])(?=[A-Z])"," "); return W500Localization.T(label); }
        /// <summary>
        /// Skips deleted records, writes one count line per collection in key order, and lists at
        /// most the first 100 records of each collection below it.
        /// </summary>
        private static String W2500Summary(W2500Snapshot snapshot) { var text=new StringBuilder();foreach(var item in snapshot.Records.Where(x=>!x.Deleted).GroupBy(x=>x.Collection).OrderBy(x=>x.Key)){text.AppendLine(W2500FieldName(item.Key)+": "+item.Count().ToString(System.Globalization.CultureInfo.CurrentCulture));foreach(var record in item.Take(100))text.AppendLine("  "+W2500Friendly(record));}return text.ToString(); }
        /// <summary>
        /// Groups every record version across all snapshots by record key. A version is kept only
        /// if no other version has a clock that Compare ranks 1 against it, and no identical copy
        /// (same clock, deletion flag and fields) sits in a snapshot whose id sorts ordinally
        /// lower. Example: equal clocks and fields in snapshots a and b keep only a's copy, while
        /// equal clocks with differing fields keep both. Kept records are copied, and snapshots
        /// left empty are dropped.
        /// </summary>
        private static List<W2500Snapshot> W2500Maximal(List<W2500Snapshot> snapshots) { var latest=snapshots.SelectMany(s=>s.Records.Select(r=>Tuple.Create(s.SnapshotId,r))).ToList().GroupBy(x=>x.Item2.Key).ToDictionary(x=>x.Key,x=>x.ToList());var result=new List<W2500Snapshot>();foreach(var s in snapshots){var m=new W2500Snapshot{Group=s.Group,Device=s.Device,SnapshotId=s.SnapshotId};foreach(var r in s.Records)if(!latest[r.Key].Any(x=>W2500SyncCore.Compare(x.Item2.Clock,r.Clock)==1||(W2500SyncCore.Compare(x.Item2.Clock,r.Clock)==0&&string.CompareOrdinal(x.Item1,s.SnapshotId)<0&&x.Item2.Deleted==r.Deleted&&x.Item2.Fields.Count==r.Fields.Count&&x.Item2.Fields.All(f=>r.Fields.ContainsKey(f.Key)&&r.Fields[f.Key]==f.Value))))m.Records.Add(W2500SyncCore.Copy(r));if(m.Records.Count>0)result.Add(m);}return result;}
    }
}
