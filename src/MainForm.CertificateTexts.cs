/*
 * Builds the certificate part of the main window: a dialog for place-range texts, a tab page for
 * printing one certificate by hand, and the print document that draws one page per certificate
 * item. Body texts are kept per document kind in data.Settings, and an empty stored text falls
 * back to a built-in default when read back. Each settings method creates and normalizes
 * data.Settings before touching it and calls SaveData afterwards. The manual page fills its fields
 * from the current competition and the club directory, resolves logo paths in a fixed order, and
 * builds a fresh PrintDocument for every preview or print click.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm
    {

        /// <summary>
        /// Edits the range rules in a modal grid and returns true only when the user confirms valid
        /// input; only then is the caller's list cleared and refilled, so Cancel, closing the
        /// window or a rejected entry leaves it unchanged.
        /// </summary>
        private bool EditCertificateTextRules(IWin32Window owner, List<CertificateTextRule> rules)
        {
            using (var frm = new Form())
            {
                frm.Text = W500Localization.ProgramText("Individuelle Urkundentexte nach Platzierungsbereich");
                frm.StartPosition = FormStartPosition.CenterParent;
                frm.Size = new Size(920, 560);
                frm.MinimumSize = new Size(760, 460);
                var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, Padding = new Padding(12) };
                // Three rows: a fixed 58-pixel hint line, the grid taking all remaining height,
                // and a fixed 52-pixel button bar.
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 58));
                layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 52));
                layout.Controls.Add(new Label { Dock = DockStyle.Fill, Text = "Für frei definierbare Bereiche können unterschiedliche Texte verwendet werden, z. B. 1–3, 4–10 und 11–20. Nicht erfasste Plätze verwenden den allgemeinen Urkundentext.", TextAlign = ContentAlignment.MiddleLeft, ForeColor = Color.FromArgb(51, 65, 85) }, 0, 0);
                var grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = true, AllowUserToDeleteRows = true, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, BackgroundColor = Color.White, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "From", HeaderText = "Von Platz", FillWeight = 24.0F, MinimumWidth = 80 });
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "To", HeaderText = "Bis Platz", FillWeight = 24.0F, MinimumWidth = 80 });
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Text", HeaderText = "Individueller Text", FillWeight = 152.0F, MinimumWidth = 420 });
                // Existing rules are shown sorted by start place, whatever order the caller's list
                // has.
                foreach (var r in rules.OrderBy(x => x.FromPlace)) grid.Rows.Add(r.FromPlace, r.ToPlace, r.Text);
                layout.Controls.Add(grid, 0, 1);
                var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, WrapContents = false, Padding = new Padding(0, 8, 0, 0) };
                var cancel = MakeButton("Abbrechen", null, false);
                var ok = MakeButton("Bereiche übernehmen", null, true);
                var sample = MakeButton("Beispiel 1–3 / 4–10", null, false);
                sample.Click += delegate
                {
                    // The sample replaces every row in the grid, including rows the user has
                    // typed, with two ranges that do not overlap.
                    grid.Rows.Clear();
                    grid.Rows.Add(1, 3, "Für die hervorragende sportliche Leistung wird diese Urkunde verliehen.");
                    grid.Rows.Add(4, 10, "Für die erfolgreiche Teilnahme und die gezeigte sportliche Leistung wird diese Urkunde verliehen.");
                };
                // Unlike OK, this only closes the dialog; the rules list is never touched on this
                // path.
                cancel.Click += delegate { frm.DialogResult = DialogResult.Cancel; frm.Close(); };
                ok.Click += delegate
                {
                    var parsed = new List<CertificateTextRule>();
                    foreach (DataGridViewRow gr in grid.Rows)
                    {
                        // The blank placeholder row the grid keeps for adding new entries is not
                        // data and is skipped.
                        if (gr.IsNewRow) continue;
                        // Convert.ToString turns a null cell value into an empty string, so Trim
                        // is safe on cells the user never filled.
                        string fromText = Convert.ToString(gr.Cells["From"].Value).Trim();
                        string toText = Convert.ToString(gr.Cells["To"].Value).Trim();
                        string textValue = Convert.ToString(gr.Cells["Text"].Value).Trim();
                        // A row with all three cells blank is ignored rather than rejected, so
                        // emptying a row works like deleting it.
                        if (fromText.Length == 0 && toText.Length == 0 && textValue.Length == 0) continue;
                        int from, to;
                        // A row that is only partly filled, non-numeric or has a place of zero or
                        // less stops the whole save; the dialog stays open so the user can correct
                        // it.
                        if (!int.TryParse(fromText, out from) || !int.TryParse(toText, out to) || from <= 0 || to <= 0 || textValue.Length == 0)
                        {
                            W500Localization.ShowMessage("Jede Zeile benötigt einen gültigen Von-Platz, Bis-Platz und einen Text.", "Ungültige Bereichsangabe", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                        // A reversed range is accepted and swapped, so entering 10 and 4 is stored
                        // as 4–10.
                        if (from > to) { int x = from; from = to; to = x; }
                        parsed.Add(new CertificateTextRule { FromPlace = from, ToPlace = to, Text = textValue });
                    }
                    // Sorting by start, then by end, lets one pass over neighbouring pairs find
                    // every overlap.
                    parsed = parsed.OrderBy(x => x.FromPlace).ThenBy(x => x.ToPlace).ToList();
                    for (int i = 1; i < parsed.Count; i++)
                    {
                        // Ranges sharing a place count as overlapping: 1–3 followed by 3–5 is
                        // rejected because 3 <= 3, while 1–3 followed by 4–10 passes because 4 >
                        // 3.
                        if (parsed[i].FromPlace <= parsed[i - 1].ToPlace)
                        {
                            W500Localization.ShowMessage("Die Platzierungsbereiche dürfen sich nicht überschneiden.", "Überschneidung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                    }
                    rules.Clear();
                    rules.AddRange(parsed);
                    frm.DialogResult = DialogResult.OK;
                    frm.Close();
                };
                // With a right-to-left flow the first control added sits furthest right, so Cancel
                // ends up on the right edge and the sample button on the left.
                buttonPanel.Controls.Add(cancel); buttonPanel.Controls.Add(ok); buttonPanel.Controls.Add(sample);
                layout.Controls.Add(buttonPanel, 0, 2);
                frm.Controls.Add(layout);
                return W400ThemeManager.ShowDialogPrepared(frm, owner) == DialogResult.OK;
            }
        }
        /// <summary>
        /// Returns the built-in body text for a canonical document kind, matched without regard to
        /// case; any kind other than the three named ones gets the general certificate text.
        /// </summary>
        private string DefaultCertificateBodyText(string canonicalType)
        {
            if (string.Equals(canonicalType, "Teilnahmebescheinigung", StringComparison.OrdinalIgnoreCase)) return W500Localization.ProgramText("Für die erfolgreiche Teilnahme an diesem Wettkampf wird diese Bescheinigung ausgestellt.");
            if (string.Equals(canonicalType, "Siegerurkunde", StringComparison.OrdinalIgnoreCase)) return W500Localization.ProgramText("Für die hervorragende sportliche Leistung wird diese Siegerurkunde verliehen.");
            if (string.Equals(canonicalType, "Mannschaftsurkunde", StringComparison.OrdinalIgnoreCase)) return W500Localization.ProgramText("Für die hervorragende Mannschaftsleistung wird diese Urkunde verliehen.");
            return W500Localization.ProgramText("Für die erfolgreiche Teilnahme und die gezeigte sportliche Leistung wird diese Urkunde verliehen.");
        }
        /// <summary>
        /// Reads the stored body text for a document kind; a stored text that is empty or only
        /// whitespace is treated as unset and replaced by the built-in default.
        /// </summary>
        private string GetSavedCertificateBodyText(string documentType)
        {
            // Settings may still be missing here, so they are created and normalized before any
            // field is read.
            if (data.Settings == null) data.Settings = StandSettings.CreateDefaults();
            data.Settings.Normalize();
            // The kind is canonicalized first so that both this method and
            // DefaultCertificateBodyText compare against the same set of names.
            string kind = W500Localization.Canonical(documentType);
            string saved = string.Equals(kind, "Teilnahmebescheinigung", StringComparison.OrdinalIgnoreCase) ? data.Settings.CertificateBodyParticipation
                : string.Equals(kind, "Siegerurkunde", StringComparison.OrdinalIgnoreCase) ? data.Settings.CertificateBodyWinner
                : string.Equals(kind, "Mannschaftsurkunde", StringComparison.OrdinalIgnoreCase) ? data.Settings.CertificateBodyTeam
                : data.Settings.CertificateBodyStandard;
            return string.IsNullOrWhiteSpace(saved) ? DefaultCertificateBodyText(kind) : saved;
        }
        /// <summary>
        /// Stores the body text in the slot for the given kind and, if rules are passed, replaces
        /// the stored range rules; passing null for rules keeps the ones already saved.
        /// </summary>
        private void SaveCertificateTextSettings(string documentType, string bodyText, List<CertificateTextRule> rules)
        {
            if (readOnlyMode) { W500Localization.ShowMessage("Im Lesemodus können keine Urkundentexte gespeichert werden.", "Lesemodus", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            if (data.Settings == null) data.Settings = StandSettings.CreateDefaults();
            data.Settings.Normalize();
            // The text is trimmed and null becomes empty; saving an empty text therefore makes
            // GetSavedCertificateBodyText return the default again.
            string kind = W500Localization.Canonical(documentType); string text = (bodyText ?? "").Trim();
            if (string.Equals(kind, "Teilnahmebescheinigung", StringComparison.OrdinalIgnoreCase)) data.Settings.CertificateBodyParticipation = text;
            else if (string.Equals(kind, "Siegerurkunde", StringComparison.OrdinalIgnoreCase)) data.Settings.CertificateBodyWinner = text;
            else if (string.Equals(kind, "Mannschaftsurkunde", StringComparison.OrdinalIgnoreCase)) data.Settings.CertificateBodyTeam = text;
            else data.Settings.CertificateBodyStandard = text;
            // The rules are copied into new objects, so later changes to the caller's list or its
            // items do not reach the saved settings.
            if (rules != null) data.Settings.CertificateTextRules = rules.Select(x => new CertificateTextRule { FromPlace = x.FromPlace, ToPlace = x.ToPlace, Text = x.Text }).ToList();
            SaveData();
        }
        /// <summary>
        /// Clears the stored text for one kind so the default applies again, and clears the range
        /// rules only when resetRules is true.
        /// </summary>
        private void ResetCertificateTextSettings(string documentType, bool resetRules)
        {
            if (readOnlyMode) { W500Localization.ShowMessage("Im Lesemodus können keine Urkundentexte geändert werden.", "Lesemodus", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            if (data.Settings == null) data.Settings = StandSettings.CreateDefaults();
            data.Settings.Normalize();
            string kind = W500Localization.Canonical(documentType);
            if (string.Equals(kind, "Teilnahmebescheinigung", StringComparison.OrdinalIgnoreCase)) data.Settings.CertificateBodyParticipation = "";
            else if (string.Equals(kind, "Siegerurkunde", StringComparison.OrdinalIgnoreCase)) data.Settings.CertificateBodyWinner = "";
            else if (string.Equals(kind, "Mannschaftsurkunde", StringComparison.OrdinalIgnoreCase)) data.Settings.CertificateBodyTeam = "";
            else data.Settings.CertificateBodyStandard = "";
            if (resetRules) data.Settings.CertificateTextRules = new List<CertificateTextRule>();
            SaveData();
        }
        /// <summary>
        /// Picks the body text for a place: the first rule, by start place, whose range contains
        /// the place and whose text is not blank; otherwise the fallback, with null turned into an
        /// empty string.
        /// </summary>
        private string ResolveCertificateBodyText(int place, string fallback, List<CertificateTextRule> rules)
        {
            if (rules != null)
            {
                // Bei überschneidenden Bereichen gewinnt der Bereich mit dem kleinsten Von-Platz.
                var rule = rules.OrderBy(x => x.FromPlace).FirstOrDefault(x => place >= x.FromPlace && place <= x.ToPlace);
                // A matching rule with a blank text does not stop the lookup from falling back;
                // for example with a 1–3 rule whose text is empty, place 2 gets the fallback.
                if (rule != null && !string.IsNullOrWhiteSpace(rule.Text)) return rule.Text.Trim();
            }
            return fallback ?? "";
        }
        /// <summary>
        /// Builds the tab page for one certificate typed in by hand, prefilled from the current
        /// competition when one is loaded and otherwise mostly empty with today's date.
        /// </summary>
        private TabPage BuildManualCertificatePage(Form owner)
        {
            var page = new TabPage("W-10-02-00 Einzelurkunde manuell");
            var scroll = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 14, Padding = new Padding(14) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 210)); table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // Rows 0 to 12 have fixed heights: 52 pixels for rows 10 and 11, which hold the image
            // pickers, and 42 for the rest; row 13 takes the remaining height for the body text
            // box.
            for (int i = 0; i < 13; i++) table.RowStyles.Add(new RowStyle(SizeType.Absolute, i == 10 || i == 11 ? 52 : 42));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            var type = NewCombo(); type.Items.AddRange(new object[] { "Urkunde", "Teilnahmebescheinigung", "Siegerurkunde", "Mannschaftsurkunde" }); type.SelectedIndex = 0;
            // The recipient, result and place fields always start empty, because a manual
            // certificate is not tied to a participant.
            var recipient = NewText(); var club = NewText(); club.Text = current == null ? "" : current.HostClub;
            var clubLocation = NewText();
            clubLocation.Text = GetClubLocation(club.Text);
            // The club's city overwrites the location field only when the directory has one, so a
            // location typed for an unknown club is kept.
            club.TextChanged += delegate
            {
                string loc = GetClubLocation(club.Text);
                if (!string.IsNullOrWhiteSpace(loc)) clubLocation.Text = loc;
            };
            var competition = NewText(); competition.Text = current == null ? "" : current.Name;
            var discipline = NewText(); discipline.Text = GetCurrentCertificateDisciplineText();
            var result = NewText(); var place = NewText(); var location = NewText(); location.Text = current == null ? "" : current.Location;
            var date = NewText(); date.Text = current == null ? DateTime.Today.ToString("dd.MM.yyyy") : current.Date.ToString("dd.MM.yyyy");
            var leftImage = NewText(); var rightImage = NewText();
            // Logo paths are filled in before the persistence handlers are attached, so this first
            // fill does not write back to the settings.
            LoadCertificateLogoPaths(leftImage, rightImage);
            AttachCertificateLogoPersistence(leftImage, rightImage);
            // When the competition's director is a placeholder, a prompt text is shown instead; at
            // print time that prompt, like any placeholder, is replaced by an empty signer.
            var signer = NewText(); signer.Text = current == null ? "" : (IsDirectorPlaceholder(current.Director) ? W500Localization.ProgramText("Bitte eingeben") : current.Director);
            var body = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, Text = GetSavedCertificateBodyText("Urkunde") };
            // Switching the document kind reloads its stored text and drops any unsaved edits in
            // the body box.
            type.SelectedIndexChanged += delegate { body.Text = GetSavedCertificateBodyText(W500Localization.Canonical(type.Text)); };
            AddRow(table, 0, "W-10-02-10 Dokumentart", type);
            AddRow(table, 1, "W-10-02-11 Name / Empfänger", recipient);
            AddRow(table, 2, "W-10-02-12 Veranstalter / Verein", club);
            AddRow(table, 3, "W-10-02-13 Vereinsort", clubLocation);
            AddRow(table, 4, "W-10-02-14 Wettkampf", competition);
            AddRow(table, 5, "W-10-02-15 Disziplin", discipline);
            AddRow(table, 6, "W-10-02-16 Ergebnis", result);
            AddRow(table, 7, "W-10-02-17 Platz", place);
            AddRow(table, 8, "W-10-02-18 Ort der Urkunde", location);
            AddRow(table, 9, "W-10-02-19 Datum", date);
            table.Controls.Add(NewRightLabel("W-10-02-20 Grafik links"), 0, 10); table.Controls.Add(BuildImagePicker(leftImage, owner, CertificateLeftLogoEditable, "W-10-02-21", true), 1, 10);
            table.Controls.Add(NewRightLabel("W-10-02-22 Grafik rechts"), 0, 11); table.Controls.Add(BuildImagePicker(rightImage, owner, CertificateRightLogoEditable, "W-10-02-23", false), 1, 11);
            AddRow(table, 12, "W-10-02-24 Unterzeichner", signer);
            table.Controls.Add(NewRightLabel("W-10-02-25 Urkundentext"), 0, 13); table.Controls.Add(body, 1, 13);
            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 70, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(10, 6, 10, 6) };
            var back = MakeButton("← Zurück", null, false); var print = MakeButton("Drucken / PDF", null, true); var preview = MakeButton("Vorschau", null, false); var saveText = MakeButton("Text speichern", null, true); var resetText = MakeButton("Standardtext wiederherstellen", null, false);
            SetCertificateNumber(back, "W-10-02-90");
            SetCertificateNumber(print, "W-10-02-83");
            SetCertificateNumber(preview, "W-10-02-82");
            SetCertificateNumber(saveText, "W-10-02-81");
            SetCertificateNumber(resetText, "W-10-02-80");
            back.Click += delegate { owner.Close(); };
            saveText.Click += delegate
            {
                // The read-only check is repeated here so the success message is never shown after
                // SaveCertificateTextSettings has already refused to save.
                if (readOnlyMode) { W500Localization.ShowMessage("Im Lesemodus können keine Urkundentexte gespeichert werden.", "Lesemodus", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                // Null rules keeps the saved range rules; only the text for the selected kind
                // changes.
                SaveCertificateTextSettings(type.Text, body.Text, null);
                W500Localization.ShowMessage("Der individuelle Urkundentext wurde dauerhaft gespeichert.", "Urkundentext gespeichert", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };
            resetText.Click += delegate
            {
                if (readOnlyMode) { W500Localization.ShowMessage("Im Lesemodus können keine Urkundentexte geändert werden.", "Lesemodus", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                // The range rules are kept; clearing the stored text makes the following reload
                // return the built-in default for this kind.
                ResetCertificateTextSettings(type.Text, false);
                body.Text = GetSavedCertificateBodyText(W500Localization.Canonical(type.Text));
                W500Localization.ShowMessage("Der Standardtext wurde wiederhergestellt.", "Standardtext", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };
            // Every call builds a new document from the fields as they are at that moment, so
            // preview and print always show the latest input.
            Func<PrintDocument> createDocument = () =>
            {
                // A manual certificate has no participant club or value class; these are set empty
                // rather than left unset. BodyText is not set, so the page uses the body argument
                // passed below.
                var item = new CertificatePrintItem(); item.Recipient = recipient.Text.Trim(); item.Club = club.Text.Trim(); item.ClubLocation = clubLocation.Text.Trim(); item.ParticipantClub = ""; item.Competition = competition.Text.Trim(); item.Discipline = discipline.Text.Trim(); item.ValueClass = ""; item.Result = result.Text.Trim(); item.Place = place.Text.Trim(); item.Location = location.Text.Trim(); item.DateText = date.Text.Trim();
                string selectedSigner = IsDirectorPlaceholder(signer.Text) ? "" : signer.Text.Trim();
                return CreateCertificateDocument(new List<CertificatePrintItem> { item }, type.Text, leftImage.Text, rightImage.Text, selectedSigner, body.Text);
            };
            // The document is disposed once the preview call returns.
            preview.Click += delegate { using (var doc = createDocument()) ShowPrintPreviewWithConfiguredPrinter(doc, owner, 1100, 850); };
            print.Click += delegate { using (var doc = createDocument()) PrintWithConfiguredPrinter(doc, owner); };
            // The flow break after the reset button moves the back button to a new line under the
            // other buttons.
            bottom.Controls.Add(print); bottom.Controls.Add(preview); bottom.Controls.Add(saveText); bottom.Controls.Add(resetText); bottom.SetFlowBreak(resetText, true); bottom.Controls.Add(back);
            scroll.Controls.Add(table); scroll.Controls.Add(bottom); W5209ResponsiveLayout.BindWrappedFlowHeight(bottom, 70);
            page.Controls.Add(scroll);
            return page;
        }
        /// <summary>
        /// Places two label and control pairs side by side in columns 0–1 and 2–3 of the given row.
        /// </summary>
        private void AddRowFourColumns(TableLayoutPanel table, int row, string leftLabel, Control leftControl, string rightLabel, Control rightControl)
        {
            table.Controls.Add(NewRightLabel(leftLabel), 0, row);
            table.Controls.Add(leftControl, 1, row);
            table.Controls.Add(NewRightLabel(rightLabel), 2, row);
            table.Controls.Add(rightControl, 3, row);
        }

        /// <summary>
        /// Like AddRowFourColumns, but each label also carries a support id, and the same label and
        /// id are set on its control as field help.
        /// </summary>
        private void AddCompactPairRow(TableLayoutPanel table, int row, string leftSupportId, string leftLabel, Control leftControl, string rightSupportId, string rightLabel, Control rightControl)
        {
            table.Controls.Add(NewRightLabel(leftSupportId, leftLabel), 0, row);
            table.Controls.Add(leftControl, 1, row);
            table.Controls.Add(NewRightLabel(rightSupportId, rightLabel), 2, row);
            table.Controls.Add(rightControl, 3, row);
            SetFieldHelp(leftControl, leftLabel);
            SetSupportId(leftControl, leftSupportId, leftLabel);
            SetFieldHelp(rightControl, rightLabel);
            SetSupportId(rightControl, rightSupportId, rightLabel);
        }

        /// <summary>
        /// Places one label in column 0 and lets its control span columns 1 to 3, so it takes the
        /// width of a full pair row.
        /// </summary>
        private void AddCompactWideRow(TableLayoutPanel table, int row, string supportId, string label, Control control)
        {
            table.Controls.Add(NewRightLabel(supportId, label), 0, row);
            table.Controls.Add(control, 1, row);
            table.SetColumnSpan(control, 3);
            SetFieldHelp(control, label);
            SetSupportId(control, supportId, label);
        }

        /// <summary>
        /// Puts the given number in front of the control's text, for example "W-10-02-90 ← Zurück",
        /// and tags the control with a marker string.
        /// </summary>
        private void SetCertificateNumber(Control control, string number)
        {
            if (control == null || string.IsNullOrWhiteSpace(number)) return;
            string oldText = control.Text ?? string.Empty;
            control.Text = number + " " + oldText;
            // When the control had no text, the accessible name is just the number, without a
            // trailing space.
            control.AccessibleName = number + (string.IsNullOrWhiteSpace(oldText) ? string.Empty : " " + oldText);
            control.Tag = "W5210-TwoLineNumber";
        }

        /// <summary>
        /// Looks up a club's city in the club directory by trimmed name, ignoring case; it returns
        /// an empty string for a blank name, a missing directory, no match or a match without a
        /// city.
        /// </summary>
        private string GetClubLocation(string clubName)
        {
            string name = (clubName ?? "").Trim();
            if (name.Length == 0) return "";
            if (data != null && data.ClubDirectory != null)
            {
                // Only the first matching entry is used, and null entries in the directory are
                // skipped.
                var match = data.ClubDirectory.FirstOrDefault(x => x != null && string.Equals((x.Name ?? "").Trim(), name, StringComparison.OrdinalIgnoreCase));
                if (match != null && !string.IsNullOrWhiteSpace(match.City)) return match.City.Trim();
            }
            return "";
        }

        /// <summary>
        /// Joins the current competition's discipline code and name with a dash, for example "A"
        /// and "B" give "A – B"; if only one of them is set, only that one is returned.
        /// </summary>
        private string GetCurrentCertificateDisciplineText()
        {
            if (current == null) return "";
            string code = (current.DisciplineCode ?? "").Trim();
            string name = (current.DisciplineName ?? "").Trim();
            return code.Length > 0 && name.Length > 0 ? code + " – " + name : (code.Length > 0 ? code : name);
        }

        /// <summary>
        /// Builds a portrait print document with 35-hundredths-of-an-inch margins that draws one
        /// certificate page per non-null item, in list order.
        /// </summary>
        private PrintDocument CreateCertificateDocument(List<CertificatePrintItem> items, string documentType, string leftPath, string rightPath, string signer, string body)
        {
            // Null items are dropped and a null list becomes an empty one, so the page index below
            // only ever points at printable items.
            List<CertificatePrintItem> printableItems = items == null ? new List<CertificatePrintItem>() : items.Where(x => x != null).ToList();
            int pageIndex = 0;
            var doc = new PrintDocument();
            // The job name is the document type alone for no items, type plus recipient for one
            // item, and type plus a series note for more than one.
            doc.DocumentName = documentType + (printableItems.Count > 1 ? " – Serienausgabe" : (printableItems.Count == 1 ? " – " + printableItems[0].Recipient : ""));
            doc.DefaultPageSettings.Landscape = false; doc.DefaultPageSettings.Margins = new Margins(35, 35, 35, 35);
            // The page counter is reset at the start of each print run, so a second run of the
            // same document starts again at the first item.
            doc.BeginPrint += delegate { pageIndex = 0; };
            doc.PrintPage += delegate(object sender, PrintPageEventArgs e)
            {
                // With no items the first page request ends the job at once and draws nothing.
                if (pageIndex >= printableItems.Count)
                {
                    e.HasMorePages = false;
                    return;
                }
                // The watermark is drawn before the page unit is changed, while the graphics still
                // use the default unit.
                W6320DemoOutput.DrawWatermark(e.Graphics, e.MarginBounds);
                var item = printableItems[pageIndex];
                // A body text on the item itself takes priority over the body shared by all pages.
                string pageBody = string.IsNullOrWhiteSpace(item.BodyText) ? body : item.BodyText;
                // A printer page is laid out in points: with the default unit (1/100 inch) Mono
                // places its text 100/72 too far out and clips it away. Mono's preview is right
                // only in the default unit; Windows is right in both.
                PrintController controller = doc.PrintController;
                // A scale of 0.72 converts hundredths of an inch into points, since 100 hundredths
                // make one inch and one inch is 72 points; for example, a left margin of 35
                // becomes 25.2 and rounds to 25 points.
                float scale = controller != null && controller.IsPreview ? 1f : 0.72f;
                if (scale < 1f) e.Graphics.PageUnit = GraphicsUnit.Point;
                DrawCertificatePage(
                    e.Graphics, Rectangle.Round(new RectangleF(e.MarginBounds.X * scale, e.MarginBounds.Y * scale, e.MarginBounds.Width * scale, e.MarginBounds.Height * scale)), documentType,
                    item.Recipient, item.Club, item.ClubLocation, item.ParticipantClub, item.Competition,
                    item.Discipline, item.Result, item.Place, item.Location, item.DateText,
                    leftPath, rightPath, signer, pageBody, item.ValueClass);
                // Mono hands the same Graphics to the next page, whose watermark needs the default unit.
                e.Graphics.PageUnit = GraphicsUnit.Display;
                // The counter moves on only after a page has been drawn; HasMorePages asks for
                // another page while items remain.
                pageIndex++;
                e.HasMorePages = pageIndex < printableItems.Count;
            };
            return doc;
        }

        /// <summary>
        /// Builds a path in the application's base directory; a null file name yields the base
        /// directory itself.
        /// </summary>
        private string GetBundledLogoPath(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName ?? "");
        }

        /// <summary>
        /// Chooses a logo path in this order: the licensed logo, a license path passed as the
        /// fallback, an existing saved file, then the bundled file next to the program, and an
        /// empty string if none of these exists.
        /// </summary>
        private string ResolveCertificateLogoPath(string savedPath, string fallbackFileName, bool leftLogo)
        {
            // Lizenzierte Vereinsgrafiken haben Vorrang vor einer lokal gespeicherten Bilddatei.
            if (W6320Activation.HasLicenseFixedLogos || (!leftLogo && W6320Activation.HasSignedLogo)) return W6320Activation.SignedLogoFileOr(leftLogo, fallbackFileName);
            // A license path is returned as it is, without checking that a file exists.
            if (W1703LogoImages.IsLicensePath(fallbackFileName)) return fallbackFileName;
            string saved = (savedPath ?? "").Trim();
            // A saved path whose file no longer exists is skipped, and the bundled file is tried
            // instead.
            if (saved.Length > 0 && File.Exists(saved)) return saved;
            string fallback = GetBundledLogoPath(fallbackFileName);
            return File.Exists(fallback) ? fallback : "";
        }

        /// <summary>
        /// Fills the two logo boxes from the settings; a saved path is only considered for a side
        /// that is editable, and a licensed logo is shown as a fixed label instead of its path.
        /// </summary>
        private void LoadCertificateLogoPaths(TextBox leftImage, TextBox rightImage)
        {
            if (leftImage == null || rightImage == null) return;
            if (data.Settings == null) data.Settings = StandSettings.CreateDefaults();
            data.Settings.Normalize();
            string rightFallback = RightLogoFile;
            string savedLeft = CertificateLeftLogoEditable ? data.Settings.CertificateLeftLogoPath : "";
            string savedRight = CertificateRightLogoEditable ? data.Settings.CertificateRightLogoPath : "";
            string left = ResolveCertificateLogoPath(savedLeft, LeftLogoFile, leftLogo: true);
            string right = ResolveCertificateLogoPath(savedRight, rightFallback, leftLogo: false);
            leftImage.Text = W1703LogoImages.IsLicensePath(left) ? W500Localization.ProgramText("Fest hinterlegt") : left;
            rightImage.Text = W1703LogoImages.IsLicensePath(right) ? W500Localization.ProgramText("Fest hinterlegt") : right;
            // Sides that are not editable are made read-only, so their text cannot be changed by
            // typing.
            leftImage.ReadOnly = !CertificateLeftLogoEditable;
            rightImage.ReadOnly = !CertificateRightLogoEditable;
        }

        /// <summary>
        /// Saves each logo box's text whenever it changes, but only for sides that are editable;
        /// fixed sides get no handler at all.
        /// </summary>
        private void AttachCertificateLogoPersistence(TextBox leftImage, TextBox rightImage)
        {
            if (leftImage == null || rightImage == null) return;
            if (CertificateLeftLogoEditable) leftImage.TextChanged += delegate { PersistCertificateLogoSelection(leftImage, true); };
            if (CertificateRightLogoEditable) rightImage.TextChanged += delegate { PersistCertificateLogoSelection(rightImage, false); };
        }
    }
}
