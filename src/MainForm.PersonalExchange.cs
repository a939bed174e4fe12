/*
 * Event handlers for two exchange dialogs: sending a member's selected results back as a return
 * package, and building a starter registration in reply to an invitation. ExportReturnPackage
 * resolves the recipient identity, turns each selected grid row into an export record and passes
 * W1101ExportMobileSelection a callback that, when called, stores the newly prepared native rows
 * after taking a safety backup and recovers through W1101RecoverExchange if that fails. The small
 * filter classes hold one value and compare against it case-insensitively. CreateSubmission turns
 * the checked rows of a starter grid into a revisioned submission package, writes it to a chosen
 * file, records it with an audit entry in the exchange store and opens a mail draft or marks the
 * file in Explorer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    public partial class MainForm : Form
    {
        private sealed partial class PersonalExchangeScope
        {
            internal void ExportReturnPackage(object sender, EventArgs e)
            {
                // Read-only mode shows the expiry notice and stops; client mode below returns with
                // no message at all.
                if (returnScope.owner.readOnlyMode)
                {
                    returnScope.owner.ShowExpiredNotice();
                    return;
                }
                if (W6100MultiUser.ClientModeSelected)
                {
                    return;
                }
                try
                {
                    MemberRecord member = returnScope.owner.W1101CurrentMember(shooter);
                    if (member == null)
                    {
                        return;
                    }

                    // The member's stored exchange ID wins. Otherwise the IDs on that member's
                    // sessions are collected with ordinal distinctness and used only if exactly
                    // one remains; two different IDs leave the recipient empty and lead to the
                    // error below.
                    string recipient = member.MExchangeShooterId;
                    if (string.IsNullOrEmpty(recipient))
                    {
                        string[] identities = returnScope.owner.data.MobileSessions
                            .Where(x => x != null && x.MemberId == member.Id && !string.IsNullOrEmpty(x.ExchangeShooterId))
                            .Select(x => x.ExchangeShooterId)
                            .Distinct(StringComparer.Ordinal)
                            .ToArray();
                        if (identities.Length == 1)
                        {
                            recipient = identities[0];
                        }
                    }
                    if (string.IsNullOrEmpty(recipient))
                    {
                        // Thrown inside the try, so the catch at the end shows it as an error
                        // message and nothing is exported.
                        throw new InvalidDataException(W1101Text.T("ImportMIdentityFirst"));
                    }

                    // Mobile rows are exported unchanged; native results are
                    // prepared as return rows for the recipient.
                    List<MobileSessionRecord> export = new List<MobileSessionRecord>();
                    List<MobileSessionRecord> native = new List<MobileSessionRecord>();
                    // A detached copy carrying the resolved recipient; the real member gets
                    // MExchangeShooterId only inside the save callback.
                    MemberRecord mExchangeMember = new MemberRecord
                    {
                        Id = member.Id,
                        MExchangeShooterId = recipient,
                        FirstName = member.FirstName,
                        LastName = member.LastName,
                        UserCode = member.UserCode,
                        IsDemo = member.IsDemo
                    };
                    foreach (DataGridViewRow selected in grid.SelectedRows)
                    {
                        // Rows whose Tag is not a W2103ReturnChoice are skipped; mobile choices go
                        // out unchanged.
                        if (!(selected.Tag is W2103ReturnChoice choice)) continue;
                        if (choice.Mobile != null)
                        {
                            export.Add(choice.Mobile);
                            continue;
                        }

                        // Origin key format "competitionId:participantId";
                        // MobileOriginFilter.ContainsOrigin builds the same key to match
                        // competitions.
                        string origin = choice.Competition.Id + ":" + choice.Participant.Id;
                        // SingleOrDefault throws if more than one row matches origin and
                        // recipient, and that exception ends in the outer catch.
                        MobileSessionRecord existing = returnScope.owner.data.MobileSessions.SingleOrDefault(x =>
                            x != null && x.OriginSystem == "W" && x.OriginRecordId == origin && x.ExchangeShooterId == recipient);
                        // The participant, not the selected-grid position,
                        // identifies the native place.
                        List<RankedRow> ranking = W1130Ranking.Build(choice.Competition, returnScope.owner.data);
                        RankedRow ranked = ranking.FirstOrDefault(x => x.ParticipantId == choice.Participant.Id);
                        // Place and total are 0 when the participant isn't in the ranking. Total
                        // counts only rows in the participant's ValueClass: with 12 ranked rows, 5
                        // of them in that class, total is 5.
                        int place = ranked == null ? 0 : ranked.Place;
                        int total = ranked == null ? 0 : ranking.Count(x => x.ValueClass == ranked.ValueClass);
                        MobileSessionRecord prepared = W1101Exchange.PrepareNativeReturn(
                            choice.Competition, choice.Participant, mExchangeMember, recipient,
                            existing, DateTime.UtcNow, place, total);
                        export.Add(prepared);
                        // When PrepareNativeReturn hands back the existing record itself, it is
                        // exported but not queued for storing again; only new objects go into
                        // native.
                        if (!ReferenceEquals(existing, prepared))
                        {
                            native.Add(prepared);
                        }
                    }
                    returnScope.owner.W1101ExportMobileSelection(export, () =>
                    {
                        // With no new native rows there is no backup, no data change and no save.
                        if (native.Count == 0) return;
                        // Backup and clone are taken before any change, so recovery can be given
                        // the untouched previous state.
                        string backup = returnScope.owner.CreateW1703ImportSafetyBackup();
                        AppData previous = returnScope.owner.CloneW1800AppData(returnScope.owner.data);
                        try
                        {
                            member.MExchangeShooterId = recipient;
                            foreach (MobileSessionRecord prepared in native)
                            {
                                // Removing matches for the same origin and recipient before adding
                                // leaves one stored row per exported native result.
                                returnScope.owner.data.MobileSessions.RemoveAll(x =>
                                    x != null && x.OriginSystem == "W" && x.OriginRecordId == prepared.OriginRecordId && x.ExchangeShooterId == recipient);
                                returnScope.owner.data.MobileSessions.Add(prepared);
                            }
                            returnScope.owner.data.ImportLogs.Add(new ImportLogRecord
                            {
                                SourceSystem = "W",
                                ImportType = "W-M-Ergebnisexport",
                                UpdatedRecords = native.Count,
                                Details = "Schütze=" + recipient + "; Sicherung=" + backup
                            });
                            returnScope.owner.SaveData();
                        }
                        catch (Exception ex)
                        {
                            // The stored data is handed to W1101RecoverExchange together with the
                            // failure, and its returned text is appended to the original message
                            // in the rethrown IOException.
                            throw new IOException(ex.Message + returnScope.owner.W1101RecoverExchange(previous, ex, "W-M-Ergebnisexport"), ex);
                        }
                    }, returnScope.viaLan);
                    // Runs after the export call returns, whether or not the callback changed
                    // data.
                    refresh();
                }
                catch (Exception ex)
                {
                    W500Localization.ShowMessage(ex.Message, W1101Text.T("ReturnPackage"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            internal void EditSelectedSession(object sender, EventArgs e)
            {
                // Editing needs exactly one selected row, and only mobile sessions can be edited;
                // native results get an explanatory message.
                if (grid.SelectedRows.Count != 1)
                {
                    W500Localization.ShowMessage(W1101Text.T("SelectRows"));
                    return;
                }

                if (grid.SelectedRows[0].Tag is W2103ReturnChoice choice && choice.Mobile != null)
                {
                    returnScope.owner.W1101EditMobileSession(choice.Mobile);
                    refresh();
                }
                else
                {
                    W500Localization.ShowMessage(W1101Text.T("EditNativeResult"));
                }
            }
        }

        /// <summary>
        /// Predicate holder for one member; participants must also not be demo entries, while
        /// sessions are matched on member ID alone.
        /// </summary>
        private sealed class MemberFilter
        {
            public MemberRecord member;
            public Func<ParticipantResult, bool> participantFilter;
            public Func<MobileSessionRecord, bool> sessionFilter;

            internal bool IsMemberParticipant(ParticipantResult x)
            {
                return x != null && !x.IsDemo && string.Equals(x.MemberId, member.Id, StringComparison.OrdinalIgnoreCase);
            }

            internal bool IsMemberSession(MobileSessionRecord x)
            {
                return x != null && string.Equals(x.MemberId, member.Id, StringComparison.OrdinalIgnoreCase);
            }
        }

        private sealed class MobileOriginFilter
        {
            public MobileSessionRecord mobile;

            internal bool ContainsOrigin(CompetitionRecord c)
            {
                // A null participant list counts as empty; the key is rebuilt per participant and
                // compared with the session's OriginRecordId.
                return c != null && (c.Participants ?? new List<ParticipantResult>()).Any(p => p != null && c.Id + ":" + p.Id == mobile.OriginRecordId);
            }
        }

        private sealed class DisciplineProfileFilter
        {
            public string federation;
            public string weapon;
            public Func<DisciplineProfile, bool> profileFilter;

            /// <summary>
            /// Federation and weapon must match ignoring case, and profiles without a distance
            /// never match.
            /// </summary>
            internal bool Matches(DisciplineProfile x)
            {
                return string.Equals(x.Federation, federation, StringComparison.OrdinalIgnoreCase) && string.Equals(x.WeaponType, weapon, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(x.Distance);
            }
        }

        private sealed class DistanceFilter
        {
            public string distance;

            internal bool Matches(string x)
            {
                return string.Equals(x, distance, StringComparison.OrdinalIgnoreCase);
            }
        }

        private sealed class StarterInvitationScope
        {
            public W1800StarterPackage invitation;
            public MainForm owner;

            /// <summary>
            /// A package counts as a submission to this invitation when its ParentPackageId equals
            /// the invitation's PackageId.
            /// </summary>
            internal bool IsSubmissionOf(W1800StarterPackage x)
            {
                return x != null && x.ParentPackageId == invitation.PackageId;
            }
        }

        private sealed class StarterDialogScope
        {
            public Form form;
            public MainForm.StarterInvitationScope invitationScope;

            internal void CloseForm(object sender, EventArgs e)
            {
                form.Close();
            }
        }

        private sealed class StarterGridScope
        {
            public DataGridView grid;
            public MainForm.StarterDialogScope dialogScope;

            /// <summary>
            /// Builds, saves and mails one submission revision from the checked grid rows;
            /// validation or a cancelled save dialog leave the store untouched.
            /// </summary>
            internal void CreateSubmission(object sender, EventArgs e)
            {
                W1800StarterPackage invitation = dialogScope.invitationScope.invitation;
                MainForm owner = dialogScope.invitationScope.owner;
                List<W1800StarterEntry> entries = new List<W1800StarterEntry>();
                foreach (DataGridViewRow row in grid.Rows)
                {
                    // An empty Selected cell counts as unchecked.
                    if (!Convert.ToBoolean(row.Cells["Selected"].Value ?? false)) continue;
                    MemberRecord member = row.Tag as MemberRecord;
                    if (member == null) continue;
                    // Status is trimmed and lower-cased, so "Geändert " becomes "geändert"; a
                    // missing cell or any unknown value falls back to "neu".
                    string status = Convert.ToString(row.Cells["Status"].Value ?? "neu").Trim().ToLowerInvariant();
                    if (status != "neu" && status != "geändert" && status != "abgemeldet") status = "neu";
                    string discipline = Convert.ToString(row.Cells["Discipline"].Value).Trim();
                    string className = Convert.ToString(row.Cells["Class"].Value).Trim();
                    string start = Convert.ToString(row.Cells["Start"].Value).Trim();
                    // One incomplete checked row aborts the whole submission before anything is
                    // stored.
                    if (string.IsNullOrWhiteSpace(discipline) || string.IsNullOrWhiteSpace(className) || string.IsNullOrWhiteSpace(start))
                    {
                        W500Localization.ShowMessage("Für jeden gemeldeten Schützen müssen Disziplin, Klasse und Start vollständig angegeben sein.");
                        return;
                    }
                    // The record ID is derived from member, competition, discipline, class and
                    // start, so changing any of these yields a different ID.
                    string recordId = W1800Storage.StableId("starter", member.Id, invitation.CompetitionId, discipline, className, start);
                    entries.Add(new W1800StarterEntry
                    {
                        RecordId = recordId,
                        MemberId = member.Id,
                        ExternalMemberId = member.ExternalId,
                        FirstName = member.FirstName,
                        LastName = member.LastName,
                        ClubId = W1800Storage.LoadSettings(owner.dataDirectory).LocalClubId,
                        ClubName = member.Club,
                        Discipline = discipline,
                        ClassName = className,
                        StartLabel = start,
                        Team = Convert.ToString(row.Cells["Team"].Value),
                        Status = status
                    });
                }
                if (entries.Count == 0)
                {
                    W500Localization.ShowMessage("Es wurde kein Schütze ausgewählt.");
                    return;
                }

                W1800ExchangeStoreData store = W1800Storage.LoadExchangeStore(owner.dataDirectory);
                // Next revision is the highest revision among earlier submissions to this
                // invitation plus one; with none stored, DefaultIfEmpty(0) yields 1, and stored
                // revisions 1 and 2 give 3.
                int revision = store.Submissions.Where(x => x != null && x.ParentPackageId == invitation.PackageId).Select(x => x.Revision).DefaultIfEmpty(0).Max() + 1;
                foreach (W1800StarterEntry entry in entries) entry.Revision = revision;
                W1800FeatureSettings settings = W1800Storage.LoadSettings(owner.dataDirectory);
                // Competition, deadline, host and reply address are copied from the invitation;
                // the guest side comes from the local club settings and the default host club
                // name.
                W1800StarterPackage package = new W1800StarterPackage
                {
                    PackageType = "Submission",
                    ParentPackageId = invitation.PackageId,
                    CompetitionId = invitation.CompetitionId,
                    CompetitionName = invitation.CompetitionName,
                    CompetitionDate = invitation.CompetitionDate,
                    Deadline = invitation.Deadline,
                    HostClubId = invitation.HostClubId,
                    HostClubName = invitation.HostClubName,
                    GuestClubId = settings.LocalClubId,
                    GuestClubName = owner.data.Settings == null ? "" : owner.data.Settings.DefaultHostClub,
                    ReplyToEmail = invitation.ReplyToEmail,
                    Revision = revision,
                    AllowedDisciplines = new List<string>(invitation.AllowedDisciplines),
                    AllowedClasses = new List<string>(invitation.AllowedClasses),
                    AllowedStarts = new List<string>(invitation.AllowedStarts),
                    Entries = entries
                };
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.Filter = "W-Starteraustausch (*.wsx)|*.wsx";
                    dialog.FileName = "W-Startermeldung-" + owner.SanitizeW1800FileName(invitation.CompetitionName) + "-R" + revision + ".wsx";
                    // Cancelling the save dialog drops the prepared package; the store is not
                    // changed.
                    if (dialog.ShowDialog(dialogScope.form) != DialogResult.OK) return;
                    // The file is written first; the store gets the package and audit entry only
                    // if that write doesn't throw.
                    W1800Storage.SaveStarterPackage(dialog.FileName, package);
                    store.Submissions.Add(package);
                    store.Audit.Add(new W1800ExchangeAuditRecord
                    {
                        Action = "Startermeldung erstellt",
                        PackageId = package.PackageId,
                        ParentPackageId = package.ParentPackageId,
                        CompetitionId = package.CompetitionId,
                        ClubName = package.GuestClubName,
                        Revision = revision,
                        NewRecords = entries.Count(x => x.Status == "neu"),
                        UpdatedRecords = entries.Count(x => x.Status == "geändert"),
                        RemovedRecords = entries.Count(x => x.Status == "abgemeldet"),
                        SourceFile = dialog.FileName
                    });
                    W1800Storage.SaveExchangeStore(owner.dataDirectory, store);
                    bool opened = W1800Mail.OpenDraft(invitation.ReplyToEmail, "Startermeldung - " + invitation.CompetitionName, "Anbei die Startermeldung.\r\nRevision: " + revision, dialog.FileName);
                    // If no mail draft could be opened, Explorer is asked to select the file
                    // instead, and any failure there is ignored.
                    if (!opened)
                    {
                        try { System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + dialog.FileName + "\""); } catch { }
                    }
                    W500Localization.ShowMessage("Die Startermeldung wurde erstellt und geprüft." + (opened ? "\nDas Standard-Mailprogramm wurde mit Anlage geöffnet." : "\nDie Datei wurde im Explorer markiert."));
                    // The dialog closes only after a completed save; the earlier returns leave it
                    // open for correction.
                    dialogScope.form.Close();
                }
            }
        }
    }
}
