/*
 * Turns a competition's participants into ranked rows, with one ranking per class. Build groups
 * participants by GetEffectiveRankingClass and sorts each group by total and tie-break keys. It
 * then assigns places with HasSameRank, so equal results share a place and the next place skips
 * ahead. BuildTieDecision attaches text to each row explaining how a tie was settled or that a
 * total was corrected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SchiesssportManagerW
{
    internal static class W1130Ranking
    {
        /// <summary>
        /// A null competition or participant list gives an empty list. Otherwise the rows come
        /// class by class, with classes in culture-aware case-insensitive order.
        /// </summary>
        internal static List<RankedRow> Build(CompetitionRecord competition, AppData data)
        {
            List<RankedRow> rows = new List<RankedRow>();
            if (competition == null || competition.Participants == null) { return rows; }
            // Classes are grouped case-insensitively, so "Herren" and "herren" form one group
            // whose key is spelled as in the first member met.
            foreach (var classGroup in competition.Participants.GroupBy(delegate(ParticipantResult value) { return GetEffectiveRankingClass(competition, value); }, StringComparer.OrdinalIgnoreCase).OrderBy(delegate(IGrouping<string, ParticipantResult> group) { return group.Key; }, StringComparer.CurrentCultureIgnoreCase))
            {
                // Sort order: a higher total first, then entries with a tie distance before those
                // without, then a smaller distance first, then a positive manual priority (lower
                // number first) before none. Last and first names come last.
                List<ParticipantResult> ordered = classGroup
                    .OrderByDescending(delegate(ParticipantResult value) { return value.Total; })
                    .ThenBy(delegate(ParticipantResult value) { return value.TieDistanceEntered ? 0 : 1; })
                    .ThenBy(delegate(ParticipantResult value) { return value.TieDistanceEntered ? value.TieDistanceMm : decimal.MaxValue; })
                    .ThenBy(delegate(ParticipantResult value) { return value.ManualPriority > 0 ? value.ManualPriority : int.MaxValue; })
                    .ThenBy(delegate(ParticipantResult value) { return value.LastName; }, StringComparer.CurrentCultureIgnoreCase)
                    .ThenBy(delegate(ParticipantResult value) { return value.FirstName; }, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();
                int place = 0;
                ParticipantResult previous = null;
                for (int index = 0; index < ordered.Count; index++)
                {
                    ParticipantResult participant = ordered[index];
                    // The place jumps to index + 1 whenever the rank keys differ. Totals 290, 290,
                    // 285 with no distance or priority give places 1, 1, 3.
                    if (previous == null || !HasSameRank(previous, participant)) { place = index + 1; }
                    // The tie text is computed against this class's list only, so equal totals in
                    // other classes are not counted.
                    string tieDecision = BuildTieDecision(ordered, participant);
                    // Series values are joined with " | " and formatted with at most two decimals
                    // in the current culture. A null series gives an empty string.
                    rows.Add(new RankedRow { Place = place, StartNumber = participant.StartNumber, Name = participant.FullName, Club = participant.Club, ValueClass = classGroup.Key, Series = string.Join(" | ", (participant.SeriesValues ?? new List<decimal>()).Select(delegate(decimal value) { return value.ToString("0.##"); }).ToArray()), Total = participant.Total, Decision = tieDecision, ParticipantId = participant.Id });
                    previous = participant;
                }
            }
            return rows;
        }
        internal static bool IsK18ToK23(string disciplineCode)
        {
            // Uppercases the code and removes all whitespace first, so " k 20 lv" becomes "K20LV"
            // and matches, while "K24" or "K18X" do not.
            string normalized = Regex.Replace((disciplineCode ?? "").Trim().ToUpperInvariant(), @"\s+", "");
            return Regex.Match(normalized, @"^K(18|19|20|21|22|23)(LV)?$").Success;
        }
        internal static string GetEffectiveRankingClass(CompetitionRecord competition, ParticipantResult participant)
        {
            if (participant == null) { return "Offene Wertung"; }
            // For K18 to K23 the class combines execution and sight, each replaced by a fixed
            // German text when blank. Other disciplines use the trimmed value class or "Offene
            // Wertung".
            if (IsK18ToK23(competition == null ? "" : competition.DisciplineCode))
            {
                string execution = string.IsNullOrWhiteSpace(participant.Execution) ? "Ausführung nicht angegeben" : participant.Execution.Trim();
                string sight = string.IsNullOrWhiteSpace(participant.Sight) ? "Visierung nicht angegeben" : participant.Sight.Trim();
                return execution + " · " + sight;
            }
            return string.IsNullOrWhiteSpace(participant.ValueClass) ? "Offene Wertung" : participant.ValueClass.Trim();
        }
        internal static bool HasSameRank(ParticipantResult a, ParticipantResult b)
        {
            // Mirrors the sort keys without the names: two results share a rank only when their
            // totals match and the presence and value of both the tie distance and the manual
            // priority agree.
            if (a == null || b == null || a.Total != b.Total) { return false; }
            if (a.TieDistanceEntered != b.TieDistanceEntered) { return false; }
            if (a.TieDistanceEntered && a.TieDistanceMm != b.TieDistanceMm) { return false; }
            bool aManualDecision = a.ManualPriority > 0;
            bool bManualDecision = b.ManualPriority > 0;
            if (aManualDecision != bManualDecision) { return false; }
            if (aManualDecision && a.ManualPriority != b.ManualPriority) { return false; }
            return true;
        }
        internal static string BuildTieDecision(List<ParticipantResult> ordered, ParticipantResult p)
        {
            string totalCorrection = "";
            if (p != null && p.HasTotalCorrection)
            {
                totalCorrection = "Gesamtringzahl korrigiert: " + p.CalculatedTotalAtCorrection.ToString("0.##") + " → " + p.CorrectedTotal.ToString("0.##") + (string.IsNullOrWhiteSpace(p.TotalCorrectionReason) ? "" : " · " + p.TotalCorrectionReason.Trim());
            }
            // Equal totals are counted only within the list passed in; if no other entry has the
            // same total, there is no tie text.
            List<ParticipantResult> same = ordered.Where(delegate(ParticipantResult x) { return x.Total == p.Total; }).ToList();
            string rankTieDecision = "";
            if (same.Count > 1)
            {
                // With no tie distance, the text shows the priority or a note that the decision is
                // missing. With a distance shared by another entry, it shows the distance plus the
                // priority, or a note that the distances are identical. With a unique distance, it
                // shows the distance in mm with two decimals.
                if (!p.TieDistanceEntered) { rankTieDecision = p.ManualPriority > 0 ? "Manuelle Entscheidung: Priorität " + p.ManualPriority.ToString() : "Gleichstand – Trefferlage oder Priorität fehlt"; }
                else if (same.Where(delegate(ParticipantResult x) { return x.TieDistanceEntered && x.TieDistanceMm == p.TieDistanceMm; }).ToList().Count > 1) { rankTieDecision = p.ManualPriority > 0 ? "Trefferlage " + p.TieDistanceMm.ToString("0.00") + " mm · Priorität " + p.ManualPriority.ToString() : "Gleichstand – identische Trefferlage " + p.TieDistanceMm.ToString("0.00") + " mm"; }
                else { rankTieDecision = "Trefferlage " + p.TieDistanceMm.ToString("0.00") + " mm"; }
            }
            // When both texts exist, they are joined with " · ", with the correction first.
            if (string.IsNullOrWhiteSpace(totalCorrection)) { return rankTieDecision; }
            if (string.IsNullOrWhiteSpace(rankTieDecision)) { return totalCorrection; }
            return totalCorrection + " · " + rankTieDecision;
        }
    }
}
