using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SchiesssportManagerW
{
    /// <summary>
    /// The whole W data store. It is written and read with XmlSerializer (W-MandatorInstallation.cs,
    /// MainForm.30.cs); NormalizeLoadedData (MainForm.13.cs) fills what an older file lacks.
    /// </summary>
    public class AppData
    {
        public List<CompetitionRecord> Competitions { get; set; } = new List<CompetitionRecord>();
        public List<string> Clubs { get; set; } = new List<string>();
        public List<MemberRecord> Members { get; set; } = new List<MemberRecord>();
        public List<StartRegistration> StartRegistrations { get; set; } = new List<StartRegistration>();
        public List<CustomDisciplineRecord> CustomDisciplines { get; set; } = new List<CustomDisciplineRecord>();
        public List<OrganizationRecord> Organizations { get; set; } = new List<OrganizationRecord>();
        public List<MembershipRecord> Memberships { get; set; } = new List<MembershipRecord>();
        public List<ImportLogRecord> ImportLogs { get; set; } = new List<ImportLogRecord>();
        public List<MobileSessionRecord> MobileSessions { get; set; } = new List<MobileSessionRecord>();
        public List<ClubDirectoryRecord> ClubDirectory { get; set; } = new List<ClubDirectoryRecord>();
        public List<InvitationCampaignRecord> InvitationCampaigns { get; set; } = new List<InvitationCampaignRecord>();
        public List<DemoGroupRecord> DemoGroups { get; set; } = new List<DemoGroupRecord>();
        public StandSettings Settings { get; set; } = StandSettings.CreateDefaults();
    }

    public class CompetitionRecord
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string Name { get; set; } = "";
        public DateTime Date { get; set; } = DateTime.Today;
        public string Location { get; set; } = "";
        public string HostClub { get; set; } = "";
        public string HostOrganizationId { get; set; } = "";
        public string GuestClub { get; set; } = "";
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
        public int SeriesCount { get; set; }
        public int ShotsPerSeries { get; set; }
        public int MaxPerShot { get; set; }
        public decimal OfficialMaximumResultSnapshot { get; set; }
        public string Status { get; set; } = "Entwurf";
        public string DemoGroupId { get; set; } = "";
        public bool IsDemo { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime ModifiedAt { get; set; }
        public int Revision { get; set; }
        public string SourceSystem { get; set; } = "W";
        public string RecordStatus { get; set; } = "aktiv";
        public List<ParticipantResult> Participants { get; set; } = new List<ParticipantResult>();
    }

    public class ParticipantResult
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string StartNumber { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Club { get; set; } = "";
        public string BirthDate { get; set; } = "";
        public string Gender { get; set; } = "";
        public string ValueClass { get; set; } = "";
        public string Execution { get; set; } = "";
        public string Sight { get; set; } = "";
        public string Team { get; set; } = "";
        public string Note { get; set; } = "";
        public string MemberId { get; set; } = "";
        public string MemberNumberSnapshot { get; set; } = "";
        public string OrganizationIdSnapshot { get; set; } = "";
        public string OrganizationNameSnapshot { get; set; } = "";
        public string FederationSnapshot { get; set; } = "";
        public List<decimal> SeriesValues { get; set; } = new List<decimal>();
        public decimal Total { get; set; }
        public bool HasTotalCorrection { get; set; }
        public decimal CorrectedTotal { get; set; }
        public decimal CalculatedTotalAtCorrection { get; set; }
        public DateTime TotalCorrectedAt { get; set; }
        public string TotalCorrectionReason { get; set; } = "";
        public bool TieDistanceEntered { get; set; }
        public decimal TieDistanceMm { get; set; }
        public int ManualPriority { get; set; }
        public bool IsDemo { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime ModifiedAt { get; set; }
        public int Revision { get; set; }
        public string SourceSystem { get; set; } = "W";
        public string RecordStatus { get; set; } = "aktiv";

        [XmlIgnore]
        public string FullName { get { return ((FirstName ?? "") + " " + (LastName ?? "")).Trim(); } }

        [XmlIgnore]
        public decimal CalculatedTotal { get { return SeriesValues == null ? 0m : SeriesValues.Sum(); } }

        [XmlIgnore]
        public string TotalDisplay { get { return Total.ToString("0.##"); } }
    }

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
        public bool Active { get; set; } = true;
        public bool ExternalResultsInOverallStatistics { get; set; }
        public bool IsDemo { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime ModifiedAt { get; set; }
        public int Revision { get; set; }
        public string SourceSystem { get; set; } = "W";
        public string RecordStatus { get; set; } = "aktiv";

        [XmlIgnore]
        public string FullName { get { return ((FirstName ?? "") + " " + (LastName ?? "")).Trim(); } }
    }

    public class MembershipRecord
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string MemberId { get; set; } = "";
        public string OrganizationId { get; set; } = "";
        public string OrganizationName { get; set; } = "";
        public string Federation { get; set; } = "";
        public string MemberNumber { get; set; } = "";
        public bool Active { get; set; } = true;
        public bool IsPrimary { get; set; }
        public int SortOrder { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime ModifiedAt { get; set; }
        public int Revision { get; set; }
        public string SourceSystem { get; set; } = "W";
        public string RecordStatus { get; set; } = "aktiv";
    }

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
        public string SourceSystem { get; set; } = "W";
        public string RecordStatus { get; set; } = "aktiv";
    }

    public class StartRegistration
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string MemberId { get; set; } = "";
        public string CompetitionId { get; set; } = "";
        public string CompetitionName { get; set; } = "";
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
        public string SourceSystem { get; set; } = "W";
        public string RecordStatus { get; set; } = "aktiv";
    }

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
        public bool Hidden { get; set; }
        public int Revision { get; set; }
        public string SourceSystem { get; set; } = "W";
        public string RecordStatus { get; set; } = "aktiv";

        [XmlIgnore]
        public string SelectionText { get { return (Code ?? "") + " – " + (Name ?? ""); } }
    }

    public class ImportLogRecord
    {
        public DateTime ImportedAt { get; set; } = DateTime.Now;
        public string ImportType { get; set; } = "";
        public string SourceSystem { get; set; } = "";
        public string SourceFile { get; set; } = "";
        public int NewRecords { get; set; }
        public int UpdatedRecords { get; set; }
        public int SkippedRecords { get; set; }
        public string Details { get; set; } = "";
    }

    public class MobileShotSeries
    {
        public int Number { get; set; }
        public List<decimal> Values { get; set; } = new List<decimal>();

        [XmlIgnore]
        public decimal Total { get { return Values == null ? 0m : Values.Sum(); } }
    }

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
        public string Date { get; set; } = "";
        public string StartTime { get; set; } = "";
        public string EndTime { get; set; } = "";
        public string DisciplineId { get; set; } = "";
        public string DisciplineCode { get; set; } = "";
        public string DisciplineName { get; set; } = "";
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
        public string ParticipantCount { get; set; } = "";
        public string ReleaseLevel { get; set; } = "";
        public string Note { get; set; } = "";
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
        public string SmxPackageChecksum { get; set; } = "";
        public string ExchangeExtension { get; set; } = "";
        public string SessionSnapshotJson { get; set; } = "";
        public string ContentChecksum { get; set; } = "";
        public string ImportedContentChecksum { get; set; } = "";
        public string BaseChecksum { get; set; } = "";
        public string ConfirmedRuleChecksum { get; set; } = "";
        public string WNativeRuleSnapshotJson { get; set; } = "";
        public string WNativeSourceChecksum { get; set; } = "";
        public int BaseRevision { get; set; }
        public int ImportedRevision { get; set; }
        public string SourceFile { get; set; } = "";
        public string WithdrawnAt { get; set; } = "";
        public DateTime ImportedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime ModifiedAt { get; set; }
        public int Revision { get; set; }
        public string SourceSystem { get; set; } = "";
        public string RecordStatus { get; set; } = "aktiv";
    }

    public class InvitationRecipientRecord
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string ClubId { get; set; } = "";
        public string ClubName { get; set; } = "";
        public string Email { get; set; } = "";
        public string Status { get; set; } = "";
        public string DispatchStatus { get; set; } = "";
        public string ResponseStatus { get; set; } = "";
        public string ReminderStatus { get; set; } = "";
        public bool StatusChangedManually { get; set; }
        public string PdfPath { get; set; } = "";
        public string WsxPath { get; set; } = "";
        public string Error { get; set; } = "";
        public DateTime UpdatedAt { get; set; }
    }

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
        public DateTime Deadline { get; set; }
        public string InvitationText { get; set; } = "";
        public string AdditionalNotes { get; set; } = "";
        public string Subject { get; set; } = "";
        public string MailBody { get; set; } = "";
        public string OutputMode { get; set; } = "E-Mail-Programm";
        public string OutputFolder { get; set; } = "";
        public bool CreateWsxPackages { get; set; }
        public string InternalReportPath { get; set; } = "";
        public List<InvitationRecipientRecord> Recipients { get; set; } = new List<InvitationRecipientRecord>();
        public DateTime CreatedAt { get; set; }
        public DateTime ModifiedAt { get; set; }
        public int Revision { get; set; }
    }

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

    public class DemoGroupRecord
    {
    }

    public class CertificateTextRule
    {
        public int FromPlace { get; set; }
        public int ToPlace { get; set; }
        public string Text { get; set; } = "";
    }

    public class StandSettings
    {
        public int SchemaVersion { get; set; }
        public string DefaultHostClub { get; set; } = "";
        public bool EnableMultipleClubs { get; set; }
        public int AdditionalGuestClubCount { get; set; }
        public bool EnableDualStandView { get; set; }
        public bool ShowHomeHandgun50RifleRange { get; set; }
        public List<string> HomeHandgunDistances { get; set; } = new List<string>();
        public List<string> HomeLonggunDistances { get; set; } = new List<string>();
        public List<string> AwayHandgunDistances { get; set; } = new List<string>();
        public List<string> AwayLonggunDistances { get; set; } = new List<string>();
        public string PrintMode { get; set; } = "";
        public string TemplateFolder { get; set; } = "";
        public string UpdateFolder { get; set; } = "";
        public bool K2DemoDataProvisioned { get; set; }
        public string CertificatePlacementStyle { get; set; } = "";
        public string CertificateLeftLogoPath { get; set; } = "";
        public string CertificateRightLogoPath { get; set; } = "";
        public string CertificateBodyWinner { get; set; } = "";
        public string CertificateBodyStandard { get; set; } = "";
        public string CertificateBodyParticipation { get; set; } = "";
        public string CertificateBodyTeam { get; set; } = "";
        public List<CertificateTextRule> CertificateTextRules { get; set; } = new List<CertificateTextRule>();

        public static StandSettings CreateDefaults()
        {
            StandSettings settings = new StandSettings();
            settings.Normalize();
            return settings;
        }

        public void Normalize()
        {
            if (HomeHandgunDistances == null) HomeHandgunDistances = new List<string>();
            if (HomeLonggunDistances == null) HomeLonggunDistances = new List<string>();
            if (AwayHandgunDistances == null) AwayHandgunDistances = new List<string>();
            if (AwayLonggunDistances == null) AwayLonggunDistances = new List<string>();
            if (CertificateTextRules == null) CertificateTextRules = new List<CertificateTextRule>();
        }
    }

    public class DisciplineStage
    {
        public string Title { get; set; } = "";
        public string Distance { get; set; } = "";
        public string Time { get; set; } = "";
        public int Series { get; set; }
        public int ShotsPerSeries { get; set; }
    }

    public class DisciplineProfile
    {
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
        public string Federation { get; set; } = "";
        public string WeaponType { get; set; } = "";
        public string Distance { get; set; } = "";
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
        public int SeriesCount { get; set; }
        public int ShotsPerSeries { get; set; }
        public int CountedShots { get; set; }
        public int TotalShotsFired { get; set; }
        public decimal MaxPerShot { get; set; }
        public decimal MaximumResult { get; set; }
        public bool Selectable { get; set; } = true;
        public DisciplineDetailLevel DetailLevel { get; set; }
        public List<DisciplineStage> Stages { get; set; } = new List<DisciplineStage>();

        public string SelectionText { get { return (Code ?? "") + " – " + (Name ?? ""); } }

        public bool HasNumericScoring { get { return SeriesCount > 0 && ShotsPerSeries > 0 && MaxPerShot > 0m; } }

        public string BuildInfoText()
        {
            return SelectionText;
        }
    }

    public class RankedRow
    {
        public int Place { get; set; }
        public string ParticipantId { get; set; } = "";
        public string StartNumber { get; set; } = "";
        public string Name { get; set; } = "";
        public string Club { get; set; } = "";
        public string ValueClass { get; set; } = "";
        public string Series { get; set; } = "";
        public decimal Total { get; set; }
        public string Decision { get; set; } = "";
    }

    public class DemoLicenseState
    {
        public DateTime FirstStartUtc { get; set; }
        public DateTime LastRunUtc { get; set; }
        public DateTime ExpiresUtc { get; set; }
        public int DaysRemaining { get; set; }
        public bool IsExpired { get; set; }
        public bool ClockRollbackDetected { get; set; }
    }

    public class CertificatePrintItem
    {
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

    public class RegistrationImportFile
    {
        public string CompetitionName { get; set; } = "";
        public DateTime CompetitionDate { get; set; }
        public string GuestClub { get; set; } = "";
        public List<Dictionary<string, string>> StartRows { get; set; } = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> MemberRows { get; set; } = new List<Dictionary<string, string>>();
    }

    public class ShooterRow
    {
    }
}
