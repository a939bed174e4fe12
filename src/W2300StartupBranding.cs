/*
 * Draws the startup logo, which is loaded once from an embedded resource when an instance is
 * created. Each draw fits the logo into a rectangle with its aspect ratio kept. On dark
 * backgrounds a white outline is drawn behind it first for contrast. The instance owns the loaded
 * bitmap and releases it in Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;

namespace SchiesssportManagerW
{
    /// <summary>Zwei freigegebene Markenmarken; im Dark Mode nur als technischer Aufhellungskontrast.</summary>
    internal sealed class W2300StartupBranding : IDisposable
    {
        /// <summary>
        /// Draws the same image twice, at two mirrored positions of equal size. The theme
        /// background decides whether the outline is drawn.
        /// </summary>
        internal void DrawCrests(Graphics g, W400ThemeManager.ThemeDefinition theme)
        {
            DrawApprovedImage(g, approved,
                new RectangleF(60f, 58f, 160f, 178f), theme.Background);
            DrawApprovedImage(g, approved,
                new RectangleF(1220f, 58f, 160f, 178f), theme.Background);
        }

        internal void DrawCrest(Graphics g, Image unusedLegacyImage, RectangleF bounds, Color text)
        {
            DrawApprovedImage(g, approved, bounds,
                W400ThemeManager.Current.Background);
        }

        internal static void DrawApprovedImage(Graphics graphics, Image image, RectangleF bounds, Color background)
        {
            // Fits the image inside bounds and centres it. A 320x320 image in 160x178 gets scale
            // min(0.5, 0.556) = 0.5, so it is drawn 160x160, 9 units below the top.
            float scale = Math.Min(bounds.Width / image.Width, bounds.Height / image.Height);
            Rectangle target = Rectangle.Round(new RectangleF(
                bounds.X + (bounds.Width - image.Width * scale) / 2f,
                bounds.Y + (bounds.Height - image.Height * scale) / 2f,
                image.Width * scale, image.Height * scale));
            if (target.Width <= 0 || target.Height <= 0) return;
            // The colour matrix keeps each pixel's alpha and sets red, green and blue to full. The
            // eight copies drawn one pixel around the target form a white halo, which the final
            // draw covers everywhere except at the edges.
            if (background.GetBrightness() < 0.5f)
            {
                System.Drawing.Imaging.ColorMatrix contrast =
                    new System.Drawing.Imaging.ColorMatrix(new float[][]
                    {
                        new float[]{0,0,0,0,0}, new float[]{0,0,0,0,0}, new float[]{0,0,0,0,0},
                        new float[]{0,0,0,1,0}, new float[]{1,1,1,0,1}
                    });
                using (System.Drawing.Imaging.ImageAttributes attributes =
                    new System.Drawing.Imaging.ImageAttributes())
                {
                    attributes.SetColorMatrix(contrast);
                    for (int dy = -1; dy <= 1; dy ++)
                    for (int dx = -1; dx <= 1; dx ++)
                        if (dx != 0 || dy != 0)
                            graphics.DrawImage(image,
                                new Rectangle(target.X + dx, target.Y + dy, target.Width, target.Height),
                                0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
                }
            }
            graphics.DrawImage(image, target);
        }

        internal static Image Load(string resource)
        {
            // The decoded image is copied into a new Bitmap so it stays usable after the resource
            // stream is closed. A missing resource throws rather than returning null.
            using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
            {
                if (stream == null) throw new InvalidOperationException("Startbild-Ressource fehlt: " + resource);
                using (Image source = Image.FromStream(stream))
                { return new Bitmap(source); }
            }
        }

        public void Dispose()
        {
            approved.Dispose();
        }
        readonly Image approved = Load("SchiesssportManagerW.Branding.FenridorSoftware.png");
    }
}
