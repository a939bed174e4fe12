using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// One line of the personal exchange (ShowW2103ReturnExchange) and whether it can be
        /// returned to M now.
        /// </summary>
        private sealed class W1101ExchangeRow
        {
            internal W1101ExchangeSession Data;
            internal bool Exportable;
        }

        /// <summary>
        /// A result as the personal exchange shows and returns it: a copy of a stored M record, or
        /// the prepared return record of a W result, plus the display values of the list. Source is
        /// the record the copy was made from; only Source objects are ever stored, since AppData
        /// serialises plain MobileSessionRecord objects only.
        /// </summary>
        private sealed class W1101ExchangeSession : MobileSessionRecord
        {
            internal string EventDate = "", SourceFederation = "", HitsText = "", TotalText = "", InternalSessionId = "";
            internal bool ReturnClosed, EventMissingVersion;
            internal int DataRevision;
            internal MobileSessionRecord Source;
        }

        /// <summary>
        /// Closure fields of the personal-exchange handlers in MainForm.PersonalExchange.cs. The
        /// handlers stay unwired; their write-back of returned W results lives on in
        /// W1101StoreNativeReturns.
        /// </summary>
        private sealed partial class PersonalExchangeScope
        {
            internal ReturnExchangeScope returnScope;
            internal ComboBox shooter;
            internal DataGridView grid;
            internal Action refresh;
        }

        private sealed class ReturnExchangeScope
        {
            internal MainForm owner;
            internal bool viaLan;
        }

        /// <summary>
        /// The shooter's results for the personal exchange, newest first: the M records received
        /// for the member and the member's own W results (demo competitions left out). An M record
        /// is closed while it is unchanged since it came from M; a W result is closed while the
        /// return stored for it is still current. A W result without valid scoring parameters
        /// blocks its event; without a known M identity of the shooter nothing is returnable. Via
        /// LAN a row is returnable only while the receiver runs.
        /// </summary>
        private List<W1101ExchangeRow> W1101PersonalExchangeRows(ShooterRow shooter, bool viaLan)
        {
            List<W1101ExchangeRow> rows = new List<W1101ExchangeRow>();
            MemberRecord member = shooter == null || shooter.Member == null ? null : (data.Members ?? new List<MemberRecord>()).FirstOrDefault(x => x != null && string.Equals(x.Id, shooter.Member.Id, StringComparison.OrdinalIgnoreCase));
            if (member == null) return rows;
            MemberFilter filter = new MemberFilter { member = member };
            string recipient = W1101ExchangeRecipient(member);
            bool channelReady = !viaLan || w2520Lan != null;
            foreach (MobileSessionRecord session in (data.MobileSessions ?? new List<MobileSessionRecord>()).Where(filter.IsMemberSession).Where(x => x.OriginSystem != "W"))
            {
                W1101ExchangeSession row = W1101ExchangeCopy(session);
                row.InternalSessionId = session.Id;
                row.EventDate = session.Date ?? "";
                row.SourceFederation = session.Federation ?? "";
                row.EventMissingVersion = string.IsNullOrEmpty(session.SessionSnapshotJson) || session.ExchangeExtension != W1101Exchange.Extension;
                row.ReturnClosed = !row.EventMissingVersion && session.Revision == session.BaseRevision && session.ContentChecksum == session.BaseChecksum;
                W1101FillExchangeDisplay(row, session.ShotCount, session.Total, session.Revision);
                rows.Add(new W1101ExchangeRow { Data = row, Exportable = channelReady && !row.ReturnClosed && !row.EventMissingVersion && !string.IsNullOrWhiteSpace(session.LocalDisciplineKey) && !string.IsNullOrEmpty(session.ExchangeShooterId) });
            }
            foreach (CompetitionRecord competition in (data.Competitions ?? new List<CompetitionRecord>()).Where(x => x != null && !x.IsDemo))
            {
                foreach (ParticipantResult participant in (competition.Participants ?? new List<ParticipantResult>()).Where(filter.IsMemberParticipant))
                {
                    MobileSessionRecord prepared = null, existing = null;
                    if (!string.IsNullOrEmpty(recipient))
                    {
                        string origin = competition.Id + ":" + participant.Id;
                        existing = data.MobileSessions.FirstOrDefault(x => x != null && x.OriginSystem == "W" && x.OriginRecordId == origin && x.ExchangeShooterId == recipient);
                        try
                        {
                            List<RankedRow> ranking = W1130Ranking.Build(competition, data);
                            RankedRow ranked = ranking.FirstOrDefault(x => x.ParticipantId == participant.Id);
                            // The W result's own change time is used as the record time, so the
                            // same result always gives the same return record.
                            DateTime changed = participant.ModifiedAt > competition.ModifiedAt ? participant.ModifiedAt : competition.ModifiedAt;
                            MemberRecord exchangeMember = new MemberRecord { Id = member.Id, MExchangeShooterId = recipient, FirstName = member.FirstName, LastName = member.LastName, UserCode = member.UserCode, IsDemo = member.IsDemo };
                            prepared = W1101Exchange.PrepareNativeReturn(competition, participant, exchangeMember, recipient, existing, changed.ToUniversalTime(),
                                ranked == null ? 0 : ranked.Place, ranked == null ? 0 : ranking.Count(x => x.ValueClass == ranked.ValueClass));
                        }
                        catch (Exception) { prepared = null; }
                    }
                    W1101ExchangeSession row = prepared != null ? W1101ExchangeCopy(prepared) : new W1101ExchangeSession { LocalDisciplineKey = "" };
                    // "W:" ids never match a stored record, so "edit event" leaves W results alone.
                    row.InternalSessionId = "W:" + competition.Id + ":" + participant.Id;
                    row.EventDate = string.IsNullOrEmpty(row.Date) ? competition.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : row.Date;
                    row.SourceFederation = competition.Federation ?? "";
                    if (string.IsNullOrEmpty(row.Type)) row.Type = "wettkampf";
                    if (string.IsNullOrEmpty(row.EventName)) row.EventName = competition.Name;
                    if (string.IsNullOrEmpty(row.DisciplineName)) row.DisciplineName = competition.DisciplineName;
                    row.EventMissingVersion = prepared == null && !string.IsNullOrEmpty(recipient);
                    row.ReturnClosed = prepared != null && ReferenceEquals(prepared, existing);
                    W1101FillExchangeDisplay(row, competition.SeriesCount * competition.ShotsPerSeries, participant.Total, prepared == null ? 0 : prepared.Revision);
                    rows.Add(new W1101ExchangeRow { Data = row, Exportable = channelReady && prepared != null && !row.ReturnClosed });
                }
            }
            return rows.OrderByDescending(x => { DateTime date; return W1101Performance.TryDate(x.Data.EventDate, out date) ? date : DateTime.MinValue; }).ToList();
        }

        /// <summary>
        /// The rows that can be returned to M now (file route).
        /// </summary>
        private List<W1101ExchangeRow> W1101ReturnableRows(ShooterRow shooter)
        {
            return W1101PersonalExchangeRows(shooter, false).Where(x => x.Exportable).ToList();
        }

        /// <summary>
        /// The stored M records by id (ignoring case), for "edit event" in the personal exchange.
        /// Stored W return records are left out: they are rebuilt from the W result.
        /// </summary>
        private Dictionary<string, MobileSessionRecord> afResultsLookup()
        {
            Dictionary<string, MobileSessionRecord> lookup = new Dictionary<string, MobileSessionRecord>(StringComparer.OrdinalIgnoreCase);
            foreach (MobileSessionRecord session in data.MobileSessions ?? new List<MobileSessionRecord>())
                if (session != null && session.OriginSystem != "W" && !string.IsNullOrEmpty(session.Id) && !lookup.ContainsKey(session.Id)) lookup.Add(session.Id, session);
            return lookup;
        }

        private static MobileSessionRecord W1101RecordById(Dictionary<string, MobileSessionRecord> lookup, string id)
        {
            MobileSessionRecord session;
            return lookup != null && !string.IsNullOrEmpty(id) && lookup.TryGetValue(id, out session) ? session : null;
        }

        /// <summary>
        /// The write-back run just before a return package is written (joined from
        /// PersonalExchangeScope.ExportReturnPackage, MainForm.PersonalExchange.cs): returned W results are stored as return
        /// records, one per origin and recipient, and the member keeps the M identity. A safety
        /// backup comes first and a failed save is rolled back. Returned M records need nothing.
        /// </summary>
        private Action W1101StoreNativeReturns(IEnumerable<MobileSessionRecord> selection)
        {
            List<MobileSessionRecord> native = (selection ?? new List<MobileSessionRecord>()).OfType<W1101ExchangeSession>()
                .Where(x => x.Source != null && x.Source.OriginSystem == "W" && !data.MobileSessions.Contains(x.Source)).Select(x => x.Source).ToList();
            return delegate
            {
                if (native.Count == 0) return;
                string recipient = native[0].ExchangeShooterId;
                string backup = CreateW1703ImportSafetyBackup();
                AppData previous = CloneW1800AppData(data);
                try
                {
                    MemberRecord member = data.Members.FirstOrDefault(x => x != null && string.Equals(x.Id, native[0].MemberId, StringComparison.OrdinalIgnoreCase));
                    if (member != null) member.MExchangeShooterId = recipient;
                    foreach (MobileSessionRecord prepared in native)
                    {
                        data.MobileSessions.RemoveAll(x => x != null && x.OriginSystem == "W" && x.OriginRecordId == prepared.OriginRecordId && x.ExchangeShooterId == recipient);
                        data.MobileSessions.Add(prepared);
                    }
                    data.ImportLogs.Add(new ImportLogRecord { SourceSystem = "W", ImportType = "W-M-Ergebnisexport", UpdatedRecords = native.Count, Details = "Schütze=" + recipient + "; Sicherung=" + backup });
                    SaveData();
                }
                catch (Exception ex)
                {
                    throw new IOException(ex.Message + W1101RecoverExchange(previous, ex, "W-M-Ergebnisexport"), ex);
                }
            };
        }

        /// <summary>
        /// The member's M identity: the stored one, else the single distinct identity of the
        /// member's M records, else "".
        /// </summary>
        private string W1101ExchangeRecipient(MemberRecord member)
        {
            if (!string.IsNullOrEmpty(member.MExchangeShooterId)) return member.MExchangeShooterId;
            string[] identities = (data.MobileSessions ?? new List<MobileSessionRecord>()).Where(x => x != null && x.MemberId == member.Id && !string.IsNullOrEmpty(x.ExchangeShooterId)).Select(x => x.ExchangeShooterId).Distinct(StringComparer.Ordinal).ToArray();
            return identities.Length == 1 ? identities[0] : "";
        }

        private static void W1101FillExchangeDisplay(W1101ExchangeSession row, int shots, decimal total, int revision)
        {
            row.HitsText = shots > 0 ? shots.ToString(CultureInfo.InvariantCulture) + " " + W500Localization.ProgramText("Schuss") : "";
            row.TotalText = total.ToString("0.##", CultureInfo.CurrentCulture);
            row.DataRevision = revision;
            if (row.LocalDisciplineKey == null) row.LocalDisciplineKey = "";
        }

        /// <summary>
        /// Copies every public property and field of a record into a display row.
        /// </summary>
        private static W1101ExchangeSession W1101ExchangeCopy(MobileSessionRecord source)
        {
            W1101ExchangeSession copy = new W1101ExchangeSession { Source = source };
            foreach (PropertyInfo property in typeof(MobileSessionRecord).GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0) property.SetValue(copy, property.GetValue(source, null), null);
            foreach (FieldInfo field in typeof(MobileSessionRecord).GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (!field.IsInitOnly) field.SetValue(copy, field.GetValue(source));
            return copy;
        }
    }
}
