/*
 * Builds and shows the modal wizard for creating competition invitations. It has three tabs for
 * the competition and text fields, club selection and output options. Everything lives in local
 * controls and delegates inside ShowW2007InvitationWizard, so the tab handlers share state only
 * through captured variables: the control instances, the loaded communication settings and the
 * template list. Choosing a competition refills the fields and reapplies the selected template,
 * replacing any text already typed. Preview and Create both pass the same controls to
 * BuildW2007Campaign; only Create asks for confirmation, runs ExecuteW2007Campaign and closes the
 * dialog. The helper methods below add label and control pairs to the layout, fill the club grid,
 * substitute template placeholders and ask for a template name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        private void ShowW2007InvitationWizard()
        {
            // In read-only mode the wizard never opens; only the expiry notice is shown.
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            // Defaults are ensured before data.ClubDirectory is read for the federation list and
            // the club grid.
            W31ClubDirectoryTools.EnsureDefaults(data);
            // Null entries are dropped and the newest competition comes first, so index 0 is
            // normally the most recent one.
            List<CompetitionRecord> competitions = data.Competitions.Where(x => x != null).OrderByDescending(x => x.Date).ToList();
            if (current != null && !competitions.Any(x => x.Id == current.Id)) competitions.Insert(0, current);
            // With no competitions at all the dialog is not built, because later code selects
            // index 0 unconditionally.
            if (competitions.Count == 0) { W500Localization.ShowMessage("Bitte zuerst einen Wettkampf anlegen und speichern."); return; }

            W2007CommunicationSettings communication = W2007CommunicationStorage.Load(dataDirectory);
            using (Form form = new Form())
            {
                form.Text = "8.1 " + W2007Text.T("Neue Einladung erstellen") + " – " + W400Edition.VersionText;
                form.StartPosition = FormStartPosition.CenterParent;
                form.Size = new Size(1280, 850);
                form.MinimumSize = new Size(1040, 700);

                TabControl tabs = new TabControl { Dock = DockStyle.Fill };
                TabPage contentPage = new TabPage(W2007Text.T("Wettkampf und Inhalt"));
                TabPage clubPage = new TabPage(W2007Text.T("Vereine auswählen"));
                TabPage exportPage = new TabPage(W2007Text.T("Vorschau und Ausgabe"));
                tabs.TabPages.Add(contentPage); tabs.TabPages.Add(clubPage); tabs.TabPages.Add(exportPage);

                // The grid has four columns (caption, field, caption, field) and exactly 13 rows,
                // one per Add…Row call below (rows 0 to 12). A new field needs RowCount and a
                // RowStyle raised together.
                TableLayoutPanel contentLayout = new TableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    AutoScroll = true,
                    Padding = new Padding(14),
                    ColumnCount = 4,
                    RowCount = 13,
                    GrowStyle = TableLayoutPanelGrowStyle.FixedSize
                };
                contentLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150));
                contentLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
                contentLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 155));
                contentLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
                // Rows 0 to 9 hold single-line fields. Rows 10 and 11 give the multiline
                // invitation and mail texts 100 and 120 pixels, and row 12 holds the template bar.
                for (int i = 0; i < 10; i++) contentLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 40));
                contentLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 100));
                contentLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 120));
                contentLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 52));

                ComboBox competitionBox = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
                foreach (CompetitionRecord competition in competitions) competitionBox.Items.Add(competition);
                // This fires before the SelectedIndexChanged handler is attached, so the initial
                // fill comes from the explicit loadCompetition() call further down.
                competitionBox.SelectedIndex = 0;
                DateTimePicker date = new DateTimePicker { Dock = DockStyle.Left, Width = 170, Format = DateTimePickerFormat.Short };
                TextBox start = new TextBox { Dock = DockStyle.Fill };
                DateTimePicker deadline = new DateTimePicker { Dock = DockStyle.Left, Width = 200, Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false };
                TextBox venue = new TextBox { Dock = DockStyle.Fill };
                TextBox address = new TextBox { Dock = DockStyle.Fill };
                TextBox disciplines = new TextBox { Dock = DockStyle.Fill };
                TextBox fee = new TextBox { Dock = DockStyle.Fill };
                TextBox payment = new TextBox { Dock = DockStyle.Fill };
                TextBox contact = new TextBox { Dock = DockStyle.Fill };
                TextBox reply = new TextBox { Dock = DockStyle.Fill };
                TextBox notes = new TextBox { Dock = DockStyle.Fill };
                TextBox subject = new TextBox { Dock = DockStyle.Fill };
                TextBox invitationText = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
                TextBox mailBody = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
                ComboBox templateBox = new ComboBox { Width = 270, DropDownStyle = ComboBoxStyle.DropDownList };
                foreach (W2007InvitationTemplateRecord template in communication.Templates) templateBox.Items.Add(W2007Text.LocalizeBuiltIn(template));
                // An empty template list leaves nothing selected; ApplyW2007Template then receives
                // null and leaves the texts unchanged.
                if (templateBox.Items.Count > 0) templateBox.SelectedIndex = 0;
                FlowLayoutPanel templateButtons = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
                Button applyTemplate = MakeButton("Vorlage anwenden");
                Button saveTemplate = MakeButton("Als eigene Vorlage speichern");
                Button deleteTemplate = MakeButton("Eigene Vorlage löschen");
                templateButtons.Controls.Add(templateBox); templateButtons.Controls.Add(applyTemplate); templateButtons.Controls.Add(saveTemplate); templateButtons.Controls.Add(deleteTemplate);

                AddW2007WideRow(contentLayout, 0, W2007Text.T("Wettkampf"), competitionBox);
                AddW2007PairRow(contentLayout, 1, "Datum", date, W2007Text.T("Beginn"), start);
                AddW2007PairRow(contentLayout, 2, W2007Text.T("Meldeschluss"), deadline, W2007Text.T("Startgeld"), fee);
                AddW2007WideRow(contentLayout, 3, W2007Text.T("Austragungsort"), venue);
                AddW2007WideRow(contentLayout, 4, W2007Text.T(""), address);
                AddW2007WideRow(contentLayout, 5, W2007Text.T("Disziplinen"), disciplines);
                AddW2007WideRow(contentLayout, 6, "Zahlungsangaben", payment);
                AddW2007PairRow(contentLayout, 7, W2007Text.T("Ansprechpartner"), contact, W2007Text.T("Antwort-E-Mail"), reply);
                AddW2007WideRow(contentLayout, 8, W2007Text.T("Zusätzliche Hinweise"), notes);
                AddW2007WideRow(contentLayout, 9, W2007Text.T("Betreff"), subject);
                AddW2007WideRow(contentLayout, 10, W2007Text.T("Einladungstext"), invitationText);
                AddW2007WideRow(contentLayout, 11, W2007Text.T("E-Mail-Text"), mailBody);
                AddW2007WideRow(contentLayout, 12, "Vorlage", templateButtons);
                W5209ResponsiveLayout.BindWrappedFlowHeight(templateButtons, 52);

                contentPage.Controls.Add(contentLayout);

                // Resets every field from the selected competition. Fields that CompetitionRecord
                // does not carry (start, address, fee, payment) are cleared, not kept, and the
                // deadline is reset to the competition date and left unchecked.
                Action loadCompetition = delegate {
                    CompetitionRecord item = competitionBox.SelectedItem as CompetitionRecord; if (item == null) return;
                    // DateTime.MinValue marks an unset competition date, which shows as today
                    // instead.
                    date.Value = item.Date == DateTime.MinValue ? DateTime.Today : item.Date;
                    deadline.Value = date.Value.Date; deadline.Checked = false; start.Text = ""; venue.Text = item.Location ?? "";
                    address.Text = ""; fee.Text = ""; payment.Text = "";
                    // Code and name are joined and trimmed. For example, "1.10" and "Luftgewehr"
                    // give "1.10 Luftgewehr", while a null code and name give " ", which trims to
                    // "" and is filtered out, leaving the field empty.
                    disciplines.Text = string.Join(Environment.NewLine, new[] { (item.DisciplineCode + " " + item.DisciplineName).Trim() }.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray());
                    contact.Text = item.Director ?? "";
                    // Settings are read from disk again on each competition change to get the
                    // reply-to address.
                    reply.Text = W1800Storage.LoadSettings(dataDirectory).ReplyToEmail;
                    // Reapplying the template here overwrites subject, invitation text and mail
                    // body, so edits made before switching competition are lost.
                    ApplyW2007Template(templateBox.SelectedItem as W2007InvitationTemplateRecord, item, subject, invitationText, mailBody);
                };
                competitionBox.SelectedIndexChanged += (s,e) => loadCompetition();
                // The first fill is done by hand because the handler above was attached after
                // SelectedIndex was set.
                loadCompetition();
                applyTemplate.Click += delegate { ApplyW2007Template(templateBox.SelectedItem as W2007InvitationTemplateRecord, competitionBox.SelectedItem as CompetitionRecord, subject, invitationText, mailBody); };
                // Saves the current three texts as a custom template. A blank or cancelled name,
                // which PromptW2007TemplateName returns as "", aborts the save.
                saveTemplate.Click += delegate {
                    string name = PromptW2007TemplateName(form);
                    if (string.IsNullOrWhiteSpace(name)) return;
                    W2007InvitationTemplateRecord template = new W2007InvitationTemplateRecord { Name = name.Trim(), Subject = subject.Text, InvitationText = invitationText.Text, MailBody = mailBody.Text, BuiltIn = false };
                    // An existing custom template with the same name, compared case-insensitively,
                    // is replaced in the stored list. Built-in templates are never removed by
                    // this.
                    communication.Templates.RemoveAll(x => x != null && !x.BuiltIn && string.Equals(x.Name, template.Name, StringComparison.CurrentCultureIgnoreCase));
                    // Settings are written to disk right away, not when the wizard closes.
                    communication.Templates.Add(template); W2007CommunicationStorage.Save(dataDirectory, communication);
                    templateBox.Items.Add(template); templateBox.SelectedItem = template;
                };
                // Only custom templates can be deleted; a built-in or missing selection shows a
                // message instead.
                deleteTemplate.Click += delegate {
                    W2007InvitationTemplateRecord template = templateBox.SelectedItem as W2007InvitationTemplateRecord;
                    if (template == null || template.BuiltIn) { W500Localization.ShowMessage("Nur selbst gespeicherte Vorlagen können gelöscht werden."); return; }
                    // The stored entry is matched by Id, while the combo box entry is removed by
                    // reference on the next line.
                    communication.Templates.RemoveAll(x => x != null && x.Id == template.Id); W2007CommunicationStorage.Save(dataDirectory, communication);
                    templateBox.Items.Remove(template); if (templateBox.Items.Count > 0) templateBox.SelectedIndex = 0;
                };

                TableLayoutPanel clubLayout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, Padding = new Padding(12) };
                clubLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 48));
                clubLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                clubLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 52));
                TextBox search = new TextBox { Width = 520 }; W2007ControlExtensions.PlaceholderTextCompat(search, "Verein, Ort, Verband oder E-Mail suchen");
                ComboBox clubFederation = new ComboBox { Width = 240, DropDownStyle = ComboBoxStyle.DropDownList };
                clubFederation.Items.Add("Alle Verbände");
                // The federation filter lists distinct non-blank federations of active clubs,
                // ignoring case and sorted alphabetically.
                foreach (string federation in data.ClubDirectory.Where(x => x != null && x.Active).Select(x => x.Federation).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.CurrentCultureIgnoreCase).OrderBy(x => x)) clubFederation.Items.Add(federation);
                clubFederation.SelectedIndex = 0;
                FlowLayoutPanel filterPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
                filterPanel.Controls.Add(search); filterPanel.Controls.Add(new Label { Text = "Verband", AutoSize = true, Margin = new Padding(18, 8, 4, 0) }); filterPanel.Controls.Add(clubFederation);
                DataGridView clubGrid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
                clubGrid.Columns.Add(new DataGridViewCheckBoxColumn { Name = "Selected", HeaderText = W2007Text.T("Auswahl"), FillWeight = 35 });
                clubGrid.Columns.Add("Club", W2007Text.T("Verein")); clubGrid.Columns.Add("City", "Ort"); clubGrid.Columns.Add("Email", "E-Mail"); clubGrid.Columns.Add("Contact", W2007Text.T("Kontakt")); clubGrid.Columns.Add("Preferred", W2007Text.T("Versandart"));
                LoadW2007ClubGrid(clubGrid);
                // Hides grid rows instead of rebuilding them, so checkbox choices on hidden rows
                // stay set. Both the search text and club data go through SearchKey before the
                // substring test, so matching follows that normalisation. An empty key matches
                // every club.
                Action applyClubFilter = delegate {
                    string key = W31ClubDirectoryTools.SearchKey(search.Text); string selectedFederation = Convert.ToString(clubFederation.SelectedItem);
                    foreach (DataGridViewRow row in clubGrid.Rows) { ClubDirectoryRecord club = row.Tag as ClubDirectoryRecord; if (club == null) continue; bool matchesText = string.IsNullOrWhiteSpace(key) || W31ClubDirectoryTools.SearchKey(club.Name + " " + club.City + " " + club.Federation + " " + W2007ClubEmail(club)).Contains(key); bool matchesFederation = selectedFederation == "Alle Verbände" || string.Equals(club.Federation, selectedFederation, StringComparison.CurrentCultureIgnoreCase); row.Visible = matchesText && matchesFederation; }
                };
                search.TextChanged += (s, e) => applyClubFilter(); clubFederation.SelectedIndexChanged += (s, e) => applyClubFilter();
                FlowLayoutPanel clubButtons = new FlowLayoutPanel { Dock = DockStyle.Fill };
                // Only rows passing the current filter are ticked.
                Button selectVisible = MakeButton("Alle sichtbaren auswählen", (s, e) => { foreach (DataGridViewRow row in clubGrid.Rows) if (row.Visible) row.Cells["Selected"].Value = true; });
                // This unticks every row, including rows the filter is hiding.
                Button clearVisible = MakeButton("Auswahl aufheben", (s, e) => { foreach (DataGridViewRow row in clubGrid.Rows) row.Cells["Selected"].Value = false; });
                // Reloading after the club directory dialog clears the grid, so all ticks are
                // lost. The filter is then reapplied to the new rows.
                Button editClubs = MakeButton("Vereine bearbeiten/anlegen", (s, e) => { ShowClubDirectory(); LoadW2007ClubGrid(clubGrid); applyClubFilter(); });
                clubButtons.Controls.Add(selectVisible); clubButtons.Controls.Add(clearVisible); clubButtons.Controls.Add(editClubs);
                clubLayout.Controls.Add(filterPanel, 0, 0); clubLayout.Controls.Add(clubGrid, 0, 1); clubLayout.Controls.Add(clubButtons, 0, 2);
                W5209ResponsiveLayout.BindWrappedFlowHeight(filterPanel, 48); W5209ResponsiveLayout.BindWrappedFlowHeight(clubButtons, 52);
                clubPage.Controls.Add(clubLayout);

                // Six fixed 58-pixel rows followed by one filling row. Only rows 0, 1 and 3 are
                // used here; the info label spans both columns.
                TableLayoutPanel exportLayout = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(24), ColumnCount = 2, RowCount = 7 };
                exportLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 290));
                exportLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                for (int row = 0; row < 6; row++) exportLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 58));
                exportLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                ComboBox mode = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
                mode.Items.Add(W2007Text.T("Über mein normales E-Mail-Programm")); mode.Items.Add(W2007Text.T("Nur PDF-Einladungen erstellen"));
                // Only the exact stored value "PDF" selects the PDF-only option; any other value
                // selects the mail-program option.
                mode.SelectedIndex = communication.DefaultOutputMode == "PDF" ? 1 : 0;
                CheckBox backup = new CheckBox { Dock = DockStyle.Fill, Text = W2007Text.T("Zusätzlich W-zu-W-Pakete erstellen"), Checked = true };
                Label info = new Label { Dock = DockStyle.Fill, AutoSize = false, TextAlign = ContentAlignment.TopLeft, Text = "W stellt Einladungen ausschließlich lokal bereit. Beim normalen E-Mailprogramm öffnet W je Verein einen Entwurf; erst Sie lösen dort den Versand aus. Empfängeradressen anderer Vereine bleiben unsichtbar." };
                AddW2007Row(exportLayout, 0, W2007Text.T("Versandart"), mode); exportLayout.Controls.Add(backup, 1, 1); exportLayout.Controls.Add(info, 0, 3); exportLayout.SetColumnSpan(info, 2);
                exportPage.Controls.Add(exportLayout);

                // With RightToLeft flow the first added button sits rightmost, so the order is
                // Back, Create, then Preview at the left.
                FlowLayoutPanel bottomPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 64, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };
                Button back = MakeButton("← " + W2007Text.T("Zurück"), (s, e) => form.Close());
                Button preview = MakeButton(W2007Text.T("Vorschau anzeigen"));
                Button create = MakeButton(W2007Text.T("Einladungen jetzt erstellen"), null, true);
                // A null campaign from BuildW2007Campaign stops the preview without showing
                // anything.
                preview.Click += delegate { InvitationCampaignRecord campaignPreview = BuildW2007Campaign(competitionBox, date, start, deadline, venue, address, disciplines, fee, payment, contact, reply, notes, subject, invitationText, mailBody, mode, backup, clubGrid); if (campaignPreview == null) return; ShowTextPreview(W2007Text.T("Vorschau anzeigen"), W2007CampaignPreview(campaignPreview)); };
                // The confirmation defaults to No (Button2). Only an explicit Yes runs
                // ExecuteW2007Campaign, after which the wizard closes.
                create.Click += delegate { InvitationCampaignRecord campaign = BuildW2007Campaign(competitionBox, date, start, deadline, venue, address, disciplines, fee, payment, contact, reply, notes, subject, invitationText, mailBody, mode, backup, clubGrid); if (campaign == null) return; if (W500Localization.ShowMessage(W2007CampaignPreview(campaign) + "\r\n\r\nJetzt genau für diese Vereine erstellen?", "8.4 Vorschau und Freigabe", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return; ExecuteW2007Campaign(campaign); form.Close(); };
                bottomPanel.Controls.Add(back); bottomPanel.Controls.Add(create); bottomPanel.Controls.Add(preview);
                // The Fill-docked tabs are added before the bottom panel. Docking is laid out in
                // reverse add order, so the panel claims the bottom edge first and the tabs fill
                // what is left.
                form.Controls.Add(tabs); form.Controls.Add(bottomPanel); W5209ResponsiveLayout.BindWrappedFlowHeight(bottomPanel, 64);
                // The call blocks until the dialog closes, and the using block then disposes the
                // form and its controls.
                W400ThemeManager.ShowDialogPrepared(form, this);
            }
        }
        /// <summary>
        /// Two-column variant: caption in column 0, control in column 1. The 7-pixel vertical
        /// margin keeps single-line controls clear of the row edges.
        /// </summary>
        private void AddW2007Row(TableLayoutPanel table, int row, string caption, Control control)
        {
            table.Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Text = caption }, 0, row);
            control.Margin = new Padding(3, 7, 3, 7);
            table.Controls.Add(control, 1, row);
        }

        /// <summary>
        /// The control spans columns 1 to 3 of the four-column grid, so the caption stays in column
        /// 0 and the field gets the remaining width. AutoEllipsis cuts long captions to the
        /// 150-pixel column.
        /// </summary>
        private void AddW2007WideRow(TableLayoutPanel table, int row, string caption, Control control)
        {
            table.Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Text = caption, AutoEllipsis = true }, 0, row);
            control.Margin = new Padding(3, 7, 3, 7);
            table.Controls.Add(control, 1, row);
            table.SetColumnSpan(control, 3);
        }

        /// <summary>
        /// Fills all four columns of one row: left caption and control in columns 0 and 1, right
        /// caption and control in columns 2 and 3.
        /// </summary>
        private void AddW2007PairRow(TableLayoutPanel table, int row, string leftCaption, Control leftControl, string rightCaption, Control rightControl)
        {
            table.Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Text = leftCaption, AutoEllipsis = true }, 0, row);
            leftControl.Margin = new Padding(3, 7, 3, 7);
            table.Controls.Add(leftControl, 1, row);
            table.Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Text = rightCaption, AutoEllipsis = true }, 2, row);
            rightControl.Margin = new Padding(3, 7, 3, 7);
            table.Controls.Add(rightControl, 3, row);
        }

        /// <summary>
        /// Rebuilds the grid from the active club directory entries sorted by name. Each row starts
        /// unticked.
        /// </summary>
        private void LoadW2007ClubGrid(DataGridView clubGrid)
        {
            if (clubGrid == null) return;
            clubGrid.Rows.Clear();
            foreach (ClubDirectoryRecord club in data.ClubDirectory.Where(x => x != null && x.Active).OrderBy(x => x.Name))
            {
                string email = W2007ClubEmail(club);
                // A blank address shows a localized "no e-mail" text, and an address rejected by
                // W2007IsValidEmail is shown with the prefix "UNGÜLTIG: ", so the E-Mail column is
                // display text only.
                string shownEmail = string.IsNullOrWhiteSpace(email) ? W2007Text.T("Keine E-Mail-Adresse") : W2007IsValidEmail(email) ? email : "UNGÜLTIG: " + email;
                // The value order must match the column order created in the wizard: Selected,
                // Club, City, Email, Contact, Preferred.
                int index = clubGrid.Rows.Add(false, club.Name, club.City, shownEmail, club.ContactName, club.PreferredDispatch);
                // The record is kept in Tag; the filter reads club data from there and not from
                // the display cells.
                clubGrid.Rows[index].Tag = club;
                // Every row whose address fails W2007IsValidEmail is drawn in dark red.
                if (!W2007IsValidEmail(email)) clubGrid.Rows[index].DefaultCellStyle.ForeColor = Color.DarkRed;
            }
        }

        /// <summary>
        /// Copies the template texts into the three boxes and replaces {Wettkampf} with the
        /// competition name and {Veranstalter} with the host club. Null values become "". For
        /// example, "Einladung {Wettkampf}" with name "Kreismeisterschaft" becomes "Einladung
        /// Kreismeisterschaft". Other placeholders stay as written.
        /// </summary>
        private void ApplyW2007Template(W2007InvitationTemplateRecord template, CompetitionRecord competition, TextBox subject, TextBox invitationText, TextBox mailBody)
        {
            // With no template or competition, the boxes keep their current text.
            if (template == null || competition == null) return;
            subject.Text = (template.Subject ?? "").Replace("{Wettkampf}", competition.Name ?? "").Replace("{Veranstalter}", competition.HostClub ?? "");
            invitationText.Text = (template.InvitationText ?? "").Replace("{Wettkampf}", competition.Name ?? "").Replace("{Veranstalter}", competition.HostClub ?? "");
            mailBody.Text = (template.MailBody ?? "").Replace("{Wettkampf}", competition.Name ?? "").Replace("{Veranstalter}", competition.HostClub ?? "");
        }

        /// <summary>
        /// Returns the trimmed name on OK and "" otherwise, so a cancel and a whitespace-only name
        /// look the same to the caller.
        /// </summary>
        private string PromptW2007TemplateName(IWin32Window owner)
        {
            using (Form form = new Form())
            {
                form.Text = "Eigene Vorlage speichern"; form.StartPosition = FormStartPosition.CenterParent; form.ClientSize = new Size(520, 150); form.FormBorderStyle = FormBorderStyle.FixedDialog; form.MaximizeBox = false; form.MinimizeBox = false;
                TextBox name = new TextBox { Dock = DockStyle.Top, Margin = new Padding(14) }; Panel panel = new Panel { Dock = DockStyle.Top, Height = 65, Padding = new Padding(14) }; panel.Controls.Add(name);
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 58, FlowDirection = FlowDirection.RightToLeft };
                // The DialogResult values let either button close the dialog. Enter and Escape map
                // to them through AcceptButton and CancelButton.
                Button save = MakeButton("Speichern", null, true); Button cancel = MakeButton("Abbrechen"); save.DialogResult = DialogResult.OK; cancel.DialogResult = DialogResult.Cancel; buttons.Controls.Add(cancel); buttons.Controls.Add(save);
                form.Controls.Add(panel); form.Controls.Add(buttons); form.AcceptButton = save; form.CancelButton = cancel;
                if (W400ThemeManager.ShowDialogPrepared(form, owner) == DialogResult.OK) return name.Text.Trim();
            }
            return "";
        }
    }
}
