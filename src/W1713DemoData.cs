using System;
using System.Collections.Generic;
using System.Linq;

namespace SchiesssportManagerW
{
    /// <summary>
    /// Counts of the demo records created or removed.
    /// </summary>
    internal sealed class W1713DemoDataResult
    {
        public int Clubs { get; set; }
        public int Members { get; set; }
        public int Competitions { get; set; }
        public int Starts { get; set; }
    }

    /// <summary>
    /// The K2 demo set: four invented clubs marked DEMO with six invented shooters each, all in
    /// one shared K2 club comparison. Competitions, participants and members carry IsDemo;
    /// competitions carry the group id in DemoGroupId, and members, organizations, memberships
    /// and start registrations carry it in SourceSystem. Only records marked like this are ever
    /// replaced or removed, so real data stays untouched.
    /// </summary>
    internal static class W1713DemoData
    {
        internal const string GroupId = "W-DEMO-K2-4X6-V1";
        private static readonly string[] ClubNames = { "DEMO SV Fantasia Nordheim", "DEMO SG Phantasos Südtal", "DEMO SSV Luftschloss Westerau", "DEMO Gilde Nirgendwo Osterfeld" };
        private static readonly string[] FirstNames = { "Anton", "Berta", "Carl", "Dora", "Emil", "Frieda", "Gustav", "Hanna", "Ida", "Jonas", "Klara", "Ludwig" };
        private static readonly string[] LastNames = { "Probeschütz", "Musterfeld", "Beispielmann", "Zielgern", "Ringhold", "Scheibner" };

        internal static bool Exists(AppData data)
        {
            return data != null && (Demo(data.Competitions).Any() || DemoMembers(data).Any() || Marked(data.Organizations, x => x.SourceSystem).Any()
                || Marked(data.Memberships, x => x.SourceSystem).Any() || Marked(data.StartRegistrations, x => x.SourceSystem).Any());
        }

        /// <summary>
        /// True when demo records exist but not as the one shared K2 competition holding all 24
        /// demo shooters (older demo sets had one competition per club).
        /// </summary>
        internal static bool NeedsSharedCompetitionMigration(AppData data)
        {
            if (!Exists(data)) return false;
            List<CompetitionRecord> competitions = Demo(data.Competitions).ToList();
            return competitions.Count != 1 || DemoMembers(data).Count() != ClubNames.Length * 6
                || (competitions[0].Participants ?? new List<ParticipantResult>()).Count(x => x != null && x.IsDemo) != ClubNames.Length * 6;
        }

        /// <summary>
        /// Removes the existing demo set and adds a fresh one; marks the data as provisioned so the
        /// start does not create it again after the user deleted it.
        /// </summary>
        internal static W1713DemoDataResult CreateOrReplace(AppData data)
        {
            if (data == null) throw new ArgumentNullException("data");
            Remove(data);
            DateTime now = DateTime.Now;
            W1713DemoDataResult result = new W1713DemoDataResult();
            CompetitionRecord competition = new CompetitionRecord
            {
                Name = "DEMO K2-Vereinsvergleich", Date = now.Date, Location = "DEMO-Schießstand Fantasia", HostClub = ClubNames[0],
                GuestClubs = ClubNames.Skip(1).ToList(), GuestClub = ClubNames[1], Director = "DEMO Wettkampfleitung", EventType = "Vereinsvergleich",
                Federation = "DSU", WeaponType = "Kurzwaffe", DisciplineCode = "K2", DisciplineName = "Zeitserien-Mehrdistanz", Distance = "10 m / 15 m",
                SeriesCount = 4, ShotsPerSeries = 5, MaxPerShot = 10, OfficialMaximumResultSnapshot = 200m, IsDemo = true, DemoGroupId = GroupId,
                CreatedAt = now, ModifiedAt = now, Revision = 1, SourceSystem = "W", RecordStatus = "aktiv", Status = "Entwurf"
            };
            int number = 0;
            for (int club = 0; club < ClubNames.Length; club++)
            {
                OrganizationRecord organization = new OrganizationRecord
                {
                    Name = ClubNames[club], ShortName = ClubNames[club], OrganizationCode = "DEMO-K2-" + (club + 1), OrganizationType = "Verein / lokale Organisation",
                    Federation = "DSU", Region = "DEMO", CreatedAt = now, ModifiedAt = now, Revision = 1, SourceSystem = GroupId
                };
                data.Organizations.Add(organization);
                if (!data.Clubs.Contains(organization.Name, StringComparer.OrdinalIgnoreCase)) data.Clubs.Add(organization.Name);
                if (club == 0) competition.HostOrganizationId = organization.Id;
                result.Clubs++;
                for (int shooter = 0; shooter < 6; shooter++, number++)
                {
                    MemberRecord member = new MemberRecord
                    {
                        MemberNumber = "DEMO-" + (number + 1).ToString("000"), FirstName = FirstNames[(number * 5) % FirstNames.Length], LastName = "DEMO " + LastNames[(number + club) % LastNames.Length],
                        Club = organization.Name, UserCode = "DEMO-K2-" + (number + 1).ToString("000"), Active = true, IsDemo = true, Note = "Fantasieschütze der K2-Demodaten",
                        CreatedAt = now, ModifiedAt = now, Revision = 1, SourceSystem = GroupId
                    };
                    data.Members.Add(member);
                    data.Memberships.Add(new MembershipRecord
                    {
                        MemberId = member.Id, OrganizationId = organization.Id, OrganizationName = organization.Name, Federation = "DSU", MemberNumber = member.MemberNumber,
                        IsPrimary = true, SortOrder = 10, CreatedAt = now, ModifiedAt = now, Revision = 1, SourceSystem = GroupId
                    });
                    data.StartRegistrations.Add(new StartRegistration
                    {
                        MemberId = member.Id, CompetitionId = competition.Id, CompetitionName = competition.Name, CompetitionDate = competition.Date, DisciplineCode = "K2",
                        GuestClub = organization.Name, OrganizationIdSnapshot = organization.Id, OrganizationNameSnapshot = organization.Name, FederationSnapshot = "DSU",
                        MemberNumberSnapshot = member.MemberNumber, ImportedAt = now, CreatedAt = now, ModifiedAt = now, Revision = 1, SourceSystem = GroupId
                    });
                    // Fixed invented series values (36..50 per 5-shot series), so every demo set is
                    // the same and the ranking shows ties only where the rule makes them.
                    List<decimal> series = Enumerable.Range(0, 4).Select(i => (decimal)(36 + (number * 7 + i * 11 + club * 3) % 15)).ToList();
                    competition.Participants.Add(new ParticipantResult
                    {
                        StartNumber = (number + 1).ToString(), FirstName = member.FirstName, LastName = member.LastName, Club = organization.Name, MemberId = member.Id,
                        MemberNumberSnapshot = member.MemberNumber, OrganizationIdSnapshot = organization.Id, OrganizationNameSnapshot = organization.Name, FederationSnapshot = "DSU",
                        ValueClass = "Offene Wertung", SeriesValues = series, IsDemo = true, CreatedAt = now, ModifiedAt = now, Revision = 1
                    });
                    result.Members++;
                    result.Starts++;
                }
            }
            data.Competitions.Add(competition);
            result.Competitions = 1;
            if (data.Settings != null) data.Settings.K2DemoDataProvisioned = true;
            return result;
        }

        /// <summary>
        /// Removes every record of the demo group and the demo club names, also from the club
        /// directory; a real record is never touched, even when it shares a name with a demo record.
        /// </summary>
        internal static W1713DemoDataResult Remove(AppData data)
        {
            if (data == null) throw new ArgumentNullException("data");
            HashSet<string> organizationNames = new HashSet<string>(Marked(data.Organizations, x => x.SourceSystem).Select(x => x.Name ?? ""), StringComparer.OrdinalIgnoreCase);
            HashSet<CompetitionRecord> competitions = new HashSet<CompetitionRecord>(Demo(data.Competitions));
            HashSet<MemberRecord> members = new HashSet<MemberRecord>(DemoMembers(data));
            W1713DemoDataResult result = new W1713DemoDataResult
            {
                Competitions = data.Competitions == null ? 0 : data.Competitions.RemoveAll(competitions.Contains),
                Members = data.Members == null ? 0 : data.Members.RemoveAll(members.Contains),
                Clubs = data.Organizations == null ? 0 : data.Organizations.RemoveAll(x => x != null && IsGroup(x.SourceSystem)),
                Starts = data.StartRegistrations == null ? 0 : data.StartRegistrations.RemoveAll(x => x != null && IsGroup(x.SourceSystem))
            };
            if (data.Memberships != null) data.Memberships.RemoveAll(x => x != null && IsGroup(x.SourceSystem));
            Predicate<string> demoClub = x => organizationNames.Contains(x ?? "") && (data.Organizations ?? new List<OrganizationRecord>()).All(o => o == null || !string.Equals(o.Name, x, StringComparison.OrdinalIgnoreCase));
            if (data.Clubs != null) data.Clubs.RemoveAll(demoClub);
            if (data.ClubDirectory != null) data.ClubDirectory.RemoveAll(x => x != null && demoClub(x.Name));
            return result;
        }

        private static bool IsGroup(string value) { return string.Equals(value, GroupId, StringComparison.OrdinalIgnoreCase); }

        private static IEnumerable<CompetitionRecord> Demo(List<CompetitionRecord> competitions)
        {
            return (competitions ?? new List<CompetitionRecord>()).Where(x => x != null && x.IsDemo && IsGroup(x.DemoGroupId));
        }

        private static IEnumerable<MemberRecord> DemoMembers(AppData data)
        {
            return (data.Members ?? new List<MemberRecord>()).Where(x => x != null && x.IsDemo && IsGroup(x.SourceSystem));
        }

        private static IEnumerable<T> Marked<T>(List<T> list, Func<T, string> source) where T : class
        {
            return (list ?? new List<T>()).Where(x => x != null && IsGroup(source(x)));
        }
    }
}
