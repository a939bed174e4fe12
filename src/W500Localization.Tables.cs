/*
 * Builds the translation tables of W500Localization from two pipe-separated text blocks and offers
 * the lookups that read them in both directions. The static constructor runs once before first use
 * and works in a fixed order because later steps read earlier tables. It sets the language codes,
 * parses the exact texts and the phrase rows, and cuts the phrase rows down to six columns. It
 * then orders the phrase keys longest first and builds the reverse map. Pick and PickFor go from a
 * German key to the wanted language with German as fallback, while ReverseLookup, Equivalent and
 * the distance helpers go the other way, so texts shown in any language compare by their German
 * form.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SchiesssportManagerW
{
    internal static partial class W500Localization
    {
        /// <summary>
        /// The full phrase rows, all eight languages. Phrases keeps the six columns the lookups read;
        /// W6100RussianText and W6320GreekText serve the Russian and Greek columns from here.
        /// </summary>
        internal static readonly Dictionary<string, string[]> PhraseRows;

        /// <summary>
        /// Fills the tables of W500Localization.cs from the data blocks below. German is the key of
        /// every text, and a text that is in no table stays German.
        /// </summary>
        static W500Localization()
        {
            // Sets the column order of every data line below and of every eight-field row: index 0
            // is German, the key and fallback of each lookup, index 1 is Russian and index 7 is
            // Greek. The codes are lower case because PickFor lower-cases the code it is given
            // before searching this array, so "EN" finds index 2. ParseTable reads the length of
            // this array as the required field count, so it is set before any table is parsed.
            Codes = new[] { "de", "ru", "en", "nl", "fr", "es", "pt", "el" };
            // Display names run parallel to Codes: Names[i] names the language of Codes[i], so
            // index 3 pairs "nl" with "Nederlands". Each name is written in its own language, so
            // this array holds one fixed text per language and is not itself looked up in any
            // table.
            Names = new[] { "Deutsch", "Русский", "English", "Nederlands", "Français", "Español", "Português", "Ελληνικά" };
            // Identity order 0 to 7, the same order as Codes and Names, from German first to Greek
            // last.
            DisplayLanguageOrder = new[] { 0, 1, 2, 3, 4, 5, 6, 7 };
            // Turns ExactData into the table of whole program texts keyed by their German wording.
            // Each value is the full eight-field row, with empty fields turned into null. This
            // call needs Codes already set, because ParseTable compares each line's field count
            // against Codes.Length, and a null Codes would throw before any table exists.
            ExactProgramTexts = ParseTable(ExactData);
            // Parsed before Phrases is built, because the loop below copies its columns from these
            // rows. A malformed phrase line throws inside ParseTable just as a malformed exact
            // line does, so both blocks are checked as soon as the type is first used.
            PhraseRows = ParseTable(PhraseData);
            // Phrase arrays hold German, English, Dutch, French, Spanish and Portuguese: PhraseValue
            // reads them shifted by one and asks the Russian and Greek classes for the other two.
            Phrases = new Dictionary<string, string[]>(StringComparer.Ordinal);
            // Each eight-field row becomes a new six-element array from columns 0, 2, 3, 4, 5 and
            // 6, which are German, English, Dutch, French, Spanish and Portuguese. For the
            // "Luftpistole" row this gives Luftpistole, Air pistol, Luchtpistool, Pistolet à air
            // comprimé, Pistola de aire and Pistola de ar comprimido. Null fields from empty data
            // stay null in the copy. The new arrays share no storage with PhraseRows, so writing
            // into one does not change the other. Add cannot meet a duplicate here, because the
            // keys come from a dictionary with the same ordinal comparer.
            foreach (KeyValuePair<string, string[]> row in PhraseRows)
                Phrases.Add(row.Key, new[] { row.Value[0], row.Value[2], row.Value[3], row.Value[4], row.Value[5], row.Value[6] });
            // Profile fragments are replaced longest first, so a long fragment is not broken by a
            // shorter one inside it.
            List<string> fragments = new List<string>(Phrases.Keys);
            // Sorts by length, longest first, because right is compared against left. With the
            // shown phrases, "Großkalibersportpistole" (23 characters) comes before "Sportpistole"
            // (12) and "Großkaliber" (11), and all three come before "Pistole". "stehend
            // aufgelegt" comes before both "aufgelegt" and "stehend". List.Sort is not stable, so
            // fragments of equal length have no defined order among themselves; only the length
            // order holds.
            fragments.Sort((left, right) => right.Length.CompareTo(left.Length));
            // Freezes the sorted keys into an array, which is a copy, so later changes to Phrases
            // would not appear here. Both "Dynamische Mehrdistanz" and "Mehrdistanz" are keys, and
            // the longer one sits earlier. A reader that walks the array from the front therefore
            // meets the whole phrase before its tail.
            ProfileCompositeKeys = fragments.ToArray();
            // Keeps the reverse map from BuildCanonicalProgramTexts in a local until the two loops
            // below have set every German key to itself. The field is assigned only after that, so
            // it receives the map with those entries in place. This call comes after
            // ExactProgramTexts and Phrases are filled, which any use of those tables inside it
            // requires.
            Dictionary<string, string> canonical = BuildCanonicalProgramTexts();
            // A German key always stands for itself, even where another key translates to the same
            // word (the reverse map ignores case).
            foreach (string key in ExactProgramTexts.Keys) canonical[key] = key;
            // Sets phrase keys after exact keys, but both loops write each key to itself. A German
            // word found in both blocks, such as "Flinte", "Kurzwaffe", "Serien" or "Jugend",
            // therefore ends up the same either way. The indexer overwrites whatever
            // BuildCanonicalProgramTexts stored for that word, where Add would throw on an
            // existing key.
            foreach (string key in Phrases.Keys) canonical[key] = key;
            // From this assignment on, the field holds the finished map, with every German key of
            // both tables mapping to itself.
            CanonicalProgramTexts = canonical;
            // Built last, after every table above is assigned, so anything it reads from Codes,
            // the exact texts, the phrases or the reverse map is already filled.
            StructuredProgramCompositeKeys = BuildStructuredProgramCompositeKeys();
        }

        /// <summary>
        /// One text per line: the eight translations in the order of Codes, separated by "|".
        /// "\n" and "\r" stand for line breaks; an empty field falls back to German. A line with
        /// another number of fields is a data error and stops the type from loading.
        /// </summary>
        private static Dictionary<string, string[]> ParseTable(string data)
        {
            // Compares keys ordinally, so case and exact spelling count: "Serien" and "serien"
            // would be two different keys. A lookup must use the German text exactly as it is
            // written in the data, including any trailing blank.
            Dictionary<string, string[]> table = new Dictionary<string, string[]>(StringComparer.Ordinal);
            // Splits on line feeds only. The verbatim string keeps the source file's own line
            // breaks, so with CR LF endings each piece still ends in a carriage return, which the
            // next line removes.
            foreach (string raw in data.Split('\n'))
            {
                // Removes only carriage returns at either end, leaving spaces and tabs. This keeps
                // the trailing blank in fields such as "Vereine: " or "Schützen: ", including the
                // last, Greek field at the very end of the line. An editor that trims trailing
                // whitespace from the source would change those Greek values and their German keys
                // would no longer match their rows.
                string line = raw.Trim('\r');
                // Skips lines that are empty or hold only whitespace. Each block yields at least
                // two of them: the break right after the opening quote gives an empty first piece,
                // and the indentation before the closing quote gives a last piece of only spaces.
                if (line.Trim().Length == 0) continue;
                // Splits fields on "|" with no escaping, so no text may contain that character;
                // one stray "|" makes nine fields and stops the load. Blanks around the separators
                // are kept as part of the neighbouring field.
                string[] values = line.Split('|');
                // Requires exactly Codes.Length fields, which is eight. A line with seven fields
                // fails the check 7 != 8 and throws with the line itself in the message. Because
                // this runs inside the static constructor, the exception reaches callers wrapped
                // in a TypeInitializationException, and every later access to W500Localization
                // throws again.
                if (values.Length != Codes.Length) throw new InvalidOperationException("W500Localization: " + line);
                // Converts each field in place, German included, and the split array becomes the
                // stored row. An empty field becomes null, which the lookups treat as missing and
                // replace with German. The two-character sequences backslash-n and backslash-r
                // become a real line feed and carriage return, with n replaced before r. So the
                // data text "... 1, 2, 3 ...\r\nden Gleichstand" yields a CR LF pair between "..."
                // and "den". A backslash before any other character stays as written.
                for (int index = 0; index < values.Length; index++)
                    values[index] = values[index].Length == 0 ? null : values[index].Replace("\\n", "\n").Replace("\\r", "\r");
                // Uses the German field as the key and the whole row, including that German text,
                // as the value, so values[0] equals the key. A later line with the same German
                // text replaces the earlier row without error. The German field must not be empty:
                // it would have become null above, and a null dictionary key throws
                // ArgumentNullException.
                table[values[0]] = values;
            }
            // Returns rows that are read by column index, from 0 for German through 7 for Greek.
            return table;
        }

        /// <summary>
        /// The lookup of the text classes (W1101Text, W6400Text ...): the current language's entry
        /// of a key, German when that entry is missing, and the key itself for an unknown key.
        /// </summary>
        internal static string Pick(Dictionary<string, string[]> texts, string key)
        {
            // Receives the row for the key. It is read only after TryGetValue succeeded, because
            // the condition below returns first otherwise.
            string[] values;
            // Returns an empty string for a null key and returns an unknown key unchanged.
            // Pick(ExactProgramTexts, "Speichern") translates, while a German text found in no
            // table stays German on screen instead of becoming empty.
            if (key == null || !texts.TryGetValue(key, out values)) return key ?? "";
            // Reads languageIndex once into a local, so the range check and the array access below
            // use the same value even if the field changes between them. It is a column position,
            // so it matches the language in Codes only for tables whose rows follow that order, as
            // ExactProgramTexts does. A six-column Phrases row has a different order after index
            // 0.
            int index = languageIndex;
            // For key "Speichern" at index 3, the row has eight fields and field 3 is "Opslaan",
            // which is returned. At index 7, for a row whose Greek field was left empty in the
            // data, the field is null, IsNullOrEmpty holds, and values[0], the German text, comes
            // back. A negative index, or one at or past the row's length, also falls back to
            // column 0.
            return index >= 0 && index < values.Length && !String.IsNullOrEmpty(values[index]) ? values[index] : values[0];
        }

        /// <summary>Pick for an explicit language code; an unknown code reads German.</summary>
        internal static string PickFor(Dictionary<string, string[]> texts, string key, string languageCode)
        {
            // Receives the row for the key, filled only when the lookup below succeeds.
            string[] values;
            // Handles the key as Pick does: a null key gives "" and an unknown key is returned as
            // it is, before the language code is looked at.
            if (key == null || !texts.TryGetValue(key, out values)) return key ?? "";
            // Trims the code, lower-cases it invariantly, and treats a null code as "de". " EN "
            // becomes "en" and finds index 2, while "it" is not in Codes, so IndexOf gives -1. The
            // index does not read or change languageIndex, so one text can be fetched in another
            // language while the current language stays as it is.
            int index = Array.IndexOf(Codes, (languageCode ?? "de").Trim().ToLowerInvariant());
            // Chooses as Pick does: with index 2 and key "Abbrechen" the result is "Cancel". With
            // -1 the range check fails and values[0], the German text, is returned. With index 0
            // the German text is returned directly.
            return index >= 0 && index < values.Length && !String.IsNullOrEmpty(values[index]) ? values[index] : values[0];
        }

        /// <summary>
        /// The German text of any translation in one of the given tables (German keys map to
        /// themselves); other text comes back unchanged.
        /// </summary>
        internal static string ReverseLookup(Dictionary<string, string[]> texts, string text, int column)
        {
            // Returns null and empty text as given, so null stays null. This also keeps a null
            // text from matching the null that an empty data field left in a row.
            if (String.IsNullOrEmpty(text)) return text;
            // Scans rows one at a time and stops at the first match, so the cost grows with rows
            // times columns. When a text occurs in more than one row, the row met first in the
            // dictionary's enumeration wins. In ExactProgramTexts, "Name" is both the German key
            // of one row and the English text of the "Bezeichnung" row.
            foreach (KeyValuePair<string, string[]> row in texts)
            {
                // A negative column compares every field of the row, German included, which is
                // what lets a German key map to itself. A column of 0 or more checks only that
                // field. A column at or past the end of a row skips that row instead of throwing.
                if (column < 0)
                {
                    // Any field equal to the text, ignoring case, returns the row's German field,
                    // so "save" matches "Save" in the "Speichern" row and gives "Speichern". A
                    // null field never equals a non-empty text, so an empty translation does not
                    // match anything.
                    foreach (string value in row.Value)
                        if (String.Equals(value, text, StringComparison.OrdinalIgnoreCase)) return row.Value[0];
                }
                else if (column < row.Value.Length && String.Equals(row.Value[column], text, StringComparison.OrdinalIgnoreCase))
                    return row.Value[0];
            }
            // Returns the text unchanged when no row matched, for example a club name or a German
            // text missing from the table, so any string can be passed in.
            return text;
        }

        /// <summary>
        /// Weapon types, federations and the like are equal when they name the same German text,
        /// whatever language they are shown in; case and outer blanks do not count.
        /// </summary>
        public static bool Equivalent(string left, string right)
        {
            // Makes both sides non-null, trims them, and passes them through Canonical, then
            // compares the results ordinally ignoring case. Trimming happens before Canonical, so
            // " Kurzwaffe " is looked up as "Kurzwaffe". Case is ignored only in the final
            // comparison, after Canonical has returned.
            return String.Equals(Canonical((left ?? "").Trim()), Canonical((right ?? "").Trim()), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Distances in one spelling: German text, single blanks, and a number followed by "m" or
        /// "Meter" written as "25 m". "25m", "25 Meter" and "25 m" all give "25 m".
        /// </summary>
        public static string NormalizeDistanceText(string text)
        {
            // Returns "" for null, empty or whitespace-only input, so two blank distances
            // normalize to the same value.
            if (String.IsNullOrWhiteSpace(text)) return "";
            // Passes the trimmed text through Canonical first. Only its result has inner
            // whitespace runs collapsed to single blanks, with tabs and line breaks counting as
            // whitespace, so "50   m" with three blanks becomes "50 m" before the unit step.
            string value = Regex.Replace(Canonical(text.Trim()), @"\s+", " ");
            // Rewrites a digit followed, with or without blanks, by "meter" or "m" in any case to
            // that digit, one blank and a lower-case "m": "25m", "25 Meter" and "50 M" become "25
            // m", "25 m" and "50 m". The \b after the unit needs a word boundary, so "25mm" and
            // "10 meters" stay untouched, and "50 m – Gewehrstand" keeps its text after the unit.
            // Only the last digit is captured, so "1.5m" becomes "1.5 m". Only the Latin letters m
            // and meter match.
            return Regex.Replace(value, @"(\d)\s*(?:meter|m)\b", "$1 m", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Compares two distance texts after NormalizeDistanceText on both sides, ignoring case.
        /// "25m" and "25 Meter" are equivalent, and blank and null inputs both normalize to "" and
        /// so are equivalent to each other, but not to "25 m".
        /// </summary>
        public static bool DistancesEquivalent(string left, string right)
        {
            // Normalization handles spacing, units and the German form, and the case-insensitive
            // comparison covers what it leaves. So "Luftgewehr 10 m" and "luftgewehr 10m" compare
            // equal when Canonical returns both words unchanged.
            return String.Equals(NormalizeDistanceText(left), NormalizeDistanceText(right), StringComparison.OrdinalIgnoreCase);
        }

        // The main window, its header menu and hubs, the field labels, buttons, status texts and
        // common messages. Order: DE|RU|EN|NL|FR|ES|PT|EL.
        private const string ExactData = @"
Schießsport-Manager - Wettkampf|Менеджер стрелкового спорта - соревнование|Shooting Sports Manager - Competition|Schietsportmanager - wedstrijd|Gestionnaire de tir sportif - compétition|Gestor de tiro deportivo - competición|Gestor de tiro desportivo - competição|Διαχείριση σκοποβολής - αγώνας
Kopfbereich und Hauptmenü|Заголовок и главное меню|Header and main menu|Koptekst en hoofdmenu|En-tête et menu principal|Cabecera y menú principal|Cabeçalho e menu principal|Κεφαλίδα και κύριο μενού
Vereinslogo links|Логотип клуба слева|Club logo left|Verenigingslogo links|Logo du club à gauche|Logotipo del club a la izquierda|Logótipo do clube à esquerda|Λογότυπο συλλόγου αριστερά
Verbandslogo rechts|Логотип федерации справа|Federation logo right|Bondslogo rechts|Logo de la fédération à droite|Logotipo de la federación a la derecha|Logótipo da federação à direita|Λογότυπο ομοσπονδίας δεξιά
Neuer Wettkampf|Новое соревнование|New competition|Nieuwe wedstrijd|Nouvelle compétition|Nueva competición|Nova competição|Νέος αγώνας
Wettkampfdaten speichern|Сохранить данные соревнования|Save competition data|Wedstrijdgegevens opslaan|Enregistrer les données de la compétition|Guardar datos de la competición|Guardar dados da competição|Αποθήκευση δεδομένων αγώνα
Darstellung und Einstellungen|Вид и настройки|Display and settings|Weergave en instellingen|Affichage et paramètres|Visualización y ajustes|Apresentação e definições|Εμφάνιση και ρυθμίσεις
Sicherung prüfen und einlesen|Проверить и загрузить резервную копию|Check and restore backup|Reservekopie controleren en inlezen|Vérifier et restaurer la sauvegarde|Comprobar y restaurar copia de seguridad|Verificar e restaurar cópia de segurança|Έλεγχος και επαναφορά αντιγράφου
Excel-Meldevorlage erstellen|Создать шаблон заявки Excel|Create Excel entry template|Excel-inschrijfsjabloon maken|Créer le modèle d’inscription Excel|Crear plantilla de inscripción Excel|Criar modelo de inscrição Excel|Δημιουργία προτύπου δηλώσεων Excel
Excel-Meldung importieren|Импортировать заявку Excel|Import Excel entries|Excel-inschrijving importeren|Importer les inscriptions Excel|Importar inscripción Excel|Importar inscrição Excel|Εισαγωγή δηλώσεων Excel
Freie Disziplinen|Свободные дисциплины|Custom disciplines|Vrije disciplines|Disciplines libres|Disciplinas libres|Disciplinas livres|Ελεύθερα αγωνίσματα
Urkunden erstellen|Создать грамоты|Create certificates|Oorkonden maken|Créer des diplômes|Crear diplomas|Criar diplomas|Δημιουργία διπλωμάτων
Mitglieder und gemeldete Starts|Члены и заявленные старты|Members and registered starts|Leden en aangemelde starts|Membres et départs inscrits|Miembros y salidas inscritas|Membros e partidas inscritas|Μέλη και δηλωμένες συμμετοχές
Digitaler W-zu-W-Starterlistenaustausch|Цифровой обмен стартовыми списками W-W|Digital W-to-W starter list exchange|Digitale W-naar-W-uitwisseling van startlijsten|Échange numérique des listes de départ W-W|Intercambio digital de listas de salida W-W|Troca digital de listas de partida W-W|Ψηφιακή ανταλλαγή λιστών εκκίνησης W-W
Ergebniserfassung - W-03|Ввод результатов - W-03|Result entry - W-03|Resultaten invoeren - W-03|Saisie des résultats - W-03|Registro de resultados - W-03|Registo de resultados - W-03|Καταχώριση αποτελεσμάτων - W-03
Teilnehmer und Ergebnisse kontrollieren - W-04|Проверка участников и результатов - W-04|Check participants and results - W-04|Deelnemers en resultaten controleren - W-04|Contrôler participants et résultats - W-04|Comprobar participantes y resultados - W-04|Verificar participantes e resultados - W-04|Έλεγχος συμμετεχόντων και αποτελεσμάτων - W-04
Vorläufige Rangliste - W-05|Предварительный протокол - W-05|Provisional ranking - W-05|Voorlopige ranglijst - W-05|Classement provisoire - W-05|Clasificación provisional - W-05|Classificação provisória - W-05|Προσωρινή κατάταξη - W-05
Leistungszentrum und Mitgliedervergleich|Центр результатов и сравнение членов|Performance centre and member comparison|Prestatiecentrum en ledenvergelijking|Centre de performance et comparaison des membres|Centro de rendimiento y comparación de miembros|Centro de desempenho e comparação de membros|Κέντρο επιδόσεων και σύγκριση μελών
Verbände, Organisationen und Mitgliedschaften|Федерации, организации и членства|Federations, organisations and memberships|Bonden, organisaties en lidmaatschappen|Fédérations, organisations et adhésions|Federaciones, organizaciones y afiliaciones|Federações, organizações e filiações|Ομοσπονδίες, οργανισμοί και συμμετοχές
Verbands- und Disziplinkatalog anzeigen|Показать каталог федераций и дисциплин|Show federation and discipline catalogue|Bonds- en disciplinecatalogus tonen|Afficher le catalogue des fédérations et disciplines|Mostrar catálogo de federaciones y disciplinas|Mostrar catálogo de federações e disciplinas|Εμφάνιση καταλόγου ομοσπονδιών και αγωνισμάτων
Katalogergänzung importieren und prüfen|Импортировать и проверить дополнение каталога|Import and check catalogue supplement|Catalogusaanvulling importeren en controleren|Importer et vérifier un complément de catalogue|Importar y comprobar complemento de catálogo|Importar e verificar complemento do catálogo|Εισαγωγή και έλεγχος συμπληρώματος καταλόγου
Katalogdaten prüfen|Проверить данные каталога|Check catalogue data|Catalogusgegevens controleren|Vérifier les données du catalogue|Comprobar datos del catálogo|Verificar dados do catálogo|Έλεγχος δεδομένων καταλόγου
Freie Disziplinen austauschen|Обмен свободными дисциплинами|Exchange custom disciplines|Vrije disciplines uitwisselen|Échanger des disciplines libres|Intercambiar disciplinas libres|Trocar disciplinas livres|Ανταλλαγή ελεύθερων αγωνισμάτων
M-Daten importieren (.smx)|Импорт данных M (.smx)|Import M data (.smx)|M-gegevens importeren (.smx)|Importer les données M (.smx)|Importar datos M (.smx)|Importar dados M (.smx)|Εισαγωγή δεδομένων M (.smx)
Importierte M-Daten anzeigen|Показать импортированные данные M|Show imported M data|Geïmporteerde M-gegevens tonen|Afficher les données M importées|Mostrar datos M importados|Mostrar dados M importados|Εμφάνιση εισαγμένων δεδομένων M
Daten als CSV exportieren|Экспорт данных в CSV|Export data as CSV|Gegevens als CSV exporteren|Exporter les données en CSV|Exportar datos como CSV|Exportar dados como CSV|Εξαγωγή δεδομένων σε CSV
Wettkampf vor Abschluss prüfen|Проверить соревнование перед завершением|Check competition before closing|Wedstrijd vóór afsluiten controleren|Vérifier la compétition avant la clôture|Comprobar la competición antes del cierre|Verificar a competição antes do encerramento|Έλεγχος αγώνα πριν την ολοκλήρωση
Wettkampf abschließen|Завершить соревнование|Complete competition|Wedstrijd afsluiten|Clôturer la compétition|Cerrar la competición|Encerrar a competição|Ολοκλήρωση αγώνα
Sicherung erstellen|Создать резервную копию|Create backup|Reservekopie maken|Créer une sauvegarde|Crear copia de seguridad|Criar cópia de segurança|Δημιουργία αντιγράφου ασφαλείας
Darstellung, Sprache und Bedienung|Вид, язык и управление|Display, language and operation|Weergave, taal en bediening|Affichage, langue et utilisation|Visualización, idioma y manejo|Apresentação, idioma e utilização|Εμφάνιση, γλώσσα και χειρισμός
Daten, Sicherung und Austausch|Данные, резервное копирование и обмен|Data, backup and exchange|Gegevens, reservekopie en uitwisseling|Données, sauvegarde et échange|Datos, copia de seguridad e intercambio|Dados, cópia de segurança e troca|Δεδομένα, αντίγραφα και ανταλλαγή
Vereine, Logos und Kommunikation|Клубы, логотипы и связь|Clubs, logos and communication|Verenigingen, logo's en communicatie|Clubs, logos et communication|Clubes, logotipos y comunicación|Clubes, logótipos e comunicação|Σύλλογοι, λογότυπα και επικοινωνία
System, Lizenz und Wartung|Система, лицензия и обслуживание|System, licence and maintenance|Systeem, licentie en onderhoud|Système, licence et maintenance|Sistema, licencia y mantenimiento|Sistema, licença e manutenção|Σύστημα, άδεια και συντήρηση
Rangliste drucken oder als PDF ausgeben|Печать протокола или вывод в PDF|Print ranking or save as PDF|Ranglijst afdrukken of als PDF opslaan|Imprimer le classement ou l’enregistrer en PDF|Imprimir la clasificación o guardarla como PDF|Imprimir a classificação ou guardar como PDF|Εκτύπωση κατάταξης ή αποθήκευση ως PDF
Wappen-Info|О гербе|Crest info|Wapeninfo|Infos sur le blason|Información del escudo|Informação do brasão|Πληροφορίες εμβλήματος
Hilfe und Dokumentation|Справка и документация|Help and documentation|Help en documentatie|Aide et documentation|Ayuda y documentación|Ajuda e documentação|Βοήθεια και τεκμηρίωση
Feldkennungen und Feldhilfe|Идентификаторы полей и справка по полям|Field identifiers and field help|Veldcodes en veldhulp|Identifiants et aide des champs|Identificadores y ayuda de campos|Identificadores e ajuda dos campos|Κωδικοί και βοήθεια πεδίων
Nach Updates suchen|Проверить обновления|Check for updates|Naar updates zoeken|Rechercher des mises à jour|Buscar actualizaciones|Procurar atualizações|Έλεγχος ενημερώσεων
Qualitätsprüfung und Prüfbericht|Проверка качества и отчёт|Quality check and report|Kwaliteitscontrole en controlerapport|Contrôle qualité et rapport|Control de calidad e informe|Controlo de qualidade e relatório|Έλεγχος ποιότητας και αναφορά
Info und Programmstand|Информация и версия программы|Info and program version|Info en programmaversie|Infos et version du programme|Información y versión del programa|Informação e versão do programa|Πληροφορίες και έκδοση προγράμματος
In eigener Sache|От разработчика|A word from the developer|In eigen zaak|Mot du développeur|Nota del desarrollador|Nota do programador|Από τον προγραμματιστή
Rechtliches und Copyright|Правовая информация и авторское право|Legal notice and copyright|Juridisch en copyright|Mentions légales et droits d’auteur|Aviso legal y derechos de autor|Aviso legal e direitos de autor|Νομικά και πνευματικά δικαιώματα
Laufzeit und Freischaltung|Срок действия и активация|Term and activation|Looptijd en activering|Durée et activation|Vigencia y activación|Vigência e ativação|Διάρκεια και ενεργοποίηση
← Zurück|← Назад|← Back|← Terug|← Retour|← Volver|← Voltar|← Πίσω
Zurück|Назад|Back|Terug|Retour|Volver|Voltar|Πίσω
Zurück zum vorherigen Menü|Назад в предыдущее меню|Back to the previous menu|Terug naar het vorige menu|Retour au menu précédent|Volver al menú anterior|Voltar ao menu anterior|Πίσω στο προηγούμενο μενού
Mitglieder, Starts und Meldungen|Члены, старты и заявки|Members, starts and entries|Leden, starts en inschrijvingen|Membres, départs et inscriptions|Miembros, salidas e inscripciones|Membros, partidas e inscrições|Μέλη, συμμετοχές και δηλώσεις
Ergebnisse und Auswertungen|Результаты и анализ|Results and evaluations|Resultaten en analyses|Résultats et analyses|Resultados y evaluaciones|Resultados e avaliações|Αποτελέσματα και αξιολογήσεις
M-Daten, Import und Export|Данные M, импорт и экспорт|M data, import and export|M-gegevens, import en export|Données M, import et export|Datos M, importación y exportación|Dados M, importação e exportação|Δεδομένα M, εισαγωγή και εξαγωγή
Druck, PDF, CSV und Urkunden|Печать, PDF, CSV и грамоты|Print, PDF, CSV and certificates|Afdrukken, PDF, CSV en oorkonden|Impression, PDF, CSV et diplômes|Impresión, PDF, CSV y diplomas|Impressão, PDF, CSV e diplomas|Εκτύπωση, PDF, CSV και διπλώματα
Wettkampf abschließen und sichern|Завершить и сохранить соревнование|Complete and back up competition|Wedstrijd afsluiten en beveiligen|Clôturer et sauvegarder la compétition|Cerrar y asegurar la competición|Encerrar e guardar a competição|Ολοκλήρωση και ασφάλιση αγώνα
Einladungen und Vereinskommunikation|Приглашения и связь с клубами|Invitations and club communication|Uitnodigingen en verenigingscommunicatie|Invitations et communication avec les clubs|Invitaciones y comunicación con clubes|Convites e comunicação com clubes|Προσκλήσεις και επικοινωνία συλλόγων
Katalogzentrum|Центр каталогов|Catalogue centre|Cataloguscentrum|Centre de catalogues|Centro de catálogos|Centro de catálogos|Κέντρο καταλόγων
Einstellungen und Verwaltung|Настройки и управление|Settings and administration|Instellingen en beheer|Paramètres et administration|Ajustes y administración|Definições e administração|Ρυθμίσεις και διαχείριση
Verwaltung|Управление|Administration|Beheer|Administration|Administración|Administração|Διαχείριση
Menü und Online-Updates|Меню и онлайн-обновления|Menu and online updates|Menu en online-updates|Menu et mises à jour en ligne|Menú y actualizaciones en línea|Menu e atualizações online|Μενού και ενημερώσεις μέσω διαδικτύου
Bereiche im Menü|Разделы в меню|Areas in the menu|Onderdelen in het menu|Zones du menu|Áreas del menú|Áreas do menu|Περιοχές στο μενού
Online-Updates|Онлайн-обновления|Online updates|Online-updates|Mises à jour en ligne|Actualizaciones en línea|Atualizações online|Ενημερώσεις μέσω διαδικτύου
Beim Start einmal täglich automatisch nach Updates suchen|При запуске автоматически искать обновления раз в день|Check for updates automatically once a day at start-up|Bij het starten eenmaal per dag automatisch naar updates zoeken|Rechercher automatiquement les mises à jour une fois par jour au démarrage|Buscar actualizaciones automáticamente una vez al día al iniciar|Procurar atualizações automaticamente uma vez por dia ao iniciar|Αυτόματος έλεγχος για ενημερώσεις μία φορά την ημέρα κατά την εκκίνηση
Vereinsverzeichnis und Logos|Справочник клубов и логотипы|Club directory and logos|Verenigingsregister en logo's|Annuaire des clubs et logos|Directorio de clubes y logotipos|Diretório de clubes e logótipos|Κατάλογος συλλόγων και λογότυπα
E-Mail- und SMTP-Einstellungen|Настройки e-mail и SMTP|E-mail and SMTP settings|E-mail- en SMTP-instellingen|Paramètres e-mail et SMTP|Ajustes de correo y SMTP|Definições de e-mail e SMTP|Ρυθμίσεις e-mail και SMTP
W-System, Wartung und Nachweise|Система W, обслуживание и подтверждения|W system, maintenance and records|W-systeem, onderhoud en bewijzen|Système W, maintenance et justificatifs|Sistema W, mantenimiento y comprobantes|Sistema W, manutenção e comprovativos|Σύστημα W, συντήρηση και αποδεικτικά
Erweiterungsmodule und Funktionsschalter|Модули расширения и переключатели функций|Extension modules and feature switches|Uitbreidingsmodules en functieschakelaars|Modules d’extension et commutateurs de fonctions|Módulos de ampliación e interruptores de funciones|Módulos de extensão e interruptores de funções|Πρόσθετες μονάδες και διακόπτες λειτουργιών
Zweifachansicht - nur bei aktiviertem Funktionsschalter|Двойной вид - только при включённом переключателе|Dual view - only with the feature switch on|Dubbele weergave - alleen met ingeschakelde functieschakelaar|Double affichage - uniquement si la fonction est activée|Vista doble - solo con el interruptor activado|Vista dupla - apenas com o interruptor ativado|Διπλή προβολή - μόνο με ενεργό διακόπτη
Programm- und Datenverwaltung - kritischer Bereich|Управление программой и данными - критическая область|Program and data management - critical area|Programma- en gegevensbeheer - kritiek gebied|Gestion du programme et des données - zone critique|Gestión del programa y de datos - área crítica|Gestão do programa e dos dados - área crítica|Διαχείριση προγράμματος και δεδομένων - κρίσιμη περιοχή
Leistungsentwicklung|Динамика результатов|Performance development|Prestatieontwikkeling|Évolution des performances|Evolución del rendimiento|Evolução do desempenho|Εξέλιξη επιδόσεων
Wettkämpfe außerhalb|Внешние соревнования|External competitions|Externe wedstrijden|Compétitions externes|Competiciones externas|Competições externas|Εξωτερικοί αγώνες
Druck, PDF und CSV|Печать, PDF и CSV|Print, PDF and CSV|Afdrukken, PDF en CSV|Impression, PDF et CSV|Impresión, PDF y CSV|Impressão, PDF e CSV|Εκτύπωση, PDF και CSV
Gespeicherte Wettkämpfe verwalten|Управление сохранёнными соревнованиями|Manage saved competitions|Opgeslagen wedstrijden beheren|Gérer les compétitions enregistrées|Gestionar competiciones guardadas|Gerir competições guardadas|Διαχείριση αποθηκευμένων αγώνων
Ausgewählten Wettkampf endgültig löschen|Окончательно удалить выбранное соревнование|Permanently delete the selected competition|Geselecteerde wedstrijd definitief verwijderen|Supprimer définitivement la compétition choisie|Eliminar definitivamente la competición seleccionada|Eliminar definitivamente a competição selecionada|Οριστική διαγραφή του επιλεγμένου αγώνα
Wettkampf endgültig löschen|Окончательно удалить соревнование|Permanently delete competition|Wedstrijd definitief verwijderen|Supprimer définitivement la compétition|Eliminar definitivamente la competición|Eliminar definitivamente a competição|Οριστική διαγραφή αγώνα
Wettkampf öffnen und Grunddaten erfassen|Открыть соревнование и ввести основные данные|Open competition and enter basic data|Wedstrijd openen en basisgegevens invoeren|Ouvrir la compétition et saisir les données de base|Abrir la competición e introducir datos básicos|Abrir a competição e registar os dados básicos|Άνοιγμα αγώνα και βασικά στοιχεία
Verwalten ...|Управление ...|Manage ...|Beheren ...|Gérer ...|Gestionar ...|Gerir ...|Διαχείριση ...
Gespeicherter Wettkampf|Сохранённое соревнование|Saved competition|Opgeslagen wedstrijd|Compétition enregistrée|Competición guardada|Competição guardada|Αποθηκευμένος αγώνας
Wettkampf löschen|Удалить соревнование|Delete competition|Wedstrijd verwijderen|Supprimer la compétition|Eliminar competición|Eliminar competição|Διαγραφή αγώνα
Bezeichnung|Название|Name|Naam|Désignation|Denominación|Designação|Ονομασία
Datum|Дата|Date|Datum|Date|Fecha|Data|Ημερομηνία
Gastgeber|Организатор|Host|Gastheer|Organisateur|Anfitrión|Anfitrião|Διοργανωτής
Gastvereine|Клубы-гости|Guest clubs|Gastverenigingen|Clubs invités|Clubes invitados|Clubes convidados|Φιλοξενούμενοι σύλλογοι
Vereine ...|Клубы ...|Clubs ...|Verenigingen ...|Clubs ...|Clubes ...|Clubes ...|Σύλλογοι ...
Vereinsheim|Свой тир|Home range|Eigen accommodatie|Stand du club|Sede del club|Sede do clube|Έδρα συλλόγου
Auswärts|На выезде|Away|Uit|À l’extérieur|Fuera|Fora|Εκτός έδρας
Austragungsart|Форма проведения|Venue type|Wedstrijdvorm|Type de lieu|Modalidad|Modalidade|Τρόπος διεξαγωγής
Schießstand / Ort|Тир / место|Range / venue|Schietbaan / plaats|Stand de tir / lieu|Galería de tiro / lugar|Carreira de tiro / local|Σκοπευτήριο / τόπος
Wettkampfleitung|Руководство соревнования|Competition director|Wedstrijdleiding|Direction de la compétition|Dirección de la competición|Direção da competição|Διεύθυνση αγώνα
Ablauf: gespeicherten Wettkampf öffnen oder neuen Wettkampf anlegen, danach Bezeichnung, Datum, Vereine, Austragungsart, Ort und Wettkampfleitung prüfen.|Порядок: откройте сохранённое соревнование или создайте новое, затем проверьте название, дату, клубы, форму проведения, место и руководство.|Procedure: open a saved competition or create a new one, then check name, date, clubs, venue type, venue and competition director.|Werkwijze: opgeslagen wedstrijd openen of nieuwe wedstrijd aanmaken, daarna naam, datum, verenigingen, wedstrijdvorm, plaats en wedstrijdleiding controleren.|Procédure : ouvrir une compétition enregistrée ou en créer une nouvelle, puis vérifier désignation, date, clubs, type de lieu, lieu et direction.|Procedimiento: abrir una competición guardada o crear una nueva y después comprobar denominación, fecha, clubes, modalidad, lugar y dirección.|Procedimento: abrir uma competição guardada ou criar uma nova e depois verificar designação, data, clubes, modalidade, local e direção.|Διαδικασία: ανοίξτε αποθηκευμένο αγώνα ή δημιουργήστε νέο και ελέγξτε ονομασία, ημερομηνία, συλλόγους, τρόπο διεξαγωγής, τόπο και διεύθυνση.
Veranstaltungsart, Verband, Disziplin und Wertung|Тип мероприятия, федерация, дисциплина и зачёт|Event type, federation, discipline and scoring|Soort evenement, bond, discipline en klassement|Type d’épreuve, fédération, discipline et classement|Tipo de evento, federación, disciplina y puntuación|Tipo de evento, federação, disciplina e pontuação|Είδος εκδήλωσης, ομοσπονδία, αγώνισμα και βαθμολόγηση
Verband|Федерация|Federation|Bond|Fédération|Federación|Federação|Ομοσπονδία
Training|Тренировка|Training|Training|Entraînement|Entrenamiento|Treino|Προπόνηση
Wettkampf|Соревнование|Competition|Wedstrijd|Compétition|Competición|Competição|Αγώνας
Vergleichsschießen|Товарищеская стрельба|Friendly match|Vergelijkingsschieten|Tir de comparaison|Tirada comparativa|Tiro comparativo|Φιλικός αγώνας
Meisterschaft|Чемпионат|Championship|Kampioenschap|Championnat|Campeonato|Campeonato|Πρωτάθλημα
Meisterschaft/Turnier|Чемпионат/турнир|Championship/tournament|Kampioenschap/toernooi|Championnat/tournoi|Campeonato/torneo|Campeonato/torneio|Πρωτάθλημα/τουρνουά
Veranstaltungsart|Тип мероприятия|Event type|Soort evenement|Type d’épreuve|Tipo de evento|Tipo de evento|Είδος εκδήλωσης
Kreismeisterschaft|Чемпионат района|District championship|Districtskampioenschap|Championnat départemental|Campeonato comarcal|Campeonato distrital|Περιφερειακό πρωτάθλημα
Landesmeisterschaft|Чемпионат земли|State championship|Provinciaal kampioenschap|Championnat régional|Campeonato regional|Campeonato regional|Πρωτάθλημα κρατιδίου
Deutsche Meisterschaft|Чемпионат Германии|German championship|Duits kampioenschap|Championnat d’Allemagne|Campeonato de Alemania|Campeonato alemão|Πρωτάθλημα Γερμανίας
Europameisterschaft|Чемпионат Европы|European championship|Europees kampioenschap|Championnat d’Europe|Campeonato de Europa|Campeonato da Europa|Πανευρωπαϊκό πρωτάθλημα
Weltmeisterschaft|Чемпионат мира|World championship|Wereldkampioenschap|Championnat du monde|Campeonato del mundo|Campeonato do mundo|Παγκόσμιο πρωτάθλημα
Waffenart|Вид оружия|Weapon type|Wapensoort|Type d’arme|Tipo de arma|Tipo de arma|Τύπος όπλου
Disziplin|Дисциплина|Discipline|Discipline|Discipline|Disciplina|Disciplina|Αγώνισμα
Entfernung|Дистанция|Distance|Afstand|Distance|Distancia|Distância|Απόσταση
Serien|Серии|Series|Series|Séries|Series|Séries|Σειρές
Schüsse je Serie|Выстрелов в серии|Shots per series|Schoten per serie|Tirs par série|Disparos por serie|Tiros por série|Βολές ανά σειρά
Max. Ringwert je Schuss|Макс. очков за выстрел|Max. score per shot|Max. ringwaarde per schot|Valeur max. par tir|Valor máx. por disparo|Valor máx. por tiro|Μέγ. βαθμός ανά βολή
Wertung|Зачёт|Scoring|Klassement|Classement|Puntuación|Pontuação|Βαθμολόγηση
Details anzeigen|Показать подробности|Show details|Details tonen|Afficher les détails|Mostrar detalles|Mostrar detalhes|Εμφάνιση λεπτομερειών
Disziplinprofil|Профиль дисциплины|Discipline profile|Disciplineprofiel|Profil de la discipline|Perfil de la disciplina|Perfil da disciplina|Προφίλ αγωνίσματος
Profilwerte werden automatisch übernommen und bleiben für abweichende Ausschreibungen editierbar.|Значения профиля подставляются автоматически и остаются изменяемыми для иных положений.|Profile values are applied automatically and stay editable for differing invitations.|Profielwaarden worden automatisch overgenomen en blijven bewerkbaar voor afwijkende uitschrijvingen.|Les valeurs du profil sont reprises automatiquement et restent modifiables pour des règlements différents.|Los valores del perfil se aplican automáticamente y siguen siendo editables para convocatorias distintas.|Os valores do perfil são aplicados automaticamente e continuam editáveis para regulamentos diferentes.|Οι τιμές προφίλ εφαρμόζονται αυτόματα και παραμένουν επεξεργάσιμες για διαφορετικές προκηρύξεις.
vollständige Disziplininformationen|полная информация о дисциплине|complete discipline information|volledige disciplinegegevens|informations complètes sur la discipline|información completa de la disciplina|informação completa da disciplina|πλήρεις πληροφορίες αγωνίσματος
Schütze, Wertung/Mannschaft und Ergebnis eingeben|Ввод стрелка, зачёта/команды и результата|Enter shooter, class/team and result|Schutter, klasse/team en resultaat invoeren|Saisir tireur, classement/équipe et résultat|Introducir tirador, clase/equipo y resultado|Registar atirador, classe/equipa e resultado|Καταχώριση σκοπευτή, κατηγορίας/ομάδας και αποτελέσματος
Eingabetabelle|Таблица ввода|Entry table|Invoertabel|Tableau de saisie|Tabla de entrada|Tabela de registo|Πίνακας καταχώρισης
Startnummer|Стартовый номер|Start number|Startnummer|Numéro de départ|Dorsal|Número de partida|Αριθμός εκκίνησης
Vorname|Имя|First name|Voornaam|Prénom|Nombre|Nome próprio|Όνομα
Nachname|Фамилия|Last name|Achternaam|Nom de famille|Apellido|Apelido|Επώνυμο
Verein|Клуб|Club|Vereniging|Club|Club|Clube|Σύλλογος
Ringe je Serie|Очки по сериям|Score per series|Ringen per serie|Points par série|Puntos por serie|Pontos por série|Βαθμοί ανά σειρά
Berechnet|Рассчитано|Calculated|Berekend|Calculé|Calculado|Calculado|Υπολογισμένο
Korrektur|Коррекция|Correction|Correctie|Correction|Corrección|Correção|Διόρθωση
Grund|Причина|Reason|Reden|Motif|Motivo|Motivo|Αιτία
berechnete Gesamtringzahl|рассчитанная сумма очков|calculated total|berekend totaal|total calculé|total calculado|total calculado|υπολογισμένο σύνολο
Korrektur aktiv|Коррекция включена|Correction active|Correctie actief|Correction active|Corrección activa|Correção ativa|Διόρθωση ενεργή
korrigierte Gesamtringzahl|исправленная сумма очков|corrected total|gecorrigeerd totaal|total corrigé|total corregido|total corrigido|διορθωμένο σύνολο
Korrekturgrund|Причина коррекции|Reason for correction|Reden van correctie|Motif de la correction|Motivo de la corrección|Motivo da correção|Αιτία διόρθωσης
Gesamtringzahl|Сумма очков|Total score|Totaal aantal ringen|Total des points|Puntuación total|Pontuação total|Συνολικοί βαθμοί
Automatisch aus den eingegebenen Serienwerten berechnete Gesamtringzahl.|Сумма очков, автоматически рассчитанная по введённым сериям.|Total calculated automatically from the series values entered.|Totaal automatisch berekend uit de ingevoerde seriewaarden.|Total calculé automatiquement à partir des valeurs de séries saisies.|Total calculado automáticamente a partir de las series introducidas.|Total calculado automaticamente a partir das séries registadas.|Σύνολο που υπολογίζεται αυτόματα από τις τιμές σειρών.
Nur nach einer erneuten Auszählung aktivieren. Serienwerte bleiben unverändert; Korrekturwert, Grund und Zeitpunkt werden separat gespeichert.|Включайте только после повторного подсчёта. Значения серий не меняются; значение, причина и время коррекции сохраняются отдельно.|Only activate after a recount. Series values stay unchanged; correction value, reason and time are stored separately.|Alleen na een hertelling activeren. Seriewaarden blijven ongewijzigd; correctiewaarde, reden en tijdstip worden apart opgeslagen.|N’activer qu’après un nouveau décompte. Les séries restent inchangées ; valeur, motif et heure de la correction sont enregistrés à part.|Activar solo tras un nuevo recuento. Las series no cambian; valor, motivo y hora de la corrección se guardan aparte.|Ativar apenas após uma nova contagem. As séries mantêm-se; valor, motivo e hora da correção são guardados à parte.|Ενεργοποιήστε μόνο μετά από επανακαταμέτρηση. Οι σειρές δεν αλλάζουν· τιμή, αιτία και χρόνος διόρθωσης αποθηκεύονται χωριστά.
Pflichtangabe bei einer manuellen Korrektur, z. B. 'erneut ausgezählt'.|Обязательно при ручной коррекции, напр. «пересчитано».|Required for a manual correction, e.g. 'recounted'.|Verplicht bij een handmatige correctie, bijv. 'opnieuw geteld'.|Obligatoire pour une correction manuelle, p. ex. « recompté ».|Obligatorio en una corrección manual, p. ej. 'recontado'.|Obrigatório numa correção manual, p. ex. 'recontado'.|Υποχρεωτικό σε χειροκίνητη διόρθωση, π.χ. «επανακαταμετρήθηκε».
erfasst|записано|recorded|vastgelegd|saisi|registrado|registado|καταγράφηκε
Priorität|Приоритет|Priority|Prioriteit|Priorité|Prioridad|Prioridade|Προτεραιότητα
Trefferlage in Millimeter|Положение попадания в мм|Hit position in millimetres|Trefferligging in millimeter|Position de l’impact en millimètres|Posición del impacto en milímetros|Posição do impacto em milímetros|Θέση βολής σε χιλιοστά
Trefferlage erfasst|Положение попадания записано|Hit position recorded|Trefferligging vastgelegd|Position de l’impact saisie|Posición del impacto registrada|Posição do impacto registada|Θέση βολής καταγράφηκε
manuelle Priorität|ручной приоритет|manual priority|handmatige prioriteit|priorité manuelle|prioridad manual|prioridade manual|χειροκίνητη προτεραιότητα
Trefferlage / Entscheidung|Положение попадания / решение|Hit position / decision|Trefferligging / beslissing|Position de l’impact / décision|Posición del impacto / decisión|Posição do impacto / decisão|Θέση βολής / απόφαση
Aktivieren, wenn die Trefferlage tatsächlich gemessen wurde. Dadurch ist auch 0,00 mm als gültiger Bestwert möglich.|Включайте, если положение попадания действительно измерено. Тогда и 0,00 мм считается допустимым лучшим значением.|Activate when the hit position was actually measured. This also allows 0.00 mm as a valid best value.|Activeren als de trefferligging werkelijk is gemeten. Dan is ook 0,00 mm een geldige beste waarde.|Activer si la position de l’impact a réellement été mesurée. 0,00 mm devient alors aussi une meilleure valeur valable.|Activar si la posición del impacto se midió realmente. Así 0,00 mm también es un mejor valor válido.|Ativar se a posição do impacto foi realmente medida. Assim 0,00 mm também é um melhor valor válido.|Ενεργοποιήστε όταν η θέση βολής μετρήθηκε πράγματι. Έτσι και το 0,00 mm είναι έγκυρη καλύτερη τιμή.
Nur bei weiterhin identischem Gleichstand verwenden: 1 ist besser als 2. 0 bedeutet keine manuelle Entscheidung.|Используйте только при сохраняющемся равенстве: 1 лучше 2. 0 — без ручного решения.|Use only if the tie remains identical: 1 beats 2. 0 means no manual decision.|Alleen gebruiken bij een blijvend identiek gelijkspel: 1 is beter dan 2. 0 betekent geen handmatige beslissing.|À utiliser seulement si l’égalité persiste : 1 est meilleur que 2. 0 signifie aucune décision manuelle.|Usar solo si el empate sigue idéntico: 1 es mejor que 2. 0 significa sin decisión manual.|Usar apenas se o empate se mantiver: 1 é melhor do que 2. 0 significa sem decisão manual.|Χρησιμοποιήστε μόνο αν η ισοβαθμία παραμένει: το 1 είναι καλύτερο από το 2. Το 0 σημαίνει καμία χειροκίνητη απόφαση.
Kleinerer mm-Wert ist besser. Bei identischen Werten kann die Priorität 1, 2, 3 ...\r\nden Gleichstand auflösen.|Меньшее значение в мм лучше. При одинаковых значениях приоритет 1, 2, 3 ...\r\nразрешает равенство.|A smaller mm value is better. With identical values the priority 1, 2, 3 ...\r\ncan break the tie.|Een kleinere mm-waarde is beter. Bij gelijke waarden kan de prioriteit 1, 2, 3 ...\r\nhet gelijkspel beslissen.|Une valeur en mm plus petite est meilleure. À valeurs égales, la priorité 1, 2, 3 ...\r\npeut départager.|Un valor en mm menor es mejor. Con valores idénticos, la prioridad 1, 2, 3 ...\r\npuede deshacer el empate.|Um valor em mm menor é melhor. Com valores iguais, a prioridade 1, 2, 3 ...\r\npode desfazer o empate.|Μικρότερη τιμή σε mm είναι καλύτερη. Με ίδιες τιμές η προτεραιότητα 1, 2, 3 ...\r\nλύνει την ισοβαθμία.
Bemerkung|Примечание|Note|Opmerking|Remarque|Observación|Observação|Παρατήρηση
Schütze und Ergebnis hinzufügen|Добавить стрелка и результат|Add shooter and result|Schutter en resultaat toevoegen|Ajouter tireur et résultat|Añadir tirador y resultado|Adicionar atirador e resultado|Προσθήκη σκοπευτή και αποτελέσματος
Ausgewählten Eintrag speichern|Сохранить выбранную запись|Save selected entry|Geselecteerde invoer opslaan|Enregistrer l’entrée choisie|Guardar la entrada seleccionada|Guardar a entrada selecionada|Αποθήκευση επιλεγμένης εγγραφής
Ausgewählten Eintrag löschen|Удалить выбранную запись|Delete selected entry|Geselecteerde invoer verwijderen|Supprimer l’entrée choisie|Eliminar la entrada seleccionada|Eliminar a entrada selecionada|Διαγραφή επιλεγμένης εγγραφής
Eingabefelder leeren|Очистить поля ввода|Clear input fields|Invoervelden leegmaken|Vider les champs|Vaciar los campos|Limpar os campos|Εκκαθάριση πεδίων
Wertung und Mannschaft festlegen|Задать зачёт и команду|Set class and team|Klasse en team vastleggen|Définir classement et équipe|Definir clase y equipo|Definir classe e equipa|Ορισμός κατηγορίας και ομάδας
Teilnehmer und Ringe je Serie|Участники и очки по сериям|Participants and score per series|Deelnemers en ringen per serie|Participants et points par série|Participantes y puntos por serie|Participantes e pontos por série|Συμμετέχοντες και βαθμοί ανά σειρά
Zeile auswählen, um den Eintrag oben in W-03 zu bearbeiten. Nicht übernommene W-03-Eingaben werden vor dem Wechsel geschützt.|Выберите строку, чтобы изменить запись в W-03. Несохранённые данные W-03 защищаются перед переключением.|Select a row to edit the entry above in W-03. Unapplied W-03 input is protected before switching.|Selecteer een regel om de invoer boven in W-03 te bewerken. Niet overgenomen W-03-invoer wordt vóór het wisselen beschermd.|Sélectionnez une ligne pour modifier l’entrée dans W-03. Les saisies W-03 non reprises sont protégées avant le changement.|Seleccione una fila para editar la entrada en W-03. Los datos de W-03 no aplicados se protegen antes del cambio.|Selecione uma linha para editar a entrada em W-03. Os dados de W-03 não aplicados são protegidos antes da mudança.|Επιλέξτε γραμμή για επεξεργασία στο W-03. Μη εφαρμοσμένες καταχωρίσεις W-03 προστατεύονται πριν την αλλαγή.
Startnr.|Старт. №|Start no.|Startnr.|N° départ|Dorsal|N.º partida|Αρ. εκκ.
Schütze|Стрелок|Shooter|Schutter|Tireur|Tirador|Atirador|Σκοπευτής
Wertungsklasse|Зачётный класс|Class|Wedstrijdklasse|Catégorie|Clase|Classe|Κατηγορία
Gesamt|Итого|Total|Totaal|Total|Total|Total|Σύνολο
Trefferlage mm|Попадание, мм|Hit position mm|Trefferligging mm|Impact mm|Impacto mm|Impacto mm|Θέση βολής mm
Rangliste – höchste Ringzahl zuerst|Протокол – сначала наибольшая сумма|Ranking – highest score first|Ranglijst – hoogste score eerst|Classement – meilleur total en premier|Clasificación – mayor puntuación primero|Classificação – maior pontuação primeiro|Κατάταξη – πρώτα η υψηλότερη βαθμολογία
Platz|Место|Place|Plaats|Place|Puesto|Lugar|Θέση
Ringe|Очки|Score|Ringen|Points|Puntos|Pontos|Βαθμοί
Gleichstand / Entscheidung|Равенство / решение|Tie / decision|Gelijkspel / beslissing|Égalité / décision|Empate / decisión|Empate / decisão|Ισοβαθμία / απόφαση
Ungespeicherte Änderungen|Несохранённые изменения|Unsaved changes|Niet-opgeslagen wijzigingen|Modifications non enregistrées|Cambios sin guardar|Alterações não guardadas|Μη αποθηκευμένες αλλαγές
Ungespeicherte Teilnehmerangaben|Несохранённые данные участника|Unsaved participant data|Niet-opgeslagen deelnemersgegevens|Données de participant non enregistrées|Datos del participante sin guardar|Dados do participante não guardados|Μη αποθηκευμένα στοιχεία συμμετέχοντα
Ergebnisliste Schießsport-Manager|Протокол результатов|Result list Shooting Sports Manager|Uitslagenlijst Schietsportmanager|Liste des résultats|Lista de resultados|Lista de resultados|Κατάλογος αποτελεσμάτων
© 2026 Fenridor - Software – Urheber und Rechteinhaber. Alle Rechte vorbehalten.|© 2026 Fenridor - Software – автор и правообладатель. Все права защищены.|© 2026 Fenridor - Software – author and rights holder. All rights reserved.|© 2026 Fenridor - Software – auteur en rechthebbende. Alle rechten voorbehouden.|© 2026 Fenridor - Software – auteur et titulaire des droits. Tous droits réservés.|© 2026 Fenridor - Software – autor y titular de los derechos. Todos los derechos reservados.|© 2026 Fenridor - Software – autor e titular dos direitos. Todos os direitos reservados.|© 2026 Fenridor - Software – δημιουργός και δικαιούχος. Με επιφύλαξη παντός δικαιώματος.
Offene Wertung|Открытый зачёт|Open scoring|Open klassement|Classement ouvert|Clasificación abierta|Classificação aberta|Ανοικτή κατηγορία
Wertung, Ausführung und Mannschaft|Зачёт, исполнение и команда|Class, variant and team|Klasse, uitvoering en team|Classement, version et équipe|Clase, versión y equipo|Classe, versão e equipa|Κατηγορία, εκτέλεση και ομάδα
männlich|мужской|male|mannelijk|masculin|masculino|masculino|άνδρας
weiblich|женский|female|vrouwelijk|féminin|femenino|feminino|γυναίκα
divers|другой|diverse|divers|autre|diverso|outro|άλλο
Damen|Женщины|Women|Dames|Dames|Damas|Senhoras|Γυναίκες
Herren|Мужчины|Men|Heren|Hommes|Hombres|Homens|Άνδρες
Junioren|Юниоры|Juniors|Junioren|Juniors|Júniores|Juniores|Έφηβοι
Jugend|Юноши|Youth|Jeugd|Jeunes|Juvenil|Juventude|Νέοι
Schüler|Школьники|Pupils|Scholieren|Écoliers|Escolares|Escolares|Μαθητές
Senioren|Сеньоры|Seniors|Senioren|Seniors|Sénior|Seniores|Βετεράνοι
Senioren 1|Сеньоры 1|Seniors 1|Senioren 1|Seniors 1|Sénior 1|Seniores 1|Βετεράνοι 1
Senioren 2|Сеньоры 2|Seniors 2|Senioren 2|Seniors 2|Sénior 2|Seniores 2|Βετεράνοι 2
Senioren 3|Сеньоры 3|Seniors 3|Senioren 3|Seniors 3|Sénior 3|Seniores 3|Βετεράνοι 3
Serienmäßig|Серийное|Standard|Standaard|De série|De serie|De série|Εργοστασιακό
Modifiziert|Модифицированное|Modified|Gemodificeerd|Modifié|Modificado|Modificado|Τροποποιημένο
Offene Klasse|Открытый класс|Open class|Open klasse|Classe ouverte|Clase abierta|Classe aberta|Ανοικτή κλάση
Offene Visierung|Открытый прицел|Open sights|Open vizier|Visée ouverte|Miras abiertas|Miras abertas|Ανοικτά σκοπευτικά
Optische Visierung|Оптический прицел|Optical sights|Optisch vizier|Visée optique|Miras ópticas|Miras óticas|Οπτικά σκοπευτικά
Diopter|Диоптр|Diopter|Diopter|Dioptre|Dióptrico|Dióptrico|Διόπτρα
Geburtsdatum|Дата рождения|Date of birth|Geboortedatum|Date de naissance|Fecha de nacimiento|Data de nascimento|Ημερομηνία γέννησης
Geschlecht|Пол|Gender|Geslacht|Sexe|Sexo|Sexo|Φύλο
Mannschaft|Команда|Team|Team|Équipe|Equipo|Equipa|Ομάδα
Ausführung|Исполнение|Variant|Uitvoering|Variante|Versión|Versão|Εκτέλεση
Visierung|Прицел|Sights|Vizier|Visée|Miras|Miras|Σκοπευτικά
Abbrechen|Отмена|Cancel|Annuleren|Annuler|Cancelar|Cancelar|Ακύρωση
Übernehmen|Применить|Apply|Toepassen|Appliquer|Aplicar|Aplicar|Εφαρμογή
Schließen|Закрыть|Close|Sluiten|Fermer|Cerrar|Fechar|Κλείσιμο
Speichern|Сохранить|Save|Opslaan|Enregistrer|Guardar|Guardar|Αποθήκευση
Löschen|Удалить|Delete|Verwijderen|Supprimer|Eliminar|Eliminar|Διαγραφή
Neu|Новый|New|Nieuw|Nouveau|Nuevo|Novo|Νέο
Bearbeiten|Изменить|Edit|Bewerken|Modifier|Editar|Editar|Επεξεργασία
Hinzufügen|Добавить|Add|Toevoegen|Ajouter|Añadir|Adicionar|Προσθήκη
Drucken|Печать|Print|Afdrukken|Imprimer|Imprimir|Imprimir|Εκτύπωση
Öffnen|Открыть|Open|Openen|Ouvrir|Abrir|Abrir|Άνοιγμα
Weiter|Далее|Next|Volgende|Suivant|Siguiente|Seguinte|Επόμενο
OK|ОК|OK|OK|OK|Aceptar|OK|ΟΚ
Ja|Да|Yes|Ja|Oui|Sí|Sim|Ναι
Nein|Нет|No|Nee|Non|No|Não|Όχι
Hinweis|Примечание|Notice|Opmerking|Remarque|Aviso|Aviso|Σημείωση
Warnung|Предупреждение|Warning|Waarschuwing|Avertissement|Advertencia|Aviso|Προειδοποίηση
Fehler|Ошибка|Error|Fout|Erreur|Error|Erro|Σφάλμα
Info|Информация|Info|Info|Infos|Información|Informação|Πληροφορίες
Farbe|Цвет|Colour|Kleur|Couleur|Color|Cor|Χρώμα
Sprache|Язык|Language|Taal|Langue|Idioma|Idioma|Γλώσσα
Status|Статус|Status|Status|Statut|Estado|Estado|Κατάσταση
Name|Имя|Name|Naam|Nom|Nombre|Nome|Όνομα
Vorher|До|Before|Vooraf|Avant|Antes|Antes|Πριν
Nachher|После|After|Achteraf|Après|Después|Depois|Μετά
Eintrag|Запись|Entry|Invoer|Entrée|Entrada|Entrada|Εγγραφή
Suchen|Поиск|Search|Zoeken|Rechercher|Buscar|Procurar|Αναζήτηση
Einstellungen|Настройки|Settings|Instellingen|Paramètres|Ajustes|Definições|Ρυθμίσεις
Einstellungen gespeichert|Настройки сохранены|Settings saved|Instellingen opgeslagen|Paramètres enregistrés|Ajustes guardados|Definições guardadas|Οι ρυθμίσεις αποθηκεύτηκαν
Lesemodus|Режим чтения|Read-only mode|Leesmodus|Mode lecture|Modo de lectura|Modo de leitura|Λειτουργία ανάγνωσης
Eingabe prüfen|Проверьте ввод|Check input|Invoer controleren|Vérifier la saisie|Comprobar entrada|Verificar dados|Ελέγξτε την καταχώριση
Keine Auswahl|Ничего не выбрано|No selection|Geen selectie|Aucune sélection|Sin selección|Nenhuma seleção|Καμία επιλογή
Programm beenden|Выйти из программы|Exit program|Programma afsluiten|Quitter le programme|Salir del programa|Sair do programa|Έξοδος από το πρόγραμμα
Ungespeicherte Änderungen vor dem Beenden als Entwurf sichern?|Сохранить несохранённые изменения как черновик перед выходом?|Save unsaved changes as a draft before exiting?|Niet-opgeslagen wijzigingen vóór afsluiten als concept bewaren?|Enregistrer les modifications non enregistrées comme brouillon avant de quitter ?|¿Guardar los cambios sin guardar como borrador antes de salir?|Guardar as alterações não guardadas como rascunho antes de sair?|Αποθήκευση μη αποθηκευμένων αλλαγών ως πρόχειρο πριν την έξοδο;
Speichern fehlgeschlagen:|Ошибка сохранения:|Saving failed:|Opslaan mislukt:|Échec de l’enregistrement :|Error al guardar:|Falha ao guardar:|Η αποθήκευση απέτυχε:
Bitte mindestens Vor- oder Nachname eingeben.|Введите хотя бы имя или фамилию.|Please enter at least a first or last name.|Voer ten minste een voor- of achternaam in.|Veuillez saisir au moins un prénom ou un nom.|Introduzca al menos un nombre o un apellido.|Introduza pelo menos um nome ou apelido.|Εισαγάγετε τουλάχιστον όνομα ή επώνυμο.
Bitte mindestens einen Serienwert eingeben.|Введите хотя бы одно значение серии.|Please enter at least one series value.|Voer ten minste één seriewaarde in.|Veuillez saisir au moins une valeur de série.|Introduzca al menos un valor de serie.|Introduza pelo menos um valor de série.|Εισαγάγετε τουλάχιστον μία τιμή σειράς.
Bitte bei einer korrigierten Gesamtringzahl den Korrekturgrund angeben.|Укажите причину для исправленной суммы очков.|Please give the reason for a corrected total.|Geef bij een gecorrigeerd totaal de reden van correctie op.|Veuillez indiquer le motif d’un total corrigé.|Indique el motivo de un total corregido.|Indique o motivo de um total corrigido.|Δώστε την αιτία για διορθωμένο σύνολο.
Dieser Schütze ist für den Wettkampf bereits eingetragen.|Этот стрелок уже записан на соревнование.|This shooter is already entered for the competition.|Deze schutter is al voor de wedstrijd ingeschreven.|Ce tireur est déjà inscrit à la compétition.|Este tirador ya está inscrito en la competición.|Este atirador já está inscrito na competição.|Ο σκοπευτής είναι ήδη καταχωρισμένος στον αγώνα.
Bitte zuerst einen Teilnehmer in der Tabelle auswählen.|Сначала выберите участника в таблице.|Please select a participant in the table first.|Selecteer eerst een deelnemer in de tabel.|Veuillez d’abord choisir un participant dans le tableau.|Seleccione primero un participante en la tabla.|Selecione primeiro um participante na tabela.|Επιλέξτε πρώτα συμμετέχοντα στον πίνακα.
Es ist kein aktiver Wettkampf geöffnet.|Нет открытого соревнования.|No active competition is open.|Er is geen actieve wedstrijd geopend.|Aucune compétition active n’est ouverte.|No hay ninguna competición activa abierta.|Não há nenhuma competição ativa aberta.|Δεν υπάρχει ανοικτός ενεργός αγώνας.
Teilnehmer und Ergebnis endgültig löschen|Окончательно удалить участника и результат|Permanently delete participant and result|Deelnemer en resultaat definitief verwijderen|Supprimer définitivement participant et résultat|Eliminar definitivamente participante y resultado|Eliminar definitivamente participante e resultado|Οριστική διαγραφή συμμετέχοντα και αποτελέσματος
Kein aktueller Wettkampf zum Speichern vorhanden.|Нет текущего соревнования для сохранения.|There is no current competition to save.|Er is geen huidige wedstrijd om op te slaan.|Aucune compétition en cours à enregistrer.|No hay competición actual para guardar.|Não há competição atual para guardar.|Δεν υπάρχει τρέχων αγώνας για αποθήκευση.
Keine Ergebnisse zum Drucken vorhanden.|Нет результатов для печати.|There are no results to print.|Er zijn geen resultaten om af te drukken.|Aucun résultat à imprimer.|No hay resultados para imprimir.|Não há resultados para imprimir.|Δεν υπάρχουν αποτελέσματα για εκτύπωση.
Datensatz ist in Bearbeitung|Запись редактируется|Record is being edited|Record wordt bewerkt|Enregistrement en cours de modification|Registro en edición|Registo em edição|Η εγγραφή επεξεργάζεται
Entwurf|Черновик|Draft|Concept|Brouillon|Borrador|Rascunho|Πρόχειρο
In Bearbeitung|В работе|In progress|In bewerking|En cours|En curso|Em curso|Σε εξέλιξη
Abgeschlossen|Завершено|Completed|Afgesloten|Clôturé|Cerrado|Encerrado|Ολοκληρώθηκε
Geprüft|Проверено|Checked|Gecontroleerd|Vérifié|Comprobado|Verificado|Ελέγχθηκε
Vorläufige Rangliste|Предварительный протокол|Provisional ranking|Voorlopige ranglijst|Classement provisoire|Clasificación provisional|Classificação provisória|Προσωρινή κατάταξη
Geprüfte Rangliste|Проверенный протокол|Checked ranking|Gecontroleerde ranglijst|Classement vérifié|Clasificación comprobada|Classificação verificada|Ελεγμένη κατάταξη
Abgeschlossene Rangliste|Окончательный протокол|Final ranking|Definitieve ranglijst|Classement final|Clasificación final|Classificação final|Τελική κατάταξη
Rangliste|Протокол|Ranking|Ranglijst|Classement|Clasificación|Classificação|Κατάταξη
Teilnehmer|Участники|Participants|Deelnemers|Participants|Participantes|Participantes|Συμμετέχοντες
Vereine|Клубы|Clubs|Verenigingen|Clubs|Clubes|Clubes|Σύλλογοι
Mitglieder|Члены|Members|Leden|Membres|Miembros|Membros|Μέλη
Ergebnis|Результат|Result|Resultaat|Résultat|Resultado|Resultado|Αποτέλεσμα
Kurzwaffe|Короткоствольное оружие|Handgun|Kort wapen|Arme de poing|Arma corta|Arma curta|Πιστόλι
Langwaffe|Длинноствольное оружие|Long gun|Lang wapen|Arme d’épaule|Arma larga|Arma longa|Τυφέκιο
Flinte|Гладкоствольное ружьё|Shotgun|Hagelgeweer|Fusil de chasse|Escopeta|Espingarda|Λειόκαννο
Druckluft|Пневматика|Air gun|Luchtdruk|Air comprimé|Aire comprimido|Ar comprimido|Αεροβόλο
Druckluft/Zimmerstutzen|Пневматика/малокалиберная винтовка|Air gun/indoor rifle|Luchtdruk/kamerbuks|Air comprimé/carabine de salon|Aire comprimido/rifle de salón|Ar comprimido/carabina de salão|Αεροβόλο/τυφέκιο εσωτερικού χώρου
Vorderlader|Дульнозарядное оружие|Muzzle loader|Voorlader|Arme à chargement par la bouche|Avancarga|Antecarga|Εμπροσθογεμές
Armbrust|Арбалет|Crossbow|Kruisboog|Arbalète|Ballesta|Besta|Βαλλίστρα
Laufende Scheibe|Бегущая мишень|Running target|Lopende schijf|Cible mobile|Blanco móvil|Alvo móvel|Κινούμενος στόχος
Sommerbiathlon|Летний биатлон|Summer biathlon|Zomerbiatlon|Biathlon d’été|Biatlón de verano|Biatlo de verão|Θερινό δίαθλο
Lichtpunkt|Световое оружие|Light gun|Lichtpunt|Tir laser|Punto de luz|Ponto de luz|Φωτεινή σκόπευση
Schwarzpulver-Hinterlader|Казнозарядное оружие на дымном порохе|Black powder breech loader|Zwartkruit-achterlader|Arme à poudre noire à chargement par la culasse|Retrocarga de pólvora negra|Retrocarga de pólvora negra|Οπισθογεμές μαύρης πυρίτιδας
Eigene Disziplin|Своя дисциплина|Own discipline|Eigen discipline|Discipline propre|Disciplina propia|Disciplina própria|Δικό αγώνισμα
50 m – Gewehrstand|50 м – винтовочный тир|50 m – rifle range|50 m – geweerbaan|50 m – stand carabine|50 m – galería de rifle|50 m – carreira de carabina|50 m – σκοπευτήριο τυφεκίου
Vollversion - dauerhaft freigeschaltet|Полная версия - активирована бессрочно|Full version - permanently activated|Volledige versie - permanent geactiveerd|Version complète - activée définitivement|Versión completa - activada permanentemente|Versão completa - ativada permanentemente|Πλήρης έκδοση - μόνιμα ενεργοποιημένη
Aktuellen Datenstand vom Server übernommen|Получены текущие данные с сервера|Current data taken over from the server|Actuele gegevens van de server overgenomen|Données actuelles reprises du serveur|Datos actuales tomados del servidor|Dados atuais obtidos do servidor|Ελήφθησαν τα τρέχοντα δεδομένα από τον διακομιστή
Bearbeitungszeit abgelaufen – Daten bleiben erhalten|Срок редактирования истёк – данные сохраняются|Editing period expired – data is kept|Bewerkingsperiode verlopen – gegevens blijven behouden|Période d’édition expirée – les données sont conservées|Período de edición vencido – los datos se conservan|Período de edição expirado – os dados mantêm-se|Η περίοδος επεξεργασίας έληξε – τα δεδομένα διατηρούνται
An M zurückgegeben|Возвращено в M|Returned to M|Aan M teruggegeven|Renvoyé à M|Devuelto a M|Devolvido a M|Επιστράφηκε στο M
Ohne M-Zuordnung gesperrt|Заблокировано без привязки M|Blocked without M mapping|Geblokkeerd zonder M-koppeling|Bloqué sans correspondance M|Bloqueado sin asignación M|Bloqueado sem correspondência M|Αποκλεισμένο χωρίς αντιστοίχιση M
An M exportierbar|Можно экспортировать в M|Exportable to M|Naar M exporteerbaar|Exportable vers M|Exportable a M|Exportável para M|Εξαγώγιμο προς M
Offizieller Katalogeintrag. Wertungsablauf, Klassen und Sonderregeln sind vor dem Wettkampf anhand der aktuellen Sportordnung und Ausschreibung zu prüfen.|Официальная запись каталога. Порядок зачёта, классы и особые правила проверяйте перед соревнованием по действующим правилам и положению.|Official catalogue entry. Check the scoring procedure, classes and special rules against the current rulebook and invitation before the competition.|Officiële catalogusvermelding. Controleer klassement, klassen en bijzondere regels vóór de wedstrijd aan de hand van het actuele reglement en de uitschrijving.|Entrée officielle du catalogue. Vérifiez déroulement, catégories et règles particulières avant la compétition selon le règlement et l’invitation en vigueur.|Entrada oficial del catálogo. Compruebe el procedimiento, las clases y las reglas especiales antes de la competición según el reglamento y la convocatoria vigentes.|Entrada oficial do catálogo. Verifique o procedimento, as classes e as regras especiais antes da competição segundo o regulamento e o convite em vigor.|Επίσημη εγγραφή καταλόγου. Ελέγξτε διαδικασία, κατηγορίες και ειδικούς κανόνες πριν τον αγώνα με βάση τον ισχύοντα κανονισμό και την προκήρυξη.
gemäß aktuellem Regelwerk und Ausschreibung|согласно действующим правилам и положению|according to the current rules and invitation|volgens het actuele reglement en de uitschrijving|selon le règlement et l’invitation en vigueur|según el reglamento y la convocatoria vigentes|segundo o regulamento e o convite em vigor|σύμφωνα με τους ισχύοντες κανόνες και την προκήρυξη
aktuelle Sportordnung|действующие правила|current rulebook|actueel reglement|règlement en vigueur|reglamento vigente|regulamento em vigor|ισχύων κανονισμός
Vereine: |Клубы: |Clubs: |Verenigingen: |Clubs : |Clubes: |Clubes: |Σύλλογοι: 
Schützen: |Стрелки: |Shooters: |Schutters: |Tireurs : |Tiradores: |Atiradores: |Σκοπευτές: 
Teilnehmer: |Участник: |Participant: |Deelnemer: |Participant : |Participante: |Participante: |Συμμετέχων: 
Startmeldungen: |Заявки на старт: |Start registrations: |Startaanmeldingen: |Inscriptions : |Inscripciones: |Inscrições: |Δηλώσεις συμμετοχής: 
K2-Wettkämpfe: |Соревнования K2: |K2 competitions: |K2-wedstrijden: |Compétitions K2 : |Competiciones K2: |Competições K2: |Αγώνες K2: 
Katalogprofile: |Профили каталога: |Catalogue profiles: |Catalogusprofielen: |Profils du catalogue : |Perfiles del catálogo: |Perfis do catálogo: |Προφίλ καταλόγου: 
Fehlender Verband: |Нет федерации: |Missing federation: |Ontbrekende bond: |Fédération manquante : |Federación ausente: |Federação em falta: |Λείπει ομοσπονδία: 
Fehlender Code: |Нет кода: |Missing code: |Ontbrekende code: |Code manquant : |Código ausente: |Código em falta: |Λείπει κωδικός: 
Fehlender Name: |Нет названия: |Missing name: |Ontbrekende naam: |Nom manquant : |Nombre ausente: |Nome em falta: |Λείπει όνομα: 
Unvollständige Wertungsangaben: |Неполные данные зачёта: |Incomplete scoring data: |Onvolledige klassementsgegevens: |Données de classement incomplètes : |Datos de puntuación incompletos: |Dados de pontuação incompletos: |Ελλιπή στοιχεία βαθμολόγησης: 
Abhängige Teilnehmer und Ergebnisse: |Связанные участники и результаты: |Dependent participants and results: |Afhankelijke deelnemers en resultaten: |Participants et résultats liés : |Participantes y resultados dependientes: |Participantes e resultados dependentes: |Εξαρτώμενοι συμμετέχοντες και αποτελέσματα: 
Kein Wettkampf geöffnet.|Соревнование не открыто.|No competition open.|Geen wedstrijd geopend.|Aucune compétition ouverte.|No hay ninguna competición abierta.|Nenhuma competição aberta.|Δεν υπάρχει ανοικτός αγώνας.
Bezeichnung fehlt.|Нет названия.|Name missing.|Naam ontbreekt.|Désignation manquante.|Falta la denominación.|Falta a designação.|Λείπει η ονομασία.
Gastgeber fehlt.|Нет организатора.|Host missing.|Gastheer ontbreekt.|Organisateur manquant.|Falta el anfitrión.|Falta o anfitrião.|Λείπει ο διοργανωτής.
Wettkampfleitung fehlt.|Нет руководства соревнования.|Competition director missing.|Wedstrijdleiding ontbreekt.|Direction de la compétition manquante.|Falta la dirección de la competición.|Falta a direção da competição.|Λείπει η διεύθυνση αγώνα.
Verband fehlt.|Нет федерации.|Federation missing.|Bond ontbreekt.|Fédération manquante.|Falta la federación.|Falta a federação.|Λείπει η ομοσπονδία.
Disziplin fehlt.|Нет дисциплины.|Discipline missing.|Discipline ontbreekt.|Discipline manquante.|Falta la disciplina.|Falta a disciplina.|Λείπει το αγώνισμα.
W-04 enthält keine Teilnehmer und Ergebnisse.|W-04 не содержит участников и результатов.|W-04 contains no participants and results.|W-04 bevat geen deelnemers en resultaten.|W-04 ne contient ni participants ni résultats.|W-04 no contiene participantes ni resultados.|W-04 não contém participantes nem resultados.|Το W-04 δεν περιέχει συμμετέχοντες και αποτελέσματα.
Mindestens ein Gleichstand ist in W-03.60/W-03.62 noch nicht nachvollziehbar entschieden.|Как минимум одно равенство в W-03.60/W-03.62 ещё не разрешено.|At least one tie in W-03.60/W-03.62 is not yet decided in a traceable way.|Ten minste één gelijkspel is in W-03.60/W-03.62 nog niet navolgbaar beslist.|Au moins une égalité n’est pas encore départagée de façon traçable en W-03.60/W-03.62.|Al menos un empate aún no está decidido de forma comprobable en W-03.60/W-03.62.|Pelo menos um empate ainda não está decidido de forma rastreável em W-03.60/W-03.62.|Τουλάχιστον μία ισοβαθμία δεν έχει ακόμη αποφασιστεί στο W-03.60/W-03.62.
Die Abschlussprüfung hat keine offenen Pflichtpunkte gefunden. Der Status wird auf 'Geprüft' gesetzt.|Проверка перед завершением не нашла открытых обязательных пунктов. Статус меняется на «Проверено».|The closing check found no open mandatory items. The status is set to 'Checked'.|De afsluitcontrole heeft geen open verplichte punten gevonden. De status wordt op 'Gecontroleerd' gezet.|Le contrôle final n’a trouvé aucun point obligatoire ouvert. Le statut passe à « Vérifié ».|La comprobación final no encontró puntos obligatorios abiertos. El estado pasa a 'Comprobado'.|A verificação final não encontrou pontos obrigatórios em aberto. O estado passa a 'Verificado'.|Ο τελικός έλεγχος δεν βρήκε ανοικτά υποχρεωτικά σημεία. Η κατάσταση ορίζεται σε «Ελέγχθηκε».
Offene Punkte:|Открытые пункты:|Open items:|Open punten:|Points ouverts :|Puntos abiertos:|Pontos em aberto:|Ανοικτά σημεία:
Doppelte Startnummern: |Повторяющиеся стартовые номера: |Duplicate start numbers: |Dubbele startnummers: |Numéros de départ en double : |Dorsales duplicados: |Números de partida duplicados: |Διπλοί αριθμοί εκκίνησης: 
Unbenannter Teilnehmer|Участник без имени|Unnamed participant|Naamloze deelnemer|Participant sans nom|Participante sin nombre|Participante sem nome|Ανώνυμος συμμετέχων
Bitte eingeben|Введите|Please enter|Invoeren a.u.b.|Veuillez saisir|Introduzca|Introduza|Εισαγάγετε
W-03 Eingaben noch nicht übernommen|Ввод W-03 ещё не применён|W-03 input not yet applied|W-03-invoer nog niet overgenomen|Saisies W-03 pas encore reprises|Datos de W-03 aún no aplicados|Dados de W-03 ainda não aplicados|Οι καταχωρίσεις W-03 δεν εφαρμόστηκαν ακόμη
In W-03 stehen noch nicht übernommene Angaben.|В W-03 есть неприменённые данные.|W-03 contains input that has not been applied.|In W-03 staan nog niet overgenomen gegevens.|W-03 contient des saisies non reprises.|W-03 contiene datos no aplicados.|W-03 contém dados não aplicados.|Το W-03 περιέχει μη εφαρμοσμένα στοιχεία.
Ja: Angaben jetzt speichern|Да: сохранить данные сейчас|Yes: save the input now|Ja: gegevens nu opslaan|Oui : enregistrer les saisies maintenant|Sí: guardar los datos ahora|Sim: guardar os dados agora|Ναι: αποθήκευση τώρα
Nein: Angaben verwerfen|Нет: отбросить данные|No: discard the input|Nee: gegevens verwerpen|Non : abandonner les saisies|No: descartar los datos|Não: descartar os dados|Όχι: απόρριψη στοιχείων
Gastvereine bearbeiten|Изменить клубы-гости|Edit guest clubs|Gastverenigingen bewerken|Modifier les clubs invités|Editar clubes invitados|Editar clubes convidados|Επεξεργασία φιλοξενούμενων συλλόγων
Bitte die zusätzlichen Gastvereine eintragen.|Введите дополнительные клубы-гости.|Please enter the additional guest clubs.|Voer de extra gastverenigingen in.|Veuillez saisir les clubs invités supplémentaires.|Introduzca los clubes invitados adicionales.|Introduza os clubes convidados adicionais.|Εισαγάγετε τους επιπλέον φιλοξενούμενους συλλόγους.
Gastvereine unvollständig|Клубы-гости заполнены не полностью|Guest clubs incomplete|Gastverenigingen onvolledig|Clubs invités incomplets|Clubes invitados incompletos|Clubes convidados incompletos|Ελλιπείς φιλοξενούμενοι σύλλογοι
Ein Gastverein wurde mehrfach eingetragen.|Клуб-гость введён несколько раз.|A guest club was entered more than once.|Een gastvereniging is meermaals ingevoerd.|Un club invité a été saisi plusieurs fois.|Un club invitado se ha introducido varias veces.|Um clube convidado foi introduzido várias vezes.|Ένας φιλοξενούμενος σύλλογος καταχωρίστηκε πολλές φορές.
Doppelter Verein|Повторяющийся клуб|Duplicate club|Dubbele vereniging|Club en double|Club duplicado|Clube duplicado|Διπλός σύλλογος
Der gastgebende Verein darf nicht zusätzlich als Gastverein eingetragen werden.|Клуб-организатор нельзя указать ещё и гостем.|The host club must not also be entered as a guest club.|De organiserende vereniging mag niet ook als gastvereniging worden ingevoerd.|Le club organisateur ne peut pas être saisi aussi comme club invité.|El club anfitrión no puede figurar además como club invitado.|O clube anfitrião não pode ser também clube convidado.|Ο διοργανωτής σύλλογος δεν μπορεί να είναι και φιλοξενούμενος.
Gastgeber doppelt|Организатор указан дважды|Host entered twice|Gastheer dubbel|Organisateur en double|Anfitrión duplicado|Anfitrião duplicado|Διπλός διοργανωτής
Eigene Disziplin eintragen|Ввести свою дисциплину|Enter own discipline|Eigen discipline invoeren|Saisir une discipline propre|Introducir disciplina propia|Introduzir disciplina própria|Καταχώριση δικού αγωνίσματος
Disziplin eintragen|Ввести дисциплину|Enter discipline|Discipline invoeren|Saisir la discipline|Introducir disciplina|Introduzir disciplina|Καταχώριση αγωνίσματος
Benutzerdefiniert – keine offizielle Verbandsdisziplin|Пользовательская – не официальная дисциплина федерации|Custom – not an official federation discipline|Zelf gedefinieerd – geen officiële bondsdiscipline|Personnalisée – pas une discipline officielle de fédération|Personalizada – no es una disciplina oficial de federación|Personalizada – não é uma disciplina oficial de federação|Προσαρμοσμένο – όχι επίσημο αγώνισμα ομοσπονδίας
Neuanlage am Server|Создание на сервере|Create on the server|Aanmaken op de server|Création sur le serveur|Alta en el servidor|Criação no servidor|Δημιουργία στον διακομιστή
Löschen am Server|Удаление на сервере|Delete on the server|Verwijderen op de server|Suppression sur le serveur|Eliminar en el servidor|Eliminar no servidor|Διαγραφή στον διακομιστή
Daten|Данные|Data|Gegevens|Données|Datos|Dados|Δεδομένα
Updates|Обновления|Updates|Updates|Mises à jour|Actualizaciones|Atualizações|Ενημερώσεις
Updateprüfung|Проверка обновлений|Update check|Updatecontrole|Vérification des mises à jour|Comprobación de actualizaciones|Verificação de atualizações|Έλεγχος ενημερώσεων
Update gefunden|Найдено обновление|Update found|Update gevonden|Mise à jour trouvée|Actualización encontrada|Atualização encontrada|Βρέθηκε ενημέρωση
Keine neuere Version gefunden|Новая версия не найдена|No newer version found|Geen nieuwere versie gevonden|Aucune version plus récente trouvée|No se encontró una versión más reciente|Não foi encontrada versão mais recente|Δεν βρέθηκε νεότερη έκδοση
Dokumentordner öffnen|Открыть папку документов|Open document folder|Documentmap openen|Ouvrir le dossier des documents|Abrir carpeta de documentos|Abrir pasta de documentos|Άνοιγμα φακέλου εγγράφων
Excel-Teilnehmermeldungen für Gastvereine|Заявки Excel для клубов-гостей|Excel participant entries for guest clubs|Excel-deelnemersinschrijvingen voor gastverenigingen|Inscriptions Excel pour les clubs invités|Inscripciones Excel para clubes invitados|Inscrições Excel para clubes convidados|Δηλώσεις Excel για φιλοξενούμενους συλλόγους
Excel-Datei importieren|Импорт файла Excel|Import Excel file|Excel-bestand importeren|Importer le fichier Excel|Importar archivo Excel|Importar ficheiro Excel|Εισαγωγή αρχείου Excel
Excel-Meldungen|Заявки Excel|Excel entries|Excel-inschrijvingen|Inscriptions Excel|Inscripciones Excel|Inscrições Excel|Δηλώσεις Excel
W deinstallieren|Удалить W|Uninstall W|W verwijderen|Désinstaller W|Desinstalar W|Desinstalar W|Απεγκατάσταση W
Komplettreset|Полный сброс|Complete reset|Volledige reset|Réinitialisation complète|Restablecimiento completo|Reposição completa|Πλήρης επαναφορά
Datenbestand zurückgesetzt|Данные сброшены|Data reset|Gegevens teruggezet|Données réinitialisées|Datos restablecidos|Dados repostos|Τα δεδομένα επαναφέρθηκαν
Zurücksetzen gesperrt|Сброс заблокирован|Reset locked|Terugzetten geblokkeerd|Réinitialisation bloquée|Restablecimiento bloqueado|Reposição bloqueada|Η επαναφορά κλειδώθηκε
Zurücksetzen fehlgeschlagen|Сброс не удался|Reset failed|Terugzetten mislukt|Échec de la réinitialisation|Error al restablecer|Falha na reposição|Η επαναφορά απέτυχε
Datenübernahme abgebrochen|Перенос данных прерван|Data transfer cancelled|Gegevensoverdracht afgebroken|Reprise des données interrompue|Traspaso de datos cancelado|Transferência de dados cancelada|Η μεταφορά δεδομένων ακυρώθηκε
Es sind keine K2-Demodaten vorhanden.|Демоданных K2 нет.|There is no K2 demo data.|Er zijn geen K2-demogegevens.|Aucune donnée de démonstration K2.|No hay datos de demostración K2.|Não há dados de demonstração K2.|Δεν υπάρχουν δεδομένα επίδειξης K2.
K2-Demodaten|Демоданные K2|K2 demo data|K2-demogegevens|Données de démonstration K2|Datos de demostración K2|Dados de demonstração K2|Δεδομένα επίδειξης K2
Nur K2-Demodaten löschen|Удалить только демоданные K2|Delete K2 demo data only|Alleen K2-demogegevens verwijderen|Supprimer uniquement les données K2|Eliminar solo los datos de demostración K2|Eliminar apenas os dados de demonstração K2|Διαγραφή μόνο δεδομένων επίδειξης K2
K2-Demodaten gelöscht|Демоданные K2 удалены|K2 demo data deleted|K2-demogegevens verwijderd|Données K2 supprimées|Datos de demostración K2 eliminados|Dados de demonstração K2 eliminados|Τα δεδομένα επίδειξης K2 διαγράφηκαν
Echte Daten wurden nicht verändert.|Реальные данные не изменены.|Real data was not changed.|Echte gegevens zijn niet gewijzigd.|Les données réelles n’ont pas été modifiées.|Los datos reales no se han modificado.|Os dados reais não foram alterados.|Τα πραγματικά δεδομένα δεν άλλαξαν.
Rangliste drucken|Печать протокола|Print ranking|Ranglijst afdrukken|Imprimer le classement|Imprimir clasificación|Imprimir classificação|Εκτύπωση κατάταξης
";

        // Fragments of discipline profiles (names, descriptions, values) that ProfileText replaces
        // inside longer texts. Order: DE|RU|EN|NL|FR|ES|PT|EL.
        private const string PhraseData = @"
Luftpistole|Пневматический пистолет|Air pistol|Luchtpistool|Pistolet à air comprimé|Pistola de aire|Pistola de ar comprimido|Αεροπίστολο
Luftgewehr|Пневматическая винтовка|Air rifle|Luchtgeweer|Carabine à air comprimé|Rifle de aire|Carabina de ar comprimido|Αεροβόλο τυφέκιο
Sportpistole|Спортивный пистолет|Sport pistol|Sportpistool|Pistolet sport|Pistola deportiva|Pistola desportiva|Αθλητικό πιστόλι
Großkalibersportpistole|Крупнокалиберный спортивный пистолет|Large-bore sport pistol|Grootkaliber sportpistool|Pistolet sport gros calibre|Pistola deportiva de gran calibre|Pistola desportiva de grande calibre|Αθλητικό πιστόλι μεγάλου διαμετρήματος
Schnellfeuerpistole|Скорострельный пистолет|Rapid fire pistol|Snelvuurpistool|Pistolet tir rapide|Pistola de tiro rápido|Pistola de tiro rápido|Πιστόλι ταχείας βολής
Sportrevolver|Спортивный револьвер|Sport revolver|Sportrevolver|Revolver sport|Revólver deportivo|Revólver desportivo|Αθλητικό περίστροφο
Dienstpistole|Служебный пистолет|Service pistol|Dienstpistool|Pistolet de service|Pistola de servicio|Pistola de serviço|Υπηρεσιακό πιστόλι
Dienstrevolver|Служебный револьвер|Service revolver|Dienstrevolver|Revolver de service|Revólver de servicio|Revólver de serviço|Υπηρεσιακό περίστροφο
Ordonnanzgewehr|Армейская винтовка|Service rifle|Ordonnansgeweer|Fusil d’ordonnance|Fusil reglamentario|Espingarda de ordenança|Στρατιωτικό τυφέκιο
Repetiergewehr|Магазинная винтовка|Repeating rifle|Repeteergeweer|Carabine à répétition|Rifle de repetición|Carabina de repetição|Επαναληπτικό τυφέκιο
Mehrladergewehr|Многозарядная винтовка|Multi-shot rifle|Meerlader|Carabine à répétition|Rifle de varios tiros|Carabina de vários tiros|Πολύβολο τυφέκιο
Klappscheibe|Падающая мишень|Falling target|Klapschijf|Cible basculante|Blanco abatible|Alvo basculante|Ανακλινόμενος στόχος
Großkaliber|Крупный калибр|Large bore|Grootkaliber|Gros calibre|Gran calibre|Grande calibre|Μεγάλο διαμέτρημα
Kleinkaliber|Малый калибр|Small bore|Kleinkaliber|Petit calibre|Pequeño calibre|Pequeno calibre|Μικρό διαμέτρημα
Pistole|Пистолет|Pistol|Pistool|Pistolet|Pistola|Pistola|Πιστόλι
Revolver|Револьвер|Revolver|Revolver|Revolver|Revólver|Revólver|Περίστροφο
Gewehr|Винтовка|Rifle|Geweer|Carabine|Rifle|Carabina|Τυφέκιο
Flinte|Ружьё|Shotgun|Hagelgeweer|Fusil de chasse|Escopeta|Espingarda|Λειόκαννο
Kurzwaffe|Короткоствольное оружие|Handgun|Kort wapen|Arme de poing|Arma corta|Arma curta|Πιστόλι
Langwaffe|Длинноствольное оружие|Long gun|Lang wapen|Arme d’épaule|Arma larga|Arma longa|Τυφέκιο
Kurzzeitserien|короткие серии на время|short timed series|korte tijdseries|séries courtes chronométrées|series cortas cronometradas|séries curtas cronometradas|σύντομες χρονομετρημένες σειρές
Zeitserie|серия на время|timed series|tijdserie|série chronométrée|serie cronometrada|série cronometrada|χρονομετρημένη σειρά
Präzision|Точность|Precision|Precisie|Précision|Precisión|Precisão|Ακρίβεια
Duell|Дуэль|Duel|Duel|Duel|Duelo|Duelo|Μονομαχία
Mehrdistanz|Несколько дистанций|Multi-distance|Meerdere afstanden|Multi-distances|Varias distancias|Várias distâncias|Πολλαπλές αποστάσεις
Dynamische Mehrdistanz|Динамическая стрельба на несколько дистанций|Dynamic multi-distance|Dynamische meerdere afstanden|Multi-distances dynamique|Varias distancias dinámica|Várias distâncias dinâmica|Δυναμικές πολλαπλές αποστάσεις
stehend aufgelegt|стоя с упора|standing rested|staand opgelegd|debout appuyé|de pie apoyado|de pé apoiado|όρθιος με στήριξη
sitzend aufgelegt|сидя с упора|seated rested|zittend opgelegd|assis appuyé|sentado apoyado|sentado apoiado|καθιστός με στήριξη
stehend|стоя|standing|staand|debout|de pie|de pé|όρθιος
liegend|лёжа|prone|liggend|couché|tendido|deitado|πρηνής
kniend|с колена|kneeling|knielend|à genou|de rodillas|de joelhos|γονατιστός
aufgelegt|с упора|rested|opgelegd|appuyé|apoyado|apoiado|με στήριξη
freihändig|без упора|freehand|uit de vrije hand|à bras franc|a pulso|à mão livre|ελεύθερα
beidhändig|двумя руками|two-handed|tweehandig|à deux mains|a dos manos|a duas mãos|με τα δύο χέρια
einhändig|одной рукой|one-handed|eenhandig|à une main|a una mano|com uma mão|με το ένα χέρι
Schuss|выстр.|shots|schoten|tirs|disparos|tiros|βολές
Serien|серии|series|series|séries|series|séries|σειρές
Sekunden|секунд|seconds|seconden|secondes|segundos|segundos|δευτερόλεπτα
Grundprofil|Базовый профиль|Basic profile|Basisprofiel|Profil de base|Perfil básico|Perfil básico|Βασικό προφίλ
Ausschreibung|положение|invitation|uitschrijving|invitation|convocatoria|convite|προκήρυξη
Sportordnung|правила|rulebook|reglement|règlement|reglamento|regulamento|κανονισμός
Offene Visierung|Открытый прицел|Open sights|Open vizier|Visée ouverte|Miras abiertas|Miras abertas|Ανοικτά σκοπευτικά
Optische Visierung|Оптический прицел|Optical sights|Optisch vizier|Visée optique|Miras ópticas|Miras óticas|Οπτικά σκοπευτικά
Vorderlader|Дульнозарядное оружие|Muzzle loader|Voorlader|Arme à chargement par la bouche|Avancarga|Antecarga|Εμπροσθογεμές
Schwarzpulver|Дымный порох|Black powder|Zwart kruit|Poudre noire|Pólvora negra|Pólvora negra|Μαύρη πυρίτιδα
Scheibe|мишень|target|schijf|cible|blanco|alvo|στόχος
Auflage|упор|rest|steun|appui|apoyo|apoio|στήριξη
Jugend|Юноши|Youth|Jeugd|Jeunes|Juvenil|Juventude|Νέοι
";
    }
}
