using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Remembers the guest-club mode last shown, so the single guest combo is refilled from the
        /// competition only when the mode really switches.
        /// </summary>
        private bool? guestClubMultipleShown;

        /// <summary>
        /// 1.1.1: starts a blank competition in memory; nothing is stored until it is saved. The
        /// header button asks first about a pending W-03 entry and unsaved changes. The internal
        /// callers pass false: they have already reset or removed the open competition.
        /// </summary>
        private void NewCompetition(bool confirmPendingInput = true)
        {
            if (confirmPendingInput)
            {
                if (readOnlyMode) { ShowExpiredNotice(); return; }
                if (current != null && !W1805ConfirmParticipantDraft("neuen Wettkampf anlegen")) return;
                if (dirtyTrackingEnabled && hasUnsavedChanges && W500Localization.ShowMessage(
                    "Ungespeicherte Änderungen verwerfen und einen neuen Wettkampf anlegen?", "Ungespeicherte Änderungen",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            }
            DateTime now = DateTime.Now;
            // The host club comes from the settings unless the edition fixes it; the director starts
            // with the edition's value, which is the "Bitte eingeben" placeholder until activation.
            current = new CompetitionRecord
            {
                Id = Guid.NewGuid().ToString("N"),
                Name = "",
                Date = DateTime.Today,
                HostClub = HostClubEditable ? (data.Settings == null ? "" : data.Settings.DefaultHostClub ?? "") : FixedHostClub,
                Director = FixedDirector,
                GuestClub = "",
                GuestClubs = new List<string>(),
                Location = "",
                EventType = "Wettkampf",
                Status = "Entwurf",
                Participants = new List<ParticipantResult>(),
                CreatedAt = now,
                ModifiedAt = now,
                Revision = 1,
                SourceSystem = "W",
                RecordStatus = "aktiv"
            };
            selectedCompetitionIdForDelete = "";
            RefreshHistory(current.Id);
            LoadCurrentToControls();
            // The blank record keeps the discipline chosen on screen. Its profile values are
            // applied and taken into the new record together with the profile snapshot.
            profileSnapshotRefreshRequested = true;
            ApplySelectedProfile();
            ReadControlsToCurrent();
            hasUnsavedChanges = false;
            UpdateStatus("Neuer Wettkampf angelegt – noch nicht gespeichert");
        }

        /// <summary>
        /// 1.1.2: stores the open competition. A pending W-03 entry is offered for saving first.
        /// Incomplete master data does not block the save; the competition stays a draft.
        /// </summary>
        private void SaveCurrentCompetition()
        {
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            if (current == null) { W500Localization.ShowMessage("Es ist kein Wettkampf geöffnet."); return; }
            if (!W1805ConfirmParticipantDraft("Wettkampfdaten speichern")) return;
            try
            {
                PersistCurrentSilently();
                RefreshHistory(current.Id);
                if (string.Equals(current.Status, "Entwurf", StringComparison.OrdinalIgnoreCase))
                    UpdateStatus("Als Entwurf gespeichert – Bezeichnung, Gastgeber, Wettkampfleitung oder Wertung noch unvollständig");
            }
            catch (Exception ex)
            {
                W500Localization.ShowMessage("Der Wettkampf konnte nicht gespeichert werden.\r\n\r\n" + ex.Message, "Speichern fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Shows the open competition in W-01/W-02 and its participants in W-04/W-05. All writes
        /// happen with isLoadingControls set and profile application suppressed, so the stored
        /// scoring values are shown as saved and nothing counts as an edit. A record without a
        /// federation (a new one) leaves the discipline selection on screen as it is.
        /// </summary>
        private void LoadCurrentToControls()
        {
            if (current == null || txtCompetitionName == null) return;
            bool oldLoading = isLoadingControls, oldSuppress = suppressProfileApplication;
            isLoadingControls = true;
            suppressProfileApplication = true;
            try
            {
                txtCompetitionName.Text = current.Name ?? "";
                DateTime date = current.Date == DateTime.MinValue ? DateTime.Today : current.Date.Date;
                dtCompetition.Value = date < dtCompetition.MinDate ? dtCompetition.MinDate : (date > dtCompetition.MaxDate ? dtCompetition.MaxDate : date);
                cmbHostClub.Text = HostClubEditable ? current.HostClub ?? "" : FixedHostClub;
                cmbGuestClub.Text = current.GuestClub ?? "";
                txtLocation.Text = current.Location ?? "";
                txtDirector.Text = DirectorEditable ? current.Director ?? "" : FixedDirector;
                SelectComboValue(cmbType, string.IsNullOrWhiteSpace(current.EventType) ? "Wettkampf" : current.EventType);
                SelectComboValue(cmbChampionship, current.ChampionshipLevel);
                if (!string.IsNullOrWhiteSpace(current.Federation))
                {
                    // Federation and weapon type refill the lists below them through their change
                    // handlers; a stored value no longer in the catalogue is added so it stays visible.
                    EnsureComboItem(cmbFederation, current.Federation);
                    SelectComboValue(cmbFederation, current.Federation);
                    EnsureComboItem(cmbWeaponType, current.WeaponType);
                    SelectComboValue(cmbWeaponType, current.WeaponType);
                    cmbDiscipline.Text = StoredDisciplineText(current);
                    // The venue is not stored. A saved distance that the home range does not offer
                    // means the competition was held away, so the distance stays selectable.
                    SelectComboValue(cmbVenueMode, "Vereinsheim");
                    string distance = (current.Distance ?? "").Trim();
                    if (distance.Length > 0 && !GetAllowedDistances().Any(x => W500Localization.DistancesEquivalent(x, distance)))
                        SelectComboValue(cmbVenueMode, "Auswärts");
                    RefreshDistanceChoices();
                    cmbDistance.Text = distance;
                    numSeriesCount.Value = Clamp(current.SeriesCount, numSeriesCount.Minimum, numSeriesCount.Maximum);
                    numShotsPerSeries.Value = Clamp(current.ShotsPerSeries, numShotsPerSeries.Minimum, numShotsPerSeries.Maximum);
                    numMaxPerShot.Value = Clamp(current.MaxPerShot, numMaxPerShot.Minimum, numMaxPerShot.Maximum);
                    DisciplineProfile profile = GetSelectedProfile();
                    txtProfileSummary.Text = !string.IsNullOrWhiteSpace(current.ProfileSummary) ? W500Localization.ProfileSummaryText(current.ProfileSummary)
                        : (profile != null ? profile.BuildInfoText() : "");
                }
                else if (cmbVenueMode.SelectedIndex < 0) SelectComboValue(cmbVenueMode, "Vereinsheim");
            }
            finally
            {
                isLoadingControls = oldLoading;
                suppressProfileApplication = oldSuppress;
            }
            profileSnapshotRefreshRequested = false;
            UpdateChampionshipVisibility();
            UpdateGuestClubModeUi();
            RefreshClubCombos();
            UpdateOwnDisciplineLabel();
            RebuildSeriesValueInputs();
            CheckStandAvailability();
            UpdateProfileDetailOverlay();
            // The grids are refilled with the selection guard set, so no row is taken into W-03
            // on its own; the entry fields start empty for the loaded competition.
            bool oldGuard = w1805SelectionGuard;
            w1805SelectionGuard = true;
            try { RefreshParticipantViews(); if (gridParticipants != null) gridParticipants.ClearSelection(); }
            finally { w1805SelectionGuard = oldGuard; }
            ClearParticipantFields();
            UpdateCompetitionDeleteUi();
            hasUnsavedChanges = false;
        }

        /// <summary>
        /// Copies W-01/W-02 into the open competition without saving it. A client workstation
        /// edits results only and its master fields may be older than the server's, so nothing is
        /// copied there. The profile snapshot (summary, rule version, official maximum) is taken
        /// only when the user picked another discipline or the record has none yet.
        /// </summary>
        private void ReadControlsToCurrent()
        {
            if (current == null || txtCompetitionName == null || W6100MultiUser.ClientModeSelected) return;
            current.Name = txtCompetitionName.Text.Trim();
            current.Date = dtCompetition.Value.Date;
            string host = HostClubEditable ? cmbHostClub.Text.Trim() : (string.IsNullOrWhiteSpace(current.HostClub) ? FixedHostClub : current.HostClub);
            if (!string.Equals(host, current.HostClub, StringComparison.Ordinal))
            {
                OrganizationRecord hostOrganization = W3DataTools.FindByName(data, host);
                current.HostOrganizationId = hostOrganization == null ? "" : hostOrganization.Id;
            }
            current.HostClub = host;
            // With several guest clubs the list is edited in its own dialog (EditGuestClubs); the
            // single combo holds exactly one guest club or none.
            if (data.Settings == null || !data.Settings.EnableMultipleClubs)
            {
                string guest = cmbGuestClub.Text.Trim();
                current.GuestClubs = guest.Length == 0 ? new List<string>() : new List<string> { guest };
            }
            if (current.GuestClubs == null) current.GuestClubs = new List<string>();
            current.GuestClub = current.GuestClubs.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? "";
            current.Location = txtLocation.Text.Trim();
            current.Director = DirectorEditable ? txtDirector.Text.Trim() : FixedDirector;
            current.EventType = W500Localization.Canonical(cmbType.Text);
            current.ChampionshipLevel = string.Equals(current.EventType, "Meisterschaft", StringComparison.OrdinalIgnoreCase) ? W500Localization.Canonical(cmbChampionship.Text) : "";
            current.Federation = W500Localization.Canonical(cmbFederation.Text);
            current.WeaponType = W500Localization.Canonical(cmbWeaponType.Text);
            string code, name;
            ParseDisciplineText(IsOwnDisciplineSelection(cmbDiscipline.Text) ? "" : cmbDiscipline.Text, out code, out name);
            current.DisciplineCode = code;
            current.DisciplineName = name;
            current.Distance = cmbDistance.Text.Trim();
            current.SeriesCount = (int)numSeriesCount.Value;
            current.ShotsPerSeries = (int)numShotsPerSeries.Value;
            current.MaxPerShot = numMaxPerShot.Value;
            if (profileSnapshotRefreshRequested || string.IsNullOrWhiteSpace(current.ProfileSummary))
            {
                DisciplineProfile profile = GetSelectedProfile();
                current.ProfileSummary = profile == null ? "" : profile.BuildInfoText();
                current.RuleVersion = profile == null ? "" : (string.IsNullOrWhiteSpace(profile.CatalogStand) ? profile.RuleStatus ?? "" : profile.CatalogStand);
                // The official maximum applies only while the official programme is run: a profile
                // with scoring values must still match the entered ones. Example: K18 6 × 3 × 10 keeps
                // 180; changed to 6 × 5 for a deviating tender, the configured 300 applies instead.
                bool officialProgramme = profile != null && profile.MaximumResult > 0m && (!profile.HasNumericScoring
                    || (profile.SeriesCount == current.SeriesCount && profile.ShotsPerSeries == current.ShotsPerSeries && profile.MaxPerShot == numMaxPerShot.Value));
                current.OfficialMaximumResultSnapshot = officialProgramme ? profile.MaximumResult : 0m;
                profileSnapshotRefreshRequested = false;
            }
        }

        /// <summary>
        /// W-01.21 delete button: removes the competition selected in the history list after the
        /// deletion safety check. Deleting the open competition starts a blank one.
        /// </summary>
        private void DeleteSelectedCompetition()
        {
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            CompetitionRecord selected = data.Competitions.FirstOrDefault(x => x != null && x.Id == selectedCompetitionIdForDelete);
            if (selected == null) { UpdateCompetitionDeleteUi(); return; }
            if (!W343DeletionSafety.Confirm(this, "Wettkampf endgültig löschen", selected.ToString(), "Abhängige Teilnehmer und Ergebnisse: " + (selected.Participants == null ? 0 : selected.Participants.Count))) return;
            bool wasCurrent = current != null && current.Id == selected.Id;
            AppData snapshot = CloneW1800AppData(data);
            try
            {
                data.Competitions.RemoveAll(x => x != null && x.Id == selected.Id);
                SaveData();
            }
            catch (Exception ex)
            {
                W500Localization.ShowMessage("Der Wettkampf konnte nicht gelöscht werden.\r\n\r\n" + ex.Message + W1101RecoverExchange(snapshot, ex, "Wettkampflöschung"), "Löschen fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Error);
                RefreshHistory();
                return;
            }
            selectedCompetitionIdForDelete = "";
            if (wasCurrent) { hasUnsavedChanges = false; NewCompetition(false); }
            RefreshHistory(current == null ? "" : current.Id);
            UpdateStatus("Wettkampf gelöscht: " + (selected.Name ?? ""));
        }

        /// <summary>
        /// 6.2: closes the competition only when the closure audit (6.1) finds no open point. The
        /// ranking is then marked final ("Abgeschlossen"); a later edit of a participant turns the
        /// competition back into a working state through PersistCurrentSilently.
        /// </summary>
        private void CompleteCompetition()
        {
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            if (current == null) { W500Localization.ShowMessage("Es ist kein Wettkampf geöffnet."); return; }
            if (!W1805ConfirmParticipantDraft("Wettkampf abschließen")) return;
            ReadControlsToCurrent();
            List<string> issues = W1805ClosureIssues();
            if (issues.Count > 0)
            {
                W500Localization.ShowMessage("Der Wettkampf kann noch nicht abgeschlossen werden.\n\nOffene Punkte:\n\n- " + string.Join("\n- ", issues.ToArray()), "6.2 Wettkampf abschließen", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (W500Localization.ShowMessage("Den Wettkampf jetzt abschließen? Die Rangliste wird damit als endgültig gekennzeichnet.", "6.2 Wettkampf abschließen",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            string previousStatus = current.Status;
            int previousRevision = current.Revision;
            DateTime previousModified = current.ModifiedAt;
            try
            {
                current.Status = "Abgeschlossen";
                current.ModifiedAt = DateTime.Now;
                current.Revision = Math.Max(1, current.Revision) + 1;
                int index = data.Competitions.FindIndex(x => x != null && x.Id == current.Id);
                if (index >= 0) data.Competitions[index] = current; else data.Competitions.Add(current);
                SaveData();
            }
            catch (Exception ex)
            {
                // The open record goes back to its previous state, so the screen never shows a
                // closure that was not stored.
                current.Status = previousStatus; current.Revision = previousRevision; current.ModifiedAt = previousModified;
                W500Localization.ShowMessage("Der Wettkampf konnte nicht abgeschlossen werden.\r\n\r\n" + ex.Message, "6.2 Wettkampf abschließen", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            hasUnsavedChanges = false;
            RefreshHistory(current.Id);
            RefreshParticipantViews();
            W500Localization.ShowMessage("Der Wettkampf wurde abgeschlossen. Die Rangliste ist jetzt endgültig.", "6.2 Wettkampf abschließen", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Automatic scoring needs series, shots per series and a per-shot maximum, all above 0.
        /// </summary>
        private static bool HasCompleteScoringConfiguration(CompetitionRecord competition)
        {
            return competition != null && competition.SeriesCount > 0 && competition.ShotsPerSeries > 0 && competition.MaxPerShot > 0;
        }

        /// <summary>
        /// The guest clubs of the open competition, trimmed, without blanks and duplicates (ignoring
        /// case). With the multi-club option off only the single guest club counts, even if the list
        /// still holds more from an earlier setting.
        /// </summary>
        private List<string> GetCurrentGuestClubs()
        {
            if (current == null) return new List<string>();
            List<string> clubs = (current.GuestClubs ?? new List<string>()).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (clubs.Count == 0 && !string.IsNullOrWhiteSpace(current.GuestClub)) clubs.Add(current.GuestClub.Trim());
            if (data == null || data.Settings == null || !data.Settings.EnableMultipleClubs) clubs = clubs.Take(1).ToList();
            return clubs;
        }

        private void UpdateGuestClubSummary()
        {
            if (txtGuestClubSummary == null) return;
            txtGuestClubSummary.Text = string.Join(", ", GetCurrentGuestClubs().ToArray());
        }

        /// <summary>
        /// With several guest clubs the read-only summary and the "Vereine ..." button replace the
        /// single guest combo in W-01.60.
        /// </summary>
        private void UpdateGuestClubModeUi()
        {
            if (cmbGuestClub == null || txtGuestClubSummary == null || btnEditGuestClubs == null) return;
            bool multiple = data != null && data.Settings != null && data.Settings.EnableMultipleClubs;
            cmbGuestClub.Visible = !multiple;
            txtGuestClubSummary.Visible = multiple;
            btnEditGuestClubs.Visible = multiple;
            if (guestClubMultipleShown.HasValue && guestClubMultipleShown.Value != multiple && !multiple && current != null)
            {
                bool oldLoading = isLoadingControls;
                isLoadingControls = true;
                try { cmbGuestClub.Text = GetCurrentGuestClubs().FirstOrDefault() ?? ""; }
                finally { isLoadingControls = oldLoading; }
            }
            guestClubMultipleShown = multiple;
            UpdateGuestClubSummary();
        }

        /// <summary>
        /// Adds a club name to the stored club list once (ignoring case). Saving is left to the
        /// caller.
        /// </summary>
        private void AddClub(string club)
        {
            string name = (club ?? "").Trim();
            if (name.Length == 0 || data == null) return;
            if (data.Clubs == null) data.Clubs = new List<string>();
            if (!data.Clubs.Any(x => string.Equals((x ?? "").Trim(), name, StringComparison.OrdinalIgnoreCase))) data.Clubs.Add(name);
        }

        /// <summary>
        /// A blank selected federation matches every catalogue federation; otherwise the names must
        /// match ignoring case and surrounding spaces.
        /// </summary>
        private static bool SameFederation(string selected, string federation)
        {
            string wanted = (selected ?? "").Trim();
            return wanted.Length == 0 || string.Equals(wanted, (federation ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Keeps a value inside a NumericUpDown range, whose Value setter throws outside it.
        /// </summary>
        private static decimal Clamp(decimal value, decimal minimum, decimal maximum)
        {
            return value < minimum ? minimum : (value > maximum ? maximum : value);
        }

        /// <summary>
        /// W500Localization.SetLanguage has already re-translated every open form. The texts this
        /// form builds in code (title, banner, status, ranking summary, series labels, stand
        /// warning, profile details, and the header with its drop-down menus and group labels)
        /// are rebuilt here in the new language.
        /// </summary>
        private void HandleLanguageChanged(object sender, EventArgs e)
        {
            if (IsDisposed || Disposing || lblStatus == null) return;
            Text = W500Localization.ProgramText("Schießsport-Manager Wettkampf - ") + VersionText;
            string status = currentStatusText;
            bool oldLoading = isLoadingControls;
            isLoadingControls = true;
            try
            {
                UpdateOwnDisciplineLabel();
                RebuildSeriesValueInputs();
                CheckStandAvailability();
                UpdateProfileDetailOverlay();
                bool oldGuard = w1805SelectionGuard;
                w1805SelectionGuard = true;
                try { RefreshParticipantViews(); }
                finally { w1805SelectionGuard = oldGuard; }
            }
            finally { isLoadingControls = oldLoading; }
            // The header replaces the old one in its cell: translated and coloured like the rest
            // of the form, its buttons registered in place of the old ones.
            TableLayoutPanel layout = (TableLayoutPanel)lblDemoBanner.Parent;
            Control oldHeader = layout.GetControlFromPosition(0, 0), header = BuildHeader();
            editControls.RemoveAll(oldHeader.Contains);
            W500Localization.Apply(header); W400ThemeManager.ApplyNow((ScrollableControl)header);
            layout.Controls.Remove(oldHeader); oldHeader.Dispose(); layout.Controls.Add(header, 0, 0);
            if (!Enabled)
            {
                // Mono disables this form while the language dialog is open, so the header took
                // the colours of disabled buttons; they are set again once the form is enabled.
                EventHandler recolour = null;
                recolour = delegate { if (!Enabled) return; EnabledChanged -= recolour; W5223QualityHardening.Apply(header, dataDirectory); };
                EnabledChanged += recolour;
            }
            ApplyLicenseStateToUi();
            UpdateStatus(status);
        }

        /// <summary>
        /// Selects the item whose stored (German) value matches, ignoring case; list items may be
        /// shown translated, so the displayed text cannot be used. An editable combo shows an
        /// unknown value as typed text, a drop-down list keeps its selection.
        /// </summary>
        private static void SelectComboValue(ComboBox combo, string value)
        {
            if (combo == null) return;
            string wanted = W500Localization.Canonical((value ?? "").Trim());
            for (int i = 0; i < combo.Items.Count; i++)
                if (string.Equals(Convert.ToString(combo.Items[i], System.Globalization.CultureInfo.InvariantCulture), wanted, StringComparison.OrdinalIgnoreCase)) { combo.SelectedIndex = i; return; }
            if (combo.DropDownStyle != ComboBoxStyle.DropDownList) combo.Text = value ?? "";
        }

        /// <summary>
        /// The discipline text as the W-02.50 list shows it ("code – name"), taken from the
        /// catalogue or the free disciplines when the stored code is still known there.
        /// </summary>
        private string StoredDisciplineText(CompetitionRecord competition)
        {
            string code = (competition.DisciplineCode ?? "").Trim(), name = (competition.DisciplineName ?? "").Trim();
            if (code.Length > 0)
            {
                if (string.Equals(competition.Federation, "Eigene Disziplin", StringComparison.OrdinalIgnoreCase))
                {
                    CustomDisciplineRecord custom = (data.CustomDisciplines ?? new List<CustomDisciplineRecord>()).FirstOrDefault(x => x != null && string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase));
                    if (custom != null) return custom.SelectionText;
                }
                else
                {
                    DisciplineProfile profile;
                    try
                    {
                        string key = BuildDisciplineKey(competition.Federation, competition.WeaponType, code);
                        if (disciplines.TryGetValue(key, out profile) || disciplines.TryGetValue(ResolveLegacyProfileKey(key), out profile)) return profile.SelectionText;
                    }
                    catch (System.IO.InvalidDataException) { }
                }
            }
            return code.Length > 0 && name.Length > 0 ? code + " – " + name : (code.Length > 0 ? code : name);
        }
    }
}
