/*
 * Finds, loads, stores and prepares the two header logos. W1102LeftLogo and W1703RightLogo hold
 * only the rules for when a user logo may be used or changed, and both hand the file work to
 * W1703LogoImages. That class resolves a logo path in a fixed order, loads a path into an image
 * that does not depend on the file, saves a chosen picture as PNG and deletes the stored one.
 * W1810LogoTransparency fits a loaded image to the dark header and clears a near-white background.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    /// <summary>
    /// The left header logo (club crest). A user logo is kept as logo-links.png in the data
    /// folder; a licence that fixes the logos, or an edition that locks the left logo, replaces it.
    /// </summary>
    internal static class W1102LeftLogo
    {
        /// <summary>
        /// Each entry holds eight texts, German first, followed by the other seven languages in the
        /// same order the license words use.
        /// </summary>
        private static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            { "ManageLogos", new[] { "Logos verwalten", "Управление логотипами", "Manage logos", "Logo’s beheren", "Gérer les logos", "Gestionar logotipos", "Gerir logótipos", "Διαχείριση λογοτύπων" } },
            { "ManageLeft", new[] { "Linkes Logo verwalten", "Управление левым логотипом", "Manage left logo", "Linker logo beheren", "Gérer le logo gauche", "Gestionar logotipo izquierdo", "Gerir logótipo esquerdo", "Διαχείριση αριστερού λογοτύπου" } },
            { "Locked", new[] { "Das linke Logo ist in dieser Ausgabe fest hinterlegt.", "Левый логотип в этой версии закреплён.", "The left logo is fixed in this edition.", "Het linker logo ligt in deze uitgave vast.", "Le logo gauche est fixé dans cette édition.", "El logotipo izquierdo está fijado en esta edición.", "O logótipo esquerdo está fixo nesta edição.", "Το αριστερό λογότυπο είναι σταθερό σε αυτή την έκδοση." } },
            { "ManagePrompt", new[] { "Ja: neues linkes Logo auswählen.\r\nNein: vorhandenes linkes Logo entfernen.\r\nAbbrechen: nichts ändern.", "Да: выбрать новый левый логотип.\r\nНет: удалить текущий левый логотип.\r\nОтмена: ничего не менять.", "Yes: choose a new left logo.\r\nNo: remove the current left logo.\r\nCancel: change nothing.", "Ja: nieuw linker logo kiezen.\r\nNee: huidig linker logo verwijderen.\r\nAnnuleren: niets wijzigen.", "Oui : choisir un nouveau logo gauche.\r\nNon : retirer le logo gauche actuel.\r\nAnnuler : ne rien changer.", "Sí: elegir un nuevo logotipo izquierdo.\r\nNo: quitar el logotipo izquierdo actual.\r\nCancelar: no cambiar nada.", "Sim: escolher um novo logótipo esquerdo.\r\nNão: remover o logótipo esquerdo atual.\r\nCancelar: não alterar nada.", "Ναι: επιλογή νέου αριστερού λογοτύπου.\r\nΌχι: αφαίρεση του τρέχοντος αριστερού λογοτύπου.\r\nΆκυρο: καμία αλλαγή." } },
            { "Saved", new[] { "Das linke Logo wurde gespeichert. Es wird nach dem Neustart angezeigt.", "Левый логотип сохранён. Он появится после перезапуска.", "The left logo was saved. It is shown after a restart.", "Het linker logo is opgeslagen. Het verschijnt na een herstart.", "Le logo gauche a été enregistré. Il s’affiche après le redémarrage.", "El logotipo izquierdo se guardó. Se mostrará tras reiniciar.", "O logótipo esquerdo foi guardado. Aparece após reiniciar.", "Το αριστερό λογότυπο αποθηκεύτηκε. Εμφανίζεται μετά την επανεκκίνηση." } },
            { "Removed", new[] { "Das linke Logo wurde entfernt.", "Левый логотип удалён.", "The left logo was removed.", "Het linker logo is verwijderd.", "Le logo gauche a été retiré.", "El logotipo izquierdo se quitó.", "O logótipo esquerdo foi removido.", "Το αριστερό λογότυπο αφαιρέθηκε." } }
        };

        internal static string T(string key) { return W500Localization.Pick(Texts, key); }

        /// <summary>
        /// Both conditions block editing: an edition that locks the left logo, and a licence that
        /// brings its own logos.
        /// </summary>
        internal static bool CanEdit { get { return !W1703EditionConfig.LeftLogoLocked && !W6320Activation.HasLicenseFixedLogos; } }
        internal static string UserLogoPath(string dataSubfolder) { return W1703LogoImages.UserLogoPath(dataSubfolder, true); }
        /// <summary>
        /// CanEdit acts as the userLogoAllowed flag. While editing is blocked, a stored
        /// logo-links.png is skipped but not deleted.
        /// </summary>
        internal static string Resolve(string dataSubfolder, string fileName) { return W1703LogoImages.Resolve(dataSubfolder, fileName, true, CanEdit); }
        /// <summary>
        /// The &amp;&amp; short-circuits, so no file dialog opens when editing is blocked.
        /// </summary>
        internal static bool Choose(IWin32Window owner, string dataSubfolder) { return CanEdit && W1703LogoImages.Choose(owner, dataSubfolder, true, T("ManageLeft")); }
        /// <summary>
        /// False means either that editing is blocked or that no user logo existed.
        /// </summary>
        internal static bool Remove(string dataSubfolder) { return CanEdit && W1703LogoImages.RemoveUserLogo(dataSubfolder, true); }
    }

    /// <summary>
    /// The right header logo (federation or own logo), kept as logo-rechts.png in the data folder
    /// while the edition leaves it editable.
    /// </summary>
    internal static class W1703RightLogo
    {
        internal static string UserLogoPath(string dataSubfolder) { return W1703LogoImages.UserLogoPath(dataSubfolder, false); }
        internal static string Resolve(string dataSubfolder, string fileName) { return W1703LogoImages.Resolve(dataSubfolder, fileName, false, W1703EditionConfig.RightLogoEditable); }
        /// <summary>
        /// The right slot takes its caption from W500Localization.T, while the left slot uses its
        /// own text table.
        /// </summary>
        internal static bool Choose(IWin32Window owner, string dataSubfolder) { return W1703EditionConfig.RightLogoEditable && W1703LogoImages.Choose(owner, dataSubfolder, false, W500Localization.T("Rechtes Logo verwalten")); }
        /// <summary>
        /// When the edition does not allow editing, nothing happens and the caller is not told.
        /// </summary>
        internal static void Remove(string dataSubfolder) { if (W1703EditionConfig.RightLogoEditable) W1703LogoImages.RemoveUserLogo(dataSubfolder, false); }
    }

    /// <summary>
    /// Does the file work shared by both header slots. The bool left chooses the file name for the
    /// slot.
    /// </summary>
    internal static class W1703LogoImages
    {
        /// <summary>Larger pictures are refused instead of being loaded into memory.</summary>
        private const long MaximumFileBytes = 10L * 1024 * 1024;

        internal static string UserLogoPath(string dataSubfolder, bool left)
        {
            // Both names end in .png because SaveUserLogo converts every chosen picture to PNG.
            return Path.Combine(W1703DataSeparation.DataRoot(dataSubfolder), left ? "logo-links.png" : "logo-rechts.png");
        }

        /// <summary>
        /// True for the logo files a verified licence brings (W6320Activation.LogoFile).
        /// </summary>
        internal static bool IsLicensePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return false;
            try
            {
                // GetFullPath turns a relative or dotted path into the form used for the
                // comparison. Invalid path characters throw, and the catch then answers false.
                string full = Path.GetFullPath(path);
                return string.Equals(full, W6320Activation.LogoFile(true), StringComparison.OrdinalIgnoreCase)
                    || string.Equals(full, W6320Activation.LogoFile(false), StringComparison.OrdinalIgnoreCase);
            }
            catch { return false; }
        }

        /// <summary>
        /// Order: a licence logo, then the user's logo (while editable), then the edition's file
        /// beside the program, else "" for no logo.
        /// </summary>
        internal static string Resolve(string dataSubfolder, string fileName, bool left, bool userLogoAllowed)
        {
            // A licence path wins even over a user logo. It is returned as given, without a check
            // that it exists, because LoadForSlot returns null for a missing file.
            if (IsLicensePath(fileName)) return fileName;
            if (userLogoAllowed)
            {
                string user = UserLogoPath(dataSubfolder, left);
                if (File.Exists(user)) return user;
            }
            // A blank name means the edition has no bundled logo for the slot.
            if (string.IsNullOrWhiteSpace(fileName)) return "";
            // Path.Combine returns fileName unchanged when it is already rooted, so an absolute
            // name is checked as it stands.
            string bundled = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            return File.Exists(bundled) ? bundled : "";
        }

        /// <summary>
        /// The picture for a header slot as an image independent of the file (the file stays
        /// unlocked); null when there is none. A licence logo must also be a valid licence PNG.
        /// </summary>
        internal static Image LoadForSlot(bool left, string path)
        {
            // These checks run before any bytes are read. The cap is 10 × 1024 × 1024 = 10,485,760
            // bytes.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path) || new FileInfo(path).Length > MaximumFileBytes) return null;
            // The file is read whole so that it is closed again at once and can be replaced or
            // deleted while the logo is shown.
            byte[] bytes = File.ReadAllBytes(path);
            string error;
            // Only licence logos go through W2100LicenseV6.TryValidateLogo. User and bundled files
            // are only decoded.
            if (IsLicensePath(path) && !W2100LicenseV6.TryValidateLogo(bytes, out error)) return null;
            // Image.FromStream needs its stream for the life of the image, so the picture is
            // copied into a new Bitmap and the stream and the decoded image can both be disposed.
            // Data that is not a picture throws here and the exception reaches the caller.
            using (MemoryStream stream = new MemoryStream(bytes, false))
            using (Image decoded = Image.FromStream(stream))
                return new Bitmap(decoded);
        }

        internal static bool Choose(IWin32Window owner, string dataSubfolder, bool left, string title)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Title = title, Filter = "Bilder (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif", CheckFileExists = true })
            {
                // A cancelled dialog returns false and leaves the stored logo as it was.
                if (dialog.ShowDialog(owner) != DialogResult.OK) return false;
                try { SaveUserLogo(dataSubfolder, left, dialog.FileName); return true; }
                catch (Exception e)
                {
                    // The warning shows the exception text, for example the 10 MiB message from
                    // SaveUserLogo or a decoding error.
                    MessageBox.Show(owner, e.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
        }

        /// <summary>
        /// Decodes the chosen picture and stores it as PNG, so a file that is no picture never
        /// reaches the data folder.
        /// </summary>
        internal static void SaveUserLogo(string dataSubfolder, bool left, string source)
        {
            // The size is checked before the file is read, so an oversized file never reaches
            // memory.
            if (new FileInfo(source).Length > MaximumFileBytes) throw new InvalidDataException("Das Bild ist größer als 10 MiB.");
            // Decoding here is what keeps a file that is not a picture out of the data folder. The
            // PNG is written through W2510FormatsCore.Atomic, with a callback that saves to the
            // path it is given.
            using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(source), false))
            using (Image decoded = Image.FromStream(stream))
            using (Bitmap copy = new Bitmap(decoded))
                W2510FormatsCore.Atomic(UserLogoPath(dataSubfolder, left), temp => copy.Save(temp, ImageFormat.Png), delegate { });
        }

        internal static bool RemoveUserLogo(string dataSubfolder, bool left)
        {
            string path = UserLogoPath(dataSubfolder, left);
            // False tells the caller there was nothing to remove. An error from File.Delete is not
            // caught.
            if (!File.Exists(path)) return false;
            File.Delete(path);
            return true;
        }
    }

    /// <summary>
    /// Only changes a copy of the picture: the source image is never changed or disposed here.
    /// </summary>
    internal static class W1810LogoTransparency
    {
        /// <summary>
        /// The right logo sits on the dark header: scaled down to fit maxWidth x maxHeight (never
        /// enlarged), and when the picture has no transparency of its own, its near-white
        /// background becomes transparent.
        /// </summary>
        internal static Image PrepareLogo(Image source, int maxWidth, int maxHeight)
        {
            // A null source gives null, so an empty slot passes straight through.
            if (source == null) return null;
            // Min with 1 prevents enlarging. A 400×200 picture in 200×60 gets min(0.5, 0.3) = 0.3
            // and becomes 120×60, while a 100×50 picture gets min(2, 1.2), which is limited to 1,
            // and stays 100×50.
            double scale = Math.Min(1d, Math.Min(maxWidth / (double)source.Width, maxHeight / (double)source.Height));
            // At least one pixel each way. A 1000×2 picture at scale 0.1 would round its height to
            // 0 and becomes 1000×2 → 100×1.
            int width = Math.Max(1, (int)Math.Round(source.Width * scale)), height = Math.Max(1, (int)Math.Round(source.Height * scale));
            // The 32-bit ARGB format gives every pixel an alpha byte that the background clearing
            // below can set.
            Bitmap result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(source, 0, 0, width, height);
            }
            // At 32 bits per pixel each row is exactly width × 4 bytes, so width × height ints
            // cover the bitmap. Each int holds alpha in bits 24–31, then red, green and blue.
            BitmapData data = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                int[] pixels = new int[width * height];
                Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                bool ownTransparency = false;
                // An alpha below 250 anywhere counts as transparency of the picture's own, and
                // then no pixel is changed.
                foreach (int pixel in pixels) if (((pixel >> 24) & 0xFF) < 250) { ownTransparency = true; break; }
                if (!ownTransparency)
                {
                    for (int i = 0; i < pixels.Length; i++)
                    {
                        int p = pixels[i];
                        // Only the alpha byte is cleared and the colour is kept. 0xFFF5F5F5 (245
                        // on each channel) becomes 0x00F5F5F5, while a pixel with green 239 stays
                        // opaque.
                        if (((p >> 16) & 0xFF) >= 240 && ((p >> 8) & 0xFF) >= 240 && (p & 0xFF) >= 240) pixels[i] = p & 0x00FFFFFF;
                    }
                    // The pixels are written back only when something was cleared. The finally
                    // block unlocks the bits in either case.
                    Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
                }
            }
            finally { result.UnlockBits(data); }
            // The caller owns the new bitmap and must dispose it.
            return result;
        }
    }
}
