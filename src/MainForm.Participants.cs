/*
 * Handles participant entry for the open competition: it reads the W-03 controls into a
 * ParticipantResult, checks it, then adds it to, replaces it in or removes it from
 * current.Participants and saves the whole data set. ReadParticipantFields builds the record,
 * ValidateParticipantUniqueness rejects clashes, and AddParticipant, UpdateParticipant and
 * PersistParticipantDraftForDashboardShutdown store the result through PersistCurrentSilently,
 * which sets the competition status and calls SaveData. The fields current, data,
 * selectedParticipantId and the participant* fields are shared state, and selectedParticipantId
 * decides whether a read means a new entry or an edit. Edits first take a participant lock from
 * W6100MultiUser, which is released when the selection moves or the fields are cleared.
 * RefreshParticipantViews refills the participant grid in natural start-number order and the
 * ranking grid, and PrintRanking prints that ranking.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm
    {
        /// <summary>
        /// Builds a fresh ParticipantResult from the controls and the participant* fields and
        /// leaves current.Participants untouched. Bad input raises Exception with a German message
        /// that callers show as is. When selectedParticipantId is null the record gets a new Id and
        /// counts as new; otherwise it keeps that Id and takes CreatedAt and Revision from the
        /// stored record.
        /// </summary>
        private ParticipantResult ReadParticipantFields()
        {
            // One name part is enough. Only when both are blank does the read stop, before any
            // series value is parsed.
            if (string.IsNullOrWhiteSpace(txtLastName.Text) && string.IsNullOrWhiteSpace(txtFirstName.Text))
            {
                throw new Exception("Bitte mindestens Vor- oder Nachname eingeben.");
            }

            var series = ReadSeriesValuesFromInputs();
            if (series.Count == 0)
            {
                throw new Exception("Bitte mindestens einen Serienwert eingeben.");
            }

            // The sum of the series is the calculated total, e.g. 95, 97.5 and 98 give 290.5.
            decimal calculatedTotal = series.Sum();
            // A missing checkbox counts as unchecked, so the calculated total is used.
            bool useCorrectedTotal = chkUseCorrectedTotal != null && chkUseCorrectedTotal.Checked;
            decimal total = useCorrectedTotal ? numCorrectedTotal.Value : calculatedTotal;
            string correctionReason = useCorrectedTotal ? (txtTotalCorrectionReason.Text ?? "").Trim() : "";

            // The configured maximum is series × shots × maximum per shot, e.g. 4 × 10 × 10.9 =
            // 436. Math.Max keeps it at zero or above.
            decimal maxByConfig = Math.Max(0m, numSeriesCount.Value * numShotsPerSeries.Value * numMaxPerShot.Value);
            // A positive official snapshot on the competition takes precedence over the configured
            // maximum.
            decimal maximumResult = current != null && current.OfficialMaximumResultSnapshot > 0m ? current.OfficialMaximumResultSnapshot : maxByConfig;
            // The calculated total is capped only when an official snapshot exists. With only the
            // configured maximum, a calculated total above it passes. A corrected total is checked
            // further down in both cases.
            if (!useCorrectedTotal && current != null && current.OfficialMaximumResultSnapshot > 0m && calculatedTotal > maximumResult)
            {
                throw new Exception("Das berechnete Gesamtergebnis überschreitet den offiziellen Maximalwert " + maximumResult.ToString("0.##", CultureInfo.CurrentCulture) + ". Bitte Wertung prüfen oder eine begründete Gesamtkorrektur verwenden.");
            }

            if (useCorrectedTotal)
            {
                // The range is inclusive. With a maximum of 436, both 0 and 436 pass, while 436.1
                // and -1 are rejected.
                if (total < 0m || total > maximumResult)
                {
                    throw new Exception("Die korrigierte Gesamtringzahl muss zwischen 0 und " + maximumResult.ToString("0.##") + " liegen.");
                }
                if (string.IsNullOrWhiteSpace(correctionReason))
                {
                    throw new Exception("Bitte bei einer korrigierten Gesamtringzahl den Korrekturgrund angeben.");
                }
            }

            // The stored record for the current selection. It is null for a new entry or when no
            // competition is open, and it is used for the correction time, CreatedAt and Revision.
            var existing = string.IsNullOrWhiteSpace(selectedParticipantId) || current == null
                ? null
                : current.Participants.FirstOrDefault(delegate(ParticipantResult x) { return x != null && x.Id == selectedParticipantId; });
            DateTime correctedAt = DateTime.MinValue;
            if (useCorrectedTotal)
            {
                // All five properties must match for the old correction time to be kept: the
                // corrected total, the calculated total, the trimmed reason compared ordinally,
                // and an existing time. Saving again without any change then leaves
                // TotalCorrectedAt as it was, and any change stamps the current time.
                bool alreadyCorrected = existing != null
                    && existing.HasTotalCorrection
                    && existing.CorrectedTotal == total
                    && existing.CalculatedTotalAtCorrection == calculatedTotal
                    && string.Equals((existing.TotalCorrectionReason ?? "").Trim(), correctionReason, StringComparison.Ordinal)
                    && existing.TotalCorrectedAt != DateTime.MinValue;
                correctedAt = alreadyCorrected ? existing.TotalCorrectedAt : DateTime.Now;
            }

            // Without a correction, CorrectedTotal still holds the calculated sum while
            // CalculatedTotalAtCorrection is 0. A blank value class is stored as "Offene Wertung".
            var participant = new ParticipantResult
            {
                Id = selectedParticipantId ?? Guid.NewGuid().ToString("N"),
                StartNumber = txtStartNumber.Text.Trim(),
                FirstName = txtFirstName.Text.Trim(),
                LastName = txtLastName.Text.Trim(),
                Club = cmbParticipantClub.Text.Trim(),
                BirthDate = participantBirthDate,
                Gender = participantGender,
                ValueClass = string.IsNullOrWhiteSpace(participantValueClass) ? "Offene Wertung" : participantValueClass,
                Execution = participantExecution,
                Sight = participantSight,
                Team = participantTeam,
                SeriesValues = series,
                HasTotalCorrection = useCorrectedTotal,
                CorrectedTotal = total,
                CalculatedTotalAtCorrection = useCorrectedTotal ? calculatedTotal : 0m,
                TotalCorrectionReason = correctionReason,
                TotalCorrectedAt = correctedAt,
                TieDistanceMm = numTieDistance.Value,
                TieDistanceEntered = chkTieDistanceEntered.Checked,
                ManualPriority = (int)numManualPriority.Value,
                Note = txtParticipantNote.Text.Trim()
            };

            // The club text is looked up as an organization. When none is found, the Id snapshot
            // is empty and the federation falls back to the competition's federation, or to empty
            // text when no competition is open.
            var organization = W3DataTools.FindByName(data, participant.Club);
            participant.OrganizationIdSnapshot = organization == null ? "" : organization.Id;
            participant.OrganizationNameSnapshot = participant.Club;
            participant.FederationSnapshot = organization == null
                ? (current == null ? "" : current.Federation)
                : organization.Federation;
            // The member is matched by trimmed first and last name, ignoring case. When several
            // members share a name, the first one in data.Members wins.
            var member = data.Members.FirstOrDefault(delegate(MemberRecord x) {
                return x != null && string.Equals((x.FirstName ?? "").Trim(), participant.FirstName, StringComparison.OrdinalIgnoreCase)
                    && string.Equals((x.LastName ?? "").Trim(), participant.LastName, StringComparison.OrdinalIgnoreCase);
            });
            if (member != null)
            {
                participant.MemberId = member.Id;
                // Among that member's memberships in the same organization, matched by Id or by
                // name ignoring case, the primary one comes first because true sorts above false
                // in descending order. When none matches, MemberNumberSnapshot keeps its default.
                var membership = data.Memberships
                    .Where(delegate(MembershipRecord x) {
                        return x != null && x.MemberId == member.Id
                            && (x.OrganizationId == participant.OrganizationIdSnapshot
                                || string.Equals(x.OrganizationName, participant.OrganizationNameSnapshot, StringComparison.OrdinalIgnoreCase));
                    })
                    .OrderByDescending(delegate(MembershipRecord x) { return x.IsPrimary; })
                    .FirstOrDefault();
                if (membership != null)
                {
                    participant.MemberNumberSnapshot = membership.MemberNumber;
                }
            }

            // An edit keeps the original creation time, or stamps now if none was stored. Revision
            // rises from the stored value with a floor of 1, so 3 becomes 4 and 0 becomes 2. A new
            // entry keeps the ParticipantResult defaults for both.
            if (existing != null)
            {
                participant.CreatedAt = existing.CreatedAt == DateTime.MinValue ? DateTime.Now : existing.CreatedAt;
                participant.Revision = Math.Max(1, existing.Revision) + 1;
            }
            participant.ModifiedAt = DateTime.Now;

            return participant;
        }

        /// <summary>
        /// Shows a modal dialog for six extra attributes. Only "Übernehmen" writes them, and only
        /// into the participant* fields, not into current. They reach the stored record on the next
        /// ReadParticipantFields, and cancelling leaves them unchanged.
        /// </summary>
        private void ShowParticipantDetails()
        {
            using (Form dialog = new Form())
            {
                dialog.Text = W500Localization.ProgramText("Wertung, Ausführung und Mannschaft");
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.Size = new Size(940, 330);
                dialog.MinimumSize = new Size(820, 300);

                // Two label columns of 180 px alternate with two input columns that share the
                // remaining width equally. Rows 0 to 2 are 52 px high, and row 3 takes the rest
                // for the buttons.
                var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, RowCount = 4, Padding = new Padding(12) };
                layout.Padding = new Padding(12);
                layout.BackColor = Color.White;
                layout.GrowStyle = TableLayoutPanelGrowStyle.FixedSize;
                layout.Margin = new Padding(0);
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 180f));
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 180f));
                layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 52f));
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 52f));
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 52f));
                layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                layout.Padding = new Padding(12);

                var birth = NewText(); birth.Text = participantBirthDate;
                var gender = NewComboEditable();
                // The combo boxes are editable, so free text beyond these items is accepted as
                // well.
                gender.Items.AddRange(new object[] { "", "männlich", "weiblich", "divers" });
                gender.Text = participantGender;
                var valueClass = NewComboEditable();
                valueClass.Items.AddRange(new object[] { "Offene Wertung", "Damen", "Herren", "Junioren", "Senioren 1", "Senioren 2", "Senioren 3" });
                valueClass.Text = participantValueClass;
                var execution = NewComboEditable();
                execution.Items.AddRange(new object[] { "", "Serienmäßig", "Modifiziert", "Offene Klasse" });
                execution.Text = participantExecution;
                var sight = NewComboEditable();
                sight.Items.AddRange(new object[] { "", "Offene Visierung", "Optische Visierung", "Diopter" });
                sight.Text = participantSight;
                var team = NewText(); team.Text = participantTeam;

                AddCompactPairRow(layout, 0, "W-03.90.1", "Geburtsdatum", birth, "W-03.90.2", "Geschlecht", gender);
                AddCompactPairRow(layout, 1, "W-03.90.3", "Wertungsklasse", valueClass, "W-03.90.6", "Mannschaft", team);
                AddCompactPairRow(layout, 2, "W-03.90.4", "Ausführung", execution, "W-03.90.5", "Visierung", sight);

                var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
                var cancel = MakeButton("W-03.90.81 Abbrechen", delegate { dialog.DialogResult = DialogResult.Cancel; }, false);
                // Combo values pass through Canonical, so a localized choice is stored in its
                // canonical form. Birth date and team are stored trimmed, as typed. The form is
                // marked as having unsaved changes.
                var ok = MakeButton("W-03.90.80 Übernehmen", delegate {
                    participantBirthDate = birth.Text.Trim();
                    participantGender = W500Localization.Canonical(gender.Text.Trim());
                    participantValueClass = string.IsNullOrWhiteSpace(valueClass.Text) ? "Offene Wertung" : W500Localization.Canonical(valueClass.Text.Trim());
                    participantExecution = W500Localization.Canonical(execution.Text.Trim());
                    participantSight = W500Localization.Canonical(sight.Text.Trim());
                    participantTeam = team.Text.Trim();
                    hasUnsavedChanges = true;
                    UpdateStatus("Ungespeicherte Teilnehmerangaben");
                    dialog.DialogResult = DialogResult.OK;
                }, true);
                // With right-to-left flow, the first button added sits at the right edge, so
                // "Übernehmen" appears to the right of "Abbrechen".
                buttons.Controls.Add(ok); buttons.Controls.Add(cancel);
                layout.Controls.Add(buttons, 0, 3); layout.SetColumnSpan(buttons, 4);
                dialog.Controls.Add(layout);
                W400ThemeManager.ShowDialogPrepared(dialog, this);
            }
        }

        /// <summary>
        /// Throws when the candidate clashes with another participant of the current competition.
        /// Entries with the same Id are skipped, so an edit never clashes with its own stored
        /// record. With no candidate or no competition, nothing is checked.
        /// </summary>
        private void ValidateParticipantUniqueness(ParticipantResult candidate)
        {
            if (candidate == null || current == null)
            {
                return;
            }

            // An empty start number never clashes. Others are compared trimmed and ignoring case,
            // so "12" clashes with " 12" and "a1" clashes with "A1".
            string start = (candidate.StartNumber ?? "").Trim();
            if (start.Length > 0 && current.Participants.Any(delegate(ParticipantResult x) {
                return x.Id != candidate.Id && string.Equals((x.StartNumber ?? "").Trim(), start, StringComparison.OrdinalIgnoreCase);
            }))
            {
                throw new Exception("Die Startnummer " + start + " ist in diesem Wettkampf bereits vergeben.");
            }

            string first = (candidate.FirstName ?? "").Trim();
            string last = (candidate.LastName ?? "").Trim();
            string club = (candidate.Club ?? "").Trim();
            // The check covers first name, last name and club together, so the same name in
            // another club is allowed. It runs only if at least one name part is non-empty.
            if (first.Length > 0 || last.Length > 0)
            {
                bool duplicate = current.Participants.Any(delegate(ParticipantResult x) {
                    return x.Id != candidate.Id
                        && string.Equals((x.FirstName ?? "").Trim(), first, StringComparison.OrdinalIgnoreCase)
                        && string.Equals((x.LastName ?? "").Trim(), last, StringComparison.OrdinalIgnoreCase)
                        && string.Equals((x.Club ?? "").Trim(), club, StringComparison.OrdinalIgnoreCase);
                });
                if (duplicate)
                {
                    throw new Exception("Dieser Schütze ist für den Wettkampf bereits eingetragen.");
                }
            }
        }

        /// <summary>
        /// Produces a sort key in which numeric start numbers order by value and all others follow
        /// by text. "2" gives (2, ""), "10" gives (10, ""), "A3" gives (int.MaxValue, "A3") and an
        /// empty number gives (int.MaxValue, ""). That puts "2" before "10", unlike plain text
        /// order.
        /// </summary>
        private static Tuple<int, string> NaturalStartNumberKey(string value)
        {
            int numeric;
            string normalized = (value ?? "").Trim();
            if (!int.TryParse(normalized, NumberStyles.Integer, CultureInfo.InvariantCulture, out numeric))
            {
                return Tuple.Create(int.MaxValue, normalized);
            }
            return Tuple.Create(numeric, "");
        }

        }
}
namespace SchiesssportManagerW
{
    public partial class MainForm
    {
        /// <summary>
        /// Creates a new participant from the W-03 fields. This is refused in read-only mode and on
        /// client workstations. Any exception from reading, validation or saving is shown as a
        /// warning titled "Eingabe prüfen".
        /// </summary>
        private void AddParticipant()
        {
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            if (W6100MultiUser.ClientModeSelected)
            {
                W500Localization.ShowMessage(
                    "Teilnehmer können ausschließlich am Server-Arbeitsplatz neu angelegt werden. Dieser Ergebnis-Arbeitsplatz darf vorhandene Schützen bearbeiten.",
                    "Neuanlage am Server", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            try
            {
                ReadControlsToCurrent();
                // Clearing the selection before reading makes ReadParticipantFields issue a new Id
                // and treat the entry as having no predecessor. A lock held for the dropped
                // selection is released first.
                if (!string.IsNullOrWhiteSpace(selectedParticipantId))
                {
                    W6100MultiUser.ReleaseParticipantLock(current == null ? "" : current.Id, selectedParticipantId);
                }
                selectedParticipantId = null;
                // Since the selection is null here, the record gets a new Guid Id without
                // separators.
                var participant = ReadParticipantFields();
                ValidateParticipantUniqueness(participant);
                current.Participants.Add(participant);
                AddClub(participant.Club);
                PersistCurrentSilently();
                RefreshParticipantViews();
                // Resets the entry fields for the next participant. The selection is already null,
                // so there is no lock to release at this point.
                ClearParticipantFields();
                W1805MarkParticipantDraftClean();
            }
            catch (Exception ex)
            {
                W500Localization.ShowMessage(ex.Message, "Eingabe prüfen", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Replaces the selected participant with a fresh read of the fields. Unlike adding and
        /// deleting, this is allowed on client workstations. It needs a selection and an open
        /// competition, and it needs the participant lock.
        /// </summary>
        private void UpdateParticipant()
        {
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            if (string.IsNullOrWhiteSpace(selectedParticipantId))
            {
                W500Localization.ShowMessage("Bitte zuerst einen Teilnehmer in der Tabelle auswählen.");
                return;
            }
            try
            {
                if (current == null)
                {
                    throw new InvalidOperationException("Es ist kein aktiver Wettkampf geöffnet.");
                }
                ReadControlsToCurrent();
                string participantLockMessage = "";
                // The lock is requested again on every update. If it fails, the message from
                // W6100MultiUser is thrown and then shown to the user.
                if (!W6100MultiUser.TryAcquireParticipantLock(current.Id, selectedParticipantId, out participantLockMessage))
                {
                    throw new InvalidOperationException(participantLockMessage);
                }
                // The replacement carries the selected Id, so the uniqueness check below skips the
                // record being edited.
                var replacement = ReadParticipantFields();
                ValidateParticipantUniqueness(replacement);
                int index = current.Participants.FindIndex(delegate(ParticipantResult x) { return x.Id == selectedParticipantId; });
                // If the selected Id is no longer in the list, nothing is replaced, but the
                // competition is still saved and the views are refreshed.
                if (index >= 0)
                {
                    current.Participants[index] = replacement;
                }
                AddClub(replacement.Club);
                PersistCurrentSilently();
                RefreshParticipantViews();
                W1805MarkParticipantDraftClean();
            }
            catch (Exception ex)
            {
                W500Localization.ShowMessage(ex.Message, "Eingabe prüfen", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Removes the selected participant and its result after the confirmation dialog. This is
        /// refused in read-only mode and on client workstations. With no selection, or a selection
        /// that is no longer found, it returns without a message.
        /// </summary>
        private void DeleteParticipant()
        {
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            if (W6100MultiUser.ClientModeSelected)
            {
                W500Localization.ShowMessage(
                    "Teilnehmer können ausschließlich am Server-Arbeitsplatz gelöscht werden. Dieser Ergebnis-Arbeitsplatz darf vorhandene Schützen bearbeiten.",
                    "Löschen am Server", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (string.IsNullOrWhiteSpace(selectedParticipantId))
            {
                return;
            }

            var participant = current.Participants.FirstOrDefault(delegate(ParticipantResult x) { return x.Id == selectedParticipantId; });
            if (participant == null)
            {
                return;
            }
            // Zusätzlicher Sicherheitsdialog vor dem endgültigen Löschen.
            if (!W343DeletionSafety.Confirm(this, "Teilnehmer und Ergebnis endgültig löschen", "Teilnehmer: " + participant.FullName, "Abhängige Ergebnisdatensätze: 1"))
            {
                return;
            }
            current.Participants.Remove(participant);
            selectedParticipantId = null;
            PersistCurrentSilently();
            RefreshParticipantViews();
            ClearParticipantFields();
        }

        /// <summary>
        /// The default save lets the completeness check choose between draft and in-progress
        /// status.
        /// </summary>
        private void PersistCurrentSilently()
        {
            PersistCurrentSilently(false);
        }

        /// <summary>
        /// Writes current into data.Competitions and saves. In read-only mode it returns silently,
        /// and without a competition it throws. The status is always overwritten, so a complete
        /// competition marked "Geprüft" becomes "In Bearbeitung" after a participant change.
        /// Revision follows the same rule as for participants, e.g. 5 becomes 6.
        /// </summary>
        private void PersistCurrentSilently(bool forceDraft)
        {
            if (readOnlyMode) { return; }
            if (current == null)
            {
                throw new InvalidOperationException("Kein aktueller Wettkampf zum Speichern vorhanden.");
            }

            ReadControlsToCurrent();
            // W-03: Teilnehmereingaben dürfen nicht an einer noch fehlenden
            // organisatorischen Prüfung scheitern. Der Wettkampf bleibt als Entwurf
            // speicherbar.
            current.Status = forceDraft || !IsCompetitionComplete(current) ? "Entwurf" : "In Bearbeitung";
            current.ModifiedAt = DateTime.Now;
            current.Revision = Math.Max(1, current.Revision) + 1;

            // An existing entry with the same Id is replaced in place, which keeps its position in
            // the list. Otherwise the competition is appended.
            int index = data.Competitions.FindIndex(delegate(CompetitionRecord x) { return x.Id == current.Id; });
            if (index >= 0)
            {
                data.Competitions[index] = current;
            }
            else
            {
                data.Competitions.Add(current);
            }

            // The unsaved flag is cleared only after SaveData returns. An exception from the save
            // leaves it set.
            SaveData();
            hasUnsavedChanges = false;
        }

        /// <summary>
        /// Saves pending W-03 input before the dashboard shuts down, so it is not lost. Without a
        /// draft it does nothing. Whenever it cannot save, it throws InvalidOperationException,
        /// whose message is meant for the user, and it forces draft status.
        /// </summary>
        private void PersistParticipantDraftForDashboardShutdown()
        {
            if (!W1805HasParticipantDraft())
            {
                return;
            }
            if (current == null)
            {
                throw new InvalidOperationException("Es ist kein aktiver Wettkampf für die offenen W-03-Eingaben vorhanden.");
            }
            if (isLoadingControls)
            {
                throw new InvalidOperationException("Die Eingabemaske wird noch geladen. W bleibt geöffnet; bitte das Beenden danach erneut ausführen.");
            }

            ReadControlsToCurrent();
            ParticipantResult replacement;
            int participantIndex;
            // With no selection the draft is a new participant. Client workstations may not create
            // participants, so they get an exception, and the entered values stay in the fields.
            if (string.IsNullOrWhiteSpace(selectedParticipantId))
            {
                if (W6100MultiUser.ClientModeSelected)
                {
                    throw new InvalidOperationException("Teilnehmer können ausschließlich am Server-Arbeitsplatz neu angelegt werden. Die offenen W-03-Eingaben wurden nicht verworfen.");
                }
                ParticipantResult added = ReadParticipantFields();
                ValidateParticipantUniqueness(added);
                current.Participants.Add(added);
                try
                {
                    AddClub(added.Club);
                    PersistCurrentSilently(true);
                }
                catch
                {
                    if (current != null && current.Participants != null)
                    {
                        // ReferenceEquals removes exactly the object added above and never another
                        // participant with equal data.
                        var rollbackAdd = current.Participants.FirstOrDefault(delegate(ParticipantResult x) { return object.ReferenceEquals(x, added); });
                        if (rollbackAdd != null)
                        {
                            current.Participants.Remove(rollbackAdd);
                        }
                    }
                    throw;
                }
                // The new participant becomes the selection, so a later save edits this record
                // instead of adding it a second time.
                selectedParticipantId = added.Id;
                W1805MarkParticipantDraftClean();
                // The data is already saved at this point, so an error while refreshing the grids
                // is ignored and does not block the shutdown.
                try { RefreshParticipantViews(); } catch { }
                return;
            }

            // The Id is copied into a local, so the lock, the lookup and the rollback all use one
            // fixed value.
            string participantId = selectedParticipantId;
            string participantLockMessage = "";
            if (!W6100MultiUser.TryAcquireParticipantLock(current.Id, participantId, out participantLockMessage))
            {
                throw new InvalidOperationException(participantLockMessage);
            }
            replacement = ReadParticipantFields();
            ValidateParticipantUniqueness(replacement);
            participantIndex = current.Participants.FindIndex(delegate(ParticipantResult x) { return x != null && x.Id == participantId; });
            // A record that is no longer present is reported as an error, so the caller learns
            // that the draft was not stored.
            if (participantIndex < 0)
            {
                throw new InvalidOperationException("Der bearbeitete Teilnehmer wurde im aktuellen Wettkampf nicht mehr gefunden.");
            }
            // The stored record is kept so the catch block below can put it back if AddClub or the
            // save fails.
            ParticipantResult originalParticipant = current.Participants[participantIndex];
            current.Participants[participantIndex] = replacement;
            try
            {
                AddClub(replacement.Club);
                PersistCurrentSilently(true);
            }
            catch
            {
                if (current != null && current.Participants != null)
                {
                    int rollbackIndex = current.Participants.FindIndex(delegate(ParticipantResult x) { return object.ReferenceEquals(x, replacement); });
                    if (rollbackIndex >= 0) { current.Participants[rollbackIndex] = originalParticipant; }
                }
                throw;
            }
            W1805MarkParticipantDraftClean();
            try { RefreshParticipantViews(); } catch { }
        }

        /// <summary>
        /// Decides whether the competition is complete. It needs a name, a host club, a real
        /// director, a complete scoring setup and, with multiple clubs enabled, exactly
        /// AdditionalGuestClubCount non-blank guest clubs. For a count of 2, the entries "A", ""
        /// and "B" pass, but "A" and "" or "A", "B" and "C" do not.
        /// </summary>
        private bool IsCompetitionComplete(CompetitionRecord competition)
        {
            if (competition == null || string.IsNullOrWhiteSpace(competition.Name) || string.IsNullOrWhiteSpace(competition.HostClub))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(competition.Director) || IsDirectorPlaceholder(competition.Director))
            {
                return false;
            }
            if (!HasCompleteScoringConfiguration(competition))
            {
                return false;
            }
            // Nur wenn mehrere Vereine aktiviert sind, muss jeder vorgehaltene
            // zusätzliche Verein ausgefüllt sein.
            if (data != null && data.Settings != null && data.Settings.EnableMultipleClubs)
            {
                if (competition.GuestClubs == null || competition.GuestClubs.Count(delegate(string x) { return !string.IsNullOrWhiteSpace(x); }) != data.Settings.AdditionalGuestClubCount)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The director text is compared after Canonical, so a localized form of the placeholder
        /// also counts as not filled in.
        /// </summary>
        private static bool IsDirectorPlaceholder(string value)
        {
            return string.Equals(W500Localization.Canonical((value ?? string.Empty).Trim()), "Bitte eingeben", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Resets W-03 to an empty new entry whose club is the host club. isLoadingControls is
        /// raised during the reset and then restored to its earlier value, so a reset during
        /// loading keeps the flag set. The lock is released afterwards, using the Id and
        /// competition captured before the selection was cleared.
        /// </summary>
        private void ClearParticipantFields()
        {
            var releasedParticipantId = selectedParticipantId;
            var competitionIdForLock = current == null ? "" : current.Id;
            bool wasLoading = isLoadingControls;
            isLoadingControls = true;
            try
            {
                selectedParticipantId = null;
                txtStartNumber.Text = "";
                txtFirstName.Text = "";
                txtLastName.Text = "";
                cmbParticipantClub.Text = current == null ? "" : current.HostClub;
                ClearSeriesValueInputs();
                chkUseCorrectedTotal.Checked = false;
                numCorrectedTotal.Value = 0m;
                txtTotalCorrectionReason.Text = "";
                UpdateTotalCorrectionUi();
                UpdateTotalDisplay();
                numTieDistance.Value = 0m;
                chkTieDistanceEntered.Checked = false;
                numManualPriority.Value = 0m;
                txtParticipantNote.Text = "";
                participantBirthDate = "";
                participantGender = "";
                participantValueClass = "Offene Wertung";
                participantExecution = "";
                participantSight = "";
                participantTeam = "";
                if (gridParticipants != null)
                {
                    gridParticipants.ClearSelection();
                }
            }
            finally
            {
                isLoadingControls = wasLoading;
            }
            if (!string.IsNullOrWhiteSpace(releasedParticipantId))
            {
                W6100MultiUser.ReleaseParticipantLock(competitionIdForLock, releasedParticipantId);
            }
            W1805MarkParticipantDraftClean();
        }

        private void ParticipantSelectionChanged(object sender, EventArgs e)
        {
            // The guard keeps out selections made by code. Selecting the row that is already
            // loaded is ignored as well.
            if (w1805SelectionGuard || gridParticipants.SelectedRows.Count == 0) return;
            var row = gridParticipants.SelectedRows[0];
            string id = Convert.ToString(row.Cells["Id"].Value);
            if (string.Equals(id, selectedParticipantId, StringComparison.Ordinal)) return;
            // If the user keeps the unsaved draft, the previous row is marked again under the
            // guard. That way this handler does not run again, and the fields stay on the old
            // participant.
            if (!W1805ConfirmParticipantDraft("anderen Teilnehmer auswählen"))
            {
                try { w1805SelectionGuard = true; if (!string.IsNullOrWhiteSpace(selectedParticipantId)) { foreach (DataGridViewRow existing in gridParticipants.Rows) { existing.Selected = string.Equals(Convert.ToString(existing.Cells["Id"].Value), selectedParticipantId, StringComparison.Ordinal); } } } finally { w1805SelectionGuard = false; }
                return;
            }
            var participant = current.Participants.FirstOrDefault(delegate(ParticipantResult x) { return x.Id == id; });
            if (participant == null) return;
            string participantLockMessage;
            // The new record must be locked before it is loaded. If another workstation holds the
            // lock, the grid goes back to the previous row and the previous lock is kept.
            if (!W6100MultiUser.TryAcquireParticipantLock(current.Id, id, out participantLockMessage))
            {
                W500Localization.ShowMessage(participantLockMessage, "Datensatz ist in Bearbeitung", MessageBoxButtons.OK, MessageBoxIcon.Information);
                try { w1805SelectionGuard = true; gridParticipants.ClearSelection(); if (!string.IsNullOrWhiteSpace(selectedParticipantId)) { foreach (DataGridViewRow existing in gridParticipants.Rows) { existing.Selected = string.Equals(Convert.ToString(existing.Cells["Id"].Value), selectedParticipantId, StringComparison.Ordinal); } } } finally { w1805SelectionGuard = false; }
                return;
            }

            // The previous lock is released only after the new one was granted, so a failed switch
            // leaves the old record locked.
            string previousParticipantId = selectedParticipantId;
            if (!string.IsNullOrWhiteSpace(previousParticipantId) && !string.Equals(previousParticipantId, id, StringComparison.Ordinal))
            {
                W6100MultiUser.ReleaseParticipantLock(current.Id, previousParticipantId);
            }
            W1805LoadParticipantToFields(participant);
        }

        /// <summary>
        /// Refills the participant grid, the ranking grid and the summary line from current.
        /// Participants are sorted by numeric start number, then by non-numeric text, then by last
        /// name. For example, "10", "B", "2", "" and "1" come out as 1, 2, 10, "", B.
        /// </summary>
        private void RefreshParticipantViews()
        {
            if (gridParticipants == null || current == null)
            {
                return;
            }

            // Refilling the grid lets it select a row of its own (Mono selects the first added row);
            // that is no user selection, so the guard keeps the handler out.
            bool selectionGuard = w1805SelectionGuard; w1805SelectionGuard = true;
            try {
            gridParticipants.Rows.Clear();
            foreach (var p in current.Participants
                .OrderBy(delegate(ParticipantResult x) { return NaturalStartNumberKey(x.StartNumber).Item1; })
                .ThenBy(delegate(ParticipantResult x) { return NaturalStartNumberKey(x.StartNumber).Item2; }, StringComparer.OrdinalIgnoreCase)
                .ThenBy(delegate(ParticipantResult x) { return x.LastName; }, StringComparer.CurrentCultureIgnoreCase))
            {
                // The last cell holds the Id, which the selection code reads back through the "Id"
                // column.
                gridParticipants.Rows.Add(
                    p.StartNumber,
                    p.FullName,
                    p.Club,
                    GetEffectiveRankingClass(p),
                    string.Join(" | ", p.SeriesValues.Select(delegate(decimal x) { return x.ToString("0.##"); }).ToArray()),
                    p.TotalDisplay,
                    p.TieDistanceEntered ? p.TieDistanceMm.ToString("0.00") : "",
                    p.Id);
            }
            // Only the participant in W-03 stays marked, so a click on any other row selects it.
            foreach (DataGridViewRow row in gridParticipants.Rows) row.Selected = string.Equals(Convert.ToString(row.Cells["Id"].Value), selectedParticipantId, StringComparison.Ordinal);
            } finally { w1805SelectionGuard = selectionGuard; }

            // The ranking comes from W1130Ranking and is added to the grid in the order returned.
            var ranking = BuildRanking();
            gridRanking.Rows.Clear();
            foreach (var row in ranking)
            {
                gridRanking.Rows.Add(
                    row.Place,
                    row.Name,
                    row.Club,
                    row.ValueClass,
                    row.Total.ToString("0.##"),
                    row.Decision);
            }

            // Value classes are counted without regard to case. The status label reads
            // "Abgeschlossen", then "Geprüft", and falls back to "Vorläufige". The best result is
            // shown as "–" when the ranking is empty.
            int classCount = ranking.Select(delegate(RankedRow x) { return x.ValueClass; }).Distinct(StringComparer.OrdinalIgnoreCase).Count();
            string rankingStatusText = string.Equals(current.Status, "Abgeschlossen", StringComparison.OrdinalIgnoreCase)
                ? "Abgeschlossene Rangliste"
                : (string.Equals(current.Status, "Geprüft", StringComparison.OrdinalIgnoreCase) ? "Geprüfte Rangliste" : "Vorläufige Rangliste");
            lblSummary.Text = string.Format(
                W500Localization.ProgramText("{0} · {1} Teilnehmer · {2} Wertungsklasse(n) · bestes Ergebnis: {3}"),
                W500Localization.ProgramText(rankingStatusText),
                current.Participants.Count,
                classCount,
                ranking.Count == 0 ? "–" : ranking.Max(delegate(RankedRow x) { return x.Total; }).ToString("0.##"));
        }

        /// <summary>
        /// This and the two methods below pass straight through to W1130Ranking and add nothing of
        /// their own.
        /// </summary>
        private List<RankedRow> BuildRanking()
        {
            return W1130Ranking.Build(current, data);
        }

        private bool HasSameRank(ParticipantResult a, ParticipantResult b)
        {
            return W1130Ranking.HasSameRank(a, b);
        }

        private string BuildTieDecision(List<ParticipantResult> ordered, ParticipantResult p)
        {
            return W1130Ranking.BuildTieDecision(ordered, p);
        }

        /// <summary>
        /// Prints the current ranking in landscape. It needs at least one participant. In read-only
        /// mode the controls are not read back into current. The built rows are kept in printRows
        /// for the print run.
        /// </summary>
        private void PrintRanking()
        {
            if (current == null || current.Participants.Count == 0)
            {
                W500Localization.ShowMessage("Keine Ergebnisse zum Drucken vorhanden.");
                return;
            }

            if (!readOnlyMode)
            {
                ReadControlsToCurrent();
            }
            printRows = BuildRanking();
            printDocument.DefaultPageSettings.Landscape = true;
            PrintWithConfiguredPrinter(printDocument, this);
        }

        /// <summary>
        /// Returns true only when Print was called. Unless PrintMode is "Direct", ignoring case,
        /// the print dialog is shown first, with page ranges allowed. Missing settings also lead to
        /// the dialog, and cancelling it returns false.
        /// </summary>
        private bool PrintWithConfiguredPrinter(PrintDocument document, IWin32Window owner)
        {
            if (document == null) { return false; }

            if (data == null || data.Settings == null || !string.Equals(data.Settings.PrintMode, "Direct", StringComparison.OrdinalIgnoreCase))
            {
                using (PrintDialog dialog = new PrintDialog())
                {
                    dialog.Document = document;
                    dialog.UseEXDialog = true;
                    dialog.AllowCurrentPage = false;
                    dialog.AllowSelection = false;
                    dialog.AllowSomePages = true;

                    if (dialog.ShowDialog(owner) != DialogResult.OK)
                    {
                        return false;
                    }
                }
            }

            // Mono's print dialog confirms even when no printer is installed; Print() would then
            // throw and Mono ends the program.
            if (!document.PrinterSettings.IsValid)
            {
                W500Localization.ShowMessage("Es ist kein Drucker eingerichtet. Bitte einen Drucker oder PDF-Drucker installieren.", "Drucken", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            document.Print();
            return true;
        }
    }
}
