/*
 * Opens the voice-input window for the competition and participant selected at that moment. Each
 * field becomes a target with an edit check that runs again during the session, so edits stop once
 * the selection changes, the data becomes read-only or writing is blocked. Master-data fields are
 * also locked in multi-user client mode. Series inputs are added after the fixed fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm
    {
        private void ShowW2510Voice()
        {
            CompetitionRecord boundCompetition = current;
            string boundParticipantId = selectedParticipantId;
            // ReferenceEquals means that switching to any other competition object, even one with
            // the same data, disables editing.
            Func<bool> canEdit = () => !readOnlyMode && !dataWriteBlocked && current != null && ReferenceEquals(current, boundCompetition) && string.Equals(selectedParticipantId, boundParticipantId, StringComparison.Ordinal);
            Func<bool> canEditMaster = () => canEdit() && !W6100MultiUser.ClientModeSelected;
            List<W2510VoiceTarget> targets = new List<W2510VoiceTarget> {
                W2510VoiceTarget.Text("W-01.30", W2510VoiceText.T("CompetitionName"), txtCompetitionName, canEditMaster),
                W2510VoiceTarget.Text("W-01.70", W2510VoiceText.T("Location"), txtLocation, canEditMaster),
                W2510VoiceTarget.Text("W-01.80", W2510VoiceText.T("Director"), txtDirector, () => canEditMaster() && DirectorEditable),
                W2510VoiceTarget.Text("W-03.20", W2510VoiceText.T("FirstName"), txtFirstName, canEditMaster),
                W2510VoiceTarget.Text("W-03.30", W2510VoiceText.T("LastName"), txtLastName, canEditMaster),
                W2510VoiceTarget.Text("W-03.55.3", W2510VoiceText.T("CorrectionReason"), txtTotalCorrectionReason, canEdit),
                W2510VoiceTarget.Text("W-03.70", W2510VoiceText.T("Note"), txtParticipantNote, canEdit),
                W2510VoiceTarget.Number("W-03.55.2", W2510VoiceText.T("CorrectedTotal"), numCorrectedTotal, canEdit),
                W2510VoiceTarget.Number("W-03.60", W2510VoiceText.T("TieDistance"), numTieDistance, canEdit),
                W2510VoiceTarget.Number("W-03.62", W2510VoiceText.T("Priority"), numManualPriority, canEdit)
            };
            // Captured once at opening, so later changes to the controls do not affect it. For
            // example, 10 shots × 10.9 gives 109, and it is 0 when either control is null.
            decimal maxValueSnapshot = numShotsPerSeries == null || numMaxPerShot == null ? 0m : numShotsPerSeries.Value * numMaxPerShot.Value;
            // At most 60 series targets are created. IDs use invariant 1-based numbers such as
            // "W-03.50-Serie-1", while the labels use the current culture.
            for (int i = 0; i < seriesValueInputs.Count && i < 60; i++)
            {
                targets.Add(W2510VoiceTarget.Series("W-03.50-Serie-" + (i + 1).ToString(CultureInfo.InvariantCulture), W2510VoiceText.T("Series") + " " + (i + 1).ToString(CultureInfo.CurrentCulture), seriesValueInputs[i], maxValueSnapshot, canEdit));
            }
            W2510Voice.Show(this, targets);
        }
    }
}
