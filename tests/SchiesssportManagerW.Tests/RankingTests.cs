/*
 * Checks W1130Ranking.Build, which sorts participants into groups and gives each a place and a
 * decision text. The helpers build participants from series values and flatten each RankedRow into
 * "group|place|name|total|decision", so one array comparison checks a whole ranking. The cases
 * cover shared places, tie distances, corrected totals, manual priority, and K20's grouping by
 * execution and sight.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;

namespace SchiesssportManagerW.Tests
{
    public class RankingTests
    {
        /// <summary>
        /// The last name is always "Test", so Name reads "&lt;first&gt; Test". The series values
        /// give the total unless it has been corrected.
        /// </summary>
        static ParticipantResult P(string first, string valueClass, params decimal[] series)
        {
            return new ParticipantResult { FirstName = first, LastName = "Test", ValueClass = valueClass, SeriesValues = series.ToList() };
        }

        /// <summary>
        /// The total is printed with the invariant culture and at most two decimals, so 191 appears
        /// as "191".
        /// </summary>
        static string Line(RankedRow r) { return r.ValueClass + "|" + r.Place + "|" + r.Name + "|" + r.Total.ToString("0.##", CultureInfo.InvariantCulture) + "|" + r.Decision; }

        [Fact]
        public void ClassesTiesAndCorrectionsDecideThePlaces()
        {
            // The invariant culture makes the tie-distance text read "8.00 mm" with a point.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            var corrected = P("Gerd", "Herren", 90, 90);
            // Gerd's series sum to 180, but the corrected total of 192 is used instead. This puts
            // him first, and his decision text cites 180 → 192 and the reason.
            corrected.HasTotalCorrection = true; corrected.CorrectedTotal = 192; corrected.CalculatedTotalAtCorrection = 180; corrected.TotalCorrectionReason = "Scheibe nachgewertet";
            // " herren " still falls into the "Herren" group, so group names are matched after
            // trimming and without regard to case.
            var nearer = P("Carl", " herren ", 95, 96); nearer.TieDistanceEntered = true; nearer.TieDistanceMm = 8;
            var farther = P("Bert", "Herren", 96, 95); farther.TieDistanceEntered = true; farther.TieDistanceMm = 12;
            var competition = new CompetitionRecord { DisciplineCode = "1.10" };
            competition.Participants.AddRange(new[] { P("Anna", "Damen", 90, 90), P("Bea", "Damen", 85, 95), P("Cleo", "Damen", 80, 90), P("Arne", "Herren", 95, 96), farther, nearer, corrected });

            List<string> lines = W1130Ranking.Build(competition, new AppData()).Select(Line).ToList();

            // Anna and Bea both have 180 and share place 1, so Cleo gets place 3 and place 2 is
            // skipped. Carl, Bert and Arne all have 191: the smaller tie distance (8 mm before 12
            // mm) decides between Carl and Bert, and Arne, who has none, comes last with the
            // missing-tie note.
            Assert.Equal(new[]
            {
                "Damen|1|Anna Test|180|Gleichstand – Trefferlage oder Priorität fehlt",
                "Damen|1|Bea Test|180|Gleichstand – Trefferlage oder Priorität fehlt",
                "Damen|3|Cleo Test|170|",
                "Herren|1|Gerd Test|192|Gesamtringzahl korrigiert: 180 → 192 · Scheibe nachgewertet",
                "Herren|2|Carl Test|191|Trefferlage 8.00 mm",
                "Herren|3|Bert Test|191|Trefferlage 12.00 mm",
                "Herren|4|Arne Test|191|Gleichstand – Trefferlage oder Priorität fehlt",
            }, lines);
        }

        [Fact]
        public void ManualPriorityBreaksATieAndK20RanksByExecutionAndSight()
        {
            // Ida's value class is empty, but K20 does not group by value class.
            var first = P("Ida", "", 50); first.Execution = "Revolver"; first.Sight = "offen"; first.ManualPriority = 1;
            var second = P("Jan", "Damen", 50); second.Execution = "Revolver"; second.Sight = "offen"; second.ManualPriority = 2;
            var unknown = P("Kai", "Herren", 40);
            // " k 20 " is still taken as K20, so the discipline code is matched ignoring spaces
            // and case.
            var competition = new CompetitionRecord { DisciplineCode = " k 20 " };
            competition.Participants.AddRange(new[] { second, unknown, first });

            List<RankedRow> rows = W1130Ranking.Build(competition, new AppData());

            // Kai has neither execution nor sight, so he forms his own group named after both
            // missing values. That group sorts before "Revolver · offen". At an equal 50, priority
            // 1 ranks Ida above Jan.
            Assert.Equal(new[] { "Ausführung nicht angegeben · Visierung nicht angegeben|1|Kai Test|40|", "Revolver · offen|1|Ida Test|50|Manuelle Entscheidung: Priorität 1", "Revolver · offen|2|Jan Test|50|Manuelle Entscheidung: Priorität 2" }, rows.Select(Line).ToArray());
        }
    }
}
