using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    /// <summary>
    /// Keeps the W3 master data (organizations, members, memberships) complete. Older stores
    /// only had club names in Clubs and Member.Club; EnsureW3Data turns them into organizations
    /// and primary memberships, so lookups by organization find them.
    /// </summary>
    internal static class W3DataTools
    {
        internal static void EnsureW3Data(AppData data)
        {
            if (data == null) return;
            if (data.Organizations == null) data.Organizations = new List<OrganizationRecord>();
            if (data.Memberships == null) data.Memberships = new List<MembershipRecord>();
            if (data.Members == null) data.Members = new List<MemberRecord>();
            if (data.Clubs == null) data.Clubs = new List<string>();
            foreach (string club in data.Clubs.Concat(data.Members.Where(x => x != null).Select(x => x.Club)).ToList())
                if (!string.IsNullOrWhiteSpace(club) && FindByName(data, club) == null)
                    data.Organizations.Add(new OrganizationRecord { OrganizationCode = NextOrganizationCode(data), Name = club.Trim(), ShortName = club.Trim(), OrganizationType = "Verein / lokale Organisation" });
            foreach (MemberRecord member in data.Members.Where(x => x != null && !string.IsNullOrWhiteSpace(x.Club)))
            {
                OrganizationRecord organization = FindByName(data, member.Club);
                if (data.Memberships.Any(x => x != null && x.MemberId == member.Id && (x.OrganizationId == organization.Id || string.Equals(x.OrganizationName, organization.Name, StringComparison.OrdinalIgnoreCase)))) continue;
                data.Memberships.Add(new MembershipRecord
                {
                    MemberId = member.Id, OrganizationId = organization.Id, OrganizationName = organization.Name, Federation = organization.Federation, MemberNumber = member.MemberNumber,
                    IsPrimary = !data.Memberships.Any(x => x != null && x.MemberId == member.Id), SortOrder = data.Memberships.Count(x => x != null && x.MemberId == member.Id) * 10 + 10
                });
            }
        }

        internal static void EnsureMemberMetadata(MemberRecord member)
        {
            if (member == null) return;
            if (string.IsNullOrWhiteSpace(member.Id)) member.Id = Guid.NewGuid().ToString("N");
            Stamp(member.CreatedAt, member.ModifiedAt, member.Revision, (c, m, r) => { member.CreatedAt = c; member.ModifiedAt = m; member.Revision = r; });
            if (string.IsNullOrWhiteSpace(member.SourceSystem)) member.SourceSystem = "W";
            if (string.IsNullOrWhiteSpace(member.RecordStatus)) member.RecordStatus = "aktiv";
        }

        internal static void EnsureOrganizationMetadata(OrganizationRecord organization)
        {
            if (organization == null) return;
            if (string.IsNullOrWhiteSpace(organization.Id)) organization.Id = Guid.NewGuid().ToString("N");
            if (string.IsNullOrWhiteSpace(organization.ShortName)) organization.ShortName = organization.Name ?? "";
            Stamp(organization.CreatedAt, organization.ModifiedAt, organization.Revision, (c, m, r) => { organization.CreatedAt = c; organization.ModifiedAt = m; organization.Revision = r; });
            if (string.IsNullOrWhiteSpace(organization.SourceSystem)) organization.SourceSystem = "W";
            if (string.IsNullOrWhiteSpace(organization.RecordStatus)) organization.RecordStatus = "aktiv";
        }

        internal static void EnsureMembershipMetadata(MembershipRecord membership)
        {
            if (membership == null) return;
            if (string.IsNullOrWhiteSpace(membership.Id)) membership.Id = Guid.NewGuid().ToString("N");
            Stamp(membership.CreatedAt, membership.ModifiedAt, membership.Revision, (c, m, r) => { membership.CreatedAt = c; membership.ModifiedAt = m; membership.Revision = r; });
            if (string.IsNullOrWhiteSpace(membership.SourceSystem)) membership.SourceSystem = "W";
            if (string.IsNullOrWhiteSpace(membership.RecordStatus)) membership.RecordStatus = "aktiv";
        }

        /// <summary>
        /// Creation time falls back to now, modification time to creation time, revision to 1.
        /// </summary>
        private static void Stamp(DateTime created, DateTime modified, int revision, Action<DateTime, DateTime, int> set)
        {
            if (created == DateTime.MinValue) created = DateTime.Now;
            if (modified == DateTime.MinValue) modified = created;
            set(created, modified, Math.Max(1, revision));
        }

        /// <summary>
        /// Matches the full name or the short name, trimmed and ignoring case; null for a blank
        /// name or no match.
        /// </summary>
        internal static OrganizationRecord FindByName(AppData data, string name)
        {
            if (data == null || data.Organizations == null || string.IsNullOrWhiteSpace(name)) return null;
            string wanted = name.Trim();
            return data.Organizations.FirstOrDefault(x => x != null && string.Equals((x.Name ?? "").Trim(), wanted, StringComparison.CurrentCultureIgnoreCase))
                ?? data.Organizations.FirstOrDefault(x => x != null && string.Equals((x.ShortName ?? "").Trim(), wanted, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// "ORG-0001", "ORG-0002", …: one above the highest number in use.
        /// </summary>
        internal static string NextOrganizationCode(AppData data)
        {
            return "ORG-" + (MaxNumber(data == null || data.Organizations == null ? new string[0] : data.Organizations.Where(x => x != null).Select(x => x.OrganizationCode), "ORG-") + 1).ToString("0000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// prefix-0001, prefix-0002, …: one above the highest user code with that prefix.
        /// </summary>
        internal static string NextUserCode(AppData data, string prefix)
        {
            string stem = (string.IsNullOrWhiteSpace(prefix) ? "W" : prefix.Trim()) + "-";
            return stem + (MaxNumber(data == null || data.Members == null ? new string[0] : data.Members.Where(x => x != null).Select(x => x.UserCode), stem) + 1).ToString("0000", CultureInfo.InvariantCulture);
        }

        private static int MaxNumber(IEnumerable<string> codes, string stem)
        {
            int max = 0, value;
            foreach (string code in codes)
                if (code != null && code.StartsWith(stem, StringComparison.OrdinalIgnoreCase) && int.TryParse(code.Substring(stem.Length), NumberStyles.None, CultureInfo.InvariantCulture, out value))
                    max = Math.Max(max, value);
            return max;
        }

        internal static Button Button(string text, EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true, MinimumSize = new Size(150, 40), Margin = new Padding(6) };
            button.Click += click;
            return button;
        }

        internal static DataGridViewTextBoxColumn Column(string property, string header, bool readOnly = false)
        {
            return new DataGridViewTextBoxColumn { DataPropertyName = property, Name = property, HeaderText = header, ReadOnly = readOnly, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill };
        }

        /// <summary>
        /// Closing with unsaved edits asks first: Yes saves (a failed save keeps the form open),
        /// No puts the records back as they were when the form opened.
        /// </summary>
        internal static void AskBeforeClosing(Form form, Func<bool> dirty, Func<bool> save, Action discard)
        {
            form.FormClosing += (s, e) =>
            {
                if (!dirty()) return;
                DialogResult answer = MessageBox.Show(form, "Die Änderungen sind noch nicht gespeichert. Jetzt speichern?", form.Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (answer == DialogResult.Yes) e.Cancel = !save();
                else if (answer == DialogResult.No) discard();
                else e.Cancel = true;
            };
        }

        /// <summary>True when the program runs on Mono, whose Windows Forms the workarounds below mend.</summary>
        internal static readonly bool Mono = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// Mono's combo cell neither selects the cell's value in its box when an edit starts nor
        /// commits the chosen item's ValueMember: it commits the text the box shows (the first item
        /// after a mere click into the cell). Under Mono the box selects the cell's own value, and a
        /// committed display text of a column with a ValueMember is turned back into its value.
        /// </summary>
        internal static void KeepComboValues(DataGridView grid)
        {
            if (!Mono) return;
            grid.EditingControlShowing += (s, e) => { ComboBox box = e.Control as ComboBox; if (box != null) box.SelectedValue = grid.CurrentCell.Value ?? ""; };
            grid.CellEndEdit += (s, e) =>
            {
                DataGridViewComboBoxColumn column = grid.Columns[e.ColumnIndex] as DataGridViewComboBoxColumn;
                if (column == null || string.IsNullOrEmpty(column.ValueMember) || !(column.DataSource is System.Collections.IEnumerable)) return;
                DataGridViewCell cell = grid[e.ColumnIndex, e.RowIndex];
                foreach (object item in (System.Collections.IEnumerable)column.DataSource)
                {
                    System.ComponentModel.PropertyDescriptorCollection properties = System.ComponentModel.TypeDescriptor.GetProperties(item);
                    if (Equals(cell.Value, properties[column.DisplayMember].GetValue(item))) { cell.Value = properties[column.ValueMember].GetValue(item); return; }
                }
            };
        }

        /// <summary>
        /// Number box for fields the user types into. Mono's box marks the next change of its edit
        /// box as its own rewrite even when the text it writes is unchanged (after Value is read
        /// following an edit, and when it is shown), so a one-key edit was not parsed. Under Mono
        /// the mark is dropped once the text is written, as Windows does.
        /// </summary>
        internal sealed class NumberBox : NumericUpDown
        {
            protected override void UpdateEditText()
            {
                base.UpdateEditText();
                if (Mono) ChangingText = false;
            }
        }

        internal static List<T> Clone<T>(List<T> list)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<T>));
            using (System.IO.MemoryStream buffer = new System.IO.MemoryStream()) { serializer.Serialize(buffer, list); buffer.Position = 0; return (List<T>)serializer.Deserialize(buffer); }
        }

        /// <summary>
        /// Runs the save callback and shows a refusal (e.g. a reloaded store) instead of throwing.
        /// </summary>
        internal static bool TrySave(IWin32Window owner, Action save, string title)
        {
            try { save(); return true; }
            catch (Exception ex) { MessageBox.Show(owner, ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning); return false; }
        }
    }

    /// <summary>
    /// 4.1 Federations, organizations and memberships: edits the records of the data store in
    /// place and stores them through the save callback.
    /// </summary>
    internal sealed class W3MasterDataForm : Form
    {
        private readonly AppData data;
        private readonly DataGridView organizations = Grid(), memberships = Grid();

        internal W3MasterDataForm(AppData data, Action save)
        {
            this.data = data;
            Text = "4.1 Verbände, Organisationen und Mitgliedschaften";
            StartPosition = FormStartPosition.CenterParent; Size = new Size(1100, 680); MinimumSize = new Size(860, 520); AutoScaleMode = AutoScaleMode.Dpi;
            organizations.Columns.AddRange(W3DataTools.Column("OrganizationCode", "Kennung"), W3DataTools.Column("Name", "Name"), W3DataTools.Column("ShortName", "Kurzname"),
                W3DataTools.Column("OrganizationType", "Art"), W3DataTools.Column("Federation", "Verband"), W3DataTools.Column("Region", "Region"),
                new DataGridViewCheckBoxColumn { DataPropertyName = "Active", HeaderText = "Aktiv", Width = 60 });
            organizations.DataSource = new BindingSource { DataSource = data.Organizations };
            organizations.DefaultValuesNeeded += (s, e) => { e.Row.Cells["OrganizationCode"].Value = W3DataTools.NextOrganizationCode(data); };
            DataGridViewComboBoxColumn member = new DataGridViewComboBoxColumn { DataPropertyName = "MemberId", HeaderText = "Mitglied", DisplayMember = "FullName", ValueMember = "Id", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                DataSource = data.Members.Where(x => x != null).OrderBy(x => x.LastName).ThenBy(x => x.FirstName).ToList() };
            DataGridViewComboBoxColumn organization = new DataGridViewComboBoxColumn { DataPropertyName = "OrganizationId", HeaderText = "Organisation", DisplayMember = "Name", ValueMember = "Id", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill };
            memberships.Columns.AddRange(member, organization, W3DataTools.Column("Federation", "Verband", true), W3DataTools.Column("MemberNumber", "Mitgliedsnummer"),
                new DataGridViewCheckBoxColumn { DataPropertyName = "IsPrimary", HeaderText = "Hauptverein", Width = 90 }, new DataGridViewCheckBoxColumn { DataPropertyName = "Active", HeaderText = "Aktiv", Width = 60 });
            memberships.DataSource = new BindingSource { DataSource = data.Memberships };
            memberships.DataError += (s, e) => { e.ThrowException = false; };
            // Names instead of ids also where the combo cell does not map them itself (Mono).
            memberships.CellFormatting += (s, e) =>
            {
                string id = e.Value as string;
                if (id == null || e.ColumnIndex > 1) return;
                string name = e.ColumnIndex == 0 ? data.Members.Where(x => x != null && x.Id == id).Select(x => x.FullName).FirstOrDefault() : data.Organizations.Where(x => x != null && x.Id == id).Select(x => x.Name).FirstOrDefault();
                if (name != null) { e.Value = name; e.FormattingApplied = true; }
            };
            W3DataTools.KeepComboValues(memberships);
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(Page("Organisationen und Verbände", organizations));
            tabs.TabPages.Add(Page("Mitgliedschaften", memberships));
            // The organization choices are rebuilt when the memberships page opens, so new
            // organizations typed on the first page can be chosen at once.
            Action organizationsChanged = delegate
            {
                organization.DataSource = data.Organizations.Where(x => x != null && !string.IsNullOrWhiteSpace(x.Name)).OrderBy(x => x.Name).ToList();
            };
            organizationsChanged();
            tabs.SelectedIndexChanged += delegate { organizations.EndEdit(); organizationsChanged(); memberships.Refresh(); };
            List<OrganizationRecord> savedOrganizations = W3DataTools.Clone(data.Organizations);
            List<MembershipRecord> savedMemberships = W3DataTools.Clone(data.Memberships);
            bool dirty = false;
            foreach (DataGridView grid in new[] { organizations, memberships })
            {
                grid.CellValueChanged += delegate { dirty = true; };
                grid.UserAddedRow += delegate { dirty = true; };
            }
            Func<bool> store = delegate
            {
                organizations.EndEdit(); memberships.EndEdit();
                if (!W3DataTools.TrySave(this, () => { Complete(); save(); }, Text)) return false;
                savedOrganizations = W3DataTools.Clone(data.Organizations); savedMemberships = W3DataTools.Clone(data.Memberships); dirty = false;
                return true;
            };
            W3DataTools.AskBeforeClosing(this, () => dirty, store, delegate
            {
                data.Organizations.Clear(); data.Organizations.AddRange(savedOrganizations);
                data.Memberships.Clear(); data.Memberships.AddRange(savedMemberships);
            });
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 58, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(W3DataTools.Button("Schließen", delegate { Close(); }));
            buttons.Controls.Add(W3DataTools.Button("Speichern", delegate
            {
                if (store()) MessageBox.Show(this, "Die Stammdaten wurden gespeichert.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }));
            Controls.Add(tabs); Controls.Add(buttons);
        }

        /// <summary>
        /// Rows left without a name or without member and organization are dropped; memberships
        /// take name and federation from their organization.
        /// </summary>
        private void Complete()
        {
            data.Organizations.RemoveAll(x => x == null || string.IsNullOrWhiteSpace(x.Name));
            data.Memberships.RemoveAll(x => x == null || string.IsNullOrWhiteSpace(x.MemberId) || string.IsNullOrWhiteSpace(x.OrganizationId));
            // Under Mono a new row that was entered and left keeps its blank record (see
            // RecordGrid); the grids read their lists afresh once such rows are dropped.
            if (W3DataTools.Mono) { ((BindingSource)organizations.DataSource).ResetBindings(false); ((BindingSource)memberships.DataSource).ResetBindings(false); }
            foreach (MembershipRecord membership in data.Memberships)
            {
                OrganizationRecord owner = data.Organizations.FirstOrDefault(x => x.Id == membership.OrganizationId);
                if (owner != null) { membership.OrganizationName = owner.Name; membership.Federation = owner.Federation; }
            }
            foreach (OrganizationRecord organization in data.Organizations)
            {
                W3DataTools.EnsureOrganizationMetadata(organization);
                if (!data.Clubs.Contains(organization.Name, StringComparer.OrdinalIgnoreCase)) data.Clubs.Add(organization.Name);
            }
        }

        private static DataGridView Grid()
        {
            return new RecordGrid { Dock = DockStyle.Fill, AutoGenerateColumns = false, AllowUserToAddRows = true, AllowUserToDeleteRows = false, RowHeadersWidth = 30, SelectionMode = DataGridViewSelectionMode.CellSelect };
        }

        private static TabPage Page(string text, Control content)
        {
            TabPage page = new TabPage(text) { Padding = new Padding(8) };
            page.Controls.Add(content);
            return page;
        }

        /// <summary>
        /// Mono's grid adds the record of its new row through the currency manager as soon as the
        /// new row is entered, and keeps that row as its new row: the position change of the add
        /// enters the new row again and adds a second record, ending an edit there moves on to a
        /// further new row with a further record, and the next add takes back a record still
        /// pending. Under Mono the record is therefore added here through the binding source and
        /// committed, so that its row is a plain row above the new row, as Windows shows it. Mono
        /// never raises DefaultValuesNeeded; it is raised for that row.
        /// </summary>
        private sealed class RecordGrid : DataGridView
        {
            protected override void OnUserAddedRow(DataGridViewRowEventArgs e)
            {
                if (!W3DataTools.Mono) { base.OnUserAddedRow(e); return; }
                BindingSource source = (BindingSource)DataSource;
                int column = CurrentCell.ColumnIndex;
                source.AddNew();
                ((System.ComponentModel.ICancelAddNew)source).EndNew(source.Count - 1);
                CurrentCell = Rows[source.Count - 1].Cells[column];
                OnDefaultValuesNeeded(new DataGridViewRowEventArgs(CurrentRow));
            }
        }
    }

    /// <summary>
    /// 9.4 Two parallel entry stands: each half chooses an open competition and takes the series
    /// values of its participants; the total follows the series unless a total correction is in
    /// place, which keeps its rows read-only here.
    /// </summary>
    internal sealed class W3DualStandForm : Form
    {
        private readonly AppData data;
        // Series, modification time and revision of each participant before its first edit here.
        private readonly Dictionary<ParticipantResult, Tuple<List<decimal>, DateTime, int>> originals = new Dictionary<ParticipantResult, Tuple<List<decimal>, DateTime, int>>();

        internal W3DualStandForm(AppData data, Action save)
        {
            this.data = data;
            Text = "Zweifachansicht – zwei parallele Erfassungsstände";
            StartPosition = FormStartPosition.CenterParent; Size = new Size(1280, 720); MinimumSize = new Size(980, 540); AutoScaleMode = AutoScaleMode.Dpi;
            TableLayoutPanel halves = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
            halves.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50)); halves.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            halves.Controls.Add(Stand("Stand 1", 0), 0, 0);
            halves.Controls.Add(Stand("Stand 2", 1), 1, 0);
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 58, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(W3DataTools.Button("Schließen", delegate { Close(); }));
            Func<bool> store = delegate { Validate(); if (!W3DataTools.TrySave(this, save, Text)) return false; originals.Clear(); return true; };
            buttons.Controls.Add(W3DataTools.Button("Speichern", delegate { store(); }));
            W3DataTools.AskBeforeClosing(this, () => originals.Count > 0, store, delegate
            {
                foreach (KeyValuePair<ParticipantResult, Tuple<List<decimal>, DateTime, int>> item in originals)
                { item.Key.SeriesValues = item.Value.Item1; item.Key.ModifiedAt = item.Value.Item2; item.Key.Revision = item.Value.Item3; }
            });
            Controls.Add(halves); Controls.Add(buttons);
        }

        private Control Stand(string title, int preselect)
        {
            GroupBox box = new GroupBox { Text = title, Dock = DockStyle.Fill, Padding = new Padding(8) };
            List<CompetitionRecord> open = data.Competitions.Where(x => x != null && !string.Equals(x.Status, "Abgeschlossen", StringComparison.OrdinalIgnoreCase)).OrderByDescending(x => x.Date).ThenBy(x => x.Name).ToList();
            ComboBox choice = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList, FormattingEnabled = true };
            choice.Format += (s, e) => { CompetitionRecord c = e.ListItem as CompetitionRecord; if (c != null) e.Value = c.Date.ToString("dd.MM.yyyy") + " · " + c.Name + " · " + c.DisciplineCode; };
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            choice.Items.AddRange(open.Cast<object>().ToArray());
            choice.SelectedIndexChanged += delegate { Fill(grid, choice.SelectedItem as CompetitionRecord); };
            grid.CellValidating += (s, e) => Check(grid, e);
            grid.CellEndEdit += (s, e) => Store(grid, e.RowIndex, originals);
            box.Controls.Add(grid); box.Controls.Add(choice);
            if (open.Count > 0) choice.SelectedIndex = Math.Min(preselect, open.Count - 1);
            return box;
        }

        private static void Fill(DataGridView grid, CompetitionRecord competition)
        {
            grid.Rows.Clear(); grid.Columns.Clear(); grid.Tag = competition;
            if (competition == null) return;
            int series = Math.Max(1, competition.SeriesCount);
            grid.Columns.Add("Start", "Start-Nr."); grid.Columns.Add("Name", "Name"); grid.Columns.Add("Club", "Verein");
            grid.Columns["Name"].FillWeight = grid.Columns["Club"].FillWeight = 250;
            for (int i = 0; i < series; i++) grid.Columns.Add("Serie" + i, "S" + (i + 1));
            grid.Columns.Add("Total", "Gesamt");
            foreach (DataGridViewColumn column in grid.Columns) column.ReadOnly = !IsSeries(column);
            foreach (ParticipantResult participant in competition.Participants.Where(x => x != null))
            {
                List<object> cells = new List<object> { participant.StartNumber, participant.FullName, participant.Club };
                for (int i = 0; i < series; i++) cells.Add(participant.SeriesValues != null && i < participant.SeriesValues.Count ? participant.SeriesValues[i].ToString("0.##", CultureInfo.CurrentCulture) : "");
                cells.Add(participant.Total.ToString("0.##", CultureInfo.CurrentCulture));
                int row = grid.Rows.Add(cells.ToArray());
                grid.Rows[row].Tag = participant;
                grid.Rows[row].ReadOnly = participant.HasTotalCorrection;
            }
        }

        /// <summary>
        /// A series value is empty or a number from 0 to shots per series × maximum per shot.
        /// </summary>
        private static void Check(DataGridView grid, DataGridViewCellValidatingEventArgs e)
        {
            CompetitionRecord competition = grid.Tag as CompetitionRecord;
            if (competition == null || !IsSeries(grid.Columns[e.ColumnIndex])) return;
            string text = Convert.ToString(e.FormattedValue).Trim();
            decimal limit = competition.ShotsPerSeries * (decimal)competition.MaxPerShot;
            if (text.Length == 0) return;
            // Read as the workspace reads series values: a comma is the decimal point in any culture.
            List<decimal> parsed = null;
            try { parsed = MainForm.ParseSeriesValues(text); } catch (Exception) { }
            if (parsed == null || parsed.Count != 1 || parsed[0] < 0 || (limit > 0 && parsed[0] > limit))
            {
                MessageBox.Show(grid.FindForm(), "Bitte einen Serienwert von 0 bis " + limit.ToString("0.##", CultureInfo.CurrentCulture) + " eingeben.", "Zweifachansicht", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
            }
        }

        private static bool IsSeries(DataGridViewColumn column) { return column.Name.StartsWith("Serie", StringComparison.Ordinal); }

        private static void Store(DataGridView grid, int rowIndex, Dictionary<ParticipantResult, Tuple<List<decimal>, DateTime, int>> originals)
        {
            ParticipantResult participant = rowIndex < 0 ? null : grid.Rows[rowIndex].Tag as ParticipantResult;
            if (participant == null || participant.HasTotalCorrection) return;
            List<decimal> values = new List<decimal>();
            foreach (DataGridViewColumn column in grid.Columns)
                if (IsSeries(column)) values.AddRange(MainForm.ParseSeriesValues(Convert.ToString(grid.Rows[rowIndex].Cells[column.Index].Value)));
            if (participant.SeriesValues != null && participant.SeriesValues.SequenceEqual(values)) return;
            if (!originals.ContainsKey(participant)) originals[participant] = Tuple.Create(participant.SeriesValues, participant.ModifiedAt, participant.Revision);
            participant.SeriesValues = values; participant.ModifiedAt = DateTime.Now; participant.Revision = Math.Max(1, participant.Revision) + 1;
            grid.Rows[rowIndex].Cells["Total"].Value = participant.Total.ToString("0.##", CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// 6.x Data management: the data folder and the six actions the main window hands in.
    /// </summary>
    internal sealed class W3DataManagementForm : Form
    {
        internal W3DataManagementForm(Action backup, Action restore, Action createDemo, Action deleteDemo, Action reset, Action uninstall, string dataDirectory)
        {
            Text = "Datenverwaltung";
            StartPosition = FormStartPosition.CenterParent; Size = new Size(760, 360); MinimumSize = new Size(620, 340); AutoScaleMode = AutoScaleMode.Dpi;
            TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(16) };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50)); layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            Label label = new Label { Text = "Datenordner:", AutoSize = true, Margin = new Padding(6) };
            TextBox folder = new TextBox { Text = dataDirectory ?? "", ReadOnly = true, Dock = DockStyle.Fill, Margin = new Padding(6) };
            layout.Controls.Add(label, 0, 0); layout.SetColumnSpan(label, 2);
            layout.Controls.Add(folder, 0, 1); layout.SetColumnSpan(folder, 2);
            string[] texts = { "Datensicherung erstellen", "Datensicherung wiederherstellen", "K2-Demodaten anlegen", "K2-Demodaten löschen", "Gesamten Datenbestand zurücksetzen", "W deinstallieren" };
            Action[] actions = { backup, restore, createDemo, deleteDemo, reset, uninstall };
            for (int i = 0; i < actions.Length; i++)
            {
                Action action = actions[i];
                Button button = W3DataTools.Button(texts[i], delegate { if (action != null) action(); });
                button.Dock = DockStyle.Fill; button.Enabled = action != null;
                layout.Controls.Add(button, i % 2, 2 + i / 2);
            }
            Button close = W3DataTools.Button("Schließen", delegate { Close(); });
            layout.Controls.Add(close, 1, 5);
            CancelButton = close;
            Controls.Add(layout);
        }
    }
}
