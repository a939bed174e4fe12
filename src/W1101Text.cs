/*
 * Holds fixed translation tables for several screens and turns keys or German texts into the
 * requested language. W1101Text looks texts up by a symbolic key through T and F for the current
 * language. TryTranslateGerman and the TryTranslate methods of the diagnostics and network tables
 * go the other way: they start from a German text and translate it into a language passed as a
 * code. The licence and workstation-switch words skip tables; each property hands its eight texts
 * straight to L, which picks one by the current language index. Every table is readonly and built
 * once when its class is first used, so these classes share no mutable state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SchiesssportManagerW
{
    /// <summary>
    /// Texts of the M exchange, the personal performance statistics and the external competitions.
    /// Eight translations per key in the order DE, RU, EN, NL, FR, ES, PT, EL; German is the
    /// fallback. Keys passed to F keep their placeholders in every language.
    /// </summary>
    internal static class W1101Text
    {
        /// <summary>
        /// The key is a symbolic name; position 0 of each array holds the German text, and
        /// TryTranslateGerman relies on that when it matches German input. The ordinal comparer
        /// makes keys case-sensitive, so T("training") would not find the "Training" row. Some hint
        /// rows carry only three entries with an empty Russian slot. What is shown for those
        /// languages is decided inside W500Localization.Pick, not here.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            { "AllShooters", new[] { "Alle Schützen", "Все стрелки", "All shooters", "Alle schutters", "Tous les tireurs", "Todos los tiradores", "Todos os atiradores", "Όλοι οι σκοπευτές" } },
            { "AllTypes", new[] { "Alle Arten", "Все виды", "All types", "Alle soorten", "Tous les types", "Todos los tipos", "Todos os tipos", "Όλα τα είδη" } },
            { "Training", new[] { "Training", "Тренировка", "Training", "Training", "Entraînement", "Entrenamiento", "Treino", "Προπόνηση" } },
            { "Competition", new[] { "Wettkampf", "Соревнование", "Competition", "Wedstrijd", "Compétition", "Competición", "Competição", "Αγώνας" } },
            { "Championship", new[] { "Meisterschaft/Turnier", "Чемпионат/турнир", "Championship/tournament", "Kampioenschap/toernooi", "Championnat/tournoi", "Campeonato/torneo", "Campeonato/torneio", "Πρωτάθλημα/τουρνουά" } },
            { "Shooter", new[] { "Schütze", "Стрелок", "Shooter", "Schutter", "Tireur", "Tirador", "Atirador", "Σκοπευτής" } },
            { "Type", new[] { "Art", "Вид", "Type", "Soort", "Type", "Tipo", "Tipo", "Είδος" } },
            { "Period", new[] { "Zeitraum", "Период", "Period", "Periode", "Période", "Período", "Período", "Περίοδος" } },
            { "From", new[] { "Von", "С", "From", "Van", "Du", "Desde", "De", "Από" } },
            { "To", new[] { "Bis", "По", "To", "Tot", "Au", "Hasta", "Até", "Έως" } },
            { "PreviousMonth", new[] { "Vormonat", "Прошлый месяц", "Previous month", "Vorige maand", "Mois précédent", "Mes anterior", "Mês anterior", "Προηγούμενος μήνας" } },
            { "Months", new[] { "Letzte {0} Monate", "Последние {0} мес.", "Last {0} months", "Laatste {0} maanden", "{0} derniers mois", "Últimos {0} meses", "Últimos {0} meses", "Τελευταίοι {0} μήνες" } },
            { "FreePeriod", new[] { "Freier Zeitraum", "Произвольный период", "Custom period", "Vrije periode", "Période libre", "Período libre", "Período livre", "Ελεύθερη περίοδος" } },
            { "PeriodHint", new[] { "Zeitraum wählen. Von und Bis lassen sich nur beim freien Zeitraum ändern; die anderen Zeiträume rechnen vom heutigen Datum.", "", "Choose a period. From and To can only be changed for a custom period; the other periods count from today." } },
            { "InvalidPeriod", new[] { "Das Von-Datum liegt nach dem Bis-Datum.", "Дата «с» позже даты «по».", "The From date is after the To date.", "De van-datum ligt na de tot-datum.", "La date de début est après la date de fin.", "La fecha inicial es posterior a la final.", "A data inicial é posterior à final.", "Η ημερομηνία «Από» είναι μετά την «Έως»." } },
            { "Date", new[] { "Datum", "Дата", "Date", "Datum", "Date", "Fecha", "Data", "Ημερομηνία" } },
            { "Record", new[] { "Datensatz", "Запись", "Record", "Record", "Enregistrement", "Registro", "Registo", "Εγγραφή" } },
            { "Preview", new[] { "Status", "Статус", "Status", "Status", "Statut", "Estado", "Estado", "Κατάσταση" } },
            { "Decision", new[] { "Entscheidung", "Решение", "Decision", "Beslissing", "Décision", "Decisión", "Decisão", "Απόφαση" } },
            { "MVersion", new[] { "M-Stand", "Версия M", "M version", "M-stand", "Version M", "Versión M", "Versão M", "Έκδοση M" } },
            { "WVersion", new[] { "W-Stand", "Версия W", "W version", "W-stand", "Version W", "Versión W", "Versão W", "Έκδοση W" } },
            { "Skip", new[] { "Überspringen", "Пропустить", "Skip", "Overslaan", "Ignorer", "Omitir", "Ignorar", "Παράλειψη" } },
            { "Discipline", new[] { "Disziplin", "Дисциплина", "Discipline", "Discipline", "Discipline", "Disciplina", "Disciplina", "Αγώνισμα" } },
            { "RuleVersion", new[] { "Regelwerksstand", "Редакция правил", "Rule version", "Reglementsversie", "Version du règlement", "Versión del reglamento", "Versão do regulamento", "Έκδοση κανονισμού" } },
            { "RuleParameters", new[] { "Regelparameter", "Параметры правил", "Rule parameters", "Regelparameters", "Paramètres du règlement", "Parámetros del reglamento", "Parâmetros do regulamento", "Παράμετροι κανονισμού" } },
            { "Source", new[] { "Quelle", "Источник", "Source", "Bron", "Source", "Origen", "Origem", "Πηγή" } },
            { "Count", new[] { "Anzahl", "Количество", "Count", "Aantal", "Nombre", "Cantidad", "Quantidade", "Πλήθος" } },
            { "AverageResult", new[] { "Durchschnittsergebnis", "Средний результат", "Average result", "Gemiddeld resultaat", "Résultat moyen", "Resultado medio", "Resultado médio", "Μέσο αποτέλεσμα" } },
            { "Unit", new[] { "Einheit", "Единица", "Unit", "Eenheid", "Unité", "Unidad", "Unidade", "Μονάδα" } },
            { "Average", new[] { "Durchschnitt in %", "Среднее, %", "Average in %", "Gemiddelde in %", "Moyenne en %", "Media en %", "Média em %", "Μέσος όρος σε %" } },
            { "Change", new[] { "Veränderung", "Изменение", "Change", "Verandering", "Évolution", "Variación", "Variação", "Μεταβολή" } },
            { "Result", new[] { "Ergebnis", "Результат", "Result", "Resultaat", "Résultat", "Resultado", "Resultado", "Αποτέλεσμα" } },
            { "Maximum", new[] { "Höchstwert", "Максимум", "Maximum", "Maximum", "Maximum", "Máximo", "Máximo", "Μέγιστο" } },
            { "Event", new[] { "Veranstaltung", "Мероприятие", "Event", "Evenement", "Épreuve", "Evento", "Evento", "Εκδήλωση" } },
            { "Organizer", new[] { "Veranstalter", "Организатор", "Organiser", "Organisator", "Organisateur", "Organizador", "Organizador", "Διοργανωτής" } },
            { "Location", new[] { "Ort", "Место", "Location", "Plaats", "Lieu", "Lugar", "Local", "Τόπος" } },
            { "Level", new[] { "Ebene", "Уровень", "Level", "Niveau", "Niveau", "Nivel", "Nível", "Επίπεδο" } },
            { "Placement", new[] { "Platzierung", "Место", "Placing", "Plaatsing", "Classement", "Puesto", "Classificação", "Κατάταξη" } },
            { "Participants", new[] { "Teilnehmer", "Участники", "Participants", "Deelnemers", "Participants", "Participantes", "Participantes", "Συμμετέχοντες" } },
            { "Note", new[] { "Bemerkung", "Примечание", "Note", "Opmerking", "Remarque", "Observación", "Observação", "Παρατήρηση" } },
            { "Revision", new[] { "Revision", "Ревизия", "Revision", "Revisie", "Révision", "Revisión", "Revisão", "Αναθεώρηση" } },
            { "FieldValues", new[] { "Feldwerte", "Значения полей", "Field values", "Veldwaarden", "Valeurs des champs", "Valores de campos", "Valores dos campos", "Τιμές πεδίων" } },
            { "Unknown", new[] { "unbekannt", "неизвестно", "unknown", "onbekend", "inconnu", "desconocido", "desconhecido", "άγνωστο" } },
            { "Summary", new[] { "Zusammenfassung", "Сводка", "Summary", "Samenvatting", "Synthèse", "Resumen", "Resumo", "Σύνοψη" } },
            { "IndividualResults", new[] { "Einzelergebnisse", "Отдельные результаты", "Individual results", "Afzonderlijke resultaten", "Résultats individuels", "Resultados individuales", "Resultados individuais", "Μεμονωμένα αποτελέσματα" } },
            { "SaveFailed", new[] { "Speichern fehlgeschlagen.", "Ошибка сохранения.", "Saving failed.", "Opslaan mislukt.", "Échec de l’enregistrement.", "Error al guardar.", "Falha ao guardar.", "Η αποθήκευση απέτυχε." } },
            { "SelectRows", new[] { "Bitte mindestens eine Zeile auswählen.", "Выберите хотя бы одну строку.", "Please select at least one row.", "Selecteer ten minste één regel.", "Veuillez choisir au moins une ligne.", "Seleccione al menos una fila.", "Selecione pelo menos uma linha.", "Επιλέξτε τουλάχιστον μία γραμμή." } },
            { "ExactlyOne", new[] { "Bitte genau einen Datensatz auswählen.", "Выберите ровно одну запись.", "Please select exactly one record.", "Selecteer precies één record.", "Veuillez choisir exactement un enregistrement.", "Seleccione exactamente un registro.", "Selecione exatamente um registo.", "Επιλέξτε ακριβώς μία εγγραφή." } },
            { "NoOutputData", new[] { "Keine Daten vorhanden.", "Нет данных.", "No data available.", "Geen gegevens beschikbaar.", "Aucune donnée.", "No hay datos.", "Sem dados.", "Δεν υπάρχουν δεδομένα." } },
            { "Route.development", new[] { "Leistungsentwicklung", "Динамика результатов", "Performance development", "Prestatieontwikkeling", "Évolution des performances", "Evolución del rendimiento", "Evolução do desempenho", "Εξέλιξη επιδόσεων" } },
            { "Route.external", new[] { "Wettkämpfe außerhalb", "Внешние соревнования", "External competitions", "Externe wedstrijden", "Compétitions externes", "Competiciones externas", "Competições externas", "Εξωτερικοί αγώνες" } },
            { "PersonalExchange", new[] { "Persönlicher Austausch mit M", "Личный обмен с M", "Personal exchange with M", "Persoonlijke uitwisseling met M", "Échange personnel avec M", "Intercambio personal con M", "Troca pessoal com M", "Προσωπική ανταλλαγή με M" } },
            { "PersonalExchangeHint", new[] { "Schütze wählen, einen Datensatz markieren und als Rückpaket an M ausgeben. Nur Datensätze mit M-Zuordnung und vollständiger Veranstaltung sind exportierbar.", "", "Choose a shooter, select a record and issue it to M as a return package. Only records with an M mapping and a complete event can be exported." } },
            { "ReturnPackage", new[] { "Rückpaket an M", "Обратный пакет для M", "Return package to M", "Retourpakket naar M", "Paquet retour vers M", "Paquete de retorno a M", "Pacote de retorno para M", "Πακέτο επιστροφής προς M" } },
            { "ReturnPrompt", new[] { "{0} Datensatz/Datensätze von {1} (M-Kennung {2}) als Rückpaket an M ausgeben?", "Передать {0} запис(ь/и) {1} (код M {2}) в M обратным пакетом?", "Issue {0} record(s) of {1} (M id {2}) to M as a return package?", "{0} record(s) van {1} (M-code {2}) als retourpakket naar M uitgeven?", "Envoyer {0} enregistrement(s) de {1} (ID M {2}) à M en paquet retour ?", "¿Enviar {0} registro(s) de {1} (ID M {2}) a M como paquete de retorno?", "Enviar {0} registo(s) de {1} (ID M {2}) para M como pacote de retorno?", "Αποστολή {0} εγγραφής(ών) του {1} (κωδ. M {2}) στο M ως πακέτο επιστροφής;" } },
            { "ReturnSaved", new[] { "Das Rückpaket wurde geprüft und gespeichert.", "Обратный пакет проверен и сохранён.", "The return package was verified and saved.", "Het retourpakket is gecontroleerd en opgeslagen.", "Le paquet retour a été vérifié et enregistré.", "El paquete de retorno se ha verificado y guardado.", "O pacote de retorno foi verificado e guardado.", "Το πακέτο επιστροφής ελέγχθηκε και αποθηκεύτηκε." } },
            { "BlockedByEvent", new[] { "Gesperrt: Veranstaltung unvollständig", "Заблокировано: мероприятие не заполнено", "Blocked: event incomplete", "Geblokkeerd: evenement onvolledig", "Bloqué : épreuve incomplète", "Bloqueado: evento incompleto", "Bloqueado: evento incompleto", "Αποκλεισμένο: ελλιπής εκδήλωση" } },
            { "MergeEventPrompt", new[] { "Es gibt bereits eine Veranstaltung mit diesen Angaben:\r\n{0} · {1} · {2} · {3}\r\n\r\nJa: dieser Veranstaltung zuordnen. Nein: neue Veranstaltung anlegen.", "", "An event with these details already exists:\r\n{0} · {1} · {2} · {3}\r\n\r\nYes: assign to this event. No: create a new event." } },
            { "MapHint", new[] { "Bitte die lokale Disziplin mit demselben Regelwerk wählen. Die Zuordnung wird gespeichert und für spätere Rückpakete verwendet.", "", "Please choose the local discipline with the same rules. The mapping is saved and used for later return packages." } },
            { "ImportMIdentityFirst", new[] { "Bitte zuerst ein M-Paket dieses Schützen importieren, damit seine M-Kennung bekannt ist.", "", "Please import an M package of this shooter first so that his M id is known." } },
            { "EditNativeResult", new[] { "Dieser Datensatz stammt aus einem W-Wettkampf und wird dort bearbeitet.", "", "This record comes from a W competition and is edited there." } },
            { "CorrectTotal", new[] { "Gesamtergebnis korrigieren", "Исправить общий результат", "Correct total result", "Totaalresultaat corrigeren", "Corriger le résultat total", "Corregir resultado total", "Corrigir resultado total", "Διόρθωση συνολικού αποτελέσματος" } },
            { "CorrectionHint", new[] { "Die Korrektur ändert nur das Gesamtergebnis. Die Revision wird erhöht, damit M die Änderung übernimmt.", "", "The correction only changes the total result. The revision is increased so that M takes over the change." } },
            { "ReplaceShotsPrompt", new[] { "Der Datensatz enthält Einzelschüsse. Die Korrektur ersetzt sie durch das neue Gesamtergebnis. Fortfahren?", "", "The record contains single shots. The correction replaces them with the new total. Continue?" } },
            { "PerformanceHint", new[] { "Ergebnisse eines Schützen je Disziplin und Regelwerksstand im gewählten Zeitraum; Ergebnisse verschiedener Regelwerke werden nicht vermischt.", "", "Results of one shooter per discipline and rule version in the chosen period; results of different rules are not mixed." } },
            { "ExternalHint", new[] { "Wettkämpfe außerhalb von W, die aus M übernommen wurden. Veranstaltung prüfen, Datensätze korrigieren oder als Rückpaket an M ausgeben.", "", "Competitions outside W taken over from M. Check the event, correct records or issue them to M as a return package." } },
            { "ExternalInclude", new[] { "Externe Ergebnisse in die Gesamtstatistik einbeziehen", "Учитывать внешние результаты в общей статистике", "Include external results in the overall statistics", "Externe resultaten in de totale statistiek opnemen", "Inclure les résultats externes dans les statistiques", "Incluir resultados externos en la estadística total", "Incluir resultados externos na estatística global", "Συμπερίληψη εξωτερικών αποτελεσμάτων στα συνολικά στατιστικά" } }
        };

        /// <summary>
        /// Hands the whole table and the key to W500Localization.Pick, which chooses the current
        /// language. The result for an unknown key or a missing slot also comes from Pick.
        /// </summary>
        internal static string T(string key) { return W500Localization.Pick(Texts, key); }

        /// <summary>
        /// Formats with the current culture, so numbers passed in args get that culture's
        /// separators. The args must cover every placeholder in the chosen text, or String.Format
        /// throws a FormatException. MergeEventPrompt needs four ({0} to {3}) and ReturnPrompt
        /// three. Extra args are ignored, and a text without placeholders comes back unchanged.
        /// Example: F("Months", 6) in English gives "Last 6 months".
        /// </summary>
        internal static string F(string key, params object[] args) { return String.Format(CultureInfo.CurrentCulture, T(key), args); }

        /// <summary>The M session types training, wettkampf and meisterschaft; any other value is shown as it is.</summary>
        internal static string SessionType(string type)
        {
            // The M values are lowercase German words, while the table keys are English names, so
            // each value is mapped by hand. Case is ignored, so "Training" and "TRAINING" both
            // reach the Training row.
            if (String.Equals(type, "training", StringComparison.OrdinalIgnoreCase)) return T("Training");
            // "wettkampf" in any case maps to the "Competition" row, whose German text is
            // "Wettkampf".
            if (String.Equals(type, "wettkampf", StringComparison.OrdinalIgnoreCase)) return T("Competition");
            // "meisterschaft" maps to the combined championship/tournament label, not to a
            // separate tournament text.
            if (String.Equals(type, "meisterschaft", StringComparison.OrdinalIgnoreCase)) return T("Championship");
            // Any other value is shown untranslated, so "liga" stays "liga". Null becomes an empty
            // string, so the caller always gets a non-null text to display.
            return type ?? "";
        }

        /// <summary>
        /// Translates a German text of this table into the given language; other text is left to
        /// the general lookup.
        /// </summary>
        internal static bool TryTranslateGerman(string text, string languageCode, out string translated)
        {
            // The input is preset as the result, so a false return still leaves the caller with
            // its own text to show.
            translated = text;
            // Null or empty input is rejected before the scan, so the loop never compares against
            // a null string.
            if (String.IsNullOrEmpty(text)) return false;
            // The table is keyed by symbolic name, not by German text, so finding a German text
            // means scanning the rows one by one. The cost grows with the table on every call.
            foreach (KeyValuePair<string, string[]> row in Texts)
            {
                // An exact ordinal match on the German column: "Datum" finds the Date row, but
                // "datum" or "Datum " with a trailing space does not.
                if (!String.Equals(row.Value[0], text, StringComparison.Ordinal)) continue;
                // Looks the matched row up again by its key and asks PickFor for the language
                // passed in, not for the current one. This lets a German text be rendered in a
                // language other than the one the interface is using.
                translated = W500Localization.PickFor(Texts, row.Key, languageCode);
                // Stops at the first match. If two rows shared a German text, the row the
                // enumeration reached first would decide the translation.
                return true;
            }
            // No row has this exact German text, so the caller keeps the input in translated and
            // can try another table or lookup.
            return false;
        }
    }

    /// <summary>
    /// Words of the licence centre and the licence move. Every property passes L the eight texts
    /// in the order DE, RU, EN, NL, FR, ES, PT, EL.
    /// </summary>
    internal static class W1101LicenseWords
    {
        /// <summary>
        /// Chooses a text by position, so the order of the arguments must match the language index
        /// order of W500Localization. W1101RoleSetupWords uses this method too.
        /// </summary>
        internal static string L(params string[] values)
        {
            // The current language is read on every call, so a language change shows up on the
            // next property read without any reset.
            int index = W500Localization.CurrentIndex;
            // Null or no arguments give an empty string. Otherwise the slot at the index is used
            // when it exists and is not empty, and German at position 0 is used in all other
            // cases. Example: index 2 with eight texts gives English. Index 1 with an empty
            // Russian slot gives German, and so do index 9 or index -1.
            return values == null || values.Length == 0 ? "" : index >= 0 && index < values.Length && !String.IsNullOrEmpty(values[index]) ? values[index] : values[0];
        }

        /// <summary>
        /// Each property builds its arguments and calls L on every read; nothing is cached, so the
        /// language in effect at that moment decides the text.
        /// </summary>
        internal static string Title { get { return L("Lizenzzentrum", "Центр лицензий", "Licence centre", "Licentiecentrum", "Centre de licences", "Centro de licencias", "Centro de licenças", "Κέντρο αδειών"); } }
        /// <summary>
        /// The installation ID label; by the text of UpdateHint it is only needed for activation or
        /// a licence move.
        /// </summary>
        internal static string Identity { get { return L("Installationskennung", "Идентификатор установки", "Installation ID", "Installatiecode", "Identifiant d’installation", "ID de instalación", "ID da instalação", "Αναγνωριστικό εγκατάστασης"); } }
        internal static string Copy { get { return L("Kopieren", "Копировать", "Copy", "Kopiëren", "Copier", "Copiar", "Copiar", "Αντιγραφή"); } }
        internal static string Import { get { return L("Lizenzdatei einlesen", "Загрузить файл лицензии", "Import licence file", "Licentiebestand inlezen", "Importer le fichier de licence", "Importar archivo de licencia", "Importar ficheiro de licença", "Εισαγωγή αρχείου άδειας"); } }
        internal static string Move { get { return L("Lizenz auf einen anderen Rechner umziehen", "Перенести лицензию на другой компьютер", "Move licence to another computer", "Licentie naar een andere computer verhuizen", "Transférer la licence vers un autre ordinateur", "Trasladar la licencia a otro equipo", "Transferir a licença para outro computador", "Μεταφορά άδειας σε άλλον υπολογιστή"); } }
        internal static string Backup { get { return L("Geprüfte Datensicherung erstellen", "Создать проверенную резервную копию", "Create verified backup", "Gecontroleerde reservekopie maken", "Créer une sauvegarde vérifiée", "Crear copia de seguridad verificada", "Criar cópia de segurança verificada", "Δημιουργία ελεγμένου αντιγράφου ασφαλείας"); } }
        internal static string Deactivate { get { return L("Lizenz auf diesem Rechner deaktivieren", "Деактивировать лицензию на этом компьютере", "Deactivate licence on this computer", "Licentie op deze computer deactiveren", "Désactiver la licence sur cet ordinateur", "Desactivar la licencia en este equipo", "Desativar a licença neste computador", "Απενεργοποίηση άδειας σε αυτόν τον υπολογιστή"); } }
        internal static string Proof { get { return L("Deaktivierungsnachweis", "Подтверждение деактивации", "Deactivation proof", "Deactiveringsbewijs", "Preuve de désactivation", "Comprobante de desactivación", "Comprovativo de desativação", "Αποδεικτικό απενεργοποίησης"); } }
        internal static string Full { get { return L("Vollversion", "Полная версия", "Full version", "Volledige versie", "Version complète", "Versión completa", "Versão completa", "Πλήρης έκδοση"); } }
        /// <summary>
        /// The banner for a deactivated licence names read-only operation in all eight languages.
        /// This text does not itself switch the program to read-only.
        /// </summary>
        internal static string Inactive { get { return L("LIZENZ DEAKTIVIERT – Nur-Lesen. Die Daten bleiben erhalten; die Lizenz ist auf einen anderen Rechner umgezogen.", "ЛИЦЕНЗИЯ ДЕАКТИВИРОВАНА – только чтение. Данные сохраняются; лицензия перенесена на другой компьютер.", "LICENCE DEACTIVATED – read-only. The data is kept; the licence has moved to another computer.", "LICENTIE GEDEACTIVEERD – alleen lezen. De gegevens blijven behouden; de licentie is naar een andere computer verhuisd.", "LICENCE DÉSACTIVÉE – lecture seule. Les données sont conservées ; la licence a été transférée vers un autre ordinateur.", "LICENCIA DESACTIVADA – solo lectura. Los datos se conservan; la licencia se trasladó a otro equipo.", "LICENÇA DESATIVADA – só leitura. Os dados mantêm-se; a licença foi transferida para outro computador.", "ΑΔΕΙΑ ΑΠΕΝΕΡΓΟΠΟΙΗΜΕΝΗ – μόνο ανάγνωση. Τα δεδομένα διατηρούνται· η άδεια μεταφέρθηκε σε άλλον υπολογιστή."); } }
        /// <summary>
        /// Confirmation text that ends with a question about deactivating now. The two steps it
        /// describes, backup first and then deactivation, are only stated in the text; nothing in
        /// this class enforces that order.
        /// </summary>
        internal static string MoveHint { get { return L(
            "Umzug in zwei Schritten: 1. geprüfte Datensicherung erstellen, 2. die Lizenz auf diesem Rechner deaktivieren. Danach bleibt dieser Rechner im Nur-Lesen-Betrieb, und der Deaktivierungsnachweis wird für die Freischaltung auf dem neuen Rechner gebraucht. Jetzt deaktivieren?",
            "Перенос в два шага: 1. создать проверенную резервную копию, 2. деактивировать лицензию на этом компьютере. После этого компьютер работает только для чтения, а подтверждение деактивации нужно для активации на новом компьютере. Деактивировать сейчас?",
            "Moving takes two steps: 1. create a verified backup, 2. deactivate the licence on this computer. This computer then stays read-only, and the deactivation proof is needed to activate the new computer. Deactivate now?",
            "Verhuizen in twee stappen: 1. gecontroleerde reservekopie maken, 2. de licentie op deze computer deactiveren. Daarna blijft deze computer alleen-lezen, en het deactiveringsbewijs is nodig voor de activering op de nieuwe computer. Nu deactiveren?",
            "Transfert en deux étapes : 1. créer une sauvegarde vérifiée, 2. désactiver la licence sur cet ordinateur. Cet ordinateur reste ensuite en lecture seule, et la preuve de désactivation sert à activer le nouvel ordinateur. Désactiver maintenant ?",
            "Traslado en dos pasos: 1. crear una copia de seguridad verificada, 2. desactivar la licencia en este equipo. Después este equipo queda en solo lectura y el comprobante de desactivación se necesita para activar el nuevo equipo. ¿Desactivar ahora?",
            "Transferência em dois passos: 1. criar uma cópia de segurança verificada, 2. desativar a licença neste computador. Depois este computador fica só de leitura e o comprovativo de desativação é necessário para ativar o novo computador. Desativar agora?",
            "Μεταφορά σε δύο βήματα: 1. δημιουργία ελεγμένου αντιγράφου, 2. απενεργοποίηση της άδειας εδώ. Μετά ο υπολογιστής μένει μόνο για ανάγνωση και το αποδεικτικό απενεργοποίησης χρειάζεται για την ενεργοποίηση του νέου. Απενεργοποίηση τώρα;"); } }
        /// <summary>
        /// Plain information text with no placeholders. Because it goes through L rather than F, it
        /// is returned without formatting.
        /// </summary>
        internal static string UpdateHint { get { return L(
            "Updates behalten Lizenz und Daten. Die Installationskennung wird nur für eine Freischaltung oder einen Lizenzumzug gebraucht.",
            "Обновления сохраняют лицензию и данные. Идентификатор установки нужен только для активации или переноса лицензии.",
            "Updates keep the licence and the data. The installation ID is only needed for an activation or a licence move.",
            "Updates behouden licentie en gegevens. De installatiecode is alleen nodig voor een activering of licentieverhuizing.",
            "Les mises à jour conservent la licence et les données. L’identifiant d’installation ne sert qu’à une activation ou un transfert de licence.",
            "Las actualizaciones conservan la licencia y los datos. El ID de instalación solo se necesita para una activación o un traslado de licencia.",
            "As atualizações mantêm a licença e os dados. O ID da instalação só é necessário para uma ativação ou transferência de licença.",
            "Οι ενημερώσεις διατηρούν άδεια και δεδομένα. Το αναγνωριστικό εγκατάστασης χρειάζεται μόνο για ενεργοποίηση ή μεταφορά άδειας."); } }
    }

    /// <summary>Words of the switch of this installation to a W2 result workstation (client).</summary>
    internal static class W1101RoleSetupWords
    {
        /// <summary>
        /// Private wrapper so these properties read like the licence words while using the same
        /// selection and German fallback rule from W1101LicenseWords.L.
        /// </summary>
        private static string L(params string[] values) { return W1101LicenseWords.L(values); }

        /// <summary>
        /// Every property here passes eight texts in the same language order as the licence words,
        /// so one index serves both classes.
        /// </summary>
        internal static string Title { get { return L("Als W2-Ergebnis-Arbeitsplatz einrichten", "Настроить как рабочее место результатов W2", "Set up as W2 result workstation", "Inrichten als W2-resultatenwerkplek", "Configurer comme poste de résultats W2", "Configurar como puesto de resultados W2", "Configurar como posto de resultados W2", "Ρύθμιση ως σταθμός αποτελεσμάτων W2"); } }
        /// <summary>
        /// Prompt text that says a verified backup comes first and the switch happens at the next
        /// start. The steps themselves live in the callers, not here.
        /// </summary>
        internal static string Hint { get { return L(
            "Diese Installation wird zum W2-Ergebnis-Arbeitsplatz, der mit einem W1-Server arbeitet. Vorher wird eine geprüfte Datensicherung erstellt; der Wechsel wird beim nächsten Start ausgeführt. Fortfahren?",
            "Эта установка станет рабочим местом результатов W2, работающим с сервером W1. Сначала создаётся проверенная резервная копия; смена выполняется при следующем запуске. Продолжить?",
            "This installation becomes a W2 result workstation working with a W1 server. A verified backup is created first; the change is carried out at the next start. Continue?",
            "Deze installatie wordt een W2-resultatenwerkplek die met een W1-server werkt. Eerst wordt een gecontroleerde reservekopie gemaakt; de wissel gebeurt bij de volgende start. Doorgaan?",
            "Cette installation devient un poste de résultats W2 relié à un serveur W1. Une sauvegarde vérifiée est d’abord créée ; le changement a lieu au prochain démarrage. Continuer ?",
            "Esta instalación pasa a ser un puesto de resultados W2 que trabaja con un servidor W1. Primero se crea una copia verificada; el cambio se realiza en el próximo inicio. ¿Continuar?",
            "Esta instalação passa a ser um posto de resultados W2 que trabalha com um servidor W1. Primeiro é criada uma cópia verificada; a mudança é feita no próximo arranque. Continuar?",
            "Η εγκατάσταση γίνεται σταθμός αποτελεσμάτων W2 που συνεργάζεται με διακομιστή W1. Πρώτα δημιουργείται ελεγμένο αντίγραφο· η αλλαγή γίνεται στην επόμενη εκκίνηση. Συνέχεια;"); } }
        /// <summary>
        /// One text names three possible reasons together; which reason applies is not worked out
        /// in this class.
        /// </summary>
        internal static string Blocked { get { return L(
            "Der Wechsel ist hier nicht möglich: Vollversion, deaktivierte Lizenz oder verbundene Arbeitsplätze.",
            "Смена здесь невозможна: полная версия, деактивированная лицензия или подключённые рабочие места.",
            "The change is not possible here: full version, deactivated licence or connected workstations.",
            "De wissel is hier niet mogelijk: volledige versie, gedeactiveerde licentie of verbonden werkplekken.",
            "Le changement est impossible ici : version complète, licence désactivée ou postes connectés.",
            "El cambio no es posible aquí: versión completa, licencia desactivada o puestos conectados.",
            "A mudança não é possível aqui: versão completa, licença desativada ou postos ligados.",
            "Η αλλαγή δεν είναι δυνατή εδώ: πλήρης έκδοση, απενεργοποιημένη άδεια ή συνδεδεμένοι σταθμοί."); } }
        internal static string ConfirmTitle { get { return L("Wechsel zum W2-Ergebnis-Arbeitsplatz", "Переход на рабочее место результатов W2", "Change to W2 result workstation", "Wissel naar W2-resultatenwerkplek", "Passage au poste de résultats W2", "Cambio a puesto de resultados W2", "Mudança para posto de resultados W2", "Αλλαγή σε σταθμό αποτελεσμάτων W2"); } }
        /// <summary>
        /// Follow-up confirmation after the backup has been saved; it is asked separately from the
        /// first Hint prompt.
        /// </summary>
        internal static string Confirm { get { return L(
            "Die geprüfte Datensicherung wurde gespeichert. Wechsel jetzt vormerken?",
            "Проверенная резервная копия сохранена. Запланировать смену сейчас?",
            "The verified backup has been saved. Schedule the change now?",
            "De gecontroleerde reservekopie is opgeslagen. Wissel nu inplannen?",
            "La sauvegarde vérifiée a été enregistrée. Programmer le changement maintenant ?",
            "La copia verificada se ha guardado. ¿Programar el cambio ahora?",
            "A cópia verificada foi guardada. Agendar a mudança agora?",
            "Το ελεγμένο αντίγραφο αποθηκεύτηκε. Προγραμματισμός αλλαγής τώρα;"); } }
        /// <summary>
        /// Message text for an already scheduled switch that will run at the next program start.
        /// </summary>
        internal static string PendingMessage { get { return L(
            "Der Wechsel zum W2-Ergebnis-Arbeitsplatz ist vorgemerkt und wird beim nächsten Programmstart ausgeführt.",
            "Переход на рабочее место результатов W2 запланирован и будет выполнен при следующем запуске.",
            "The change to a W2 result workstation is scheduled and will be carried out at the next program start.",
            "De wissel naar W2-resultatenwerkplek is ingepland en wordt bij de volgende programmastart uitgevoerd.",
            "Le passage au poste de résultats W2 est programmé et aura lieu au prochain démarrage.",
            "El cambio a puesto de resultados W2 está programado y se realizará en el próximo inicio.",
            "A mudança para posto de resultados W2 está agendada e será feita no próximo arranque.",
            "Η αλλαγή σε σταθμό αποτελεσμάτων W2 προγραμματίστηκε και θα γίνει στην επόμενη εκκίνηση."); } }
        /// <summary>
        /// Text for a backup that could not be verified; it states that nothing was changed.
        /// </summary>
        internal static string BackupFailed { get { return L(
            "Die Datensicherung vor dem Wechsel konnte nicht geprüft werden. Es wurde nichts geändert.",
            "Не удалось проверить резервную копию перед сменой. Ничего не изменено.",
            "The backup before the change could not be verified. Nothing was changed.",
            "De reservekopie vóór de wissel kon niet worden gecontroleerd. Er is niets gewijzigd.",
            "La sauvegarde avant le changement n’a pas pu être vérifiée. Rien n’a été modifié.",
            "No se pudo verificar la copia previa al cambio. No se ha modificado nada.",
            "Não foi possível verificar a cópia antes da mudança. Nada foi alterado.",
            "Το αντίγραφο πριν την αλλαγή δεν επαληθεύτηκε. Δεν άλλαξε τίποτα."); } }
    }

    /// <summary>Texts of the diagnostics and quality reports, keyed by German text.</summary>
    internal static class W1101DiagnosticText
    {
        /// <summary>
        /// Unlike W1101Text, this table is keyed by the German text itself, with position 0
        /// repeating the key. A lookup is therefore a single dictionary access and not a scan. The
        /// ordinal comparer means case, spaces and punctuation must match exactly.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            { "Qualitätsprüfung / Prüfbericht", new[] { "Qualitätsprüfung / Prüfbericht", "Проверка качества / отчёт", "Quality check / report", "Kwaliteitscontrole / rapport", "Contrôle qualité / rapport", "Control de calidad / informe", "Controlo de qualidade / relatório", "Έλεγχος ποιότητας / αναφορά" } },
            { "Diagnose", new[] { "Diagnose", "Диагностика", "Diagnostics", "Diagnose", "Diagnostic", "Diagnóstico", "Diagnóstico", "Διάγνωση" } },
            { "Prüfbericht", new[] { "Prüfbericht", "Отчёт о проверке", "Check report", "Controlerapport", "Rapport de contrôle", "Informe de control", "Relatório de verificação", "Αναφορά ελέγχου" } },
            { "Fehlerprotokoll", new[] { "Fehlerprotokoll", "Журнал ошибок", "Error log", "Foutenlogboek", "Journal des erreurs", "Registro de errores", "Registo de erros", "Αρχείο σφαλμάτων" } },
            { "Betriebszustand", new[] { "Betriebszustand", "Рабочее состояние", "Operational status", "Bedrijfstoestand", "État de fonctionnement", "Estado operativo", "Estado de funcionamento", "Κατάσταση λειτουργίας" } },
            { "Prüfung bestanden", new[] { "Prüfung bestanden", "Проверка пройдена", "Check passed", "Controle geslaagd", "Contrôle réussi", "Control superado", "Verificação aprovada", "Ο έλεγχος πέρασε" } },
            { "Prüfung mit Hinweisen", new[] { "Prüfung mit Hinweisen", "Проверка с замечаниями", "Check with notes", "Controle met opmerkingen", "Contrôle avec remarques", "Control con observaciones", "Verificação com observações", "Έλεγχος με παρατηρήσεις" } }
        };

        internal static bool TryTranslate(string text, string languageCode, out string translated)
        {
            // The input is preset as the result, so on a false return the caller still holds its
            // original text; a null input stays null.
            translated = text;
            // The null check must come first, because Dictionary.ContainsKey throws
            // ArgumentNullException for a null key. An unknown text returns false without touching
            // W500Localization.
            if (text == null || !Texts.ContainsKey(text)) return false;
            // The key is known to exist here, so PickFor only has to choose the slot for the
            // language code passed in, independent of the current interface language.
            translated = W500Localization.PickFor(Texts, text, languageCode);
            return true;
        }
    }

    /// <summary>Texts of the workstation network (server, result workstations), keyed by German text.</summary>
    internal static class W1101NetworkText
    {
        /// <summary>
        /// Same shape as the diagnostics table: keyed by German text, with the German text repeated
        /// at position 0. The long sentence keys only match when the caller passes the identical
        /// sentence, including punctuation.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            { "Einzelplatz", new[] { "Einzelplatz", "Один компьютер", "Single workstation", "Enkele werkplek", "Poste unique", "Puesto único", "Posto único", "Μεμονωμένος σταθμός" } },
            { "Server-Arbeitsplatz", new[] { "Server-Arbeitsplatz", "Рабочее место сервера", "Server workstation", "Serverwerkplek", "Poste serveur", "Puesto servidor", "Posto servidor", "Σταθμός διακομιστή" } },
            { "Ergebnis-Arbeitsplatz", new[] { "Ergebnis-Arbeitsplatz", "Рабочее место результатов", "Result workstation", "Resultatenwerkplek", "Poste de résultats", "Puesto de resultados", "Posto de resultados", "Σταθμός αποτελεσμάτων" } },
            { "Netzwerk nicht verfügbar", new[] { "Netzwerk nicht verfügbar", "Сеть недоступна", "Network unavailable", "Netwerk niet beschikbaar", "Réseau indisponible", "Red no disponible", "Rede indisponível", "Το δίκτυο δεν είναι διαθέσιμο" } },
            { "Dieser Ergebnis-Arbeitsplatz darf vorhandene Ergebnisse erfassen, kontrollieren und ausgeben. Der gewählte Bereich bleibt dem Server-Arbeitsplatz vorbehalten.", new[] { "Dieser Ergebnis-Arbeitsplatz darf vorhandene Ergebnisse erfassen, kontrollieren und ausgeben. Der gewählte Bereich bleibt dem Server-Arbeitsplatz vorbehalten.", "Это рабочее место может вводить, проверять и выводить результаты. Выбранный раздел доступен только на сервере.", "This result workstation may enter, check and output existing results. The chosen area is reserved for the server workstation.", "Deze resultatenwerkplek mag resultaten invoeren, controleren en uitvoeren. Het gekozen onderdeel is voorbehouden aan de serverwerkplek.", "Ce poste de résultats peut saisir, contrôler et éditer les résultats. La zone choisie est réservée au poste serveur.", "Este puesto de resultados puede registrar, comprobar y emitir resultados. El área elegida está reservada al puesto servidor.", "Este posto de resultados pode registar, verificar e emitir resultados. A área escolhida está reservada ao posto servidor.", "Ο σταθμός αποτελεσμάτων μπορεί να καταχωρίζει, να ελέγχει και να εξάγει αποτελέσματα. Η επιλεγμένη περιοχή προορίζεται για τον διακομιστή." } },
            { "SMX-Dateien werden ausschließlich am Server-Arbeitsplatz importiert. Ergebnis-Arbeitsplätze bearbeiten nur vorhandene Schützen.", new[] { "SMX-Dateien werden ausschließlich am Server-Arbeitsplatz importiert. Ergebnis-Arbeitsplätze bearbeiten nur vorhandene Schützen.", "Файлы SMX импортируются только на сервере. Рабочие места результатов изменяют только имеющихся стрелков.", "SMX files are imported only on the server workstation. Result workstations only edit existing shooters.", "SMX-bestanden worden alleen op de serverwerkplek geïmporteerd. Resultatenwerkplekken bewerken alleen bestaande schutters.", "Les fichiers SMX sont importés uniquement sur le poste serveur. Les postes de résultats ne modifient que les tireurs existants.", "Los archivos SMX solo se importan en el puesto servidor. Los puestos de resultados solo editan tiradores existentes.", "Os ficheiros SMX só são importados no posto servidor. Os postos de resultados só editam atiradores existentes.", "Τα αρχεία SMX εισάγονται μόνο στον διακομιστή. Οι σταθμοί αποτελεσμάτων επεξεργάζονται μόνο υπάρχοντες σκοπευτές." } }
        };

        internal static bool TryTranslate(string text, string languageCode, out string translated)
        {
            // The original text is kept as the result, so a false return leaves it ready to
            // display unchanged.
            translated = text;
            // Same null-first order as the diagnostics lookup, for the same reason: ContainsKey
            // rejects a null key. Text missing from this table returns false.
            if (text == null || !Texts.ContainsKey(text)) return false;
            // The language code comes from the caller, so the network texts can be produced in a
            // language other than the one currently selected.
            translated = W500Localization.PickFor(Texts, text, languageCode);
            return true;
        }
    }
}
