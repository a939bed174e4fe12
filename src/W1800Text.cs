/*
 * Holds the translated texts for the starter-list exchange, the extension modules and the
 * performance centre, plus the version string stamped into starter packages. Callers look up a
 * text through T, which passes this file's table and the key to W500Localization.Pick, where the
 * language is chosen. The table is built once when the class is first used and is only read after
 * that. Each row's key is usually the German text itself, so a caller writes the German wording
 * and gets the matching entry back.
 */
using System;
using System.Collections.Generic;

namespace SchiesssportManagerW
{
    /// <summary>
    /// Texts of the starter-list exchange, the extension modules and the performance centre,
    /// keyed by their German text. Eight translations per key, German first and the fallback.
    /// </summary>
    internal static class W1800Text
    {
        /// <summary>The program version written into starter packages as the sender version.</summary>
        internal static string AppVersion { get { return "SSV-W-2.0.0-R1-ID2533"; } }

        /// <summary>
        /// Keys use ordinal comparison, so a lookup must match the key exactly, including case,
        /// umlauts and punctuation: "Verein" and "verein" are different keys. Each array is read by
        /// position: German, Russian, English, Dutch, French, Spanish, Portuguese, Greek. A new row
        /// needs its texts in that same order. The initializer calls Add for each row, so a
        /// duplicate key throws when the class is first used, and every later lookup fails with it.
        /// "Austausch-Hinweis" is a short key whose first entry is a whole sentence, so callers
        /// must pass the short key and not the sentence. Rows with the same key in W2007Text are
        /// separate entries and are not shared.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            { "Erweiterungsmodule / Funktionsschalter", new[] { "Erweiterungsmodule / Funktionsschalter", "Модули расширения / переключатели функций", "Extension modules / feature switches", "Uitbreidingsmodules / functieschakelaars", "Modules d’extension / commutateurs", "Módulos de ampliación / interruptores", "Módulos de extensão / interruptores", "Πρόσθετες μονάδες / διακόπτες λειτουργιών" } },
            { "Funktionsbereich aktiv", new[] { "Funktionsbereich aktiv", "Функция включена", "Feature area active", "Functiegebied actief", "Fonction active", "Función activa", "Função ativa", "Λειτουργία ενεργή" } },
            { "Import aktiv", new[] { "Import aktiv", "Импорт включён", "Import active", "Import actief", "Import actif", "Importación activa", "Importação ativa", "Εισαγωγή ενεργή" } },
            { "Export aktiv", new[] { "Export aktiv", "Экспорт включён", "Export active", "Export actief", "Export actif", "Exportación activa", "Exportação ativa", "Εξαγωγή ενεργή" } },
            { "Lokale Vereinskennung", new[] { "Lokale Vereinskennung", "Локальный идентификатор клуба", "Local club ID", "Lokale verenigingscode", "Identifiant local du club", "ID local del club", "ID local do clube", "Τοπικός κωδικός συλλόγου" } },
            { "Antwort-E-Mail", new[] { "Antwort-E-Mail", "E-mail для ответа", "Reply e-mail", "Antwoord-e-mail", "E-mail de réponse", "Correo de respuesta", "E-mail de resposta", "E-mail απάντησης" } },
            { "Austausch-Hinweis", new[] { "Einladungen (.wsx) und Startermeldungen (.wss) werden als signierte Dateien per E-Mail oder Datenträger ausgetauscht und vor jeder Übernahme geprüft.", "Приглашения (.wsx) и заявки (.wss) передаются подписанными файлами по e-mail или на носителе и проверяются перед применением.", "Invitations (.wsx) and starter entries (.wss) are exchanged as signed files by e-mail or data carrier and checked before they are applied.", "Uitnodigingen (.wsx) en startaanmeldingen (.wss) worden als ondertekende bestanden per e-mail of gegevensdrager uitgewisseld en vóór overname gecontroleerd.", "Invitations (.wsx) et inscriptions (.wss) sont échangées en fichiers signés par e-mail ou support et vérifiées avant reprise.", "Las invitaciones (.wsx) y las inscripciones (.wss) se intercambian como archivos firmados por correo o soporte y se comprueban antes de aplicarlas.", "Convites (.wsx) e inscrições (.wss) são trocados como ficheiros assinados por e-mail ou suporte e verificados antes de serem aplicados.", "Προσκλήσεις (.wsx) και δηλώσεις (.wss) ανταλλάσσονται ως υπογεγραμμένα αρχεία μέσω e-mail ή μέσου αποθήκευσης και ελέγχονται πριν την εφαρμογή." } },
            { "Einstellungen speichern", new[] { "Einstellungen speichern", "Сохранить настройки", "Save settings", "Instellingen opslaan", "Enregistrer les paramètres", "Guardar ajustes", "Guardar definições", "Αποθήκευση ρυθμίσεων" } },
            { "Schließen", new[] { "Schließen", "Закрыть", "Close", "Sluiten", "Fermer", "Cerrar", "Fechar", "Κλείσιμο" } },
            { "Abbrechen", new[] { "Abbrechen", "Отмена", "Cancel", "Annuleren", "Annuler", "Cancelar", "Cancelar", "Ακύρωση" } },
            { "Übernehmen", new[] { "Übernehmen", "Применить", "Apply", "Toepassen", "Appliquer", "Aplicar", "Aplicar", "Εφαρμογή" } },
            { "Zurück", new[] { "Zurück", "Назад", "Back", "Terug", "Retour", "Volver", "Voltar", "Πίσω" } },
            { "Aktualisieren", new[] { "Aktualisieren", "Обновить", "Refresh", "Vernieuwen", "Actualiser", "Actualizar", "Atualizar", "Ανανέωση" } },
            { "Digitaler Starterlisten-Austausch", new[] { "Digitaler Starterlisten-Austausch", "Цифровой обмен стартовыми списками", "Digital starter list exchange", "Digitale uitwisseling van startlijsten", "Échange numérique des listes de départ", "Intercambio digital de listas de salida", "Troca digital de listas de partida", "Ψηφιακή ανταλλαγή λιστών εκκίνησης" } },
            { "Einladungspaket erstellen", new[] { "Einladungspaket erstellen", "Создать пакет приглашения", "Create invitation package", "Uitnodigingspakket maken", "Créer un paquet d’invitation", "Crear paquete de invitación", "Criar pacote de convite", "Δημιουργία πακέτου πρόσκλησης" } },
            { "Einladungspaket einlesen", new[] { "Einladungspaket einlesen", "Загрузить пакет приглашения", "Read invitation package", "Uitnodigingspakket inlezen", "Lire un paquet d’invitation", "Leer paquete de invitación", "Ler pacote de convite", "Ανάγνωση πακέτου πρόσκλησης" } },
            { "Einladung auswählen", new[] { "Einladung auswählen", "Выбрать приглашение", "Choose invitation", "Uitnodiging kiezen", "Choisir l’invitation", "Elegir invitación", "Escolher convite", "Επιλογή πρόσκλησης" } },
            { "Schützen melden", new[] { "Schützen melden", "Заявить стрелков", "Enter shooters", "Schutters aanmelden", "Inscrire des tireurs", "Inscribir tiradores", "Inscrever atiradores", "Δήλωση σκοπευτών" } },
            { "Meldedatei erstellen", new[] { "Meldedatei erstellen", "Создать файл заявки", "Create entry file", "Aanmeldbestand maken", "Créer le fichier d’inscription", "Crear archivo de inscripción", "Criar ficheiro de inscrição", "Δημιουργία αρχείου δήλωσης" } },
            { "Starterliste einlesen", new[] { "Starterliste einlesen", "Загрузить стартовый список", "Read starter list", "Startlijst inlezen", "Lire la liste de départ", "Leer lista de salida", "Ler lista de partida", "Ανάγνωση λίστας εκκίνησης" } },
            { "Startermeldung erstellt", new[] { "Startermeldung erstellt", "Заявка создана", "Starter entry created", "Startaanmelding gemaakt", "Inscription créée", "Inscripción creada", "Inscrição criada", "Η δήλωση δημιουργήθηκε" } },
            { "Die Startermeldung ist signiert. Die personenbezogenen Daten sind nur für die Wettkampforganisation bestimmt. Weitergeben?", new[] { "Die Startermeldung ist signiert. Die personenbezogenen Daten sind nur für die Wettkampforganisation bestimmt. Weitergeben?", "Заявка подписана. Персональные данные предназначены только для организаторов соревнования. Передать?", "The starter entry is signed. The personal data is intended for the competition organisers only. Pass it on?", "De startaanmelding is ondertekend. De persoonsgegevens zijn alleen voor de wedstrijdorganisatie bestemd. Doorgeven?", "L’inscription est signée. Les données personnelles sont destinées uniquement à l’organisation de la compétition. Transmettre ?", "La inscripción está firmada. Los datos personales son solo para la organización de la competición. ¿Enviarla?", "A inscrição está assinada. Os dados pessoais destinam-se apenas à organização da competição. Enviar?", "Η δήλωση είναι υπογεγραμμένη. Τα προσωπικά δεδομένα προορίζονται μόνο για τους διοργανωτές. Διαβίβαση;" } },
            { "Datei erstellen", new[] { "Datei erstellen", "Создать файл", "Create file", "Bestand maken", "Créer le fichier", "Crear archivo", "Criar ficheiro", "Δημιουργία αρχείου" } },
            { "Paket erstellen", new[] { "Paket erstellen", "Создать пакет", "Create package", "Pakket maken", "Créer le paquet", "Crear paquete", "Criar pacote", "Δημιουργία πακέτου" } },
            { "Wettkampf", new[] { "Wettkampf", "Соревнование", "Competition", "Wedstrijd", "Compétition", "Competición", "Competição", "Αγώνας" } },
            { "Wettkampfkennung", new[] { "Wettkampfkennung", "Идентификатор соревнования", "Competition ID", "Wedstrijdcode", "Identifiant de la compétition", "ID de la competición", "ID da competição", "Κωδικός αγώνα" } },
            { "Meldefrist", new[] { "Meldefrist", "Срок заявок", "Entry deadline", "Inschrijftermijn", "Date limite d’inscription", "Plazo de inscripción", "Prazo de inscrição", "Προθεσμία δηλώσεων" } },
            { "Disziplinen (eine je Zeile)", new[] { "Disziplinen (eine je Zeile)", "Дисциплины (по одной в строке)", "Disciplines (one per line)", "Disciplines (één per regel)", "Disciplines (une par ligne)", "Disciplinas (una por línea)", "Disciplinas (uma por linha)", "Αγωνίσματα (ένα ανά γραμμή)" } },
            { "Klassen (eine je Zeile)", new[] { "Klassen (eine je Zeile)", "Классы (по одному в строке)", "Classes (one per line)", "Klassen (één per regel)", "Catégories (une par ligne)", "Clases (una por línea)", "Classes (uma por linha)", "Κατηγορίες (μία ανά γραμμή)" } },
            { "Starts (einer je Zeile)", new[] { "Starts (einer je Zeile)", "Старты (по одному в строке)", "Starts (one per line)", "Starts (één per regel)", "Départs (un par ligne)", "Salidas (una por línea)", "Partidas (uma por linha)", "Συμμετοχές (μία ανά γραμμή)" } },
            { "Mannschaftsgröße", new[] { "Mannschaftsgröße", "Размер команды", "Team size", "Teamgrootte", "Taille de l’équipe", "Tamaño del equipo", "Tamanho da equipa", "Μέγεθος ομάδας" } },
            { "Gastverein", new[] { "Gastverein", "Клуб-гость", "Guest club", "Gastvereniging", "Club invité", "Club invitado", "Clube convidado", "Φιλοξενούμενος σύλλογος" } },
            { "Verein", new[] { "Verein", "Клуб", "Club", "Vereniging", "Club", "Club", "Clube", "Σύλλογος" } },
            { "Schütze", new[] { "Schütze", "Стрелок", "Shooter", "Schutter", "Tireur", "Tirador", "Atirador", "Σκοπευτής" } },
            { "Melden", new[] { "Melden", "Заявить", "Enter", "Aanmelden", "Inscrire", "Inscribir", "Inscrever", "Δήλωση" } },
            { "Disziplin", new[] { "Disziplin", "Дисциплина", "Discipline", "Discipline", "Discipline", "Disciplina", "Disciplina", "Αγώνισμα" } },
            { "Alle Disziplinen", new[] { "Alle Disziplinen", "Все дисциплины", "All disciplines", "Alle disciplines", "Toutes les disciplines", "Todas las disciplinas", "Todas as disciplinas", "Όλα τα αγωνίσματα" } },
            { "Klasse", new[] { "Klasse", "Класс", "Class", "Klasse", "Catégorie", "Clase", "Classe", "Κατηγορία" } },
            { "Mannschaft", new[] { "Mannschaft", "Команда", "Team", "Team", "Équipe", "Equipo", "Equipa", "Ομάδα" } },
            { "Start", new[] { "Start", "Старт", "Start", "Start", "Départ", "Salida", "Partida", "Εκκίνηση" } },
            { "Meldestatus", new[] { "Meldestatus", "Статус заявки", "Entry status", "Aanmeldstatus", "Statut d’inscription", "Estado de inscripción", "Estado da inscrição", "Κατάσταση δήλωσης" } },
            { "Revision", new[] { "Revision", "Ревизия", "Revision", "Revisie", "Révision", "Revisión", "Revisão", "Αναθεώρηση" } },
            { "Zeit", new[] { "Zeit", "Время", "Time", "Tijd", "Heure", "Hora", "Hora", "Ώρα" } },
            { "Vorgang", new[] { "Vorgang", "Операция", "Action", "Handeling", "Opération", "Operación", "Operação", "Ενέργεια" } },
            { "Austauschergebnis", new[] { "Austauschergebnis", "Результат обмена", "Exchange result", "Uitwisselingsresultaat", "Résultat de l’échange", "Resultado del intercambio", "Resultado da troca", "Αποτέλεσμα ανταλλαγής" } },
            { "Katalogergänzung prüfen", new[] { "Katalogergänzung prüfen", "Проверить дополнение каталога", "Check catalogue supplement", "Catalogusaanvulling controleren", "Vérifier le complément de catalogue", "Comprobar complemento de catálogo", "Verificar complemento do catálogo", "Έλεγχος συμπληρώματος καταλόγου" } },
            { "Leistungszentrum", new[] { "Leistungszentrum", "Центр результатов", "Performance centre", "Prestatiecentrum", "Centre de performance", "Centro de rendimiento", "Centro de desempenho", "Κέντρο επιδόσεων" } },
            { "Zeitraum", new[] { "Zeitraum", "Период", "Period", "Periode", "Période", "Período", "Período", "Περίοδος" } },
            { "Von", new[] { "Von", "С", "From", "Van", "Du", "Desde", "De", "Από" } },
            { "Bis", new[] { "Bis", "По", "To", "Tot", "Au", "Hasta", "Até", "Έως" } },
            { "Sitzungen", new[] { "Sitzungen", "Тренировки", "Sessions", "Sessies", "Séances", "Sesiones", "Sessões", "Συνεδρίες" } },
            { "Bestwert", new[] { "Bestwert", "Лучший результат", "Best value", "Beste waarde", "Meilleure valeur", "Mejor valor", "Melhor valor", "Καλύτερη τιμή" } },
            { "Veränderung", new[] { "Veränderung", "Изменение", "Change", "Verandering", "Évolution", "Variación", "Variação", "Μεταβολή" } },
            { "Trend", new[] { "Trend", "Тенденция", "Trend", "Trend", "Tendance", "Tendencia", "Tendência", "Τάση" } },
            { "steigend", new[] { "steigend", "растёт", "rising", "stijgend", "en hausse", "ascendente", "ascendente", "ανοδική" } },
            { "fallend", new[] { "fallend", "падает", "falling", "dalend", "en baisse", "descendente", "descendente", "καθοδική" } },
            { "gleichbleibend", new[] { "gleichbleibend", "стабильно", "steady", "gelijkblijvend", "stable", "estable", "estável", "σταθερή" } }
        };

        /// <summary>
        /// Looks only in this class's table, not in W2007Text's, even though some keys appear in
        /// both. How the column is chosen, and what is returned for an unknown key, is decided
        /// inside W500Localization.Pick.
        /// </summary>
        internal static string T(string key) { return W500Localization.Pick(Texts, key); }
    }
}
