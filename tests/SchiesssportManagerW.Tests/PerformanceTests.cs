/*
 * Tests W1101Performance.Build, which gathers a member's or every member's results in a date range
 * from competitions and mobile sessions. Sample holds one member, a scored competition with a
 * guest and a demo entry, a withdrawn competition and four mobile sessions. Line turns each sample
 * into a comparable string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

namespace SchiesssportManagerW.Tests
{
    public class PerformanceTests
    {
        static AppData Sample()
        {
            var data = new AppData();
            data.Members.Add(new MemberRecord { Id = "m1", FirstName = "Anna", LastName = "Muster" });
            var club = new CompetitionRecord { Id = "c1", Date = new DateTime(2026, 3, 14), EventType = "Training", DisciplineCode = "1.10", DisciplineName = "Luftgewehr", SeriesCount = 2, ShotsPerSeries = 10, MaxPerShot = 10m };
            // The id "M1" differs from "m1" only in case, yet the expected row names Anna Muster.
            // The corrected 190 counts instead of 90 + 90 = 180, out of 2 × 10 × 10 = 200, which
            // is 95 percent.
            club.Participants.Add(new ParticipantResult { Id = "p1", MemberId = "M1", FirstName = "A.", SeriesValues = new List<decimal> { 90, 90 }, HasTotalCorrection = true, CorrectedTotal = 190 });
            // A guest without a member id does not appear in the results.
            club.Participants.Add(new ParticipantResult { Id = "p2", FirstName = "Gast", SeriesValues = new List<decimal> { 99, 99 } });
            // Demo entries are left out.
            club.Participants.Add(new ParticipantResult { Id = "p3", MemberId = "m1", IsDemo = true, SeriesValues = new List<decimal> { 50 } });
            // Results of a withdrawn competition are left out.
            var withdrawn = new CompetitionRecord { Date = club.Date, RecordStatus = "zurückgezogen" };
            withdrawn.Participants.Add(new ParticipantResult { MemberId = "m1", SeriesValues = new List<decimal> { 1 } });
            data.Competitions.AddRange(new[] { club, withdrawn });
            // The return copy of p1 for the M app must not count twice.
            data.MobileSessions.Add(new MobileSessionRecord { MemberId = "m1", Date = "2026-03-14", OriginSystem = "W", OriginRecordId = "c1:p1", Total = 190, MaxScore = 200 });
            // 95.5 of 100 gives 95.5 percent.
            data.MobileSessions.Add(new MobileSessionRecord { MemberId = "m1", Date = "2026-03-20", Type = "training", DisciplineCode = "1.10", Total = 95.5m, MaxScore = 100, DerivedMetricsAvailable = true, ScoreUnit = "Ringe", ScoreDirection = "higher" });
            // A championship session appears only when asked for or opted in; with direction
            // "lower" it gets no percent.
            data.MobileSessions.Add(new MobileSessionRecord { MemberId = "m1", Date = "2026-03-21", Type = "meisterschaft", Total = 280, MaxScore = 300, DerivedMetricsAvailable = true, ScoreUnit = "Ringe", ScoreDirection = "lower" });
            // Lies after the end of the range used below.
            data.MobileSessions.Add(new MobileSessionRecord { MemberId = "m1", Date = "2026-04-01", Type = "training", Total = 90, MaxScore = 100 });
            return data;
        }

        static string Line(W1101PerformanceSample s)
        {
            // The percent is shown with at most two decimals, or "-" when there is none.
            return string.Join("|", s.Date.ToString("yyyy-MM-dd"), s.Shooter, s.Type, s.Source, s.Total.ToString(CultureInfo.InvariantCulture), s.Maximum.ToString(CultureInfo.InvariantCulture), s.Percent.HasValue ? s.Percent.Value.ToString("0.##", CultureInfo.InvariantCulture) : "-");
        }

        [Fact]
        public void BuildsTheMembersResultsFromCompetitionsAndMobileSessions()
        {
            var rows = W1101Performance.Build(Sample(), "m1", new DateTime(2026, 3, 1), new DateTime(2026, 3, 31, 8, 0, 0), null).Select(Line).ToArray();
            // The competition's type "Training" comes out as "training" with source W, and its
            // return copy from the M app does not appear a second time.
            Assert.Equal(new[] { "2026-03-14|Anna Muster|training|W|190|200|95", "2026-03-20|Anna Muster|training|M|95.5|100|95.5" }, rows);
        }

        [Fact]
        public void ChampionshipsCountOnlyWhenAskedForOrOptedIn()
        {
            AppData data = Sample();
            var rows = W1101Performance.Build(data, null, new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), "meisterschaft").Select(Line).ToArray();
            // Asking for type "meisterschaft" returns only the championship, without a percent.
            Assert.Equal(new[] { "2026-03-21|Anna Muster|meisterschaft|M|280|300|-" }, rows);
            data.Members[0].ExternalResultsInOverallStatistics = true;
            // After the member opts in, the championship joins the unfiltered results: three rows.
            Assert.Equal(3, W1101Performance.Build(data, null, new DateTime(2026, 3, 1), new DateTime(2026, 3, 31), null).Count);
            // A start after the end returns nothing.
            Assert.Empty(W1101Performance.Build(data, null, new DateTime(2026, 3, 31), new DateTime(2026, 3, 1), null));
        }
    }
}
