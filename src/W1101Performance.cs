/*
 * Builds a date-sorted list of score samples from two sources: club competitions with their
 * participant results, and mobile sessions. Both passes filter by an inclusive date range, an
 * optional member id and an optional type key, and skip withdrawn records. Competitions and their
 * participants are also skipped when marked demo. The session pass drops sessions that mirror a
 * competition participant already counted. Each sample gets a RuleKey built by Key from
 * length-prefixed parts, so samples recorded under the same rule setup share a key. MobileRuleKey
 * prefers a checksum of the session snapshot and falls back to the session's own fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SchiesssportManagerW
{
    internal sealed class W1101PerformanceSample
    {
        internal DateTime Date;
        internal string Shooter;
        internal string MemberId;
        internal string Type;
        internal string Discipline;
        internal string RuleVersion;
        internal string RuleKey;
        internal string Source;
        internal string ScoreUnit;
        internal string ScoreDirection;
        internal bool DerivedMetricsAvailable;
        internal decimal Total;
        internal decimal Maximum;
        /// <summary>
        /// Null when the maximum is not positive or the total lies outside 0..Maximum; sessions
        /// also need comparable metrics.
        /// </summary>
        internal decimal? Percent;
    }

    internal static class W1101Performance
    {
        /// <summary>
        /// Only "training" and "meisterschaft"/"championship" (after Canonical, case-insensitive)
        /// map to their own keys; anything else, including null or empty, becomes "wettkampf", so
        /// Build's type filter only matches these three strings.
        /// </summary>
        internal static string TypeKey(string value)
        {
            string normalized = W500Localization.Canonical(value ?? "").Trim().ToLowerInvariant();
            if(normalized == "training") return "training";
            if(normalized == "meisterschaft" || normalized == "championship") return "meisterschaft";
            return "wettkampf";
        }

        internal static bool TryDate(string value, out DateTime date)
        {
            // RoundtripKind keeps the Kind implied by a "Z" or offset suffix; Build then uses only
            // the date part.
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.RoundtripKind, out date);
        }

        private static string Key(params object[] values)
        {
            // Each part is written as its length, a colon and its text, so ("ab","c") gives
            // "2:ab1:c" and ("a","bc") gives "1:a2:bc", which plain concatenation would merge; a
            // null part gives "0:".
            return string.Concat(values.Select(x =>
            {
                string text = Convert.ToString(x, CultureInfo.InvariantCulture) ?? "";
                return text.Length.ToString(CultureInfo.InvariantCulture) + ":" + text;
            }));
        }

        internal static List<W1101PerformanceSample> Build(AppData data, string memberId, DateTime from, DateTime to, string type)
        {
            List<W1101PerformanceSample> results = new List<W1101PerformanceSample>();
            // All comparisons use .Date, so both ends are inclusive and times of day are ignored;
            // a reversed range yields an empty list.
            if(data == null || from.Date > to.Date) return results;
            // Blank ids are dropped and, for ids that differ only in case, the first record wins.
            Dictionary<string, MemberRecord> members = (data.Members ?? new List<MemberRecord>()).Where(x => x != null && !string.IsNullOrWhiteSpace(x.Id)).GroupBy(x => x.Id, StringComparer.OrdinalIgnoreCase).ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);
            foreach(CompetitionRecord competition in data.Competitions ?? new List<CompetitionRecord>())
            {
                if(competition == null || competition.IsDemo || W1101Exchange.IsWithdrawn(competition.RecordStatus)) continue;
                if(competition.Date.Date < from.Date || competition.Date.Date > to.Date) continue;
                string competitionType = TypeKey(competition.EventType);
                // An empty or null filter keeps every type.
                if(!string.IsNullOrEmpty(type) && type != competitionType) continue;
                // A positive snapshot wins; otherwise, for example, 4 series × 10 shots × 10.9 per
                // shot gives 436.
                decimal maximum = competition.OfficialMaximumResultSnapshot > 0m ? competition.OfficialMaximumResultSnapshot : (decimal)competition.SeriesCount * (decimal)competition.ShotsPerSeries * competition.MaxPerShot;
                foreach(ParticipantResult entry in competition.Participants ?? new List<ParticipantResult>())
                {
                    if(entry == null || entry.IsDemo || W1101Exchange.IsWithdrawn(entry.RecordStatus)) continue;
                    if(!string.IsNullOrEmpty(memberId) && !string.Equals(memberId, entry.MemberId, StringComparison.OrdinalIgnoreCase)) continue;
                    // Entries with a blank member id are skipped even when no member filter is
                    // set.
                    if(string.IsNullOrWhiteSpace(entry.MemberId)) continue;
                    MemberRecord member;
                    // When no member matches, member stays null and the name comes from the entry
                    // itself.
                    members.TryGetValue(entry.MemberId, out member);
                    results.Add(new W1101PerformanceSample
                    {
                        Date = competition.Date.Date,
                        Shooter = member == null ? entry.FullName : member.FullName,
                        MemberId = entry.MemberId,
                        Type = competitionType,
                        Discipline = (competition.DisciplineCode + " · " + competition.DisciplineName).Trim(' ', '·'),
                        RuleVersion = competition.RuleVersion,
                        Source = "W",
                        Total = entry.Total,
                        Maximum = maximum,
                        ScoreUnit = "Ringe",
                        ScoreDirection = "higher",
                        DerivedMetricsAvailable = true,
                        Percent = maximum > 0m && entry.Total >= 0m && entry.Total <= maximum ? 100m * entry.Total / maximum : (decimal?)null,
                        RuleKey = Key("W", competition.Federation, competition.DisciplineCode, competition.RuleVersion, competition.Distance, competition.SeriesCount, competition.ShotsPerSeries, competition.MaxPerShot, maximum, competition.ProfileSummary)
                    });
                }
            }
            foreach(MobileSessionRecord session in data.MobileSessions ?? new List<MobileSessionRecord>())
            {
                DateTime sessionDate;
                if(session == null || W1101Exchange.IsWithdrawn(session.RecordStatus) || !TryDate(session.Date, out sessionDate)) continue;
                if(sessionDate.Date < from.Date || sessionDate.Date > to.Date || string.IsNullOrWhiteSpace(session.MemberId)) continue;
                if(!string.IsNullOrEmpty(memberId) && !string.Equals(memberId, session.MemberId, StringComparison.OrdinalIgnoreCase)) continue;
                // A session from "W" whose OriginRecordId equals "competitionId:participantId" of
                // any participant in the data is skipped, so a result is not counted twice; this
                // check looks at all competitions, not only those inside the range.
                if(session.OriginSystem == "W" && (data.Competitions ?? new List<CompetitionRecord>()).Any(c => c != null && (c.Participants ?? new List<ParticipantResult>()).Any(p => p != null && c.Id + ":" + p.Id == session.OriginRecordId))) continue;
                string sessionType = TypeKey(session.Type);
                if(!string.IsNullOrEmpty(type) && type != sessionType) continue;
                MemberRecord sessionMember;
                members.TryGetValue(session.MemberId, out sessionMember);
                // Without a type filter, championship sessions count only for members whose
                // ExternalResultsInOverallStatistics is true; an explicit "meisterschaft" filter
                // includes them regardless.
                if(sessionType == "meisterschaft" && string.IsNullOrEmpty(type) && (sessionMember == null || sessionMember.ExternalResultsInOverallStatistics != true)) continue;
                // Percent is only computed when derived metrics are flagged, a unit is set and
                // higher scores are better.
                bool comparableSession = session.DerivedMetricsAvailable && !string.IsNullOrWhiteSpace(session.ScoreUnit) && string.Equals(session.ScoreDirection, "higher", StringComparison.OrdinalIgnoreCase);
                results.Add(new W1101PerformanceSample
                {
                    Date = sessionDate.Date,
                    Shooter = sessionMember == null ? session.SenderName : sessionMember.FullName,
                    MemberId = session.MemberId,
                    Type = sessionType,
                    Discipline = (session.DisciplineCode + " · " + session.DisciplineName).Trim(' ', '·'),
                    RuleVersion = session.RuleVersion,
                    Source = "M",
                    Total = session.Total,
                    Maximum = session.MaxScore,
                    ScoreUnit = session.ScoreUnit,
                    ScoreDirection = session.ScoreDirection,
                    DerivedMetricsAvailable = session.DerivedMetricsAvailable,
                    Percent = comparableSession && session.MaxScore > 0m && session.Total >= 0m && session.Total <= session.MaxScore ? 100m * session.Total / session.MaxScore : (decimal?)null,
                    RuleKey = MobileRuleKey(session)
                });
            }
            // OrderBy is stable, so on equal date and shooter, competition samples stay ahead of
            // session samples.
            return results.OrderBy(x => x.Date).ThenBy(x => x.Shooter).ToList();
        }

        private static string MobileRuleKey(MobileSessionRecord session)
        {
            // Three tiers: a checksum-based key, a per-session key when the snapshot cannot be
            // processed, and a legacy key from the session's own fields.
            if(!string.IsNullOrWhiteSpace(session.SessionSnapshotJson))
            {
                try
                {
                    string checksum = W1101Exchange.SemanticRuleChecksum(SmxJsonParser.Parse(session.SessionSnapshotJson));
                    // A blank checksum falls through to the legacy key below.
                    if(!string.IsNullOrWhiteSpace(checksum)) return Key("M", session.LocalDisciplineKey, checksum, session.ShotCount, session.MaxScore, session.ScoreUnit, session.ScoreDirection);
                }
                catch(Exception)
                {
                    // Keyed by session id alone, so such a session never shares a RuleKey with
                    // another session.
                    return Key("M-unverified", session.Id);
                }
            }
            // Used when there is no snapshot; built from the descriptive rule fields stored on the
            // session.
            return Key("M-legacy", session.Federation, session.DisciplineId, session.DisciplineCode, session.RuleVersion, session.Distance, session.Position, session.TimeRule, session.ShotCount, session.MaxScore, session.ScoreUnit, session.ScoreDirection);
        }
    }
}
