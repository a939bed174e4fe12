/*
 * Loads, imports and exports the signed shared discipline catalog and merges its mapped profiles
 * into the disciplines dictionary. At startup the bundled copy under the program folder is applied
 * first, then the copy in the data directory, so same-key profiles from the data copy win. Import
 * validates a chosen file, asks for confirmation, creates a safety backup, writes the file to the
 * data-directory path and then updates memory. Export writes whichever catalog was last applied.
 * It also builds a text view of a mobile session, taking each value from an incoming JSON node and
 * falling back to a stored record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm
    {
        internal void ShowW1130LicenseCenter() { ShowW1101LicenseCenter(); }
        /// <summary>
        /// Uses the same file name as the bundled catalog, under a "catalog" folder in the data
        /// directory. LoadW2103SharedCatalog reads it as the override copy, and import writes to
        /// it.
        /// </summary>
        private string W2103CatalogPath { get { return Path.Combine(dataDirectory, "catalog", "official-shared-master.sdx"); } }

        private void ApplyW2103Catalog(W2103SignedCatalog catalog)
        {
            // The validation loop finishes before the replacement loop starts. So if validation
            // throws, no discipline is replaced and w2103ActiveCatalog keeps its previous catalog.
            Dictionary<string, DisciplineProfile> imported = W2103CatalogExchange.Map(catalog, disciplines);
            foreach (DisciplineProfile profile in imported.Values) ValidateCatalogProfileConsistency(profile, profile.Federation, profile.Code);
            // Entries are added or replaced by key. Disciplines whose keys are absent from the
            // catalog stay untouched.
            foreach (KeyValuePair<string, DisciplineProfile> entry in imported) disciplines[entry.Key] = entry.Value;
            w2103ActiveCatalog = catalog;
        }

        private void LoadW2103SharedCatalog()
        {
            string shared = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KATALOGE", "official-shared-master.sdx");
            // Load errors are stored in catalogLoadFailure instead of being thrown. A failure of
            // the second load overwrites the first message, and a later success does not clear it.
            try { ApplyW2103Catalog(W2103CatalogExchange.Read(shared)); }
            catch (Exception ex) { catalogLoadFailure = W2103CatalogText.T("Error") + " " + W2103CatalogText.Detail(ex.Message); }
            // The bundled copy is always attempted, so a missing bundled file ends in the catch.
            // The data-directory copy is only read when it exists.
            if (File.Exists(W2103CatalogPath))
            {
                try { ApplyW2103Catalog(W2103CatalogExchange.Read(W2103CatalogPath)); }
                catch (Exception ex) { catalogLoadFailure = W2103CatalogText.T("Error") + " " + W2103CatalogText.Detail(ex.Message); }
            }
        }

        private void ImportW2103SharedCatalog()
        {
            // In read-only mode the expired notice appears and no dialog opens.
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "M/W (*.sdx)|*.sdx", Title = W2103CatalogText.T("Import") })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    W2103SignedCatalog incoming = W2103CatalogExchange.Read(dialog.FileName);
                    Dictionary<string, DisciplineProfile> incomingProfiles = W2103CatalogExchange.Map(incoming, disciplines);
                    // Reading, mapping and validation all run before the confirmation, so a bad
                    // file is reported without asking the user anything.
                    foreach (DisciplineProfile profile in incomingProfiles.Values) ValidateCatalogProfileConsistency(profile, profile.Federation, profile.Code);
                    // Button2 makes "No" the default, so pressing Enter does not import.
                    DialogResult confirmed = W500Localization.ShowMessage(W2103CatalogText.T("Confirm"), W2103CatalogText.T("Import"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (confirmed != DialogResult.Yes) return;
                    // The backup is created before anything is overwritten. Its returned text is
                    // appended to the success message.
                    string safety = CreateW1703ImportSafetyBackup();
                    // The file is written before memory changes, so if the write throws,
                    // disciplines and w2103ActiveCatalog keep their old state.
                    W2103CatalogExchange.WriteVerified(W2103CatalogPath, incoming);
                    foreach (KeyValuePair<string, DisciplineProfile> entry in incomingProfiles) disciplines[entry.Key] = entry.Value;
                    w2103ActiveCatalog = incoming;
                    bool previous = suppressProfileApplication;
                    // Profile application stays suppressed while the filters refresh. The previous
                    // flag is restored in finally, even if the refresh throws.
                    try { suppressProfileApplication = true; RefreshCatalogFilters(); }
                    finally { suppressProfileApplication = previous; }
                    W500Localization.ShowMessage(W2103CatalogText.T("Saved") + safety, W2103CatalogText.T("Import"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex) { W500Localization.ShowMessage(W2103CatalogText.T("Error") + "\r\n\r\n" + W2103CatalogText.Detail(ex.Message), W2103CatalogText.T("Import"), MessageBoxButtons.OK, MessageBoxIcon.Error); }
            }
        }

        private void ExportW2103SharedCatalog()
        {
            try
            {
                W2103SignedCatalog catalog = w2103ActiveCatalog;
                // Without an applied catalog, the thrown error is caught below and shown before
                // any save dialog opens.
                if (catalog == null) throw new InvalidDataException(W2103CatalogText.T("Error"));
                using (SaveFileDialog dialog = new SaveFileDialog { Filter = "M/W (*.sdx)|*.sdx", Title = W2103CatalogText.T("Export"), FileName = "M-W-Masterkatalog.sdx", DefaultExt = "sdx" })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK) return;
                    W2103CatalogExchange.WriteVerified(dialog.FileName, catalog);
                    W500Localization.ShowMessage(W2103CatalogText.T("Exported"), W2103CatalogText.T("Export"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex) { W500Localization.ShowMessage(W2103CatalogText.T("Error") + "\r\n\r\n" + W2103CatalogText.Detail(ex.Message), W2103CatalogText.T("Export"), MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// Returns "NoOutputData" when both sides are null. Otherwise incoming wins where present,
        /// and existing must be non-null whenever incoming is null.
        /// </summary>
        private string W2103ComparisonText(SmxJsonNode incoming, MobileSessionRecord existing)
        {
            if (incoming == null && existing == null) return W1101Text.T("NoOutputData");
            // The snapshot comes from incoming's "SessionSnapshot" child. If there is no incoming
            // node, it is parsed from existing.SessionSnapshotJson, or left null when that text is
            // empty.
            SmxJsonNode snapshot = incoming == null
                ? (string.IsNullOrEmpty(existing.SessionSnapshotJson) ? null : SmxJsonParser.Parse(existing.SessionSnapshotJson))
                : incoming.Get("SessionSnapshot");
            // Lookup order is the camelCase snapshot key, then the PascalCase key on incoming,
            // then the stored fallback. Once a snapshot exists, its result is returned even if
            // that key is missing.
            Func<string, string, string, string> value = delegate(string snapshotKey, string recordKey, string fallback)
            {
                if (snapshot != null) return SmxString(snapshot, snapshotKey);
                if (incoming != null) return SmxString(incoming, recordKey);
                return fallback ?? "";
            };

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(W1101Text.T("Revision") + ": " + (incoming == null ? existing.Revision.ToString(CultureInfo.InvariantCulture) : SmxString(incoming, "Revision")));
            sb.AppendLine(W1101Text.T("Date") + ": " + value("date", "Date", existing == null ? "" : existing.Date));
            sb.AppendLine(W1101Text.T("Type") + ": " + SmxMobileTypeText(value("type", "Type", existing == null ? "" : existing.Type)));
            sb.AppendLine(W1101Text.T("Preview") + ": " + value("recordStatus", "RecordStatus", existing == null ? "" : existing.RecordStatus));
            sb.AppendLine(W1101Text.T("Discipline") + ": " + value("disciplineCodeSnapshot", "DisciplineCode", existing == null ? "" : existing.DisciplineCode) + " · " + value("disciplineNameSnapshot", "DisciplineName", existing == null ? "" : existing.DisciplineName));
            // When inputMode is "total", the total comes through the value lookup. Otherwise it is
            // the record total from incoming or existing. G29 drops trailing zeros, so 95.50
            // prints as "95.5".
            sb.AppendLine(W1101Text.T("Result") + ": " + (value("inputMode", "InputMode", existing == null ? "" : existing.InputMode) == "total" ? value("totalScore", "Total", existing == null ? "" : existing.Total.ToString("G29", CultureInfo.InvariantCulture)) : (incoming == null ? existing.Total.ToString("G29", CultureInfo.InvariantCulture) : SmxString(incoming, "Total"))));
            // Shot values come from snapshot.shotValues when there is a snapshot, otherwise from
            // incoming's ShotValues, and otherwise from existing.ShotSeries. Each series prints as
            // "1: 10 | 9 | 10".
            SmxJsonNode incomingShotValues = snapshot == null ? (incoming == null ? null : incoming.Get("ShotValues")) : snapshot.Get("shotValues");
            string incomingValues = incomingShotValues != null && incomingShotValues.Kind == SmxJsonKind.Array
                ? string.Join("\r\n", incomingShotValues.ArrayItems.Select(delegate(SmxJsonNode row, int index) { return (index + 1).ToString(CultureInfo.InvariantCulture) + ": " + string.Join(" | ", row.ArrayItems.Select(delegate(SmxJsonNode x) { return x.AsString(); }).ToArray()); }).ToArray())
                : (existing != null && existing.ShotSeries != null ? string.Join("\r\n", existing.ShotSeries.Select(delegate(MobileShotSeries x) { return x.Number.ToString() + ": " + string.Join(" | ", x.Values.Select(delegate(decimal v) { return v.ToString("G29", CultureInfo.InvariantCulture); }).ToArray()); }).ToArray()) : "");
            // The field-values block is left out entirely when no shot values were found.
            if (incomingValues != "") sb.AppendLine(W1101Text.T("FieldValues") + ":\r\n" + incomingValues);
            sb.AppendLine(W1101Text.T("Event") + ": " + value("eventName", "EventName", existing == null ? "" : existing.EventName));
            sb.AppendLine(W1101Text.T("Organizer") + ": " + value("eventOrganizer", "EventOrganizer", existing == null ? "" : existing.EventOrganizer));
            sb.AppendLine(W1101Text.T("Location") + ": " + value("eventLocation", "EventLocation", existing == null ? "" : existing.EventLocation));
            sb.AppendLine(W1101Text.T("Level") + ": " + value("championshipLevel", "ChampionshipLevel", existing == null ? "" : existing.ChampionshipLevel));
            sb.AppendLine(W1101Text.T("Placement") + ": " + value("placement", "Placement", existing == null ? "" : existing.Placement) + " / " + value("participantCount", "ParticipantCount", existing == null ? "" : existing.ParticipantCount));
            sb.AppendLine(W1101Text.T("Note") + ": " + value("note", "Note", existing == null ? "" : existing.Note));
            // Rule data is only read from the snapshot. Without one, the rule version and maximum
            // come from incoming or existing, and no parameter line is added.
            SmxJsonNode rule = snapshot == null ? null : snapshot.Get("ruleSnapshot");
            sb.AppendLine(W1101Text.T("RuleVersion") + ": " + (rule == null ? (incoming == null ? existing.RuleVersion : SmxString(incoming, "RuleVersion")) : SmxString(rule, "ruleVersion")));
            sb.AppendLine(W1101Text.T("Maximum") + ": " + (rule == null ? (incoming == null ? existing.MaxScore.ToString("G29", CultureInfo.InvariantCulture) : SmxString(incoming, "MaxScore")) : SmxString(rule, "maximumScore")));
            // Prints series × shots per series × maximum per shot on the first line, then
            // distance, stance, caliber and time rule on a second line.
            if (rule != null) sb.AppendLine(W1101Text.T("RuleParameters") + ": " + SmxString(rule, "serien") + " × " + SmxString(rule, "schuesseProSerie") + " × " + SmxString(rule, "maxProSchuss") + "\r\n" + SmxString(rule, "distance") + " · " + SmxString(rule, "stance") + " · " + SmxString(rule, "caliber") + " · " + SmxString(rule, "timeRule"));
            return sb.ToString();
        }
    }
}
