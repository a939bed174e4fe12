/*
 * Drives the discipline section of the main form: a modal dialog for entering extra guest clubs,
 * the combined club display text, the championship field that appears only for the "Meisterschaft"
 * event type, and a cascade of combo boxes running federation, then weapon type, then discipline,
 * plus the distance list. RefreshCatalogFilters rebuilds the federation list and then calls
 * RefreshWeaponTypeChoices and RefreshDisciplineChoices in that order, because the discipline list
 * is filtered by both earlier combos. The shared `disciplines` dictionary, keyed with a
 * "federation|weapon|" prefix, and `data.CustomDisciplines` feed every list. Each refresh tries to
 * restore the previous selection, matched case-insensitively, before falling back to a default.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// In read-only mode it shows the expiry notice and stops, and it does nothing when
        /// multiple clubs are disabled. On OK every slot must be filled, entries must be unique
        /// ignoring case, and none may equal the host; the dialog stays open after any failed
        /// check.
        /// </summary>
        private void EditGuestClubs()
        {
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            if (!data.Settings.EnableMultipleClubs) return;
            // The slot count is clamped to 1..8, so a setting of 0 gives 1 slot, 12 gives 8 and 3
            // gives 3.
            int count = System.Math.Max(1, System.Math.Min(8, data.Settings.AdditionalGuestClubCount));
            // The stored list is padded with blanks or truncated to exactly `count`, so `clubs[i]`
            // is valid for every slot in the loop below.
            List<string> clubs = GetCurrentGuestClubs();
            while (clubs.Count < count) clubs.Add("");
            if (clubs.Count > count) clubs = clubs.Take(count).ToList();
            using (Form f = new Form())
            {
                f.Text = W500Localization.ProgramText("Gastvereine bearbeiten");
                f.StartPosition = FormStartPosition.CenterParent;
                // Height grows by 46 per slot, so 3 slots give 288. With at most 8 slots the
                // height peaks at 518, below the 650 cap.
                f.Size = new Size(650, System.Math.Min(650, 150 + count * 46));
                f.MinimumSize = new Size(560, 280);
                // Row 0 holds the info label, rows 1..count hold the inputs and row count+1 holds
                // the buttons.
                TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = count + 2, Padding = new Padding(12), AutoScroll = true };
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 190));
                panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                Label info = new Label { Dock = DockStyle.Fill, AutoSize = true, Text = W500Localization.ProgramText("Gastgeber: ") + (HostClubEditable ? cmbHostClub.Text : FixedHostClub) + "\n" + W500Localization.ProgramText("Bitte die zusätzlichen Gastvereine eintragen."), Font = new Font("Segoe UI", 9F, FontStyle.Bold), Tag="NO_LOCALIZE" };
                panel.Controls.Add(info,0,0); panel.SetColumnSpan(info,2);
                List<ComboBox> inputs = new List<ComboBox>();
                for (int i=0;i<count;i++)
                {
                    Label lb = new Label { Text = W500Localization.ProgramText("Gastverein ") + (i+1), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight, Padding=new Padding(0,0,8,0) , Tag="NO_LOCALIZE"};
                    ComboBox cmb = NewComboEditable();
                    // Each combo offers the known clubs in alphabetical order but stays editable,
                    // so names not yet in the list can be typed.
                    foreach (string c in data.Clubs.OrderBy(x=>x)) cmb.Items.Add(c);
                    cmb.Text = clubs[i];
                    inputs.Add(cmb);
                    panel.Controls.Add(lb,0,i+1); panel.Controls.Add(cmb,1,i+1);
                }
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock=DockStyle.Fill, FlowDirection=FlowDirection.RightToLeft };
                Button ok = MakeButton("Übernehmen", null, true), cancel = MakeButton("Abbrechen", null, false);
                cancel.Click += delegate { f.DialogResult = DialogResult.Cancel; f.Close(); };
                ok.Click += delegate
                {
                    // Trimmed blank entries are dropped here, so the count check on the next line
                    // catches any empty slot. For example, 3 slots with one left blank yield 2
                    // values and the message.
                    List<string> values = inputs.Select(x=>x.Text.Trim()).Where(x=>!string.IsNullOrWhiteSpace(x)).ToList();
                    if (values.Count != count) { W500Localization.ShowMessage("Bitte alle " + count + " Gastvereine eintragen.", "Gastvereine unvollständig", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                    // "SV Nord" and "sv nord" count as the same club here.
                    if (values.Distinct(StringComparer.OrdinalIgnoreCase).Count() != values.Count) { W500Localization.ShowMessage("Ein Gastverein wurde mehrfach eingetragen.", "Doppelter Verein", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                    string host = HostClubEditable ? cmbHostClub.Text.Trim() : FixedHostClub;
                    if (values.Any(x=>string.Equals(x,host,StringComparison.OrdinalIgnoreCase))) { W500Localization.ShowMessage("Der gastgebende Verein darf nicht zusätzlich als Gastverein eingetragen werden.", "Gastgeber doppelt", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                    // `values.Count` equals `count`, which is at least 1, so GuestClub always
                    // receives the first guest name.
                    current.GuestClubs = values;
                    current.GuestClub = values.FirstOrDefault() ?? "";
                    foreach (string v in values) AddClub(v);
                    UpdateGuestClubSummary(); RefreshClubCombos(); f.DialogResult=DialogResult.OK; f.Close();
                };
                buttons.Controls.Add(ok); buttons.Controls.Add(cancel);
                panel.Controls.Add(buttons,0,count+1); panel.SetColumnSpan(buttons,2);
                f.Controls.Add(panel);
                // The `using` block disposes the dialog after it closes; OK and Cancel only set
                // DialogResult and close it.
                W400ThemeManager.ShowDialogPrepared(f, this);
            }
        }

        /// <summary>
        /// With no guests only the host is returned; otherwise host "A" and guests B and C give "A
        /// (Gastgeber) · Gast: B, C". A null `current` yields an empty host part.
        /// </summary>
        private string BuildClubDisplayText()
        {
            string host = current == null ? "" : current.HostClub;
            List<string> guests = GetCurrentGuestClubs();
            if (guests.Count == 0) return host;
            return host + " (Gastgeber) · Gast: " + string.Join(", ", guests.ToArray());
        }

        /// <summary>
        /// The championship combo and label show only when the canonical event type is
        /// "Meisterschaft", and the combo is editable only outside read-only mode. The parent
        /// table's row 1 is set to 40 or 0 pixels, so it collapses when hidden. A hidden combo has
        /// its selection cleared, and a newly shown one with no selection gets its first item.
        /// </summary>
        private void UpdateChampionshipVisibility()
        {
            if (cmbChampionship == null || lblChampionship == null) return;
            bool show = string.Equals(W500Localization.Canonical(cmbType.Text), "Meisterschaft", StringComparison.OrdinalIgnoreCase);
            cmbChampionship.Visible = show;
            lblChampionship.Visible = show;
            cmbChampionship.Enabled = show && !readOnlyMode;

            TableLayoutPanel panel = lblChampionship.Parent as TableLayoutPanel;
            if (panel != null && panel.RowStyles.Count > 1)
            {
                panel.RowStyles[1].SizeType = SizeType.Absolute;
                panel.RowStyles[1].Height = show ? 40 : 0;
                panel.PerformLayout();
            }

            if (show && cmbChampionship.SelectedIndex < 0) cmbChampionship.SelectedIndex = 0;
            if (!show) cmbChampionship.SelectedIndex = -1;
        }

        /// <summary>
        /// Distances are rebuilt before the stand check runs, so that check sees the updated
        /// distance list.
        /// </summary>
        private void VenueOrWeaponChanged()
        {
            if (cmbVenueMode == null || cmbWeaponType == null) return;
            RefreshDistanceChoices();
            CheckStandAvailability();
        }

        /// <summary>
        /// Keeps the previous text if it is in the new list, ignoring case. In away mode it keeps
        /// any non-blank previous text even if it is not listed. Otherwise it selects the first
        /// entry, or clears the text when the list is empty.
        /// </summary>
        private void RefreshDistanceChoices()
        {
            if (cmbDistance == null || data == null || data.Settings == null) return;
            string previous = cmbDistance.Text;
            List<string> distances = GetAllowedDistances();
            cmbDistance.BeginUpdate();
            cmbDistance.Items.Clear();
            // Distinct uses the default case-sensitive comparer here, while the membership test
            // below ignores case.
            foreach (string value in distances.Distinct()) cmbDistance.Items.Add(value);
            cmbDistance.EndUpdate();
            bool away = cmbVenueMode != null && W500Localization.Canonical(cmbVenueMode.Text) == "Auswärts";
            bool previousAllowed = distances.Any(x => string.Equals(x, previous, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrWhiteSpace(previous) && (away || previousAllowed)) cmbDistance.Text = previous;
            else if (cmbDistance.Items.Count > 0) cmbDistance.SelectedIndex = 0; else cmbDistance.Text = "";
        }

        /// <summary>
        /// Picks a base list from settings by weapon category and home or away mode. A missing
        /// venue combo counts as home and a missing weapon combo as "Kurzwaffe". Matching is by
        /// substring in a fixed order: "Kurzwaffe" first, then "Langwaffe"/"Vorderlader", then
        /// "Druckluft"/"Lichtpunkt", so "Druckluft/Zimmerstutzen" yields only "10 m".
        /// "Schwarzpulver-Hinterlader" gets no base list, and any other type falls back to the
        /// handgun lists.
        /// </summary>
        private List<string> GetAllowedDistances()
        {
            bool homeMode = cmbVenueMode == null || W500Localization.Canonical(cmbVenueMode.Text) != "Auswärts";
            string weapon = cmbWeaponType == null ? "Kurzwaffe" : W500Localization.Canonical(cmbWeaponType.Text);
            List<string> result = new List<string>();
            if (weapon.IndexOf("Kurzwaffe", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                result.AddRange(homeMode ? data.Settings.HomeHandgunDistances : data.Settings.AwayHandgunDistances);
                // The 50 m rifle-range entry applies only to handguns at home, and only when the
                // setting is on.
                if (homeMode && data.Settings.ShowHomeHandgun50RifleRange) result.Add("50 m – Gewehrstand");
            }
            else if (weapon.IndexOf("Langwaffe", StringComparison.OrdinalIgnoreCase) >= 0 || weapon.IndexOf("Vorderlader", StringComparison.OrdinalIgnoreCase) >= 0)
                result.AddRange(homeMode ? data.Settings.HomeLonggunDistances : data.Settings.AwayLonggunDistances);
            else if (weapon.IndexOf("Druckluft", StringComparison.OrdinalIgnoreCase) >= 0 || weapon.IndexOf("Lichtpunkt", StringComparison.OrdinalIgnoreCase) >= 0)
                result.Add("10 m");
            else if (!weapon.Equals("Schwarzpulver-Hinterlader", StringComparison.OrdinalIgnoreCase))
                result.AddRange(homeMode ? data.Settings.HomeHandgunDistances : data.Settings.AwayHandgunDistances);

            string federation = cmbFederation == null ? "" : W500Localization.Canonical(cmbFederation.Text);
            // Every catalog profile with an equivalent weapon type and the same federation
            // contributes its alternative distances plus its main distance. These are normalized
            // and blanks are dropped.
            var profileDistances = disciplines.Values
                .Where(p => W500Localization.Equivalent(p.WeaponType, weapon) && SameFederation(federation, p.Federation))
                .SelectMany(p => (p.AlternativeDistances ?? new string[0]).Concat(new[]{p.Distance}))
                .Select(v => W500Localization.NormalizeDistanceText(v))
                .Where(v => !string.IsNullOrWhiteSpace(v));
            // A profile distance is appended only if no existing entry is equivalent to it, so
            // base-list entries keep their position and spelling.
            foreach (string distance in profileDistances)
                if (!result.Any(x=>W500Localization.DistancesEquivalent(x,distance))) result.Add(distance);
            return result;
        }

        /// <summary>
        /// Standard federations come first in their fixed order, but only if the catalog uses them.
        /// Any other federations follow, sorted by culture ignoring case. "Eigene Disziplin" is
        /// always last, so the list is never empty. Selection falls back from the previous value to
        /// "DSU" to the first item.
        /// </summary>
        private void RefreshCatalogFilters()
        {
            if (cmbFederation == null || cmbWeaponType == null) return;
            string previousFederation = W500Localization.Canonical(cmbFederation.Text);
            string[] standardFederations = new string[] { "DSU", "DSB", "BDS", "BDMP", "VdRBw", "Kyffhäuserbund", "BSSB" };
            List<string> values = disciplines.Values.Select(x=>x.Federation).Where(x=>!string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            List<string> ordered = standardFederations.Where(x=>values.Any(v=>string.Equals(v,x,StringComparison.OrdinalIgnoreCase))).ToList();
            ordered.AddRange(values.Where(x=>!ordered.Any(v=>string.Equals(v,x,StringComparison.OrdinalIgnoreCase))).OrderBy(x=>x,StringComparer.CurrentCultureIgnoreCase));
            ordered.Add("Eigene Disziplin");
            cmbFederation.BeginUpdate(); cmbFederation.Items.Clear(); foreach (string v in ordered) cmbFederation.Items.Add(v); cmbFederation.EndUpdate();
            if (!string.IsNullOrWhiteSpace(previousFederation) && ordered.Any(x=>string.Equals(x,previousFederation,StringComparison.OrdinalIgnoreCase))) cmbFederation.Text=previousFederation;
            else if (ordered.Any(x=>string.Equals(x,"DSU",StringComparison.OrdinalIgnoreCase))) cmbFederation.Text="DSU";
            else if (cmbFederation.Items.Count>0) cmbFederation.SelectedIndex=0;
            RefreshWeaponTypeChoices();
            RefreshDisciplineChoices();
        }

        /// <summary>
        /// For "Eigene Disziplin" it offers the full standard set plus the weapon types of visible
        /// custom disciplines; otherwise it offers only the types used by that federation's catalog
        /// entries. Types from the standard array come first in array order, and the rest follow
        /// alphabetically. Selection falls back from the previous value to "Kurzwaffe" to the first
        /// item, and the discipline list is not refreshed here.
        /// </summary>
        private void RefreshWeaponTypeChoices()
        {
            if (cmbWeaponType == null || cmbFederation == null) return;
            string previous = W500Localization.Canonical(cmbWeaponType.Text);
            List<string> values;
            if (string.Equals(W500Localization.Canonical(cmbFederation.Text),"Eigene Disziplin",StringComparison.OrdinalIgnoreCase))
            {
                values = new List<string>{"Kurzwaffe","Langwaffe","Flinte","Druckluft","Druckluft/Zimmerstutzen","Vorderlader","Armbrust","Laufende Scheibe","Sommerbiathlon","Lichtpunkt","Jugend"};
                if (data!=null && data.CustomDisciplines!=null) values.AddRange(data.CustomDisciplines.Where(x=>x!=null && !x.Hidden).Select(x=>x.WeaponType).Where(x=>!string.IsNullOrWhiteSpace(x)));
            }
            else values = disciplines.Values.Where(x=>string.Equals(x.Federation,W500Localization.Canonical(cmbFederation.Text),StringComparison.OrdinalIgnoreCase)).Select(x=>x.WeaponType).Where(x=>!string.IsNullOrWhiteSpace(x)).ToList();
            string[] standard = new string[]{"Kurzwaffe","Langwaffe","Flinte","Druckluft","Druckluft/Zimmerstutzen","Vorderlader","Armbrust","Laufende Scheibe","Sommerbiathlon","Lichtpunkt","Jugend"};
            values = values.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            List<string> ordered = standard.Where(x=>values.Any(v=>string.Equals(v,x,StringComparison.OrdinalIgnoreCase))).ToList();
            ordered.AddRange(values.Where(x=>!ordered.Any(v=>string.Equals(v,x,StringComparison.OrdinalIgnoreCase))).OrderBy(x=>x,StringComparer.CurrentCultureIgnoreCase));
            cmbWeaponType.BeginUpdate();
            cmbWeaponType.Items.Clear();
            foreach (string v in ordered) cmbWeaponType.Items.Add(v);
            cmbWeaponType.EndUpdate();
            if (!string.IsNullOrWhiteSpace(previous) && ordered.Any(x=>string.Equals(x,previous,StringComparison.OrdinalIgnoreCase))) cmbWeaponType.Text=previous;
            else if (ordered.Any(x=>string.Equals(x,"Kurzwaffe",StringComparison.OrdinalIgnoreCase))) cmbWeaponType.Text="Kurzwaffe";
            else if (cmbWeaponType.Items.Count>0) cmbWeaponType.SelectedIndex=0;
        }

        /// <summary>
        /// Adds the value only if no existing item's invariant string form matches it ignoring
        /// case. A null combo or a blank value is ignored.
        /// </summary>
        private static void EnsureComboItem(ComboBox combo, string value)
        {
            if (combo == null || string.IsNullOrWhiteSpace(value)) return;
            if (!combo.Items.Cast<object>().Any(x => string.Equals(Convert.ToString(x, System.Globalization.CultureInfo.InvariantCulture), value, StringComparison.OrdinalIgnoreCase))) combo.Items.Add(value);
        }

        /// <summary>
        /// Builds an ordinal sort key so numbers compare by value. After upper-casing and stripping
        /// whitespace, hyphens, dots, slashes and underscores, the code splits into digit and
        /// non-digit runs. Text runs become "0"+text+"|" and numbers become "1" plus ten
        /// zero-padded digits. So "P-9" gives "0P|10000000009" and "P 10" gives "0P|10000000010",
        /// putting P9 before P10.
        /// </summary>
        private static string NaturalDisciplineSortKey(string code)
        {
            string normalized = System.Text.RegularExpressions.Regex.Replace((code ?? string.Empty).Trim().ToUpperInvariant(), @"[\s\-\./_]+", string.Empty);
            System.Text.RegularExpressions.MatchCollection parts = System.Text.RegularExpressions.Regex.Matches(normalized, @"\d+|[^\d]+");
            System.Text.StringBuilder key = new System.Text.StringBuilder();
            foreach (System.Text.RegularExpressions.Match part in parts)
            {
                int number;
                // A digit run too large for int fails to parse and is keyed as text.
                if (int.TryParse(part.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out number)) key.Append("1").Append(number.ToString("D10", System.Globalization.CultureInfo.InvariantCulture));
                else key.Append("0").Append(part.Value).Append("|");
            }
            return key.ToString();
        }

        /// <summary>
        /// By default an unlisted previous selection is dropped and the selected profile is applied
        /// afterwards.
        /// </summary>
        private void RefreshDisciplineChoices()
        {
            RefreshDisciplineChoices(false, true);
        }

        /// <summary>
        /// Lists selectable catalog entries whose key starts with the current federation and weapon
        /// prefix. They are ordered by natural key, then code, then name. For "Eigene Disziplin",
        /// visible custom disciplines are added too, all of them when the weapon text is blank.
        /// Case-insensitive duplicates are removed, and "Eigene Disziplin eintragen" is always
        /// appended last.
        /// </summary>
        private void RefreshDisciplineChoices(bool preserveUnavailableSelection, bool applyProfile)
        {
            if (cmbDiscipline == null) return;
            string previous = cmbDiscipline.Text;
            string prefix = W500Localization.Canonical(cmbFederation.Text) + "|" + W500Localization.Canonical(cmbWeaponType.Text) + "|";
            List<string> values = disciplines
                .Where(x => x.Value != null && x.Value.Selectable && x.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
	                .OrderBy(x=>NaturalDisciplineSortKey(x.Value.Code),StringComparer.OrdinalIgnoreCase)
	                .ThenBy(x=>x.Value.Code,StringComparer.OrdinalIgnoreCase)
	                .ThenBy(x=>x.Value.Name,StringComparer.CurrentCultureIgnoreCase)
	                .Select(x => x.Value.SelectionText)
                .ToList();
            if (string.Equals(W500Localization.Canonical(cmbFederation.Text), "Eigene Disziplin", StringComparison.OrdinalIgnoreCase))
            {
                values.AddRange(data.CustomDisciplines
                    .Where(x => x != null && !x.Hidden && (string.IsNullOrWhiteSpace(W500Localization.Canonical(cmbWeaponType.Text)) || string.Equals(x.WeaponType, W500Localization.Canonical(cmbWeaponType.Text), StringComparison.OrdinalIgnoreCase)))
	                    .OrderBy(x=>NaturalDisciplineSortKey(x.Code),StringComparer.OrdinalIgnoreCase)
	                    .ThenBy(x=>x.Code,StringComparer.OrdinalIgnoreCase)
	                    .ThenBy(x=>x.Name,StringComparer.CurrentCultureIgnoreCase)
	                    .Select(x => x.SelectionText));
            }
            values = values.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            // The profile-suppression flag is raised while items are replaced and is restored to
            // its earlier value in `finally`, even if an exception occurs. A call nested inside an
            // outer suppression therefore leaves the flag set.
            bool oldSuppress = suppressProfileApplication;
            suppressProfileApplication = true;
            cmbDiscipline.BeginUpdate();
            try
            {
                cmbDiscipline.Items.Clear();
                foreach (string v in values) cmbDiscipline.Items.Add(v);
                cmbDiscipline.Items.Add("Eigene Disziplin eintragen");
                // Keeps the previous text if listed, or if preservation was requested and it is
                // non-blank. Otherwise it selects the first discipline, or the "eintragen" entry
                // when there are none.
                if (values.Any(x => string.Equals(x, previous, StringComparison.OrdinalIgnoreCase)) || (preserveUnavailableSelection && !string.IsNullOrWhiteSpace(previous))) cmbDiscipline.Text = previous;
                else if (values.Count > 0) cmbDiscipline.SelectedIndex = 0;
                else cmbDiscipline.SelectedIndex = cmbDiscipline.Items.Count - 1;
            }
            finally
            {
                cmbDiscipline.EndUpdate();
                suppressProfileApplication = oldSuppress;
            }

            UpdateOwnDisciplineLabel();
            // The profile is applied once here, after the flag has been restored.
            if (applyProfile) ApplySelectedProfile();
        }

        private bool IsOwnDisciplineSelection(string text)
        {
            // Null is treated as empty, and surrounding spaces are ignored before the canonical
            // comparison.
            return string.Equals(W500Localization.Canonical((text ?? "").Trim()), "Eigene Disziplin eintragen", StringComparison.OrdinalIgnoreCase);
        }

        private void UpdateOwnDisciplineLabel()
        {
            if (lblDiscipline == null) return;
            lblDiscipline.Text = IsOwnDisciplineSelection(cmbDiscipline.Text) ? W500Localization.T("Disziplin eintragen") : W500Localization.T("Disziplin");
        }

        /// <summary>
        /// Resolves the combo text to a profile through the code parsed from it. For "Eigene
        /// Disziplin" it builds a new profile from the first custom record with that code, marked
        /// as user-defined. Otherwise it looks up the built key, then a legacy key. It returns null
        /// when nothing matches or when building the key throws InvalidDataException.
        /// </summary>
        private DisciplineProfile GetSelectedProfile()
        {
            if (cmbDiscipline == null) return null;
            string code, typed;
            ParseDisciplineText(cmbDiscipline.Text, out code, out typed);
            if (string.Equals(W500Localization.Canonical(cmbFederation.Text), "Eigene Disziplin", StringComparison.OrdinalIgnoreCase))
            {
                CustomDisciplineRecord custom = data.CustomDisciplines.FirstOrDefault(x => x != null && string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase));
                if (custom != null) return new DisciplineProfile { Federation = "Eigene Disziplin", WeaponType = custom.WeaponType, Code = custom.Code, Name = custom.Name, Distance = custom.Distance, SeriesCount = custom.SeriesCount, ShotsPerSeries = custom.ShotsPerSeries, MaxPerShot = custom.MaxPerShot, Position = custom.Position, Calibers = custom.Caliber, TimeText = custom.TimeText, Targets = custom.Target, Description = "Benutzerdefinierte Disziplin. " + custom.Note, RuleStatus = "Benutzerdefiniert – keine offizielle Verbandsdisziplin" };
                return null;
            }
            string key;
            try { key = BuildDisciplineKey(W500Localization.Canonical(cmbFederation.Text), W500Localization.Canonical(cmbWeaponType.Text), code); } catch (System.IO.InvalidDataException) { return null; }
            DisciplineProfile p;
            if (disciplines.TryGetValue(key, out p)) return p;
            string legacyKey = ResolveLegacyProfileKey(key);
            if (!string.IsNullOrWhiteSpace(legacyKey) && disciplines.TryGetValue(legacyKey, out p)) return p;
            return null;
        }
    }
}
