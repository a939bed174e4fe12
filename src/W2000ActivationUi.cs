/*
 * Builds the dialog that gathers customer details and logos for an activation request, and imports
 * signed licence responses. Show first checks the installed role; ShowCore then loads the saved
 * profile and any pending request from a W2000ActivationRequestStore rooted in the edition's data
 * folder. Its buttons save the profile, prepare a request, export it as a .lzmreq file, open
 * e-mail or WhatsApp and record that the file was sent. ImportLicense reads a .wliz file and
 * verifies format 5 or 6 responses aimed at this installation. It shows a preview through
 * ConfirmResponse and only then hands the file to W6320Activation.ImportFile. The provider's
 * activation address is kept in a small text file in the same data folder.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Net.Mail;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Windows.Forms;
namespace SchiesssportManagerW {
/// <summary>
/// Stateless helper: every call to Show builds a fresh form and store, so nothing is kept between
/// dialogs except what the store and the recipient file write to disk.
/// </summary>
internal static class W2000ActivationUi {
    /// <summary>
    /// Forwards the eight language variants (German first, then Russian, English, Dutch, French,
    /// Spanish, Portuguese, Greek) to W1101LicenseWords.L, which picks the one to display.
    /// </summary>
    internal static string L(params string[] values) { return W1101LicenseWords.L(values); }
    /// <summary>
    /// The title depends on the activation guide state. When it is Full, the dialog is framed as
    /// customer data and licence management; otherwise it is framed as activation. The Show error
    /// boxes and the confirmation prompts reuse this value.
    /// </summary>
    internal static string Title { get { return W1130ActivationGuide.ReadState()==W1130GuideState.Full ? W2530Navigation.T("Kundendaten und Lizenzverwaltung") : L("Freischaltung und Kundendaten","Активация и данные клиента","Activation and customer details","Activering en klantgegevens","Activation et coordonnées","Activación y datos del cliente","Ativação e dados do cliente","Ενεργοποίηση και στοιχεία πελάτη"); } }
    /// <summary>
    /// Data folder shared by the request store and the recipient file "freischalt-email.txt", so
    /// both always refer to the same edition subfolder.
    /// </summary>
    static string Root { get { return W1703DataSeparation.DataRoot(W1703EditionConfig.DataSubfolder); } }
    /// <summary>
    /// With club true, returns the saved organisation name. Otherwise it returns street, a newline,
    /// then postal code and city, trimmed, so an empty street leaves only "12345 Town". It returns
    /// the fallback when there is no verified identity, when the edition requires the client role,
    /// or when loading the profile throws. An empty stored value is returned as it is, not replaced
    /// by the fallback.
    /// </summary>
    internal static string ContactValue(bool club, string fallback) { var identity=W6320Activation.VerifiedPersonalIdentity; if(identity==null || W1703EditionConfig.RequiresClientRole) return fallback; try { var profile=new W2000ActivationRequestStore(Root).LoadProfile(identity); return club ? profile.OrganizationName : (profile.Street+"\n"+profile.PostalCode+" "+profile.City).Trim(); } catch { return fallback; } }
    /// <summary>
    /// Like ContactValue, but it also falls back when the licence does not allow editing the name,
    /// so a fixed licensed name wins over the saved profile.
    /// </summary>
    internal static string NameValue(bool first, string fallback) { var identity=W6320Activation.VerifiedPersonalIdentity; if(identity==null || !identity.NameEditable || W1703EditionConfig.RequiresClientRole) return fallback; try { var profile=new W2000ActivationRequestStore(Root).LoadProfile(identity); return first ? profile.FirstName : profile.LastName; } catch { return fallback; } }
    /// <summary>
    /// Three-step instructions shown in the intro label and again in the confirmation before a new
    /// request is created.
    /// </summary>
    static string Info { get { return L("1. Daten und Logos prüfen · 2. Anfrage speichern und als Anhang senden · 3. WLIZ übernehmen. Verein ODER Vor- und Nachname sind erforderlich; Kontakte sind freiwillig. Bei neuer Freischaltung bleiben Verein und bestätigte Logos fest; Name und Anschrift sind änderbar.","1. Проверьте данные и логотипы · 2. Сохраните запрос и отправьте вложением · 3. Импортируйте WLIZ. Укажите клуб ИЛИ имя и фамилию; контакты необязательны. Новая лицензия закрепляет клуб и логотипы; имя и адрес можно менять.","1. Check details and logos · 2. Save the request and send it as an attachment · 3. Import WLIZ. A club OR first and last name is required; contact details are optional. New activation fixes the club and approved logos; name and address stay editable.","1. Controleer gegevens en logo’s · 2. Sla de aanvraag op en stuur als bijlage · 3. Importeer WLIZ. Club OF voor- en achternaam vereist; contactgegevens optioneel. Nieuwe activering legt club en goedgekeurde logo’s vast; naam en adres blijven wijzigbaar.","1. Vérifiez données et logos · 2. Enregistrez et envoyez la demande en pièce jointe · 3. Importez WLIZ. Club OU prénom et nom requis ; coordonnées facultatives. La nouvelle activation fixe le club et les logos approuvés ; nom et adresse restent modifiables.","1. Revise datos y logotipos · 2. Guarde la solicitud y envíela como adjunto · 3. Importe WLIZ. Se requiere club O nombre y apellidos; contacto opcional. La nueva activación fija el club y los logotipos aprobados; nombre y dirección editables.","1. Confira dados e logótipos · 2. Guarde o pedido e envie como anexo · 3. Importe WLIZ. Clube OU nome e apelido obrigatórios; contactos opcionais. A nova ativação fixa o clube e os logótipos aprovados; nome e morada editáveis.","1. Ελέγξτε στοιχεία και λογότυπα · 2. Αποθηκεύστε και στείλτε ως συνημμένο · 3. Εισαγάγετε WLIZ. Απαιτείται σύλλογος Ή όνομα και επώνυμο· επαφή προαιρετική. Η νέα άδεια δεσμεύει σύλλογο και εγκεκριμένα λογότυπα· όνομα και διεύθυνση αλλάζουν."); } }

    /// <summary>
    /// Default entry point: opens the normal activation view rather than the device-transfer view.
    /// </summary>
    internal static void Show(IWin32Window owner) { Show(owner,false); }
    /// <summary>
    /// moveRequest pre-ticks the transfer checkbox, uses the move title, and keeps the request
    /// buttons visible even when the full version is already active.
    /// </summary>
    internal static void Show(IWin32Window owner,bool moveRequest) {
        // Only an installation with the W1 role and no pending role change gets this dialog; any
        // other installation sees the client help text and returns.
        if(!W1703InstalledRole.IsW1 || W1101RoleSetup.RoleChangePending) { MessageBox.Show(owner,W1130GuideWords.T("ClientHelp"),Title); return; }
        // Any exception while building or running the dialog, for example an unreadable recipient
        // file, ends in a warning box rather than reaching the caller.
        try { ShowCore(owner,moveRequest); }
        catch(Exception e) { MessageBox.Show(owner,e.Message,Title,MessageBoxButtons.OK,MessageBoxIcon.Warning); }
    }
    /// <summary>
    /// Builds and runs the modal dialog. Every closure below shares the same store, installation
    /// ID, text boxes, logo selection and pending variable, so a button acts on what the user
    /// currently sees.
    /// </summary>
    static void ShowCore(IWin32Window owner,bool moveRequest) {
        // The profile is loaded for the verified identity, which may be null before the first
        // activation.
        var store=new W2000ActivationRequestStore(Root); var licensed=W6320Activation.VerifiedPersonalIdentity; var profile=store.LoadProfile(licensed);
        // Logo files on disk seed the selection only once: collect always sets
        // LogoSelectionInitialized to true, so after the first save the stored choice (including
        // an empty one) is kept. A licence with fixed logos never takes them from the files.
        if(!profile.LogoSelectionInitialized && (licensed==null || !licensed.LogosFixed)) {
            profile.LogoLeftPngBase64=InitialLogo(W1102LeftLogo.UserLogoPath(W1703EditionConfig.DataSubfolder));
            profile.LogoRightPngBase64=InitialLogo(W1703RightLogo.UserLogoPath(W1703EditionConfig.DataSubfolder));
        }
        // Read once; the request, export, confirm and pending look-ups in this dialog all use this
        // same installation ID.
        string installation=W6320ProLicense.InstallationId;
        // Full-version management mode applies only when the dialog was not opened for a device
        // move and the guide reports Full. It hides request-related inputs and buttons.
        bool managingFull=!moveRequest && W1130ActivationGuide.ReadState()==W1130GuideState.Full;
        // The form is created before the using block; the using then owns it, so it is disposed
        // when ShowCore leaves, including on exceptions.
        var form=new Form(); form.Text=moveRequest ? W1101LicenseWords.Move : Title; form.ClientSize=new Size(960,760); form.MinimumSize=new Size(450,430); form.StartPosition=FormStartPosition.CenterParent; form.AutoScaleMode=AutoScaleMode.Dpi;
        using(form) {
        // Keep the complete dialog within the working area of the owner's monitor.
        var wa=Screen.FromControl(owner as Control ?? form).WorkingArea; form.Size=new Size(Math.Min(form.Width,wa.Width-24),Math.Min(form.Height,wa.Height-24));
        // Three rows: the intro sizes to its text, the field area takes all remaining height, and
        // the button strip has a fixed height of 175 pixels.
        var table=new TableLayoutPanel(); table.Dock=DockStyle.Fill; table.ColumnCount=1; table.RowCount=3; table.Padding=new Padding(12); table.Tag="NO_LOCALIZE;NO_NUMBER"; table.RowStyles.Add(new RowStyle(SizeType.AutoSize)); table.RowStyles.Add(new RowStyle(SizeType.Percent,100f)); table.RowStyles.Add(new RowStyle(SizeType.Absolute,175f));
        // In management mode the intro says no new activation is needed. A licence that fixes the
        // name adds the LegacyName note, matching the read-only name boxes below.
        var intro=new Label(); intro.Text=(managingFull ? W2530Navigation.T("Die Vollversion ist bereits freigeschaltet. Hier verwaltest du deine Kundendaten. Eine erneute Freischaltung ist nicht erforderlich.") : Info)+(licensed!=null && !licensed.NameEditable ? "\r\n"+V6Words("LegacyName") : ""); intro.AutoSize=true; intro.Dock=DockStyle.Fill; intro.Padding=new Padding(4,4,4,10); intro.Tag="NO_LOCALIZE;NO_NUMBER";
        var fields=new FlowLayoutPanel(); fields.Dock=DockStyle.Fill; fields.AutoScroll=true; fields.WrapContents=true; fields.Tag="NO_LOCALIZE;NO_NUMBER";
        var boxes=new Dictionary<string,TextBox>(); var panels=new List<Panel>();
        // Adds one labelled text box inside its own panel. It registers the box under its key
        // (Dictionary.Add throws on a repeated key) and the panel in the list that resize re-lays
        // out. The box starts 28 pixels down and allows 512 characters.
        Action<string,string,string> add=delegate(string key,string title,string value){ var panel=new Panel(); panel.Height=66; panel.Margin=new Padding(4); panel.Tag="NO_LOCALIZE;NO_NUMBER"; var label=new Label(); label.Text=title; label.AutoSize=true; label.Location=new Point(0,0); label.Tag="NO_LOCALIZE;NO_NUMBER"; var box=new TextBox(); box.Text=value ?? ""; box.Location=new Point(0,28); box.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right; box.MaxLength=512; box.Tag="NO_LOCALIZE;NO_NUMBER"; panel.Controls.Add(label); panel.Controls.Add(box); fields.Controls.Add(panel); panels.Add(panel); boxes.Add(key,box); };
        // The proof box always starts empty and alone allows up to 24000 characters. The recipient
        // box is filled from the saved file, so a damaged file stops the dialog before it opens.
        add("FirstName",L("Vorname","Имя","First name","Voornaam","Prénom","Nombre","Nome","Όνομα"),profile.FirstName); add("LastName",L("Nachname","Фамилия","Last name","Achternaam","Nom","Apellidos","Apelido","Επώνυμο"),profile.LastName); add("Street",L("Straße / Hausnummer","Улица / дом","Street / number","Straat / nummer","Rue / numéro","Calle / número","Rua / número","Οδός / αριθμός"),profile.Street); add("PostalCode",L("Postleitzahl","Индекс","Postal code","Postcode","Code postal","Código postal","Código postal","Ταχυδρομικός κώδικας"),profile.PostalCode); add("City",L("Wohnort","Город","City","Woonplaats","Ville","Ciudad","Localidade","Πόλη"),profile.City); add("Email","E-Mail",profile.Email); add("Phone",L("Mobil / WhatsApp","Мобильный / WhatsApp","Mobile / WhatsApp","Mobiel / WhatsApp","Mobile / WhatsApp","Móvil / WhatsApp","Telemóvel / WhatsApp","Κινητό / WhatsApp"),profile.Phone); add("OrganizationName",L("Vereinsname","Название клуба","Club name","Clubnaam","Nom du club","Nombre del club","Nome do clube","Όνομα συλλόγου"),profile.OrganizationName); add("OrganizationPostalCode",L("Verein: Postleitzahl","Клуб: индекс","Club: postal code","Club: postcode","Club : code postal","Club: código postal","Clube: código postal","Σύλλογος: ΤΚ"),profile.OrganizationPostalCode); add("OrganizationCity",L("Verein: Ort","Клуб: город","Club: city","Club: plaats","Club : ville","Club: ciudad","Clube: localidade","Σύλλογος: πόλη"),profile.OrganizationCity); add("OrganizationEmail",L("Verein: E-Mail","Клуб: E-Mail","Club: email","Club: e-mail","Club : e-mail","Club: correo","Clube: e-mail","Σύλλογος: e-mail"),profile.OrganizationEmail); add("CustomerReference",L("Kundennummer (optional)","Номер клиента (необязательно)","Customer reference (optional)","Klantnummer (optioneel)","Référence client (facultatif)","Referencia cliente (opcional)","Referência cliente (opcional)","Αριθμός πελάτη (προαιρετικό)"),profile.CustomerReference); add("OrderReference",L("Auftragsnummer (optional)","Номер заказа (необязательно)","Order reference (optional)","Ordernummer (optioneel)","Référence commande (facultatif)","Referencia pedido (opcional)","Referência pedido (opcional)","Αριθμός παραγγελίας (προαιρετικό)"),profile.OrderReference); add("Proof",V6Words("OptionalProof"),""); boxes["Proof"].MaxLength=24000; add("Recipient",L("Freischalt-E-Mail (optional, vom Anbieter)","E-mail активации (от поставщика)","Activation email (optional, from provider)","Activerings-e-mail (optioneel, aanbieder)","E-mail activation (facultatif, fournisseur)","Correo activación (opcional, proveedor)","E-mail ativação (opcional, fornecedor)","E-mail ενεργοποίησης (προαιρετικό, πάροχος)"),ReadRecipient());
        // Name boxes are read-only only when a verified licence exists and does not allow editing
        // the name. Without a licence everything stays editable.
        boxes["FirstName"].ReadOnly=licensed!=null && !licensed.NameEditable; boxes["LastName"].ReadOnly=licensed!=null && !licensed.NameEditable;
        // Same rule for the four club fields, driven by OrganizationEditable.
        foreach(string key in new string[]{"OrganizationName","OrganizationPostalCode","OrganizationCity","OrganizationEmail"}) boxes[key].ReadOnly=licensed!=null && !licensed.OrganizationEditable;
        // The current logo choices live in these locals. The LogoPanel callbacks overwrite them
        // and collect reads them, so saving always uses the last picked or removed logo.
        string selectedLeft=profile.LogoLeftPngBase64; string selectedRight=profile.LogoRightPngBase64; bool logoLocked=licensed!=null && licensed.LogosFixed;
        // Both logo panels join the panels list so resize gives them the column width; their
        // height is set by their own Resize handler.
        var leftPanel=LogoPanel(form,true,selectedLeft,logoLocked,delegate(string value){ selectedLeft=value; }); var rightPanel=LogoPanel(form,false,selectedRight,logoLocked,delegate(string value){ selectedRight=value; }); panels.Add(leftPanel); panels.Add(rightPanel); fields.Controls.Add(leftPanel); fields.Controls.Add(rightPanel);
        var move=new CheckBox(); move.Text=V6Words("RequestMove"); move.Checked=moveRequest; move.AutoSize=true; move.Tag="NO_LOCALIZE;NO_NUMBER";
        // The W2100_MOVE tag tells resize to stack the note under the wrapped checkbox instead of
        // treating this panel as label plus text box.
        var movePanel=new Panel(); movePanel.Height=72; movePanel.Margin=new Padding(4); movePanel.Tag="NO_LOCALIZE;NO_NUMBER;W2100_MOVE"; movePanel.Controls.Add(move); panels.Add(movePanel); fields.Controls.Add(movePanel); var moveNote=new Label(); moveNote.Text=V6Words("MoveOptional"); moveNote.AutoSize=true; moveNote.Top=27; moveNote.Tag="NO_LOCALIZE;NO_NUMBER"; movePanel.Controls.Add(moveNote);
        // The seat value is clamped to the spinner range: 12 additional workstations show as 10,
        // and -1 shows as 0.
        var seats=new W3DataTools.NumberBox(); seats.Minimum=0; seats.Maximum=10; seats.Value=Math.Max(0,Math.Min(10,W6320Activation.AdditionalWorkstations));
        var seatPanel=new Panel(); seatPanel.Height=66; seatPanel.Margin=new Padding(4); seatPanel.Tag="NO_LOCALIZE;NO_NUMBER"; seatPanel.Controls.Add(new Label(){Text=L("Zusätzliche W2-Plätze (0 bis 10)","Дополнительные места W2 (0–10)","Additional W2 seats (0 to 10)","Extra W2-plaatsen (0 tot 10)","Postes W2 supplémentaires (0 à 10)","Puestos W2 adicionales (0 a 10)","Postos W2 adicionais (0 a 10)","Πρόσθετες θέσεις W2 (0 έως 10)"),AutoSize=true,Tag="NO_LOCALIZE;NO_NUMBER"}); seats.Location=new Point(0,28); seats.Width=110; seatPanel.Controls.Add(seats); panels.Add(seatPanel); fields.Controls.Add(seatPanel);
        // Hides the panels holding the proof and recipient boxes (each box's Parent is its panel),
        // plus the move and seat panels. Their values are still read by Save, but the request
        // buttons that use them are not created in this mode.
        if(managingFull) { boxes["Proof"].Parent.Visible=false; boxes["Recipient"].Parent.Visible=false; movePanel.Visible=false; seatPanel.Visible=false; }
        // The flow break keeps the status label on its own line so the buttons start below it.
        var bottom=new FlowLayoutPanel(); bottom.Dock=DockStyle.Fill; bottom.AutoSize=false; bottom.AutoScroll=true; bottom.WrapContents=true; bottom.Tag="NO_LOCALIZE;NO_NUMBER"; var status=new Label(); status.AutoSize=true; status.Padding=new Padding(4,4,4,8); status.Tag="NO_LOCALIZE;NO_NUMBER"; bottom.Controls.Add(status); bottom.SetFlowBreak(status,true); W2000PendingActivationRequest pending=store.LoadPending(installation,licensed);
        // The status line shows "no request", or the request ID with the sent state. An activated
        // licence ID replaces that with the full-version text, and management mode shows only the
        // full-version text. It also reloads pending, so the "sent" button uses the latest
        // request.
        Action refresh=delegate{ pending=store.LoadPending(installation,W6320Activation.VerifiedPersonalIdentity); status.Text=pending==null ? L("Noch keine gespeicherte Anfrage.","Сохранённых запросов нет.","No saved request yet.","Nog geen opgeslagen aanvraag.","Aucune demande enregistrée.","Sin solicitud guardada.","Nenhum pedido guardado.","Δεν υπάρχει αποθηκευμένο αίτημα.") : "ID: "+pending.RequestId+" · "+(pending.Sent ? L("Versand von Ihnen bestätigt","Отправка подтверждена вами","Sending confirmed by you","Verzending door u bevestigd","Envoi confirmé par vous","Envío confirmado por usted","Envio confirmado por si","Η αποστολή επιβεβαιώθηκε από εσάς") : L("Versand noch nicht bestätigt","Отправка не подтверждена","Sending not yet confirmed","Verzending nog niet bevestigd","Envoi non confirmé","Envío no confirmado","Envio não confirmado","Η αποστολή δεν επιβεβαιώθηκε")); if(pending!=null && !string.IsNullOrEmpty(pending.ActivatedLicenseId)) status.Text="ID: "+pending.RequestId+" · "+W1101LicenseWords.Full; if(managingFull) status.Text=W1101LicenseWords.Full; };
        // Snapshots every field and both logo selections into a new profile. It always marks logo
        // selection as initialized, so files on disk stop seeding logos after a save.
        Func<W2000ActivationProfile> collect=delegate{ return new W2000ActivationProfile(){ FirstName=boxes["FirstName"].Text, LastName=boxes["LastName"].Text, Street=boxes["Street"].Text, PostalCode=boxes["PostalCode"].Text, City=boxes["City"].Text, Email=boxes["Email"].Text, Phone=boxes["Phone"].Text, OrganizationName=boxes["OrganizationName"].Text, OrganizationPostalCode=boxes["OrganizationPostalCode"].Text, OrganizationCity=boxes["OrganizationCity"].Text, OrganizationEmail=boxes["OrganizationEmail"].Text, CustomerReference=boxes["CustomerReference"].Text, OrderReference=boxes["OrderReference"].Text, LogoLeftPngBase64=selectedLeft, LogoRightPngBase64=selectedRight, LogoSelectionInitialized=true}; };
        // Every button runs its action and then refresh. If the action throws, the message is
        // shown and refresh is skipped, so the status keeps its previous text.
        Action<string,Action> button=delegate(string text,Action action){ var b=new Button(); b.Text=text; b.AutoSize=true; b.MinimumSize=new Size(0,36); b.Margin=new Padding(4); b.Tag="NO_LOCALIZE;NO_NUMBER"; b.Click+=delegate{ try { action(); refresh(); } catch(Exception e) { MessageBox.Show(form,e.Message,Title,MessageBoxButtons.OK,MessageBoxIcon.Warning); } }; bottom.Controls.Add(b); };
        // The profile is saved before the recipient, so an invalid address still leaves the
        // profile stored and only the address save fails with the warning.
        button(L("Daten speichern","Сохранить данные","Save details","Gegevens opslaan","Enregistrer les données","Guardar datos","Guardar dados","Αποθήκευση στοιχείων"),delegate{ store.SaveProfile(collect(),W6320Activation.VerifiedPersonalIdentity); SaveRecipient(boxes["Recipient"].Text); });
        if(!managingFull) {
        // Refuses while the licence is deactivated. It asks for confirmation with Cancel as the
        // default, then prepares the request from the collected profile, seat count, proof text
        // and transfer checkbox, and keeps the result in pending.
        button(L("Neue Anfrage erstellen","Создать новый запрос","Create new request","Nieuwe aanvraag maken","Créer une demande","Crear nueva solicitud","Criar novo pedido","Νέο αίτημα"),delegate{ if(W1101LicenseMove.IsDeactivated) throw new InvalidOperationException(W1130GuideWords.T("MoveHelp")); if(MessageBox.Show(form,Info,Title,MessageBoxButtons.OKCancel,MessageBoxIcon.Information,MessageBoxDefaultButton.Button2)!=DialogResult.OK) return; pending=store.PrepareRequest(collect(),installation,W1703EditionConfig.UpdateTransportVersion,"A02533",(int)seats.Value,boxes["Proof"].Text,true,W6320Activation.VerifiedPersonalIdentity,move.Checked); });
        // Reloads the pending request and, when none exists, throws with the current status text
        // as the message. It returns the chosen path, or null when the save dialog is cancelled.
        // The default file name is "W-" plus the request ID plus ".lzmreq", e.g. "W-123.lzmreq"
        // for request ID 123.
        Func<string> export=delegate{ pending=store.LoadPending(installation,W6320Activation.VerifiedPersonalIdentity); if(pending==null) throw new InvalidOperationException(status.Text); using(var dialog=new SaveFileDialog()){ dialog.Filter="LZM (*.lzmreq)|*.lzmreq"; dialog.FileName="W-"+pending.RequestId+".lzmreq"; dialog.OverwritePrompt=true; if(dialog.ShowDialog(form)!=DialogResult.OK) return null; store.ExportPending(dialog.FileName,pending.RequestId,installation,W6320Activation.VerifiedPersonalIdentity); return dialog.FileName; } };
        button(L("Anfrage speichern","Сохранить запрос","Save request","Aanvraag opslaan","Enregistrer demande","Guardar solicitud","Guardar pedido","Αποθήκευση αιτήματος"),delegate{ export(); });
        // Copies the request text of the current pending request; with no pending request the
        // click does nothing.
        button(W1101LicenseWords.Copy,delegate{ pending=store.LoadPending(installation,W6320Activation.VerifiedPersonalIdentity); if(pending!=null) Clipboard.SetText(pending.RequestText); });
        // For e-mail, the address is validated before export, so a bad address stops before any
        // save dialog. Opening the mail or WhatsApp link attaches nothing: the note and the saved
        // path tell the user to attach the file themselves, and cancelling that note opens
        // nothing.
        Action<bool> send=delegate(bool email){ string recipient=email ? ValidateRecipient(boxes["Recipient"].Text) : ""; string saved=export(); if(saved==null) return; string note=L("Die gespeicherte .lzmreq bitte selbst als Dateianhang hinzufügen und senden. Das Öffnen von WhatsApp/E-Mail ist noch kein Versand.","Добавьте сохранённый .lzmreq вложением и отправьте. Открытие WhatsApp/E-Mail не означает отправку.","Attach the saved .lzmreq file yourself and send it. Opening WhatsApp/email does not send the request.","Voeg het opgeslagen .lzmreq-bestand zelf als bijlage toe en verzend. WhatsApp/e-mail openen is nog geen verzending.","Ajoutez vous-même le fichier .lzmreq enregistré et envoyez-le. Ouvrir WhatsApp/e-mail ne signifie pas envoyer.","Adjunte el archivo .lzmreq guardado y envíelo. Abrir WhatsApp/correo no envía la solicitud.","Anexe o ficheiro .lzmreq guardado e envie. Abrir WhatsApp/e-mail não envia o pedido.","Επισυνάψτε το αποθηκευμένο .lzmreq και στείλτε το. Το άνοιγμα WhatsApp/e-mail δεν είναι αποστολή."); if(MessageBox.Show(form,note+"\r\n\r\n"+saved,Title,MessageBoxButtons.OKCancel,MessageBoxIcon.Information)!=DialogResult.OK) return; MainForm.ShellOpen(email ? "mailto:"+Uri.EscapeDataString(recipient)+"?subject=W%20Freischaltung" : "https://wa.me/490000000000"); };
        button("WhatsApp",delegate{ send(false); });
        button("E-Mail",delegate{ send(true); });
        // Marks the request as sent only after an explicit Yes (No is the default). It uses the
        // pending value from the last refresh or export and does nothing when there is none.
        button(L("Ich habe die Datei versendet","Я отправил файл","I have sent the file","Ik heb het bestand verstuurd","J’ai envoyé le fichier","He enviado el archivo","Enviei o ficheiro","Έστειλα το αρχείο"),delegate{ if(pending!=null && MessageBox.Show(form,L("Versand wirklich erfolgt?","Файл действительно отправлен?","Was the file actually sent?","Is het bestand echt verstuurd?","Le fichier a-t-il été envoyé ?","¿Se envió realmente el archivo?","O ficheiro foi mesmo enviado?","Στάλθηκε πράγματι το αρχείο;"),Title,MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2)==DialogResult.Yes) store.ConfirmSent(pending.RequestId,installation,W6320Activation.VerifiedPersonalIdentity); });
        }
        // ImportLicense returns null when the user cancels the preview. Otherwise its message is
        // shown, and the dialog closes only after a successful import.
        button(managingFull ? W2530Navigation.T("Vorhandene Lizenzdatei verwalten") : W1101LicenseWords.Import,delegate{ using(var dialog=new OpenFileDialog()){ dialog.Filter="W (*.wliz)|*.wliz"; dialog.CheckFileExists=true; if(dialog.ShowDialog(form)==DialogResult.OK){ var result=ImportLicense(form,dialog.FileName); if(result!=null){ MessageBox.Show(form,result.Message,Title); if(result.Success) form.Close(); } } } });
        button(W500Localization.ProgramText("Schließen"),delegate{ form.Close(); });
        // Lays out the field panels in one or two columns. From 710 pixels two columns are used:
        // with a 900-pixel area and a 17-pixel scrollbar, width = (900-17-12)/2-8 = 427, and never
        // less than 180. Logo panels only take the width; the move panel stacks its note; other
        // panels place inputs 4 pixels under their tallest label (at least 22) and take their
        // height from the lowest input plus 8.
        Action resize=delegate{ int columns=fields.ClientSize.Width>=710 ? 2 : 1; int width=Math.Max(180,(fields.ClientSize.Width-SystemInformation.VerticalScrollBarWidth-12)/columns-8); foreach(Panel panel in panels) { panel.Width=width; if(Convert.ToString(panel.Tag).IndexOf("W2100_LOGO",StringComparison.Ordinal)>=0){ continue; } if(Convert.ToString(panel.Tag).IndexOf("W2100_MOVE",StringComparison.Ordinal)>=0){ move.MaximumSize=new Size(width-4,0); moveNote.MaximumSize=new Size(width-4,0); moveNote.Top=move.Bottom+5; panel.Height=moveNote.Bottom+8; continue; } int labelHeight=22; foreach(Control control in panel.Controls) { Label label=control as Label; if(label!=null){ label.MaximumSize=new Size(width-4,0); labelHeight=Math.Max(labelHeight,control.PreferredSize.Height);} } int lowest=labelHeight; foreach(Control control in panel.Controls) { if(control is TextBox || control is NumericUpDown) { control.Top=labelHeight+4; if(control is TextBox) control.Width=width-4; lowest=Math.Max(lowest,control.Bottom); } } panel.Height=lowest+8; } intro.MaximumSize=new Size(Math.Max(200,form.ClientSize.Width-40),0); status.MaximumSize=intro.MaximumSize; };
        // Layout runs on every field-area resize and once when the form is shown. refresh fills
        // the status before the dialog appears.
        table.Controls.Add(intro,0,0); table.Controls.Add(fields,0,1); table.Controls.Add(bottom,0,2); form.Controls.Add(table); fields.Resize+=delegate{ resize(); }; form.Shown+=delegate{ resize(); }; refresh();
        // Shows the form modally over the owner; the code after it runs only once the dialog has
        // closed.
        W400ThemeManager.ShowDialogPrepared(form,owner);
        }
    }
    /// <summary>
    /// Reads a logo file for first-time seeding. A missing file, a file larger than 262144 bytes
    /// (256 KiB), or any read or encode failure yields "", meaning no logo.
    /// </summary>
    static string InitialLogo(string path) { try { if(!File.Exists(path) || new FileInfo(path).Length>262144) return ""; return W2100LicenseV6.EncodeLogo(File.ReadAllBytes(path)); } catch { return ""; } }
    /// <summary>
    /// Turns stored base64 into a displayable image, or null for an empty value. GDI+ needs the
    /// source stream for the life of an image loaded from it, so the decoded image is copied into a
    /// new Bitmap before both the stream and the decoded image are disposed.
    /// </summary>
    static Image PngImage(string canonical) { if(string.IsNullOrEmpty(canonical)) return null; byte[] bytes=Convert.FromBase64String(canonical); W2100LicenseV6.EncodeLogo(bytes); using(var stream=new MemoryStream(bytes,false)) using(Image decoded=Image.FromStream(stream,true,true)) return new Bitmap(decoded); }
    /// <summary>
    /// Builds one logo slot with preview, choose and remove buttons. The W2100_LOGO tag makes the
    /// main resize skip its height, which the panel's own Resize handler sets. Locked disables both
    /// buttons and swaps the size hint for the "fixed by licence" note.
    /// </summary>
    static Panel LogoPanel(Form owner,bool left,string initial,bool locked,Action<string> changed) {
        var panel=new Panel(){Height=132,Margin=new Padding(4),Tag="NO_LOCALIZE;NO_NUMBER;W2100_LOGO"}; var title=new Label(){Text=V6Words(left ? "LeftLogo" : "RightLogo"),Dock=DockStyle.Top,AutoSize=false,Height=25,Tag="NO_LOCALIZE;NO_NUMBER"};
        var row=new FlowLayoutPanel(){Dock=DockStyle.Fill,WrapContents=false,Tag="NO_LOCALIZE;NO_NUMBER"}; var picture=new PictureBox(){Width=88,Height=88,SizeMode=PictureBoxSizeMode.Zoom,Image=PngImage(initial),Tag="NO_LOCALIZE;NO_NUMBER"};
        var actions=new FlowLayoutPanel(){FlowDirection=FlowDirection.TopDown,WrapContents=false,AutoSize=true,Tag="NO_LOCALIZE;NO_NUMBER"}; var choose=new Button(){Text=V6Words("ChooseLogo"),AutoSize=true,Enabled=!locked,Tag="NO_LOCALIZE;NO_NUMBER"}; var remove=new Button(){Text=V6Words("RemoveLogo"),AutoSize=true,Enabled=!locked,Tag="NO_LOCALIZE;NO_NUMBER"}; var note=new Label(){Text=V6Words(locked ? "LogosFixed" : "LogoLimit"),AutoSize=true,MaximumSize=new Size(290,0),Tag="NO_LOCALIZE;NO_NUMBER"};
        // Decodes first, so if decoding throws the old preview and the caller's selection stay
        // unchanged. After a successful decode it swaps the image, disposes the old one, then
        // reports the new value; "" clears the preview to null.
        Action<string> assign=delegate(string value){ Image decoded=PngImage(value); Image old=picture.Image; picture.Image=decoded; if(old!=null) old.Dispose(); changed(value); };
        // Checks again that the licence does not fix the logos, then reads the chosen PNG. Files
        // of 0 bytes or over 262144 bytes are rejected; a read loop fills the buffer and a short
        // read throws. Any failure, including encoding, shows the one invalid-logo message and
        // leaves the selection unchanged.
        choose.Click+=delegate{ try { if(W6320Activation.HasLicenseFixedLogos) return; using(var dialog=new OpenFileDialog()){ dialog.Title=title.Text; dialog.Filter="PNG (*.png)|*.png"; dialog.CheckFileExists=true; if(dialog.ShowDialog(owner)!=DialogResult.OK) return; byte[] bytes; using(var source=new FileStream(dialog.FileName,FileMode.Open,FileAccess.Read,FileShare.Read)) { if(source.Length<=0 || source.Length>262144) throw new InvalidDataException(V6Words("LogoLimit")); bytes=new byte[(int)source.Length]; int offset=0; int read; while(offset<bytes.Length && (read=source.Read(bytes,offset,bytes.Length-offset))>0) offset+=read; if(offset!=bytes.Length) throw new EndOfStreamException(); } assign(W2100LicenseV6.EncodeLogo(bytes)); } } catch(Exception) { MessageBox.Show(owner,V6Words("LogoInvalid"),title.Text,MessageBoxButtons.OK,MessageBoxIcon.Warning); } };
        // Removing stores "", which collect then saves as no logo. The Disposed handler frees
        // whichever preview image is current when the panel goes away.
        remove.Click+=delegate{ if(!W6320Activation.HasLicenseFixedLogos) assign(""); }; panel.Disposed+=delegate{ if(picture.Image!=null) { picture.Image.Dispose(); picture.Image=null; } };
        actions.Controls.Add(choose); actions.Controls.Add(remove); actions.Controls.Add(note); row.Controls.Add(picture); row.Controls.Add(actions); panel.Controls.Add(row); panel.Controls.Add(title);
        // Keeps the text column beside the 88-pixel preview: a 427-pixel panel leaves max(110,
        // 427-104) = 323 pixels. The height is the title height plus at least 94 plus 8. It is set
        // only when it differs, so the Resize raised by that change ends on the next pass.
        panel.Resize+=delegate{ int actionWidth=Math.Max(110,panel.ClientSize.Width-104); note.MaximumSize=new Size(actionWidth-8,0); actions.MaximumSize=new Size(actionWidth,0); title.MaximumSize=new Size(panel.ClientSize.Width,0); title.Height=Math.Max(25,title.PreferredHeight); int preferred=Math.Max(94,choose.PreferredSize.Height+remove.PreferredSize.Height+note.PreferredSize.Height+22); int h=title.Height+preferred+8; if(panel.Height!=h) panel.Height=h; };
        return panel;
    }
    /// <summary>
    /// Maps a fixed key to its localized text; any key not in the switch throws ArgumentException
    /// rather than returning empty text.
    /// </summary>
    internal static string V6Words(string key) {
        switch(key){
            case "LegacyName": return L("Ihre bisherige Lizenz bindet weiterhin Vor- und Nachnamen.","Ваша прежняя лицензия по-прежнему закрепляет имя и фамилию.","Your existing licence still fixes first and last name.","Uw bestaande licentie legt voor- en achternaam nog steeds vast.","Votre ancienne licence fixe toujours le prénom et le nom.","Su licencia anterior sigue fijando nombre y apellidos.","A licença anterior continua a fixar nome e apelido.","Η προηγούμενη άδεια εξακολουθεί να δεσμεύει όνομα και επώνυμο.");
            case "OptionalProof": return L("Vorhandener Deaktivierungsnachweis (optional)","Имеющийся код деактивации (необязательно)","Existing deactivation proof (optional)","Bestaande deactiveringscode (optioneel)","Preuve de désactivation existante (facultatif)","Prueba de desactivación existente (opcional)","Comprovativo de desativação existente (opcional)","Υπάρχουσα απόδειξη απενεργοποίησης (προαιρετική)");
            case "RequestMove": return L("Gerätewechsel anfordern","Запросить перенос на другое устройство","Request device transfer","Apparaatwissel aanvragen","Demander un changement d’appareil","Solicitar cambio de dispositivo","Pedir mudança de dispositivo","Αίτημα αλλαγής συσκευής");
            case "MoveOptional": return L("Auf dem neuen Gerät anfordern. DraleVex bestätigt den Wechsel; ein alter Deaktivierungscode ist nicht erforderlich.","Запросите на новом устройстве. DraleVex подтверждает перенос; старый код деактивации не обязателен.","Request on the new device. DraleVex approves the transfer; no old deactivation code is required.","Vraag aan op het nieuwe apparaat. DraleVex bevestigt de wissel; een oude deactiveringscode is niet nodig.","Demandez depuis le nouvel appareil. DraleVex valide le transfert ; aucun ancien code de désactivation n’est requis.","Solicite desde el dispositivo nuevo. DraleVex confirma el traslado; no se necesita el código antiguo de desactivación.","Peça no dispositivo novo. A DraleVex confirma a transferência; não é necessário código antigo de desativação.","Ζητήστε από τη νέα συσκευή. Η DraleVex εγκρίνει τη μεταφορά· δεν απαιτείται παλιός κωδικός απενεργοποίησης.");
            case "LeftLogo": return L("Linkes Logo (PNG)","Левый логотип (PNG)","Left logo (PNG)","Linker logo (PNG)","Logo gauche (PNG)","Logotipo izquierdo (PNG)","Logótipo esquerdo (PNG)","Αριστερό λογότυπο (PNG)");
            case "RightLogo": return L("Rechtes Logo (PNG)","Правый логотип (PNG)","Right logo (PNG)","Rechter logo (PNG)","Logo droit (PNG)","Logotipo derecho (PNG)","Logótipo direito (PNG)","Δεξί λογότυπο (PNG)");
            case "ChooseLogo": return L("Auswählen","Выбрать","Choose","Kiezen","Choisir","Seleccionar","Selecionar","Επιλογή");
            case "RemoveLogo": return L("Entfernen","Удалить","Remove","Verwijderen","Retirer","Quitar","Remover","Αφαίρεση");
            case "LogoLimit": return L("Optional · PNG bis 256 KiB je Logo","Необязательно · PNG до 256 КиБ на логотип","Optional · PNG up to 256 KiB per logo","Optioneel · PNG tot 256 KiB per logo","Facultatif · PNG de 256 Kio maximum par logo","Opcional · PNG de hasta 256 KiB por logotipo","Opcional · PNG até 256 KiB por logótipo","Προαιρετικό · PNG έως 256 KiB ανά λογότυπο");
            case "LogoInvalid": return L("Bitte eine gültige PNG-Datei bis 256 KiB auswählen. Höchstens 10.000 Pixel je Seite und 25 Millionen Pixel insgesamt.","Выберите корректный PNG до 256 КиБ: не более 10 000 пикселей по стороне и 25 миллионов пикселей всего.","Choose a valid PNG up to 256 KiB: at most 10,000 pixels per side and 25 million pixels in total.","Kies een geldige PNG tot 256 KiB: maximaal 10.000 pixels per zijde en 25 miljoen pixels totaal.","Choisissez un PNG valide de 256 Kio maximum : 10 000 pixels par côté et 25 millions au total.","Seleccione un PNG válido de hasta 256 KiB: máximo 10.000 píxeles por lado y 25 millones en total.","Selecione um PNG válido até 256 KiB: máximo de 10.000 píxeis por lado e 25 milhões no total.","Επιλέξτε έγκυρο PNG έως 256 KiB: έως 10.000 εικονοστοιχεία ανά πλευρά και 25 εκατομμύρια συνολικά.");
            case "LogosFixed": return L("Durch Ihre Lizenz bestätigt und festgelegt.","Подтверждено и закреплено вашей лицензией.","Approved and fixed by your licence.","Goedgekeurd en vastgelegd door uw licentie.","Approuvé et fixé par votre licence.","Aprobado y fijado por su licencia.","Aprovado e fixado pela sua licença.","Εγκεκριμένο και δεσμευμένο από την άδειά σας.");
            case "PreviewPolicy": return L("Verein und beide Logo-Plätze bleiben fest. Name und persönliche Kontaktdaten dürfen später geändert werden.","Клуб и оба места логотипов фиксированы. Имя и личные контакты можно менять позже.","The club and both logo slots remain fixed. Name and personal contact details can be edited later.","De club en beide logoposities blijven vast. Naam en persoonlijke contactgegevens kunnen later worden gewijzigd.","Le club et les deux emplacements de logo restent fixes. Le nom et les coordonnées personnelles sont modifiables ensuite.","El club y ambas posiciones de logotipo quedan fijos. Nombre y contacto personal se pueden editar después.","O clube e ambas as posições dos logótipos ficam fixos. Nome e contactos pessoais podem ser alterados depois.","Ο σύλλογος και οι δύο θέσεις λογοτύπων μένουν σταθερά. Το όνομα και τα προσωπικά στοιχεία επαφής αλλάζουν αργότερα.");
            case "MoveSteps": return L("1. Auf dem bisherigen Gerät eine Datensicherung erstellen.\r\n2. W-Demo auf dem neuen Gerät starten und dort unter Freischaltung „Gerätewechsel anfordern“ wählen.\r\n3. Anfrage und vorhandene Lizenzdatei an DraleVex senden.\r\n4. Bestätigte WLIZ auf dem neuen Gerät öffnen und Daten übernehmen.\r\n\r\nEin Deaktivierungsnachweis ist für die neue Freischaltung nicht zwingend. Eine alte Offline-Installation kann nicht aus der Ferne gesperrt werden.","1. Создайте резервную копию на старом устройстве.\r\n2. Запустите W-Demo на новом и выберите в активации «Запросить перенос на другое устройство».\r\n3. Отправьте запрос и текущую лицензию в DraleVex.\r\n4. Откройте подтверждённый WLIZ на новом устройстве и восстановите данные.\r\n\r\nКод деактивации для новой активации необязателен. Старую автономную установку нельзя заблокировать удалённо.","1. Back up your data on the old device.\r\n2. Start W-Demo on the new device and select ‘Request device transfer’ in Activation.\r\n3. Send the request and existing licence file to DraleVex.\r\n4. Open the approved WLIZ on the new device and restore your data.\r\n\r\nDeactivation proof is optional for the new activation. An old offline installation cannot be blocked remotely.","1. Maak een back-up op het oude apparaat.\r\n2. Start W-Demo op het nieuwe apparaat en kies bij Activering ‘Apparaatwissel aanvragen’.\r\n3. Stuur de aanvraag en bestaande licentie naar DraleVex.\r\n4. Open de goedgekeurde WLIZ op het nieuwe apparaat en herstel de gegevens.\r\n\r\nEen deactiveringsbewijs is optioneel voor de nieuwe activering. Een oude offline-installatie kan niet op afstand worden geblokkeerd.","1. Sauvegardez les données sur l’ancien appareil.\r\n2. Lancez W-Demo sur le nouvel appareil et choisissez « Demander un changement d’appareil » dans Activation.\r\n3. Envoyez la demande et la licence existante à DraleVex.\r\n4. Ouvrez le WLIZ approuvé sur le nouvel appareil et restaurez les données.\r\n\r\nLa preuve de désactivation est facultative pour la nouvelle activation. Une ancienne installation hors ligne ne peut pas être bloquée à distance.","1. Haga una copia de seguridad en el dispositivo antiguo.\r\n2. Inicie W-Demo en el nuevo y seleccione «Solicitar cambio de dispositivo» en Activación.\r\n3. Envíe solicitud y licencia existente a DraleVex.\r\n4. Abra el WLIZ aprobado en el nuevo dispositivo y restaure los datos.\r\n\r\nLa prueba de desactivación es opcional para la nueva activación. No se puede bloquear remotamente una instalación antigua sin conexión.","1. Faça uma cópia de segurança no dispositivo antigo.\r\n2. Inicie W-Demo no novo e selecione «Pedir mudança de dispositivo» em Ativação.\r\n3. Envie o pedido e a licença existente à DraleVex.\r\n4. Abra o WLIZ aprovado no dispositivo novo e restaure os dados.\r\n\r\nO comprovativo de desativação é opcional na nova ativação. Não é possível bloquear remotamente uma instalação antiga offline.","1. Δημιουργήστε αντίγραφο ασφαλείας στην παλιά συσκευή.\r\n2. Ξεκινήστε το W-Demo στη νέα και επιλέξτε «Αίτημα αλλαγής συσκευής» στην ενεργοποίηση.\r\n3. Στείλτε αίτημα και υπάρχουσα άδεια στην DraleVex.\r\n4. Ανοίξτε το εγκεκριμένο WLIZ στη νέα συσκευή και επαναφέρετε τα δεδομένα.\r\n\r\nΗ απόδειξη απενεργοποίησης είναι προαιρετική για τη νέα ενεργοποίηση. Η παλιά εγκατάσταση εκτός σύνδεσης δεν μπορεί να αποκλειστεί απομακρυσμένα.");
            case "RequestHere": return L("Dies ist das neue Gerät: Anfrage öffnen","Это новое устройство: открыть запрос","This is the new device: open request","Dit is het nieuwe apparaat: aanvraag openen","C’est le nouvel appareil : ouvrir la demande","Este es el dispositivo nuevo: abrir solicitud","Este é o dispositivo novo: abrir pedido","Αυτή είναι η νέα συσκευή: άνοιγμα αιτήματος");
            case "LegacyMove": return L("Bisheriger Umzug mit Deaktivierung","Прежний перенос с деактивацией","Previous transfer with deactivation","Eerdere verhuizing met deactivering","Ancien transfert avec désactivation","Traslado anterior con desactivación","Transferência anterior com desativação","Προηγούμενη μεταφορά με απενεργοποίηση");
            default: throw new ArgumentException("Unknown activation text","key");
        }
    }
    /// <summary>
    /// Returns "" when no recipient file exists. A file over 1024 bytes throws, and strict UTF-8
    /// decoding throws on invalid bytes, so a damaged file fails loudly instead of filling the box
    /// with garbage.
    /// </summary>
    static string ReadRecipient() { string path=Path.Combine(Root,"freischalt-email.txt"); if(!File.Exists(path)) return ""; if(new FileInfo(path).Length>1024) throw new InvalidDataException("Freischalt-E-Mail: ungültige Konfiguration."); return File.ReadAllText(path,new UTF8Encoding(false,true)).Trim(); }
    static string ValidateRecipient(string value) { value=(value ?? "").Trim(); if(value.Length==0) throw new InvalidOperationException(L("Bitte die Freischalt-E-Mail vom Anbieter eintragen oder WhatsApp wählen.","Укажите e-mail поставщика или выберите WhatsApp.","Enter the provider’s activation email or use WhatsApp.","Vul het activeringsadres van de aanbieder in of kies WhatsApp.","Saisissez l’e-mail du fournisseur ou choisissez WhatsApp.","Introduzca el correo del proveedor o elija WhatsApp.","Introduza o e-mail do fornecedor ou escolha WhatsApp.","Εισαγάγετε το e-mail του παρόχου ή επιλέξτε WhatsApp.")); var address=new MailAddress(value); if(address.Address!=value || value.IndexOfAny(new[]{'\r','\n','?','&'})>=0) throw new InvalidDataException("E-Mail"); return value; }
    /// <summary>
    /// An empty value is written as an empty file, which clears the stored address. A non-empty
    /// value must pass ValidateRecipient first, and the file is written as UTF-8 without a byte
    /// order mark.
    /// </summary>
    static void SaveRecipient(string value) { value=(value ?? "").Trim(); if(value.Length>0) value=ValidateRecipient(value); File.WriteAllText(Path.Combine(Root,"freischalt-email.txt"),value,new UTF8Encoding(false)); }

    /// <summary>
    /// Imports a licence file. It returns null only when the user cancels the preview; otherwise it
    /// returns a result, either from W6320Activation or a recognized-but-invalid result carrying
    /// the verifier's error. Exceptions from reading, decoding or request checks go to the caller.
    /// </summary>
    internal static W6320ActivationImportResult ImportLicense(IWin32Window owner,string path)
    {
        // On installations that do not get the activation dialog, or while the licence is moved
        // away, the file goes straight to the general importer with no preview.
        if(!W1703InstalledRole.IsW1 || W1101RoleSetup.RoleChangePending || W1101LicenseMove.IsDeactivated)
            return W6320Activation.ImportFile(path);
        // Reads the whole file, limited to 1048576 bytes (1 MiB). The loop allows partial reads,
        // and a file that ends early throws EndOfStreamException.
        byte[] bytes; using(var stream=new FileStream(path,FileMode.Open,FileAccess.Read,FileShare.Read)) { if(stream.Length>1048576) throw new InvalidDataException("WLIZ: Datei zu groß."); bytes=new byte[(int)stream.Length]; int total=0; int read; while(total<bytes.Length && (read=stream.Read(bytes,total,bytes.Length-total))>0) total+=read; if(total!=bytes.Length) throw new EndOfStreamException(); }
        // Strict decoding throws on invalid UTF-8, so malformed text never reaches the format
        // check.
        string text=new UTF8Encoding(false,true).GetString(bytes);
        // The format is recognised only by an exact first line including "\n", so a file with
        // "\r\n" after the header is not treated as format 5 or 6.
        bool v6=text.StartsWith("FORMAT=BS-LIZENZ-6\n",StringComparison.Ordinal);
        // Anything other than format 5 or 6 is left to the general importer unchanged.
        if(!v6 && !text.StartsWith("FORMAT=BS-LIZENZ-5\n",StringComparison.Ordinal)) return W6320Activation.ImportFile(path);
        W6320ActivationState state; string error;
        // Each format has its own parser and signature check; both give the activation state or an
        // error text.
        bool parsed=v6 ? W2100LicenseV6.TryParseAndVerify(text,out state,out error) : W2000LicenseV5.TryParseAndVerify(text,out state,out error);
        // A failed verification is reported as recognised, so the caller shows the error instead
        // of trying other formats.
        if(!parsed) return new W6320ActivationImportResult(){Recognized=true,Message=error};
        // A response for a different W1 installation is not previewed here; the general importer
        // decides what happens to it.
        if(state.TargetW1InstallationId!=W6320ProLicense.InstallationId)
            return W6320Activation.ImportFile(path);
        W2000LicensedIdentity identity=state.PersonalIdentity; var store=new W2000ActivationRequestStore(Root);
        W6320ActivationState oldState=W6320Activation.Current;
        // Importing the exact text that is already active is treated as a repeat. It skips the
        // pending-request checks and the later completion step.
        bool sameFullResponse=oldState.IsValid && string.Equals(oldState.SourceText,text,StringComparison.Ordinal);
        // Runs before the preview so the store can check the identity and seat count against the
        // saved request; any exception stops the import before the user is asked.
        if(!sameFullResponse) store.VerifyResponseAgainstPending(identity,state.AdditionalWorkstations);
        W2000PendingActivationRequest pending=sameFullResponse ? null : store.LoadPending(W6320ProLicense.InstallationId,W6320Activation.VerifiedPersonalIdentity);
        // The preview lists name, address, club, seat count (e.g. "W1 + 2 W2") and licence ID so
        // the user can compare them with what was requested.
        string note=identity.FullName+"\r\n"+identity.Street+", "+identity.PostalCode+" "+identity.City+"\r\n"+identity.OrganizationName+"\r\nW1 + "+state.AdditionalWorkstations+" W2\r\n"+identity.LicenseId;
        note+="\r\n\r\n"+L("Bitte mit Ihrer Anfrage vergleichen. Die Lizenz enthält keine signierte Anfrage-ID.","Сравните с запросом. Лицензия не содержит подписанный ID запроса.","Compare with your request. The licence has no signed request ID.","Vergelijk met uw aanvraag. De licentie bevat geen ondertekend aanvraag-ID.","Comparez avec votre demande. La licence n’a pas d’identifiant de demande signé.","Compare con su solicitud. La licencia no incluye ID de solicitud firmado.","Compare com o pedido. A licença não tem ID de pedido assinado.","Συγκρίνετε με το αίτημά σας. Η άδεια δεν περιέχει υπογεγραμμένο ID αιτήματος.");
        // When a pending request exists, its ID and requested seat count are appended for a
        // side-by-side check.
        if(pending!=null) note+="\r\n"+pending.RequestId+" · W1 + "+pending.AdditionalClients+" W2";
        if(v6) note+="\r\n\r\n"+V6Words("PreviewPolicy");
        if(!ConfirmResponse(owner,note,identity))
            return null;
        // Lowercase hex SHA-256 of exactly the bytes that were verified and previewed, with no
        // dashes, giving 64 characters. It is passed with the path to the importer.
        string hash; using(var sha=SHA256.Create()) hash=BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-","").ToLowerInvariant();
        W6320ActivationImportResult result=W6320Activation.ImportFile(path,hash);
        // After a successful import, the pending request is marked activated once. A failure there
        // is only appended to the message, because the licence is already active and the result
        // stays successful.
        if(result.Success && pending!=null && string.IsNullOrEmpty(pending.ActivatedLicenseId)) try { store.ConfirmActivated(pending.RequestId,W6320ProLicense.InstallationId,result.State.PersonalIdentity); } catch(Exception e) { result.Message=result.Message+"\r\n"+L("Die Vollversion ist aktiv; der lokale Vorgangsabschluss konnte nicht gespeichert werden: ","Полная версия активна; завершение запроса не сохранено: ","Full version is active; local request completion could not be saved: ","Volledige versie actief; afronding aanvraag niet opgeslagen: ","Version complète active ; clôture locale non enregistrée : ","Versión completa activa; cierre local no guardado: ","Versão completa ativa; conclusão local não guardada: ","Η πλήρης έκδοση είναι ενεργή· το τοπικό κλείσιμο δεν αποθηκεύτηκε: ")+e.Message; }
        return result;
    }
    /// <summary>
    /// Asks the user to accept the previewed licence; true means import.
    /// </summary>
    static bool ConfirmResponse(IWin32Window owner,string note,W2000LicensedIdentity identity)
    {
        // Licences that are not format 6 have no logos to show, so a plain OK/Cancel box with
        // Cancel as default is enough.
        if(!identity.IsV6) return MessageBox.Show(owner,note,W1101LicenseWords.Import,MessageBoxButtons.OKCancel,MessageBoxIcon.Information,MessageBoxDefaultButton.Button2)==DialogResult.OK;
        var form=new Form(); form.Text=W1101LicenseWords.Import; form.ClientSize=new Size(750,560); form.MinimumSize=new Size(430,390); form.StartPosition=FormStartPosition.CenterParent; form.AutoScaleMode=AutoScaleMode.Dpi;
        // The preview images belong to these using blocks and are released when the dialog
        // returns.
        using(form) using(var left=PngImage(identity.LogoLeftPngBase64)) using(var right=PngImage(identity.LogoRightPngBase64)) {
            // Clamps the window to the monitor's working area with a 24-pixel margin, the same as
            // the main dialog.
            var wa=Screen.FromControl(owner as Control ?? form).WorkingArea; form.Size=new Size(Math.Min(form.Width,wa.Width-24),Math.Min(form.Height,wa.Height-24));
            var table=new TableLayoutPanel(){Dock=DockStyle.Fill,RowCount=3,ColumnCount=1,Padding=new Padding(12),Tag="NO_LOCALIZE;NO_NUMBER"}; table.RowStyles.Add(new RowStyle(SizeType.Percent,100f)); table.RowStyles.Add(new RowStyle(SizeType.Absolute,160f)); table.RowStyles.Add(new RowStyle(SizeType.AutoSize)); table.Controls.Add(new TextBox(){Text=note,Multiline=true,ReadOnly=true,ScrollBars=ScrollBars.Vertical,Dock=DockStyle.Fill,Tag="NO_LOCALIZE;NO_NUMBER"},0,0);
            var logoRow=new TableLayoutPanel(){Dock=DockStyle.Fill,ColumnCount=2,RowCount=2,Tag="NO_LOCALIZE;NO_NUMBER"}; logoRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,50f)); logoRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,50f)); logoRow.RowStyles.Add(new RowStyle(SizeType.Absolute,28f)); logoRow.RowStyles.Add(new RowStyle(SizeType.Percent,100f)); logoRow.Controls.Add(new Label(){Text=V6Words("LeftLogo"),AutoSize=true,Tag="NO_LOCALIZE;NO_NUMBER"},0,0); logoRow.Controls.Add(new Label(){Text=V6Words("RightLogo"),AutoSize=true,Tag="NO_LOCALIZE;NO_NUMBER"},1,0); logoRow.Controls.Add(new PictureBox(){Image=left,Dock=DockStyle.Fill,SizeMode=PictureBoxSizeMode.Zoom},0,1); logoRow.Controls.Add(new PictureBox(){Image=right,Dock=DockStyle.Fill,SizeMode=PictureBoxSizeMode.Zoom},1,1); table.Controls.Add(logoRow,0,1);
            // Right-to-left flow puts Cancel at the far right with Import to its left. Both
            // AcceptButton and CancelButton are Cancel, so Enter and Escape both decline and
            // importing needs a click on the Import button.
            var actions=new FlowLayoutPanel(){Dock=DockStyle.Fill,AutoSize=true,FlowDirection=FlowDirection.RightToLeft,Tag="NO_LOCALIZE;NO_NUMBER"}; var cancel=new Button(){Text=W500Localization.ProgramText("Abbrechen"),DialogResult=DialogResult.Cancel,AutoSize=true,Tag="NO_LOCALIZE;NO_NUMBER"}; var ok=new Button(){Text=W1101LicenseWords.Import,DialogResult=DialogResult.OK,AutoSize=true,Tag="NO_LOCALIZE;NO_NUMBER"}; actions.Controls.Add(cancel); actions.Controls.Add(ok); table.Controls.Add(actions,0,2); form.CancelButton=cancel; form.AcceptButton=cancel; form.Controls.Add(table);
            // Only the Import button's OK result counts as consent; closing the window any other
            // way returns false.
            return W400ThemeManager.ShowDialogPrepared(form,owner)==DialogResult.OK;
        }
    }
}
}
