/*
 * Registers thirteen federation disciplines through AddProfile, each a DisciplineProfile at one of
 * three detail levels. NumericScoring profiles fix series count, shots per series and the per-shot
 * maximum, and their MaximumResult is the shot count times MaxPerShot. Unstructured profiles set
 * every count to zero and leave TotalShotsFired, CountedShots and MaximumResult unset.
 * FullyModeled profiles add a Stages list whose series and shots add up to the same totals as
 * SeriesCount times ShotsPerSeries. Description and RuleStatus tell the user which entries must be
 * checked against the class or tender.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Adds the DSB catalogue (disciplines of the DSB-Sportordnung) beside the built-in 2.10
        /// and 2.40, which it leaves as they are. Programmes that depend on the class or have
        /// several official variants carry zero counts and the Unstructured level, so their scoring
        /// is entered from the tender; Auflage disciplines score in tenths (10.9 per shot).
        /// </summary>
        private void AddDsbCatalog()
        {
            // DSB-Sportordnung, Teil 1 Gewehr.
            AddProfile(new DisciplineProfile { Federation = "DSB", WeaponType = "Druckluft", Code = "1.10", Name = "Luftgewehr 10 m", Distance = "10 m", SeriesCount = 4, ShotsPerSeries = 10, MaxPerShot = 10m, Position = "stehend freihändig", Calibers = "4,5 mm Druckluft", TimeText = "Zeitvorgabe gemäß aktueller DSB-Sportordnung und Klasse", Targets = "Luftgewehrscheibe 10 m", Description = "40-Schuss-Grundprofil; Schusszahl (20, 30, 40 oder 60) und Ring- oder Zehntelwertung nach Klasse und Ausschreibung prüfen.", RuleStatus = "DSB-Sportordnung Stand 01.01.2026 – Grundprofil", DetailLevel = DisciplineDetailLevel.NumericScoring, TotalShotsFired = 40, CountedShots = 40, MaximumResult = 400m });
            // The maximum follows from tenth scoring: 3 series of 10 shots make 30 shots, and 30 ×
            // 10.9 gives 327. The 1.10 profile above gives 4 × 10 × 10 = 400 the same way.
            // TotalShotsFired, CountedShots and MaximumResult are set by hand, so any change to
            // SeriesCount, ShotsPerSeries or MaxPerShot needs them changed too; the same holds for
            // 2.11 below.
            AddProfile(new DisciplineProfile { Federation = "DSB", WeaponType = "Druckluft", Code = "1.11", Name = "Luftgewehr Auflage 10 m", Distance = "10 m", SeriesCount = 3, ShotsPerSeries = 10, MaxPerShot = 10.9m, Position = "sitzend oder stehend aufgelegt", Calibers = "4,5 mm Druckluft", TimeText = "Zeitvorgabe gemäß aktueller DSB-Sportordnung", Targets = "Luftgewehrscheibe 10 m", Description = "30 Schuss mit Zehntelwertung (Auflageklassen); Klassenvorgaben prüfen.", RuleStatus = "DSB-Sportordnung Stand 01.01.2026 – Grundprofil", DetailLevel = DisciplineDetailLevel.NumericScoring, TotalShotsFired = 30, CountedShots = 30, MaximumResult = 327m });
            // The profile carries no counts or totals. Its Description and RuleStatus tell the
            // user that scoring is not automatic and must be entered by hand before saving.
            AddProfile(new DisciplineProfile { Federation = "DSB", WeaponType = "Langwaffe", Code = "1.20", Name = "Zimmerstutzen 15 m", Distance = "15 m", SeriesCount = 0, ShotsPerSeries = 0, MaxPerShot = 0m, Position = "stehend freihändig", Calibers = "4,65 mm Zimmerstutzen", TimeText = "gemäß DSB-Sportordnung", Targets = "Zimmerstutzenscheibe 15 m", Description = "Schusszahl nach Klasse und Ausschreibung; Wertung vor dem Speichern manuell eintragen.", RuleStatus = "DSB-Sportordnung Stand 01.01.2026 – Variantenprofil, keine automatische Wertung", DetailLevel = DisciplineDetailLevel.Unstructured });
            // Only the caliber is fixed here; position and shot count are left to the rules
            // because both depend on the class.
            AddProfile(new DisciplineProfile { Federation = "DSB", WeaponType = "Langwaffe", Code = "1.35", Name = "KK-Gewehr 100 m", Distance = "100 m", SeriesCount = 0, ShotsPerSeries = 0, MaxPerShot = 0m, Position = "gemäß DSB-Sportordnung", Calibers = ".22 l.r.", TimeText = "gemäß DSB-Sportordnung", Targets = "KK-Gewehrscheibe 100 m", Description = "Anschlag und Schusszahl nach Klasse und Ausschreibung; Wertung vor dem Speichern manuell eintragen.", RuleStatus = "DSB-Sportordnung Stand 01.01.2026 – Variantenprofil, keine automatische Wertung", DetailLevel = DisciplineDetailLevel.Unstructured });
            // The official variants are known, but they differ in shot count: 60 prone, or 3 × 20
            // = 60 or 3 × 40 = 120 in three positions. No single series grid fits, so the variants
            // are only named in the Description.
            AddProfile(new DisciplineProfile { Federation = "DSB", WeaponType = "Langwaffe", Code = "1.40", Name = "KK-Gewehr 50 m", Distance = "50 m", SeriesCount = 0, ShotsPerSeries = 0, MaxPerShot = 0m, Position = "liegend oder Dreistellungskampf (kniend, liegend, stehend)", Calibers = ".22 l.r.", TimeText = "gemäß DSB-Sportordnung", Targets = "KK-Gewehrscheibe 50 m", Description = "Offizielle Varianten: Liegendkampf (60 Schuss) sowie Dreistellungskampf 3×20 oder 3×40 je nach Klasse. Wertung nach Ausschreibung manuell festlegen.", RuleStatus = "DSB-Sportordnung Stand 01.01.2026 – Variantenprofil, keine automatische Wertung", DetailLevel = DisciplineDetailLevel.Unstructured });
            // DSB-Sportordnung, Teil 2 Pistole (2.10 und 2.40 sind oben fest hinterlegt).
            AddProfile(new DisciplineProfile { Federation = "DSB", WeaponType = "Druckluft", Code = "2.11", Name = "Luftpistole Auflage 10 m", Distance = "10 m", SeriesCount = 3, ShotsPerSeries = 10, MaxPerShot = 10.9m, Position = "stehend, Pistole aufgelegt", Calibers = "4,5 mm Druckluft", TimeText = "Zeitvorgabe gemäß aktueller DSB-Sportordnung", Targets = "Luftpistolenscheibe", Description = "30 Schuss mit Zehntelwertung (Auflageklassen); Klassenvorgaben prüfen.", RuleStatus = "DSB-Sportordnung Stand 01.01.2026 – Grundprofil", DetailLevel = DisciplineDetailLevel.NumericScoring, TotalShotsFired = 30, CountedShots = 30, MaximumResult = 327m });
            // A precision part and a rapid-fire part on different targets cannot be written as
            // equal series, so this programme is kept Unstructured with zero counts and scoring
            // set by hand.
            AddProfile(new DisciplineProfile { Federation = "DSB", WeaponType = "Druckluft", Code = "2.17", Name = "Luftpistole Mehrkampf 10 m", Distance = "10 m", SeriesCount = 0, ShotsPerSeries = 0, MaxPerShot = 0m, Position = "stehend, freihändig, einhändig", Calibers = "4,5 mm Druckluft", TimeText = "Präzisions- und Schnellfeuerteil gemäß DSB-Sportordnung", Targets = "Luftpistolenscheibe und Klappscheiben", Description = "Mehrkampf aus Präzisions- und Schnellfeuerteil; nicht als Gleichserienwertung darstellbar. Wertung nach Ausschreibung manuell festlegen.", RuleStatus = "DSB-Sportordnung Stand 01.01.2026 – Sonderwertung, keine automatische Wertung", DetailLevel = DisciplineDetailLevel.Unstructured });
            // A straight 60-shot programme of 6 × 10 shots at 10 each gives 600; 40-shot classes
            // are left to manual adjustment as the Description says. The three FullyModeled
            // profiles that follow keep their Stages in step with the series fields. 2.30 has 6
            // stages of 2 × 5, totalling 60, against 12 × 5. 2.45 has 2 stages of 6 × 5, also 60.
            // 3.10 has 2 stages of 2 × 10, totalling 40, against 4 × 10, giving 400 at 10 per
            // shot.
            AddProfile(new DisciplineProfile { Federation = "DSB", WeaponType = "Kurzwaffe", Code = "2.20", Name = "Freie Pistole 50 m", Distance = "50 m", SeriesCount = 6, ShotsPerSeries = 10, MaxPerShot = 10m, Position = "stehend, freihändig, einhändig", Calibers = ".22 l.r.", TimeText = "Zeitvorgabe gemäß aktueller DSB-Sportordnung und Klasse", Targets = "Präzisionsscheibe 50 m Pistole", Description = "60-Schuss-Programm; Klassen mit 40 Schuss gemäß Ausschreibung anpassen.", RuleStatus = "DSB-Sportordnung Stand 01.01.2026 – Grundprofil", DetailLevel = DisciplineDetailLevel.NumericScoring, TotalShotsFired = 60, CountedShots = 60, MaximumResult = 600m });
            // 2 × 30 Schuss: je zwei 5-Schuss-Serien in 8, 6 und 4 Sekunden auf fünf Scheiben.
            AddProfile(new DisciplineProfile
            {
                Federation = "DSB", WeaponType = "Kurzwaffe", Code = "2.30", Name = "Olympische Schnellfeuerpistole 25 m", Distance = "25 m", SeriesCount = 12, ShotsPerSeries = 5, MaxPerShot = 10m,
                Position = "stehend, freihändig, einhändig", Calibers = ".22 l.r.", TimeText = "je Programmhälfte 2 Serien in 8 s, 2 Serien in 6 s, 2 Serien in 4 s", Targets = "5 Schnellfeuerscheiben 25 m",
                Description = "60 Schuss in zwei Programmhälften zu je 30 Schuss; jede Serie mit einem Schuss auf jede der fünf Scheiben.", RuleStatus = "DSB-Sportordnung Stand 01.01.2026 – Ablauf geprüft",
                DetailLevel = DisciplineDetailLevel.FullyModeled, TotalShotsFired = 60, CountedShots = 60, MaximumResult = 600m,
                Stages = new List<DisciplineStage>
                {
                    new DisciplineStage { Title = "1. Hälfte 8 s", Distance = "25 m", Series = 2, ShotsPerSeries = 5, Time = "8 s je Serie" },
                    new DisciplineStage { Title = "1. Hälfte 6 s", Distance = "25 m", Series = 2, ShotsPerSeries = 5, Time = "6 s je Serie" },
                    new DisciplineStage { Title = "1. Hälfte 4 s", Distance = "25 m", Series = 2, ShotsPerSeries = 5, Time = "4 s je Serie" },
                    new DisciplineStage { Title = "2. Hälfte 8 s", Distance = "25 m", Series = 2, ShotsPerSeries = 5, Time = "8 s je Serie" },
                    new DisciplineStage { Title = "2. Hälfte 6 s", Distance = "25 m", Series = 2, ShotsPerSeries = 5, Time = "6 s je Serie" },
                    new DisciplineStage { Title = "2. Hälfte 4 s", Distance = "25 m", Series = 2, ShotsPerSeries = 5, Time = "4 s je Serie" }
                }
            });
            // 30 Schuss Präzision in 6 Serien zu 5 min, danach 30 Schuss Duell in 6 Serien
            // (je Schuss 3 s Sichtzeit, 7 s Pause).
            AddProfile(new DisciplineProfile
            {
                Federation = "DSB", WeaponType = "Kurzwaffe", Code = "2.45", Name = "Zentralfeuerpistole 30/38 25 m", Distance = "25 m", SeriesCount = 12, ShotsPerSeries = 5, MaxPerShot = 10m,
                Position = "stehend, freihändig, einhändig", Calibers = "Zentralfeuer .30 bis .38", TimeText = "Präzision 5 min je Serie; Duell 3 s Sichtzeit je Schuss", Targets = "Präzisionsscheibe 25 m / Duellscheibe",
                Description = "60 Schuss: Präzisionsteil und Duellteil zu je 30 Schuss.", RuleStatus = "DSB-Sportordnung Stand 01.01.2026 – Ablauf geprüft",
                DetailLevel = DisciplineDetailLevel.FullyModeled, TotalShotsFired = 60, CountedShots = 60, MaximumResult = 600m,
                Stages = new List<DisciplineStage>
                {
                    new DisciplineStage { Title = "Präzision", Distance = "25 m", Series = 6, ShotsPerSeries = 5, Time = "5 min je Serie" },
                    new DisciplineStage { Title = "Duell", Distance = "25 m", Series = 6, ShotsPerSeries = 5, Time = "3 s Sichtzeit je Schuss" }
                }
            });
            // DSB-Sportordnung, Teil 3 Laufende Scheibe: 20 langsame (5 s) und 20 schnelle
            // (2,5 s) Läufe.
            AddProfile(new DisciplineProfile
            {
                Federation = "DSB", WeaponType = "Laufende Scheibe", Code = "3.10", Name = "Laufende Scheibe 10 m", Distance = "10 m", SeriesCount = 4, ShotsPerSeries = 10, MaxPerShot = 10m,
                Position = "stehend freihändig", Calibers = "4,5 mm Druckluft, Zielfernrohr", TimeText = "langsamer Lauf 5 s, schneller Lauf 2,5 s", Targets = "Laufende-Scheibe-Scheibe 10 m",
                Description = "40-Schuss-Grundprofil aus langsamen und schnellen Läufen; Schusszahl nach Klasse und Ausschreibung prüfen.", RuleStatus = "DSB-Sportordnung Stand 01.01.2026 – Grundprofil",
                DetailLevel = DisciplineDetailLevel.FullyModeled, TotalShotsFired = 40, CountedShots = 40, MaximumResult = 400m,
                Stages = new List<DisciplineStage>
                {
                    new DisciplineStage { Title = "Langsamer Lauf", Distance = "10 m", Series = 2, ShotsPerSeries = 10, Time = "5 s je Lauf" },
                    new DisciplineStage { Title = "Schneller Lauf", Distance = "10 m", Series = 2, ShotsPerSeries = 10, Time = "2,5 s je Lauf" }
                }
            });
            // DSB-Sportordnung, Teil 5 Armbrust.
            AddProfile(new DisciplineProfile { Federation = "DSB", WeaponType = "Armbrust", Code = "5.10", Name = "Armbrust 10 m", Distance = "10 m", SeriesCount = 0, ShotsPerSeries = 0, MaxPerShot = 0m, Position = "stehend freihändig", Calibers = "Matcharmbrust 10 m", TimeText = "gemäß DSB-Sportordnung", Targets = "Armbrustscheibe 10 m", Description = "Schusszahl nach Klasse und Ausschreibung; Wertung vor dem Speichern manuell eintragen.", RuleStatus = "DSB-Sportordnung Stand 01.01.2026 – Variantenprofil, keine automatische Wertung", DetailLevel = DisciplineDetailLevel.Unstructured });
            // Kneeling and standing with class-dependent shot counts leave no fixed series size.
            // Like 5.10, this profile therefore carries zero counts, no MaximumResult and the
            // Unstructured level.
            AddProfile(new DisciplineProfile { Federation = "DSB", WeaponType = "Armbrust", Code = "5.20", Name = "Armbrust 30 m international", Distance = "30 m", SeriesCount = 0, ShotsPerSeries = 0, MaxPerShot = 0m, Position = "kniend und stehend", Calibers = "Armbrust international", TimeText = "gemäß DSB-Sportordnung", Targets = "Armbrustscheibe 30 m", Description = "Anschlagsarten und Schusszahl nach Klasse und Ausschreibung; Wertung vor dem Speichern manuell eintragen.", RuleStatus = "DSB-Sportordnung Stand 01.01.2026 – Variantenprofil, keine automatische Wertung", DetailLevel = DisciplineDetailLevel.Unstructured });
        }
    }
}
