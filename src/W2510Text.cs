/*
 * Holds the fixed interface texts of four areas of the program as translation tables: member
 * import and export, the club-list import review, the notice after a club-list save, and the names
 * of fields that voice input fills. Three static classes each keep a private dictionary from key
 * to an array of texts in one fixed language order, and each exposes T, which hands that
 * dictionary and the key to W500Localization.Pick. Callers reach the arrays only through T. The
 * club class adds Field, which turns a field name into its label and falls back to the name. The
 * save notice has no table and passes its eight texts straight to W1101LicenseWords.L.
 */
using System;
using System.Collections.Generic;

namespace SchiesssportManagerW
{
    /// <summary>
    /// Texts of the member import/export (XLSX, CSV, JSON, PDF). Eight translations per key, German
    /// first and the fallback. "Summary" goes to string.Format with the new, updated and other
    /// counts; every translation keeps {0}, {1} and {2}.
    /// </summary>
    internal static class W2510FormatsText
    {
        /// <summary>
        /// Each array lists its texts in the language order German, Russian, English, Dutch,
        /// French, Spanish, Portuguese, Greek, so a new translation has to sit at the same position
        /// as in the other keys. Keys compare ordinally, so "title" does not find "Title". In
        /// English, string.Format(T("Summary"), 3, 2, 5) gives "3 new · 2 changed · 5 unchanged or
        /// not selected". A placeholder above {2} in any translation would make that call throw a
        /// FormatException, because only three values are supplied.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            { "Title", new[] { "Import und Export (XLSX, CSV, JSON, PDF)", "Импорт и экспорт (XLSX, CSV, JSON, PDF)", "Import and export (XLSX, CSV, JSON, PDF)", "Import en export (XLSX, CSV, JSON, PDF)", "Import et export (XLSX, CSV, JSON, PDF)", "Importación y exportación (XLSX, CSV, JSON, PDF)", "Importação e exportação (XLSX, CSV, JSON, PDF)", "Εισαγωγή και εξαγωγή (XLSX, CSV, JSON, PDF)" } },
            { "Help", new[] { "Export: Mitglieder oder Rangliste als XLSX, CSV, JSON oder PDF speichern. Import: Mitglieder aus XLSX, CSV oder W-MEMBERS-1-JSON einlesen, Spalten zuordnen und jede Änderung vor der Übernahme prüfen. Vor jedem Import wird eine Sicherung erstellt.", "", "Export: save members or the ranking as XLSX, CSV, JSON or PDF. Import: read members from XLSX, CSV or W-MEMBERS-1 JSON, map the columns and check every change before it is applied. A backup is made before every import." } },
            { "Export", new[] { "Exportieren", "Экспорт", "Export", "Exporteren", "Exporter", "Exportar", "Exportar", "Εξαγωγή" } },
            { "Import", new[] { "Mitglieder importieren", "Импорт членов", "Import members", "Leden importeren", "Importer des membres", "Importar miembros", "Importar membros", "Εισαγωγή μελών" } },
            { "Close", new[] { "Schließen", "Закрыть", "Close", "Sluiten", "Fermer", "Cerrar", "Fechar", "Κλείσιμο" } },
            { "Cancel", new[] { "Abbrechen", "Отмена", "Cancel", "Annuleren", "Annuler", "Cancelar", "Cancelar", "Ακύρωση" } },
            { "Next", new[] { "Weiter", "Далее", "Next", "Volgende", "Suivant", "Siguiente", "Seguinte", "Επόμενο" } },
            { "Apply", new[] { "Übernehmen", "Применить", "Apply", "Toepassen", "Appliquer", "Aplicar", "Aplicar", "Εφαρμογή" } },
            { "Members", new[] { "Mitglieder", "Члены", "Members", "Leden", "Membres", "Miembros", "Membros", "Μέλη" } },
            { "Ranking", new[] { "Rangliste", "Протокол", "Ranking", "Ranglijst", "Classement", "Clasificación", "Classificação", "Κατάταξη" } },
            { "Series", new[] { "Serien", "Серии", "Series", "Series", "Séries", "Series", "Séries", "Σειρές" } },
            { "Competition", new[] { "Wettkampf", "Соревнование", "Competition", "Wedstrijd", "Compétition", "Competición", "Competição", "Αγώνας" } },
            { "Notes", new[] { "Hinweise", "Примечания", "Notes", "Opmerkingen", "Remarques", "Notas", "Notas", "Σημειώσεις" } },
            { "DateLabel", new[] { "Datum", "Дата", "Date", "Datum", "Date", "Fecha", "Data", "Ημερομηνία" } },
            { "Demo", new[] { "Demoversion – nur zur Erprobung", "Демоверсия – только для ознакомления", "Demo version – for evaluation only", "Demoversie – alleen om te proberen", "Version de démonstration – pour essai uniquement", "Versión de demostración – solo para pruebas", "Versão de demonstração – apenas para testes", "Έκδοση επίδειξης – μόνο για δοκιμή" } },
            { "Sheet", new[] { "Tabellenblatt wählen", "Выберите лист", "Choose worksheet", "Werkblad kiezen", "Choisir la feuille", "Elegir hoja", "Escolher folha", "Επιλογή φύλλου" } },
            { "Delimiter", new[] { "Trennzeichen wählen", "Выберите разделитель", "Choose delimiter", "Scheidingsteken kiezen", "Choisir le séparateur", "Elegir separador", "Escolher separador", "Επιλογή διαχωριστικού" } },
            { "JsonSchema", new[] { "Die JSON-Datei hat nicht das Format W-MEMBERS-1.", "Файл JSON не в формате W-MEMBERS-1.", "The JSON file is not in the W-MEMBERS-1 format.", "Het JSON-bestand heeft niet het formaat W-MEMBERS-1.", "Le fichier JSON n’est pas au format W-MEMBERS-1.", "El archivo JSON no tiene el formato W-MEMBERS-1.", "O ficheiro JSON não tem o formato W-MEMBERS-1.", "Το αρχείο JSON δεν έχει μορφή W-MEMBERS-1." } },
            { "Mapping", new[] { "Spalten zuordnen", "Сопоставление столбцов", "Map columns", "Kolommen toewijzen", "Associer les colonnes", "Asignar columnas", "Associar colunas", "Αντιστοίχιση στηλών" } },
            { "Ignore", new[] { "(nicht verwenden)", "(не использовать)", "(do not use)", "(niet gebruiken)", "(ne pas utiliser)", "(no usar)", "(não usar)", "(χωρίς χρήση)" } },
            { "Preview", new[] { "Importvorschau", "Предпросмотр импорта", "Import preview", "Importvoorbeeld", "Aperçu de l’import", "Vista previa de importación", "Pré-visualização da importação", "Προεπισκόπηση εισαγωγής" } },
            { "BlankRule", new[] { "Nur markierte Zeilen werden übernommen. Leere Zellen ändern keine vorhandenen Werte; abweichende Vereine oder Namen werden als Konflikt gezeigt.", "", "Only checked rows are applied. Empty cells do not change existing values; differing clubs or names are shown as conflicts." } },
            { "Use", new[] { "Übernehmen", "Применить", "Apply", "Overnemen", "Reprendre", "Aplicar", "Aplicar", "Εφαρμογή" } },
            { "Row", new[] { "Zeile", "Строка", "Row", "Regel", "Ligne", "Fila", "Linha", "Γραμμή" } },
            { "Name", new[] { "Name", "Имя", "Name", "Naam", "Nom", "Nombre", "Nome", "Όνομα" } },
            { "Club", new[] { "Verein", "Клуб", "Club", "Vereniging", "Club", "Club", "Clube", "Σύλλογος" } },
            { "Status", new[] { "Status", "Статус", "Status", "Status", "Statut", "Estado", "Estado", "Κατάσταση" } },
            { "Field", new[] { "Feld", "Поле", "Field", "Veld", "Champ", "Campo", "Campo", "Πεδίο" } },
            { "Before", new[] { "Vorher", "До", "Before", "Vooraf", "Avant", "Antes", "Antes", "Πριν" } },
            { "After", new[] { "Wert", "Значение", "Value", "Waarde", "Valeur", "Valor", "Valor", "Τιμή" } },
            { "Same", new[] { "Unverändert", "Без изменений", "Unchanged", "Ongewijzigd", "Inchangé", "Sin cambios", "Inalterado", "Αμετάβλητο" } },
            { "New", new[] { "Neu", "Новый", "New", "Nieuw", "Nouveau", "Nuevo", "Novo", "Νέο" } },
            { "Conflict", new[] { "Geändert", "Изменён", "Changed", "Gewijzigd", "Modifié", "Modificado", "Alterado", "Αλλαγμένο" } },
            { "Summary", new[] { "{0} neu · {1} geändert · {2} unverändert oder nicht gewählt", "{0} новых · {1} изменённых · {2} без изменений или не выбрано", "{0} new · {1} changed · {2} unchanged or not selected", "{0} nieuw · {1} gewijzigd · {2} ongewijzigd of niet gekozen", "{0} nouveaux · {1} modifiés · {2} inchangés ou non choisis", "{0} nuevos · {1} modificados · {2} sin cambios o no elegidos", "{0} novos · {1} alterados · {2} inalterados ou não escolhidos", "{0} νέα · {1} αλλαγμένα · {2} αμετάβλητα ή μη επιλεγμένα" } },
            { "Consent", new[] { "Die markierten Änderungen jetzt übernehmen? Vorher wird eine Sicherung erstellt.", "Применить отмеченные изменения? Сначала будет создана резервная копия.", "Apply the checked changes now? A backup is made first.", "De gemarkeerde wijzigingen nu overnemen? Eerst wordt een reservekopie gemaakt.", "Appliquer maintenant les modifications cochées ? Une sauvegarde est créée d’abord.", "¿Aplicar ahora los cambios marcados? Antes se crea una copia de seguridad.", "Aplicar agora as alterações marcadas? Primeiro é criada uma cópia de segurança.", "Εφαρμογή των σημειωμένων αλλαγών τώρα; Πρώτα δημιουργείται αντίγραφο ασφαλείας." } },
            { "Changed", new[] { "Die Daten wurden inzwischen geändert. Bitte den Import neu beginnen.", "Данные тем временем изменились. Начните импорт заново.", "The data has changed in the meantime. Please start the import again.", "De gegevens zijn intussen gewijzigd. Begin de import opnieuw.", "Les données ont changé entre-temps. Veuillez recommencer l’import.", "Los datos han cambiado mientras tanto. Inicie de nuevo la importación.", "Os dados foram alterados entretanto. Reinicie a importação.", "Τα δεδομένα άλλαξαν στο μεταξύ. Ξεκινήστε ξανά την εισαγωγή." } },
            { "Done", new[] { "Import abgeschlossen. Sicherung:", "Импорт завершён. Резервная копия:", "Import completed. Backup:", "Import voltooid. Reservekopie:", "Import terminé. Sauvegarde :", "Importación completada. Copia de seguridad:", "Importação concluída. Cópia de segurança:", "Η εισαγωγή ολοκληρώθηκε. Αντίγραφο:" } },
            { "Saved", new[] { "Datei gespeichert und geprüft:", "Файл сохранён и проверен:", "File saved and verified:", "Bestand opgeslagen en gecontroleerd:", "Fichier enregistré et vérifié :", "Archivo guardado y verificado:", "Ficheiro guardado e verificado:", "Το αρχείο αποθηκεύτηκε και ελέγχθηκε:" } },
            { "NoRows", new[] { "Es gibt keine Zeilen zum Exportieren.", "Нет строк для экспорта.", "There are no rows to export.", "Er zijn geen regels om te exporteren.", "Aucune ligne à exporter.", "No hay filas para exportar.", "Não há linhas para exportar.", "Δεν υπάρχουν γραμμές για εξαγωγή." } },
            { "Columns", new[] { "Die geschriebene Datei stimmt nicht mit den Daten überein.", "Записанный файл не совпадает с данными.", "The written file does not match the data.", "Het geschreven bestand komt niet overeen met de gegevens.", "Le fichier écrit ne correspond pas aux données.", "El archivo escrito no coincide con los datos.", "O ficheiro escrito não corresponde aos dados.", "Το αρχείο δεν αντιστοιχεί στα δεδομένα." } },
            { "XlsxInvalid", new[] { "Die Datei konnte nicht geprüft werden und wurde nicht gespeichert.", "Файл не прошёл проверку и не сохранён.", "The file could not be verified and was not saved.", "Het bestand kon niet worden gecontroleerd en is niet opgeslagen.", "Le fichier n’a pas pu être vérifié et n’a pas été enregistré.", "No se pudo verificar el archivo y no se guardó.", "Não foi possível verificar o ficheiro e não foi guardado.", "Το αρχείο δεν επαληθεύτηκε και δεν αποθηκεύτηκε." } },
            { "Id", new[] { "Kennung", "Идентификатор", "ID", "ID", "Identifiant", "ID", "ID", "Αναγνωριστικό" } },
            { "MemberNumber", new[] { "Mitgliedsnummer", "Членский номер", "Member number", "Lidnummer", "Numéro de membre", "Número de socio", "Número de sócio", "Αριθμός μέλους" } },
            { "FirstName", new[] { "Vorname", "Имя", "First name", "Voornaam", "Prénom", "Nombre", "Nome próprio", "Όνομα" } },
            { "LastName", new[] { "Nachname", "Фамилия", "Last name", "Achternaam", "Nom de famille", "Apellido", "Apelido", "Επώνυμο" } },
            { "BirthDate", new[] { "Geburtsdatum", "Дата рождения", "Date of birth", "Geboortedatum", "Date de naissance", "Fecha de nacimiento", "Data de nascimento", "Ημερομηνία γέννησης" } },
            { "Gender", new[] { "Geschlecht", "Пол", "Gender", "Geslacht", "Sexe", "Sexo", "Sexo", "Φύλο" } },
            { "Email", new[] { "E-Mail", "E-mail", "E-mail", "E-mail", "E-mail", "Correo", "E-mail", "E-mail" } },
            { "Phone", new[] { "Telefon", "Телефон", "Phone", "Telefoon", "Téléphone", "Teléfono", "Telefone", "Τηλέφωνο" } },
            { "FederationNumber", new[] { "Verbandsnummer", "Номер федерации", "Federation number", "Bondsnummer", "Numéro de fédération", "Número de federación", "Número de federação", "Αριθμός ομοσπονδίας" } },
            { "StateFederationNumber", new[] { "Landesverbandsnummer", "Номер земельной федерации", "State federation number", "Nummer regionale bond", "Numéro de ligue", "Número de federación regional", "Número de federação regional", "Αριθμός περιφερειακής ομοσπονδίας" } },
            { "ExternalId", new[] { "Externe Kennung", "Внешний идентификатор", "External ID", "Externe ID", "Identifiant externe", "ID externo", "ID externo", "Εξωτερικό αναγνωριστικό" } },
            { "UserCode", new[] { "Benutzercode", "Код пользователя", "User code", "Gebruikerscode", "Code utilisateur", "Código de usuario", "Código de utilizador", "Κωδικός χρήστη" } },
            { "Active", new[] { "Aktiv", "Активен", "Active", "Actief", "Actif", "Activo", "Ativo", "Ενεργό" } },
            { "Note", new[] { "Bemerkung", "Примечание", "Note", "Opmerking", "Remarque", "Observación", "Observação", "Παρατήρηση" } },
            { "Place", new[] { "Platz", "Место", "Place", "Plaats", "Place", "Puesto", "Lugar", "Θέση" } },
            { "StartNumber", new[] { "Startnummer", "Стартовый номер", "Start number", "Startnummer", "Numéro de départ", "Dorsal", "Número de partida", "Αριθμός εκκίνησης" } },
            { "ValueClass", new[] { "Wertungsklasse", "Зачётный класс", "Class", "Wedstrijdklasse", "Catégorie", "Clase", "Classe", "Κατηγορία" } },
            { "Total", new[] { "Gesamt", "Итого", "Total", "Totaal", "Total", "Total", "Total", "Σύνολο" } },
            { "Decision", new[] { "Entscheidung", "Решение", "Decision", "Beslissing", "Décision", "Decisión", "Decisão", "Απόφαση" } },
            { "SeriesNumber", new[] { "Serie", "Серия", "Series", "Serie", "Série", "Serie", "Série", "Σειρά" } },
            { "Correction", new[] { "Korrektur", "Коррекция", "Correction", "Correctie", "Correction", "Corrección", "Correção", "Διόρθωση" } }
        };

        /// <summary>
        /// Looks a key up by handing this table and the key to W500Localization.Pick. This method
        /// adds no caching or formatting of its own, so callers format Summary themselves. Some
        /// keys carry the same German text, as "Use" and "Apply" both do, yet differ in other
        /// languages. Each key therefore has to be edited on its own, and changing one leaves the
        /// other as it was.
        /// </summary>
        internal static string T(string key) { return W500Localization.Pick(Texts, key); }
    }

    /// <summary>
    /// Texts of the club-list import review. Row states ("New", "Identical", "Different", "Duplicate",
    /// "Invalid", "Locked") and the club fields ("Field." + name) are keys too. "Counts" goes to
    /// string.Format with the total, new, updated, kept and open counts.
    /// </summary>
    internal static class W2510ClubText
    {
        /// <summary>
        /// Club-list review texts, in the same language order as the member texts. Row-state keys
        /// and "Field."-prefixed keys share this one table with the ordinary labels. A new club
        /// field therefore needs a "Field." entry here to get a translated label; without one,
        /// Field shows the raw name. In English, string.Format(T("Counts"), 10, 3, 2, 4, 1) gives
        /// "10 rows · 3 new · 2 updated · 4 kept · 1 open". Placeholders run from {0} to {4}, and a
        /// translation referring to {5} would throw at format time. This table is independent of
        /// the member table, so its "Row" or "Club" can change without touching the member texts.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            { "Preview", new[] { "Vereinsliste prüfen", "Проверка списка клубов", "Review club list", "Verenigingslijst controleren", "Vérifier la liste des clubs", "Revisar lista de clubes", "Verificar lista de clubes", "Έλεγχος λίστας συλλόγων" } },
            { "Instruction", new[] { "Für jede abweichende Zeile entscheiden: bestehenden Stand behalten oder importierten Stand übernehmen. Gesperrte Zeilen bleiben unverändert.", "", "Decide for every differing row: keep the existing data or apply the imported data. Locked rows stay unchanged." } },
            { "Row", new[] { "Zeile", "Строка", "Row", "Regel", "Ligne", "Fila", "Linha", "Γραμμή" } },
            { "Club", new[] { "Verein", "Клуб", "Club", "Vereniging", "Club", "Club", "Clube", "Σύλλογος" } },
            { "Status", new[] { "Status", "Статус", "Status", "Status", "Statut", "Estado", "Estado", "Κατάσταση" } },
            { "Decision", new[] { "Entscheidung", "Решение", "Decision", "Beslissing", "Décision", "Decisión", "Decisão", "Απόφαση" } },
            { "Choose", new[] { "Bitte wählen", "Выберите", "Please choose", "Kies a.u.b.", "Veuillez choisir", "Elija", "Escolha", "Επιλέξτε" } },
            { "Keep", new[] { "Bestand behalten", "Оставить имеющееся", "Keep existing", "Bestaande behouden", "Conserver l’existant", "Mantener lo existente", "Manter o existente", "Διατήρηση υπάρχοντος" } },
            { "Apply", new[] { "Import übernehmen", "Применить импорт", "Apply import", "Import overnemen", "Appliquer l’import", "Aplicar importación", "Aplicar importação", "Εφαρμογή εισαγωγής" } },
            { "New", new[] { "Neu", "Новый", "New", "Nieuw", "Nouveau", "Nuevo", "Novo", "Νέο" } },
            { "Identical", new[] { "Unverändert", "Без изменений", "Unchanged", "Ongewijzigd", "Inchangé", "Sin cambios", "Inalterado", "Αμετάβλητο" } },
            { "Different", new[] { "Abweichend", "Отличается", "Different", "Afwijkend", "Différent", "Diferente", "Diferente", "Διαφορετικό" } },
            { "Duplicate", new[] { "Doppelt in der Datei", "Дубликат в файле", "Duplicate in the file", "Dubbel in het bestand", "En double dans le fichier", "Duplicado en el archivo", "Duplicado no ficheiro", "Διπλότυπο στο αρχείο" } },
            { "Invalid", new[] { "Ungültig", "Недопустимо", "Invalid", "Ongeldig", "Non valide", "No válido", "Inválido", "Μη έγκυρο" } },
            { "Locked", new[] { "Gesperrt", "Заблокировано", "Locked", "Vergrendeld", "Verrouillé", "Bloqueado", "Bloqueado", "Κλειδωμένο" } },
            { "BeforeAfter", new[] { "Vorher → Nachher", "До → После", "Before → After", "Vooraf → Achteraf", "Avant → Après", "Antes → Después", "Antes → Depois", "Πριν → Μετά" } },
            { "Before", new[] { "Vorher", "До", "Before", "Vooraf", "Avant", "Antes", "Antes", "Πριν" } },
            { "After", new[] { "Nachher", "После", "After", "Achteraf", "Après", "Después", "Depois", "Μετά" } },
            { "Cancel", new[] { "Abbrechen", "Отмена", "Cancel", "Annuleren", "Annuler", "Cancelar", "Cancelar", "Ακύρωση" } },
            { "Confirm", new[] { "Import bestätigen", "Подтвердить импорт", "Confirm import", "Import bevestigen", "Confirmer l’import", "Confirmar importación", "Confirmar importação", "Επιβεβαίωση εισαγωγής" } },
            { "Final", new[] { "Jetzt übernehmen? Vorher wird eine Sicherung erstellt.", "Применить сейчас? Сначала будет создана резервная копия.", "Apply now? A backup is made first.", "Nu overnemen? Eerst wordt een reservekopie gemaakt.", "Appliquer maintenant ? Une sauvegarde est créée d’abord.", "¿Aplicar ahora? Antes se crea una copia de seguridad.", "Aplicar agora? Primeiro é criada uma cópia de segurança.", "Εφαρμογή τώρα; Πρώτα δημιουργείται αντίγραφο ασφαλείας." } },
            { "Failed", new[] { "Vereinsimport nicht möglich", "Импорт клубов невозможен", "Club import not possible", "Verenigingsimport niet mogelijk", "Import des clubs impossible", "Importación de clubes imposible", "Importação de clubes impossível", "Η εισαγωγή συλλόγων δεν είναι δυνατή" } },
            { "Counts", new[] { "{0} Zeilen · {1} neu · {2} aktualisiert · {3} behalten · {4} offen", "{0} строк · {1} новых · {2} обновлено · {3} оставлено · {4} открыто", "{0} rows · {1} new · {2} updated · {3} kept · {4} open", "{0} regels · {1} nieuw · {2} bijgewerkt · {3} behouden · {4} open", "{0} lignes · {1} nouvelles · {2} mises à jour · {3} conservées · {4} ouvertes", "{0} filas · {1} nuevas · {2} actualizadas · {3} conservadas · {4} abiertas", "{0} linhas · {1} novas · {2} atualizadas · {3} mantidas · {4} em aberto", "{0} γραμμές · {1} νέες · {2} ενημερωμένες · {3} διατηρημένες · {4} ανοικτές" } },
            { "Changed", new[] { "Es gibt ungespeicherte oder inzwischen geänderte Daten. Bitte zuerst speichern und die Vereinsliste neu einlesen.", "Есть несохранённые или изменённые данные. Сначала сохраните и загрузите список клубов заново.", "There is unsaved or meanwhile changed data. Please save first and read the club list again.", "Er zijn niet-opgeslagen of intussen gewijzigde gegevens. Sla eerst op en lees de verenigingslijst opnieuw in.", "Des données non enregistrées ou modifiées existent. Enregistrez d’abord puis relisez la liste des clubs.", "Hay datos sin guardar o modificados. Guarde primero y vuelva a leer la lista de clubes.", "Há dados não guardados ou alterados. Guarde primeiro e volte a ler a lista de clubes.", "Υπάρχουν μη αποθηκευμένα ή αλλαγμένα δεδομένα. Αποθηκεύστε πρώτα και διαβάστε ξανά τη λίστα συλλόγων." } },
            { "ReadOnly", new[] { "Im Nur-Lesen-Betrieb ist kein Vereinsimport möglich.", "В режиме только чтения импорт клубов невозможен.", "No club import is possible in read-only mode.", "In alleen-lezen-modus is geen verenigingsimport mogelijk.", "Aucun import de clubs en lecture seule.", "No es posible importar clubes en modo solo lectura.", "Não é possível importar clubes em modo só de leitura.", "Σε λειτουργία μόνο ανάγνωσης δεν είναι δυνατή εισαγωγή συλλόγων." } },
            { "Field.Name", new[] { "Name", "Название", "Name", "Naam", "Nom", "Nombre", "Nome", "Όνομα" } },
            { "Field.City", new[] { "Ort", "Город", "City", "Plaats", "Ville", "Ciudad", "Localidade", "Πόλη" } },
            { "Field.Federation", new[] { "Verband", "Федерация", "Federation", "Bond", "Fédération", "Federación", "Federação", "Ομοσπονδία" } },
            { "Field.Email", new[] { "E-Mail", "E-mail", "E-mail", "E-mail", "E-mail", "Correo", "E-mail", "E-mail" } },
            { "Field.ContactName", new[] { "Ansprechpartner", "Контактное лицо", "Contact person", "Contactpersoon", "Contact", "Persona de contacto", "Pessoa de contacto", "Υπεύθυνος επικοινωνίας" } },
            { "Field.ContactEmail", new[] { "E-Mail des Ansprechpartners", "E-mail контактного лица", "Contact e-mail", "E-mail contactpersoon", "E-mail du contact", "Correo de contacto", "E-mail do contacto", "E-mail επικοινωνίας" } },
            { "Field.PreferredDispatch", new[] { "Versandart", "Способ отправки", "Dispatch method", "Verzendwijze", "Mode d’envoi", "Forma de envío", "Forma de envio", "Τρόπος αποστολής" } },
            { "Field.Active", new[] { "Aktiv", "Активен", "Active", "Actief", "Actif", "Activo", "Ativo", "Ενεργό" } }
        };

        /// <summary>
        /// Same Pick-based lookup as for the member texts, but over the club table. Row states are
        /// fetched with their state name as the key, e.g. T("Locked"), and Field builds on this
        /// method for field labels.
        /// </summary>
        internal static string T(string key) { return W500Localization.Pick(Texts, key); }

        /// <summary>The label of a club field; a field without a label is shown by its name.</summary>
        internal static string Field(string name)
        {
            // The field name is prefixed with "Field." to reach the label entries: "City" is
            // looked up as "Field.City", whose entries are "Ort", "Город", "City" and so on.
            string label = T("Field." + name);
            // A result equal to the composed key is taken to mean that no label exists, and the
            // bare name is returned instead. For example, "Website" has no entry, so a returned
            // "Field.Website" becomes "Website". A null name concatenates to "Field.", and if that
            // comes back unchanged the method returns an empty string, not null.
            return label == "Field." + name ? name ?? "" : label;
        }
    }

    /// <summary>
    /// Holds a single text reporting that the club list was saved but the display could not be
    /// refreshed, and that further changes stay locked until restart. Unlike the other text classes
    /// it has no table and no key. Its eight translations go straight to W1101LicenseWords.L in the
    /// same language order as the tables above.
    /// </summary>
    internal static class W2510ClubCommitText
    {
        /// <summary>
        /// The getter calls L on every read and keeps no result, so each access goes through L
        /// again instead of returning an earlier text. Storing the value in a static field would
        /// instead fix it at whatever L returned first.
        /// </summary>
        internal static string Committed { get { return W1101LicenseWords.L(
            "Die Vereinsliste wurde gespeichert, die Anzeige konnte aber nicht aktualisiert werden. Weitere Änderungen bleiben bis zum Neustart gesperrt.",
            "Список клубов сохранён, но обновить отображение не удалось. Дальнейшие изменения заблокированы до перезапуска.",
            "The club list was saved, but the display could not be refreshed. Further changes stay locked until restart.",
            "De verenigingslijst is opgeslagen, maar de weergave kon niet worden bijgewerkt. Verdere wijzigingen blijven tot de herstart geblokkeerd.",
            "La liste des clubs a été enregistrée, mais l’affichage n’a pas pu être actualisé. Les autres modifications restent bloquées jusqu’au redémarrage.",
            "La lista de clubes se guardó, pero no se pudo actualizar la vista. Los demás cambios quedan bloqueados hasta reiniciar.",
            "A lista de clubes foi guardada, mas não foi possível atualizar a vista. As restantes alterações ficam bloqueadas até reiniciar.",
            "Η λίστα συλλόγων αποθηκεύτηκε, αλλά η προβολή δεν ανανεώθηκε. Άλλες αλλαγές κλειδώνονται μέχρι την επανεκκίνηση."); } }
    }

    /// <summary>Names of the fields that voice input can fill.</summary>
    internal static class W2510VoiceText
    {
        /// <summary>
        /// Labels of the fields voice input can fill, in the same language order as the other
        /// tables. Several keys repeat names from the member table ("FirstName", "LastName",
        /// "Note"). The tables are independent, though, so editing a label here leaves the import
        /// texts unchanged. The voice "Series" entry is singular ("Serie"), while the member
        /// table's "Series" is plural ("Serien").
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            { "CompetitionName", new[] { "Wettkampfbezeichnung", "Название соревнования", "Competition name", "Wedstrijdnaam", "Nom de la compétition", "Nombre de la competición", "Nome da competição", "Ονομασία αγώνα" } },
            { "Location", new[] { "Schießstand / Ort", "Тир / место", "Range / venue", "Schietbaan / plaats", "Stand de tir / lieu", "Galería de tiro / lugar", "Carreira de tiro / local", "Σκοπευτήριο / τόπος" } },
            { "Director", new[] { "Wettkampfleitung", "Руководство соревнования", "Competition director", "Wedstrijdleiding", "Direction de la compétition", "Dirección de la competición", "Direção da competição", "Διεύθυνση αγώνα" } },
            { "FirstName", new[] { "Vorname", "Имя", "First name", "Voornaam", "Prénom", "Nombre", "Nome próprio", "Όνομα" } },
            { "LastName", new[] { "Nachname", "Фамилия", "Last name", "Achternaam", "Nom de famille", "Apellido", "Apelido", "Επώνυμο" } },
            { "Series", new[] { "Serie", "Серия", "Series", "Serie", "Série", "Serie", "Série", "Σειρά" } },
            { "CorrectedTotal", new[] { "Korrigierte Gesamtringzahl", "Исправленная сумма очков", "Corrected total", "Gecorrigeerd totaal", "Total corrigé", "Total corregido", "Total corrigido", "Διορθωμένο σύνολο" } },
            { "CorrectionReason", new[] { "Korrekturgrund", "Причина коррекции", "Reason for correction", "Reden van correctie", "Motif de la correction", "Motivo de la corrección", "Motivo da correção", "Αιτία διόρθωσης" } },
            { "TieDistance", new[] { "Trefferlage in Millimeter", "Положение попадания в мм", "Hit position in millimetres", "Trefferligging in millimeter", "Position de l’impact en millimètres", "Posición del impacto en milímetros", "Posição do impacto em milímetros", "Θέση βολής σε χιλιοστά" } },
            { "Priority", new[] { "Manuelle Priorität", "Ручной приоритет", "Manual priority", "Handmatige prioriteit", "Priorité manuelle", "Prioridad manual", "Prioridade manual", "Χειροκίνητη προτεραιότητα" } },
            { "Note", new[] { "Bemerkung", "Примечание", "Note", "Opmerking", "Remarque", "Observación", "Observação", "Παρατήρηση" } }
        };

        /// <summary>
        /// Same Pick-based lookup, over the voice table only. A key used by voice input must exist
        /// here; the member table's entries with the same names are not consulted.
        /// </summary>
        internal static string T(string key) { return W500Localization.Pick(Texts, key); }
    }
}
