/*
 * Covers two things. The first is how a development-period mode and its dates become four dates:
 * start, end, comparison start and comparison end. The second is how a shared catalogue file,
 * written into the `folder` supplied by DataTestFolder, is read and mapped onto built-in
 * discipline profiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace SchiesssportManagerW.Tests
{
    public class PeriodAndCatalogTests : DataTestFolder
    {
        /// <summary>3.4 and personal development: the period and the comparison period before it, as long as the chosen one.</summary>
        [Fact]
        public void DevelopmentPeriodsGiveTheComparisonPeriodBefore()
        {
            // A fixed "today" keeps every expected date independent of the clock.
            DateTime today = new DateTime(2026, 12, 13);
            // Mode 0 on 13 December gives the whole previous calendar month, 1 to 30 November. Its
            // comparison period is the month before, 1 to 31 October.
            Assert.Equal(new[] { new DateTime(2026, 11, 1), new DateTime(2026, 11, 30), new DateTime(2026, 10, 1), new DateTime(2026, 10, 31) }, WDevelopmentPeriods.Resolve(0, today, today, today));
            // Mode 1 ends today and starts on 14 September. The comparison period ends the day
            // before the start, on 13 September, and starts on 14 June.
            Assert.Equal(new[] { new DateTime(2026, 9, 14), today, new DateTime(2026, 6, 14), new DateTime(2026, 9, 13) }, WDevelopmentPeriods.Resolve(1, today, today, today));
            // Mode 4 takes the given from/to dates and drops the 9:00 time of the start. The
            // period 11 to 20 March is 10 days long, so the comparison period is the 10 days 1 to
            // 10 March.
            Assert.Equal(new[] { new DateTime(2026, 3, 11), new DateTime(2026, 3, 20), new DateTime(2026, 3, 1), new DateTime(2026, 3, 10) }, WDevelopmentPeriods.Resolve(4, today, new DateTime(2026, 3, 11, 9, 0, 0), new DateTime(2026, 3, 20)));
        }

        /// <summary>
        /// 4.7: a master-catalogue row without scoring for a known key keeps the built-in profile's
        /// scoring (copied through XmlSerializer) with the detail level its data has.
        /// </summary>
        [Fact]
        public void SharedCatalogRowForKnownKeyKeepsTheBuiltInScoring()
        {
            // The catalogue row carries only identity, name and SourceUrl, with no series, shots
            // or stages.
            string payload = "{\"Stand\":\"2026\",\"Disciplines\":[{\"Federation\":\"DSU\",\"WeaponType\":\"Kurzwaffe\",\"Code\":\"K2\",\"Name\":\"Zeitserien\",\"SourceUrl\":\"https://example.org/k2\"}]}";
            string path = Path.Combine(folder, "m.sdx");
            // PayloadSha256 is the hash of the parsed payload's compact JSON, taken with the
            // argument false, so that Read accepts the file. The file is written as UTF-8 without
            // a byte order mark.
            File.WriteAllText(path, "{\"Format\":\"M-W-SHARED-CATALOG-1\",\"PayloadSha256\":\"" + W1101Exchange.Hash(SmxJsonParser.Parse(payload).ToCompactJson(false)) + "\",\"Payload\":" + payload + "}", new UTF8Encoding(false));
            // The built-in profile has 4 series of 5 shots, split into two stages of 2 series
            // each.
            var builtIn = new DisciplineProfile { Federation = "DSU", WeaponType = "Kurzwaffe", Code = "K2", Name = "Zeitserien", SeriesCount = 4, ShotsPerSeries = 5, MaxPerShot = 10,
                Stages = new List<DisciplineStage> { new DisciplineStage { Series = 2, ShotsPerSeries = 5 }, new DisciplineStage { Series = 2, ShotsPerSeries = 5 } } };
            // The built-in profiles are keyed "Federation|WeaponType|Code", compared without
            // regard to case.
            var mapped = W2103CatalogExchange.Map(W2103CatalogExchange.Read(path), new Dictionary<string, DisciplineProfile>(StringComparer.OrdinalIgnoreCase) { { "DSU|Kurzwaffe|K2", builtIn } });
            DisciplineProfile k2 = mapped["DSU|Kurzwaffe|K2"];
            // Series count, stages and detail level come from the built-in profile, while
            // SourceUrl comes from the catalogue row.
            Assert.Equal(4, k2.SeriesCount);
            Assert.Equal(2, k2.Stages.Count);
            Assert.Equal(DisciplineDetailLevel.FullyModeled, k2.DetailLevel);
            Assert.Equal("https://example.org/k2", k2.SourceUrl);
        }
    }
}
