/*
 * Defines the edition's fixed constants and the properties that combine them with activation and
 * installation state. It also defines storage rules that check every data path, split one AppData
 * into a competition part and a shared master-data part, and write each part atomically as XML. A
 * data path is built by taking the cached, validated product root and requiring the requested
 * subfolder to equal the active profile's DataSubfolder. The code then adds that subfolder as a
 * direct child and validates the result again. SaveCompetition and SaveShared each remove the
 * other half before SaveAtomic writes the file, and Merge puts the two loaded halves back
 * together.
 */
using System;
using System.IO;

namespace SchiesssportManagerW
{
    /// <summary>
    /// Holds the Base* constants as edition defaults; the public properties pass these constants to
    /// W6320Activation or W1101Installation, or combine them with activation flags, so callers
    /// should read the properties rather than the Base* constants.
    /// </summary>
    internal static class W1703EditionConfig
    {
        public const string VisibleVersion = "2.0.0";
        public const string ReleaseRevision = "R1";
        /// <summary>
        /// Concatenation of the constants gives "SSV-W-2.0.0-R1-ID2533".
        /// </summary>
        public const string DisplayVersion = "SSV-W-" + VisibleVersion + "-" + ReleaseRevision + "-ID2533";
        public const string UpdateTransportVersion = VisibleVersion + ".1";
        public const string InternalVersion = "A02533";
        public const string TechnicalVersion = "7.10.2533.0";
        public const string BasePackageChannel = "W-DEMO-NEUGENERATION";

        public const string BaseEditionName = "B-Software W";
        public const string BaseFixedName = "45-Tage-Demo";
        public const string BaseFixedAddress = "";
        public const string BaseFixedUserFirstName = "";
        public const string BaseFixedUserLastName = "";
        public const string BaseSoftwareOrganizationId = "W-DEMO";
        public const string BaseFixedUserCode = "W-DEMO-BENUTZER";

        public static readonly bool BasePersonalized = false;
        public static readonly bool BaseTimeLimited = true;
        public const int BaseDays = 45;
        // W2.0-Demo ist auf maximal drei parallele Arbeitsplätze begrenzt:
        // Server plus zwei W2-Client-Arbeitsplätze.
        public const int BaseDemoAdditionalWorkstations = 2;
        public const string Extension1Hash = "";
        public const string Extension2Hash = "";
        public const string FullVersionHash = "";

        public static readonly bool BaseLeftLogoLocked = false;
        public static readonly bool BaseRightLogoEditable = true;
        public const string BaseLeftLogoFile = "";
        public const string BaseDefaultRightLogoFile = "";
        public static readonly bool BaseUseFederationRightLogoDefault = false;

        public const string ProductTitle = "Schießsport-Manager Wettkampf";
        public const string BaseEditionText = "45-Tage-Demo";
        public const string BaseDashboardPersonalizedUser = "";
        public const string BaseDataSubfolder = "DATEN";
        /// <summary>
        /// Set to the no-migration sentinel, so LegacyDataSubfolder returns the sentinel whether or
        /// not the product is activated.
        /// </summary>
        public const string BaseLegacyDataSubfolder = NoLegacyMigrationValue;
        public const string BaseLicenseIdentity = "W-DEMO-NEUGENERATION";
        public const string BaseCustomerId = "W-DEMO-NEUGENERATION";
        public const string PermanentCustomerId = "W-DEMO-NEUGENERATION";
        public const string CustomerCode = "W-DEMO";
        public const string BaseExpectedLicenseFamilyId = "W-DEMO-NICHT-AKTIVIERT";

        // ===== A1 / WL2 =============================================
        public static readonly bool BaseOwnerMaster = false;
        public static readonly bool OwnerMaster = false;
        public static readonly bool AllowsWliz2Activation = false;
        public static readonly bool AllowsWliz3Activation = true;
        public const int OwnerMasterAdditionalWorkstations = 10;
        public static readonly bool BaseHostClubEditable = true;
        public const string BaseFixedHostClub = "";
        public static readonly bool BaseDirectorEditable = true;
        public const string BaseFixedDirector = "Bitte eingeben";
        public static readonly bool BasePersonalizationLocked = false;
        public static readonly bool BaseCertificateCreatorEnabled = true;
        public static readonly bool BaseCertificateLeftLogoEditable = true;
        public static readonly bool BaseCertificateRightLogoEditable = true;
        public const string BaseRightLogoTooltip = "Optionales eigenes Vereins- oder Verbandslogo";

        /// <summary>
        /// Must stay identical to W1703DataSeparation.NoLegacyMigration, because
        /// RequireRegisteredLegacyDataSubfolder compares against that constant ordinally; the
        /// leading underscore would fail the canonical-identifier check, so the sentinel only
        /// passes through that equality branch.
        /// </summary>
        private const string NoLegacyMigrationValue = "__KEINE_MIGRATION__";

        // Signiertes Kundenprofil überlagert die Basis.
        public static string EditionName
        {
            get { return W6320Activation.EditionNameOr(BaseEditionName); }
        }

        public static string LegalLicenseeName
        {
            get
            {
                // With no verified identity, the fixed name is returned; otherwise the identity's
                // full name is used, passed through ContactOr only when its NameEditable flag is
                // set.
                W2000LicensedIdentity identity =
                    W6320Activation.VerifiedPersonalIdentity;
                if (identity == null)
                {
                    // OwnerMaster is false in this edition, so this branch returns FixedName.
                    return OwnerMaster ? BaseEditionName : FixedName;
                }
                return identity.NameEditable
                    ? W6320Activation.ContactOr(identity.FullName)
                    : identity.FullName;
            }
        }
        public static string FixedName
        {
            get
            {
                // FixedHostClub makes exactly the same call with the same arguments, so both
                // properties yield the same value.
                return W2000ActivationUi.ContactValue(
                    true,
                    W6320Activation.ClubNameOr(BaseFixedName));
            }
        }
        public static string FixedAddress
        {
            get
            {
                // Unlike FixedName and FixedHostClub, this passes false as the first argument to
                // ContactValue.
                return W2000ActivationUi.ContactValue(
                    false,
                    W6320Activation.AddressOr(BaseFixedAddress));
            }
        }
        public static string FixedUserFirstName
        {
            get { return W6320Activation.ContactFirstNameOr(BaseFixedUserFirstName); }
        }
        public static string FixedUserLastName
        {
            get { return W6320Activation.ContactLastNameOr(BaseFixedUserLastName); }
        }
        public static string SoftwareOrganizationId
        {
            get { return W6320Activation.OrganizationIdOr(BaseSoftwareOrganizationId); }
        }
        public static string FixedUserCode
        {
            get { return W6320Activation.UserCodeOr(BaseFixedUserCode); }
        }
        public static bool Personalized
        {
            // BasePersonalized is false here, so this becomes true only once W6320Activation
            // reports activation.
            get { return BasePersonalized || W6320Activation.IsActivated; }
        }
        public static bool TimeLimited
        {
            // BaseTimeLimited is true here, so the edition stays time-limited until IsFullVersion
            // is reported.
            get { return BaseTimeLimited && !W6320Activation.IsFullVersion; }
        }
        public static bool LeftLogoLocked
        {
            get { return BaseLeftLogoLocked || W6320Activation.IsActivated; }
        }
        public static bool RightLogoEditable
        {
            get
            {
                // All three conditions must hold: the base flag allows editing, and neither
                // license-fixed logos nor a signed logo are present; either logo source switches
                // editing off.
                return BaseRightLogoEditable &&
                    !W6320Activation.HasLicenseFixedLogos &&
                    !W6320Activation.HasSignedLogo;
            }
        }
        public static bool UseFederationRightLogoDefault
        {
            get
            {
                // BaseUseFederationRightLogoDefault is false, so this property is false whatever
                // the activation state.
                return BaseUseFederationRightLogoDefault &&
                    !W6320Activation.HasLicenseFixedLogos &&
                    !W6320Activation.HasSignedLogo;
            }
        }
        public static string LeftLogoFile
        {
            // LeftLogoFile passes true and DefaultRightLogoFile passes false to the same
            // SignedLogoFileOr call, each with its own base file name.
            get { return W6320Activation.SignedLogoFileOr(true, BaseLeftLogoFile); }
        }
        public static string DefaultRightLogoFile
        {
            get { return W6320Activation.SignedLogoFileOr(false, BaseDefaultRightLogoFile); }
        }
        public static string EditionText
        {
            get { return W6320Activation.EditionTextOr(BaseEditionText); }
        }
        public static string DashboardPersonalizedUser
        {
            get { return W6320Activation.ContactOr(BaseDashboardPersonalizedUser); }
        }

        public static string DataSubfolder
        {
            // Read from W1101Installation rather than BaseDataSubfolder;
            // RequireActiveDataSubfolder checks every requested data folder against this value.
            get { return W1101Installation.DataSubfolder; }
        }
        public static string LegacyDataSubfolder
        {
            get
            {
                // Before activation the sentinel is returned at once; after activation the
                // registered base value is returned unless it equals the sentinel, which it does
                // in this edition, so both paths yield the sentinel.
                if (!W6320Activation.IsActivated)
                {
                    return NoLegacyMigrationValue;
                }
                string registered = BaseLegacyDataSubfolder;
                return string.Equals(
                    registered,
                    NoLegacyMigrationValue,
                    StringComparison.Ordinal)
                    ? NoLegacyMigrationValue
                    : registered;
            }
        }
        public static string LicenseIdentity
        {
            get
            {
                // The key string and the base constant are passed together;
                // CompatibilityCustomerId uses the same call with its own key and BaseCustomerId.
                return W1101Installation.CompatibilityValue("LicenseIdentity", BaseLicenseIdentity);
            }
        }
        public static string CustomerId
        {
            get
            {
                // A1/WL2 besitzt grundsätzlich die unveränderliche permanente Identität.
                return OwnerMaster ? PermanentCustomerId : W6320Activation.CustomerIdOr(BaseCustomerId);
            }
        }
        public static string CompatibilityCustomerId
        {
            get { return W1101Installation.CompatibilityValue("CompatibilityCustomerId", BaseCustomerId); }
        }
        public static string ExpectedLicenseFamilyId
        {
            get { return W6320Activation.LicenseFamilyIdOr(BaseExpectedLicenseFamilyId); }
        }
        public static bool HostClubEditable
        {
            get
            {
                // Without a verified identity, editing is allowed only while not activated and
                // while the base flag allows it, so an activation without identity locks the
                // field; with an identity, its OrganizationEditable flag decides.
                W2000LicensedIdentity identity =
                    W6320Activation.VerifiedPersonalIdentity;
                return identity == null
                    ? !W6320Activation.IsActivated && BaseHostClubEditable
                    : identity.OrganizationEditable;
            }
        }
        public static string FixedHostClub
        {
            get
            {
                return W2000ActivationUi.ContactValue(
                    true,
                    W6320Activation.ClubNameOr(BaseFixedHostClub));
            }
        }
        public static bool DirectorEditable
        {
            get
            {
                W2000LicensedIdentity identity =
                    W6320Activation.VerifiedPersonalIdentity;
                // Same decision as HostClubEditable, except that a verified identity's
                // NameEditable flag decides.
                return identity == null
                    ? !W6320Activation.IsActivated && BaseDirectorEditable
                    : identity.NameEditable;
            }
        }
        public static string FixedDirector
        {
            get { return W6320Activation.ContactOr(BaseFixedDirector); }
        }
        public static bool PersonalizationLocked
        {
            get { return BasePersonalizationLocked || W6320Activation.IsActivated; }
        }
        public static bool CertificateCreatorEnabled
        {
            // Returns the base flag only; unlike the certificate logo flags, activation and signed
            // logos do not affect it.
            get { return BaseCertificateCreatorEnabled; }
        }
        public static bool CertificateLeftLogoEditable
        {
            get
            {
                return BaseCertificateLeftLogoEditable &&
                    !W6320Activation.HasLicenseFixedLogos &&
                    !W6320Activation.HasSignedLogo;
            }
        }
        public static bool CertificateRightLogoEditable
        {
            get
            {
                return BaseCertificateRightLogoEditable &&
                    !W6320Activation.HasLicenseFixedLogos &&
                    !W6320Activation.HasSignedLogo;
            }
        }
        public static string RightLogoTooltip
        {
            get
            {
                // A signed logo replaces the base tooltip with a fixed text; license-fixed logos
                // alone do not change the tooltip.
                return W6320Activation.HasSignedLogo ?
                    "Signiertes Kundenlogo" :
                    BaseRightLogoTooltip;
            }
        }

        public static bool RequiresServerRole
        {
            // The server requirement follows W1703InstalledRole.IsW1, and the client requirement
            // follows IsW2.
            get { return W1703InstalledRole.IsW1; }
        }
        public static bool RequiresClientRole
        {
            get { return W1703InstalledRole.IsW2; }
        }
    }

    /// <summary>
    /// Every data path passes through ValidateLocalCStoragePolicy: canonical absolute path, an
    /// allowed drive type, no OneDrive location and no reparse point on the path. Profile
    /// identifiers are limited to short ASCII names that can only form a direct child folder.
    /// </summary>
    internal static class W1703DataSeparation
    {
        /// <summary>
        /// Must match W1703EditionConfig's private sentinel, since the legacy-folder check compares
        /// the two ordinally.
        /// </summary>
        public const string NoLegacyMigration = "__KEINE_MIGRATION__";
        /// <summary>
        /// Serializes the first computation of the product root, so concurrent first callers
        /// validate the root only once.
        /// </summary>
        private static readonly object LocalStorageGate = new object();
        /// <summary>
        /// Set only after validation succeeds; if validation throws, the field stays null and the
        /// next access validates again.
        /// </summary>
        private static string validatedProductRoot;

        internal static string ProductRoot
        {
            get
            {
                lock (LocalStorageGate)
                {
                    // A null or blank cache means not yet validated; once set, the cached path is
                    // returned without checking the drive, OneDrive or reparse points again.
                    if (string.IsNullOrWhiteSpace(validatedProductRoot))
                    {
                        validatedProductRoot = ValidateLocalCStoragePolicy(
                            W1101Installation.ProductRoot, "W-Produktstamm");
                    }
                    return validatedProductRoot;
                }
            }
        }

        /// <summary>
        /// GetFullPath resolves relative input against the current directory, and trailing
        /// separators are trimmed so "C:\A\" and "C:\A" compare equal later. A drive root such as
        /// "C:\" becomes "C:", which IsPathRooted still accepts.
        /// </summary>
        private static string CanonicalFullPath(string path, string purpose)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new InvalidDataException("Der Pfad für " + (purpose ?? "W") + " fehlt.");
            }

            string full = Path.GetFullPath(path)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Paths with the "\\?\" or "\\.\" device-namespace prefixes are rejected along with
            // non-rooted results, so only ordinary drive or UNC paths pass.
            if (string.IsNullOrWhiteSpace(full) || !Path.IsPathRooted(full) ||
                full.StartsWith(@"\\?\", StringComparison.Ordinal) ||
                full.StartsWith(@"\\.\", StringComparison.Ordinal))
            {
                throw new InvalidDataException(
                    "Der Pfad für " + (purpose ?? "W") + " muss ein normaler absoluter Windows-Pfad sein.");
            }
            return full;
        }

        private static bool SamePathOrChild(string candidate, string root)
        {
            // Both sides are canonicalized, so trailing separators and relative segments do not
            // affect the comparison; invalid input throws here instead of returning false.
            string candidateFull = CanonicalFullPath(candidate, "Pfadprüfung");
            string rootFull = CanonicalFullPath(root, "Pfadprüfung");
            if (string.Equals(candidateFull, rootFull, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            // A separator is appended to the root, so "C:\Daten2" is not treated as a child of
            // "C:\Daten" while "C:\Daten\X" is; the comparison ignores case.
            return candidateFull.StartsWith(
                rootFull + Path.DirectorySeparatorChar,
                StringComparison.OrdinalIgnoreCase) ||
                candidateFull.StartsWith(
                rootFull + Path.AltDirectorySeparatorChar,
                StringComparison.OrdinalIgnoreCase);
        }

        private static bool HasOneDrivePathSegment(string fullPath)
        {
            string[] parts = fullPath.Split(
                new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar },
                StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                if (string.Equals(part, "OneDrive", StringComparison.OrdinalIgnoreCase) ||
                    part.StartsWith("OneDrive - ", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static void RejectOneDriveManagedPath(string fullPath, string purpose)
        {
            if (HasOneDrivePathSegment(fullPath))
            {
                throw new InvalidDataException(
                    "Der Pfad für " + (purpose ?? "W") + " liegt in OneDrive und ist nicht zulässig.");
            }

            // Unset variables are skipped below, and a variable whose value cannot be
            // canonicalized is ignored instead of failing the whole check.
            string[] candidateRoots = new string[]
            {
                Environment.GetEnvironmentVariable("OneDrive"),
                Environment.GetEnvironmentVariable("OneDriveConsumer"),
                Environment.GetEnvironmentVariable("OneDriveCommercial")
            };
            foreach (string candidateRoot in candidateRoots)
            {
                if (string.IsNullOrWhiteSpace(candidateRoot))
                {
                    continue;
                }
                string rootFull;
                try { rootFull = CanonicalFullPath(candidateRoot, "OneDrive"); }
                catch { continue; }
                // Rejects the OneDrive root itself as well as anything below it, even when no
                // segment has a OneDrive-like name.
                if (SamePathOrChild(fullPath, rootFull))
                {
                    throw new InvalidDataException(
                        "Der Pfad für " + (purpose ?? "W") + " liegt in einem von Windows gemeldeten OneDrive-Ordner.");
                }
            }
        }

        private static void RejectExistingReparsePath(string fullPath, string purpose)
        {
            // Sowohl eine Datei als auch ihr vorhandener Elternpfad dürfen kein
            // Link und keine Umleitung sein. So ist der bestätigte Speicherort
            // exakt der tatsächliche Speicherort.
            string current = fullPath;
            // Walks from the full path up to the drive root and checks each element that exists.
            // Missing elements are skipped, so a path that has not been created yet still passes
            // while all its existing ancestors are checked.
            while (!string.IsNullOrWhiteSpace(current))
            {
                try
                {
                    // The InvalidDataException thrown here is not caught below, because only
                    // not-found exceptions are ignored; other errors such as denied access also
                    // propagate to the caller.
                    if ((File.GetAttributes(current) & FileAttributes.ReparsePoint) != 0)
                    {
                        throw new InvalidDataException(
                            "Der Pfad für " + (purpose ?? "W") + " führt über eine Verknüpfung oder Umleitung.");
                    }
                }
                catch (FileNotFoundException)
                {
                }
                catch (DirectoryNotFoundException)
                {
                }

                DirectoryInfo parent;
                // GetParent returns null at the root, and any failure is treated the same way,
                // ending the walk.
                try { parent = Directory.GetParent(current); }
                catch { parent = null; }
                if (parent == null)
                {
                    break;
                }
                current = parent.FullName;
            }
        }

        private static System.IO.DriveType RequireAllowedDrive(
            string fullPath, string purpose, bool allowRemovable)
        {
            // UNC paths yield "\\server\share" here, and drive paths yield e.g. "C:\".
            string root = Path.GetPathRoot(fullPath);
            if (string.IsNullOrWhiteSpace(root))
            {
                throw new InvalidDataException(
                    "Das Laufwerk für " + (purpose ?? "W") + " fehlt.");
            }

            // DriveInfo is not used for UNC roots; the share only has to be reachable as a
            // directory, and its type is reported as Network.
            if (root.StartsWith(@"\\", StringComparison.Ordinal))
            {
                if (!Directory.Exists(root))
                {
                    throw new IOException("Die Netzwerkfreigabe ist nicht erreichbar: " + root);
                }
                return DriveType.Network;
            }

            DriveInfo drive = new DriveInfo(root);
            DriveType type = drive.DriveType;
            // The drive must be ready and of type Fixed, Removable or Network; CD-ROM, RAM,
            // unknown and no-root drives throw.
            if (!drive.IsReady ||
                (type != DriveType.Fixed &&
                 type != DriveType.Removable &&
                 type != DriveType.Network))
            {
                throw new InvalidDataException(
                    "Das Laufwerk für " + (purpose ?? "W") + " ist nicht verfügbar oder nicht beschreibbar.");
            }
            return type;
        }

        /// <summary>
        /// Checks run in this order: canonical form, drive, OneDrive, then reparse points; callers
        /// should use the returned canonical path instead of their input.
        /// </summary>
        internal static string ValidateLocalCStoragePolicy(string path, string purpose)
        {
            string full = CanonicalFullPath(path, purpose);
            RequireAllowedDrive(full, purpose, false);
            RejectOneDriveManagedPath(full, purpose);
            // Ein vorhandener Link oder eine Umleitung wird abgelehnt.
            RejectExistingReparsePath(full, purpose);
            return full;
        }

        internal static string ValidateProgramBaseDirectory()
        {
            return ValidateLocalCStoragePolicy(
                AppDomain.CurrentDomain.BaseDirectory, "W-Programmstart");
        }

        private static bool IsAsciiLetterOrDigit(char value)
        {
            return (value >= 'A' && value <= 'Z') ||
                (value >= 'a' && value <= 'z') ||
                (value >= '0' && value <= '9');
        }

        private static bool IsWindowsReservedDeviceName(string value)
        {
            // Only the part before the first dot is tested, so "con.txt" and "NUL.xml" count as
            // reserved.
            string stem = value;
            int extensionIndex = stem.IndexOf('.');
            if (extensionIndex >= 0)
            {
                stem = stem.Substring(0, extensionIndex);
            }

            if (string.Equals(stem, "CON", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(stem, "PRN", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(stem, "AUX", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(stem, "NUL", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Only four-character stems match the numbered devices: "COM1" and "lpt9" are
            // reserved, while "COM0" and "COM10" are not.
            if (stem.Length == 4)
            {
                if (((stem.StartsWith("COM", StringComparison.OrdinalIgnoreCase) ||
                      stem.StartsWith("LPT", StringComparison.OrdinalIgnoreCase)) &&
                     stem[3] >= '1' && stem[3] <= '9'))
                {
                    return true;
                }
            }
            return false;
        }

        internal static string RequireCanonicalProfileIdentifier(
            string value, string fieldName)
        {
            // Nur eine kanonische lokale Profil-ID ist erlaubt; keine
            // Separatoren, Punktsegmente, führenden Punkte oder Gerätenamen.
            if (string.IsNullOrWhiteSpace(value) ||
                value.Length > 96 ||
                !string.Equals(value, value.Trim(), StringComparison.Ordinal) ||
                Path.IsPathRooted(value) ||
                value == "." ||
                value == ".." ||
                value.IndexOf("..", StringComparison.Ordinal) >= 0 ||
                value.IndexOf(':') >= 0 ||
                value.IndexOf('/') >= 0 ||
                value.IndexOf('\\') >= 0 ||
                value.EndsWith(".", StringComparison.Ordinal) ||
                value.EndsWith(" ", StringComparison.Ordinal) ||
                !IsAsciiLetterOrDigit(value[0]) ||
                !IsAsciiLetterOrDigit(value[value.Length - 1]) ||
                IsWindowsReservedDeviceName(value))
            {
                throw new InvalidDataException(
                    "Das aktive W-Profil enthält keine kanonische Kennung für " +
                    (fieldName ?? "Profilfeld") + ".");
            }
            // Beyond the checks above, only ASCII letters, digits, '-', '_' and '.' may appear, so
            // inner spaces or non-ASCII letters throw.
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (!IsAsciiLetterOrDigit(c) && c != '-' && c != '_' && c != '.')
                {
                    throw new InvalidDataException(
                        "Das aktive W-Profil enthält keine kanonische ASCII-Kennung für " +
                        (fieldName ?? "Profilfeld") + ".");
                }
            }
            return value;
        }

        internal static string RequireActiveDataSubfolder(string dataSubfolder)
        {
            // The active DataSubfolder is itself validated first, so a malformed profile value
            // throws before the request is compared.
            string expected = RequireCanonicalProfileIdentifier(
                W1703EditionConfig.DataSubfolder, "DataSubfolder");
            // The comparison is ordinal and case-sensitive: "daten" is rejected when the profile
            // holds "DATEN", even though Windows treats the two folders as the same.
            if (!string.Equals(dataSubfolder, expected, StringComparison.Ordinal))
            {
                throw new InvalidDataException(
                    "Der angeforderte W-Datenordner gehört nicht zum aktiven Kundenprofil.");
            }
            return expected;
        }

        internal static string RequireRegisteredLegacyDataSubfolder(
            string legacyDataSubfolder)
        {
            string expected = W1703EditionConfig.LegacyDataSubfolder;
            if (!string.Equals(
                legacyDataSubfolder, expected, StringComparison.Ordinal))
            {
                throw new InvalidDataException(
                    "Der angeforderte W-Altdatenordner gehört nicht zum aktiven Kundenprofil.");
            }
            // The sentinel returns without the canonical check, which it would fail because of its
            // leading underscore.
            if (string.Equals(expected, NoLegacyMigration, StringComparison.Ordinal))
            {
                return expected;
            }
            return RequireCanonicalProfileIdentifier(expected, "LegacyDataSubfolder");
        }

        /// <summary>
        /// Validates all three profile values and throws on the first failure; the returned values
        /// are discarded.
        /// </summary>
        internal static void ValidateActiveProfileIdentifiers()
        {
            RequireActiveDataSubfolder(W1703EditionConfig.DataSubfolder);
            RequireRegisteredLegacyDataSubfolder(W1703EditionConfig.LegacyDataSubfolder);
            RequireCanonicalProfileIdentifier(
                W1703EditionConfig.LicenseIdentity, "LicenseIdentity");
        }

        internal static string DirectChildPath(string root, string subfolder, string fieldName)
        {
            // The subfolder is checked before the root, so an invalid identifier is reported even
            // when the root is also missing.
            string canonical = RequireCanonicalProfileIdentifier(subfolder, fieldName);
            if (string.IsNullOrWhiteSpace(root))
            {
                throw new InvalidDataException("Der W-Profilstammordner fehlt.");
            }

            string rootFull = Path.GetFullPath(root)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Example: root "C:\Prod\" and subfolder "DATEN" give "C:\Prod\DATEN", whose parent
            // "C:\Prod" equals the trimmed root; the parent check guards against any combination
            // that leaves the root.
            string value = Path.GetFullPath(Path.Combine(rootFull, canonical));
            string parent = (Path.GetDirectoryName(value) ?? "")
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (!string.Equals(parent, rootFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(
                    "Der W-Profilordner ist kein direkter Unterordner des Datenstamms.");
            }
            return value;
        }

        public static string DataRoot(string dataSubfolder)
        {
            // The requested folder must match the active profile, and the resulting child path
            // goes through the full storage policy again on every call, unlike the cached product
            // root.
            string activeSubfolder = RequireActiveDataSubfolder(dataSubfolder);
            return ValidateLocalCStoragePolicy(
                DirectChildPath(ProductRoot, activeSubfolder, "DataSubfolder"),
                "W-Datenordner");
        }
        public static string WCompetitionFile(string dataSubfolder)
        {
            // Both files of a profile share one data folder: this one for competition data,
            // SharedFile for master data.
            return Path.Combine(DataRoot(dataSubfolder), "w-wettkaempfe.xml");
        }
        public static string SharedFile(string dataSubfolder)
        {
            return Path.Combine(DataRoot(dataSubfolder), "gemeinsame-stammdaten.xml");
        }

        public static void MigrateLegacy(string legacyFile, string wFile, string sharedFile)
        {
            // Best-effort migration: any exception, including one from the installation guard
            // inside SaveShared, is swallowed, and the caller gets no signal.
            try
            {
                // The target directory is created even when no legacy file exists.
                Directory.CreateDirectory(Path.GetDirectoryName(wFile));
                if (!File.Exists(legacyFile)) return;
                // Existing files are never overwritten; the copy is the whole legacy data set, so
                // the competition file still holds the shared lists until it is next written
                // through SaveCompetition.
                if (!File.Exists(wFile)) File.Copy(legacyFile, wFile, true);
                if (!File.Exists(sharedFile))
                {
                    // Alte einheitliche W-Dateien werden nur einmalig in den
                    // gemeinsamen Stammbereich kopiert.
                    AppData all;
                    using (FileStream fs = File.OpenRead(legacyFile))
                    { all = (AppData)new System.Xml.Serialization.XmlSerializer(typeof(AppData)).Deserialize(fs); }
                    if (all != null) SaveShared(all, sharedFile);
                }
            }
            catch { }
        }

        /// <summary>
        /// Competition lists come from the first argument, and shared lists and settings from the
        /// second; a null argument counts as empty. The lists are referenced, not copied, so
        /// changes to the result affect the inputs.
        /// </summary>
        public static AppData Merge(AppData competitionData, AppData sharedData)
        {
            AppData competition = competitionData ?? new AppData();
            AppData shared = sharedData ?? new AppData();
            return new AppData
            {
                Competitions = competition.Competitions ?? new System.Collections.Generic.List<CompetitionRecord>(),
                StartRegistrations = competition.StartRegistrations ?? new System.Collections.Generic.List<StartRegistration>(),
                ImportLogs = competition.ImportLogs ?? new System.Collections.Generic.List<ImportLogRecord>(),
                MobileSessions = competition.MobileSessions ?? new System.Collections.Generic.List<MobileSessionRecord>(),
                InvitationCampaigns = competition.InvitationCampaigns ?? new System.Collections.Generic.List<InvitationCampaignRecord>(),
                Clubs = shared.Clubs ?? new System.Collections.Generic.List<string>(),
                Members = shared.Members ?? new System.Collections.Generic.List<MemberRecord>(),
                CustomDisciplines = shared.CustomDisciplines ?? new System.Collections.Generic.List<CustomDisciplineRecord>(),
                Organizations = shared.Organizations ?? new System.Collections.Generic.List<OrganizationRecord>(),
                Memberships = shared.Memberships ?? new System.Collections.Generic.List<MembershipRecord>(),
                ClubDirectory = shared.ClubDirectory ?? new System.Collections.Generic.List<ClubDirectoryRecord>(),
                DemoGroups = shared.DemoGroups ?? new System.Collections.Generic.List<DemoGroupRecord>(),
                Settings = shared.Settings ?? StandSettings.CreateDefaults()
            };
        }

        /// <summary>
        /// Keeps the competition lists and replaces every shared list with an empty one and
        /// Settings with defaults; a null source yields a plain new AppData without these
        /// assignments.
        /// </summary>
        public static AppData CompetitionPart(AppData source)
        {
            AppData result = new AppData();
            if (source == null) return result;
            result.Competitions = source.Competitions ?? new System.Collections.Generic.List<CompetitionRecord>();
            result.StartRegistrations = source.StartRegistrations ?? new System.Collections.Generic.List<StartRegistration>();
            result.ImportLogs = source.ImportLogs ?? new System.Collections.Generic.List<ImportLogRecord>();
            result.MobileSessions = source.MobileSessions ?? new System.Collections.Generic.List<MobileSessionRecord>();
            result.InvitationCampaigns = source.InvitationCampaigns ?? new System.Collections.Generic.List<InvitationCampaignRecord>();
            result.Clubs = new System.Collections.Generic.List<string>();
            result.Members = new System.Collections.Generic.List<MemberRecord>();
            result.CustomDisciplines = new System.Collections.Generic.List<CustomDisciplineRecord>();
            result.Organizations = new System.Collections.Generic.List<OrganizationRecord>();
            result.Memberships = new System.Collections.Generic.List<MembershipRecord>();
            result.ClubDirectory = new System.Collections.Generic.List<ClubDirectoryRecord>();
            result.DemoGroups = new System.Collections.Generic.List<DemoGroupRecord>();
            result.Settings = StandSettings.CreateDefaults();
            return result;
        }
        public static AppData SharedPart(AppData source)
        {
            AppData result = new AppData();
            // The competition lists are emptied before the null check, so even a null source gets
            // empty competition lists, while its shared lists stay as the AppData constructor
            // leaves them.
            result.Competitions = new System.Collections.Generic.List<CompetitionRecord>();
            result.StartRegistrations = new System.Collections.Generic.List<StartRegistration>();
            result.ImportLogs = new System.Collections.Generic.List<ImportLogRecord>();
            result.MobileSessions = new System.Collections.Generic.List<MobileSessionRecord>();
            result.InvitationCampaigns = new System.Collections.Generic.List<InvitationCampaignRecord>();
            if (source == null) return result;
            result.Clubs = source.Clubs ?? new System.Collections.Generic.List<string>();
            result.Members = source.Members ?? new System.Collections.Generic.List<MemberRecord>();
            result.CustomDisciplines = source.CustomDisciplines ?? new System.Collections.Generic.List<CustomDisciplineRecord>();
            result.Organizations = source.Organizations ?? new System.Collections.Generic.List<OrganizationRecord>();
            result.Memberships = source.Memberships ?? new System.Collections.Generic.List<MembershipRecord>();
            result.ClubDirectory = source.ClubDirectory ?? new System.Collections.Generic.List<ClubDirectoryRecord>();
            result.DemoGroups = source.DemoGroups ?? new System.Collections.Generic.List<DemoGroupRecord>();
            result.Settings = source.Settings ?? StandSettings.CreateDefaults();
            return result;
        }

        /// <summary>
        /// Hashes the XML of the shared part only, so two data sets with the same serialized shared
        /// content get the same Base64 SHA-256 value, whatever their competition data.
        /// </summary>
        public static string SharedFingerprint(AppData source)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(AppData));
            using (MemoryStream stream = new MemoryStream())
            using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
            {
                serializer.Serialize(stream, SharedPart(source));
                // Rewinds after writing; without this, ComputeHash would start at the end of the
                // stream and hash empty input.
                stream.Position = 0;
                return Convert.ToBase64String(sha.ComputeHash(stream));
            }
        }
        /// <summary>
        /// Never throws: a missing file, a parse error or a null result becomes false with the
        /// message in error.
        /// </summary>
        private static bool TryDeserialize(string path, out AppData result, out string error)
        {
            result = null; error = "";
            try
            {
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                { error = "Die XML-Datei fehlt: " + path; return false; }
                using (FileStream fs = File.OpenRead(path))
                { result = (AppData)new System.Xml.Serialization.XmlSerializer(typeof(AppData)).Deserialize(fs); }
                if (result == null) throw new InvalidDataException("Die XML-Datei enthält keinen Datenbestand.");
                return true;
            }
            catch (Exception ex)
            { error = ex.Message; return false; }
        }

        public static AppData TryLoad(string path)
        {
            // Diese Methode liest absichtlich nur genau eine Datei. Ein Rückgriff
            // auf eine .bak-Datei könnte Wettkampf- und Stammdaten aus
            // verschiedenen Datengenerationen vermischen.
            AppData parsed;
            string error;
            // There is no fallback to a .bak or any other file; failure always ends in the
            // exception below, which includes the path and the parse error.
            if (TryDeserialize(path, out parsed, out error))
            {
                return parsed ?? new AppData();
            }

            throw new InvalidDataException(
                "Die einzelne W-Datendatei ist nicht lesbar. Eine Einzeldatei darf " +
                "nicht aus .bak wiederhergestellt und mit einer anderen Datengeneration " +
                "vermischt werden. Der vollständige Paar-Ladeweg muss die jüngste " +
                "gemeinsam geprüfte Generation verwenden. Datei: " + path + " | Fehler: " + error);
        }

        public static void SaveCompetition(AppData source, string path)
        {
            SaveAtomic(CompetitionPart(source), path);
        }
        public static void SaveShared(AppData source, string path)
        {
            SaveAtomic(SharedPart(source), path);
        }
        public static void SaveAtomic(AppData value, string path)
        {
            // The guard runs before anything is written, so if it throws, neither the directory
            // nor a temporary file is created.
            W2520InstallationGuard.Check();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The temporary file sits next to the target, so Replace or Move stays in one
            // directory and on one volume.
            string tmp = path + ".tmp";
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(AppData));
            using (FileStream fs = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None))
                serializer.Serialize(fs, value);
            // Reading the temporary file back ensures it parses; if it does not, the exception
            // leaves the target untouched and the .tmp file in place.
            using (FileStream probe = File.OpenRead(tmp))
                serializer.Deserialize(probe);
            if (File.Exists(path))
            {
                const bool ignoreMetadataErrors = true;
                // The previous target becomes path + ".bak", replacing any older backup, so only
                // one earlier generation is kept.
                File.Replace(tmp, path, path + ".bak", ignoreMetadataErrors);
            }
            else File.Move(tmp, path);
        }
        public static string SaveMergedBackup(AppData data, string path)
        {
            SaveAtomic(data, path);
            // Hashes the file as written to disk, after the replace or move, not the data in
            // memory.
            return Sha256File(path);
        }
        public static string Sha256File(string path)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            using (FileStream fs = File.OpenRead(path))
                return BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
        }
    }

    /// <summary>
    /// A plain mutable container with no logic of its own: the timestamps are kept in UTC, and
    /// remaining days, extensions and the flags are stored as given.
    /// </summary>
    internal sealed class W1703LicenseStatus
    {
        public DateTime FirstStartUtc;
        public DateTime LastRunUtc;
        public DateTime ExpiresUtc;
        public int ExtensionsUsed;
        public bool FullVersion;
        public bool ClockRollbackDetected;
        public int DaysRemaining;
        public bool IsExpired;
    }
}
