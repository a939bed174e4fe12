/*
 * Fills the discipline catalog with profiles for the "BSSB" and "BDMP" federations, and manages
 * the lifetime of a form instance that a dashboard can keep and reuse. Each catalog entry goes
 * through AddProfile, which files it under a key built from federation, weapon type and code. The
 * BDMP method can then find its own entries in the shared disciplines collection and rewrite them
 * in place. The shutdown, disconnect and reload methods report a bool and a failure message
 * instead of throwing, and they share the hasUnsavedChanges flag, the participant-draft check and
 * the current competition. TryPrepareClientDisconnect checks the network client's state and then
 * defers to TryPrepareDashboardShutdown, while ReleaseDashboardReusableInstance undoes the reuse
 * flag, timer, lock and event subscription before disposing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Resources;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Registers one profile per discipline code, in a fixed order. Entries with one series, a
        /// shot count and 10 as the top value per shot carry a full scoring frame. For example,
        /// B.01 holds one series of 40 shots worth at most 10 each, even though its time text
        /// describes eight groups of five. Entries with variants or conflicting sources keep
        /// SeriesCount, ShotsPerSeries and MaxPerShot at zero and are marked Unstructured, so their
        /// scoring is entered by hand.
        /// </summary>
        private void AddBssbCatalog()
        {
            // BSSB-Regelheft, Stand 11/2025.
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Druckluft", Code = "B.01", Name = "Mehrschüssiges Luftgewehr 10 m", Distance = "10 m", SeriesCount = 1, ShotsPerSeries = 40, MaxPerShot = 10m, Position = "stehend freihändig", Calibers = "4,5 mm", TimeText = "8 Serien à 5 Schuss, je 20 Sekunden", Targets = "Klappscheiben, Scheibe Nr. 9 modifiziert", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BSSB-Regelheft, Stand 11/2025 – Grundprofil" });
            // Zero series, zero shots and a zero maximum, together with the Unstructured level, is
            // the pattern used here for entries that must not be scored automatically. The
            // description text tells the user to enter the scoring before saving.
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Druckluft", Code = "B.07", Name = "Luftgewehr 50 m", Distance = "50 m", SeriesCount = 0, ShotsPerSeries = 0, MaxPerShot = 0m, Position = "gemäß BSSB-Regelheft", Calibers = "4,5 mm", TimeText = "gemäß BSSB-Regelheft", Targets = "gemäß BSSB-Regelheft", Description = "Offizieller Quellenkonflikt: Das Gesamtregelheft verweist auf mehrere DSB-Programme, die Liste B nennt abweichend ein festes 3×20-Programm. Wertung vor dem Speichern nach Regelheft und Ausschreibung manuell eintragen.", RuleStatus = "BSSB-Regelheft, Stand 11/2025 / Liste B 08.07.2025 – Quellenkonflikt, keine automatische Wertung", DetailLevel = DisciplineDetailLevel.Unstructured });
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Langwaffe", Code = "B.08", Name = "Zielfernrohrgewehr 50 m", Distance = "50 m", SeriesCount = 1, ShotsPerSeries = 30, MaxPerShot = 10m, Position = "gemäß BSSB-Regelheft", Calibers = "gemäß BSSB-Regelheft", TimeText = "gemäß BSSB-Regelheft", Targets = "gemäß BSSB-Regelheft", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BSSB-Regelheft, Stand 11/2025 – Grundprofil" });
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Langwaffe", Code = "B.09", Name = "Zielfernrohrgewehr 100 m", Distance = "100 m", SeriesCount = 1, ShotsPerSeries = 30, MaxPerShot = 10m, Position = "gemäß BSSB-Regelheft", Calibers = "gemäß BSSB-Regelheft", TimeText = "gemäß BSSB-Regelheft", Targets = "gemäß BSSB-Regelheft", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BSSB-Regelheft, Stand 11/2025 – Grundprofil" });
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Langwaffe", Code = "B.10", Name = "Wehrmanngewehr", Distance = "gemäß BSSB-Regelheft", SeriesCount = 1, ShotsPerSeries = 30, MaxPerShot = 10m, Position = "gemäß BSSB-Regelheft", Calibers = "gemäß BSSB-Regelheft", TimeText = "gemäß BSSB-Regelheft", Targets = "gemäß BSSB-Regelheft", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BSSB-Regelheft, Stand 11/2025 – Grundprofil" });
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Langwaffe", Code = "B.11", Name = "Bayerisches Ordonnanzgewehr", Distance = "gemäß BSSB-Regelheft", SeriesCount = 1, ShotsPerSeries = 40, MaxPerShot = 10m, Position = "gemäß BSSB-Regelheft", Calibers = "gemäß BSSB-Regelheft", TimeText = "gemäß BSSB-Regelheft", Targets = "gemäß BSSB-Regelheft", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BSSB-Regelheft, Stand 11/2025 – Grundprofil" });
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Langwaffe", Code = "B.12", Name = "Unterhebel A (Lever Action)", Distance = "gemäß BSSB-Regelheft", SeriesCount = 1, ShotsPerSeries = 40, MaxPerShot = 10m, Position = "gemäß BSSB-Regelheft", Calibers = "gemäß BSSB-Regelheft", TimeText = "gemäß BSSB-Regelheft", Targets = "gemäß BSSB-Regelheft", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BSSB-Regelheft, Stand 11/2025 – Grundprofil" });
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Langwaffe", Code = "B.13", Name = "Unterhebel B (Lever Action)", Distance = "gemäß BSSB-Regelheft", SeriesCount = 1, ShotsPerSeries = 40, MaxPerShot = 10m, Position = "gemäß BSSB-Regelheft", Calibers = "gemäß BSSB-Regelheft", TimeText = "gemäß BSSB-Regelheft", Targets = "gemäß BSSB-Regelheft", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BSSB-Regelheft, Stand 11/2025 – Grundprofil" });
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Langwaffe", Code = "B.14", Name = "Unterhebel C (Lever Action)", Distance = "gemäß BSSB-Regelheft", SeriesCount = 1, ShotsPerSeries = 40, MaxPerShot = 10m, Position = "gemäß BSSB-Regelheft", Calibers = "gemäß BSSB-Regelheft", TimeText = "gemäß BSSB-Regelheft", Targets = "gemäß BSSB-Regelheft", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BSSB-Regelheft, Stand 11/2025 – Grundprofil" });
            // Unlike B.07, this source conflict still keeps a structured frame, because the shot
            // count of 40 is treated as confirmed while the other parameters stay as open text.
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Langwaffe", Code = "B.15", Name = "KK-Mehrladergewehr", Distance = "gemäß BSSB-Regelheft", SeriesCount = 1, ShotsPerSeries = 40, MaxPerShot = 10m, Position = "gemäß BSSB-Regelheft", Calibers = ".22 l.r.", TimeText = "gemäß BSSB-Regelheft", Targets = "gemäß BSSB-Regelheft", Description = "40 Schuss sind bestätigt; weitere Parameter widersprechen sich in offiziellen BSSB-Quellen und bleiben ausdrücklich offen.", RuleStatus = "BSSB Liste B 08.07.2025 / Gesamtregelheft 11/2025 – Quellenkonflikt sichtbar" });
            // Variant profiles such as this one keep Distance as a combined text ("100 m / 130
            // m"), because the choice between the variants is made per competition and not by the
            // profile.
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Langwaffe", Code = "B.16", Name = "Feuerstutzen", Distance = "100 m / 130 m", SeriesCount = 0, ShotsPerSeries = 0, MaxPerShot = 0m, Position = "stehend", Calibers = "gemäß BSSB-Regelheft", TimeText = "gemäß BSSB-Regelheft", Targets = "gemäß BSSB-Regelheft", Description = "Offizielle Varianten: 15 oder 30 Schuss auf 100 m oder 130 m. Wertung und Distanz nach Ausschreibung manuell festlegen.", RuleStatus = "BSSB-Regelheft, Stand 11/2025 – Variantenprofil, keine automatische Wertung", DetailLevel = DisciplineDetailLevel.Unstructured });
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Langwaffe", Code = "B.17", Name = "Traditioneller Zimmerstutzen", Distance = "10 m / 15 m", SeriesCount = 0, ShotsPerSeries = 0, MaxPerShot = 0m, Position = "stehend", Calibers = "4,65 mm", TimeText = "gemäß BSSB-Regelheft", Targets = "gemäß BSSB-Regelheft", Description = "Offizielle Distanzvarianten: 10 m oder 15 m. Wertung und Distanz nach Ausschreibung manuell festlegen.", RuleStatus = "BSSB-Regelheft, Stand 11/2025 – Variantenprofil, keine automatische Wertung", DetailLevel = DisciplineDetailLevel.Unstructured });
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Druckluft", Code = "B.20", Name = "Mehrschüssige Luftpistole 10 m", Distance = "10 m", SeriesCount = 0, ShotsPerSeries = 0, MaxPerShot = 0m, Position = "stehend freihändig", Calibers = "4,5 mm", TimeText = "gemäß BSSB-Regelheft", Targets = "BSSB/DSB-Mehrschussscheibe", Description = "Offizielle Varianten: 30 oder 60 Schuss. Wertung vor dem Speichern nach Ausschreibung manuell festlegen.", RuleStatus = "BSSB-Regelheft, Stand 11/2025 – Variantenprofil, keine automatische Wertung", DetailLevel = DisciplineDetailLevel.Unstructured });
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Kurzwaffe", Code = "B.21", Name = "Großkaliber-Kombinationswettbewerb", Distance = "25 m", SeriesCount = 1, ShotsPerSeries = 40, MaxPerShot = 10m, Position = "stehend freihändig", Calibers = "Großkaliber gemäß Regelheft", TimeText = "gemäß BSSB-Regelheft", Targets = "gemäß BSSB-Regelheft", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BSSB-Regelheft, Stand 11/2025 – Grundprofil" });
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Kurzwaffe", Code = "B.24", Name = "Ordonnanzpistole/-revolver", Distance = "25 m", SeriesCount = 1, ShotsPerSeries = 40, MaxPerShot = 10m, Position = "stehend freihändig", Calibers = "gemäß BSSB-Regelheft", TimeText = "gemäß BSSB-Regelheft", Targets = "gemäß BSSB-Regelheft", Description = "Offizielle Quellen widersprechen sich bei Programmparametern; vor Nutzung Ausschreibung prüfen.", RuleStatus = "BSSB Liste B 08.07.2025 / Gesamtregelheft 11/2025 – Quellenkonflikt sichtbar" });
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Kurzwaffe", Code = "B.25", Name = "Großkalibersportpistole 25 m", Distance = "25 m", SeriesCount = 1, ShotsPerSeries = 60, MaxPerShot = 10m, Position = "stehend freihändig", Calibers = "gemäß BSSB-Regelheft", TimeText = "gemäß BSSB-Regelheft", Targets = "gemäß BSSB-Regelheft", Description = "60 Schuss sind bestätigt; weitere Parameter widersprechen sich in offiziellen BSSB-Quellen und bleiben ausdrücklich offen.", RuleStatus = "BSSB Liste B 08.07.2025 / Gesamtregelheft 11/2025 – Quellenkonflikt sichtbar" });
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Kurzwaffe", Code = "B.26", Name = "Alte Scheibenpistole", Distance = "25 m", SeriesCount = 1, ShotsPerSeries = 30, MaxPerShot = 10m, Position = "stehend freihändig", Calibers = "gemäß BSSB-Regelheft", TimeText = "gemäß BSSB-Regelheft", Targets = "gemäß BSSB-Regelheft", Description = "Offizielle Quellen widersprechen sich bei Programmparametern; vor Nutzung Ausschreibung prüfen.", RuleStatus = "BSSB Liste B 08.07.2025 / Gesamtregelheft 11/2025 – Quellenkonflikt sichtbar" });
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Kurzwaffe", Code = "B.27", Name = "KK-Klappscheibe 25 m", Distance = "25 m", SeriesCount = 1, ShotsPerSeries = 40, MaxPerShot = 10m, Position = "stehend freihändig", Calibers = ".22 l.r.", TimeText = "gemäß BSSB-Regelheft", Targets = "BSSB-Klappscheiben", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BSSB-Regelheft, Stand 11/2025 – Grundprofil" });
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Kurzwaffe", Code = "B.28", Name = "GK-Klappscheibe 25 m", Distance = "25 m", SeriesCount = 1, ShotsPerSeries = 40, MaxPerShot = 10m, Position = "stehend freihändig", Calibers = "Großkaliber gemäß Regelheft", TimeText = "gemäß BSSB-Regelheft", Targets = "BSSB-Klappscheiben", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BSSB-Regelheft, Stand 11/2025 – Grundprofil" });
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Kurzwaffe", Code = "B.29", Name = "BSSB Sportrevolver KK", Distance = "25 m", SeriesCount = 1, ShotsPerSeries = 40, MaxPerShot = 10m, Position = "stehend freihändig", Calibers = ".22 l.r.", TimeText = "gemäß BSSB-Regelheft", Targets = "gemäß BSSB-Regelheft", Description = "Offizielle Quellen widersprechen sich bei Programmparametern; vor Nutzung Ausschreibung prüfen.", RuleStatus = "BSSB Liste B 08.07.2025 / Gesamtregelheft 11/2025 – Quellenkonflikt sichtbar" });
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Kurzwaffe", Code = "B.30", Name = "BSSB Schnellfeuerpistole", Distance = "25 m", SeriesCount = 1, ShotsPerSeries = 60, MaxPerShot = 10m, Position = "stehend freihändig", Calibers = "gemäß BSSB-Regelheft", TimeText = "gemäß BSSB-Regelheft", Targets = "BSSB-Klapp-/Schnellfeuerscheiben", Description = "60 Schuss gemäß bestätigtem BSSB-Programm; Ausschreibung zusätzlich prüfen.", RuleStatus = "BSSB-Regelheft, Stand 11/2025 – Schusszahl codeweise geprüft" });
            AddProfile(new DisciplineProfile { Federation = "BSSB", WeaponType = "Kurzwaffe", Code = "B.31", Name = "BSSB Klappscheibe für Reflexvisier", Distance = "25 m", SeriesCount = 1, ShotsPerSeries = 40, MaxPerShot = 10m, Position = "stehend freihändig", Calibers = "gemäß BSSB-Regelheft", TimeText = "gemäß BSSB-Regelheft", Targets = "BSSB-Klappscheiben", Description = "Offizielle Quellen widersprechen sich bei Programmparametern; vor Nutzung Ausschreibung prüfen.", RuleStatus = "BSSB Liste B 08.07.2025 / Gesamtregelheft 11/2025 – Quellenkonflikt sichtbar" });
        }

        /// <summary>
        /// Adds BDMP profiles with complete fields and then, in the same call, turns every one of
        /// them into a non-selectable alias. The fourteen codes added below are exactly the
        /// fourteen codes in legacyAliases, so none of them keeps a scoring frame after this
        /// method. Only the descriptive fields, such as Name, Distance, Calibers and Targets,
        /// survive from the initial values.
        /// </summary>
        private void AddBdmpCatalog()
        {
            // BDMP-Sportordnung, Stand 24.02.2026.
            AddProfile(new DisciplineProfile { Federation = "BDMP", WeaponType = "Kurzwaffe", Code = "DP 1", Name = "Dienstpistole 1", Distance = "25 m", SeriesCount = 1, ShotsPerSeries = 20, MaxPerShot = 10m, Position = "gemäß BDMP-Sportordnung", Calibers = "gemäß Disziplin", TimeText = "gemäß BDMP-Sportordnung", Targets = "ISSF 25m/50m Pistole", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BDMP-Sportordnung 24.02.2026 – Scheibenzuordnung geprüft, Detailablauf gemäß Disziplinteil" });
            // Every BDMP entry starts as one series of 20 shots with at most 10 per shot. These
            // numbers are overwritten by the alias loop below before the method returns.
            AddProfile(new DisciplineProfile { Federation = "BDMP", WeaponType = "Kurzwaffe", Code = "DP 2", Name = "Dienstpistole 2", Distance = "25 m", SeriesCount = 1, ShotsPerSeries = 20, MaxPerShot = 10m, Position = "gemäß BDMP-Sportordnung", Calibers = "gemäß Disziplin", TimeText = "gemäß BDMP-Sportordnung", Targets = "ISSF 25m/50m Pistole", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BDMP-Sportordnung 24.02.2026 – Scheibenzuordnung geprüft, Detailablauf gemäß Disziplinteil" });
            AddProfile(new DisciplineProfile { Federation = "BDMP", WeaponType = "Kurzwaffe", Code = "DP 3", Name = "Dienstpistole 3", Distance = "25 m", SeriesCount = 1, ShotsPerSeries = 20, MaxPerShot = 10m, Position = "gemäß BDMP-Sportordnung", Calibers = "gemäß Disziplin", TimeText = "gemäß BDMP-Sportordnung", Targets = "ISSF 25m/50m Pistole", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BDMP-Sportordnung 24.02.2026 – Scheibenzuordnung geprüft, Detailablauf gemäß Disziplinteil" });
            AddProfile(new DisciplineProfile { Federation = "BDMP", WeaponType = "Kurzwaffe", Code = "DR 1", Name = "Dienstrevolver 1", Distance = "25 m", SeriesCount = 1, ShotsPerSeries = 20, MaxPerShot = 10m, Position = "gemäß BDMP-Sportordnung", Calibers = "gemäß Disziplin", TimeText = "gemäß BDMP-Sportordnung", Targets = "ISSF 25m/50m Pistole", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BDMP-Sportordnung 24.02.2026 – Scheibenzuordnung geprüft, Detailablauf gemäß Disziplinteil" });
            AddProfile(new DisciplineProfile { Federation = "BDMP", WeaponType = "Kurzwaffe", Code = "SP", Name = "Sportpistole", Distance = "25 m", SeriesCount = 1, ShotsPerSeries = 20, MaxPerShot = 10m, Position = "gemäß BDMP-Sportordnung", Calibers = "gemäß Disziplin", TimeText = "gemäß BDMP-Sportordnung", Targets = "ISSF 25m/50m Pistole", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BDMP-Sportordnung 24.02.2026 – Scheibenzuordnung geprüft, Detailablauf gemäß Disziplinteil" });
            AddProfile(new DisciplineProfile { Federation = "BDMP", WeaponType = "Kurzwaffe", Code = "SP 3", Name = "Sportpistole 3", Distance = "25 m", SeriesCount = 1, ShotsPerSeries = 20, MaxPerShot = 10m, Position = "gemäß BDMP-Sportordnung", Calibers = "gemäß Disziplin", TimeText = "gemäß BDMP-Sportordnung", Targets = "ISSF 25m Duell", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BDMP-Sportordnung 24.02.2026 – Scheibenzuordnung geprüft, Detailablauf gemäß Disziplinteil" });
            AddProfile(new DisciplineProfile { Federation = "BDMP", WeaponType = "Kurzwaffe", Code = "SP 4", Name = "Sportpistole 4", Distance = "25 m", SeriesCount = 1, ShotsPerSeries = 20, MaxPerShot = 10m, Position = "gemäß BDMP-Sportordnung", Calibers = "gemäß Disziplin", TimeText = "gemäß BDMP-Sportordnung", Targets = "ISSF 25m Duell", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BDMP-Sportordnung 24.02.2026 – Scheibenzuordnung geprüft, Detailablauf gemäß Disziplinteil" });
            AddProfile(new DisciplineProfile { Federation = "BDMP", WeaponType = "Langwaffe", Code = "SG 1", Name = "Sportgewehr 1", Distance = "100 m", SeriesCount = 1, ShotsPerSeries = 20, MaxPerShot = 10m, Position = "gemäß BDMP-Sportordnung", Calibers = "gemäß Disziplin", TimeText = "gemäß BDMP-Sportordnung", Targets = "BDMP-Scheibe Nr. 1, 100 m", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BDMP-Sportordnung 24.02.2026 – Scheibenzuordnung geprüft, Detailablauf gemäß Disziplinteil" });
            AddProfile(new DisciplineProfile { Federation = "BDMP", WeaponType = "Langwaffe", Code = "SG 2", Name = "Sportgewehr 2", Distance = "300 m", SeriesCount = 1, ShotsPerSeries = 20, MaxPerShot = 10m, Position = "gemäß BDMP-Sportordnung", Calibers = "gemäß Disziplin", TimeText = "gemäß BDMP-Sportordnung", Targets = "BDMP-Scheibe Nr. 2 / ISSF 300 m", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BDMP-Sportordnung 24.02.2026 – Scheibenzuordnung geprüft, Detailablauf gemäß Disziplinteil" });
            AddProfile(new DisciplineProfile { Federation = "BDMP", WeaponType = "Langwaffe", Code = "CISM 100", Name = "CISM-Gewehr 100 m", Distance = "100 m", SeriesCount = 1, ShotsPerSeries = 20, MaxPerShot = 10m, Position = "gemäß BDMP-Sportordnung", Calibers = "gemäß Disziplin", TimeText = "gemäß BDMP-Sportordnung", Targets = "BDMP-Scheibe Nr. 1, 100 m", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BDMP-Sportordnung 24.02.2026 – Scheibenzuordnung geprüft, Detailablauf gemäß Disziplinteil" });
            AddProfile(new DisciplineProfile { Federation = "BDMP", WeaponType = "Langwaffe", Code = "CISM 300", Name = "CISM-Gewehr 300 m", Distance = "300 m", SeriesCount = 1, ShotsPerSeries = 20, MaxPerShot = 10m, Position = "gemäß BDMP-Sportordnung", Calibers = "gemäß Disziplin", TimeText = "gemäß BDMP-Sportordnung", Targets = "BDMP-Scheibe Nr. 2 / ISSF 300 m", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BDMP-Sportordnung 24.02.2026 – Scheibenzuordnung geprüft, Detailablauf gemäß Disziplinteil" });
            AddProfile(new DisciplineProfile { Federation = "BDMP", WeaponType = "Langwaffe", Code = ".30 M1 25", Name = ".30 M1 Carbine 25 m", Distance = "25 m", SeriesCount = 1, ShotsPerSeries = 20, MaxPerShot = 10m, Position = "gemäß BDMP-Sportordnung", Calibers = ".30 Carbine", TimeText = "gemäß BDMP-Sportordnung", Targets = "BDMP-Scheibe Nr. 1, reduziert für 25 m", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BDMP-Sportordnung 24.02.2026 – Scheibenzuordnung geprüft, Detailablauf gemäß Disziplinteil" });
            AddProfile(new DisciplineProfile { Federation = "BDMP", WeaponType = "Langwaffe", Code = ".30 M1 50", Name = ".30 M1 Carbine 50 m", Distance = "50 m", SeriesCount = 1, ShotsPerSeries = 20, MaxPerShot = 10m, Position = "gemäß BDMP-Sportordnung", Calibers = ".30 Carbine", TimeText = "gemäß BDMP-Sportordnung", Targets = "BDMP-Scheibe Nr. 1, reduziert für 50 m", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BDMP-Sportordnung 24.02.2026 – Scheibenzuordnung geprüft, Detailablauf gemäß Disziplinteil" });
            AddProfile(new DisciplineProfile { Federation = "BDMP", WeaponType = "Langwaffe", Code = ".30 M1 100", Name = ".30 M1 Carbine 100 m", Distance = "100 m", SeriesCount = 1, ShotsPerSeries = 20, MaxPerShot = 10m, Position = "gemäß BDMP-Sportordnung", Calibers = ".30 Carbine", TimeText = "gemäß BDMP-Sportordnung", Targets = "BDMP-Scheibe Nr. 1, 100 m", Description = "Strukturierter Katalogeintrag. Verbindlich sind die aktuelle Sportordnung und die konkrete Ausschreibung.", RuleStatus = "BDMP-Sportordnung 24.02.2026 – Scheibenzuordnung geprüft, Detailablauf gemäß Disziplinteil" });

            // Alias rows must not appear as selectable disciplines. They remain addressable for legacy saved
            // data, whose profile/scoring snapshots are retained independently.
            string[] legacyAliases = { "DP 1", "DP 2", "DP 3", "DR 1", "SP", "SP 3", "SP 4", "SG 1", "SG 2", "CISM 100", "CISM 300", ".30 M1 25", ".30 M1 50", ".30 M1 100" };
            // The filter compares federation and code case-insensitively. It therefore also
            // catches any profile already in the collection under federation "BDMP" with one of
            // these codes, not only the ones added just above. ToArray takes a snapshot of the
            // matches before the loop changes them.
            foreach (DisciplineProfile profile in disciplines.Values.Where(profile => string.Equals(profile.Federation, "BDMP", StringComparison.OrdinalIgnoreCase) && legacyAliases.Contains(profile.Code, StringComparer.OrdinalIgnoreCase)).ToArray())
            {
                // Setting Selectable to false is what keeps the alias out of new selections. The
                // entry stays in disciplines, so saved data that refers to it can still resolve
                // it.
                profile.Selectable = false;
                // Series, shot and maximum fields are zeroed together with the shot totals, so no
                // part of the original 1 × 20 × 10 frame remains usable for scoring.
                profile.SeriesCount = 0;
                profile.ShotsPerSeries = 0;
                profile.MaxPerShot = 0m;
                profile.TotalShotsFired = 0; profile.CountedShots = 0; profile.MaximumResult = 0m;
                profile.DetailLevel = DisciplineDetailLevel.Unstructured;
                // Stages is emptied in place rather than replaced, so the profile keeps the same
                // list object it already had.
                profile.Stages.Clear();
                profile.Description = "Nicht auswählbarer Historienalias. Gespeicherte Alt-Wettkämpfe behalten ihren eigenen Profil- und Wertungssnapshot.";
                profile.RuleStatus = "BDMP-Altalias – für Neuanlage gesperrt; kanonischen Registercode verwenden";
            }
        }
        /// <summary>
        /// Only sets the flag; ReleaseDashboardReusableInstance clears it again.
        /// </summary>
        internal void EnableDashboardReuse() { dashboardReusableInstance = true; }

        /// <summary>
        /// Tries to leave nothing unsaved before the dashboard shuts the form down. It returns true
        /// at once when the form is disposed or disposing, when it is in read-only mode, or when
        /// there is neither a participant draft nor an unsaved change. Otherwise it saves the draft
        /// and the competition, then checks both conditions again and fails if either is still set.
        /// Every exception is turned into failureMessage and a false result, including the one
        /// raised when current is null.
        /// </summary>
        internal bool TryPrepareDashboardShutdown(out string failureMessage)
        {
            // The message stays empty on every success path; only the catch block assigns text.
            failureMessage = "";
            if (IsDisposed || Disposing || readOnlyMode) return true;

            // The draft check is taken once here and decides whether the draft save runs. It is
            // called again after saving to see whether the draft is really gone.
            bool hasDraft = W1805HasParticipantDraft();
            if (!hasDraft && !hasUnsavedChanges) return true;

            try
            {
                // With pending input but no current competition there is nothing to save into, so
                // this is reported as a failure instead of dropping the input.
                if (current == null) throw new InvalidOperationException("Der geänderte Wettkampf ist nicht mehr verfügbar und kann deshalb nicht sicher gespeichert werden.");
                // The draft is handled first. The competition save then runs only if
                // hasUnsavedChanges is still set when that line is reached, because the field is
                // read at that moment and not from a cached value.
                if (hasDraft) PersistParticipantDraftForDashboardShutdown();
                if (hasUnsavedChanges) PersistCurrentSilently(true);
                // Success is judged by the state after saving, not by the absence of exceptions.
                // If either save returned without clearing its condition, the shutdown is refused
                // with this message.
                if (W1805HasParticipantDraft() || hasUnsavedChanges) throw new InvalidOperationException("Die offenen Eingaben konnten nicht vollständig als Entwurf gespeichert werden.");
                return true;
            }
            catch (Exception ex) { failureMessage = ex.Message; return false; }
        }

        /// <summary>
        /// Adds one rule in front of TryPrepareDashboardShutdown. When client mode is selected, the
        /// client connection is unhealthy and there are unsaved changes or a draft, it refuses at
        /// once with a localized message and attempts no save. In every other case, including an
        /// offline client with nothing pending, the result and the message come from
        /// TryPrepareDashboardShutdown.
        /// </summary>
        internal bool TryPrepareClientDisconnect(out string failureMessage)
        {
            // Because of short-circuit evaluation, the draft check runs only when client mode is
            // selected, the connection is unhealthy and hasUnsavedChanges is false.
            if (W6100MultiUser.ClientModeSelected && !W6100MultiUser.ClientConnectionHealthy
                && (hasUnsavedChanges || W1805HasParticipantDraft()))
            {
                // The text is looked up by key through W6400Text.T rather than written inline.
                failureMessage = W6400Text.T("NetworkClientPendingOffline");
                return false;
            }
            return TryPrepareDashboardShutdown(out failureMessage);
        }

        /// <summary>
        /// Brings the form in line with a new network mode, and evaluates the license first in
        /// every case. With client mode selected and an unhealthy connection, only the UI and
        /// status are refreshed and nothing is reloaded. Otherwise the stored state is reloaded
        /// unless client mode is on and local edits or a draft are pending. The UI and status are
        /// refreshed afterwards. Any exception marks data writing as blocked, records the message
        /// as the load failure and returns false.
        /// </summary>
        internal bool TryReloadAfterNetworkModeChange(out string failureMessage)
        {
            failureMessage = "";
            // A disposed or disposing form is treated as success with an empty message, and
            // nothing is evaluated or reloaded.
            if (IsDisposed || Disposing) return true;
            try
            {
                // This runs before both branches, so ApplyLicenseStateToUi below always works with
                // the license state evaluated for the new mode.
                EvaluateLicense();

                // For an offline client, local data, including unsaved changes, is left as it is,
                // and the call still returns true.
                if (W6100MultiUser.ClientModeSelected && !W6100MultiUser.ClientConnectionHealthy)
                {
                    ApplyLicenseStateToUi();
                    UpdateStatus(W6100MultiUser.StatusMessage);
                    return true;
                }

                // Worked cases: in standalone mode (ClientModeSelected false), the state is
                // reloaded even when there are unsaved changes. In client mode with a healthy
                // connection, it is reloaded only when hasUnsavedChanges is false and no
                // participant draft exists, so pending client edits are kept. The current
                // competition's id is passed along, or an empty string when no competition is
                // open.
                if (!W6100MultiUser.ClientModeSelected || (!hasUnsavedChanges && !W1805HasParticipantDraft()))
                    ReloadAuthoritativeStateAfterGenerationConflict(current == null ? "" : current.Id);
                // The UI and status are refreshed after the reload decision, so they reflect
                // whatever state resulted from it.
                ApplyLicenseStateToUi();
                UpdateStatus(W6100MultiUser.StatusMessage);
                return true;
            }
            catch (Exception ex)
            {
                // Write blocking and the recorded load failure stay set after this returns false;
                // nothing in this method clears them, not even a later successful call.
                dataWriteBlocked = true;
                dataLoadFailure = ex.Message;
                failureMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Tears down what the reusable instance holds and then disposes the form. It clears the
        /// reuse flag, stops the sync timer, releases the lock on the selected participant and
        /// removes the language-change subscription, in that order.
        /// </summary>
        internal void ReleaseDashboardReusableInstance()
        {
            dashboardReusableInstance = false;
            // The timer is stopped before disposal so it raises no further ticks. The field is
            // then set to null, so a second call skips this step.
            if (w6100SyncTimer != null) { w6100SyncTimer.Stop(); w6100SyncTimer.Dispose(); w6100SyncTimer = null; }
            // A lock is released only when a competition is open and a participant is selected.
            // The competition id and participant id are passed to identify that lock.
            if (current != null && !string.IsNullOrWhiteSpace(selectedParticipantId))
                W6100MultiUser.ReleaseParticipantLock(current.Id, selectedParticipantId);
            // Removing the handler before disposal means language changes no longer reach this
            // form once it is gone.
            W500Localization.LanguageChanged -= HandleLanguageChanged;
            // The base Dispose is called directly, and only after all the cleanup above has run.
            base.Dispose();
        }

        /// <summary>
        /// Central entry for catalog rows; both catalog methods use it for every profile they add.
        /// </summary>
        private void AddProfile(DisciplineProfile profile)
        {
            // Rejects null before its Federation, WeaponType and Code are read to build the key.
            if (profile == null) throw new ArgumentNullException("profile");
            // The profile is stored through the indexer rather than an Add call. A profile whose
            // federation, weapon type and code build an existing key therefore replaces the
            // earlier entry instead of being added beside it.
            disciplines[BuildDisciplineKey(profile.Federation, profile.WeaponType, profile.Code)] = profile;
        }
    }
}
