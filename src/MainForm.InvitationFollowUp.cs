/*
 * Handles the follow-up stages of invitation campaigns: reminder output for several recipients,
 * re-output of one invitation, archiving campaigns one at a time or by retention age, and marking
 * a recipient as answered when a starter package or registration import arrives. Both output
 * dialogs show a preview and a mode choice. Only after OK do they write PDFs into the campaign
 * output folder and then either stop or open a mail draft, recording status and error text on each
 * recipient. Archiving takes a verified snapshot and moves the output folder through
 * ArchiveOwnedW2007OutputFolder before removing the campaign and saving. On failure,
 * TryRestoreW2007OutputFolder and RecoverFailedDataMutation undo the move and the data change
 * using a clone taken beforehand.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Returns without showing anything when the campaign or the recipient list is missing or
        /// empty. Nothing here calls SaveData, so status changes stay on the in-memory records.
        /// </summary>
        void SendW2007Reminders(InvitationCampaignRecord campaign, IList<InvitationRecipientRecord> recipients)
        {
            if (campaign == null || recipients == null || recipients.Count == 0)
                return;

            // The order of this array matters: index 0 means the mail program and index 1 means
            // PDF only, and the later SelectedIndex == 1 checks rely on it.
            var modes = new[] { W2007Text.T("Über mein normales E-Mail-Programm"), W2007Text.T("Nur PDF-Einladungen erstellen") };
            using (var form = new Form())
            {
                form.Text = W2007Text.T("Erinnerung erstellen/senden");
                form.StartPosition = FormStartPosition.CenterParent;
                form.ClientSize = new Size(720, 330);
                var mode = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
                mode.Items.AddRange(modes);
                // Only an OutputMode of exactly "PDF" preselects PDF-only output. Any other value,
                // including null, preselects the mail program.
                mode.SelectedIndex = campaign.OutputMode == "PDF" ? 1 : 0;
                // The preview lists each recipient with its club name and either its address or a
                // placeholder, so recipients without an address are visible before confirming.
                var preview = new TextBox
                {
                    Dock = DockStyle.Fill,
                    Multiline = true,
                    ReadOnly = true,
                    ScrollBars = ScrollBars.Vertical,
                    Tag = "NO_LOCALIZE",
                    Text = W2007Text.T("Wettkampf") + ": " + campaign.CompetitionName + "\r\n" +
                        W2007Text.T("Meldeschluss") + ": " + campaign.Deadline.ToString("dd.MM.yyyy") + "\r\n" +
                        W2007Text.T("Vereine") + ": " + recipients.Count + "\r\n\r\n" + string.Join("\r\n", recipients.Select(x =>
                            "- " + x.ClubName + " | " + (string.IsNullOrWhiteSpace(x.Email) ? W500Localization.ProgramText("keine E-Mail") : x.Email)).ToArray())
                };
                // With RightToLeft flow, the first control added sits at the right edge, so Cancel
                // ends up rightmost and OK to its left.
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 58, FlowDirection = FlowDirection.RightToLeft };
                var ok = MakeButton("Nach dieser Vorschau ausführen", null, true);
                var cancel = MakeButton("Abbrechen", null, false);
                ok.DialogResult = DialogResult.OK;
                cancel.DialogResult = DialogResult.Cancel;
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                // The Fill text box is added before the Top and Bottom controls so that it only
                // takes the space those docked controls leave.
                form.Controls.Add(preview);
                form.Controls.Add(mode);
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                // Anything but OK leaves the files, recipients and campaign untouched.
                if (W400ThemeManager.ShowDialogPrepared(form, this) != DialogResult.OK)
                    return;

                // A blank OutputFolder falls back to the managed Einladungen folder under
                // dataDirectory, which is the only place the archive code will later move folders
                // from.
                string folder = string.IsNullOrWhiteSpace(campaign.OutputFolder)
                    ? Path.Combine(dataDirectory, "Einladungen")
                    : campaign.OutputFolder;
                Directory.CreateDirectory(folder);
                // The host club is matched by name, ignoring case under the current culture. If no
                // club matches, null is passed on to the logo loader.
                var host = data.ClubDirectory.FirstOrDefault(x => x != null && string.Equals(x.Name, campaign.HostClub, StringComparison.CurrentCultureIgnoreCase));
                foreach (var recipient in recipients)
                {
                    // Recipients whose sanitized club names are equal share this path.
                    string path = Path.Combine(folder, "Erinnerung-" + SanitizeW1800FileName(campaign.CompetitionName) + "-" + SanitizeW1800FileName(recipient.ClubName) + ".pdf");
                    // The logo is loaded again for each recipient and disposed right after
                    // writing. The reminder PDF is written in both modes, before the mode is
                    // checked.
                    using (var logo = W31ClubDirectoryTools.ImageFromRecord(host))
                        W2007PdfWriter.WriteReminder(path, campaign, recipient, logo);
                    // PDF-only mode counts as success and clears any earlier error without
                    // checking the address.
                    if (mode.SelectedIndex == 1)
                    {
                        recipient.ReminderStatus = "Erinnerung erstellt";
                        recipient.Error = "";
                    }
                    else if (!W2007IsValidEmail(recipient.Email))
                    {
                        // The error text tells a missing address apart from one that fails
                        // W2007IsValidEmail.
                        recipient.ReminderStatus = "Erinnerung fehlgeschlagen";
                        recipient.Error = string.IsNullOrWhiteSpace(recipient.Email) ? "Keine E-Mail-Adresse hinterlegt." : "Die E-Mail-Adresse ist ungültig.";
                    }
                    else
                    {
                        // Unlike a resend, the subject and body here are fixed text with only the
                        // competition name and deadline inserted. The boolean result alone decides
                        // between the opened and failed status.
                        bool opened = W1800Mail.OpenDraft(recipient.Email, "Erinnerung – " + campaign.CompetitionName,
                            "Zu unserer Einladung liegt uns noch keine Rückmeldung vor. Bitte beachten Sie den Meldeschluss " +
                            campaign.Deadline.ToString("dd.MM.yyyy") + ".", new[] { path });
                        recipient.ReminderStatus = opened ? "Erinnerungsentwurf geöffnet" : "Erinnerung fehlgeschlagen";
                        recipient.Error = opened ? "" : "E-Mailprogramm konnte nicht geöffnet werden.";
                    }
                    // Every recipient gets a new UpdatedAt, whatever its outcome.
                    recipient.UpdatedAt = DateTime.Now;
                }
                // The campaign is stamped once after the loop, so Revision rises by exactly one
                // per confirmed run, however many recipients there are.
                campaign.ModifiedAt = DateTime.Now;
                campaign.Revision++;
            }
        }

        /// <summary>
        /// Re-outputs the invitation for one recipient, using the same confirm-first dialog pattern
        /// as the reminders but a different output step.
        /// </summary>
        void ResendW2007Invitation(InvitationCampaignRecord campaign, InvitationRecipientRecord recipient)
        {
            if (campaign == null || recipient == null)
                return;
            var modes = new[] { W2007Text.T("Über mein normales E-Mail-Programm"), W2007Text.T("Nur PDF-Einladungen erstellen") };
            using (var form = new Form())
            {
                form.Text = "Einladung erneut ausgeben";
                form.StartPosition = FormStartPosition.CenterParent;
                form.ClientSize = new Size(680, 260);
                var mode = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
                mode.Items.AddRange(modes);
                // The same rule applies as for reminders: only "PDF" preselects index 1.
                mode.SelectedIndex = campaign.OutputMode == "PDF" ? 1 : 0;
                // The current DispatchStatus is shown in its localized form so the user can see
                // what was sent before.
                var detail = new TextBox
                {
                    Dock = DockStyle.Fill,
                    Multiline = true,
                    ReadOnly = true,
                    Tag = "NO_LOCALIZE",
                    Text = W500Localization.ProgramText("Verein: ") + recipient.ClubName +
                        W500Localization.ProgramText("\r\nE-Mail: ") + (string.IsNullOrWhiteSpace(recipient.Email) ? W500Localization.ProgramText("nicht hinterlegt") : recipient.Email) +
                        W500Localization.ProgramText("\r\nBisheriger Status: ") + W500Localization.ProgramText(recipient.DispatchStatus) +
                        W500Localization.ProgramText("\r\n\r\nDie Ausgabe wird erst nach Ihrer Bestätigung erneut ausgeführt.")
                };
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 58, FlowDirection = FlowDirection.RightToLeft };
                var ok = MakeButton("Erneut ausgeben", null, true);
                var cancel = MakeButton("Abbrechen", null, false);
                ok.DialogResult = DialogResult.OK;
                cancel.DialogResult = DialogResult.Cancel;
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                form.Controls.Add(detail);
                form.Controls.Add(mode);
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (W400ThemeManager.ShowDialogPrepared(form, this) != DialogResult.OK)
                    return;

                string folder = string.IsNullOrWhiteSpace(campaign.OutputFolder) ? Path.Combine(dataDirectory, "Einladungen") : campaign.OutputFolder;
                Directory.CreateDirectory(folder);
                // An existing invitation PDF is reused. A new one, named with the Einladung-
                // prefix, is generated only when PdfPath is blank or the file is gone.
                if (string.IsNullOrWhiteSpace(recipient.PdfPath) || !File.Exists(recipient.PdfPath))
                {
                    recipient.PdfPath = Path.Combine(folder, "Einladung-" + SanitizeW1800FileName(campaign.CompetitionName) + "-" + SanitizeW1800FileName(recipient.ClubName) + ".pdf");
                    using (var logo = W31ClubDirectoryTools.ImageFromRecord(data.ClubDirectory.FirstOrDefault(x => x != null && string.Equals(x.Name, campaign.HostClub, StringComparison.CurrentCultureIgnoreCase))))
                        W2007PdfWriter.WriteInvitation(recipient.PdfPath, campaign, recipient, logo);
                }
                // The invitation PDF is always attached, and the WSX file is added only if its
                // path is set and the file still exists.
                var attachments = new List<string> { recipient.PdfPath };
                if (!string.IsNullOrWhiteSpace(recipient.WsxPath) && File.Exists(recipient.WsxPath))
                    attachments.Add(recipient.WsxPath);
                // The error is cleared up front so that only the failing branches below leave text
                // in it.
                recipient.Error = "";
                if (mode.SelectedIndex == 1)
                {
                    recipient.DispatchStatus = "Einladung erstellt";
                }
                else if (!W2007IsValidEmail(recipient.Email))
                {
                    recipient.DispatchStatus = "Versand fehlgeschlagen";
                    recipient.Error = string.IsNullOrWhiteSpace(recipient.Email) ? "Keine E-Mail-Adresse hinterlegt." : "Die E-Mail-Adresse ist ungültig.";
                }
                else
                {
                    // Subject and body come from the campaign templates and are personalized for
                    // this recipient by PersonalizeW2007Text.
                    bool opened = W1800Mail.OpenDraft(recipient.Email, PersonalizeW2007Text(campaign.Subject, campaign, recipient), PersonalizeW2007Text(campaign.MailBody, campaign, recipient), attachments.ToArray());
                    recipient.DispatchStatus = opened ? "E-Mail-Entwurf geöffnet" : "Versand fehlgeschlagen";
                    recipient.Error = opened ? "" : "Das Standard-E-Mailprogramm konnte nicht geöffnet werden.";
                }
                // Status mirrors the new DispatchStatus. ResponseStatus is left untouched.
                recipient.Status = recipient.DispatchStatus;
                recipient.UpdatedAt = DateTime.Now;
                campaign.ModifiedAt = DateTime.Now;
                campaign.Revision++;
            }
        }

        /// <summary>
        /// Returns true only when the campaign has been removed and SaveData has completed. A
        /// refusal, or any failure, returns false and the campaign stays active.
        /// </summary>
        bool ArchiveW2007Campaign(InvitationCampaignRecord campaign)
        {
            if (campaign == null)
                return false;
            // Button2 is the default, so pressing Enter chooses No.
            if (W500Localization.ShowMessage("Den ausgewählten Einladungsdurchlauf aus der aktiven Ansicht archivieren?\r\n\r\nJa: Vorher eine geprüfte Gesamtsicherung erstellen und Datensatz samt Ausgabeordner in das W-Archiv verschieben.\r\nNein: Abbrechen.",
                "Einladungsdurchlauf archivieren", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                return false;

            // The clone and the original folder path are captured before anything changes, because
            // ArchiveOwnedW2007OutputFolder overwrites campaign.OutputFolder and the rollback
            // needs the old value.
            AppData before = CloneW1800AppData(data);
            string originalOutputFolder = campaign.OutputFolder;
            // The archive folder stays empty until the move returns. TryRestoreW2007OutputFolder
            // treats an empty folder as nothing to restore.
            string archiveFolder = "";
            try
            {
                // The snapshot comes first. If it throws, no folder has been moved yet and the
                // catch only has to restore data.
                W6100DataSafety.CreateVerifiedMergedSnapshot(data, Path.Combine(dataDirectory, "Sicherungen", "Vor-Archivierung"), "W-Vor-Einladungsarchiv");
                archiveFolder = ArchiveOwnedW2007OutputFolder(campaign.OutputFolder, campaign);
                campaign.OutputFolder = Directory.Exists(Path.Combine(archiveFolder, "Ausgabe")) ? Path.Combine(archiveFolder, "Ausgabe") : archiveFolder;
                // Removal happens before saving, so a failing SaveData leads into the catch, where
                // the clone brings the campaign back.
                data.InvitationCampaigns.Remove(campaign);
                SaveData();
                return true;
            }
            catch (Exception ex)
            {
                // The record to repair is looked up by Id in the clone, not in the live list,
                // because the live campaign may already be removed.
                InvitationCampaignRecord rollbackTarget = before.InvitationCampaigns.FirstOrDefault(x => x != null && x.Id == campaign.Id);
                string outputRestoreNotice;
                bool outputRestored = TryRestoreW2007OutputFolder(archiveFolder, originalOutputFolder, out outputRestoreNotice);
                // When the folder could not be moved back, the restored record is pointed at its
                // archived location so its files can still be found, using the Ausgabe subfolder
                // if it exists.
                if (!outputRestored && rollbackTarget != null && !string.IsNullOrWhiteSpace(archiveFolder))
                    rollbackTarget.OutputFolder = Directory.Exists(Path.Combine(archiveFolder, "Ausgabe")) ? Path.Combine(archiveFolder, "Ausgabe") : archiveFolder;
                string dataRecoveryNotice;
                // If data recovery itself fails, dataWriteBlocked is set and the reason is added
                // to the message instead of being thrown.
                try { dataRecoveryNotice = RecoverFailedDataMutation(before, ex, "Einladungsarchiv"); }
                catch (Exception recoveryEx) { dataWriteBlocked = true; dataRecoveryNotice = "\r\n\r\nW wurde schreibgesperrt, weil die Rücksetzung nicht sicher abgeschlossen werden konnte: " + recoveryEx.Message; }
                W500Localization.ShowMessage("Der Durchlauf konnte nicht vollständig archiviert werden und bleibt aktiv.\r\n\r\n" + ex.Message + outputRestoreNotice + dataRecoveryNotice, "Archivierung fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Picks the newest campaign, by CreatedAt, whose CompetitionId matches the package,
        /// ignoring case. Returns quietly when no campaign or recipient matches.
        /// </summary>
        void UpdateW2007FromSubmission(W1800StarterPackage package)
        {
            if (package == null || data == null || data.InvitationCampaigns == null)
                return;
            var campaign = data.InvitationCampaigns
                .Where(x => x != null && string.Equals(x.CompetitionId, package.CompetitionId, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(x => x.CreatedAt)
                .FirstOrDefault();
            if (campaign == null)
                return;
            // A recipient matches on ClubId when the package carries one, or on club name in
            // either case. The first match in list order wins.
            var recipient = campaign.Recipients.FirstOrDefault(x => x != null &&
                ((!string.IsNullOrWhiteSpace(package.GuestClubId) && string.Equals(x.ClubId, package.GuestClubId, StringComparison.OrdinalIgnoreCase)) ||
                 string.Equals(x.ClubName, package.GuestClubName, StringComparison.CurrentCultureIgnoreCase)));
            if (recipient == null)
                return;
            // The response status is set automatically and the manual-change flag is cleared. Any
            // previous error is removed as well.
            recipient.ResponseStatus = "Starterliste eingegangen";
            recipient.StatusChangedManually = false;
            recipient.UpdatedAt = DateTime.Now;
            recipient.Error = "";
            campaign.ModifiedAt = DateTime.Now;
            campaign.Revision++;
        }

        /// <summary>
        /// The import carries no competition id, so the campaign is matched on its name, ignoring
        /// case, plus the calendar date alone, ignoring the time of day. The newest match wins.
        /// </summary>
        void UpdateW2007FromRegistrationImport(RegistrationImportFile import)
        {
            if (import == null || data == null || data.InvitationCampaigns == null)
                return;
            var campaign = data.InvitationCampaigns
                .Where(x => x != null && string.Equals(x.CompetitionName, import.CompetitionName, StringComparison.CurrentCultureIgnoreCase) &&
                            x.CompetitionDate.Date == import.CompetitionDate.Date)
                .OrderByDescending(x => x.CreatedAt)
                .FirstOrDefault();
            if (campaign == null)
                return;
            // The recipient is matched on club name only.
            var recipient = campaign.Recipients.FirstOrDefault(x => x != null && string.Equals(x.ClubName, import.GuestClub, StringComparison.CurrentCultureIgnoreCase));
            if (recipient == null)
                return;
            recipient.ResponseStatus = "Starterliste eingegangen";
            recipient.StatusChangedManually = false;
            recipient.UpdatedAt = DateTime.Now;
            recipient.Error = "";
            campaign.ModifiedAt = DateTime.Now;
            campaign.Revision++;
        }

        /// <summary>
        /// Retention settings are loaded from disk on each call rather than kept on the form.
        /// </summary>
        void CleanupW2007Retention()
        {
            var settings = W2007CommunicationStorage.Load(dataDirectory);
            // Zero or a negative number of days means unlimited retention, so nothing is archived.
            if (settings.RetentionDays <= 0)
            {
                W500Localization.ShowMessage("Die Aufbewahrung ist derzeit unbegrenzt. Unter 9.7 kann eine Tageszahl eingestellt werden.");
                return;
            }
            // The cutoff keeps the current time of day. With 30 days, a campaign created 30 days
            // ago but later in the day than now does not yet qualify.
            var cutoff = DateTime.Now.AddDays(-settings.RetentionDays);
            // ToList takes a separate copy, so the loop below can remove campaigns from
            // data.InvitationCampaigns while iterating.
            var old = data.InvitationCampaigns.Where(x => x != null && x.CreatedAt < cutoff).ToList();
            if (old.Count == 0)
            {
                W500Localization.ShowMessage("Es gibt keine Einladungsdurchläufe, die älter als " + settings.RetentionDays + " Tage sind.");
                return;
            }
            if (W500Localization.ShowMessage(old.Count + " Einladungsdurchläufe vor dem " + cutoff.ToString("dd.MM.yyyy") + " aus der aktiven Ansicht archivieren?\r\n\r\nVorher entsteht eine geprüfte Gesamtsicherung. Ausgabeordner und Datensätze werden in das W-Archiv verschoben und nicht gelöscht.",
                "Aufbewahrung archivieren", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                return;
            // The snapshot runs outside the try, so if it throws, the method ends before any
            // folder is moved. The clone is taken after the snapshot.
            W6100DataSafety.CreateVerifiedMergedSnapshot(data, Path.Combine(dataDirectory, "Sicherungen", "Vor-Archivierung"), "W-Vor-Aufbewahrungsarchiv");
            var before = CloneW1800AppData(data);
            // Both maps are keyed by campaign Id, ignoring case. They record only campaigns whose
            // folder move completed, which is what the rollback walks through.
            var archivedFolders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var originalOutputFolders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int archived = 0;
            var problems = new List<string>();
            try
            {
                // Each campaign has its own try. A failing campaign is noted in problems, stays
                // active, and does not stop the rest.
                foreach (var campaign in old)
                {
                    try
                    {
                        originalOutputFolders[campaign.Id] = campaign.OutputFolder;
                        string archiveFolder = ArchiveOwnedW2007OutputFolder(campaign.OutputFolder, campaign);
                        archivedFolders[campaign.Id] = archiveFolder;
                        campaign.OutputFolder = Directory.Exists(Path.Combine(archiveFolder, "Ausgabe")) ? Path.Combine(archiveFolder, "Ausgabe") : archiveFolder;
                        data.InvitationCampaigns.Remove(campaign);
                        archived++;
                    }
                    catch (Exception campaignEx)
                    {
                        problems.Add((campaign.CompetitionName ?? campaign.Id) + ": " + campaignEx.Message);
                    }
                }
                // All removals are saved at once. If SaveData throws, every campaign moved so far
                // is rolled back, not just the last one.
                SaveData();
            }
            catch (Exception ex)
            {
                // Each moved folder is restored to the path recorded before archiving. Folders
                // that cannot be restored leave their clone record pointing into the archive.
                foreach (var archivedItem in archivedFolders)
                {
                    var rollbackTarget = before.InvitationCampaigns.FirstOrDefault(x => x != null && x.Id == archivedItem.Key);
                    string originalFolder;
                    originalOutputFolders.TryGetValue(archivedItem.Key, out originalFolder);
                    string outputRestoreNotice;
                    bool outputRestored = TryRestoreW2007OutputFolder(archivedItem.Value, originalFolder, out outputRestoreNotice);
                    if (!string.IsNullOrWhiteSpace(outputRestoreNotice))
                        problems.Add(outputRestoreNotice.Trim());
                    if (!outputRestored && rollbackTarget != null)
                        rollbackTarget.OutputFolder = Directory.Exists(Path.Combine(archivedItem.Value, "Ausgabe")) ? Path.Combine(archivedItem.Value, "Ausgabe") : archivedItem.Value;
                }
                string dataRecoveryNotice;
                try { dataRecoveryNotice = RecoverFailedDataMutation(before, ex, "Aufbewahrungsarchiv"); }
                catch (Exception recoveryEx) { dataWriteBlocked = true; dataRecoveryNotice = "\r\n\r\nW wurde schreibgesperrt, weil die Rücksetzung nicht sicher abgeschlossen werden konnte: " + recoveryEx.Message; }
                W500Localization.ShowMessage("Die Archivierung wurde abgebrochen. Alle Durchläufe bleiben im Datenbestand.\r\n\r\n" + ex.Message + dataRecoveryNotice + (problems.Count == 0 ? "" : "\r\n\r\nHinweise:\r\n" + string.Join("\r\n", problems.ToArray())), "Archivierung fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The number still active is the count of campaigns that failed individually:
            // old.Count minus archived.
            W500Localization.ShowMessage("Archivierte Durchläufe: " + archived + "\r\nWeiterhin aktiv: " + (old.Count - archived) + (problems.Count == 0 ? "" : "\r\n\r\nHinweise:\r\n" + string.Join("\r\n", problems.ToArray())));
        }

        /// <summary>
        /// Always creates a new archive folder and returns it, even when nothing is moved. The
        /// source folder is moved only if it exists strictly inside the managed Einladungen root.
        /// </summary>
        string ArchiveOwnedW2007OutputFolder(string folder, InvitationCampaignRecord campaign)
        {
            string managedRoot = Path.Combine(dataDirectory, "Einladungen");
            string managedPrefix = Path.GetFullPath(managedRoot + Path.DirectorySeparatorChar);
            string archiveRoot = Path.Combine(dataDirectory, "Archivierte-Einladungen");
            Directory.CreateDirectory(archiveRoot);
            // Without an Id, a new GUID in "N" form is used. Only its first eight characters reach
            // the folder name.
            string id = campaign == null || string.IsNullOrWhiteSpace(campaign.Id) ? Guid.NewGuid().ToString("N") : campaign.Id;
            // The name combines a timestamp down to ten-millionths of a second with up to eight
            // characters of the Id. An Id of "ab12" is used whole.
            string archiveFolder = Path.Combine(archiveRoot, DateTime.Now.ToString("yyyyMMdd-HHmmss-fffffff") + "-" + id.Substring(0, Math.Min(8, id.Length)));
            Directory.CreateDirectory(archiveFolder);
            // A blank or missing folder is skipped. The archive folder and the XML record are
            // still created.
            if (!string.IsNullOrWhiteSpace(folder) && Directory.Exists(folder))
            {
                string fullFolder = Path.GetFullPath(folder);
                // Adding a trailing separator keeps sibling folders out. For example,
                // <data>\Einladungen-Alt\ fails the prefix test against <data>\Einladungen\, while
                // <data>\Einladungen\Cup\ passes.
                string fullWithSeparator = fullFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // The managed root itself is also rejected. When this throws, the empty archive
                // folder has already been created.
                if (!fullWithSeparator.StartsWith(managedPrefix, StringComparison.OrdinalIgnoreCase) || string.Equals(fullWithSeparator, managedPrefix, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException("Der Ausgabeordner liegt nicht sicher innerhalb des W-Einladungsordners und wird nicht verschoben: " + fullFolder);
                Directory.Move(fullFolder, Path.Combine(archiveFolder, "Ausgabe"));
            }
            if (campaign != null)
            {
                // OutputFolder is switched to the archived location before serializing, so the XML
                // records where the files now are.
                campaign.OutputFolder = Directory.Exists(Path.Combine(archiveFolder, "Ausgabe")) ? Path.Combine(archiveFolder, "Ausgabe") : archiveFolder;
                var serializer = new XmlSerializer(typeof(InvitationCampaignRecord));
                // CreateNew throws if the record file already exists instead of replacing it.
                using (var stream = new FileStream(Path.Combine(archiveFolder, "EINLADUNGSDURCHLAUF.xml"), FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    serializer.Serialize(stream, campaign);
            }
            return archiveFolder;
        }

        /// <summary>
        /// Returns false only when an actual restore attempt failed. In that case the notice
        /// explains that the files stay in the archive.
        /// </summary>
        bool TryRestoreW2007OutputFolder(string archiveFolder, string originalFolder, out string notice)
        {
            notice = "";
            // Blank arguments or a missing Ausgabe subfolder mean there is nothing to move back,
            // which counts as success with an empty notice.
            if (string.IsNullOrWhiteSpace(archiveFolder) || string.IsNullOrWhiteSpace(originalFolder))
                return true;
            string archivedOutput = Path.Combine(archiveFolder, "Ausgabe");
            if (!Directory.Exists(archivedOutput))
                return true;
            try
            {
                string managedRoot = Path.Combine(dataDirectory, "Einladungen");
                string managedPrefix = Path.GetFullPath(managedRoot + Path.DirectorySeparatorChar);
                string originalFull = Path.GetFullPath(originalFolder);
                string originalWithSeparator = originalFull.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // The same containment rule as for archiving applies: the target must lie strictly
                // below the managed root.
                if (!originalWithSeparator.StartsWith(managedPrefix, StringComparison.OrdinalIgnoreCase) || string.Equals(originalWithSeparator, managedPrefix, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException("Der ursprüngliche Ausgabeordner liegt nicht sicher innerhalb des W-Einladungsordners.");
                // An existing folder at the original path is never overwritten. The archived copy
                // stays where it is.
                if (Directory.Exists(originalFull))
                    throw new IOException("Der ursprüngliche Ausgabeordner existiert bereits und wird nicht überschrieben: " + originalFull);
                // The parent folder is recreated first, because Directory.Move needs an existing
                // parent for the target.
                string originalParent = Path.GetDirectoryName(originalFull);
                if (!string.IsNullOrWhiteSpace(originalParent))
                    Directory.CreateDirectory(originalParent);
                Directory.Move(archivedOutput, originalFull);
                notice = "\r\n\r\nDer verschobene Ausgabeordner wurde an seinen ursprünglichen Ort zurückgesetzt.";
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is turned into the notice and a false result, so callers can point
                // the record at the archived folder instead.
                notice = "\r\n\r\nDer Ausgabeordner bleibt sicher im Archiv erhalten; die automatische Ordnerrücksetzung war nicht möglich: " + ex.Message;
                return false;
            }
        }
    }
}
