/*
 * Defines the data store that is saved and loaded as one XML document. AppData holds a list for
 * each record kind, plus one StandSettings object. Most records carry a text Id and the
 * bookkeeping fields CreatedAt, ModifiedAt, Revision, SourceSystem and RecordStatus. They refer to
 * each other through Id strings and keep copies of related values in "Snapshot" fields. Logic
 * lives in a few computed members: the participant total, where a correction overrides the series
 * sum; display texts for combo boxes and lists; a scoring check and an info text for disciplines;
 * and StandSettings.Normalize, which repairs settings and seeds the default stand distances once
 * per schema upgrade.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SchiesssportManagerW
{
    /// <summary>
    /// The whole W data store. It is written and read with XmlSerializer (W-MandatorInstallation.cs,
    /// MainForm.LanReceiver.cs); NormalizeLoadedData (MainForm.DataStore.cs) fills what an older file lacks.
    /// A new record has its 32-hex-digit id at once, because callers add it and read .Id straight
    /// after new; text members start as "". Computed members have no setter, so XmlSerializer
    /// leaves them out of the file.
    /// </summary>
    public class AppData
    {
        /// <summary>
        /// Each competition carries its own Participants list, so results are serialized nested
        /// inside their competition rather than in a top-level list.
        /// </summary>
        public List<CompetitionRecord> Competitions { get; set; } = new List<CompetitionRecord>();
        /// <summary>
        /// Club names as plain strings, with no Id; ClubDirectory holds the richer club entries.
        /// </summary>
        public List<string> Clubs { get; set; } = new List<string>();
        public List<MemberRecord> Members { get; set; } = new List<MemberRecord>();
        /// <summary>
        /// Registrations point to a member and a competition through MemberId and CompetitionId,
        /// and keep the competition name and date as text as well.
        /// </summary>
        public List<StartRegistration> StartRegistrations { get; set; } = new List<StartRegistration>();
        public List<CustomDisciplineRecord> CustomDisciplines { get; set; } = new List<CustomDisciplineRecord>();
        public List<OrganizationRecord> Organizations { get; set; } = new List<OrganizationRecord>();
        /// <summary>
        /// Memberships join members and organizations by their Id strings; a member can have more
        /// than one, told apart by IsPrimary and SortOrder.
        /// </summary>
        public List<MembershipRecord> Memberships { get; set; } = new List<MembershipRecord>();
        public List<ImportLogRecord> ImportLogs { get; set; } = new List<ImportLogRecord>();
        public List<MobileSessionRecord> MobileSessions { get; set; } = new List<MobileSessionRecord>();
        public List<ClubDirectoryRecord> ClubDirectory { get; set; } = new List<ClubDirectoryRecord>();
        public List<InvitationCampaignRecord> InvitationCampaigns { get; set; } = new List<InvitationCampaignRecord>();
        public List<DemoGroupRecord> DemoGroups { get; set; } = new List<DemoGroupRecord>();
        /// <summary>
        /// A new AppData starts with the defaults already seeded. When a loaded file holds a
        /// Settings element, XmlSerializer builds a fresh StandSettings from it instead. That
        /// object's SchemaVersion is 0 if the element lacks one, which is what lets Normalize seed
        /// the default distances into such settings.
        /// </summary>
        public StandSettings Settings { get; set; } = StandSettings.CreateDefaults();
    }

    public class CompetitionRecord
    {
        /// <summary>
        /// On load, XmlSerializer overwrites this freshly generated Id with the stored one, so a
        /// new Guid survives only for records created in code.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string Name { get; set; } = "";
        /// <summary>
        /// DateTime.Today is the local date at construction with time 00:00; a loaded record takes
        /// the stored date instead.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.Today;
        public string Location { get; set; } = "";
        public string HostClub { get; set; } = "";
        public string HostOrganizationId { get; set; } = "";
        public string GuestClub { get; set; } = "";
        /// <summary>
        /// GuestClubs is a list of several guest clubs, kept next to the single GuestClub text.
        /// </summary>
        public List<string> GuestClubs { get; set; } = new List<string>();
        public string Director { get; set; } = "";
        public string EventType { get; set; } = "";
        public string ChampionshipLevel { get; set; } = "";
        public string Federation { get; set; } = "";
        public string WeaponType { get; set; } = "";
        public string DisciplineCode { get; set; } = "";
        public string DisciplineName { get; set; } = "";
        public string Distance { get; set; } = "";
        public string RuleVersion { get; set; } = "";
        public string ProfileSummary { get; set; } = "";
        /// <summary>
        /// SeriesCount, ShotsPerSeries and MaxPerShot form the same scoring triple as
        /// DisciplineProfile.HasNumericScoring; all three stay 0 until set.
        /// </summary>
        public int SeriesCount { get; set; }
        public int ShotsPerSeries { get; set; }
        public decimal MaxPerShot { get; set; }
        /// <summary>
        /// A decimal kept on the competition itself, next to the scoring triple, and 0 until set.
        /// </summary>
        public decimal OfficialMaximumResultSnapshot { get; set; }
        public string Status { get; set; } = "";
        public string DemoGroupId { get; set; } = "";
        public bool IsDemo { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime ModifiedAt { get; set; }
        /// <summary>
        /// Revision, CreatedAt and ModifiedAt have no initializer, so a new record has revision 0
        /// and DateTime.MinValue until a caller sets them.
        /// </summary>
        public int Revision { get; set; }
        public string SourceSystem { get; set; } = "";
        public string RecordStatus { get; set; } = "";
        /// <summary>
        /// Participants are stored inside the competition; their Id values are separate from member
        /// Ids, and MemberId carries the link to a member.
        /// </summary>
        public List<ParticipantResult> Participants { get; set; } = new List<ParticipantResult>();

        /// <summary>
        /// The text of the competition in the history combo and the selection lists, e.g.
        /// "14.03.2026 · Frühjahrspokal · 1.10 – Luftgewehr". Blank parts are left out.
        /// </summary>
        public override string ToString()
        {
            // Builds the discipline part from code and name. Code "1.10" with name "Luftgewehr"
            // gives "1.10 – Luftgewehr". A blank code leaves only the trimmed name, and a blank
            // name leaves only the code. If both are blank, the part is "".
            string discipline = string.IsNullOrWhiteSpace(DisciplineCode) ? (DisciplineName ?? "").Trim() : DisciplineCode.Trim() + (string.IsNullOrWhiteSpace(DisciplineName) ? "" : " – " + DisciplineName.Trim());
            // In "dd.MM.yyyy" the dots are literal characters, and the date and name parts are
            // never empty. So the Length filter drops only an empty discipline part, which avoids
            // a trailing " · ".
            return string.Join(" · ", new[] { Date.ToString("dd.MM.yyyy"), string.IsNullOrWhiteSpace(Name) ? "Wettkampf ohne Namen" : Name.Trim(), discipline }.Where(x => x.Length > 0).ToArray());
        }
    }

    public class ParticipantResult
    {
        /// <summary>
        /// A participant Id is separate from MemberId; one member can appear in several
        /// competitions, each time with a new participant Id.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string StartNumber { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Club { get; set; } = "";
        /// <summary>
        /// BirthDate is free text here; no member of this class parses it as a date.
        /// </summary>
        public string BirthDate { get; set; } = "";
        public string Gender { get; set; } = "";
        public string ValueClass { get; set; } = "";
        public string Execution { get; set; } = "";
        public string Sight { get; set; } = "";
        public string Team { get; set; } = "";
        public string Note { get; set; } = "";
        public string MemberId { get; set; } = "";
        public string MemberNumberSnapshot { get; set; } = "";
        /// <summary>
        /// MemberNumberSnapshot, OrganizationIdSnapshot, OrganizationNameSnapshot and
        /// FederationSnapshot sit on the result itself, so the result can show them without looking
        /// up the member or organization.
        /// </summary>
        public string OrganizationIdSnapshot { get; set; } = "";
        public string OrganizationNameSnapshot { get; set; } = "";
        public string FederationSnapshot { get; set; } = "";
        /// <summary>
        /// One decimal per series, in entry order; CalculatedTotal sums them, and a null list
        /// counts as 0.
        /// </summary>
        public List<decimal> SeriesValues { get; set; } = new List<decimal>();
        /// <summary>
        /// While HasTotalCorrection is true, Total returns CorrectedTotal.
        /// CalculatedTotalAtCorrection and TotalCorrectedAt record the series sum and the time when
        /// the correction was made. Clearing the flag makes the series sum rank again without
        /// deleting the corrected value.
        /// </summary>
        public bool HasTotalCorrection { get; set; }
        public decimal CorrectedTotal { get; set; }
        public decimal CalculatedTotalAtCorrection { get; set; }
        public DateTime TotalCorrectedAt { get; set; }
        public string TotalCorrectionReason { get; set; } = "";
        /// <summary>
        /// TieDistanceMm is 0 both when nothing was entered and when 0 mm was entered;
        /// TieDistanceEntered is the flag that tells these apart.
        /// </summary>
        public bool TieDistanceEntered { get; set; }
        public decimal TieDistanceMm { get; set; }
        /// <summary>
        /// ManualPriority is an int that defaults to 0 when it is not set.
        /// </summary>
        public int ManualPriority { get; set; }
        public bool IsDemo { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime ModifiedAt { get; set; }
        public int Revision { get; set; }
        public string SourceSystem { get; set; } = "";
        public string RecordStatus { get; set; } = "";

        /// <summary>
        /// The Trim removes the joining space when one part is empty: first name "" and last name
        /// "Berg" give "Berg", and both empty give "".
        /// </summary>
        public string FullName { get { return ((FirstName ?? "") + " " + (LastName ?? "")).Trim(); } }

        /// <summary>The sum of the series values.</summary>
        public decimal CalculatedTotal { get { return SeriesValues == null ? 0m : SeriesValues.Sum(); } }

        /// <summary>
        /// The total that ranks: the corrected total while a correction is set, otherwise the
        /// series sum. ReadParticipantFields stores only the series, the flag and the corrected
        /// value, so the total is never stored on its own.
        /// </summary>
        public decimal Total { get { return HasTotalCorrection ? CorrectedTotal : CalculatedTotal; } }

        /// <summary>The total for the participant grid; a corrected total is marked.</summary>
        public string TotalDisplay { get { return Total.ToString("0.##") + (HasTotalCorrection ? " (korrigiert)" : ""); } }
    }

    /// <summary>
    /// A person in the member list. Participants, registrations, memberships and mobile sessions
    /// point to it through MemberId.
    /// </summary>
    public class MemberRecord
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string MemberNumber { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string BirthDate { get; set; } = "";
        public string Gender { get; set; } = "";
        public string Club { get; set; } = "";
        public string Email { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Note { get; set; } = "";
        public string FederationNumber { get; set; } = "";
        public string StateFederationNumber { get; set; } = "";
        public string ExternalId { get; set; } = "";
        public string UserCode { get; set; } = "";
        public string MExchangeShooterId { get; set; } = "";
        /// <summary>
        /// A new member starts active. A file without an Active element also reads back as true,
        /// because XmlSerializer sets only the members it finds.
        /// </summary>
        public bool Active { get; set; } = true;
        /// <summary>Null until the shooter's choice is asked (SMX import, "Wettkämpfe außerhalb"); then true or false.</summary>
        public bool? ExternalResultsInOverallStatistics { get; set; }
        /// <summary>
        /// XmlSerializer calls ShouldSerialize plus the property name. When this returns false, the
        /// element is left out, so a null value is written as no element and reads back as null.
        /// </summary>
        public bool ShouldSerializeExternalResultsInOverallStatistics() { return ExternalResultsInOverallStatistics.HasValue; }
        public bool IsDemo { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime ModifiedAt { get; set; }
        public int Revision { get; set; }
        public string SourceSystem { get; set; } = "";
        public string RecordStatus { get; set; } = "";

        /// <summary>
        /// Built the same way as ParticipantResult.FullName: the parts are joined with one space
        /// and the result is trimmed.
        /// </summary>
        public string FullName { get { return ((FirstName ?? "") + " " + (LastName ?? "")).Trim(); } }
    }

    /// <summary>
    /// Joins one MemberRecord to one OrganizationRecord by their Id strings. The organization name,
    /// federation and member number are kept on the link as text.
    /// </summary>
    public class MembershipRecord
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string MemberId { get; set; } = "";
        public string OrganizationId { get; set; } = "";
        public string OrganizationName { get; set; } = "";
        public string Federation { get; set; } = "";
        /// <summary>
        /// The member number within this organization, stored apart from MemberRecord.MemberNumber.
        /// </summary>
        public string MemberNumber { get; set; } = "";
        public bool Active { get; set; } = true;
        /// <summary>
        /// IsPrimary marks a member's main membership, and SortOrder orders the rest. Nothing in
        /// this class keeps a single primary per member.
        /// </summary>
        public bool IsPrimary { get; set; }
        public int SortOrder { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime ModifiedAt { get; set; }
        public int Revision { get; set; }
        public string SourceSystem { get; set; } = "";
        public string RecordStatus { get; set; } = "";
    }

    /// <summary>
    /// Organizations are referred to by Id from MembershipRecord.OrganizationId and
    /// CompetitionRecord.HostOrganizationId, and by the OrganizationIdSnapshot fields.
    /// </summary>
    public class OrganizationRecord
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string Name { get; set; } = "";
        public string ShortName { get; set; } = "";
        public string OrganizationCode { get; set; } = "";
        public string OrganizationType { get; set; } = "";
        public string Federation { get; set; } = "";
        public string Region { get; set; } = "";
        public bool Active { get; set; } = true;
        public DateTime CreatedAt { get; set; }
        public DateTime ModifiedAt { get; set; }
        public int Revision { get; set; }
        public string SourceSystem { get; set; } = "";
        public string RecordStatus { get; set; } = "";
    }

    /// <summary>
    /// A start registration carries the competition name, date and discipline code as text beside
    /// CompetitionId, so it can be shown even when no competition with that Id exists.
    /// </summary>
    public class StartRegistration
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string MemberId { get; set; } = "";
        public string CompetitionId { get; set; } = "";
        public string CompetitionName { get; set; } = "";
        /// <summary>
        /// Dates without an initializer, including this one and ImportedAt, stay DateTime.MinValue
        /// until set.
        /// </summary>
        public DateTime CompetitionDate { get; set; }
        public string DisciplineCode { get; set; } = "";
        public string GuestClub { get; set; } = "";
        public string Execution { get; set; } = "";
        public string Sight { get; set; } = "";
        public string Team { get; set; } = "";
        public string Note { get; set; } = "";
        public string MemberNumberSnapshot { get; set; } = "";
        public string OrganizationIdSnapshot { get; set; } = "";
        public string OrganizationNameSnapshot { get; set; } = "";
        public string FederationSnapshot { get; set; } = "";
        public DateTime ImportedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime ModifiedAt { get; set; }
        public int Revision { get; set; }
        public string SourceSystem { get; set; } = "";
        public string RecordStatus { get; set; } = "";
    }

    /// <summary>
    /// A user-defined discipline. Besides its own Id it carries separate DisciplineId and
    /// OriginDisciplineId strings, and its SeriesCount, ShotsPerSeries and MaxPerShot match the
    /// scoring triple of DisciplineProfile.
    /// </summary>
    public class CustomDisciplineRecord
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string DisciplineId { get; set; } = "";
        public string OriginDisciplineId { get; set; } = "";
        public string OwnerCustomerId { get; set; } = "";
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
        public string WeaponType { get; set; } = "";
        public string Distance { get; set; } = "";
        public string Caliber { get; set; } = "";
        public string Position { get; set; } = "";
        public string Target { get; set; } = "";
        public string TimeText { get; set; } = "";
        public string RuleVersion { get; set; } = "";
        public string Note { get; set; } = "";
        public int SeriesCount { get; set; }
        public int ShotsPerSeries { get; set; }
        public decimal MaxPerShot { get; set; }
        /// <summary>
        /// Hidden is a plain flag stored with the record; the record stays in the list either way.
        /// </summary>
        public bool Hidden { get; set; }
        public int Revision { get; set; }
        public string SourceSystem { get; set; } = "";
        public string RecordStatus { get; set; } = "";

        /// <summary>"Code – Name", the form ParseDisciplineText (MainForm.ProfileAndSeriesInputs.cs) splits again.</summary>
        public string SelectionText { get { return (Code ?? "").Trim() + " – " + (Name ?? "").Trim(); } }
    }

    /// <summary>
    /// One import run: three counters and a details text. It has no Id and no time stamp of its
    /// own.
    /// </summary>
    public class ImportLogRecord
    {
        public string ImportType { get; set; } = "";
        public string SourceSystem { get; set; } = "";
        public string SourceFile { get; set; } = "";
        public int NewRecords { get; set; }
        public int UpdatedRecords { get; set; }
        public int SkippedRecords { get; set; }
        public string Details { get; set; } = "";
    }

    /// <summary>
    /// One series of a mobile session, with its shot values in Values and its position in Number.
    /// </summary>
    public class MobileShotSeries
    {
        public int Number { get; set; }
        public List<decimal> Values { get; set; } = new List<decimal>();

        /// <summary>The series total, from the shot values: "9 | 10 | 8.5" gives 27.5.</summary>
        public decimal Total { get { return Values == null ? 0m : Values.Sum(); } }
    }

    /// <summary>
    /// A training or competition session received from a mobile device. Total, MaxScore, Percent,
    /// AveragePerShot, BestSeries and WorstSeries are stored values. Unlike MobileShotSeries.Total
    /// they are not computed from ShotSeries, so they keep whatever was written into them.
    /// </summary>
    public class MobileSessionRecord
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string Type { get; set; } = "";
        public string MemberId { get; set; } = "";
        public string MembershipId { get; set; } = "";
        public string ExchangeShooterId { get; set; } = "";
        public string UserCode { get; set; } = "";
        public string SenderName { get; set; } = "";
        public string MemberNumberSnapshot { get; set; } = "";
        public string OrganizationIdSnapshot { get; set; } = "";
        public string OrganizationNameSnapshot { get; set; } = "";
        /// <summary>
        /// Date, StartTime and EndTime are kept as text and are not parsed in this class.
        /// </summary>
        public string Date { get; set; } = "";
        public string StartTime { get; set; } = "";
        public string EndTime { get; set; } = "";
        public string DisciplineId { get; set; } = "";
        public string DisciplineCode { get; set; } = "";
        public string DisciplineName { get; set; } = "";
        /// <summary>
        /// DisciplineRevision is an int beside the discipline Id, code and name strings; it is 0
        /// when not set.
        /// </summary>
        public int DisciplineRevision { get; set; }
        public string LocalDisciplineKey { get; set; } = "";
        public string Federation { get; set; } = "";
        public string WeaponType { get; set; } = "";
        public string Caliber { get; set; } = "";
        public string Distance { get; set; } = "";
        public string Position { get; set; } = "";
        public string TimeRule { get; set; } = "";
        public string RuleVersion { get; set; } = "";
        public string ScoreUnit { get; set; } = "";
        public string ScoreDirection { get; set; } = "";
        public string InputMode { get; set; } = "";
        public string EventName { get; set; } = "";
        public string EventLocation { get; set; } = "";
        public string EventOrganizer { get; set; } = "";
        public string ChampionshipLevel { get; set; } = "";
        public string ExternalCompetitionId { get; set; } = "";
        public string Placement { get; set; } = "";
        /// <summary>
        /// Placement and ParticipantCount are strings, so an empty value differs from "0".
        /// </summary>
        public string ParticipantCount { get; set; } = "";
        public string ReleaseLevel { get; set; } = "";
        public string Note { get; set; } = "";
        /// <summary>
        /// Each MobileShotSeries computes its own Total from its values; the session's ShotCount
        /// and Total fields are separate numbers.
        /// </summary>
        public List<MobileShotSeries> ShotSeries { get; set; } = new List<MobileShotSeries>();
        public int ShotCount { get; set; }
        public decimal Total { get; set; }
        public decimal MaxScore { get; set; }
        public decimal Percent { get; set; }
        public decimal AveragePerShot { get; set; }
        public decimal BestSeries { get; set; }
        public decimal WorstSeries { get; set; }
        public bool DerivedMetricsAvailable { get; set; }
        public string OriginSystem { get; set; } = "";
        public string OriginRecordId { get; set; } = "";
        public string OriginShooterId { get; set; } = "";
        public string SmxExportId { get; set; } = "";
        /// <summary>
        /// The checksum fields are plain strings that start empty; none of them is computed or
        /// checked in this class.
        /// </summary>
        public string SmxPackageChecksum { get; set; } = "";
        public string ExchangeExtension { get; set; } = "";
        public string SessionSnapshotJson { get; set; } = "";
        public string ContentChecksum { get; set; } = "";
        public string ImportedContentChecksum { get; set; } = "";
        public string BaseChecksum { get; set; } = "";
        public string ConfirmedRuleChecksum { get; set; } = "";
        public string WNativeRuleSnapshotJson { get; set; } = "";
        public string WNativeSourceChecksum { get; set; } = "";
        /// <summary>
        /// BaseRevision and ImportedRevision are ints kept apart from the record's own Revision.
        /// </summary>
        public int BaseRevision { get; set; }
        public int ImportedRevision { get; set; }
        public string SourceFile { get; set; } = "";
        /// <summary>
        /// WithdrawnAt is text and empty until set.
        /// </summary>
        public string WithdrawnAt { get; set; } = "";
        public DateTime ImportedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime ModifiedAt { get; set; }
        public int Revision { get; set; }
        public string SourceSystem { get; set; } = "";
        public string RecordStatus { get; set; } = "";
    }

    /// <summary>
    /// One club entry inside an InvitationCampaignRecord.Recipients list, stored nested in its
    /// campaign.
    /// </summary>
    public class InvitationRecipientRecord
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string ClubId { get; set; } = "";
        public string ClubName { get; set; } = "";
        public string Email { get; set; } = "";
        /// <summary>
        /// Status, DispatchStatus, ResponseStatus and ReminderStatus are four independent texts.
        /// StatusChangedManually is a flag stored beside them.
        /// </summary>
        public string Status { get; set; } = "";
        public string DispatchStatus { get; set; } = "";
        public string ResponseStatus { get; set; } = "";
        public string ReminderStatus { get; set; } = "";
        public bool StatusChangedManually { get; set; }
        /// <summary>
        /// PdfPath, WsxPath and Error are text fields that stay empty until set.
        /// </summary>
        public string PdfPath { get; set; } = "";
        public string WsxPath { get; set; } = "";
        public string Error { get; set; } = "";
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// One invitation run for a competition. It holds the invitation texts and mail settings, and a
    /// Recipients list with one entry per invited club.
    /// </summary>
    public class InvitationCampaignRecord
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string CompetitionId { get; set; } = "";
        public string CompetitionName { get; set; } = "";
        public DateTime CompetitionDate { get; set; }
        public string StartTime { get; set; } = "";
        public string EventType { get; set; } = "";
        public string HostClub { get; set; } = "";
        public string Venue { get; set; } = "";
        public string VenueAddress { get; set; } = "";
        public string DisciplinesText { get; set; } = "";
        public string EntryFee { get; set; } = "";
        public string PaymentDetails { get; set; } = "";
        public string ContactName { get; set; } = "";
        public string ReplyToEmail { get; set; } = "";
        /// <summary>
        /// Deadline has no initializer, so it is DateTime.MinValue until set.
        /// </summary>
        public DateTime Deadline { get; set; }
        public string InvitationText { get; set; } = "";
        public string AdditionalNotes { get; set; } = "";
        public string Subject { get; set; } = "";
        public string MailBody { get; set; } = "";
        public string OutputMode { get; set; } = "";
        public string OutputFolder { get; set; } = "";
        public bool CreateWsxPackages { get; set; }
        public string InternalReportPath { get; set; } = "";
        /// <summary>
        /// Recipients are serialized inside the campaign, and ToString counts them for the list
        /// text.
        /// </summary>
        public List<InvitationRecipientRecord> Recipients { get; set; } = new List<InvitationRecipientRecord>();
        public DateTime CreatedAt { get; set; }
        public DateTime ModifiedAt { get; set; }
        public int Revision { get; set; }

        /// <summary>The campaign as the selection lists of 8.5/8.6 show it: date · competition · clubs · created.</summary>
        public override string ToString()
        {
            // Joins four parts, and none of them can be empty, so no filter is needed. A null
            // Recipients list shows "0 Vereine", and 12 recipients show "12 Vereine". CreatedAt is
            // not set by the constructor, so a campaign whose CreatedAt was never set shows
            // DateTime.MinValue there.
            return string.Join(" · ", new[] { CompetitionDate.ToString("dd.MM.yyyy"), string.IsNullOrWhiteSpace(CompetitionName) ? "Wettkampf ohne Namen" : CompetitionName.Trim(), (Recipients == null ? 0 : Recipients.Count) + " Vereine", "erstellt " + CreatedAt.ToString("dd.MM.yyyy HH:mm") });
        }
    }

    /// <summary>
    /// A club entry with general and contact e-mail addresses and a preferred dispatch text; a new
    /// entry starts active.
    /// </summary>
    public class ClubDirectoryRecord
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string Name { get; set; } = "";
        public string City { get; set; } = "";
        public string Federation { get; set; } = "";
        public string Email { get; set; } = "";
        public string ContactName { get; set; } = "";
        public string ContactEmail { get; set; } = "";
        public string PreferredDispatch { get; set; } = "";
        public bool Active { get; set; } = true;
    }

    /// <summary>
    /// Stored in AppData.DemoGroups; no member of it is read by the program.
    /// </summary>
    public class DemoGroupRecord
    {
    }

    /// <summary>
    /// A certificate body text for a range of places, e.g. places 1 to 3.
    /// </summary>
    public class CertificateTextRule
    {
        /// <summary>
        /// Normalize keeps a rule only by checking its Text; FromPlace and ToPlace are stored as
        /// given.
        /// </summary>
        public int FromPlace { get; set; }
        public int ToPlace { get; set; }
        public string Text { get; set; } = "";
    }

    /// <summary>
    /// The program settings stored in AppData (ShowStandSettings in MainForm.StandSettings.cs writes them).
    /// A blank certificate body text means the built-in wording (MainForm.CertificateTexts.cs).
    /// </summary>
    public class StandSettings
    {
        /// <summary>The schema the settings dialog writes; older settings get the stand defaults once.</summary>
        internal const int CurrentSchemaVersion = 9;
        // The distances the settings dialog offers per stand (MainForm.StandSettings.cs); all are released by default.
        static readonly string[] DefaultHomeHandgun = { "5 m", "10 m", "15 m", "20 m", "25 m", "50 m" };
        /// <summary>
        /// Normalize copies these shared arrays with ToList, so a settings list never shares
        /// storage with them and editing one leaves the defaults intact.
        /// </summary>
        static readonly string[] DefaultHomeLonggun = { "50 m", "100 m" };
        static readonly string[] DefaultAwayHandgun = { "5 m", "10 m", "15 m", "20 m", "25 m", "50 m", "100 m" };
        static readonly string[] DefaultAwayLonggun = { "50 m", "100 m", "300 m", "500 m", "600 m", "1000 m", "1200 m" };

        /// <summary>
        /// SchemaVersion is 0 in a new instance and in a file without the element, so Normalize
        /// treats both as older than version 9.
        /// </summary>
        public int SchemaVersion { get; set; }
        public string DefaultHostClub { get; set; } = "";
        public bool EnableMultipleClubs { get; set; }
        /// <summary>
        /// SchemaVersion is 0 before Normalize runs, which clamps the count: 0 becomes 1, 5 stays
        /// 5, and 12 becomes 8.
        /// </summary>
        public int AdditionalGuestClubCount { get; set; }
        public bool EnableDualStandView { get; set; }
        /// <summary>
        /// ShowHomeHandgun50RifleRange is a plain flag that Normalize does not change.
        /// </summary>
        public bool ShowHomeHandgun50RifleRange { get; set; }
        /// <summary>
        /// The four distance lists start empty; CreateDefaults and Normalize fill them.
        /// </summary>
        public List<string> HomeHandgunDistances { get; set; } = new List<string>();
        public List<string> HomeLonggunDistances { get; set; } = new List<string>();
        public List<string> AwayHandgunDistances { get; set; } = new List<string>();
        public List<string> AwayLonggunDistances { get; set; } = new List<string>();
        /// <summary>"Direct" prints without the printer dialog; anything else shows it.</summary>
        public string PrintMode { get; set; } = "";
        public string TemplateFolder { get; set; } = "";
        public string UpdateFolder { get; set; } = "";
        /// <summary>
        /// K2DemoDataProvisioned is a stored flag that Normalize leaves untouched.
        /// </summary>
        public bool K2DemoDataProvisioned { get; set; }
        /// <summary>
        /// CertificatePlacementStyle, the logo paths and the certificate body texts are turned from
        /// null into "" by Normalize, but are otherwise kept as entered.
        /// </summary>
        public string CertificatePlacementStyle { get; set; } = "";
        public string CertificateLeftLogoPath { get; set; } = "";
        public string CertificateRightLogoPath { get; set; } = "";
        public string CertificateBodyWinner { get; set; } = "";
        public string CertificateBodyStandard { get; set; } = "";
        public string CertificateBodyParticipation { get; set; } = "";
        public string CertificateBodyTeam { get; set; } = "";
        /// <summary>
        /// CertificateTextRules is the list of place-range rules, each with its own text; Normalize
        /// drops rules whose Text is blank.
        /// </summary>
        public List<CertificateTextRule> CertificateTextRules { get; set; } = new List<CertificateTextRule>();

        /// <summary>
        /// The settings of a new data store. The lists stay empty in the constructor, because
        /// XmlSerializer adds the stored entries to the list it finds.
        /// </summary>
        public static StandSettings CreateDefaults()
        {
            // A new instance has SchemaVersion 0, so Normalize seeds all four distance lists, sets
            // the version to 9 and lifts the guest club count from 0 to 1.
            StandSettings settings = new StandSettings();
            settings.Normalize();
            return settings;
        }

        /// <summary>
        /// Repairs what a stored or edited copy may lack: null values become empty, distances are
        /// trimmed without blanks and duplicates, the guest club count stays within 1..8 as in the
        /// settings dialog, and rules without text are dropped. Settings from before schema 9 get
        /// the default stand distances for lists that are still empty.
        /// </summary>
        public void Normalize()
        {
            // The seeding runs only while the version is below 9. Once it is set, a list the user
            // has emptied stays empty on later calls. Lists that already hold entries are not
            // replaced, even in older settings.
            if (SchemaVersion < CurrentSchemaVersion)
            {
                // A list from an older file can be null, or empty when the file had no entries;
                // both cases get a fresh copy of the defaults.
                if (HomeHandgunDistances == null || HomeHandgunDistances.Count == 0) HomeHandgunDistances = DefaultHomeHandgun.ToList();
                if (HomeLonggunDistances == null || HomeLonggunDistances.Count == 0) HomeLonggunDistances = DefaultHomeLonggun.ToList();
                if (AwayHandgunDistances == null || AwayHandgunDistances.Count == 0) AwayHandgunDistances = DefaultAwayHandgun.ToList();
                if (AwayLonggunDistances == null || AwayLonggunDistances.Count == 0) AwayLonggunDistances = DefaultAwayLonggun.ToList();
                // The version is raised only after seeding, so the defaults are applied once per
                // settings object that comes from an older schema.
                SchemaVersion = CurrentSchemaVersion;
            }
            // Cleaning runs after seeding. An older list holding only " " counts as non-empty, so
            // it is not seeded, and cleaning then leaves it empty.
            HomeHandgunDistances = CleanDistances(HomeHandgunDistances);
            HomeLonggunDistances = CleanDistances(HomeLonggunDistances);
            AwayHandgunDistances = CleanDistances(AwayHandgunDistances);
            AwayLonggunDistances = CleanDistances(AwayLonggunDistances);
            // Math.Min caps the count at 8 and Math.Max lifts it to at least 1; a negative stored
            // value also becomes 1.
            AdditionalGuestClubCount = Math.Max(1, Math.Min(8, AdditionalGuestClubCount));
            // DefaultHostClub is trimmed, while the other texts below only have null replaced by
            // "".
            DefaultHostClub = (DefaultHostClub ?? "").Trim();
            PrintMode = PrintMode ?? ""; CertificatePlacementStyle = CertificatePlacementStyle ?? "";
            TemplateFolder = TemplateFolder ?? ""; UpdateFolder = UpdateFolder ?? "";
            CertificateLeftLogoPath = CertificateLeftLogoPath ?? ""; CertificateRightLogoPath = CertificateRightLogoPath ?? "";
            CertificateBodyWinner = CertificateBodyWinner ?? ""; CertificateBodyStandard = CertificateBodyStandard ?? "";
            CertificateBodyParticipation = CertificateBodyParticipation ?? ""; CertificateBodyTeam = CertificateBodyTeam ?? "";
            // Null entries and rules with blank text are dropped. Rules with text are kept
            // whatever their place range.
            CertificateTextRules = (CertificateTextRules ?? new List<CertificateTextRule>()).Where(x => x != null && !string.IsNullOrWhiteSpace(x.Text)).ToList();
        }

        static List<string> CleanDistances(List<string> values)
        {
            // Drops blank entries, trims the rest and removes duplicates without regard to case: "
            // 10 m", "10 M", "" and "25 m" leave one "10 m" entry and "25 m". A null list yields
            // an empty list.
            return (values ?? new List<string>()).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }
    }

    // Public, as DisciplineProfile: W2103CatalogExchange copies profiles with XmlSerializer.
    public class DisciplineStage
    {
        /// <summary>
        /// One stage of a course of fire; BuildInfoText turns each non-null stage into an "Ablauf:"
        /// line.
        /// </summary>
        public string Title { get; set; } = "";
        public string Distance { get; set; } = "";
        public string Time { get; set; } = "";
        public int Series { get; set; }
        public int ShotsPerSeries { get; set; }
    }

    /// <summary>
    /// A discipline of the built-in or loaded catalogue (MainForm.Constructor.cs, MainForm.DsuProfiles.cs, MainForm.CatalogsAndDashboardReuse.cs and MainForm.CatalogLoading.cs). Public
    /// because W2103CatalogExchange copies it with XmlSerializer.
    /// </summary>
    public class DisciplineProfile
    {
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
        public string Federation { get; set; } = "";
        public string WeaponType { get; set; } = "";
        public string Distance { get; set; } = "";
        /// <summary>
        /// AlternativeDistances starts as an empty array; BuildInfoText merges it with Distance
        /// into one list.
        /// </summary>
        public string[] AlternativeDistances { get; set; } = new string[0];
        public string Calibers { get; set; } = "";
        public string Position { get; set; } = "";
        public string Targets { get; set; } = "";
        public string TimeText { get; set; } = "";
        public string Description { get; set; } = "";
        public string RuleStatus { get; set; } = "";
        public string ScoringMode { get; set; } = "";
        public string SourceStatus { get; set; } = "";
        public string SourceUrl { get; set; } = "";
        public string CatalogStand { get; set; } = "";
        /// <summary>
        /// SeriesCount, ShotsPerSeries and MaxPerShot form the triple that HasNumericScoring
        /// checks. Any of them at 0 means the profile gives no automatic scoring.
        /// </summary>
        public int SeriesCount { get; set; }
        public int ShotsPerSeries { get; set; }
        public int CountedShots { get; set; }
        public int TotalShotsFired { get; set; }
        public decimal MaxPerShot { get; set; }
        /// <summary>
        /// When MaximumResult is above 0, BuildInfoText shows it instead of the product of the
        /// scoring triple.
        /// </summary>
        public decimal MaximumResult { get; set; }
        /// <summary>
        /// A new profile starts selectable.
        /// </summary>
        public bool Selectable { get; set; } = true;
        public DisciplineDetailLevel DetailLevel { get; set; }
        /// <summary>
        /// Stages starts empty; a null list or null entries are skipped in BuildInfoText.
        /// </summary>
        public List<DisciplineStage> Stages { get; set; } = new List<DisciplineStage>();

        /// <summary>"Code – Name", the form ParseDisciplineText (MainForm.ProfileAndSeriesInputs.cs) splits again.</summary>
        public string SelectionText { get { return (Code ?? "").Trim() + " – " + (Name ?? "").Trim(); } }

        /// <summary>
        /// The complete scoring triple (the "Wertungstrias" of MainForm.CatalogLoading.cs): series count, shots
        /// per series and maximum per shot are all positive. Only then can results be scored
        /// from the profile.
        /// </summary>
        public bool HasNumericScoring { get { return SeriesCount > 0 && ShotsPerSeries > 0 && MaxPerShot > 0m; } }

        /// <summary>
        /// The short description of the discipline with distance, times, position, calibres and
        /// course of fire (the "Profil" field help of MainForm.ControlFactory.cs). Blank values are left out.
        /// </summary>
        public string BuildInfoText()
        {
            // Lines are collected in a fixed order and joined at the end, so the info text always
            // has the same layout.
            List<string> lines = new List<string>();
            // The helper adds a line only for a non-blank value and trims the value. The label is
            // put in front, and "" is used where no label is wanted.
            Action<string, string> add = (label, value) => { if (!string.IsNullOrWhiteSpace(value)) lines.Add(label + value.Trim()); };
            // This first line is never blank, because SelectionText always contains " – ". Code
            // "1.10", name "Luftgewehr" and weapon "Luftgewehr" give "… · Luftgewehr · 1.10 –
            // Luftgewehr".
            add("", (Federation ?? "").Trim() + (string.IsNullOrWhiteSpace(WeaponType) ? "" : " · " + WeaponType.Trim()) + " · " + SelectionText);
            // Distance "10 m" with alternatives "10 M", " 25 m" and "" gives "Entfernung: 10 m /
            // 25 m". Blanks are dropped and case-only duplicates count once. With all distances
            // blank, the line is left out.
            add("Entfernung: ", string.Join(" / ", new[] { Distance }.Concat(AlternativeDistances ?? new string[0]).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToArray()));
            // MaximumResult above 0 wins. Otherwise 6 series × 10 shots × 10.9 gives 654. The
            // value is used only in the numeric branch below.
            decimal maximum = MaximumResult > 0m ? MaximumResult : SeriesCount * ShotsPerSeries * MaxPerShot;
            // Without a full scoring triple, the line says that no automatic scoring exists and
            // results are to be entered by rule and announcement.
            add("Wertung: ", HasNumericScoring
                ? SeriesCount + " Serie(n) × " + ShotsPerSeries + " Schuss, höchstens " + MaxPerShot.ToString("0.##") + " je Schuss, Höchstergebnis " + maximum.ToString("0.##")
                : "keine automatische Wertung – nach Regelwerk und Ausschreibung eintragen");
            // The count part "Series × ShotsPerSeries Schuss" is never blank, so every non-null
            // stage yields a line. Title "Präzision", distance "25 m", 3 × 5 and no time give
            // "Ablauf: Präzision, 25 m, 3 × 5 Schuss".
            foreach (DisciplineStage stage in Stages ?? new List<DisciplineStage>())
                if (stage != null) add("Ablauf: ", string.Join(", ", new[] { stage.Title, stage.Distance, stage.Series + " × " + stage.ShotsPerSeries + " Schuss", stage.Time }.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray()));
            // TimeText, Position, Calibers, Targets, Description and RuleStatus follow in this
            // order, and each appears only when it is not blank.
            add("Zeit: ", TimeText);
            add("Anschlag: ", Position);
            add("Kaliber: ", Calibers);
            add("Scheibe: ", Targets);
            add("", Description);
            add("Regelstand: ", RuleStatus);
            // Environment.NewLine separates the lines, and there is no trailing line break.
            return string.Join(Environment.NewLine, lines.ToArray());
        }
    }

    /// <summary>One line of the ranking (W1130Ranking.Build).</summary>
    internal class RankedRow
    {
        /// <summary>
        /// Place is stored as an int, while Series and Decision hold text that is already formatted
        /// for display.
        /// </summary>
        public int Place { get; set; }
        public string ParticipantId { get; set; } = "";
        public string StartNumber { get; set; } = "";
        public string Name { get; set; } = "";
        public string Club { get; set; } = "";
        public string ValueClass { get; set; } = "";
        public string Series { get; set; } = "";
        /// <summary>
        /// The ranking total, held as a decimal next to the formatted Series text.
        /// </summary>
        public decimal Total { get; set; }
        public string Decision { get; set; } = "";
    }

    /// <summary>The trial state shown in the banner and dialogs (EvaluateLicense in MainForm.CatalogLoading.cs).</summary>
    internal class DemoLicenseState
    {
        /// <summary>
        /// All dates start as DateTime.MinValue, and the two flags and DaysRemaining start at their
        /// defaults until the state is filled in.
        /// </summary>
        public DateTime FirstStartUtc { get; set; }
        public DateTime LastRunUtc { get; set; }
        public DateTime ExpiresUtc { get; set; }
        public int DaysRemaining { get; set; }
        public bool IsExpired { get; set; }
        public bool ClockRollbackDetected { get; set; }
    }

    /// <summary>The texts of one certificate page.</summary>
    internal class CertificatePrintItem
    {
        /// <summary>
        /// Every part of the page, Place and Result included, is held as finished text, so printing
        /// only places strings.
        /// </summary>
        public string Recipient { get; set; } = "";
        public string Place { get; set; } = "";
        public string Result { get; set; } = "";
        public string ValueClass { get; set; } = "";
        public string ParticipantClub { get; set; } = "";
        public string Competition { get; set; } = "";
        public string Discipline { get; set; } = "";
        public string DateText { get; set; } = "";
        public string Location { get; set; } = "";
        public string Club { get; set; } = "";
        public string ClubLocation { get; set; } = "";
        public string BodyText { get; set; } = "";
    }

    /// <summary>A read Excel registration: its header and the rows of its two sheets.</summary>
    internal class RegistrationImportFile
    {
        /// <summary>
        /// CompetitionDate is DateTime.MinValue until the header is read.
        /// </summary>
        public string CompetitionName { get; set; } = "";
        public DateTime CompetitionDate { get; set; }
        public string GuestClub { get; set; } = "";
        /// <summary>
        /// StartRows and MemberRows hold one dictionary per row, mapping string keys to cell text;
        /// both lists start empty.
        /// </summary>
        public List<Dictionary<string, string>> StartRows { get; set; } = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> MemberRows { get; set; } = new List<Dictionary<string, string>>();
    }

    /// <summary>
    /// An entry of the shooter combo of the M exchange views (W1101ShooterCombo, MainForm.ExternalCompetitions.cs,
    /// whose items are W1101ShooterChoice, MainForm.CloudMerge.cs). A null Member stands for all shooters.
    /// </summary>
    internal class ShooterRow
    {
        /// <summary>
        /// A field rather than a property, null by default, so a new ShooterRow is the all-shooters
        /// entry.
        /// </summary>
        internal MemberRecord Member;
    }
}
