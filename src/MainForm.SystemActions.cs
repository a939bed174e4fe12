/*
 * Carries out the main window's system actions. These cover deleting the demo records, resetting
 * all data, starting the uninstaller, looking for newer update packages in a local folder, polling
 * for data changed by other network users, handling the close request, and building the
 * administration menu hubs. Both destructive actions follow one sequence: confirm with the user,
 * take exclusive maintenance from W6100MultiUser, load the authoritative data together with its
 * generation, write a verified emergency snapshot, save the changed data against that generation,
 * and then complete maintenance. A finally block cancels maintenance whenever completion was not
 * reached. After each successful save or sync, the form adopts the stored data, normalizes it,
 * records the known generation in w6100LoadedGeneration and refreshes its views. The update check
 * turns package contents, file names or file version resources into internal Version values and
 * keeps only those newer than a fixed internal version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.Xml.Linq;
namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Removes only the records that W1713DemoData recognizes from the authoritative store,
        /// then puts the editor back in a consistent state. The open competition is kept when it
        /// survives the removal and replaced by a new one when it was demo data.
        /// </summary>
        private void DeleteK2DemoData()
        {
            // Read-only mode stops here, before any dialog or lock.
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            // This check reads the in-memory data, while the removal itself later runs on freshly
            // loaded authoritative data.
            if (!W1713DemoData.Exists(data))
            {
                W500Localization.ShowMessage("Es sind keine K2-Demodaten vorhanden.",
                    "K2-Demodaten", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Button2 makes "No" the default, so pressing Enter does not start the deletion.
            var result = W500Localization.ShowMessage(
                "Ausschließlich Datensätze mit der festen Demo-Kennzeichnung werden gelöscht. " +
                "Echte Vereine, Schützen, Wettkämpfe und Ergebnisse bleiben unverändert.\r\n\r\n" +
                "K2-Demodaten jetzt löschen?",
                "Nur K2-Demodaten löschen", MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            if (result != DialogResult.Yes) return;
            string blockReason;
            // The lock must be held before loading so that no other user saves in between. If it
            // is refused, blockReason is shown and nothing is loaded or changed.
            if (!W6100MultiUser.TryBeginExclusiveMaintenance("K2-Demodaten löschen", out blockReason))
            {
                W500Localization.ShowMessage(blockReason, "Demodaten gesperrt", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Becomes true only after CompleteExclusiveMaintenance, so the finally block cancels
            // the lock after any earlier exception from loading, snapshot, removal or save.
            bool maintenanceFinished = false;
            try
            {
                // Captured before data is replaced: whether the open competition belongs to the
                // demo group (compared case-insensitively), plus its id, its object reference and
                // the unsaved flag. All of these are needed to restore the editor afterwards.
                bool currentIsDemo = current != null && current.IsDemo &&
                    string.Equals(current.DemoGroupId, "W-DEMO-K2-4X6-V1", StringComparison.OrdinalIgnoreCase);
                string currentId = current == null ? "" : current.Id;
                CompetitionRecord restoreCurrent = current;
                bool keepUnsaved = hasUnsavedChanges;
                long expectedGeneration;
                // Reads the stored data instead of the in-memory copy and returns the generation
                // that the save below must match.
                AppData latest = W6100MultiUser.LoadAuthoritativeData(out expectedGeneration);
                // The emergency snapshot goes into "Datenrettung" under the data directory before
                // anything changes. If it throws, the catch reports the error and no save happens.
                W6100DataSafety.CreateVerifiedMergedSnapshot(latest,
                    Path.Combine(dataDirectory, "Datenrettung"), "NOTFALL-VOR-DEMODATEN-LOESCHUNG");
                // Removal works on a transaction clone, so latest stays untouched if removal or
                // save fails.
                AppData working = W6100MultiUser.CloneForTransaction(latest);
                W1713DemoDataResult deletion = W1713DemoData.Remove(working);
                // Saving against expectedGeneration ties the write to the state that was loaded.
                // The returned stored object is what the form adopts.
                AppData stored = W6100MultiUser.SaveAuthoritativeData(working, expectedGeneration);
                W6100MultiUser.CompleteExclusiveMaintenance(stored);
                // Set directly after completion so the finally block does not cancel a maintenance
                // that has already finished.
                maintenanceFinished = true;
                data = stored;
                NormalizeLoadedData(data);
                // Recording the new generation keeps the sync timer from treating this form's own
                // save as newer data from elsewhere.
                w6100LoadedGeneration = W6100MultiUser.KnownGeneration;
                // The open demo competition no longer exists in the store, so the editor selection
                // and unsaved flag are cleared before a new competition is started.
                if (currentIsDemo)
                {
                    current = null; selectedParticipantId = null; hasUnsavedChanges = false;
                    NewCompetition(false);
                }
                else
                {
                    // Looks up the same id in the reloaded data. If the id is blank or not found,
                    // the previous object is kept as a fallback. For example, with id "abc"
                    // present, current becomes the reloaded instance.
                    current = (string.IsNullOrWhiteSpace(currentId) ? null :
                        data.Competitions.FirstOrDefault(x => x != null && x.Id == currentId)) ?? restoreCurrent;
                    // The unsaved flag survives only when current is still the very object from
                    // before, which means the fallback was used. A reloaded instance carries the
                    // stored state, so its flag becomes false.
                    hasUnsavedChanges = keepUnsaved && ReferenceEquals(current, restoreCurrent);
                }
                // Passing the current id keeps that competition selected in the rebuilt history
                // list.
                RefreshHistory(current == null ? "" : current.Id);
                RefreshClubCombos();
                W500Localization.ShowMessage(
                    "Die K2-Demodaten wurden getrennt gelöscht.\r\n\r\n" +
                    "Vereine: " + deletion.Clubs + "\r\n" +
                    "Schützen: " + deletion.Members + "\r\n" +
                    "K2-Wettkämpfe: " + deletion.Competitions + "\r\n" +
                    "Startmeldungen: " + deletion.Starts + "\r\n\r\n" +
                    "Echte Daten wurden nicht verändert.",
                    "K2-Demodaten gelöscht", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Any failure, including a refused generation on save, is shown with its message,
                // and the finally block releases maintenance.
                W500Localization.ShowMessage("Die K2-Demodaten konnten nicht gelöscht werden.\r\n\r\n" + ex.Message,
                    "Demodatenfehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (!maintenanceFinished) W6100MultiUser.CancelExclusiveMaintenance();
            }
        }
        /// <summary>
        /// Starts the uninstall script W-Entfernen.cmd from the product root after a warning. Any
        /// exception while checking or starting it is reported instead of being thrown.
        /// </summary>
        private void StartUninstall()
        {
            try
            {
                string uninstaller = Path.Combine(W1703DataSeparation.ProductRoot, "W-Entfernen.cmd");
                if (!File.Exists(uninstaller))
                {
                    W500Localization.ShowMessage("Die Deinstallationsdatei wurde nicht gefunden.\n\n" + uninstaller,
                        "W deinstallieren", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                string text =
                    "Vor der Deinstallation empfiehlt sich eine aktuelle Datensicherung.\n\n" +
                    "Der Deinstaller entfernt ausschließlich diese Programminstallation. Der gemeinsam verwendete Datenordner und alle darin gespeicherten Daten bleiben vollständig erhalten.\n\nDeinstallation jetzt öffnen?";
                // "No" is the default button, and anything other than Yes ends the method without
                // starting anything.
                if (W500Localization.ShowMessage(text, "W deinstallieren",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                    return;
                // UseShellExecute lets the shell run the .cmd file. Its working directory is the
                // application's base directory, not the product root.
                Process.Start(new ProcessStartInfo(uninstaller)
                {
                    UseShellExecute = true,
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
                });
            }
            catch (Exception ex)
            {
                W500Localization.ShowMessage("Die Deinstallation konnte nicht gestartet werden.\n\n" + ex.Message,
                    "W deinstallieren", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Replaces the whole store with an empty AppData after a typed safety confirmation, an
        /// exclusive maintenance lock and an emergency snapshot of the authoritative data.
        /// </summary>
        private void ResetAllData()
        {
            if (readOnlyMode) { ShowExpiredNotice(); return; }
            // The record counts shown in the confirmation come from the in-memory data, not from
            // the store that is reset later.
            string scope = "Wettkämpfe: " + data.Competitions.Count +
                ", Schützen: " + data.Members.Count +
                ", Starts: " + data.StartRegistrations.Count +
                ", Organisationen: " + data.Organizations.Count +
                ", Mitgliedschaften: " + data.Memberships.Count +
                ", freie Disziplinen: " + data.CustomDisciplines.Count;
            // A false result from the safety dialog ends the method before any lock is requested.
            if (!W343DeletionSafety.Confirm(this, "Gesamten Datenbestand endgültig löschen",
                "Alle Daten dieser W-Installation", scope)) return;
            string blockReason;
            if (!W6100MultiUser.TryBeginExclusiveMaintenance("Komplettreset", out blockReason))
            {
                W500Localization.ShowMessage(blockReason, "Zurücksetzen gesperrt", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            bool maintenanceFinished = false;
            try
            {
                long expectedGeneration;
                // The snapshot is taken from freshly loaded authoritative data. The returned path
                // is shown in the final message, and a blank path is reported as "nicht
                // erforderlich".
                string emergencyFile = W6100DataSafety.CreateVerifiedMergedSnapshot(W6100MultiUser.LoadAuthoritativeData(out expectedGeneration),
                    Path.Combine(dataDirectory, "Datenrettung"), "NOTFALL-VOR-KOMPLETTRESET");
                var empty = new AppData();
                // Unlike a plain new AppData, the reset store has K2DemoDataProvisioned set to
                // true.
                empty.Settings.K2DemoDataProvisioned = true;
                // Normalizing before the save makes the stored empty data match the shape that a
                // later load would produce.
                NormalizeLoadedData(empty);
                AppData stored = W6100MultiUser.SaveAuthoritativeData(empty, expectedGeneration);
                W6100MultiUser.CompleteExclusiveMaintenance(stored);
                maintenanceFinished = true;
                data = stored;
                NormalizeLoadedData(data);
                // No competition or participant survives a reset, so the editor selection is
                // cleared before the views are rebuilt.
                current = null; selectedParticipantId = null;
                w6100LoadedGeneration = W6100MultiUser.KnownGeneration;
                hasUnsavedChanges = false;
                // Order matters: the history list is rebuilt first, then a fresh competition is
                // created, then that competition is loaded into the controls.
                RefreshHistory();
                NewCompetition();
                LoadCurrentToControls();
                W500Localization.ShowMessage("Der gesamte Datenbestand wurde zurückgesetzt.\n\nAutomatische Notfallsicherung des vorherigen Standes:\n" + (string.IsNullOrWhiteSpace(emergencyFile) ? "nicht erforderlich" : emergencyFile),
                    "Datenbestand zurückgesetzt", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                W500Localization.ShowMessage("Der Datenbestand konnte nicht zurückgesetzt werden.\n\n" + ex.Message,
                    "Zurücksetzen fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (!maintenanceFinished) W6100MultiUser.CancelExclusiveMaintenance();
            }
        }
        /// <summary>
        /// Forwards to ImportMobileSmx with all three arguments set to null.
        /// </summary>
        private void ShowMobileImportPreparation()
        {
            ImportMobileSmx(null, null, null);
        }

        /// <summary>
        /// Version leaves build and revision at -1 when they are missing from the parsed text. This
        /// helper sets them to 0 so that, for example, 7.10.2600 becomes 7.10.2600.0 and compares
        /// as equal to the four-part form rather than lower. Null input returns null.
        /// </summary>
        private static Version NormalizeLocalUpdateVersion(Version value)
        {
            if (value == null) return null;
            int build = value.Build < 0 ? 0 : value.Build;
            int revision = value.Revision < 0 ? 0 : value.Revision;
            return new Version(value.Major, value.Minor, build, revision);
        }

        /// <summary>
        /// Combines the major number of the current internal version with the minor, build and
        /// revision of a visible version, turning missing parts into 0. For example, visible 2.1.5
        /// with internal 7.10.2533.0 gives 7.1.5.0. Returns null if either input is null.
        /// </summary>
        private static Version MapVisibleUpdateToInternal(Version visibleVersion, Version currentInternalVersion)
        {
            if (visibleVersion == null || currentInternalVersion == null) return null;
            int build = visibleVersion.Build < 0 ? 0 : visibleVersion.Build;
            int revision = visibleVersion.Revision < 0 ? 0 : visibleVersion.Revision;
            return new Version(currentInternalVersion.Major, visibleVersion.Minor, build, revision);
        }

        /// <summary>
        /// Derives an internal version from an update file name by trying three patterns in order,
        /// where the first one that yields a version wins. Returns false and leaves
        /// normalizedVersion null when none fits.
        /// </summary>
        private static bool TryParseLocalUpdateVersionName(string fileName, Version currentInternalVersion, out Version normalizedVersion)
        {
            normalizedVersion = null;
            if (string.IsNullOrWhiteSpace(fileName) || currentInternalVersion == null) return false;

            // Major number 2 is the one accepted for visible versions in the second and third
            // patterns.
            var programVersion = new Version("2.0.0.1");

            // The first pattern is a release name with an ID. For example,
            // "SSV-W-2.0.1-R2-ID2600.exe" yields build 2600, which becomes the current internal
            // major.minor.2600.0, here 7.10.2600.0. Because IgnoreCase applies to the class, the
            // text must start the name or follow a character that is not a letter or digit, and
            // the ID must be followed by a non-digit or the end.
            var releaseString = Regex.Match(
                fileName,
                @"(?:^|[^A-Z0-9])SSV-W-\d+\.\d+\.\d+-R\d+-ID(\d+)(?:[^0-9]|$)",
                RegexOptions.IgnoreCase);
            if (releaseString.Success)
            {
                int internalBuild;
                // An ID of 0, or one too large for int, falls through to the next pattern.
                if (int.TryParse(releaseString.Groups[1].Value, out internalBuild) && internalBuild > 0)
                {
                    normalizedVersion = new Version(
                        currentInternalVersion.Major,
                        currentInternalVersion.Minor,
                        internalBuild,
                        0);
                    return true;
                }
            }

            // The second pattern is INTERN, BUILD or UPDATE followed by an optional separator and
            // a three- or four-part version. It is not anchored, so these words also match inside
            // longer words.
            var internalUpdate = Regex.Match(
                fileName,
                @"(?:INTERN|BUILD|UPDATE)[-_ ]?(\d+\.\d+\.\d+(?:\.\d+)?)",
                RegexOptions.IgnoreCase);
            Version candidate;
            if (internalUpdate.Success && Version.TryParse(internalUpdate.Groups[1].Value, out candidate))
            {
                // A candidate with the internal major number counts as an internal version. For
                // example, "BUILD-7.10.2600" gives 7.10.2600.0.
                if (candidate.Major == currentInternalVersion.Major)
                {
                    normalizedVersion = NormalizeLocalUpdateVersion(candidate);
                    return true;
                }

                // A candidate with the visible major number 2 is mapped onto the internal major
                // instead.
                if (candidate.Major == programVersion.Major)
                {
                    normalizedVersion = MapVisibleUpdateToInternal(
                        candidate,
                        currentInternalVersion);
                    return true;
                }
            }

            // The third pattern, W followed by a version, is tried only when the second pattern
            // did not match or gave another major number. Only major number 2 is accepted here.
            var visibleUpdate = Regex.Match(
                fileName,
                @"(?:^|[^A-Z0-9])W[-_ ]?(\d+\.\d+\.\d+(?:\.\d+)?)",
                RegexOptions.IgnoreCase);
            if (!visibleUpdate.Success ||
                !Version.TryParse(visibleUpdate.Groups[1].Value, out candidate) ||
                candidate.Major != programVersion.Major)
                return false;

            normalizedVersion = MapVisibleUpdateToInternal(candidate, currentInternalVersion);
            // Both arguments are non-null at this point, so the mapping returns a version and the
            // method reports success.
            return normalizedVersion != null;
        }

        /// <summary>
        /// Offers the download chooser first, then scans the local update folder for .zip and .exe
        /// packages newer than the fixed internal version. It offers a backup and shows the newest
        /// package in Explorer, without installing anything itself.
        /// </summary>
        private void CheckForUpdates()
        {
            string currentVisibleVersion = "SSV-W-2.0.0-R1-ID2533";
            // If the chooser returns false, the local folder scan is skipped entirely.
            if (!W2300ProgramDownload.ChooseLocal(this, currentVisibleVersion, true))
                return;

            try
            {
                // The default folder is a per-club subfolder under "Updates" in the data
                // directory. A non-blank Settings.UpdateFolder replaces it.
                string defaultUpdateFolder = Path.Combine(dataDirectory, "Updates", "verein-" + SoftwareClubId);
                string updateFolder = data.Settings != null && !string.IsNullOrWhiteSpace(data.Settings.UpdateFolder)
                    ? data.Settings.UpdateFolder
                    : defaultUpdateFolder;
                // Creating the folder first keeps GetFiles from throwing on a first run. The call
                // does nothing when the folder already exists.
                Directory.CreateDirectory(updateFolder);

                Version currentInternal;
                // Exceptions thrown here or below are all shown by the catch at the end.
                if (!Version.TryParse("7.10.2533.0", out currentInternal))
                {
                    throw new InvalidDataException("Der interne Updatestand konnte nicht ausgelesen werden: 7.10.2533.0");
                }

                // Only files directly in the folder are considered, and extensions are compared
                // case-insensitively.
                var packages = Directory.GetFiles(updateFolder, "*", SearchOption.TopDirectoryOnly)
                    .Where(path =>
                        Path.GetExtension(path).Equals(".zip", StringComparison.OrdinalIgnoreCase) ||
                        Path.GetExtension(path).Equals(".exe", StringComparison.OrdinalIgnoreCase))
                    .ToList();

                var available = new List<Tuple<Version, string>>();
                foreach (string path in packages)
                {
                    string fileName = Path.GetFileName(path);
                    Version version = null;
                    // Zip packages are read by TryReadW1101PackageVersion, while exe files are
                    // parsed from their name. A zip whose version cannot be read is skipped.
                    bool parsed = Path.GetExtension(path).Equals(".zip", StringComparison.OrdinalIgnoreCase)
                        ? TryReadW1101PackageVersion(path, out version)
                        : TryParseLocalUpdateVersionName(fileName, currentInternal, out version);
                    // For an exe whose name fits no pattern, the FileVersion resource is the
                    // fallback. A missing or unparsable resource also leaves the file out.
                    if (!parsed && Path.GetExtension(path).Equals(".exe", StringComparison.OrdinalIgnoreCase))
                        parsed = Version.TryParse(FileVersionInfo.GetVersionInfo(path).FileVersion, out version);
                    // Only strictly greater versions are kept, so a package equal to the current
                    // internal version is not offered.
                    if (parsed && version.CompareTo(currentInternal) > 0)
                        available.Add(Tuple.Create(version, path));
                }

                // When nothing newer is found, the user may open the folder in Explorer. "No" is
                // the default.
                if (available.Count == 0)
                {
                    if (W500Localization.ShowMessage(
                        "Im lokalen Updateordner wurde kein neuerer interner Updatestand gefunden.\n\nSichtbare Version: " + currentVisibleVersion + "\nInterner Updatestand: " + currentInternal + "\nUpdateordner:\n" + updateFolder + "\n\nUpdateordner jetzt öffnen?",
                        "Keine neuere Version gefunden", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                    {
                        Process.Start("explorer.exe", "\"" + updateFolder + "\"");
                    }
                    return;
                }

                // The highest version wins. Among equal versions, the one that GetFiles listed
                // first is kept, because the ordering is stable.
                var newest = available.OrderByDescending(x => x.Item1).First();
                string question = "Ein neuerer interner Updatestand wurde gefunden:\n\nInterner Stand " + newest.Item1 + "\n" + newest.Item2 + "\n\nVor einer Installation zuerst eine Datensicherung erstellen und anschließend den Updateordner öffnen?";
                var answer = W500Localization.ShowMessage(question, "Update gefunden", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                if (answer == DialogResult.Yes)
                {
                    // The backup runs before Explorer opens with the package file selected.
                    BackupData();
                    Process.Start("explorer.exe", "/select,\"" + newest.Item2 + "\"");
                }
            }
            catch (Exception ex)
            {
                W500Localization.ShowMessage("Die lokale Updateprüfung konnte nicht ausgeführt werden.\n\n" + ex.Message, "Updateprüfung",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds the info dialog from localized fixed text plus VersionText and
        /// InternalUpdateVersion, which are inserted without translation.
        /// </summary>
        private void ShowDevelopmentInfo()
        {
            W500Localization.ShowMessage(
                W500Localization.ProgramText("Schießsport-Manager Wettkampf\n\n") +
                VersionText + W500Localization.ProgramText("\nInterne Build-ID: ") + InternalUpdateVersion + "\n\n" +
                W500Localization.ProgramText(EditionText) + ".\n\n" + W500Localization.ProgramText("W-11 lädt Handbücher, Flyer und weitere PDFs extern aus dem Sprachordner der gewählten Programmsprache.")
                + "\n\n" + W500Localization.ProgramText("Rückmeldungen und Verbesserungsvorschläge:") + "\nB-Software | software-hersteller.example" + "\nkontakt@software-hersteller.example\n+49 000 0000000\n\n" + W500Localization.ProgramText(CopyrightText),
                W500Localization.ProgramText("Info") + " - " + VersionText,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// Explains read-only mode after expiry. A line about a clock set back is prepended only
        /// when licenseState exists and reports a rollback.
        /// </summary>
        private void ShowExpiredNotice()
        {
            W500Localization.ShowMessage(
                (licenseState != null && licenseState.ClockRollbackDetected ? "Die Systemzeit wurde gegenüber dem letzten Start zurückgestellt.\n\n" : "") +
                "Die freigeschaltete Bearbeitungszeit ist abgelaufen.\n\n" +
                "Alle vorhandenen Daten bleiben vollständig erhalten und können weiterhin angesehen, gedruckt, als CSV exportiert und gesichert werden.\n\n" +
                "Durch ein Upgrade auf die Vollversion wird die Bearbeitung wieder freigeschaltet. Die vorhandene Datenbank wird dabei unverändert übernommen.\n\n" +
                "Kontakt: Fenridor - Software\nkontakt@software-hersteller.example oder alternativ per WhatsApp",
                "Bearbeitungszeit abgelaufen – Daten bleiben erhalten",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        private void UpdateStatus(string text)
        {
            currentStatusText = string.IsNullOrWhiteSpace(text) ? CopyrightText : text;
            if (lblStatus != null)
            {
                lblStatus.Text = dataWriteBlocked
                    ? VersionText + " · " + W500Localization.ProgramText("SCHREIBSPERRE") + " – " + W500Localization.ProgramText(currentStatusText)
                    : VersionText + " · " + W500Localization.ProgramText(currentStatusText);
                W500Localization.SetToolTip(fieldToolTip, lblStatus,
                    W500Localization.ProgramText(currentStatusText) + " · " + W500Localization.T("Daten") + ": " + dataFile);
                // This second SetToolTip replaces the one above, so while writing is blocked with
                // a known load failure, the tooltip shows only that failure.
                if (dataWriteBlocked && !string.IsNullOrWhiteSpace(dataLoadFailure))
                {
                    W500Localization.SetToolTip(fieldToolTip, lblStatus,
                        "SCHREIBSPERRE: " + dataLoadFailure);
                }
            }
        }

        /// <summary>
        /// Starts a single 2.5-second WinForms timer whose ticks run on the UI thread. Each tick
        /// updates license and network UI, then adopts newer shared data when the form has no local
        /// edits. Repeated calls do nothing once the timer exists.
        /// </summary>
        private void StartW6100Synchronization()
        {
            if (w6100SyncTimer != null) return;
            // The baseline generation makes the first tick look only for data saved after this
            // point.
            w6100LoadedGeneration = W6100MultiUser.KnownGeneration;
            w6100SyncTimer = new Timer { Interval = 2500 };
            w6100SyncTimer.Tick += delegate
            {
                // The pause state is captured before evaluation so that a change can trigger one
                // license UI update below.
                bool pauseBeforeEvaluation = w1101InputsPaused;
                bool healthyBeforeEvaluation = W6100MultiUser.ClientConnectionHealthy;
                // The license is re-evaluated when the client connection changes from unhealthy to
                // healthy, or when at least one minute has passed since the last evaluation.
                if ((healthyBeforeEvaluation && !w1101LastClientHealthy) || DateTime.UtcNow - w1101LastLicenseEvaluation >= TimeSpan.FromMinutes(1))
                {
                    EvaluateLicense();
                    w1101LastLicenseEvaluation = DateTime.UtcNow;
                }
                w1101LastClientHealthy = healthyBeforeEvaluation;
                UpdateW1101InputPause();
                if (pauseBeforeEvaluation != w1101InputsPaused) ApplyLicenseStateToUi();
                ApplyNetworkRoleToUi();
                // Since && binds tighter than ||, this returns when the instance is neither client
                // nor server, or when read-only mode, unsaved changes or a participant draft would
                // be overwritten by a reload.
                if (!W6100MultiUser.IsClient && !W6100MultiUser.IsServer ||
                    readOnlyMode || hasUnsavedChanges || W1805HasParticipantDraft())
                    return;

                AppData loaded;
                // While writing is blocked, the full authoritative data is loaded on every tick,
                // and any exception just waits for the next tick. Otherwise only data newer than
                // the loaded generation is taken.
                if (dataWriteBlocked)
                {
                    try { loaded = W6100MultiUser.LoadAuthoritativeData(); }
                    catch { return; }
                }
                else if (!W6100MultiUser.TryGetNewerData(w6100LoadedGeneration, out loaded) || loaded == null)
                {
                    return;
                }
                // The ids are captured before data is replaced, because current still points into
                // the old data.
                string competitionId = current == null ? "" : current.Id;
                string participantId = selectedParticipantId ?? "";
                NormalizeLoadedData(loaded);
                data = loaded;
                // A successful load lifts the write block and clears the stored failure text.
                dataWriteBlocked = false;
                dataLoadFailure = "";
                // The open competition is re-bound by id and becomes null if it no longer exists.
                // No fallback to the old object is used here.
                current = string.IsNullOrWhiteSpace(competitionId) ? null :
                    data.Competitions.FirstOrDefault(x => x != null && x.Id == competitionId);
                w6100LoadedGeneration = W6100MultiUser.KnownGeneration;
                RefreshHistory(competitionId);
                RefreshParticipantViews();
                // The selected participant is reloaded into the input fields only if it still
                // exists in the re-bound competition.
                if (current != null && !string.IsNullOrWhiteSpace(participantId))
                {
                    ParticipantResult participant = current.Participants.FirstOrDefault(x => x != null && x.Id == participantId);
                    if (participant != null) W1805LoadParticipantToFields(participant);
                }
                UpdateStatus("Aktuellen Datenstand vom Server übernommen");
                ApplyNetworkRoleToUi();
            };
            w6100SyncTimer.Start();
        }

        /// <summary>
        /// A close request can end in three ways: it is turned into hiding the form, it is
        /// cancelled by the user or a failed save, or the form really closes and releases its timer
        /// and lock.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // A requested back navigation hides the form instead of closing it. The flag is reset
            // so the next close is handled normally.
            if (dashboardBackNavigationRequested)
            {
                dashboardBackNavigationRequested = false;
                e.Cancel = true;
                DialogResult = DialogResult.Cancel;
                Hide();
                base.OnFormClosing(e);
                return;
            }
            // A reusable instance only hides when the user closes it. Other close reasons fall
            // through to the normal checks.
            if (dashboardReusableInstance && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                DialogResult = DialogResult.Cancel;
                Hide();
                base.OnFormClosing(e);
                return;
            }
            // An open participant draft must be confirmed first, and a negative answer keeps the
            // form open.
            if (!readOnlyMode && !W1805ConfirmParticipantDraft("Programm beenden"))
            {
                e.Cancel = true;
                return;
            }
            if (!readOnlyMode && hasUnsavedChanges)
            {
                // Yes saves silently before closing, No closes without saving, and Cancel keeps
                // the form open.
                var answer = W500Localization.ShowMessage("Ungespeicherte Änderungen vor dem Beenden als Entwurf sichern?",
                    "Programm beenden", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (answer == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                if (answer == DialogResult.Yes)
                {
                    try { PersistCurrentSilently(); }
                    catch (Exception ex)
                    {
                        W500Localization.ShowMessage("Speichern fehlgeschlagen:\n\n" + ex.Message, "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // A failed save keeps the form open so no changes are lost.
                        e.Cancel = true;
                        return;
                    }
                }
            }
            // Cleanup runs only when the close goes ahead: the sync timer is stopped and disposed,
            // and the lock on the selected participant is released.
            if (!e.Cancel)
            {
                if (w6100SyncTimer != null)
                {
                    w6100SyncTimer.Stop();
                    w6100SyncTimer.Dispose();
                    w6100SyncTimer = null;
                }
                if (current != null && !string.IsNullOrWhiteSpace(selectedParticipantId))
                    W6100MultiUser.ReleaseParticipantLock(current.Id, selectedParticipantId);
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Each hub method passes a title and pairs of menu label and click handler to
        /// ShowW1805Hub. This top hub opens the four sub-hubs below.
        /// </summary>
        private void ShowW2530AdministrationHub()
        {
            ShowW1805Hub("9.0 Verwaltung", new Tuple<string, EventHandler>[]
            {
                Tuple.Create<string, EventHandler>("2.2.1 Darstellung, Sprache und Bedienung",
                    delegate (object sender, EventArgs e) { ShowW2530Appearance(); }),
                Tuple.Create<string, EventHandler>("2.2.2 Daten, Sicherung und Austausch",
                    delegate (object sender, EventArgs e) { ShowW2530Data(); }),
                Tuple.Create<string, EventHandler>("2.2.3 Vereine, Logos und Kommunikation",
                    delegate (object sender, EventArgs e) { ShowW2530Clubs(); }),
                Tuple.Create<string, EventHandler>("2.2.4 System, Lizenz und Wartung",
                    delegate (object sender, EventArgs e) { ShowW2530System(); })
            });
        }

        /// <summary>
        /// Sub-hub for appearance, language, voice output and startup options.
        /// </summary>
        private void ShowW2530Appearance()
        {
            ShowW1805Hub("2.2.1 Darstellung, Sprache und Bedienung", new Tuple<string, EventHandler>[]
            {
                Tuple.Create<string, EventHandler>("9.2 Darstellung und Einstellungen",
                    delegate (object sender, EventArgs e) { ShowStandSettings(); }),
                Tuple.Create<string, EventHandler>("Menü und Online-Updates",
                    delegate (object sender, EventArgs e) { W1101UiSettings.Show(this); }),
                Tuple.Create<string, EventHandler>("9.10 " + W2510Voice.MenuText,
                    delegate (object sender, EventArgs e) { ShowW2510Voice(); }),
                Tuple.Create<string, EventHandler>(W1131StartupOptions.Text(0),
                    delegate (object sender, EventArgs e) { W1131StartupOptions.ShowSelector(this); })
            });
        }

        /// <summary>
        /// Sub-hub for backup, restore, cloud folder and network exchange.
        /// </summary>
        private void ShowW2530Data()
        {
            ShowW1805Hub("2.2.2 Daten, Sicherung und Austausch", new Tuple<string, EventHandler>[]
            {
                Tuple.Create<string, EventHandler>("6.3 Sicherung erstellen",
                    delegate (object sender, EventArgs e) { BackupData(); }),
                Tuple.Create<string, EventHandler>("6.4 Sicherung prüfen und einlesen",
                    delegate (object sender, EventArgs e) { RestoreData(); }),
                Tuple.Create<string, EventHandler>("9.9 " + W2500Text.T("Title"),
                    delegate (object sender, EventArgs e) { ShowW2500CloudFolder(); }),
                Tuple.Create<string, EventHandler>("5.6 " + W2520LanText.T("Title"),
                    delegate (object sender, EventArgs e) { ShowW2520Lan(); })
            });
        }

        /// <summary>
        /// Sub-hub for club directory, logos, mail settings and crest information.
        /// </summary>
        private void ShowW2530Clubs()
        {
            ShowW1805Hub("2.2.3 Vereine, Logos und Kommunikation", new Tuple<string, EventHandler>[]
            {
                Tuple.Create<string, EventHandler>("9.1 Vereinsverzeichnis und Logos",
                    delegate (object sender, EventArgs e) { ShowClubDirectory(); }),
                Tuple.Create<string, EventHandler>("9.6 " + W1102LeftLogo.T("ManageLogos"),
                    delegate (object sender, EventArgs e) { ShowW1103LogoAdministration(); }),
                Tuple.Create<string, EventHandler>("9.7 E-Mail- und SMTP-Einstellungen",
                    delegate (object sender, EventArgs e) { ShowW2007CommunicationSettings(); }),
                Tuple.Create<string, EventHandler>("Wappen-Info",
                    delegate (object sender, EventArgs e) { W2530CrestInfo.Show(this); })
            });
        }

        /// <summary>
        /// Sub-hub for license, maintenance, feature switches, dual view, the update check and data
        /// management.
        /// </summary>
        private void ShowW2530System()
        {
            ShowW1805Hub("2.2.4 System, Lizenz und Wartung", new Tuple<string, EventHandler>[]
            {
                Tuple.Create<string, EventHandler>(W1101LicenseWords.Title,
                    delegate (object sender, EventArgs e) { ShowW1101LicenseCenter(); }),
                Tuple.Create<string, EventHandler>("9.8 W-System, Wartung und Nachweise",
                    delegate (object sender, EventArgs e) { ShowW6400MaintenanceCenter(); }),
                Tuple.Create<string, EventHandler>("9.3 Erweiterungsmodule und Funktionsschalter",
                    delegate (object sender, EventArgs e) { ShowW1800FeatureSettings(); }),
                Tuple.Create<string, EventHandler>("9.4 Zweifachansicht - nur bei aktiviertem Funktionsschalter",
                    delegate (object sender, EventArgs e) { ShowDualStandView(); }),
                Tuple.Create<string, EventHandler>("11.8 Nach Updates suchen",
                    delegate (object sender, EventArgs e) { CheckForUpdates(); }),
                Tuple.Create<string, EventHandler>("9.5 Programm- und Datenverwaltung - kritischer Bereich",
                    delegate (object sender, EventArgs e) { ShowDataManagement(); })
            });
        }
    }
}
