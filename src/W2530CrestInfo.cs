/*
 * Shows a modal dialog that explains the two marks in the intro and the two header logos, and
 * places a button on an intro window that opens it. InfoText passes eight translations of the
 * explanation to W1101LicenseWords.L. Show lays out the embedded mark image on the left and that
 * text on the right, and hands the form to W400ThemeManager.ShowDialogPrepared. AddSplashButton
 * only connects the button to the caller's open action, so the caller decides what opens. The
 * button follows the top right corner whenever the window or the button changes size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    /// <summary>
    /// What the two marks in the intro and the header logos are, shown from the intro, the help
    /// centre and the menu.
    /// </summary>
    internal static class W2530CrestInfo
    {
        /// <summary>
        /// Built anew on every read. The arguments come in the order German, Russian, English,
        /// Dutch, French, Spanish, Portuguese, Greek, the same order the W2530Navigation arrays
        /// use. Each text has three paragraphs separated by blank lines (\r\n\r\n), which the
        /// multiline box in Show displays as written.
        /// </summary>
        private static string InfoText
        {
            get
            {
                return W1101LicenseWords.L(
                    "Die beiden Marken im Vorspann sind das freigegebene Zeichen des Herstellers. Sie sind keine Vereins- oder Verbandswappen.\r\n\r\nLinks im Kopfbereich steht das Vereinslogo, rechts ein optionales Vereins- oder Verbandslogo (9.6 Logos verwalten). Eine Vollversion kann beide Logos über die Lizenz festlegen.\r\n\r\nVerbandslogos dürfen nur mit Freigabe des Rechteinhabers verwendet werden.",
                    "Два знака во вступлении — разрешённый знак производителя. Это не гербы клубов или федераций.\r\n\r\nСлева в заголовке — логотип клуба, справа — необязательный логотип клуба или федерации (9.6 Управление логотипами). Полная версия может закрепить оба логотипа лицензией.\r\n\r\nЛоготипы федераций можно использовать только с разрешения правообладателя.",
                    "The two marks in the intro are the manufacturer's approved sign. They are not club or federation crests.\r\n\r\nThe club logo is on the left of the header, an optional club or federation logo on the right (9.6 Manage logos). A full version can fix both logos through the licence.\r\n\r\nFederation logos may only be used with the rights holder's permission.",
                    "De twee merktekens in de intro zijn het goedgekeurde teken van de fabrikant. Het zijn geen club- of bondswapens.\r\n\r\nLinks in de kop staat het clublogo, rechts een optioneel club- of bondslogo (9.6 Logo’s beheren). Een volledige versie kan beide logo’s via de licentie vastleggen.\r\n\r\nBondslogo’s mogen alleen met toestemming van de rechthebbende worden gebruikt.",
                    "Les deux marques de l’intro sont le signe approuvé du fabricant. Ce ne sont pas des blasons de club ou de fédération.\r\n\r\nÀ gauche de l’en-tête figure le logo du club, à droite un logo facultatif de club ou de fédération (9.6 Gérer les logos). Une version complète peut fixer les deux logos par la licence.\r\n\r\nLes logos de fédération ne s’utilisent qu’avec l’accord du titulaire des droits.",
                    "Las dos marcas de la introducción son el signo aprobado del fabricante. No son escudos de club ni de federación.\r\n\r\nA la izquierda del encabezado está el logotipo del club y a la derecha un logotipo opcional de club o federación (9.6 Gestionar logotipos). Una versión completa puede fijar ambos logotipos mediante la licencia.\r\n\r\nLos logotipos de federación solo pueden usarse con permiso del titular de los derechos.",
                    "As duas marcas da introdução são o sinal aprovado do fabricante. Não são brasões de clube nem de federação.\r\n\r\nÀ esquerda do cabeçalho está o logótipo do clube e à direita um logótipo opcional de clube ou federação (9.6 Gerir logótipos). Uma versão completa pode fixar ambos os logótipos através da licença.\r\n\r\nOs logótipos de federação só podem ser usados com autorização do titular dos direitos.",
                    "Τα δύο σήματα της εισαγωγής είναι το εγκεκριμένο σήμα του κατασκευαστή. Δεν είναι εμβλήματα συλλόγων ή ομοσπονδιών.\r\n\r\nΑριστερά στην κεφαλίδα βρίσκεται το λογότυπο του συλλόγου και δεξιά ένα προαιρετικό λογότυπο συλλόγου ή ομοσπονδίας (9.6 Διαχείριση λογοτύπων). Μια πλήρης έκδοση μπορεί να δεσμεύσει και τα δύο λογότυπα μέσω της άδειας.\r\n\r\nΤα λογότυπα ομοσπονδιών χρησιμοποιούνται μόνο με άδεια του δικαιούχου.");
            }
        }

        internal static void Show(Form owner)
        {
            // The using disposes the form when the dialog returns. The Disposed handler below then
            // releases the loaded mark, because disposing a PictureBox leaves its Image
            // undisposed.
            using (Form form = new Form())
            {
                form.Text = W500Localization.ProgramText("Wappen-Info"); form.StartPosition = FormStartPosition.CenterParent;
                // The client area is 620×380 and can shrink to 420×300. Dpi scaling enlarges both
                // sizes on high-DPI screens.
                form.ClientSize = new Size(620, 380); form.MinimumSize = new Size(420, 300); form.AutoScaleMode = AutoScaleMode.Dpi;
                // A splash owner is top-most; the info must stay above it.
                form.TopMost = owner != null && owner.TopMost;
                // Two columns by two rows: the mark and the text share row 0, and the close button
                // sits alone in row 1.
                TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2, Padding = new Padding(14), Tag = "NO_LOCALIZE;NO_NUMBER" };
                // Column 0 stays 150 px wide for the mark, and column 1 takes all the remaining
                // width for the text.
                root.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150f)); root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
                // Row 0 takes the free height, and row 1 shrinks to the height of the close
                // button.
                root.RowStyles.Add(new RowStyle(SizeType.Percent, 100f)); root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                // Zoom scales the mark to fit its cell and keeps its aspect ratio.
                PictureBox mark = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
                // The mark is an embedded resource; without it the text stands alone.
                try { mark.Image = W2300StartupBranding.Load("SchiesssportManagerW.Branding.FenridorSoftware.png"); } catch { }
                // The box is read-only and scrolls vertically, so a long translation scrolls
                // instead of being cut off.
                TextBox text = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Text = InfoText, Tag = "NO_LOCALIZE;NO_NUMBER" };
                // DialogResult.Cancel ends the dialog on click. CancelButton below adds Escape,
                // and ActiveControl gives the button the first focus.
                Button close = new Button { Text = W500Localization.ProgramText("Schließen"), AutoSize = true, DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right, Tag = "NO_LOCALIZE;NO_NUMBER" };
                // The close button goes into column 1, row 1, anchored right, so it sits under the
                // right edge of the text; the cell under the mark stays empty.
                root.Controls.Add(mark, 0, 0); root.Controls.Add(text, 1, 0); root.Controls.Add(close, 1, 1);
                form.Controls.Add(root); form.CancelButton = close; form.ActiveControl = close;
                // If loading failed, Image is null and nothing is disposed.
                form.Disposed += delegate { if (mark.Image != null) mark.Image.Dispose(); };
                W400ThemeManager.ShowDialogPrepared(form, owner);
            }
        }

        /// <summary>
        /// The "Wappen-Info" button of an intro window, top right below the colour button.
        /// </summary>
        internal static Button AddSplashButton(Form form, Action open)
        {
            // The button is at least 82×36 and grows with its text through AutoSize. Its Name lets
            // it be found among the form's controls.
            Button button = new Button { Name = "W2530CrestInfo", Text = W500Localization.ProgramText("Wappen-Info"), AutoSize = true, MinimumSize = new Size(82, 36), Height = 36, FlatStyle = FlatStyle.Flat, Anchor = AnchorStyles.Top | AnchorStyles.Right, Tag = "NO_LOCALIZE;NO_NUMBER" };
            // open runs only at click time, so a null open fails on the click, not here.
            button.Click += delegate { open(); };
            form.Controls.Add(button);
            // x is the client width minus the button width minus 18, never below 10; y is always
            // 58. Example: a client width of 800 and a button width of 100 give x = 682, while a
            // width of 100 gives max(10, −18) = 10.
            Action position = delegate { button.Location = new Point(Math.Max(10, form.ClientSize.Width - button.Width - 18), 58); };
            // A resized window moves the right edge the button follows.
            form.SizeChanged += delegate { position(); };
            // AutoSize changes the button's width when its text changes, and the left edge must
            // then move.
            button.SizeChanged += delegate { position(); };
            // Places the button once before any resize event has fired.
            position();
            return button;
        }
    }
}
