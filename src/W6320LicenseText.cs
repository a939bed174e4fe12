/*
 * Holds two lookup sources for translated texts. The licence, trial and activation strings live in
 * a private table keyed by exact German text. Each row has eight columns: German, Russian,
 * English, Dutch, French, Spanish, Portuguese and Greek. W6320GreekText owns no data and instead
 * reads the Greek column of W500Localization.PhraseRows. Each class has a forward lookup, an
 * exact-key test and a step that fills a shared reverse map from translated text back to the
 * German key; W500Localization does the column choice and the reverse search.
 */
using System;
using System.Collections.Generic;

namespace SchiesssportManagerW
{
    /// <summary>
    /// Licence, trial and activation texts, keyed by German text. W500Localization asks this table
    /// before its own tables, once with the text as given and once with its German key.
    /// </summary>
    internal static class W6320LicenseText
    {
        /// <summary>
        /// Ordinal comparison makes keys case-sensitive and whitespace-exact. Fragments such as " ·
        /// noch " and " Tag(e) · danach Nur-Lesen" must be looked up with their leading and
        /// trailing spaces. The English cells move words between fragments, so joined in key order
        /// they read " · 12 day(s) left · read-only afterwards" instead of "noch 12 Tag(e)". Column
        /// 0 of each row repeats its key.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            { "45-Tage-Laufzeitversion für ", new[] { "45-Tage-Laufzeitversion für ", "45-дневная версия для ", "45-day version for ", "45-dagenversie voor ", "Version de 45 jours pour ", "Versión de 45 días para ", "Versão de 45 dias para ", "Έκδοση 45 ημερών για " } },
            { " · noch ", new[] { " · noch ", " · осталось ", " · ", " · nog ", " · encore ", " · quedan ", " · faltam ", " · απομένουν " } },
            { " Tag(e) · danach Nur-Lesen", new[] { " Tag(e) · danach Nur-Lesen", " дн. · затем только чтение", " day(s) left · read-only afterwards", " dag(en) · daarna alleen lezen", " jour(s) · ensuite lecture seule", " día(s) · después solo lectura", " dia(s) · depois só leitura", " ημέρα(ες) · μετά μόνο ανάγνωση" } },
            { "TESTZEIT ABGELAUFEN – Nur-Lesen. Vorhandene Daten bleiben erhalten. Upgrade auf die Vollversion möglich.", new[] { "TESTZEIT ABGELAUFEN – Nur-Lesen. Vorhandene Daten bleiben erhalten. Upgrade auf die Vollversion möglich.", "ПРОБНЫЙ ПЕРИОД ИСТЁК – только чтение. Данные сохраняются. Возможен переход на полную версию.", "TRIAL EXPIRED – read-only. Existing data is kept. Upgrade to the full version is possible.", "PROEFPERIODE VERLOPEN – alleen lezen. Gegevens blijven behouden. Upgrade naar de volledige versie mogelijk.", "ESSAI EXPIRÉ – lecture seule. Les données sont conservées. Passage à la version complète possible.", "PRUEBA VENCIDA – solo lectura. Los datos se conservan. Es posible pasar a la versión completa.", "PERÍODO DE TESTE EXPIRADO – só leitura. Os dados mantêm-se. É possível passar à versão completa.", "Η ΔΟΚΙΜΗ ΕΛΗΞΕ – μόνο ανάγνωση. Τα δεδομένα διατηρούνται. Δυνατή η αναβάθμιση στην πλήρη έκδοση." } },
            { "Die Systemzeit wurde gegenüber dem letzten Start zurückgestellt.", new[] { "Die Systemzeit wurde gegenüber dem letzten Start zurückgestellt.", "Системное время переведено назад по сравнению с последним запуском.", "The system clock was set back since the last start.", "De systeemtijd is sinds de laatste start teruggezet.", "L’horloge système a été reculée depuis le dernier démarrage.", "La hora del sistema se ha retrasado desde el último inicio.", "A hora do sistema foi atrasada desde o último arranque.", "Η ώρα συστήματος γύρισε πίσω από την τελευταία εκκίνηση." } },
            { "Die freigeschaltete Bearbeitungszeit ist abgelaufen.", new[] { "Die freigeschaltete Bearbeitungszeit ist abgelaufen.", "Разрешённый срок редактирования истёк.", "The activated editing period has expired.", "De vrijgegeven bewerkingsperiode is verlopen.", "La période d’édition autorisée a expiré.", "El período de edición autorizado ha vencido.", "O período de edição autorizado expirou.", "Η εγκεκριμένη περίοδος επεξεργασίας έληξε." } },
            { "Alle vorhandenen Daten bleiben vollständig erhalten und können weiterhin angesehen, gedruckt, als CSV exportiert und gesichert werden.", new[] { "Alle vorhandenen Daten bleiben vollständig erhalten und können weiterhin angesehen, gedruckt, als CSV exportiert und gesichert werden.", "Все данные полностью сохраняются; их можно просматривать, печатать, экспортировать в CSV и копировать.", "All existing data is kept in full and can still be viewed, printed, exported as CSV and backed up.", "Alle gegevens blijven volledig behouden en kunnen nog worden bekeken, afgedrukt, als CSV geëxporteerd en geback-upt.", "Toutes les données sont conservées et peuvent toujours être consultées, imprimées, exportées en CSV et sauvegardées.", "Todos los datos se conservan y se pueden seguir viendo, imprimiendo, exportando como CSV y copiando.", "Todos os dados mantêm-se e podem continuar a ser vistos, impressos, exportados em CSV e copiados.", "Όλα τα δεδομένα διατηρούνται και μπορούν να προβάλλονται, να εκτυπώνονται, να εξάγονται σε CSV και να αντιγράφονται." } },
            { "Durch ein Upgrade auf die Vollversion wird die Bearbeitung wieder freigeschaltet. Die vorhandene Datenbank wird dabei unverändert übernommen.", new[] { "Durch ein Upgrade auf die Vollversion wird die Bearbeitung wieder freigeschaltet. Die vorhandene Datenbank wird dabei unverändert übernommen.", "Переход на полную версию снова открывает редактирование. Имеющаяся база данных переносится без изменений.", "An upgrade to the full version enables editing again. The existing database is taken over unchanged.", "Een upgrade naar de volledige versie geeft het bewerken weer vrij. De bestaande database wordt ongewijzigd overgenomen.", "Une mise à niveau vers la version complète réactive l’édition. La base de données existante est reprise telle quelle.", "Una actualización a la versión completa vuelve a habilitar la edición. La base de datos existente se conserva sin cambios.", "Uma atualização para a versão completa volta a permitir a edição. A base de dados existente é mantida sem alterações.", "Η αναβάθμιση στην πλήρη έκδοση ενεργοποιεί ξανά την επεξεργασία. Η υπάρχουσα βάση δεδομένων διατηρείται αμετάβλητη." } },
            { "Diese Master-/Vollversion ist dauerhaft freigeschaltet.", new[] { "Diese Master-/Vollversion ist dauerhaft freigeschaltet.", "Эта мастер-/полная версия активирована бессрочно.", "This master/full version is permanently activated.", "Deze master-/volledige versie is permanent geactiveerd.", "Cette version maître/complète est activée définitivement.", "Esta versión maestra/completa está activada permanentemente.", "Esta versão mestre/completa está ativada permanentemente.", "Αυτή η κύρια/πλήρης έκδοση είναι μόνιμα ενεργοποιημένη." } },
            { "Lizenzstatus", new[] { "Lizenzstatus", "Статус лицензии", "Licence status", "Licentiestatus", "Statut de la licence", "Estado de la licencia", "Estado da licença", "Κατάσταση άδειας" } },
            { "Lizenz", new[] { "Lizenz", "Лицензия", "Licence", "Licentie", "Licence", "Licencia", "Licença", "Άδεια" } },
            { "Vollversion", new[] { "Vollversion", "Полная версия", "Full version", "Volledige versie", "Version complète", "Versión completa", "Versão completa", "Πλήρης έκδοση" } },
            { "Testversion", new[] { "Testversion", "Пробная версия", "Trial version", "Proefversie", "Version d’essai", "Versión de prueba", "Versão de teste", "Δοκιμαστική έκδοση" } },
            { "Freischaltung", new[] { "Freischaltung", "Активация", "Activation", "Activering", "Activation", "Activación", "Ativação", "Ενεργοποίηση" } },
            { "SCHREIBSPERRE", new[] { "SCHREIBSPERRE", "ЗАПРЕТ ЗАПИСИ", "WRITE LOCK", "SCHRIJFBLOKKERING", "ÉCRITURE BLOQUÉE", "ESCRITURA BLOQUEADA", "ESCRITA BLOQUEADA", "ΚΛΕΙΔΩΜΑ ΕΓΓΡΑΦΗΣ" } }
        };

        /// <summary>
        /// Only passes this table to W500Localization.Pick, which decides which column to return.
        /// </summary>
        internal static string T(string text) { return W500Localization.Pick(Texts, text); }

        /// <summary>
        /// Same as T, but the column comes from the given language code instead of being chosen by
        /// Pick.
        /// </summary>
        internal static string ForLanguage(string text, string languageCode) { return W500Localization.PickFor(Texts, text, languageCode); }

        /// <summary>
        /// True only for a German key exactly as stored; an already translated text or null gives
        /// false.
        /// </summary>
        internal static bool CanTranslateExact(string text) { return text != null && Texts.ContainsKey(text); }

        /// <summary>Adds every translation of this table to the reverse map, first key wins.</summary>
        internal static void AddCanonicalTranslations(Dictionary<string, string> canonical)
        {
            // Every column is added, German included, so a German text maps to itself. A text
            // shared by several rows keeps the first row seen: the English " · " from " · noch "
            // points back to " · noch ". "Licence" and "Activation" appear twice in the same row
            // and are added once.
            foreach (KeyValuePair<string, string[]> row in Texts)
                foreach (string value in row.Value)
                    if (!String.IsNullOrEmpty(value) && !canonical.ContainsKey(value)) canonical.Add(value, row.Key);
        }
    }

    /// <summary>
    /// Greek for the phrase table (Phrases keep six columns): the Greek column of
    /// W500Localization.PhraseRows, and back from Greek to German.
    /// </summary>
    internal static class W6320GreekText
    {
        /// <summary>
        /// Rows of PhraseRows are read at index 7, so a row shorter than eight entries throws here.
        /// </summary>
        private const int Column = 7;

        internal static string TranslateExact(string text)
        {
            string[] row;
            // Returns the input unchanged when it is null, is not a German key of PhraseRows, or
            // its Greek cell is null or empty.
            return text != null && W500Localization.PhraseRows.TryGetValue(text, out row) && !String.IsNullOrEmpty(row[Column]) ? row[Column] : text;
        }

        /// <summary>
        /// True only when the Greek result differs from the input. A null input, an unknown key, an
        /// empty Greek cell or a Greek cell equal to its German key all give false.
        /// </summary>
        internal static bool CanTranslateExact(string text) { return !String.Equals(TranslateExact(text), text, StringComparison.Ordinal); }

        /// <summary>
        /// Goes the other way from TranslateExact: W500Localization.ReverseLookup searches column 7
        /// of PhraseRows for the text to find its German key.
        /// </summary>
        internal static string Canonical(string text) { return W500Localization.ReverseLookup(W500Localization.PhraseRows, text, Column); }

        internal static void AddCanonicalTranslations(Dictionary<string, string> canonical)
        {
            // Unlike the licence table, only the Greek cell of each row is added, and empty cells
            // are skipped. A Greek text already in the map, whether from an earlier row or another
            // table, keeps its earlier German key.
            foreach (KeyValuePair<string, string[]> row in W500Localization.PhraseRows)
                if (!String.IsNullOrEmpty(row.Value[Column]) && !canonical.ContainsKey(row.Value[Column])) canonical.Add(row.Value[Column], row.Key);
        }
    }
}
