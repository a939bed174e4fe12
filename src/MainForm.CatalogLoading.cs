/*
 * Loads discipline profiles from XML catalog files and merges them into the in-memory discipline
 * table as one all-or-nothing batch, then builds the main window and runs its one-time
 * first-display pass. The loader copies the current table into a staging dictionary and reads the
 * files in a fixed order. Each file goes through file-level count checks, per-element parsing and
 * the profile consistency rules. Only when every file has passed is the staged table copied into
 * disciplines; any exception leaves disciplines as it was and stores catalogLoadFailure for a
 * single later warning. EvaluateLicense sets readOnlyMode, which the form's Shown handler reads
 * together with initialDisplayPrepared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Builds the dictionary key "federation|weapon|code" from trimmed, NFC-normalized parts,
        /// so a composed and a decomposed umlaut give the same key. Empty parts and parts
        /// containing the separator are rejected, because "A|B"+"C" and "A"+"B|C" would otherwise
        /// produce the same key. Example: " DSB ", "Luftgewehr", "1.10" gives
        /// "DSB|Luftgewehr|1.10".
        /// </summary>
        private static string BuildDisciplineKey(string federation, string weaponType, string code)
        {
            string normalizedFederation = (federation ?? "").Trim().Normalize(NormalizationForm.FormC);
            string normalizedWeapon = (weaponType ?? "").Trim().Normalize(NormalizationForm.FormC);
            string normalizedCode = (code ?? "").Trim().Normalize(NormalizationForm.FormC);
            if (normalizedFederation.Length == 0 || normalizedWeapon.Length == 0 || normalizedCode.Length == 0
                || normalizedFederation.Contains("|") || normalizedWeapon.Contains("|") || normalizedCode.Contains("|"))
                throw new InvalidDataException("Ungültiger Katalogschlüssel.");
            return normalizedFederation + "|" + normalizedWeapon + "|" + normalizedCode;
        }

        /// <summary>
        /// Returns without change when the KATALOGE folder beside the executable is missing.
        /// Otherwise every change is made to a staged copy, so an error in any element of any file
        /// discards the whole batch.
        /// </summary>
        private void LoadExternalDisciplineCatalogs()
        {
            string catalogDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KATALOGE");
            if (!Directory.Exists(catalogDirectory)) return;
            try
            {
                // Deep copies through CloneDisciplineProfile, so a merge edits only the copies and
                // the profiles in disciplines stay untouched until the commit at the end.
                Dictionary<string, DisciplineProfile> staged = new Dictionary<string, DisciplineProfile>(StringComparer.OrdinalIgnoreCase);
                foreach (KeyValuePair<string, DisciplineProfile> item in disciplines)
                    staged[item.Key] = CloneDisciplineProfile(item.Value);

                // Holds only keys met in external files during this batch. A built-in key is not
                // in it, so the first external entry for a built-in key needs no ReplaceExisting
                // flag, but a second external entry for any key does.
                HashSet<string> externalSeen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Files named "Verbaende-Disziplinen-*" are read first, then all others, each
                // group sorted by name ignoring case. Because a later entry with
                // ReplaceExisting=true overwrites an earlier one, this order decides which file
                // wins. Example: "Zusatz.xml" is read after "Verbaende-Disziplinen-A.xml".
                foreach (string file in Directory.GetFiles(catalogDirectory, "*.xml")
                             .OrderBy(file => Path.GetFileName(file).StartsWith("Verbaende-Disziplinen-", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                             .ThenBy(file => Path.GetFileName(file), StringComparer.OrdinalIgnoreCase).ToArray())
                {
                    // With DTD processing prohibited, a file containing a DOCTYPE makes loading
                    // throw, and the null resolver means no external resource is fetched.
                    // SetLineInfo keeps line positions on the loaded nodes.
                    XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    XDocument document;
                    using (XmlReader reader = XmlReader.Create(file, readerSettings))
                        document = XDocument.Load(reader, LoadOptions.SetLineInfo);
                    XElement root = document.Root;
                    // The root check compares only the local name, so a namespace on the root is
                    // accepted here.
                    if (root == null || root.Name.LocalName != "DisciplineCatalog") throw new InvalidDataException("Katalogwurzel fehlt in " + Path.GetFileName(file) + ".");
                    string externalStand = ((string)root.Attribute("Stand") ?? "").Trim();
                    // Finds Discipline elements at any depth, matching only the name without a
                    // namespace.
                    List<XElement> parsedProfiles = root.Descendants("Discipline").ToList();
                    string declaredRecords = ((string)root.Attribute("Records") ?? "").Trim();
                    int declaredRecordCount;
                    // Records is optional. When present it must be an invariant-culture integer
                    // equal to the number of Discipline elements found. Example: Records="12" with
                    // 11 elements rejects the file.
                    if (declaredRecords.Length > 0 && (!int.TryParse(declaredRecords, NumberStyles.Integer, CultureInfo.InvariantCulture, out declaredRecordCount)
                        || declaredRecordCount != parsedProfiles.Count))
                        throw new InvalidDataException("Records stimmt nicht mit den Katalogzeilen überein: " + Path.GetFileName(file) + ".");
                    // Per-federation counts are checked before any element is parsed.
                    ValidateCatalogMetadata(root, parsedProfiles, file);
                    foreach (XElement element in parsedProfiles)
                    {
                        string federation = ((string)element.Attribute("Federation") ?? "").Trim();
                        string weaponType = ((string)element.Attribute("WeaponType") ?? "").Trim();
                        string code = ((string)element.Attribute("Code") ?? "").Trim();
                        string name = ((string)element.Attribute("Name") ?? "").Trim();
                        // Name is required as well, although it is not part of the key.
                        if (string.IsNullOrWhiteSpace(federation) || string.IsNullOrWhiteSpace(weaponType) || string.IsNullOrWhiteSpace(code) || string.IsNullOrWhiteSpace(name))
                            throw new InvalidDataException("Pflichtfeld fehlt in " + Path.GetFileName(file) + ".");
                        bool replaceExisting = ParseOptionalBoolean(element, "ReplaceExisting", false);
                        int catalogSeriesCount = ParseOptionalPositiveInt(element, "SeriesCount");
                        int catalogShotsPerSeries = ParseOptionalPositiveInt(element, "ShotsPerSeries");
                        decimal catalogMaxPerShot = ParseOptionalPositiveDecimal(element, "MaxPerShot");
                        // The three scoring attributes form a triad: all absent (each 0) or all
                        // present. Example: SeriesCount=4 and ShotsPerSeries=10 without MaxPerShot
                        // make hasCatalogScoring true and hasCompleteCatalogScoring false, so the
                        // element is rejected.
                        bool hasCatalogScoring = catalogSeriesCount > 0 || catalogShotsPerSeries > 0 || catalogMaxPerShot > 0;
                        bool hasCompleteCatalogScoring = catalogSeriesCount > 0 && catalogShotsPerSeries > 0 && catalogMaxPerShot > 0;
                        if (hasCatalogScoring != hasCompleteCatalogScoring)
                            throw new InvalidDataException("Unvollständige Wertungstrias bei " + federation + " " + code + ".");
                        // Can throw for a part containing '|', which also rejects the batch.
                        string key = BuildDisciplineKey(federation, weaponType, code);
                        // A repeated key within the external files, whether in the same file or in
                        // a later one, needs ReplaceExisting=true on the repeat.
                        if (externalSeen.Contains(key) && !replaceExisting)
                            throw new InvalidDataException("Doppelter Katalogschlüssel ohne ReplaceExisting=true: " + key + ".");
                        externalSeen.Add(key);
                        DisciplineProfile existingProfile;
                        // existingProfile is whatever staged holds at this point: a built-in
                        // profile, an entry from an earlier file, or null.
                        staged.TryGetValue(key, out existingProfile);
                        // Distance, ScoringMode and the numeric values come from attributes, while
                        // Time, Position, Calibers, Targets, Description, RuleStatus, Source and
                        // SourceStatus are child elements read by ElementValue.
                        DisciplineProfile external = new DisciplineProfile
                        {
                            Federation = federation, WeaponType = weaponType, Code = code, Name = name,
                            Distance = ((string)element.Attribute("Distance") ?? "").Trim(),
                            SeriesCount = catalogSeriesCount, ShotsPerSeries = catalogShotsPerSeries, MaxPerShot = catalogMaxPerShot,
                            TimeText = ElementValue(element, "Time"), Position = ElementValue(element, "Position"), Calibers = ElementValue(element, "Calibers"), Targets = ElementValue(element, "Targets"), Description = ElementValue(element, "Description"), RuleStatus = ElementValue(element, "RuleStatus"), SourceUrl = ElementValue(element, "Source"), SourceStatus = ElementValue(element, "SourceStatus"),
                            CatalogStand = externalStand,
                            TotalShotsFired = ParseOptionalPositiveInt(element, "TotalShotsFired"), CountedShots = ParseOptionalPositiveInt(element, "CountedShots"),
                            MaximumResult = ParseOptionalPositiveDecimal(element, "MaximumResult"), ScoringMode = ((string)element.Attribute("ScoringMode") ?? "").Trim(),
                            Selectable = ParseOptionalBoolean(element, "Selectable", true),
                            DetailLevel = ParseDetailLevel((string)element.Attribute("DetailLevel"))
                        };
                        // The full profile is validated even when only its identity will be merged
                        // below, so bad detail values still reject the batch.
                        external.Stages = ParseStages(element, federation, code);
                        ValidateCatalogProfileConsistency(external, federation, code);
                        // The external profile is stored whole for a new key or when
                        // ReplaceExisting is set. Otherwise the existing profile keeps its detail
                        // values and takes over only the source fields and an annotated catalog
                        // stand.
                        bool applyExternalDetails = existingProfile == null || replaceExisting;
                        if (applyExternalDetails) staged[key] = external;
                        else
                        {
                            DisciplineProfile merged = CloneDisciplineProfile(existingProfile);
                            // An empty Stand attribute clears CatalogStand; otherwise the stand is
                            // marked as an identity match.
                            merged.CatalogStand = externalStand.Length == 0 ? "" : externalStand + " (Identitätsabgleich; Detailwerte aus eingebettetem Profil)";
                            merged.SourceUrl = external.SourceUrl;
                            merged.SourceStatus = string.IsNullOrWhiteSpace(external.SourceStatus) ? "Katalogreferenz; keine Detailüberschreibung" : external.SourceStatus + "; nur Identitätsabgleich, keine Detailüberschreibung";
                            staged[key] = merged;
                        }
                    }
                }

                // Reached only when every file has passed. staged began as a copy of every
                // existing entry, so clearing and refilling keeps the built-in keys and adds or
                // replaces the external ones.
                disciplines.Clear();
                foreach (KeyValuePair<string, DisciplineProfile> item in staged) disciplines[item.Key] = item.Value;
            }
            catch (Exception ex)
            {
                // Any failure lands here: XML syntax, file access or a rule violation. disciplines
                // has not been touched yet, and ShowCatalogLoadFailureIfAny shows the stored
                // message later.
                catalogLoadFailure = "Externer Katalogbatch vollständig abgewiesen – " + ex.Message;
                // Errors while writing the log are ignored, so a failing log write cannot turn a
                // rejected batch into a crash.
                try { File.AppendAllText(Path.Combine(dataDirectory, "Fehlerprotokoll.txt"), DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " – Katalogbatch abgewiesen: " + ex.Message + Environment.NewLine, Encoding.UTF8); } catch { }
            }
        }

        /// <summary>
        /// Shows the warning at most once per form instance, and only when a failure message was
        /// stored.
        /// </summary>
        private void ShowCatalogLoadFailureIfAny()
        {
            if (catalogLoadFailureShown || string.IsNullOrWhiteSpace(catalogLoadFailure)) return;
            catalogLoadFailureShown = true;
            W500Localization.ShowMessage("Mindestens eine Katalogdatei enthält einen Sicherheits- oder Konsistenzfehler.\r\n\r\n" + catalogLoadFailure + "\r\n\r\nDie eingebauten Profile bleiben verfügbar. Es wurde kein externes Profil aus diesem Batch übernommen.", "Katalogbatch abgewiesen", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// The Metadata element is optional. Each Federation entry needs a Name and an integer
        /// Records, which must equal the number of Discipline elements whose Federation attribute
        /// matches after trimming, ignoring case. Example: Name="DSB" Records="3" with two DSB
        /// elements rejects the file. Federations without an entry are not counted.
        /// </summary>
        private static void ValidateCatalogMetadata(XElement root, List<XElement> elements, string file)
        {
            XElement metadata = root.Element("Metadata");
            if (metadata == null) return;
            foreach (XElement federationElement in metadata.Elements("Federation"))
            {
                string name = ((string)federationElement.Attribute("Name") ?? "").Trim();
                int declared;
                if (name.Length == 0 || !int.TryParse((string)federationElement.Attribute("Records"), NumberStyles.Integer, CultureInfo.InvariantCulture, out declared))
                    throw new InvalidDataException("Ungültige Verbandsmetadaten in " + Path.GetFileName(file) + ".");
                int actual = elements.Count(delegate(XElement element) { return string.Equals(((string)element.Attribute("Federation") ?? "").Trim(), name, StringComparison.OrdinalIgnoreCase); });
                if (declared != actual) throw new InvalidDataException("Verbandssumme " + name + " stimmt nicht in " + Path.GetFileName(file) + ".");
            }
        }
        /// <summary>
        /// An absent or blank value returns 0, which callers read as "not given". A present value
        /// must be an invariant-culture integer above zero, so "0" or "-1" throws rather than
        /// meaning absent.
        /// </summary>
        private static int ParseOptionalPositiveInt(XElement element, string attributeName)
        {
            string raw = ((string)element.Attribute(attributeName) ?? "").Trim();
            if (raw.Length == 0) return 0;
            int value;
            if (!int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) || value <= 0)
                throw new InvalidDataException("Ungültiger positiver Ganzzahlwert " + attributeName + ".");
            return value;
        }
        /// <summary>
        /// Commas are turned into dots before parsing, so "10,9" and "10.9" both give 10.9m. Blank
        /// returns 0 and a value of 0 or less throws.
        /// </summary>
        private static decimal ParseOptionalPositiveDecimal(XElement element, string attributeName)
        {
            string raw = ((string)element.Attribute(attributeName) ?? "").Trim().Replace(',', '.');
            if (raw.Length == 0) return 0M;
            decimal value;
            if (!decimal.TryParse(raw, NumberStyles.Number, CultureInfo.InvariantCulture, out value) || value <= 0M)
                throw new InvalidDataException("Ungültiger positiver Dezimalwert " + attributeName + ".");
            return value;
        }
        /// <summary>
        /// bool.TryParse accepts "true" and "false" in any case, with surrounding whitespace
        /// trimmed first; "1" or "ja" throws instead of falling back to the default.
        /// </summary>
        private static bool ParseOptionalBoolean(XElement element, string attributeName, bool defaultValue)
        {
            string raw = ((string)element.Attribute(attributeName) ?? "").Trim();
            if (raw.Length == 0) return defaultValue;
            bool value;
            if (!bool.TryParse(raw, out value)) throw new InvalidDataException("Ungültiger Wahrheitswert " + attributeName + ".");
            return value;
        }
        /// <summary>
        /// Reads only the first child with that name and returns its trimmed text, or "" when the
        /// child is missing.
        /// </summary>
        private static string ElementValue(XElement element, string name)
        {
            XElement child = element.Element(name);
            return child == null ? "" : (child.Value ?? "").Trim();
        }
        /// <summary>
        /// Accepts two spellings for each level. Empty or IdentityOnly gives Unstructured,
        /// NumericPresent or NumericScoring gives NumericScoring, FullyModeledOfficial or
        /// FullyModeled gives FullyModeled, and any other text throws.
        /// </summary>
        private static DisciplineDetailLevel ParseDetailLevel(string raw)
        {
            string detailLevel = (raw ?? "").Trim();
            if (detailLevel.Length == 0 || detailLevel.Equals("IdentityOnly", StringComparison.OrdinalIgnoreCase))
                return DisciplineDetailLevel.Unstructured;
            if (detailLevel.Equals("NumericPresent", StringComparison.OrdinalIgnoreCase)
                || detailLevel.Equals("NumericScoring", StringComparison.OrdinalIgnoreCase))
                return DisciplineDetailLevel.NumericScoring;
            if (detailLevel.Equals("FullyModeledOfficial", StringComparison.OrdinalIgnoreCase)
                || detailLevel.Equals("FullyModeled", StringComparison.OrdinalIgnoreCase))
                return DisciplineDetailLevel.FullyModeled;
            throw new InvalidDataException("Unbekannter DetailLevel: " + detailLevel + ".");
        }
        /// <summary>
        /// Enforces the catalog rules on one parsed profile by throwing on the first violation:
        /// bounds on the scoring values, agreement between DetailLevel and the presence of scoring
        /// and stages, stage totals, and shot and maximum totals derived from the triad.
        /// </summary>
        private static void ValidateCatalogProfileConsistency(DisciplineProfile profile, string federation, string code)
        {
            if (profile == null) throw new InvalidDataException("Leeres Katalogprofil bei " + federation + " " + code + ".");
            bool hasScoring = profile.HasNumericScoring;
            // Upper bounds: at most 60 series, 100 shots per series and 100 per shot.
            if (hasScoring && (profile.SeriesCount > 60 || profile.ShotsPerSeries > 100 || profile.MaxPerShot > 100M))
                throw new InvalidDataException("Wertungsdaten überschreiten die zulässigen Eingabegrenzen bei " + federation + " " + code + ".");
            // IdentityOnly (Unstructured) must carry no scoring data, while both numeric levels
            // require it.
            if (profile.DetailLevel == DisciplineDetailLevel.Unstructured && hasScoring)
                throw new InvalidDataException("IdentityOnly-Profil besitzt unerlaubte Wertungsdaten bei " + federation + " " + code + ".");
            if ((profile.DetailLevel == DisciplineDetailLevel.NumericScoring || profile.DetailLevel == DisciplineDetailLevel.FullyModeled) && !hasScoring)
                throw new InvalidDataException("Numerisches Profil besitzt keine vollständige Wertungstrias bei " + federation + " " + code + ".");
            if (profile.DetailLevel == DisciplineDetailLevel.FullyModeled && (profile.Stages == null || profile.Stages.Count == 0))
                throw new InvalidDataException("Voll modelliertes Profil besitzt keine Ablaufstufen bei " + federation + " " + code + ".");
            // Stages are allowed only with scoring. Their series must add up to SeriesCount, and
            // each stage must use the profile's ShotsPerSeries. Example: SeriesCount=6,
            // ShotsPerSeries=10 with stages of 2×10 and 4×10 passes, but a stage of 4×5 is
            // rejected.
            if (profile.Stages != null && profile.Stages.Count > 0)
            {
                if (!hasScoring) throw new InvalidDataException("Ablaufstufen ohne vollständige Wertungstrias bei " + federation + " " + code + ".");
                if (profile.Stages.Any(delegate(DisciplineStage stage) { return stage.Series > 60 || stage.ShotsPerSeries > 100; }))
                    throw new InvalidDataException("Ablaufstufe überschreitet die zulässigen Eingabegrenzen bei " + federation + " " + code + ".");
                if (profile.Stages.Sum(delegate(DisciplineStage stage) { return (decimal)stage.Series; }) != profile.SeriesCount
                    || profile.Stages.Any(delegate(DisciplineStage stage) { return stage.ShotsPerSeries != profile.ShotsPerSeries; }))
                    throw new InvalidDataException("Ablaufstufen passen nicht zu Serien und Schusszahl bei " + federation + " " + code + ".");
            }
            // CountedShots needs TotalShotsFired and may not exceed it, whether or not scoring is
            // present.
            if (profile.CountedShots > 0 && (profile.TotalShotsFired <= 0 || profile.CountedShots > profile.TotalShotsFired))
                throw new InvalidDataException("CountedShots passt nicht zu TotalShotsFired bei " + federation + " " + code + ".");
            if (hasScoring)
            {
                // Example: 6 series × 10 shots gives expectedCount 60; with MaxPerShot 10.9
                // expectedMaximum is 654.0, so MaximumResult 654 passes and 600 is rejected. With
                // scoring, a set TotalShotsFired or CountedShots must both equal 60.
                decimal expectedCount = (decimal)profile.SeriesCount * profile.ShotsPerSeries;
                decimal expectedMaximum = expectedCount * profile.MaxPerShot;
                if (profile.TotalShotsFired > 0 && profile.TotalShotsFired != expectedCount)
                    throw new InvalidDataException("TotalShotsFired passt nicht zur Wertungstrias bei " + federation + " " + code + ".");
                if (profile.CountedShots > 0 && profile.CountedShots != expectedCount)
                    throw new InvalidDataException("CountedShots passt nicht zur Wertungstrias bei " + federation + " " + code + ".");
                if (profile.MaximumResult > 0M && profile.MaximumResult != expectedMaximum)
                    throw new InvalidDataException("MaximumResult passt nicht zur Wertungstrias bei " + federation + " " + code + ".");
            }
        }
        /// <summary>
        /// Returns an empty list, not null, when there is no Stages element. Each Stage must have
        /// Series and ShotsPerSeries above zero; a missing value parses to 0 and is rejected.
        /// Title, Distance and Time are optional.
        /// </summary>
        private static List<DisciplineStage> ParseStages(XElement element, string federation, string code)
        {
            List<DisciplineStage> stages = new List<DisciplineStage>();
            XElement stagesElement = element.Element("Stages");
            if (stagesElement == null) return stages;
            foreach (XElement stageElement in stagesElement.Elements("Stage"))
            {
                int series = ParseOptionalPositiveInt(stageElement, "Series");
                int shotsPerSeries = ParseOptionalPositiveInt(stageElement, "ShotsPerSeries");
                if (series <= 0 || shotsPerSeries <= 0)
                    throw new InvalidDataException("Ungültige Ablaufstufe bei " + federation + " " + code + ".");
                stages.Add(new DisciplineStage
                {
                    Title = ((string)stageElement.Attribute("Title") ?? "").Trim(),
                    Distance = ((string)stageElement.Attribute("Distance") ?? "").Trim(),
                    Series = series,
                    ShotsPerSeries = shotsPerSeries,
                    Time = ((string)stageElement.Attribute("Time") ?? "").Trim()
                });
            }
            return stages;
        }
        /// <summary>
        /// Deep copy that also copies each stage into a new list, so changes to the clone do not
        /// reach the source. A null source returns null, and a null Stages list is not assigned.
        /// </summary>
        private static DisciplineProfile CloneDisciplineProfile(DisciplineProfile source)
        {
            if (source == null) return null;
            DisciplineProfile clone = new DisciplineProfile
            {
                Federation = source.Federation, WeaponType = source.WeaponType, Code = source.Code, Name = source.Name,
                Distance = source.Distance, SeriesCount = source.SeriesCount, ShotsPerSeries = source.ShotsPerSeries,
                MaxPerShot = source.MaxPerShot, Position = source.Position, Calibers = source.Calibers, TimeText = source.TimeText,
                Targets = source.Targets, Description = source.Description, RuleStatus = source.RuleStatus,
                DetailLevel = source.DetailLevel, SourceUrl = source.SourceUrl, SourceStatus = source.SourceStatus,
                CatalogStand = source.CatalogStand, TotalShotsFired = source.TotalShotsFired, CountedShots = source.CountedShots,
                MaximumResult = source.MaximumResult, ScoringMode = source.ScoringMode, Selectable = source.Selectable
            };
            if (source.Stages != null)
                clone.Stages = source.Stages.Select(delegate(DisciplineStage stage) { return new DisciplineStage { Title = stage.Title, Distance = stage.Distance, Series = stage.Series, ShotsPerSeries = stage.ShotsPerSeries, Time = stage.Time }; }).ToList();
            return clone;
        }

        /// <summary>
        /// Copies the status from W1703LicenseManager.Evaluate into a fresh licenseState. An
        /// expired license switches the form to readOnlyMode, which the Shown handler checks before
        /// showing the expiry notice.
        /// </summary>
        private void EvaluateLicense()
        {
            W1703LicenseStatus status = W1703LicenseManager.Evaluate(licenseFile);
            licenseState = new DemoLicenseState();
            licenseState.FirstStartUtc = status.FirstStartUtc;
            licenseState.LastRunUtc = status.LastRunUtc;
            licenseState.ExpiresUtc = status.ExpiresUtc;
            licenseState.ClockRollbackDetected = status.ClockRollbackDetected;
            licenseState.IsExpired = status.IsExpired;
            licenseState.DaysRemaining = status.DaysRemaining;
            w1703FullVersion = status.FullVersion;
            readOnlyMode = status.IsExpired;
        }

        /// <summary>
        /// Builds a four-row layout: a 182-pixel header, a banner row that is 34 pixels high only
        /// when HasTimeLimit holds and 0 otherwise, a scrolling workspace that takes the remaining
        /// height, and a 30-pixel status bar. It also wires the print, resize and Shown events.
        /// </summary>
        private void InitializeForm()
        {
            Text = W500Localization.ProgramText("Schießsport-Manager Wettkampf - ") + VersionText;
            Icon = SystemIcons.Application;
            StartPosition = FormStartPosition.CenterScreen;
            WindowState = FormWindowState.Maximized;
            MinimumSize = new Size(900, 700);
            AutoScaleMode = AutoScaleMode.Dpi;
            KeyPreview = true;
            // KeyPreview lets the form see Escape before the focused control. Escape closes the
            // profile detail overlay only while it is visible, and marking the key handled stops
            // it from reaching other controls.
            KeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Escape && pnlProfileDetailOverlay != null && pnlProfileDetailOverlay.Visible)
                {
                    CloseProfileInfo();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            };
            DoubleBuffered = true;
            // Double buffering together with AllPaintingInWmPaint reduces flicker on the large
            // maximized form.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            UpdateStyles();
            Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point);
            BackColor = Color.FromArgb(226, 232, 240);
            fieldToolTip.AutoPopDelay = 12000;
            fieldToolTip.InitialDelay = 350;
            fieldToolTip.ReshowDelay = 100;
            fieldToolTip.ShowAlways = true;

            TableLayoutPanel layout = new TableLayoutPanel();
            layout.Dock = DockStyle.Fill;
            layout.RowCount = 4; layout.ColumnCount = 1; layout.BackColor = BackColor;
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 182));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, HasTimeLimit ? 34 : 0));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            Controls.Add(layout);
            layout.Controls.Add(BuildHeader(), 0, 0);

            lblDemoBanner = new Label();
            lblDemoBanner.Dock = DockStyle.Fill;
            lblDemoBanner.TextAlign = ContentAlignment.MiddleCenter;
            lblDemoBanner.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold);
            lblDemoBanner.Padding = new Padding(10, 4, 10, 4);
            lblDemoBanner.AutoEllipsis = false;
            lblDemoBanner.BackColor = Color.FromArgb(254, 226, 226);
            lblDemoBanner.ForeColor = Color.FromArgb(127, 29, 29);
            // The banner starts hidden.
            lblDemoBanner.Visible = false;
            layout.Controls.Add(lblDemoBanner, 0, 1);

            mainLayout = new TableLayoutPanel();
            mainLayout.Name = "WMainWorkspaceGrid";
            // The grid is docked Top inside a scrolling Panel, so mainViewport provides the
            // scrollbars and the grid itself does not scroll.
            mainLayout.Dock = DockStyle.Top;
            mainLayout.AutoScroll = false;
            mainLayout.Padding = new Padding(10, 2, 10, 6);
            mainLayout.BackColor = BackColor;
            mainViewport = new Panel { Dock = DockStyle.Fill, AutoScroll = true, Margin = new Padding(0) };
            mainViewport.Controls.Add(mainLayout);
            layout.Controls.Add(mainViewport, 0, 2);

            // The group panels are built here and kept in fields; this method does not add them to
            // mainLayout.
            competitionGroupControl = BuildCompetitionGroup();
            disciplineGroupControl = BuildDisciplineGroup();
            entryGroupControl = BuildEntryGroup();
            participantGroupControl = BuildParticipantGridGroup();
            rankingGroupControl = BuildRankingGroup();

            lblStatus = new Label();
            lblStatus.Dock = DockStyle.Fill;
            lblStatus.TextAlign = ContentAlignment.MiddleCenter;
            lblStatus.Padding = new Padding(10, 0, 10, 0);
            lblStatus.BackColor = Color.FromArgb(8, 10, 14); lblStatus.ForeColor = Color.White;
            lblStatus.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            lblStatus.Text = W500Localization.ProgramText(CopyrightText);
            layout.Controls.Add(lblStatus, 0, 3);

            printDocument = new PrintDocument();
            printDocument.DocumentName = "Ergebnisliste Schießsport-Manager";
            // Resets the row and page counters at the start of each print job, so a second print
            // starts again at row 0, page 1.
            printDocument.BeginPrint += delegate { printRowIndex = 0; printPageNumber = 1; };
            printDocument.PrintPage += PrintDocument_PrintPage;
            // Resizes before the first-display pass are ignored, as are resizes after the form is
            // disposed.
            SizeChanged += delegate
            {
                if (initialDisplayPrepared && IsHandleCreated && !IsDisposed && !Disposing)
                    ApplyResponsiveLayout();
            };
            // Runs the one-time preparation when it has not already happened. The unsaved flag is
            // cleared only after this and dirty tracking switched on, so changes made during setup
            // do not count as unsaved edits.
            Shown += delegate
            {
                if (!dashboardRouteHostMode)
                {
                    if (!initialDisplayPrepared) PrepareForFirstDisplay();
                    if (HasTimeLimit && readOnlyMode) ShowExpiredNotice();
                }
                if (IsDisposed || Disposing) return;
                hasUnsavedChanges = false; dirtyTrackingEnabled = true; UpdateStatus(CopyrightText);
            };
            // Fills the catalog filters from disciplines at the time of construction, so a catalog
            // load must finish before this point for its profiles to appear.
            RefreshCatalogFilters();
            if (!dashboardRouteHostMode) W5209ResponsiveLayout.Attach(this);
            if (!dashboardRouteHostMode)
                KeepW0102WithoutInternalScrollbar();
            // The layout helper runs again on every Shown and Resize once the first-display pass
            // has completed.
            Shown += delegate
            {
                if (initialDisplayPrepared) KeepW0102WithoutInternalScrollbar();
            };
            Resize += delegate
            {
                if (initialDisplayPrepared) KeepW0102WithoutInternalScrollbar();
            };
        }

        /// <summary>
        /// Runs at most once. initialDisplayPrepared blocks repeat calls and
        /// preparingInitialDisplay blocks a re-entrant call while the pass is running. Drawing and
        /// layout stay suspended throughout, and the finally block resumes both even if a step
        /// throws. initialDisplayPrepared is set only after every step has succeeded, so a failed
        /// pass can be attempted again.
        /// </summary>
        internal void PrepareForFirstDisplay()
        {
            if (initialDisplayPrepared || preparingInitialDisplay || IsDisposed || Disposing) return;
            preparingInitialDisplay = true;
            W400ThemeManager.SuspendDrawing(this);
            SuspendLayout();
            try
            {
                // Ensures a window handle exists before layout, localization and theming run on
                // the controls.
                if (!IsHandleCreated) CreateHandle();
                ApplyResponsiveLayout(true);
                // The form is built with German texts; a stored other language is applied here,
                // as SetLanguage does for open forms when it is changed later.
                W500Localization.Apply(this);
                W400ThemeManager.ApplyNow(this);
                W5223QualityHardening.Apply(this, dataDirectory);
                KeepW0102WithoutInternalScrollbar();
                initialDisplayPrepared = true;
            }
            finally
            {
                ResumeLayout(false);
                PerformLayout();
                W400ThemeManager.ResumeDrawing(this, false);
                preparingInitialDisplay = false;
            }
        }

        /// <summary>
        /// Resize events use this overload, which passes false; the first-display pass calls the
        /// overload with true.
        /// </summary>
        private void ApplyResponsiveLayout() { ApplyResponsiveLayout(false); }
    }
}
