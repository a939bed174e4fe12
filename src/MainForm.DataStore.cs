/*
 * Keeps the form's in-memory AppData consistent with the shared data store, and keeps the
 * competition pickers in step with it. NormalizeLoadedData repairs every loaded or
 * about-to-be-saved object by filling missing lists, IDs, timestamps, revisions and status
 * defaults. LoadData and SaveData wrap the W6100MultiUser load and save calls with backups,
 * migrations and a write lock that is driven by dataWriteBlocked and dataLoadFailure. When a save
 * hits a generation conflict, the authoritative state is reloaded and the unsaved local state is
 * dropped. RecoverFailedDataMutation decides between that reload and restoring a snapshot. The
 * combo-refresh methods rebuild the club and history lists from the current data and current
 * competition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
/// <summary>
/// Runs after loading, before saving and after saving, so each step only fills blanks, trims and
/// deduplicates, or reapplies a fixed value. A null argument is ignored. Nested records that are
/// null are skipped and left in their lists.
/// </summary>
private void NormalizeLoadedData(AppData loaded)
        {
            if (loaded == null) return;

            if (loaded.Competitions == null) loaded.Competitions = new List<CompetitionRecord>();
            if (loaded.Clubs == null) loaded.Clubs = new List<string>();
            if (loaded.Members == null) loaded.Members = new List<MemberRecord>();
            if (loaded.StartRegistrations == null) loaded.StartRegistrations = new List<StartRegistration>();
            if (loaded.CustomDisciplines == null) loaded.CustomDisciplines = new List<CustomDisciplineRecord>();
            if (loaded.Organizations == null) loaded.Organizations = new List<OrganizationRecord>();
            if (loaded.Memberships == null) loaded.Memberships = new List<MembershipRecord>();
            if (loaded.ImportLogs == null) loaded.ImportLogs = new List<ImportLogRecord>();
            if (loaded.MobileSessions == null) loaded.MobileSessions = new List<MobileSessionRecord>();
            if (loaded.ClubDirectory == null) loaded.ClubDirectory = new List<ClubDirectoryRecord>();
            if (loaded.InvitationCampaigns == null) loaded.InvitationCampaigns = new List<InvitationCampaignRecord>();
            if (loaded.DemoGroups == null) loaded.DemoGroups = new List<DemoGroupRecord>();
            // Normalize runs on both loaded settings and freshly created defaults, so later code
            // can rely on normalized settings either way.
            if (loaded.Settings == null) loaded.Settings = StandSettings.CreateDefaults();
            loaded.Settings.Normalize();
            W3DataTools.EnsureW3Data(loaded);
            // With a non-editable host club, the stored default is overwritten with FixedHostClub
            // on every normalization, whatever the file contained.
            if (!HostClubEditable)
                loaded.Settings.DefaultHostClub = FixedHostClub;

            var personalIdentity = W6320Activation.VerifiedPersonalIdentity;
            // A verified V6 personal identity is the only case where competitions keep their own
            // host club despite HostClubEditable being false (see the per-competition check
            // below).
            bool personalV6Activated = personalIdentity != null && personalIdentity.IsV6;

            foreach (CompetitionRecord competition in loaded.Competitions)
            {
                if (competition == null) continue;

                // Format "N" gives 32 hex digits without hyphens; an ID is generated only when
                // blank, so existing IDs stay stable across repeated normalizations.
                if (string.IsNullOrWhiteSpace(competition.Id))
                    competition.Id = Guid.NewGuid().ToString("N");

                if (competition.Participants == null)
                    competition.Participants = new List<ParticipantResult>();
                if (competition.GuestClubs == null)
                    competition.GuestClubs = new List<string>();
                // Moves the single legacy GuestClub into the list when the list is empty, e.g.
                // GuestClubs [] and GuestClub "SV Nord" gives ["SV Nord"].
                if (competition.GuestClubs.Count == 0 && !string.IsNullOrWhiteSpace(competition.GuestClub))
                    competition.GuestClubs.Add(competition.GuestClub);
                // Doppelte Gastvereine entfernen. Die Datei bleibt kompatibel,
                // weil die bisherige Einzelanzeige/DTO-Struktur unverändert bleibt.
                competition.GuestClubs = competition.GuestClubs
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Select(x => x.Trim())
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
                // GuestClub always mirrors the first list entry, e.g. [" SV Nord", "sv nord", ""]
                // becomes ["SV Nord"], so GuestClub is "SV Nord"; an empty list gives "".
                competition.GuestClub = competition.GuestClubs.FirstOrDefault() ?? "";

                // Forces the fixed host club onto each competition unless host clubs are editable
                // or the V6 identity was verified.
                if (!HostClubEditable && !personalV6Activated)
                    competition.HostClub = FixedHostClub;
                if (!DirectorEditable) competition.Director = FixedDirector;
                if (string.IsNullOrWhiteSpace(competition.Status)) competition.Status = "Entwurf";
                // A missing creation time falls back to the competition Date, and only to the
                // current time when Date is also unset.
                if (competition.CreatedAt == DateTime.MinValue) competition.CreatedAt = competition.Date == DateTime.MinValue ? DateTime.Now : competition.Date;
                // ModifiedAt falls back to CreatedAt, which the line above has already filled, so
                // neither is left at DateTime.MinValue.
                if (competition.ModifiedAt == DateTime.MinValue) competition.ModifiedAt = competition.CreatedAt;
                if (competition.Revision < 1) competition.Revision = 1;
                if (string.IsNullOrWhiteSpace(competition.SourceSystem)) competition.SourceSystem = "W";
                if (string.IsNullOrWhiteSpace(competition.RecordStatus)) competition.RecordStatus = "aktiv";
                // Links the host organization by looking up the HostClub name; if no organization
                // matches, the ID stays blank and the lookup repeats on the next normalization.
                if (string.IsNullOrWhiteSpace(competition.HostOrganizationId))
                {
                    OrganizationRecord hostOrganization = W3DataTools.FindByName(loaded, competition.HostClub);
                    if (hostOrganization != null) competition.HostOrganizationId = hostOrganization.Id;
                }

                foreach (ParticipantResult participant in competition.Participants)
                {
                    if (participant == null) continue;
                    if (string.IsNullOrWhiteSpace(participant.Id))
                        participant.Id = Guid.NewGuid().ToString("N");
                    if (participant.SeriesValues == null)
                        participant.SeriesValues = new List<decimal>();
                    if (participant.TotalCorrectionReason == null)
                        participant.TotalCorrectionReason = "";
                    // Without the correction flag, the correction values are reset, so a stale
                    // corrected total cannot survive in the data.
                    if (!participant.HasTotalCorrection)
                    {
                        participant.CorrectedTotal = 0m;
                        participant.CalculatedTotalAtCorrection = 0m;
                        participant.TotalCorrectedAt = DateTime.MinValue;
                    }
                    // Ein vorhandener Stechen-Wert gilt im gemeinsamen Datenstand als
                    // bereits bestätigt. Ältere O-Puster enthalten noch kein separates Häkchen;
                    // nach dem Laden darf er aber nicht optisch ausgeblendet werden.
                    if (!participant.TieDistanceEntered && participant.TieDistanceMm > 0m)
                        participant.TieDistanceEntered = true;

                    // Negative manual priorities are clamped to 0.
                    if (participant.ManualPriority < 0) participant.ManualPriority = 0;
                    // Participants inherit the competition's CreatedAt, which the steps above have
                    // already filled in.
                    if (participant.CreatedAt == DateTime.MinValue)
                        participant.CreatedAt = competition.CreatedAt;
                    if (participant.ModifiedAt == DateTime.MinValue)
                        participant.ModifiedAt = participant.CreatedAt;
                    if (participant.Revision < 1) participant.Revision = 1;
                    if (string.IsNullOrWhiteSpace(participant.SourceSystem)) participant.SourceSystem = "W";
                    if (string.IsNullOrWhiteSpace(participant.RecordStatus)) participant.RecordStatus = "aktiv";
                    // The club name becomes the name snapshot only while the snapshot is blank, so
                    // a later rename of Club does not change it.
                    if (string.IsNullOrWhiteSpace(participant.OrganizationNameSnapshot)) participant.OrganizationNameSnapshot = participant.Club;
                    if (string.IsNullOrWhiteSpace(participant.OrganizationIdSnapshot))
                    {
                        // Organization ID and federation snapshots are filled by looking up the
                        // club name; the federation is copied only when the organization is found
                        // and the field is still blank.
                        OrganizationRecord organization = W3DataTools.FindByName(loaded, participant.Club);
                        if (organization != null)
                        {
                            participant.OrganizationIdSnapshot = organization.Id;
                            if (string.IsNullOrWhiteSpace(participant.FederationSnapshot)) participant.FederationSnapshot = organization.Federation;
                        }
                    }
                }
            }

            // Member, organization and membership metadata are filled by W3DataTools; these lists
            // are passed through without a null check here.
            foreach (MemberRecord member in loaded.Members) W3DataTools.EnsureMemberMetadata(member);
            foreach (OrganizationRecord organization in loaded.Organizations) W3DataTools.EnsureOrganizationMetadata(organization);
            foreach (MembershipRecord membership in loaded.Memberships) W3DataTools.EnsureMembershipMetadata(membership);

            foreach (InvitationCampaignRecord campaign in loaded.InvitationCampaigns)
            {
                if (campaign == null) continue;
                if (string.IsNullOrWhiteSpace(campaign.Id)) campaign.Id = Guid.NewGuid().ToString("N");
                if (campaign.CreatedAt == DateTime.MinValue) campaign.CreatedAt = DateTime.Now;
                if (campaign.ModifiedAt == DateTime.MinValue) campaign.ModifiedAt = campaign.CreatedAt;
                if (campaign.Revision < 1) campaign.Revision = 1;
                // Campaigns without an output mode default to "E-Mail-Programm".
                if (string.IsNullOrWhiteSpace(campaign.OutputMode)) campaign.OutputMode = "E-Mail-Programm";
                if (campaign.Recipients == null) campaign.Recipients = new List<InvitationRecipientRecord>();
                foreach (InvitationRecipientRecord recipient in campaign.Recipients)
                {
                    if (recipient == null) continue;
                    if (string.IsNullOrWhiteSpace(recipient.Id)) recipient.Id = Guid.NewGuid().ToString("N");
                    // Status is defaulted first because DispatchStatus and ResponseStatus below
                    // are derived from it.
                    if (string.IsNullOrWhiteSpace(recipient.Status)) recipient.Status = "Einladung erstellt";
                    if (string.IsNullOrWhiteSpace(recipient.DispatchStatus)) recipient.DispatchStatus = recipient.Status;
                    // Only the three answer states are carried over as a response; any other
                    // status, e.g. "Einladung erstellt", gives "Rückmeldung ausstehend".
                    if (string.IsNullOrWhiteSpace(recipient.ResponseStatus))
                        recipient.ResponseStatus = recipient.Status == "zugesagt" || recipient.Status == "abgesagt" || recipient.Status == "Starterliste eingegangen" ? recipient.Status : "Rückmeldung ausstehend";
                    if (recipient.ReminderStatus == null) recipient.ReminderStatus = "";
                    // Uses the campaign's ModifiedAt, which has already been filled above, so a
                    // recipient never keeps DateTime.MinValue.
                    if (recipient.UpdatedAt == DateTime.MinValue) recipient.UpdatedAt = campaign.ModifiedAt;
                }
            }

            foreach (StartRegistration registration in loaded.StartRegistrations)
            {
                if (registration == null) continue;
                if (string.IsNullOrWhiteSpace(registration.Id)) registration.Id = Guid.NewGuid().ToString("N");
                // A registration's creation time falls back to ImportedAt, and only to the current
                // time when ImportedAt is unset.
                if (registration.CreatedAt == DateTime.MinValue) registration.CreatedAt = registration.ImportedAt == DateTime.MinValue ? DateTime.Now : registration.ImportedAt;
                if (registration.ModifiedAt == DateTime.MinValue) registration.ModifiedAt = registration.CreatedAt;
                if (registration.Revision < 1) registration.Revision = 1;
                if (string.IsNullOrWhiteSpace(registration.SourceSystem)) registration.SourceSystem = "W";
                if (string.IsNullOrWhiteSpace(registration.RecordStatus)) registration.RecordStatus = "aktiv";
            }
            foreach (CustomDisciplineRecord customDiscipline in loaded.CustomDisciplines)
            {
                if (customDiscipline == null) continue;
                // Custom discipline metadata is filled by W6400FreeDisciplineService; LoadData
                // checks RequiresMetadataMigration before this normalization runs.
                W6400FreeDisciplineService.EnsureMetadata(customDiscipline);
            }

            // Eingehende O-Puster-Sessions normalisieren.
            foreach (MobileSessionRecord session in loaded.MobileSessions)
            {
                if (session == null) continue;
                if (string.IsNullOrWhiteSpace(session.Id)) session.Id = Guid.NewGuid().ToString("N");
                if (session.ShotSeries == null) session.ShotSeries = new List<MobileShotSeries>();
                // Timestamps chain ImportedAt to CreatedAt to ModifiedAt, so a session with no
                // times gets all three set to the same moment.
                if (session.ImportedAt == DateTime.MinValue) session.ImportedAt = DateTime.Now;
                if (session.CreatedAt == DateTime.MinValue) session.CreatedAt = session.ImportedAt;
                if (session.ModifiedAt == DateTime.MinValue) session.ModifiedAt = session.CreatedAt;
                if (session.Revision < 1) session.Revision = 1;
                // Mobile sessions default to source system "M", unlike the "W" default of the
                // other record types.
                if (string.IsNullOrWhiteSpace(session.SourceSystem)) session.SourceSystem = "M";
                if (string.IsNullOrWhiteSpace(session.RecordStatus)) session.RecordStatus = "aktiv";
                if (string.IsNullOrWhiteSpace(session.ReleaseLevel)) session.ReleaseLevel = "summary";
            }
            // Club directory defaults are applied last, after organizations and competitions have
            // been normalized.
            W31ClubDirectoryTools.EnsureDefaults(loaded);
        }



        /// <summary>
        /// Copies an existing file into the "Datenrettung" folder under the name
        /// prefix-yyyy-MM-dd-HHmmss-fffffff plus the original extension, and returns the new path.
        /// It returns "" when the path is blank or the file does not exist.
        /// </summary>
        private string ArchiveFile(string path, string prefix)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return "";
            string folder = Path.Combine(dataDirectory, "Datenrettung");
            Directory.CreateDirectory(folder);
            string target = Path.Combine(folder, prefix + "-" + DateTime.Now.ToString("yyyy-MM-dd-HHmmss-fffffff") + Path.GetExtension(path));
            // With overwrite set to false, a name collision throws instead of replacing an earlier
            // copy; the ten-millionths in the name make such a collision unlikely.
            File.Copy(path, target, false);
            return target;
        }


        /// <summary>
        /// Any exception on this path leaves the form with normalized empty data and writes locked;
        /// only a successful run clears the lock.
        /// </summary>
        private void LoadData()
        {
            try
            {
                data = W6100MultiUser.LoadAuthoritativeData(out w6100LoadedGeneration);
                // The migration check runs on the raw loaded data, before NormalizeLoadedData
                // fills in custom-discipline metadata, and it is skipped for clients.
                bool customDisciplineMigrationRequired =
                    data != null && !W6100MultiUser.IsClient && W6400FreeDisciplineService.RequiresMetadataMigration(data.CustomDisciplines);
                string customDisciplineBackup = "";
                if (customDisciplineMigrationRequired)
                {
                    // The verified snapshot is taken before normalization changes anything, so the
                    // backup holds the data exactly as loaded.
                    customDisciplineBackup = W6100DataSafety.CreateVerifiedMergedSnapshot(
                        data,
                        Path.Combine(dataDirectory, "Datenrettung"),
                        "VOR-W6400-DISZIPLINKENNUNGEN");
                }
                NormalizeLoadedData(data);
                // At most one of these three branches runs, so a load causes at most one save;
                // demo data changes and any discipline migration are saved together.
                if (!W6100MultiUser.IsClient && W1713DemoData.NeedsSharedCompetitionMigration(data))
                {
                    // An emergency snapshot precedes the demo migration, because CreateOrReplace
                    // changes the shared competition data before it is saved.
                    W6100DataSafety.CreateVerifiedMergedSnapshot(
                        data,
                        Path.Combine(dataDirectory, "Datenrettung"),
                        "NOTFALL-VOR-DEMO-MIGRATION");
                    W1713DemoData.CreateOrReplace(data);
                    data = W6100MultiUser.SaveAuthoritativeData(data, w6100LoadedGeneration);
                }
                else if (!W6100MultiUser.IsClient && data.Settings != null && !data.Settings.K2DemoDataProvisioned)
                {
                    W1713DemoData.CreateOrReplace(data);
                    data = W6100MultiUser.SaveAuthoritativeData(data, w6100LoadedGeneration);
                }
                else if (customDisciplineMigrationRequired)
                {
                    data = W6100MultiUser.SaveAuthoritativeData(data, w6100LoadedGeneration);
                }
                // Takes the generation known after any save, so the next SaveData compares against
                // the state that was actually written.
                w6100LoadedGeneration = W6100MultiUser.KnownGeneration;
                if (customDisciplineMigrationRequired)
                {
                    string ignoredError;
                    // The backup is recorded only after the migrated data has been saved; any
                    // error from recording it is ignored.
                    W6400OperationStore.RecordBackup(dataDirectory, true, customDisciplineBackup, out ignoredError);
                }
                dataWriteBlocked = false;
                dataLoadFailure = "";
            }
            catch (Exception ex)
            {
                dataWriteBlocked = true;
                dataLoadFailure = ex.Message;
                // Replaces the data with empty normalized AppData so the form can still run, while
                // dataWriteBlocked keeps SaveData from persisting it.
                data = new AppData();
                NormalizeLoadedData(data);
                W500Localization.ShowMessage(
                    "Der W-Datenbestand konnte nicht sicher geladen werden.\r\n\r\n" +
                    "W bleibt vollständig schreibgesperrt; es werden keine Leer- oder Demodaten gespeichert.\r\n\r\n" +
                    ex.Message,
                    "DATENSCHUTZSPERRE – W schreibt nicht",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes a verified snapshot into the AutoSicherungen folder, after W1703DataSeparation
        /// has checked the path, and records it as a backup. Any exception is swallowed, so a
        /// failed backup never fails the SaveData call that triggers it.
        /// </summary>
        private void CreateAutomaticSnapshot()
        {
            // Die automatische Sicherung entsteht höchstens alle 30 Minuten.
            try
            {
                string snapshotDir = W1703DataSeparation.ValidateLocalCStoragePolicy(
                    Path.Combine(dataDirectory, "AutoSicherungen"),
                    "automatische W-Sicherung");
                Directory.CreateDirectory(snapshotDir);
                DirectoryInfo di = new DirectoryInfo(snapshotDir);
                // Only files matching "W-Auto-*.xml" count; the newest is chosen by creation time,
                // e.g. a snapshot 10 minutes old makes the method return without writing.
                FileInfo newest = di.GetFiles("W-Auto-*.xml").OrderByDescending(x => x.CreationTimeUtc).FirstOrDefault();
                if (newest != null && DateTime.UtcNow - newest.CreationTimeUtc < TimeSpan.FromMinutes(30)) return;
                string snapshot = W6100DataSafety.CreateVerifiedMergedSnapshot(data, snapshotDir, "W-Auto");
                string ignoredError;
                W6400OperationStore.RecordBackup(dataDirectory, true, snapshot, out ignoredError);
            }
            catch { }
        }

        /// <summary>
        /// A read-only form returns silently, while a blocked write throws. The current competition
        /// is re-resolved by ID after saving, because a client save replaces the data object.
        /// </summary>
        private void SaveData()
        {
            if (readOnlyMode) return;
            W2520InstallationGuard.Check();
            if (dataWriteBlocked)
                throw new InvalidOperationException(
                    "Das Schreiben ist wegen eines Datenrettungsfehlers gesperrt. " +
                    "Bitte zuerst eine gültige Sicherung einlesen.");

            Directory.CreateDirectory(dataDirectory);
            // Normalizes before the save, so records added since the last load go out with IDs,
            // timestamps and default statuses.
            NormalizeLoadedData(data);
            CompetitionRecord preservedCompetition = current;
            // The ID is captured before saving, because on a client the returned data holds new
            // instances and current would otherwise point into the discarded object.
            string currentId = preservedCompetition == null ? "" : preservedCompetition.Id;
            try
            {
                bool wasClient = W6100MultiUser.IsClient;
                AppData saved = W6100MultiUser.SaveAuthoritativeData(data, w6100LoadedGeneration);
                // Only a client adopts the object returned by the save; a non-client keeps its own
                // in-memory data.
                if (wasClient) data = saved;
            }
            catch (InvalidOperationException conflictEx)
            {
                // Only a server with the "Datenstand wurde inzwischen" message is treated as a
                // generation conflict; every other failure is rethrown unchanged.
                if (!W6100MultiUser.IsServer ||
                    conflictEx.Message.IndexOf("Datenstand wurde inzwischen", StringComparison.OrdinalIgnoreCase) < 0)
                    throw;

                try
                {
                    // The authoritative state is reloaded before the exception is thrown, so the
                    // caller sees a failure while the form already shows the newer server data.
                    ReloadAuthoritativeStateAfterGenerationConflict(currentId);
                }
                catch (Exception reloadEx)
                {
                    // When the reload also fails, writes are locked and the exception keeps the
                    // reload error as its inner exception.
                    dataWriteBlocked = true;
                    dataLoadFailure = "Der aktuelle Serverstand konnte nach einem Generationskonflikt nicht geladen werden: " + reloadEx.Message;
                    throw new W6100GenerationConflictException(
                        conflictEx.Message + "\r\n\r\n" +
                        "W wurde schreibgesperrt, weil der aktuelle Serverstand nicht sicher neu geladen werden konnte.",
                        reloadEx);
                }
                // Even after a successful reload, the method throws, so callers never treat the
                // discarded local state as saved.
                throw new W6100GenerationConflictException(
                    conflictEx.Message + "\r\n\r\n" +
                    "Der aktuelle autoritative Serverstand wurde geladen. " +
                    "Der verworfene lokale Stand wurde nicht gespeichert.",
                    conflictEx);
            }
            NormalizeLoadedData(data);
            if (!string.IsNullOrWhiteSpace(currentId))
            {
                // Picks the record with the same ID from the saved data; if it is gone, the
                // earlier object stays current.
                CompetitionRecord refreshed = data.Competitions.FirstOrDefault(x => x != null && x.Id == currentId);
                current = refreshed ?? preservedCompetition;
            }
            w6100LoadedGeneration = W6100MultiUser.KnownGeneration;
            // Automatic snapshots are only made where the data is not held on a server as a
            // client.
            if (!W6100MultiUser.IsClient) CreateAutomaticSnapshot();
            RefreshClubCombos();
            string releaseDataNote = "";
            if (!W6100MultiUser.IsClient && !W6100MultiUser.ClientModeSelected)
            {
                try
                {
                    // Tracking failures are not thrown; they are appended to the status text
                    // through releaseDataNote.
                    W2500LocalState.Track(W2500Xml(data), W2500LocalState.LoadSettings());
                }
                catch (Exception ex)
                {
                    releaseDataNote = " | " + W2500Text.T("Title") + ": " + ex.Message;
                }
            }
            UpdateStatus((W6100MultiUser.IsClient ? "Am Server gespeichert: " : "Gespeichert: ") + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + releaseDataNote);
        }

        /// <summary>
        /// Walks the InnerException chain, so a wrapped conflict is found too; e.g. an
        /// InvalidOperationException wrapping a W6100GenerationConflictException returns true.
        /// </summary>
        private static bool IsW6100GenerationConflict(Exception error)
        {
            for (Exception current = error; current != null; current = current.InnerException)
            {
                if (current is W6100GenerationConflictException) return true;
                if (current is InvalidOperationException &&
                    current.Message.IndexOf("Datenstand wurde inzwischen", StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Loads into a local variable first, so data is replaced only after a successful, non-null
        /// load. On failure, writes stay locked and the exception is rethrown.
        /// </summary>
        private void ReloadAuthoritativeStateAfterGenerationConflict(string preferredCompetitionId)
        {
            AppData loaded;
            try
            {
                loaded = W6100MultiUser.LoadAuthoritativeData(out w6100LoadedGeneration);
                // A null result is turned into an exception, so it follows the same locking path
                // as a failed load.
                if (loaded == null) throw new InvalidDataException("Der autoritative Serverstand ist leer.");
            }
            catch (Exception ex)
            {
                dataWriteBlocked = true;
                dataLoadFailure = "Der aktuelle Serverstand konnte nach einem Generationskonflikt nicht geladen werden: " + ex.Message;
                throw;
            }

            NormalizeLoadedData(loaded);
            data = loaded;
            dataWriteBlocked = false;
            dataLoadFailure = "";
            CompetitionRecord preferred = string.IsNullOrWhiteSpace(preferredCompetitionId)
                ? null
                : data.Competitions.FirstOrDefault(x => x != null && x.Id == preferredCompetitionId);
            // The preferred competition is used when it still exists; otherwise the competition
            // with the latest Date is used, or null when there are none.
            current = preferred ??
                      data.Competitions.OrderByDescending(x => x.Date).FirstOrDefault();
            selectedParticipantId = null;
            // The unsaved flag is cleared because the local edits have just been replaced by the
            // server state.
            hasUnsavedChanges = false;

            // Each control is checked for null, so the method also works when those controls do
            // not exist yet.
            if (cmbHistory != null) RefreshHistory(current == null ? "" : current.Id);
            if (current != null && txtCompetitionName != null) LoadCurrentToControls();
            else
            {
                if (gridParticipants != null) gridParticipants.Rows.Clear();
                if (gridRanking != null) gridRanking.Rows.Clear();
                if (lblSummary != null) lblSummary.Text = "";
            }
            UpdateStatus("Aktuellen autoritativen Serverstand nach Generationskonflikt übernommen");
        }

        /// <summary>
        /// Returns text to append to an error message for a failed operation. A generation conflict
        /// reloads the server state, while any other failure restores the pre-operation snapshot
        /// and saves it. The method throws only when that restore cannot be saved.
        /// </summary>
        private string RecoverFailedDataMutation(AppData snapshot, Exception failure, string operation)
        {
            string preferredCompetitionId = current == null ? "" : current.Id;
            // A conflict is checked first, because saving the old snapshot over a newer server
            // state would also fail the generation check.
            if (IsW6100GenerationConflict(failure))
            {
                ReloadAuthoritativeStateAfterGenerationConflict(preferredCompetitionId);
                return "\r\n\r\nDer aktuelle autoritative Serverstand wurde neu geladen. Der alte " + operation + "-Snapshot wurde nicht gespeichert.";
            }

            // Without a snapshot, nothing can be restored, and an empty suffix is returned.
            if (snapshot == null) return "";
            data = snapshot;
            try
            {
                // On a server conflict, SaveData itself reloads and throws
                // W6100GenerationConflictException, which the check below recognizes.
                SaveData();
                return "\r\n\r\nAlle bereits begonnenen Änderungen wurden vollständig zurückgesetzt.";
            }
            catch (Exception rollbackEx)
            {
                if (IsW6100GenerationConflict(rollbackEx))
                {
                    ReloadAuthoritativeStateAfterGenerationConflict(preferredCompetitionId);
                    return "\r\n\r\nWährend der Rücksetzung wurde ein neuerer Serverstand erkannt und übernommen. Der alte " + operation + "-Snapshot wurde nicht gespeichert.";
                }
                // A failed restore that is not a conflict locks writes and keeps the reason in
                // dataLoadFailure for later display.
                dataWriteBlocked = true;
                dataLoadFailure = operation + "-Rücksetzung konnte nicht sicher gespeichert werden: " + rollbackEx.Message;
                throw new InvalidOperationException(dataLoadFailure, rollbackEx);
            }
        }


        /// <summary>
        /// Captures the typed texts first, rebuilds all three club lists, then writes the texts
        /// back. The loading flag is saved and restored, so a nested call does not clear an outer
        /// caller's flag.
        /// </summary>
        private void RefreshClubCombos()
        {
            bool oldLoading = isLoadingControls;
            isLoadingControls = true;
            try
            {
                string host = cmbHostClub == null ? "" : cmbHostClub.Text;
                string guest = cmbGuestClub == null ? "" : cmbGuestClub.Text;
                string participant = cmbParticipantClub == null ? "" : cmbParticipantClub.Text;

                List<string> values = new List<string>(data.Clubs ?? new List<string>());
                if (data.Organizations != null)
                    values.AddRange(data.Organizations.Where(x =>
                    {
                        // Inactive organizations are dropped, and so is any type containing
                        // "Bund", "Landes", "Region", "Bezirk" or "Kreis", e.g. "Landesverband".
                        if (x == null || !x.Active) return false;
                        string type = x.OrganizationType ?? "";
                        return type.IndexOf("Bund", StringComparison.OrdinalIgnoreCase) < 0 &&
                               type.IndexOf("Landes", StringComparison.OrdinalIgnoreCase) < 0 &&
                               type.IndexOf("Region", StringComparison.OrdinalIgnoreCase) < 0 &&
                               type.IndexOf("Bezirk", StringComparison.OrdinalIgnoreCase) < 0 &&
                               type.IndexOf("Kreis", StringComparison.OrdinalIgnoreCase) < 0;
                    }).Select(x => x.Name));
                // The current competition's host and guest clubs are added, so its own values stay
                // selectable even when they are missing from the club lists.
                if (current != null)
                {
                    if (!string.IsNullOrWhiteSpace(current.HostClub)) values.Add(current.HostClub);
                    foreach (string guestClub in GetCurrentGuestClubs())
                        if (!string.IsNullOrWhiteSpace(guestClub))
                            values.Add(guestClub);
                }
                // Blanks are removed and names are trimmed, deduplicated ignoring case (the first
                // spelling wins) and then sorted by current culture.
                values = values
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Select(x => x.Trim())
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(x => x, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();

                foreach (ComboBox combo in new ComboBox[] { cmbHostClub, cmbGuestClub, cmbParticipantClub })
                {
                    if (combo == null) continue;
                    combo.Items.Clear();
                    foreach (string value in values)
                        combo.Items.Add(value);
                }

                // A non-editable host club always shows FixedHostClub, whatever was typed before.
                if (cmbHostClub != null) cmbHostClub.Text = HostClubEditable ? host : FixedHostClub;
                if (cmbGuestClub != null) cmbGuestClub.Text = guest;
                if (cmbParticipantClub != null) cmbParticipantClub.Text = participant;
                UpdateGuestClubSummary();
            }
            finally
            {
                isLoadingControls = oldLoading;
            }
        }

        private void RefreshHistory()
        {
            RefreshHistory(current == null ? "" : current.Id);
        }

        /// <summary>
        /// Index 0 is a placeholder entry, so competitions start at index 1. When the ID is blank
        /// or not found, the placeholder stays selected.
        /// </summary>
        private void RefreshHistory(string selectedCompetitionId)
        {
            if (cmbHistory == null) return;
            // The handler is detached while the list is rebuilt and reselected, so setting
            // SelectedIndex does not load a competition or prompt about unsaved changes.
            cmbHistory.SelectedIndexChanged -= HistoryChanged;
            cmbHistory.BeginUpdate();
            try
            {
                cmbHistory.Items.Clear();
                cmbHistory.Items.Add("– gespeicherten Wettkampf wählen –");
                // Competitions are listed newest first by Date, in the same order
                // ReloadAuthoritativeStateAfterGenerationConflict uses for its fallback.
                foreach (CompetitionRecord competition in data.Competitions.OrderByDescending(x => x.Date))
                    cmbHistory.Items.Add(competition);

                int selectedIndex = 0;
                if (!string.IsNullOrWhiteSpace(selectedCompetitionId))
                {
                    for (int i = 1; i < cmbHistory.Items.Count; i++)
                    {
                        CompetitionRecord record = cmbHistory.Items[i] as CompetitionRecord;
                        if (record != null && string.Equals(record.Id, selectedCompetitionId, StringComparison.Ordinal))
                        {
                            selectedIndex = i;
                            break;
                        }
                    }
                }
                cmbHistory.SelectedIndex = selectedIndex;
                CompetitionRecord selected = cmbHistory.SelectedItem as CompetitionRecord;
                selectedCompetitionIdForDelete = selected == null ? "" : selected.Id;
            }
            finally
            {
                cmbHistory.EndUpdate();
                cmbHistory.SelectedIndexChanged += HistoryChanged;
            }
            // Each rebuild unticks the delete confirmation, so a deletion cannot carry over to a
            // different selection.
            if (chkDeleteCompetition != null) chkDeleteCompetition.Checked = false;
            UpdateCompetitionDeleteUi();
            RefreshClubCombos();
        }

        private void HistoryChanged(object sender, EventArgs e)
        {
            CompetitionRecord selected = cmbHistory == null ? null : cmbHistory.SelectedItem as CompetitionRecord;
            selectedCompetitionIdForDelete = selected == null ? "" : selected.Id;
            UpdateCompetitionDeleteUi();
            if (selected == null) return;

            // The combo item may be an instance from an earlier data object, so the record is
            // looked up by ID in the current data; a missing record causes a rebuild.
            CompetitionRecord refreshed = data.Competitions.FirstOrDefault(x => x != null && x.Id == selected.Id);
            if (refreshed == null)
            {
                selectedCompetitionIdForDelete = "";
                RefreshHistory(current == null ? "" : current.Id);
                return;
            }

            if (dirtyTrackingEnabled && hasUnsavedChanges)
            {
                if (W500Localization.ShowMessage(
                    "Ungespeicherte Änderungen verwerfen und den ausgewählten Wettkampf laden?",
                    "Ungespeicherte Änderungen",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    // Declining the prompt reselects the current competition; the rebuild detaches
                    // this handler, so it does not fire again.
                    RefreshHistory(current == null ? "" : current.Id);
                    return;
                }
            }

            current = refreshed;
            LoadCurrentToControls();
            selectedCompetitionIdForDelete = current.Id;
            UpdateCompetitionDeleteUi();
        }

        /// <summary>
        /// Deleting takes two steps: the checkbox is enabled only for an existing selection, and
        /// the delete button appears only once it is ticked. Read-only mode disables both controls.
        /// </summary>
        private void UpdateCompetitionDeleteUi()
        {
            if (cmbHistory == null || chkDeleteCompetition == null || btnDeleteCompetition == null) return;
            CompetitionRecord selected = cmbHistory.SelectedItem as CompetitionRecord;
            if (selected != null) selectedCompetitionIdForDelete = selected.Id;
            bool selectionExists = !string.IsNullOrWhiteSpace(selectedCompetitionIdForDelete) &&
                                   data.Competitions.Any(x => x != null && x.Id == selectedCompetitionIdForDelete);
            // A vanished selection unticks the checkbox, so the button cannot remain visible for a
            // competition that no longer exists.
            if (!selectionExists && chkDeleteCompetition.Checked)
                chkDeleteCompetition.Checked = false;
            chkDeleteCompetition.Enabled = selectionExists && !readOnlyMode;
            btnDeleteCompetition.Visible = selectionExists && chkDeleteCompetition.Checked;
            btnDeleteCompetition.Enabled = btnDeleteCompetition.Visible && !readOnlyMode;
        }

    }
}
