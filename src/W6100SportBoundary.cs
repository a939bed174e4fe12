/*
 * Defines which sport sections the program recognises, shows a one-time notice about the preset
 * DSU logo, and declares plain state holders for licences and installation identity. Sport
 * sections are value descriptors; only the one whose id matches ActiveModuleId passes the write
 * check, so a second section such as the archery one stays unreachable for writes. The logo notice
 * depends on edition settings and on a marker file in the data root, which it writes only after
 * the message has been shown. The remaining classes only hold fields, and several are created
 * through static factories that fill in defaults.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    //----------------------------------------------------------
    // Getrennte Sportsparten. Der vorhandene Bestand bleibt Sportschützen.
    // Weitere Formate werden nicht vorgetäuscht, sondern erst nach eigenständiger Fertigstellung erreichbar.
    internal sealed class W6100SportModuleDescriptor
    {
        public string Id { get; private set; }
        public string DisplayName { get; private set; }
        public string DataNamespace { get; private set; }
        public string CatalogFormat { get; private set; }
        public bool Enabled { get; private set; }
        public bool RequiresIndependentValidation { get; private set; }
        /// <summary>
        /// Null strings are stored as empty strings, so the text properties never return null, and
        /// the private setters keep a descriptor unchanged after construction.
        /// </summary>
        public W6100SportModuleDescriptor(string id, string displayName, string dataNamespace, string catalogFormat, bool enabled, bool requiresIndependentValidation)
        {
            Id=id ?? ""; DisplayName=displayName ?? ""; DataNamespace=dataNamespace ?? ""; CatalogFormat=catalogFormat ?? ""; Enabled=enabled; RequiresIndependentValidation=requiresIndependentValidation;
        }
    }

    internal static class W6100SportBoundary
    {
        public const string ActiveModuleId="sportschuetzen";
        /// <summary>
        /// Each read builds a new instance, so two reads are never the same object and must be
        /// compared by Id; this one is enabled and needs no independent validation.
        /// </summary>
        public static W6100SportModuleDescriptor Active { get { return new W6100SportModuleDescriptor(ActiveModuleId,"Sportschützen","W-SPORT","W-CATALOG-1",true,false); } }
        /// <summary>
        /// This descriptor is disabled and flagged for independent validation, and its id differs
        /// from ActiveModuleId, so AssertActiveWriteNamespace rejects it.
        /// </summary>
        public static W6100SportModuleDescriptor BowPlanningBoundary { get { return new W6100SportModuleDescriptor("bogen","Bogenschützen","W-BOGEN","W-BOGEN-CATALOG-1",false,true); } }
        // Schreibende Verknüpfung zum Sportschützen-Bestand. Bogenschützen bleiben
        // absichtlich außerhalb, bis ein eigener Datensatz und eine fachliche Prüfung vorliegen.
        public static void AssertActiveWriteNamespace(string moduleId)
        {
            // The comparison is ordinal and ignores case, so "SportSchuetzen" passes while
            // "bogen", an empty string or null throws, because string.Equals returns false for
            // null.
            if (!string.Equals(moduleId,ActiveModuleId,StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Diese Sportsparte ist in W 2.0.0 nicht freigeschaltet. Vor einer Aktivierung sind ein eigener Katalog, getrennte Datenregeln und eine unabhängige Praxisprüfung erforderlich.");
        }
    }

    //----------------------------------------------------------
    // Sichtbare DSU-Rechteklarstellung ohne Änderung der Datenlogik.
    internal static class W6105EditionNotice
    {
        /// <summary>
        /// The marker is looked up in the data root of the given subfolder, so the notice is
        /// acknowledged separately for each data root.
        /// </summary>
        const string MarkerFile="DSU-LOGO-RECHTEHINWEIS-BESTAETIGT.txt";

        internal static void ShowIfRequired(string dataSubfolder, IWin32Window owner)
        {
            // The two early returns come first, so nothing is shown and no file is touched unless
            // the federation logo is the default and the default logo file name contains "dsu" in
            // any case; a null file name counts as empty and returns.
            if(!W1703EditionConfig.UseFederationRightLogoDefault)return;
            if((W1703EditionConfig.DefaultRightLogoFile??"").IndexOf("dsu",StringComparison.OrdinalIgnoreCase)<0)return;
            string root=W1703DataSeparation.DataRoot(dataSubfolder),marker=Path.Combine(root,MarkerFile);
            // Once the marker exists the notice is never shown again for this root, whatever
            // language is selected later.
            if(File.Exists(marker))return;
            // Der nur beim ersten Start nötige DSU-Hinweis
            // folgt der Sprachwahl der Installation. Vorhandene Prüfmarker
            // werden nicht verändert.
            string[] noticeTexts=new string[]{
"Das DSU-Logo ist in dieser Ausgabe voreingestellt. Vor einer Verteilung oder öffentlichen Nutzung dieser Ausgabe muss die Freigabe der Deutschen Schießsport Union e.V. für die Logo-Nutzung eingeholt beziehungsweise bestätigt werden.",
"Логотип DSU предустановлен в этой версии. До распространения или публичного использования необходимо получить или подтвердить разрешение Deutsche Schießsport Union e.V. на использование логотипа.",
"The DSU logo is preset in this edition. Permission from Deutsche Schießsport Union e.V. to use the logo must be obtained or confirmed before this edition is distributed or used publicly.",
"Het DSU-logo is in deze uitgave vooraf ingesteld. Voor verspreiding of openbaar gebruik moet toestemming van Deutsche Schießsport Union e.V. voor het logogebruik zijn verkregen of bevestigd.",
"Le logo DSU est prédéfini dans cette édition. Avant toute diffusion ou utilisation publique, l'autorisation de la Deutsche Schießsport Union e.V. pour l'utilisation du logo doit être obtenue ou confirmée.",
"El logotipo de la DSU está preestablecido en esta edición. Antes de distribuirla o utilizarla públicamente debe obtenerse o confirmarse la autorización de Deutsche Schießsport Union e.V. para usar el logotipo.",
"O logótipo da DSU está predefinido nesta edição. Antes da distribuição ou utilização pública, a autorização da Deutsche Schießsport Union e.V. para usar o logótipo deve ser obtida ou confirmada.",
"Το λογότυπο της DSU είναι προρυθμισμένο σε αυτή την έκδοση. Πριν από τη διανομή ή τη δημόσια χρήση αυτής της έκδοσης, πρέπει να ληφθεί ή να επιβεβαιωθεί η άδεια της Deutsche Schießsport Union e.V. για τη χρήση του λογοτύπου."
}; int li=Math.Max(0,Math.Min(W500Localization.CurrentIndex,noticeTexts.Length-1));
            // The index is clamped to the array, so a CurrentIndex of 10 picks the last text
            // (index 7) and -1 picks the first. The message is modal, and the marker is written
            // only after it is closed.
            W500Localization.ShowMessage(owner,noticeTexts[li],"DSU-Logo – Freigabe erforderlich",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
            // Any error while creating the folder or writing the file is swallowed, so without a
            // marker the notice appears again on the next call. The file records the local display
            // time.
            try{Directory.CreateDirectory(root);File.WriteAllText(marker,"Der Rechtehinweis zur erforderlichen DSU-Freigabe wurde am "+DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss")+" angezeigt.\r\nDieser Nachweis ersetzt keine Freigabe des Rechteinhabers.",Encoding.UTF8);}catch{}
        }
    }
    internal sealed class W6320LicenseState
    {
        public bool IsValid; public string CustomerId=""; public string LicenseId=""; public DateTime IssuedUtc=DateTime.MinValue; public int AdditionalWorkstations;
        public string SourceText="";
        /// <summary>
        /// The default state is not valid, has no licence id, no additional workstations and
        /// DateTime.MinValue as its issue date, and only the customer id comes from the edition
        /// configuration.
        /// </summary>
        public static W6320LicenseState Standard()
        { return new W6320LicenseState { IsValid=false, CustomerId=W1703EditionConfig.CompatibilityCustomerId, LicenseId="", IssuedUtc=DateTime.MinValue, AdditionalWorkstations=0, SourceText="" }; }
    }

    internal sealed class W6320LicenseImportResult
    {
        public bool Success; public bool AlreadyActive; public bool DowngradeRejected; public string Message="";
        /// <summary>
        /// A new result starts with the invalid default licence state, so State is not null even
        /// when no import has filled it.
        /// </summary>
        public W6320LicenseState State=W6320LicenseState.Standard();
    }

    internal sealed class W6320LicenseBindingState
    {
        public bool Exists; public long Generation; public string LicenseId=""; public string ActiveLicenseHash="";
        public int HighestAdditionalWorkstations; public DateTime LatestIssuedUtc=DateTime.MinValue;
        /// <summary>
        /// Empty marks an absent binding with generation 0, blank id and hash, zero workstations
        /// and DateTime.MinValue.
        /// </summary>
        public static W6320LicenseBindingState Empty()
        { return new W6320LicenseBindingState { Exists=false, Generation=0, LicenseId="", HighestAdditionalWorkstations=0, LatestIssuedUtc=DateTime.MinValue, ActiveLicenseHash="" }; }
    }

    internal sealed class W6320LicenseTransactionState
    {
        /// <summary>
        /// TargetBinding starts as an empty binding rather than null, so callers can read its
        /// fields without a null check.
        /// </summary>
        public string TransactionId=""; public W6320LicenseBindingState TargetBinding=W6320LicenseBindingState.Empty();
        public string TargetLicenseSource="";
    }

    internal sealed class W6320IdentityBootstrapState
    {
        public string InstallationId="";
        public string LegacyNetworkSettingsHash="";
    }

    internal sealed class W6320InstallationIdentityState
    {
        public bool LegacyFormat;
        /// <summary>
        /// The initialization phase is kept as an enum value next to the legacy-format flag and the
        /// installation id.
        /// </summary>
        public W6320NetworkInitializationPhase NetworkStateInitialization;
        public string InstallationId="";
    }

    internal sealed class W6320LegacyNetworkMigrationState
    {
        /// <summary>
        /// Completed starts false and records whether the migration has finished for the stored
        /// installation id and legacy settings hash.
        /// </summary>
        public bool Completed;
        public string InstallationId="";
        public string LegacyNetworkSettingsHash="";
    }

    internal sealed class W6320NetworkInitializationState
    {
        public bool Completed;
        public string InstallationId="";
    }
}
