/*
 * Registers discipline profiles with the federation value "DSU" by two routes. The ADMIRAL
 * short-arm entries are built directly, with fixed scoring constants and totals derived from
 * series and shots. The generic catalog is written as pipe-separated strings, and
 * AddGenericDsuProfile splits each one into a profile whose shot counts start at zero. Each
 * generic profile that gets built passes through ApplyVerifiedDsuProfileFacts, which fills counts
 * and maxima for the codes it knows and corrects names, distances or targets, before AddProfile
 * registers it. The generic route skips any key that the disciplines dictionary already holds.
 */
using System;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        // ---------- DSU / ADMIRAL KURZWAFFEN (aktuelle Ergänzungsblätter) ----------
        private void AddDsuAdmiralProfiles()
        {
            // K18 to K19LV pass 3 series of 6 shots, so AddAdmiralProfile derives 18 shots fired
            // and counted and a maximum of 180. Each LV entry repeats its base entry with only the
            // code and name changed.
            AddAdmiralProfile("K18", "KADETT – Holster", "5 m", 6, 3, "6 Sekunden je Serie", "DSU-Symbolscheibe KADETT", "Start aus dem Holster. Holster- und Sicherheitseinweisung erforderlich.");
            AddAdmiralProfile("K18LV", "KADETT – Holster, Leuchtpunkt", "5 m", 6, 3, "6 Sekunden je Serie", "DSU-Symbolscheibe KADETT", "Start aus dem Holster. Holster- und Sicherheitseinweisung erforderlich.");
            AddAdmiralProfile("K19", "KADETT – 45° Voranschlag", "5 m", 6, 3, "6 Sekunden je Serie", "DSU-Symbolscheibe KADETT", "Start aus dem 45°-Voranschlag.");
            AddAdmiralProfile("K19LV", "KADETT – 45° Voranschlag, Leuchtpunkt", "5 m", 6, 3, "6 Sekunden je Serie", "DSU-Symbolscheibe KADETT", "Start aus dem 45°-Voranschlag.");
            // K20 to K23LV pass one series of 18 shots, which gives the same 18 shots and maximum
            // of 180 as the KADETT entries. The 2×9 or 3×6 split appears only in the description
            // text, not in the series fields.
            AddAdmiralProfile("K20", "KAPITÄN 10 m", "10 m", 1, 18, "60 Sekunden Gesamtzeit", "DSU-Symbolscheibe KAPITÄN", "18 Schuss als 2×9 oder 3×6; selbstständiger Magazinwechsel bzw. Speedloader.");
            AddAdmiralProfile("K20LV", "KAPITÄN 10 m, Leuchtpunkt", "10 m", 1, 18, "60 Sekunden Gesamtzeit", "DSU-Symbolscheibe KAPITÄN", "18 Schuss als 2×9 oder 3×6; selbstständiger Magazinwechsel bzw. Speedloader.");
            AddAdmiralProfile("K21", "KAPITÄN 15 m", "15 m", 1, 18, "60 Sekunden Gesamtzeit", "DSU-Symbolscheibe KAPITÄN", "18 Schuss als 2×9 oder 3×6; selbstständiger Magazinwechsel bzw. Speedloader.");
            AddAdmiralProfile("K21LV", "KAPITÄN 15 m, Leuchtpunkt", "15 m", 1, 18, "60 Sekunden Gesamtzeit", "DSU-Symbolscheibe KAPITÄN", "18 Schuss als 2×9 oder 3×6; selbstständiger Magazinwechsel bzw. Speedloader.");
            AddAdmiralProfile("K22", "ADMIRAL25", "25 m", 1, 18, "60 Sekunden Gesamtzeit", "DSU-Symbolscheibe ADMIRAL25", "18 Schuss als 2×9 oder 3×6; selbstständiger Magazinwechsel bzw. Speedloader.");
            AddAdmiralProfile("K22LV", "ADMIRAL25, Leuchtpunkt", "25 m", 1, 18, "60 Sekunden Gesamtzeit", "DSU-Symbolscheibe ADMIRAL25", "18 Schuss als 2×9 oder 3×6; selbstständiger Magazinwechsel bzw. Speedloader.");
            AddAdmiralProfile("K23", "ADMIRAL50", "50 m", 1, 18, "60 Sekunden Gesamtzeit", "DSU-Symbolscheibe ADMIRAL50", "18 Schuss als 2×9 oder 3×6; selbstständiger Magazinwechsel bzw. Speedloader.");
            AddAdmiralProfile("K23LV", "ADMIRAL50, Leuchtpunkt", "50 m", 1, 18, "60 Sekunden Gesamtzeit", "DSU-Symbolscheibe ADMIRAL50", "18 Schuss als 2×9 oder 3×6; selbstständiger Magazinwechsel bzw. Speedloader.");
        }

        /// <summary>
        /// Builds one short-arm profile in which only code, name, distance, series layout, time,
        /// target and the lead sentence of the description vary. Position, calibers, rule status
        /// and the 10-point maximum per shot are the same for every caller.
        /// </summary>
        private void AddAdmiralProfile(string code, string name, string distance, int series, int shots, string time, string target, string description)
        {
            // MaxPerShot is 10 to match the appended scoring text, where the top zone is worth 10
            // points. MaximumResult multiplies the int shot count by 10M, so the result is a
            // decimal: 3 × 6 gives 18 × 10M = 180. The appended text starts with a space so it
            // follows the caller's sentence cleanly.
            AddProfile(new DisciplineProfile
            {
                Federation = "DSU",
                WeaponType = "Kurzwaffe",
                Code = code,
                Name = name,
                Distance = distance,
                SeriesCount = series,
                ShotsPerSeries = shots,
                MaxPerShot = 10,
                Position = "stehend freihändig, beidhändig",
                Calibers = "GK-Pistole: 9 mm Luger, 9 mm kurz, .40 S&W, .45 ACP, 7,65 mm/.32 ACP; GK-Revolver: .38 Special/.357 Magnum; KK: .22 lfB",
                TimeText = time,
                Targets = target,
                Description = description + " Wertung: weißer Innenbereich 10 Punkte, grüner Trefferbereich 5 Punkte, sonst 0. Keine Trennung nach Geschlecht, Altersgruppe oder Kaliber; Klassen nach Pistole/Revolver, GK/KK und Visierung.",
                RuleStatus = "Aktuelles undatiertes DSU-Ergänzungsblatt; online geprüft 07.09.2026; PDF-Metadaten 2024",
                DetailLevel = DisciplineDetailLevel.NumericScoring,
                TotalShotsFired = series * shots,
                CountedShots = series * shots,
                MaximumResult = series * shots * 10M
            });
        }

        /// <summary>
        /// Feeds four inline lists of five-field, pipe-separated strings to AddGenericDsuProfile,
        /// each list with its own weapon-type label. Entries are registered in list order, and an
        /// entry is dropped if its key is already present.
        /// </summary>
        private void AddGenericDsuCatalog()
        {
            // Short-arm entries, all under "Kurzwaffe". Codes such as K17P/DAO keep their slashes
            // because only '|' separates fields, and the last field becomes the target text.
            foreach (string specification in new[]
            {
                "K3|Kurzwaffe 3|25 m|31|B2",
                "K2LV|Kurzwaffe 2 Leuchtpunkt|10 m / 15 m|20|B2",
                "K13|Kurzwaffe 13|25 m|5|A2",
                "K13LV|Kurzwaffe 13 Leuchtpunkt|25 m|5|A2",
                "K14LV|Kurzwaffe 14 Leuchtpunkt|5 / 10 / 15 / 20 / 25 m|25|B2",
                "K15|Kurzwaffe 15|25 m|4|A2",
                "K15LV|Kurzwaffe 15 Leuchtpunkt|25 m|4|A2",
                "K17P/DAO|Kurzwaffe 17 Pistole DAO|5–25 m|3|A2",
                "K17/P/DA|Kurzwaffe 17 Pistole DA|5–25 m|3|A2",
                "K17/R|Kurzwaffe 17 Revolver|5–25 m|3|A2",
                "K24LV|Kurzwaffe 24 Leuchtpunkt|25 m|30|B2",
                "K27LV|Kurzwaffe 27 Leuchtpunkt|25 m|30|B2",
                "K36LV|Kurzwaffe 36 Leuchtpunkt|5–25 m|48|B2",
                "KP/R|Kurzwaffe Kombi Pistole/Revolver|25 m|8|A2",
                "KPEL|Präzisions-Einzelladerpistole Langdistanz|50 m|6|B2"
            }) AddGenericDsuProfile(specification, "Kurzwaffe");

            // Long-arm entries under "Langwaffe". Several combined targets such as "B4/B2" are
            // narrowed later by the second switch in ApplyVerifiedDsuProfileFacts, so LRG1, for
            // example, ends up with Targets "B4".
            foreach (string specification in new[]
            {
                "LDG1|Dienstsportgewehr 100 m|100 m|20|B2",
                "LDG2|Dienstsportgewehr 300 m|300 m|20|ISSF 300 m",
                "LDG3|Aufgerüstetes Dienstsportgewehr 300 m|300 m|20|ISSF 300 m",
                "LKS1|Klassisches Scheibengewehr 100 m|100 m|20|B2",
                "LEL1|Einzelladergewehr 50 m|50 m|20|B3/B4",
                "LEL2|Einzelladergewehr 100 m|100 m|20|B2",
                "LEM1|Einzellader-Matchgewehr 50 m|50 m|20|UIT KK",
                "LEM2|Einzellader-Matchgewehr 100 m|100 m|20|UIT Präzision",
                "LEM3|Einzellader-Matchgewehr 300 m|300 m|20|ISSF 300 m",
                "LEZ1|Einzelladergewehr Zielfernrohr 50 m|50 m|20|B5/B3",
                "LEZ2|Einzelladergewehr Zielfernrohr 100 m|100 m|20|B3",
                "LEZ3|Einzelladergewehr Zielfernrohr 300 m|300 m|6|Quigly",
                "LLA|Lever Action Repetiergewehr|50 m|20|B3",
                "LRG1|Repetiergewehr 50 m|50 m|20|B4/B2",
                "LRG2|Repetiergewehr 100 m|100 m|20|B2",
                "LRI1|Repetiergewehr Intervall 50 m|50 m|20|B4/B2",
                "LRI2|Repetiergewehr Intervall 100 m|100 m|20|B2",
                "LRZ1|Repetiergewehr Zielfernrohr 50 m|50 m|20|B5/B3",
                "LRZ2|Repetiergewehr Zielfernrohr 100 m|100 m|20|B3",
                "LPER1|Zielfernrohr Präzision 100 m|100 m|20|B5 Präzision",
                "LPER2|Zielfernrohr Präzision 300 m|300 m|20|B3",
                "LPER3|Kleinkaliber 100 m ZF|100 m|20|BDS 50 ZF",
                "LRMoV1|Repetiergewehr Mehrdistanz 50 m|50 m|35|B2",
                "LRMoV2|Repetiergewehr Mehrdistanz 100 m|100 m|30|B2",
                "LRMZ1|Repetiergewehr Mehrdistanz ZF 50 m|50 m|35|B3",
                "LRMZ2|Repetiergewehr Mehrdistanz ZF 100 m|100 m|30|B3",
                "LHG1|Halbautomatisches Gewehr 50 m|50 m|20|B4/B3",
                "LHG2|Halbautomatisches Gewehr 100 m|100 m|20|B2",
                "LHZ1|Halbautomatisches Gewehr ZF 50 m|50 m|20|B5/B4",
                "LHZ2|Halbautomatisches Gewehr ZF 100 m|100 m|20|B3",
                "LPH1|Halbautomatisches ZF-Gewehr Präzision 100 m|100 m|20|B5 Präzision",
                "LPH2|Halbautomatisches ZF-Gewehr Präzision 300 m|300 m|20|B3",
                "LHMoV1|Halbautomatisches Gewehr Mehrdistanz 50 m|50 m|35|B2",
                "LHMoV2|Halbautomatisches Gewehr Mehrdistanz 100 m|100 m|30|B2",
                "LHMZ1|Halbautomatisches Gewehr Mehrdistanz ZF 50 m|50 m|35|B3",
                "LHMZ2|Halbautomatisches Gewehr Mehrdistanz ZF 100 m|100 m|30|B3",
                "LPERH1|Bullseye Zentralfeuer|100 m|40|Biathlon-Luftgewehr"
            }) AddGenericDsuProfile(specification, "Langwaffe");

            // Shotgun entries under "Flinte". ApplyVerifiedDsuProfileFacts replaces the distance
            // text with concrete distance lists for LF1, LF2, LF5 and LKFT, while LF3 and LF4 keep
            // their catalog distance.
            foreach (string specification in new[]
            {
                "LF1|Flintenübung F1|Mehrdistanz|1|IPSC",
                "LF2|Flintenübung F2|Mehrdistanz|13|IPSC",
                "LF3|Flintenübung F3|50 m|20|B2",
                "LF4|Flintenübung F4|25 m|20|B2",
                "LF5|Flintenübung F5|Mehrdistanz|1|IPSC",
                "LKFT|Klassische Flinte Trap|Trap|25|Wurfscheibe"
            }) AddGenericDsuProfile(specification, "Flinte");

            // Codes in this array are labelled "Schwarzpulver-Hinterlader", and every other entry
            // of the following list is labelled "Vorderlader".
            string[] specialCodes = new[] { "SHG", "SHSA", "SHKE1", "SHKE2", "SHKE3", "SHFR" };
            // The label is chosen per entry by splitting off the first field and looking it up
            // case-insensitively, because the array holds bare codes. So "SHSA|…" becomes
            // "Schwarzpulver-Hinterlader" and "SVPP|…" becomes "Vorderlader".
            foreach (string specification in new[]
            {
                "SVPP|Perkussionspistole|25 m|10|UIT Präzision",
                "SVPR1|Perkussionsrevolver geschlossen|25 m|10|UIT Präzision",
                "SVPR2|Perkussionsrevolver offen|25 m|10|UIT Präzision",
                "SVSP|Steinschlosspistole|25 m|10|UIT Präzision",
                "SVPG1|Perkussionsscheibengewehr 50 m|50 m|10|UIT Präzision",
                "SVPG2|Perkussionsjagdgewehr 50 m|50 m|10|Sitzender Fuchs",
                "SVOG|Vorderlader-Ordonnanzgewehr 100 m|100 m|10|UIT Präzision",
                "SVFG|Vorderlader-Freigewehr 100 m|100 m|10|UIT Präzision",
                "SVSG1|Steinschlossgewehr 50 m|50 m|10|UIT Präzision",
                "SVSG2|Steinschlossgewehr 100 m|100 m|10|UIT Präzision",
                "SVSM|Steinschlossmuskete 50 m|50 m|10|Militärscheibe",
                "SHG|Schwarzpulver-Hinterladergewehr 50 m|50 m|10|UIT Präzision",
                "SHSA|Schwarzpulver Single Action Revolver|25 m|20|B2",
                "SHKE1|Klassisches Einzelladergewehr geschlossene Visierung|50 m|10|UIT Präzision",
                "SHKE2|Klassisches Einzelladergewehr offene Visierung|50 m|10|Stehender Keiler",
                "SHKE3|Klassisches Einzelladergewehr Quigley 300 m|300 m|3|Quigley 300",
                "SHFR|Frühe Repetiergewehre Schwarzpulver|50 m|20|B2"
            }) AddGenericDsuProfile(specification, specialCodes.Contains(specification.Split('|')[0], StringComparer.OrdinalIgnoreCase) ? "Schwarzpulver-Hinterlader" : "Vorderlader");
        }

        /// <summary>
        /// Turns one specification into a profile: field 0 becomes the code, 1 the name, 2 the
        /// distance and 4 the target text. Counts and maxima start at zero and the texts point to
        /// the handbook, so a code without verified facts is registered as a named entry with no
        /// automatic scoring.
        /// </summary>
        private void AddGenericDsuProfile(string specification, string weaponType)
        {
            string[] parts = specification.Split('|');
            // An entry with fewer than five fields returns silently instead of failing on the
            // parts[4] read below.
            if (parts.Length < 5) return;
            // The key is built from federation, weapon type and code, so the label the caller
            // chose is part of the profile's identity.
            string key = BuildDisciplineKey("DSU", weaponType, parts[0]);
            // An entry already registered under this key wins; the new specification is dropped
            // and the stored profile is left unchanged.
            if (disciplines.ContainsKey(key)) return;
            DisciplineProfile profile = new DisciplineProfile
            {
                Federation = "DSU",
                WeaponType = weaponType,
                Code = parts[0],
                Name = parts[1],
                Distance = parts[2],
                SeriesCount = 0,
                ShotsPerSeries = 0,
                MaxPerShot = 0,
                TimeText = "gemäß DSU-Sporthandbuch und Ausschreibung",
                Position = "gemäß DSU-Sporthandbuch",
                Calibers = "gemäß DSU-Kaliber- bzw. Wertungsklasse",
                Targets = parts[4],
                Description = "Offizielle Identität aus dem DSU-Sporthandbuch. Nur codeweise bestätigte, im W-Gleichserienmodell verlustfrei darstellbare Wertungen werden automatisch vorbelegt.",
                RuleStatus = "DSU-Sporthandbuch 2018 – für W-1.1.0.1 codeweise geprüft",
                ScoringMode = "Keine automatische Wertung, solange der Ablauf nicht verlustfrei im W-Modell darstellbar ist"
            };
            // Facts are applied before AddProfile, so the profile is handed over with its final
            // counts, distance and name. A code with no case in either switch, such as LPER1,
            // keeps the zeroed counts and the catalog texts.
            ApplyVerifiedDsuProfileFacts(profile);
            AddProfile(profile);
        }

        /// <summary>
        /// Fills an equal-series layout where shots fired and shots counted both equal series ×
        /// shots, and the maximum is that count times the per-shot maximum. For example, KPEL with
        /// 2, 10 and 3M gives 20 shots and a maximum of 60, and K13 with 10, 5 and 1M gives 50
        /// shots and 50.
        /// </summary>
        private static void SetNumericDsuProfile(DisciplineProfile profile, int series, int shotsPerSeries, decimal maxPerShot)
        {
            profile.SeriesCount = series;
            profile.ShotsPerSeries = shotsPerSeries;
            profile.MaxPerShot = maxPerShot;
            profile.TotalShotsFired = series * shotsPerSeries;
            profile.CountedShots = series * shotsPerSeries;
            profile.MaximumResult = series * shotsPerSeries * maxPerShot;
            // For generic profiles, this helper and SetSpecialDsuProfile are the only places in
            // this file that assign DetailLevel, since the generic initializer leaves it out.
            profile.DetailLevel = DisciplineDetailLevel.NumericScoring;
            profile.ScoringMode = "Gleichserienwertung; Ablauf und Ausschreibung zusätzlich prüfen";
        }

        /// <summary>
        /// Used for formats that do not fit equal series. The per-series fields are reset to zero
        /// and the totals are stored as given, so fired and counted shots may differ, for example
        /// 13 fired with 10 counted. A maximum of 0M is stored unchanged, and the scoring text
        /// names the manual parameters.
        /// </summary>
        private static void SetSpecialDsuProfile(DisciplineProfile profile, int totalShots, int countedShots, decimal maximumResult, string scoringMode)
        {
            profile.SeriesCount = 0;
            profile.ShotsPerSeries = 0;
            profile.MaxPerShot = 0;
            profile.TotalShotsFired = totalShots;
            profile.CountedShots = countedShots;
            profile.MaximumResult = maximumResult;
            profile.DetailLevel = DisciplineDetailLevel.Unstructured;
            profile.ScoringMode = scoringMode;
        }

        /// <summary>
        /// Two switches run in turn on the exact, case-sensitive code. The first sets counts and
        /// maxima, and sometimes distance or targets; the second only corrects names, distances,
        /// targets, calibers or source status. A code can appear in both: LRMoV2 gets 6×5 scoring
        /// from the first switch and "100 / 50 / 25 m" from the second.
        /// </summary>
        private static void ApplyVerifiedDsuProfileFacts(DisciplineProfile profile)
        {
            string code = profile.Code;
            switch (code)
            {
                // K2LV uses 4 series of 5 shots at 10 points, giving 20 shots and a maximum of
                // 200.
                case "K2LV":
                    SetNumericDsuProfile(profile, 4, 5, 10M);
                    break;
                // The catalog distance "25 m" is replaced by the stage list, and the 1-point
                // maximum per shot gives 10 × 5 × 1 = 50.
                case "K13":
                case "K13LV":
                    profile.Distance = "5 / 10 / 15 / 20 / 25 m";
                    SetNumericDsuProfile(profile, 10, 5, 1M);
                    break;
                case "K14LV":
                    SetNumericDsuProfile(profile, 5, 5, 10M);
                    break;
                // These three codes share one layout of 6 series of 5 at 1 point, giving 30 shots
                // and a maximum of 30.
                case "K17P/DAO":
                case "K17/P/DA":
                case "K17/R":
                    profile.Distance = "5 / 10 / 15 / 20 / 25 m";
                    SetNumericDsuProfile(profile, 6, 5, 1M);
                    break;
                case "K24LV":
                case "K27LV":
                    SetNumericDsuProfile(profile, 6, 5, 10M);
                    break;
                // KP/R gets separate distance lists for pistol and revolver, and 8 × 5 × 2M gives
                // 40 shots and a maximum of 80.
                case "KP/R":
                    profile.Distance = "Pistole 25/20/10/5 m; Revolver 25/20/15/10 m";
                    SetNumericDsuProfile(profile, 8, 5, 2M);
                    break;
                case "KPEL":
                    profile.Distance = "Gruppe 1: 25/50 m; Gruppe 2: 50/100 m";
                    SetNumericDsuProfile(profile, 2, 10, 3M);
                    break;
                case "LDG1":
                case "LDG2":
                case "LDG3":
                    SetNumericDsuProfile(profile, 4, 5, 10M);
                    break;
                case "LKS1":
                    SetNumericDsuProfile(profile, 2, 10, 10M);
                    break;
                // These fourteen long-arm codes share 4 series of 5 at 10 points, giving 20 shots
                // and a maximum of 200.
                case "LEL1":
                case "LEM1":
                case "LEM2":
                case "LEZ1":
                case "LEZ2":
                case "LLA":
                case "LRI1":
                case "LRI2":
                case "LRZ1":
                case "LRZ2":
                case "LHG1":
                case "LHG2":
                case "LHZ1":
                case "LHZ2":
                    SetNumericDsuProfile(profile, 4, 5, 10M);
                    break;
                // 2 × 10 at 10 points also gives 20 shots and 200, but it stores two series
                // instead of the four in the group above.
                case "LEL2":
                case "LRG1":
                case "LRG2":
                    SetNumericDsuProfile(profile, 2, 10, 10M);
                    break;
                // Only the 100 m multi-distance codes get a numeric layout here (6 × 5, maximum
                // 300). Their 50 m counterparts have no case in this switch and receive only a
                // distance list in the second switch.
                case "LRMoV2":
                case "LRMZ2":
                case "LHMoV2":
                case "LHMZ2":
                    SetNumericDsuProfile(profile, 6, 5, 10M);
                    break;
                // LEZ3 uses one series of 20 at 3 points, giving a maximum of 60.
                case "LEZ3":
                    SetNumericDsuProfile(profile, 1, 20, 3M);
                    break;
                // LPERH1 uses 2 series of 10 at 20 points, giving a maximum of 400.
                case "LPERH1":
                    SetNumericDsuProfile(profile, 2, 10, 20M);
                    break;
                case "LF3":
                case "LF4":
                    SetNumericDsuProfile(profile, 4, 5, 10M);
                    break;
                case "SHSA":
                    SetNumericDsuProfile(profile, 2, 10, 10M);
                    break;
                case "SHFR":
                    SetNumericDsuProfile(profile, 4, 5, 10M);
                    break;
                // K3 gets a new distance and target text, and the special helper stores 26 shots
                // with the given total maximum, because its scoring mixes plates and rings and has
                // no single per-shot maximum.
                case "K3":
                    profile.Distance = "15 m";
                    profile.Targets = "DSU-Ringscheibe B2 sowie 6 große und 10 kleine Metallziele";
                    SetSpecialDsuProfile(profile, 26, 26, 310M, "Klappfall-/Plate- und Ringwertung; nicht als einheitlicher Maximalwert je Schuss darstellbar");
                    break;
                // Both K15 codes store 40 shots fired and counted with a maximum of 40 and no
                // series layout, and their distance becomes the stage list.
                case "K15":
                case "K15LV":
                    profile.Distance = "5 / 10 / 15 / 20 / 25 m";
                    SetSpecialDsuProfile(profile, 40, 40, 40M, "16 Zeitabschnitte mit wechselnd 2 oder 3 Schuss; manuelle Parameter erforderlich");
                    break;
                case "K36LV":
                    SetSpecialDsuProfile(profile, 45, 45, 480M, "Ringwertung bis 450 plus Zeitwertung; manuelle Parameter erforderlich");
                    break;
                case "LF1":
                    profile.Distance = "50 / 35 / 25 / 15 m";
                    SetSpecialDsuProfile(profile, 20, 20, 0M, "Zonen 5/3/1 mit Zeitfaktor; manuelle Parameter erforderlich");
                    break;
                case "LF2":
                    profile.Distance = "50 / 35 / 25 / 15 m";
                    SetSpecialDsuProfile(profile, 20, 20, 130M, "Zonen 5/3/1 mit Zeitwertung; manuelle Parameter erforderlich");
                    break;
                case "LF5":
                    profile.Distance = "25 / 20 / 15 / 10 m";
                    SetSpecialDsuProfile(profile, 20, 20, 0M, "Zonen 5/3/1 mit Zeitfaktor; manuelle Parameter erforderlich");
                    break;
                // LKFT stores zero shots and a zero maximum, because two formats exist and the
                // scoring text leaves the choice open.
                case "LKFT":
                    profile.Distance = "76 m ± 1 m";
                    SetSpecialDsuProfile(profile, 0, 0, 0M, "Zwei offizielle Formate: 5×5 oder 3×15 Doubletten; Auswahl nach Ausschreibung");
                    break;
                // These fourteen muzzle-loader and breech-loader codes store 13 shots fired and 10
                // counted with a maximum of 100, which is 10 points for each counted shot.
                case "SVPP":
                case "SVPR1":
                case "SVPR2":
                case "SVSP":
                case "SVPG1":
                case "SVPG2":
                case "SVOG":
                case "SVFG":
                case "SVSG1":
                case "SVSG2":
                case "SVSM":
                case "SHG":
                case "SHKE1":
                case "SHKE2":
                    SetSpecialDsuProfile(profile, 13, 10, 100M, "13 Schuss, die besten 10 werden gewertet; manuelle Parameter erforderlich");
                    break;
                // SHKE3 keeps the 13-fired, 10-counted pattern but has a maximum of 30, which is 3
                // points for each counted shot under the 3/2/1 field scoring.
                case "SHKE3":
                    SetSpecialDsuProfile(profile, 13, 10, 30M, "13 Schuss, beste 10; Feldwertung 3/2/1; manuelle Parameter erforderlich");
                    break;
            }

            // This switch always runs after the first, so its assignments override both the
            // catalog text and the first switch. SHKE1, for example, keeps its 13/10/100 scoring,
            // but its distance changes from the catalog's "50 m" to "100 m".
            switch (code)
            {
                case "SVPR1":
                    profile.Name = "Perkussionsrevolver geschlossener Rahmen (gR.)";
                    break;
                case "SVPR2":
                    profile.Name = "Perkussionsrevolver offener Rahmen (oR.)";
                    break;
                // LLA is the only code in this file that sets SourceStatus, and it also rewrites
                // the name and calibers.
                case "LLA":
                    profile.Name = "Lever-Action- und Slide-Action-Repetiergewehr 50 m";
                    profile.Calibers = "DSU-Gruppen 1–4; Gruppe 4 laut Detailregel und offizieller Pokalliste 2026, Kapitelübersicht abweichend";
                    profile.SourceStatus = "Offizieller interner Quellenkonflikt zu Gruppe 4 sichtbar dokumentiert";
                    break;
                case "SHKE1":
                case "SHKE2":
                    profile.Distance = "100 m";
                    break;
                // These four cases narrow a combined catalog target such as "B5/B3" or "B4/B2" to
                // a single target.
                case "LEZ1":
                    profile.Targets = "B5";
                    break;
                case "LRG1":
                    profile.Targets = "B4";
                    break;
                case "LRI1":
                    profile.Targets = "B4";
                    break;
                case "LRZ1":
                    profile.Targets = "B5";
                    break;
                // The four 50 m multi-distance codes get a stage list in place of the catalog's
                // plain "50 m"; only the 100 m codes below also received scoring in the first
                // switch.
                case "LRMZ1":
                case "LHMZ1":
                case "LRMoV1":
                case "LHMoV1":
                    profile.Distance = "50 / 40 / 30 / 20 m";
                    break;
                case "LRMZ2":
                case "LHMZ2":
                case "LRMoV2":
                case "LHMoV2":
                    profile.Distance = "100 / 50 / 25 m";
                    break;
            }
        }
    }
}
