/*
 * Links the selected discipline profile to the result entry form. Applying a profile fills
 * distance, series count, shots per series and maximum per shot, then rebuilds the grid of
 * per-series text boxes, rechecks the stand warning and refreshes the detail overlay. The grid is
 * rebuilt only when the series count, column count or label signature changes, as tracked in the
 * lastSeries fields. Otherwise the existing boxes are kept, so typed values survive. Box edits
 * feed a running total, which also drives the corrected total while correction is off.
 * ReadSeriesValuesFromInputs validates the boxes strictly and throws on the first bad entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Maps a fixed set of composite keys in the form "association|category|code" to a key
        /// under another category, keeping the association and code. Matching ignores case, but the
        /// result is built from the literal casing in the arrays. For example, "bds|kurzwaffe|4700"
        /// yields BuildDisciplineKey("BDS", "Flinte", "4700"). A blank or unmatched key returns ""
        /// to mean no mapping.
        /// </summary>
        private static string ResolveLegacyProfileKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return "";

            foreach (string code in new[] { "2109", "3105", "6441", "6471", "8401", "8402" })
                if (string.Equals(key, "BDS|Kurzwaffe|" + code, StringComparison.OrdinalIgnoreCase))
                    return BuildDisciplineKey("BDS", "Langwaffe", code);

            foreach (string code in new[] { "4700", "4701", "4703" })
                if (string.Equals(key, "BDS|Kurzwaffe|" + code, StringComparison.OrdinalIgnoreCase))
                    return BuildDisciplineKey("BDS", "Flinte", code);

            if (string.Equals(key, "BDMP|Langwaffe|D.17.C", StringComparison.OrdinalIgnoreCase))
                return BuildDisciplineKey("BDMP", "Flinte", "D.17.C");

            // Only these six DSU codes move from Vorderlader to Schwarzpulver-Hinterlader; any
            // other DSU Vorderlader key falls through to "".
            foreach (string code in new[] { "SHG", "SHSA", "SHKE1", "SHKE2", "SHKE3", "SHFR" })
                if (string.Equals(key, "DSU|Vorderlader|" + code, StringComparison.OrdinalIgnoreCase))
                    return BuildDisciplineKey("DSU", "Schwarzpulver-Hinterlader", code);

            return "";
        }

        /// <summary>
        /// Copies the selected profile's defaults into the form and then refreshes everything that
        /// depends on them.
        /// </summary>
        private void ApplySelectedProfile()
        {
            // While suppressProfileApplication is set, nothing is written, so changing the combo
            // cannot overwrite the current field values.
            if (suppressProfileApplication) return;
            if (cmbDiscipline == null || cmbDistance == null) return;
            DisciplineProfile profile = GetSelectedProfile();
            if (profile != null)
            {
                cmbDistance.Text = profile.Distance ?? "";
                // Profiles without numeric scoring force all three scoring fields to 0, bounded by
                // Clamp against each control's Minimum and Maximum, and add a warning to the
                // summary. Profiles with scoring get their own values under the same bounds.
                bool values = profile.HasNumericScoring;
                numSeriesCount.Value = Clamp(values ? profile.SeriesCount : 0, numSeriesCount.Minimum, numSeriesCount.Maximum);
                numShotsPerSeries.Value = Clamp(values ? profile.ShotsPerSeries : 0, numShotsPerSeries.Minimum, numShotsPerSeries.Maximum);
                numMaxPerShot.Value = Clamp(values ? profile.MaxPerShot : 0m, numMaxPerShot.Minimum, numMaxPerShot.Maximum);
                txtProfileSummary.Text = profile.BuildInfoText();
                if (!values)
                    txtProfileSummary.Text += Environment.NewLine + Environment.NewLine + W500Localization.T("ACHTUNG: Wertungsfelder W-02.71 bis W-02.73 wurden auf 0 zurückgesetzt. Vor dem Speichern nach aktuellem Regelwerk und Ausschreibung vollständig eintragen.");
            }
            else if (IsOwnDisciplineSelection(cmbDiscipline.Text))
            {
                // For an own discipline only the summary text changes; distance and scoring fields
                // keep whatever the user entered.
                txtProfileSummary.Text = W500Localization.T("Eigene Disziplin: Bezeichnung, Entfernung und Wertungsdaten frei eintragen.");
            }
            // These three calls run whether or not a profile was found, so the grid, stand label
            // and overlay always follow the current combo text.
            RebuildSeriesValueInputs();
            CheckStandAvailability();
            UpdateProfileDetailOverlay();
        }

        /// <summary>
        /// Works as a toggle: calling it while the overlay is visible closes it instead. The panel
        /// is sized and positioned before it becomes visible, and the layout, invalidate and update
        /// sequence forces an immediate repaint.
        /// </summary>
        private void ShowProfileInfo()
        {
            if (pnlProfileDetailOverlay == null || lblProfileDetailText == null) return;
            if (pnlProfileDetailOverlay.Visible) { CloseProfileInfo(); return; }
            lblProfileDetailText.Text = GetProfileInfoTextForDisplay();
            if (profileDetailCloseTimer != null) profileDetailCloseTimer.Stop();
            PositionProfileDetailOverlay();
            pnlProfileDetailOverlay.Visible = true;
            pnlProfileDetailOverlay.BringToFront();
            pnlProfileDetailOverlay.Focus();
            pnlProfileDetailOverlay.PerformLayout();
            pnlProfileDetailOverlay.Invalidate(true);
            pnlProfileDetailOverlay.Update();
            if (btnProfileInfoToggle != null) W500Localization.SetLocalizedText(btnProfileInfoToggle, "W-02.81 Details anzeigen");
        }

        /// <summary>
        /// Hides the overlay and sends it to the back, then repaints the whole discipline group at
        /// once so the area it covered is redrawn.
        /// </summary>
        private void CloseProfileInfo()
        {
            if (profileDetailCloseTimer != null) profileDetailCloseTimer.Stop();
            if (pnlProfileDetailOverlay != null) { pnlProfileDetailOverlay.Visible = false; pnlProfileDetailOverlay.SendToBack(); }
            if (btnProfileInfoToggle != null) W500Localization.SetLocalizedText(btnProfileInfoToggle, "W-02.81 Details anzeigen");
            if (disciplineGroupControl != null) { disciplineGroupControl.Invalidate(true); disciplineGroupControl.Update(); }
        }

        /// <summary>
        /// Never opens the overlay. When it is already visible, it refreshes the text and re-fits
        /// the size, for example after a profile change.
        /// </summary>
        private void UpdateProfileDetailOverlay()
        {
            if (btnProfileInfoToggle != null) W500Localization.SetLocalizedText(btnProfileInfoToggle, "W-02.81 Details anzeigen");
            if (pnlProfileDetailOverlay == null || !pnlProfileDetailOverlay.Visible || lblProfileDetailText == null) return;
            lblProfileDetailText.Text = GetProfileInfoTextForDisplay();
            PositionProfileDetailOverlay();
            pnlProfileDetailOverlay.Invalidate(true);
            pnlProfileDetailOverlay.Update();
        }

        /// <summary>
        /// The summary stored on current wins while no snapshot refresh is requested. Otherwise the
        /// live profile's info text is used, and with neither available a fixed hint for own
        /// disciplines is shown.
        /// </summary>
        private string GetProfileInfoTextForDisplay()
        {
            if (!profileSnapshotRefreshRequested && current != null && !string.IsNullOrWhiteSpace(current.ProfileSummary))
                return W500Localization.ProfileSummaryText(current.ProfileSummary);
            DisciplineProfile profile = GetSelectedProfile();
            if (profile != null) return profile.BuildInfoText();
            return W500Localization.T("Für eine eigene Disziplin werden Bezeichnung und Werte direkt in der Maske eingetragen.");
        }

        /// <summary>
        /// Places the overlay over the summary box inside the discipline group and shrinks the font
        /// until the text fits. The handle width is 75.6 px at 96 dpi, scaled and at least 40; at
        /// 144 dpi this gives round(113.4) = 113. With a group 600 wide, a summary 300 wide and 96
        /// dpi (handle 76), the width is min(576, 376) = 376 and left is clamped to at most 600 -
        /// 376 - 12 = 212.
        /// </summary>
        private void PositionProfileDetailOverlay()
        {
            if (pnlProfileDetailOverlay == null || txtProfileSummary == null || disciplineGroupControl == null || lblProfileDetailText == null) return;
            // Any exception during measuring or placement is swallowed, leaving the overlay at its
            // previous bounds and font.
            try
            {
                int dpi = W2309DeviceDpi(this);
                int handleWidth = Math.Max(40, (int)Math.Round((75.6 * dpi) / 96.0));
                // Converts the summary box's top-left corner to group coordinates through screen
                // coordinates, because the two controls can sit in different containers.
                Point p = disciplineGroupControl.PointToClient(txtProfileSummary.PointToScreen(Point.Empty));
                int width = Math.Min(Math.Max(280, disciplineGroupControl.ClientSize.Width - 24), Math.Max(360, txtProfileSummary.Width + handleWidth));
                int left = Math.Max(12, Math.Min(p.X - (handleWidth / 2), disciplineGroupControl.ClientSize.Width - width - 12));
                int top = Math.Max(30, p.Y - 4);
                int bottom = disciplineGroupControl.ClientSize.Height - 18;
                // When the bottom info panel exists, the overlay must end 10 px above it;
                // otherwise it ends 18 px above the group's bottom edge.
                if (disciplineBottomInfoPanel != null) bottom = disciplineGroupControl.PointToClient(disciplineBottomInfoPanel.PointToScreen(Point.Empty)).Y - 10;
                int maxHeight = Math.Max(110, bottom - top);
                int textWidth = Math.Max(140, width - 28);
                Font bestFont = new Font("Segoe UI", 8.5f, FontStyle.Regular, GraphicsUnit.Point);
                // The measured height is the word-wrapped text height at textWidth plus 54 px for
                // the panel chrome. The loop then tries 8.25 down to 7.0 pt in 0.25 steps (at most
                // six fonts), disposing each rejected font.
                int measured = TextRenderer.MeasureText(lblProfileDetailText.Text ?? string.Empty, bestFont, new Size(textWidth, int.MaxValue), TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak).Height + 54;
                for (float fs = 8.25f; measured > maxHeight && fs >= 7.0f; fs -= 0.25f)
                {
                    bestFont.Dispose();
                    bestFont = new Font("Segoe UI", fs, FontStyle.Regular, GraphicsUnit.Point);
                    measured = TextRenderer.MeasureText(lblProfileDetailText.Text ?? string.Empty, bestFont, new Size(textWidth, int.MaxValue), TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak).Height + 54;
                }
                lblProfileDetailText.Font = bestFont;
                // Because maxHeight is at least 110, the final height always lies between 110 and
                // maxHeight. Text still too tall at 7 pt is therefore cut at maxHeight.
                int height = Math.Min(maxHeight, Math.Max(110, measured));
                pnlProfileDetailOverlay.Bounds = new Rectangle(left, top, width, height);
                pnlProfileDetailOverlay.BringToFront();
            }
            catch { }
        }

        /// <summary>
        /// Only sets the warning label text; the distance combo itself is not changed here.
        /// </summary>
        private void CheckStandAvailability()
        {
            if (lblStandWarning == null || cmbDistance == null) return;
            // The venue text passes through Canonical before being compared with "Auswärts", so
            // the comparison uses that form rather than the raw combo text.
            if (W500Localization.Canonical(cmbVenueMode.Text) == "Auswärts")
            {
                lblStandWarning.Text = W500Localization.T("Auswärts: Entfernung frei wählbar; 300 m wird bei Langwaffe angeboten.");
                ApplyStandWarningContrast();
                return;
            }
            DisciplineProfile profile = GetSelectedProfile();
            if (profile == null)
            {
                lblStandWarning.Text = W500Localization.T("Vereinsheim: nur in den Parametern freigegebene Standardentfernungen werden angeboten.");
                ApplyStandWarningContrast();
                return;
            }
            List<string> allowed = GetAllowedDistances();
            List<string> required = new List<string>();
            // Multi-stage profiles must satisfy every stage distance; single-stage profiles check
            // only their one distance.
            if (profile.Stages != null && profile.Stages.Count > 0) required.AddRange(profile.Stages.Select(x => x.Distance));
            else required.Add(profile.Distance);
            // A required distance counts as available when some allowed distance starts with it,
            // ignoring case; for example "50" matches "50 m". A profile distance containing "/"
            // makes every requirement pass.
            bool inStand = required.All(r => allowed.Any(a => a.StartsWith(r, StringComparison.OrdinalIgnoreCase)) || profile.Distance.Contains("/"));
            lblStandWarning.Text = inStand ? W500Localization.T("Disziplin ist mit der aktuellen Standkonfiguration grundsätzlich abbildbar.") : W500Localization.T("Achtung: Disziplin verlangt eine im Vereinsheim nicht freigegebene Entfernung.");
            ApplyStandWarningContrast();
        }

        /// <summary>
        /// Called after each text change so the label keeps a transparent background and the
        /// theme's text colour.
        /// </summary>
        private void ApplyStandWarningContrast()
        {
            if (lblStandWarning == null) return;
            lblStandWarning.BackColor = Color.Transparent;
            lblStandWarning.ForeColor = W400ThemeManager.Current.Text;
        }
        /// <summary>
        /// Splits only at the first en dash, so "A1 – Name – Zusatz" gives code "A1" and name "Name
        /// – Zusatz". Text without an en dash (a plain hyphen does not count) gives an empty code
        /// and the whole trimmed text as the name.
        /// </summary>
        private void ParseDisciplineText(string text, out string code, out string name)
        {
            string[] parts = (text ?? "").Split(new[] { '–' }, 2);
            if (parts.Length == 2) { code = parts[0].Trim(); name = parts[1].Trim(); }
            else { code = ""; name = (text ?? "").Trim(); }
        }

        /// <summary>
        /// Builds stage labels numbered across all stages, stops at count, and fills the rest
        /// generically. Stages 25 m × 2 and 50 m × 2 with count 5 give "25 m S1", "25 m S2", "50 m
        /// S3", "50 m S4", "Serie 5".
        /// </summary>
        private List<string> BuildSeriesInputLabels(DisciplineProfile profile, int count)
        {
            List<string> labels = new List<string>();
            int next = 1;
            if (profile != null && profile.Stages != null && profile.Stages.Count > 0)
            {
                foreach (var stage in profile.Stages)
                {
                    for (int i = 0; i < stage.Series && labels.Count < count; i++)
                    {
                        labels.Add(stage.Distance + " S" + next.ToString());
                        next++;
                    }
                }
            }
            while (labels.Count < count) labels.Add(W500Localization.T("Serie ") + (labels.Count + 1).ToString());
            return labels;
        }

        /// <summary>
        /// Unregisters the boxes from editControls before emptying the list, so editControls holds
        /// no boxes that have left the panel.
        /// </summary>
        private void ClearSeriesValueInputControls()
        {
            seriesValueInputs.ForEach(oldInput => editControls.Remove(oldInput));
            seriesValueInputs.Clear();
            pnlSeriesValues.Controls.Clear();
        }

        private void RebuildSeriesValueInputs()
        {
            if (pnlSeriesValues == null || numSeriesCount == null) return;
            int count = (int)numSeriesCount.Value;
            // A count of zero empties the grid and resets the cached signature, so the next
            // nonzero count always builds fresh.
            if (count <= 0)
            {
                ClearSeriesValueInputControls();
                pnlSeriesValues.AutoScroll = false;
                this.lastSeriesInputCount = 0;
                this.lastSeriesColumnCount = 0;
                this.lastSeriesLabelSignature = "";
                UpdateTotalDisplay();
                return;
            }

            DisciplineProfile profile = GetSelectedProfile();
            List<string> labels = BuildSeriesInputLabels(profile, count);
            const int minimumItemWidth = 180;
            const int columnWidth = 100;
            Size pc = pnlSeriesValues.ClientSize;
            int availableWidth = Math.Max(minimumItemWidth, pc.Width - 12);
            // Up to four series share one row. Beyond that, 100 px columns are fitted into the
            // panel width minus 12, with at least 180 px assumed. For count 6 at width 412 this
            // gives 400 / 100 = 4 columns and 2 rows; at width 150 it gives 1 column.
            int columns = count <= 4 ? count : Math.Max(1, Math.Min(count, availableWidth / columnWidth));
            // Including the labels in the signature means a stage change with the same count still
            // rebuilds the grid.
            string labelSignature = string.Join("|", labels.ToArray());

            // Bei Disziplinwechsel, Theme-Umschaltung und normalem Formularstart existiert dasselbe Raster bereits.
            // Dann wird keine einzige Bedienoberfläche hinter einem Zeichensperrrahmen neu erzeugt und nicht geflackert.
            if (seriesValueInputs.Count == count && pnlSeriesValues.Controls.Count > 0 && this.lastSeriesInputCount == count && this.lastSeriesColumnCount == columns && string.Equals(this.lastSeriesLabelSignature, labelSignature, StringComparison.Ordinal))
            {
                // Reuse path: only the enabled state, the theme and the total are refreshed; no
                // controls are created.
                foreach (var oldInput in seriesValueInputs) oldInput.Enabled = !readOnlyMode;
                W400ThemeManager.ApplyNow(pnlSeriesValues);
                UpdateTotalDisplay();
                return;
            }

            // Old texts are reapplied by index. When the count shrinks the surplus is dropped, and
            // new boxes start blank.
            List<string> oldValues = seriesValueInputs.Select(x => x.Text).ToList();
            var theme = W400ThemeManager.Current;
            // Drawing and layout are suspended for the rebuild and resumed in the finally block
            // even if building throws.
            W400ThemeManager.SuspendDrawing(pnlSeriesValues);
            pnlSeriesValues.SuspendLayout();
            try
            {
                foreach (var oldInput in seriesValueInputs) editControls.Remove(oldInput);
                seriesValueInputs.Clear();
                pnlSeriesValues.Controls.Clear();

            pnlSeriesValues.BackColor = theme.Background;
            pnlSeriesValues.AccessibleDescription = "W_NO_UNIFORM_FRAME";
            // Rows are rounded up and each row is fixed at 50 px; scrolling is enabled only when
            // there is more than one row.
            int rows = (int)Math.Ceiling(count / (double)columns);
            TableLayoutPanel seriesGrid = new TableLayoutPanel
            {
                Name = "W0350SeriesGrid", AccessibleDescription = "W_THEME_BACKGROUND", Dock = DockStyle.Top, Height = Math.Max(50, rows * 50),
                ColumnCount = columns, RowCount = rows, Margin = new Padding(0), Padding = new Padding(0),
                BackColor = theme.Background,
                GrowStyle = TableLayoutPanelGrowStyle.FixedSize
            };
            for (int c = 0; c < columns; c++) seriesGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / columns));
            for (int r = 0; r < rows; r++) seriesGrid.RowStyles.Add(new RowStyle(SizeType.Absolute, 50f));
            pnlSeriesValues.AutoScroll = rows > 1;

            for (int i = 0; i < count; i++)
            {
                TableLayoutPanel item = new TableLayoutPanel
                {
                    Name = "W0350SeriesItem" + i.ToString(System.Globalization.CultureInfo.InvariantCulture), AccessibleDescription = "W_THEME_SURFACE", Dock = DockStyle.Fill,
                    RowCount = 2, ColumnCount = 1, Margin = new Padding(1), Padding = new Padding(1),
                    BackColor = theme.Surface,
                    CellBorderStyle = TableLayoutPanelCellBorderStyle.Single
                };
                item.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
                item.RowStyles.Add(new RowStyle(SizeType.Absolute, 21f)); item.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                Label lab = new Label { Name = "W0350SeriesLabel" + i.ToString(System.Globalization.CultureInfo.InvariantCulture), Text = labels[i], Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter,
                    Font = new Font("Segoe UI", 8, FontStyle.Bold), ForeColor = theme.Text, BackColor = Color.Transparent, AutoEllipsis = true, Margin = new Padding(0) };
                TextBox input = new TextBox { Name = "W0350SeriesInput" + i.ToString(System.Globalization.CultureInfo.InvariantCulture), Dock = DockStyle.Fill, TextAlign = HorizontalAlignment.Center, Tag = i,
                    BackColor = theme.SurfaceAlt,
                    ForeColor = theme.Text, BorderStyle = BorderStyle.FixedSingle, Font = new Font("Segoe UI", 9, FontStyle.Bold), Margin = new Padding(1,0,1,1) };
                ApplyInputFocusStyle(input);
                if (i < oldValues.Count) input.Text = oldValues[i];
                // Edits made while isLoadingControls is set change neither the total nor the dirty
                // flag.
                input.TextChanged += delegate { if (!isLoadingControls) { UpdateTotalDisplay(); if (dirtyTrackingEnabled) MarkDirty(); } };
                input.Enabled = !readOnlyMode;
                item.Controls.Add(lab, 0, 0); item.Controls.Add(input, 0, 1);
                // Placement is row by row: with 4 columns, index 5 goes to column 1 of row 1.
                seriesGrid.Controls.Add(item, i % columns, i / columns);
                seriesValueInputs.Add(input);
                RegisterEdit(input);
            }
            pnlSeriesValues.Controls.Add(seriesGrid);
            // The cache fields are updated only after a complete build, so a failed build forces a
            // rebuild next time.
            this.lastSeriesInputCount = count;
            this.lastSeriesColumnCount = columns;
            this.lastSeriesLabelSignature = labelSignature;
            UpdateTotalDisplay();
            }
            finally
            {
                pnlSeriesValues.ResumeLayout(false);
                pnlSeriesValues.PerformLayout();
                W400ThemeManager.ResumeDrawing(pnlSeriesValues, this.initialDisplayPrepared && !this.preparingInitialDisplay);
            }
        }

        /// <summary>
        /// Sums every box that parses, after turning commas into dots and parsing with the
        /// invariant culture. Blank or unparseable boxes clear complete but are skipped. For
        /// "12,5", "" and "9" the total is 21.5 and complete is false. The return value is true
        /// whenever any boxes exist.
        /// </summary>
        private bool TryCalculateEnteredSeriesTotal(out decimal total, out bool complete)
        {
            total = decimal.Zero;
            complete = seriesValueInputs.Count > 0;
            foreach (var input in seriesValueInputs)
            {
                string normalized = (input.Text ?? "").Trim().Replace(',', '.');
                if (normalized.Length == 0) { complete = false; continue; }
                decimal value;
                if (!decimal.TryParse(normalized, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out value)) { complete = false; continue; }
                total += value;
            }
            return seriesValueInputs.Count > 0;
        }

        private void UpdateTotalDisplay()
        {
            if (txtCalculatedTotal == null) return;
            decimal total; bool complete;
            TryCalculateEnteredSeriesTotal(out total, out complete);
            // A complete sum is shown plainly. An incomplete sum above zero gets " *" (for example
            // "21,5 *" under a German culture), and otherwise an en dash is shown. Display uses
            // the current culture even though parsing is invariant.
            txtCalculatedTotal.Text = complete ? total.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture) : (total > 0 ? total.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture) + " *" : "–");
            if (txtCalculatedTotal != null) W500Localization.SetToolTip(fieldToolTip, txtCalculatedTotal, complete ? "Vollständig aus allen Serien berechnet." : "Zwischensumme; mindestens ein Serienwert fehlt oder ist noch ungültig.");
            // While correction is off, the corrected total mirrors the calculated one, including
            // partial sums.
            if (chkUseCorrectedTotal != null && !chkUseCorrectedTotal.Checked && numCorrectedTotal != null)
                numCorrectedTotal.Value = Clamp(total, numCorrectedTotal.Minimum, numCorrectedTotal.Maximum);
        }

        /// <summary>
        /// Correction fields are editable only when the box is checked and the form is not
        /// read-only.
        /// </summary>
        private void UpdateTotalCorrectionUi()
        {
            bool enabled = chkUseCorrectedTotal != null && chkUseCorrectedTotal.Checked && !readOnlyMode;
            if (numCorrectedTotal != null) numCorrectedTotal.Enabled = enabled;
            if (txtTotalCorrectionReason != null) txtTotalCorrectionReason.Enabled = enabled;
            // Turning correction on with a corrected value of 0 seeds it with the current sum,
            // which may be partial.
            if (chkUseCorrectedTotal != null && chkUseCorrectedTotal.Checked && numCorrectedTotal != null && numCorrectedTotal.Value == 0)
            {
                decimal calculated; bool complete;
                TryCalculateEnteredSeriesTotal(out calculated, out complete);
                numCorrectedTotal.Value = Clamp(calculated, numCorrectedTotal.Minimum, numCorrectedTotal.Maximum);
            }
        }

        /// <summary>
        /// Strict counterpart of the total calculation: the first blank, unparseable or
        /// out-of-range box throws an Exception with a German message.
        /// </summary>
        private List<decimal> ReadSeriesValuesFromInputs()
        {
            // With a series count of 0 the rebuild leaves no boxes, and an empty list is returned.
            if (seriesValueInputs.Count == 0) RebuildSeriesValueInputs();
            List<decimal> values = new List<decimal>();
            // The upper bound per series is shots times the maximum per shot, for example 10 ×
            // 10.9 = 109. When both are 0, any positive value is rejected.
            decimal maxSeries = numShotsPerSeries.Value * numMaxPerShot.Value;
            for (int i = 0; i < seriesValueInputs.Count; i++)
            {
                string normalized = (seriesValueInputs[i].Text ?? "").Trim().Replace(',', '.');
                // The message uses the same stage-aware label that the grid shows for this box.
                if (normalized.Length == 0) throw new Exception("Bitte den Ringwert für " + BuildSeriesInputLabels(GetSelectedProfile(), seriesValueInputs.Count)[i] + " eingeben.");
                decimal value;
                if (!decimal.TryParse(normalized, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out value)) throw new Exception("Ungültiger Ringwert in Serie " + (i+1).ToString() + ": " + normalized);
                if (value < 0 || value > maxSeries) throw new Exception("Serie " + (i+1).ToString() + " muss zwischen 0 und " + maxSeries.ToString("0.##") + " Ringen liegen.");
                values.Add(value);
            }
            return values;
        }

        private void ClearSeriesValueInputs() { foreach (var input in seriesValueInputs) input.Text = ""; }

        /// <summary>
        /// Rebuilds the grid first when its size differs from the series count, then writes every
        /// box. Extra values are ignored and missing ones leave the box blank. Values are written
        /// in the current culture; because reading accepts a comma or a dot, they parse back under
        /// either separator.
        /// </summary>
        private void SetSeriesValueInputs(IEnumerable<decimal> values)
        {
            List<decimal> list = values == null ? new List<decimal>() : values.ToList();
            if (seriesValueInputs.Count != (int)numSeriesCount.Value) RebuildSeriesValueInputs();
            for (int i = 0; i < seriesValueInputs.Count; i++) seriesValueInputs[i].Text = i < list.Count ? list[i].ToString("0.##", System.Globalization.CultureInfo.CurrentCulture) : "";
        }

        /// <summary>
        /// Commas become dots before splitting, so a comma is a decimal mark and never a separator:
        /// "9,5;10" gives 9.5 and 10, while "9,10" gives the single value 9.10. Null or empty text
        /// returns an empty list, and the first bad token throws.
        /// </summary>
        internal static List<decimal> ParseSeriesValues(string text)
        {
            List<decimal> list = new List<decimal>();
            string normalized = (text ?? "").Replace(',', '.');
            var parts = normalized.Split(new[] { ';', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var p in parts)
            {
                decimal value;
                if (!decimal.TryParse(p, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out value))
                    throw new Exception("Ungültiger Serienwert: " + p);
                list.Add(value);
            }
            return list;
        }

        // Ableitung der Wertungsklasse aus Geburtsdatum, Geschlecht und Stichtagsalter.
        // Fallbacks: Geburtsdatum fehlt -> Erwachsenenklasse (Damen/Herren/Offene Wertung);
        // jünger als 12 -> "unter 12 / prüfen" als sichtbarer Help-/Prüf-Hinweis.
        private string DetermineValueClass(MemberRecord member, DateTime competitionDate)
        {
            if (member == null) return "Offene Wertung";
            string gender = (member.Gender ?? "").Trim();
            string adultClass = gender.Equals("Frau", StringComparison.OrdinalIgnoreCase) ? "Damen" : gender.Equals("Herr", StringComparison.OrdinalIgnoreCase) ? "Herren" : "Offene Wertung";
            DateTime birth;
            // Only "Frau" and "Herr" are recognised, ignoring case. Any other gender yields
            // "Offene Wertung", whose senior classes carry no gender suffix.
            if (!TryParseStableDate(member.BirthDate, out birth)) return adultClass;
            DateTime cDate = competitionDate == DateTime.MinValue ? DateTime.Today : competitionDate.Date;
            int age = cDate.Year - birth.Year;
            // Whole years at the competition date: someone whose 14th birthday falls on the day
            // after the competition is still 13 and gets "Jugend A". Bands: under 12, 12–13,
            // 14–15, 16–17, 18–49 adult, then one class per decade from 50, with 70 and over in
            // Senioren 3.
            if (birth.Date > cDate.AddYears(-age)) age--;
            if (age < 12) return "unter 12 / prüfen";
            if (age < 14) return "Jugend A";
            if (age < 16) return "Jugend B";
            if (age < 18) return "Junioren";
            if (age < 50) return adultClass;
            if (age < 60) return adultClass == "Damen" ? "Senioren 1 – Damen" : (adultClass == "Herren" ? "Senioren 1 – Herren" : "Senioren 1");
            if (age < 70) return adultClass == "Damen" ? "Senioren 2 – Damen" : (adultClass == "Herren" ? "Senioren 2 – Herren" : "Senioren 2");
            return adultClass == "Damen" ? "Senioren 3 – Damen" : (adultClass == "Herren" ? "Senioren 3 – Herren" : "Senioren 3");
        }

        /// <summary>
        /// Delegates to W1130Ranking with the code unchanged.
        /// </summary>
        private bool IsK18ToK23(string disciplineCode)
        {
            return W1130Ranking.IsK18ToK23(disciplineCode);
        }

        /// <summary>
        /// Delegates to W1130Ranking, passing the form's current record along with the participant.
        /// </summary>
        private string GetEffectiveRankingClass(ParticipantResult participant)
        {
            return W1130Ranking.GetEffectiveRankingClass(current, participant);
        }
    }
}
