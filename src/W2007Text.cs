/*
 * Holds the translated texts of the invitation and club communication centre and translates the
 * built-in invitation templates for display. T passes this table and the key to
 * W500Localization.Pick, which chooses the language. LocalizeBuiltIn sends each stored German
 * template text through that same lookup and returns a new record with the same Id, so a selection
 * made in the UI still leads back to the stored template.
 */
using System;
using System.Collections.Generic;

namespace SchiesssportManagerW
{
    /// <summary>
    /// Texts of the invitation and club communication centre, keyed by their German text. Eight
    /// translations per key, German first and the fallback.
    /// </summary>
    internal static class W2007Text
    {
        /// <summary>
        /// Keys are compared ordinally and each array is read by position: German, Russian,
        /// English, Dutch, French, Spanish, Portuguese, Greek. A duplicate key throws when the
        /// class is first used. Keys such as "Wettkampf", "Verein" and "Zurück" also exist in
        /// W1800Text, but as separate entries, so editing one table does not change the other.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            { "Einladungen und Vereinskommunikation", new[] { "Einladungen und Vereinskommunikation", "Приглашения и связь с клубами", "Invitations and club communication", "Uitnodigingen en verenigingscommunicatie", "Invitations et communication avec les clubs", "Invitaciones y comunicación con clubes", "Convites e comunicação com clubes", "Προσκλήσεις και επικοινωνία συλλόγων" } },
            { "Neue Einladung erstellen", new[] { "Neue Einladung erstellen", "Создать приглашение", "Create new invitation", "Nieuwe uitnodiging maken", "Créer une invitation", "Crear nueva invitación", "Criar novo convite", "Δημιουργία νέας πρόσκλησης" } },
            { "Versandstatus und Rückmeldungen", new[] { "Versandstatus und Rückmeldungen", "Статус отправки и ответы", "Dispatch status and responses", "Verzendstatus en reacties", "Statut d’envoi et réponses", "Estado de envío y respuestas", "Estado de envio e respostas", "Κατάσταση αποστολής και απαντήσεις" } },
            { "Erinnerungen und Fristen", new[] { "Erinnerungen und Fristen", "Напоминания и сроки", "Reminders and deadlines", "Herinneringen en termijnen", "Rappels et délais", "Recordatorios y plazos", "Lembretes e prazos", "Υπενθυμίσεις και προθεσμίες" } },
            { "Erinnerung erstellen/senden", new[] { "Erinnerung erstellen/senden", "Создать/отправить напоминание", "Create/send reminder", "Herinnering maken/verzenden", "Créer/envoyer un rappel", "Crear/enviar recordatorio", "Criar/enviar lembrete", "Δημιουργία/αποστολή υπενθύμισης" } },
            { "Vereinsverzeichnis und Kontaktdaten", new[] { "Vereinsverzeichnis und Kontaktdaten", "Справочник клубов и контакты", "Club directory and contact details", "Verenigingsregister en contactgegevens", "Annuaire des clubs et coordonnées", "Directorio de clubes y contactos", "Diretório de clubes e contactos", "Κατάλογος συλλόγων και στοιχεία επικοινωνίας" } },
            { "W-zu-W-/Excel-Starterlistenaustausch", new[] { "W-zu-W-/Excel-Starterlistenaustausch", "Обмен стартовыми списками W-W/Excel", "W-to-W/Excel starter list exchange", "W-naar-W-/Excel-uitwisseling van startlijsten", "Échange des listes de départ W-W/Excel", "Intercambio de listas de salida W-W/Excel", "Troca de listas de partida W-W/Excel", "Ανταλλαγή λιστών εκκίνησης W-W/Excel" } },
            { "E-Mail- und Ausgabeeinstellungen", new[] { "E-Mail- und Ausgabeeinstellungen", "Настройки e-mail и вывода", "E-mail and output settings", "E-mail- en uitvoerinstellingen", "Paramètres e-mail et sortie", "Ajustes de correo y salida", "Definições de e-mail e saída", "Ρυθμίσεις e-mail και εξόδου" } },
            { "Wettkampf und Inhalt", new[] { "Wettkampf und Inhalt", "Соревнование и содержание", "Competition and content", "Wedstrijd en inhoud", "Compétition et contenu", "Competición y contenido", "Competição e conteúdo", "Αγώνας και περιεχόμενο" } },
            { "Vereine auswählen", new[] { "Vereine auswählen", "Выбрать клубы", "Choose clubs", "Verenigingen kiezen", "Choisir les clubs", "Elegir clubes", "Escolher clubes", "Επιλογή συλλόγων" } },
            { "Vorschau und Ausgabe", new[] { "Vorschau und Ausgabe", "Просмотр и вывод", "Preview and output", "Voorbeeld en uitvoer", "Aperçu et sortie", "Vista previa y salida", "Pré-visualização e saída", "Προεπισκόπηση και έξοδος" } },
            { "Wettkampf", new[] { "Wettkampf", "Соревнование", "Competition", "Wedstrijd", "Compétition", "Competición", "Competição", "Αγώνας" } },
            { "Termin", new[] { "Termin", "Дата", "Date", "Datum", "Date", "Fecha", "Data", "Ημερομηνία" } },
            { "Beginn", new[] { "Beginn", "Начало", "Start time", "Aanvang", "Début", "Comienzo", "Início", "Έναρξη" } },
            { "Austragungsort", new[] { "Austragungsort", "Место проведения", "Venue", "Locatie", "Lieu", "Sede", "Local", "Τόπος διεξαγωγής" } },
            { "Ort", new[] { "Ort", "Город", "City", "Plaats", "Ville", "Ciudad", "Localidade", "Πόλη" } },
            { "Disziplinen", new[] { "Disziplinen", "Дисциплины", "Disciplines", "Disciplines", "Disciplines", "Disciplinas", "Disciplinas", "Αγωνίσματα" } },
            { "Startgeld", new[] { "Startgeld", "Стартовый взнос", "Entry fee", "Inschrijfgeld", "Droit d’inscription", "Cuota de inscripción", "Taxa de inscrição", "Παράβολο συμμετοχής" } },
            { "Meldeschluss", new[] { "Meldeschluss", "Окончание заявок", "Entry deadline", "Sluiting inschrijving", "Clôture des inscriptions", "Cierre de inscripción", "Fim das inscrições", "Λήξη δηλώσεων" } },
            { "Ansprechpartner", new[] { "Ansprechpartner", "Контактное лицо", "Contact person", "Contactpersoon", "Contact", "Persona de contacto", "Pessoa de contacto", "Υπεύθυνος επικοινωνίας" } },
            { "Kontakt", new[] { "Kontakt", "Контакт", "Contact", "Contact", "Contact", "Contacto", "Contacto", "Επικοινωνία" } },
            { "Antwort-E-Mail", new[] { "Antwort-E-Mail", "E-mail для ответа", "Reply e-mail", "Antwoord-e-mail", "E-mail de réponse", "Correo de respuesta", "E-mail de resposta", "E-mail απάντησης" } },
            { "Zusätzliche Hinweise", new[] { "Zusätzliche Hinweise", "Дополнительные сведения", "Additional notes", "Aanvullende opmerkingen", "Remarques supplémentaires", "Notas adicionales", "Notas adicionais", "Πρόσθετες σημειώσεις" } },
            { "Betreff", new[] { "Betreff", "Тема", "Subject", "Onderwerp", "Objet", "Asunto", "Assunto", "Θέμα" } },
            { "Einladungstext", new[] { "Einladungstext", "Текст приглашения", "Invitation text", "Uitnodigingstekst", "Texte de l’invitation", "Texto de la invitación", "Texto do convite", "Κείμενο πρόσκλησης" } },
            { "E-Mail-Text", new[] { "E-Mail-Text", "Текст письма", "E-mail text", "E-mailtekst", "Texte de l’e-mail", "Texto del correo", "Texto do e-mail", "Κείμενο e-mail" } },
            { "Auswahl", new[] { "Auswahl", "Выбор", "Select", "Keuze", "Choix", "Selección", "Seleção", "Επιλογή" } },
            { "Verein", new[] { "Verein", "Клуб", "Club", "Vereniging", "Club", "Club", "Clube", "Σύλλογος" } },
            { "Vereine", new[] { "Vereine", "Клубы", "Clubs", "Verenigingen", "Clubs", "Clubes", "Clubes", "Σύλλογοι" } },
            { "Versandart", new[] { "Versandart", "Способ отправки", "Dispatch method", "Verzendwijze", "Mode d’envoi", "Forma de envío", "Forma de envio", "Τρόπος αποστολής" } },
            { "Status", new[] { "Status", "Статус", "Status", "Status", "Statut", "Estado", "Estado", "Κατάσταση" } },
            { "Zugesagt", new[] { "Zugesagt", "Подтверждено", "Accepted", "Toegezegd", "Accepté", "Aceptado", "Aceite", "Αποδοχή" } },
            { "Abgesagt", new[] { "Abgesagt", "Отказ", "Declined", "Afgezegd", "Refusé", "Rechazado", "Recusado", "Άρνηση" } },
            { "Starterliste eingegangen", new[] { "Starterliste eingegangen", "Стартовый список получен", "Starter list received", "Startlijst ontvangen", "Liste de départ reçue", "Lista de salida recibida", "Lista de partida recebida", "Η λίστα εκκίνησης ελήφθη" } },
            { "Keine E-Mail-Adresse", new[] { "Keine E-Mail-Adresse", "Нет адреса e-mail", "No e-mail address", "Geen e-mailadres", "Pas d’adresse e-mail", "Sin dirección de correo", "Sem endereço de e-mail", "Χωρίς διεύθυνση e-mail" } },
            { "Über mein normales E-Mail-Programm", new[] { "Über mein normales E-Mail-Programm", "Через мою обычную почтовую программу", "Through my normal e-mail program", "Via mijn gewone e-mailprogramma", "Par mon logiciel de messagerie habituel", "Con mi programa de correo habitual", "Pelo meu programa de e-mail habitual", "Μέσω του συνηθισμένου προγράμματος e-mail" } },
            { "Nur PDF-Einladungen erstellen", new[] { "Nur PDF-Einladungen erstellen", "Только PDF-приглашения", "Create PDF invitations only", "Alleen PDF-uitnodigingen maken", "Créer uniquement des invitations PDF", "Crear solo invitaciones PDF", "Criar apenas convites PDF", "Μόνο προσκλήσεις PDF" } },
            { "Zusätzlich W-zu-W-Pakete erstellen", new[] { "Zusätzlich W-zu-W-Pakete erstellen", "Дополнительно создать пакеты W-W", "Also create W-to-W packages", "Ook W-naar-W-pakketten maken", "Créer aussi des paquets W-W", "Crear también paquetes W-W", "Criar também pacotes W-W", "Δημιουργία και πακέτων W-W" } },
            { "Vorschau anzeigen", new[] { "Vorschau anzeigen", "Показать просмотр", "Show preview", "Voorbeeld tonen", "Afficher l’aperçu", "Mostrar vista previa", "Mostrar pré-visualização", "Εμφάνιση προεπισκόπησης" } },
            { "Einladungen jetzt erstellen", new[] { "Einladungen jetzt erstellen", "Создать приглашения сейчас", "Create invitations now", "Uitnodigingen nu maken", "Créer les invitations maintenant", "Crear invitaciones ahora", "Criar convites agora", "Δημιουργία προσκλήσεων τώρα" } },
            { "Speichern", new[] { "Speichern", "Сохранить", "Save", "Opslaan", "Enregistrer", "Guardar", "Guardar", "Αποθήκευση" } },
            { "Zurück", new[] { "Zurück", "Назад", "Back", "Terug", "Retour", "Volver", "Voltar", "Πίσω" } },
            { "Fehler", new[] { "Fehler", "Ошибка", "Error", "Fout", "Erreur", "Error", "Erro", "Σφάλμα" } }
        };

        /// <summary>
        /// W2007PdfWriter and LocalizeBuiltIn both call this. PDF labels and template texts are
        /// therefore translated the same way as the rest of this module's UI.
        /// </summary>
        internal static string T(string key) { return W500Localization.Pick(Texts, key); }

        /// <summary>
        /// A built-in template shows its texts in the UI language; the copy keeps the Id, so
        /// choosing it still finds the stored template. Own templates stay as they were written.
        /// </summary>
        internal static W2007InvitationTemplateRecord LocalizeBuiltIn(W2007InvitationTemplateRecord t)
        {
            // Null, the user's own templates, and any template while CurrentIndex is 0 (the German
            // column) come back as the same instance, not a copy. The built-ins are already
            // written in German, so index 0 needs no lookup.
            if (t == null || !t.BuiltIn || W500Localization.CurrentIndex == 0) return t;
            // Each field is looked up as one whole key, so a translated entry must match the
            // entire stored string exactly, line breaks included. Any translation must keep the
            // German tokens such as {Wettkampf} and {Meldeschluss} unchanged, because Personalize
            // replaces only those exact tokens. Keeping the Id lets the chosen copy be matched to
            // the stored built-in.
            return new W2007InvitationTemplateRecord { Id = t.Id, BuiltIn = true, Name = T(t.Name), Subject = T(t.Subject), InvitationText = T(t.InvitationText), MailBody = T(t.MailBody) };
        }
    }
}
