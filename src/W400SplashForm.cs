/*
 * Shows a borderless, topmost startup splash that draws a themed card, crests, text lines and two
 * animated weapon images on a fixed 1150×620 design canvas scaled to the window. The constructor
 * reads theme, duration and shot times from the startup options, then wires a 16 ms timer and the
 * Shown event. When the form is shown, the animation state is reset, audio starts and a stopwatch
 * starts. Each tick marks pistol and rifle shots whose scheduled time has passed and repaints, and
 * OnPaint derives recoil, rotation and muzzle flashes from the stopwatch. The colour and
 * crest-info buttons pause the stopwatch, timer and audio around their dialogs and resume from the
 * same elapsed time, and the timer closes the form once the configured duration is reached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Media;
using System.Reflection;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    internal sealed class W400SplashForm : Form
    {
        /// <summary>
        /// Names of resources embedded in the executing assembly; a missing or unreadable image
        /// resource yields a null image, which OnPaint then skips.
        /// </summary>
        const string RifleResource = "SchiesssportManagerW.WStart.Rifle.png";
        const string PistolResource = "SchiesssportManagerW.WStart.Pistol.png";
        const string ShotResource = "SchiesssportManagerW.WStart.Shot.wav";
        const string RifleShotResource = "SchiesssportManagerW.WStart.RifleShot.wav";
        /// <summary>
        /// Scheduled impact times in milliseconds from the start of the animation: three pistol
        /// shots here and two rifle shots in RifleTimes, both filled once in the constructor.
        /// </summary>
        readonly int[] ShotTimes = null;
        readonly int[] RifleTimes = null;
        const int RifleFlashMilliseconds = 440;
        readonly int SplashDurationMilliseconds = 0;
        readonly W2300StartupBranding branding = new W2300StartupBranding();
        readonly string startupTitle = W1131StartupOptions.SplashText(0);
        readonly string startupSubtitle = W1131StartupOptions.SplashText(1);
        readonly string startupVersion = W1131StartupOptions.SplashText(2) + " " + W400Edition.VersionText;
        readonly string startupSlogan = W1131StartupOptions.SplashText(10);
        W2300StartupAudio startupAudio;
        readonly Button colorButton;
        readonly Button crestInfoButton;
        W400ThemeManager.ThemeDefinition startupTheme;
        bool choosingColor = false;
        /// <summary>
        /// Parallel per-pistol-shot state: shotPlayed marks a shot as reached, and shotStarted
        /// holds its scheduled time, with -1 meaning not fired yet.
        /// </summary>
        readonly bool[] shotPlayed = new bool[] { false, false, false };
        readonly long[] shotStarted = new long[] { -1, -1, -1 };
        /// <summary>
        /// Index of the next rifle time to reach, and the scheduled time of the latest reached
        /// rifle shot, or -1 before the first.
        /// </summary>
        int rifleShotsPlayed = 0;
        long rifleShotStarted = -1;
        readonly Timer animationTimer;
        readonly Stopwatch animationClock = new Stopwatch();
        SplashTheme theme;

        /// <summary>
        /// Parallel lists filled by PrepareShotPlayers; an entry may be null when its resource
        /// could not be loaded.
        /// </summary>
        readonly List<MemoryStream> soundStreams = new List<MemoryStream>();
        readonly List<SoundPlayer> soundPlayers = new List<SoundPlayer>();
        Image rifleImage = null;
        Image pistolImage = null;

        public W400SplashForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            // 1150×620 is the design size that OnPaint scales every drawing from.
            ClientSize = new Size(1150, 620); MinimumSize = new Size(820, 440);
            DoubleBuffered = true;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            W400ThemeManager.FitBorderlessToWorkingArea(this, null);
            theme = LoadSavedTheme();
            startupTheme = W1131StartupOptions.ReadTheme(W1131StartupOptions.DefaultSettingsPath);
            BackColor = theme.Background;
            rifleImage = LoadEmbeddedImage(RifleResource);
            pistolImage = LoadEmbeddedImage(PistolResource);
            // Seconds are converted once to milliseconds for the close check and to the impact
            // schedule; for example an impact at 1.25 s becomes 1250 ms after rounding.
            int seconds = W1131StartupOptions.ReadDuration(W1131StartupOptions.DefaultSettingsPath);
            SplashDurationMilliseconds = seconds * 1000;
            double[] impacts = W2300StartupTimeline.ShotTimes(seconds);
            ShotTimes = new[] { (int)Math.Round(impacts[0] * 1000.0), (int)Math.Round(impacts[1] * 1000.0), (int)Math.Round(impacts[2] * 1000.0) };
            RifleTimes = new[] { (int)Math.Round(impacts[3] * 1000.0), (int)Math.Round(impacts[4] * 1000.0) };
            // A failure to build the audio leaves startupAudio null, and every later use checks
            // for null.
            try { startupAudio = new W2300StartupAudio(seconds); } catch { startupAudio = null; }
            colorButton = W2300StartupTimeline.CreateColorButton(this, ChooseColor);
            W2300StartupTimeline.ApplyButtonTheme(colorButton, W1131StartupOptions.ReadTheme(W1131StartupOptions.DefaultSettingsPath));
            animationTimer = new Timer { Interval = 16 };
            // Each tick compares the stopwatch against the schedule, so the animation follows
            // elapsed time rather than the number of ticks.
            animationTimer.Tick += delegate
            {
                long current = animationClock.ElapsedMilliseconds;
                for (int i = 0; i < ShotTimes.Length; i++)
                    if (!shotPlayed[i] && current >= ShotTimes[i])
                    {
                        shotPlayed[i] = true;
                        // The scheduled time, not the current time, is stored, so shot age is
                        // measured from the planned impact even when a tick arrives late.
                        shotStarted[i] = ShotTimes[i];
                    }
                // A while loop consumes every rifle time already passed; if one tick passes both,
                // rifleShotStarted ends at the later one.
                while (rifleShotsPlayed < RifleTimes.Length && current >= RifleTimes[rifleShotsPlayed])
                    rifleShotStarted = RifleTimes[rifleShotsPlayed++];
                Invalidate();
                if (current >= SplashDurationMilliseconds)
                {
                    // The timer is stopped before Close so that the check in OnFormClosing, which
                    // cancels a user close while the timer is enabled, lets this close go through.
                    animationTimer.Stop();
                    Close();
                }
            };
            crestInfoButton = W2530CrestInfo.AddSplashButton(this, ShowCrestInfo);
            W2300StartupTimeline.ApplyButtonTheme(crestInfoButton, startupTheme);
            Shown += delegate
            {
                // Runs on each showing: the window is fitted again, all shot state and sound
                // stream positions are reset, and audio and the stopwatch start together from
                // zero.
                W400ThemeManager.FitBorderlessToWorkingArea(this, null);
                for (int i = 0; i < shotPlayed.Length; i++)
                {
                    shotPlayed[i] = false;
                    shotStarted[i] = -1;
                }
                rifleShotStarted = -1;
                rifleShotsPlayed = 0;
                foreach (var item in soundStreams) { if (item != null && item.CanSeek) item.Position = 0; }
                PlayAudioFrom(0);
                animationClock.Restart();
                animationTimer.Start();
            };
        }

        void PlayAudioFrom(double seconds)
        {
            // Audio errors are swallowed so the visual animation carries on without sound.
            try { if (startupAudio != null) startupAudio.PlayFrom(seconds); } catch { }
        }

        void ShowCrestInfo()
        {
            // choosingColor is shared with ChooseColor and blocks a second dialog from opening
            // while one is already showing.
            if (choosingColor) return;
            choosingColor = true;
            // Stopping the stopwatch freezes elapsed time, so on resume the animation and the
            // audio continue from the moment the dialog opened instead of skipping ahead.
            animationClock.Stop(); animationTimer.Stop();
            if (startupAudio != null) startupAudio.Stop();
            try { W2530CrestInfo.Show(this); }
            finally
            {
                // Refresh paints synchronously at the frozen time before the clock and timer
                // restart.
                choosingColor = false; Refresh();
                PlayAudioFrom(animationClock.Elapsed.TotalSeconds); animationClock.Start(); animationTimer.Start();
            }
        }

        void ChooseColor()
        {
            if (choosingColor) return;
            choosingColor = true;
            animationClock.Stop();
            animationTimer.Stop();
            if (startupAudio != null) startupAudio.Stop();
            try
            {
                // Theme and button colours are reloaded from the settings file only when the
                // selector reports a change; the finally block resumes playback either way.
                if (W1131StartupOptions.ShowColorSelector(this))
                {
                    theme = LoadSavedTheme(); BackColor = theme.Background;
                    startupTheme = W1131StartupOptions.ReadTheme(W1131StartupOptions.DefaultSettingsPath);
                    W2300StartupTimeline.ApplyButtonTheme(colorButton, W1131StartupOptions.ReadTheme(W1131StartupOptions.DefaultSettingsPath)); W2300StartupTimeline.ApplyButtonTheme(crestInfoButton, startupTheme);
                }
            }
            finally
            {
                choosingColor = false;
                Refresh();
                PlayAudioFrom(animationClock.Elapsed.TotalSeconds);
                animationClock.Start();
                animationTimer.Start();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics paintGraphics = e.Graphics;
            paintGraphics.SmoothingMode = SmoothingMode.AntiAlias;
            paintGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            paintGraphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            paintGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            // The uniform scale is the smaller of the two axis ratios, and the rest is centred;
            // for example a 1380×620 client gives scale 1.0 and offsets of 115 and 0.
            float paintScale = Math.Min(ClientSize.Width / 1150f, ClientSize.Height / 620f);
            float paintOffsetX = (ClientSize.Width - 1150f * paintScale) / 2f;
            float paintOffsetY = (ClientSize.Height - 620f * paintScale) / 2f;
            GraphicsState paintState = paintGraphics.Save();
            paintGraphics.TranslateTransform(paintOffsetX, paintOffsetY);
            paintGraphics.ScaleTransform(paintScale, paintScale);

            // Only the scaled design rectangle is painted here; the margins left by centring show
            // the form's BackColor, which is set to the same theme background.
            using (SolidBrush fullBackground = new SolidBrush(theme.Background))
                paintGraphics.FillRectangle(fullBackground, 0, 0, 1150, 620);

            using (GraphicsPath outerPath = BuildRoundedPath(new RectangleF(24, 24, 1102, 572), 24))
            using (SolidBrush cardBrush = new SolidBrush(theme.Surface))
            using (Pen cardPen = new Pen(theme.Accent, 4.8f))
            {
                paintGraphics.FillPath(cardBrush, outerPath);
                paintGraphics.DrawPath(cardPen, outerPath);
            }

            // Crests are drawn under an extra non-uniform scale, and the state is restored so text
            // and weapons use plain design coordinates.
            GraphicsState contentState = paintGraphics.Save();
            paintGraphics.ScaleTransform(0.7986111f, 0.7654321f);
            branding.DrawCrests(paintGraphics, startupTheme);
            paintGraphics.Restore(contentState);

            using (Font titleFont = new Font("Segoe UI", 28, FontStyle.Bold, GraphicsUnit.Pixel))
            using (Font smallFont = new Font("Segoe UI", 17, FontStyle.Regular, GraphicsUnit.Pixel))
            using (SolidBrush textBrush = new SolidBrush(theme.Text))
            using (SolidBrush mutedBrush = new SolidBrush(theme.Muted))
            {
                DrawCentered(paintGraphics, startupTitle, titleFont, textBrush, new RectangleF(230, 55, 690, 48));
                DrawCentered(paintGraphics, startupSubtitle, smallFont, mutedBrush, new RectangleF(220, 112, 710, 48));
                DrawCentered(paintGraphics, "W * M", smallFont, textBrush, new RectangleF(220, 492, 710, 30));
                DrawCentered(paintGraphics, startupVersion, smallFont, mutedBrush, new RectangleF(160, 527, 830, 28));
                DrawCentered(paintGraphics, startupSlogan, smallFont, mutedBrush, new RectangleF(110, 558, 930, 28));
            }

            // Both weapons read the same stopwatch value as the tick handler, keeping their motion
            // in step with the shot state it set.
            if (rifleImage != null)
                DrawAnimatedRifle(paintGraphics, animationClock.ElapsedMilliseconds);
            if (pistolImage != null)
                DrawAnimatedPistol(paintGraphics, animationClock.ElapsedMilliseconds);

            paintGraphics.Restore(paintState);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // While the animation runs, a user-initiated close is cancelled, so the splash stays
            // until its duration ends.
            if (e.CloseReason == CloseReason.UserClosing && animationTimer != null && animationTimer.Enabled)
                e.Cancel = true;
            base.OnFormClosing(e);
        }

        void DrawAnimatedRifle(Graphics g, long elapsed)
        {
            // flashAge is -1 until the first rifle shot; afterwards it is measured from the latest
            // shot's scheduled time.
            float flashAge = rifleShotStarted < 0 ? -1 : elapsed - rifleShotStarted;
            // The recoil is a half sine over 280 ms pulling the rifle up to 9 units left; at
            // flashAge 140 it is -9, and at 0 or 280 it is 0.
            float recoil = flashAge >= 0 && flashAge <= 280
                ? -9 * (float)Math.Sin(Math.PI * flashAge / 280.0) : 0;
            RectangleF rifleBounds = FitInside(rifleImage, new RectangleF(150 + recoil, 230, 700, 210));
            g.DrawImage(rifleImage, rifleBounds);
            if (flashAge < 0 || flashAge > RifleFlashMilliseconds)
                return;

            // The muzzle point is fixed as a fraction of the fitted image bounds, so the flash
            // follows the image's size and recoil shift.
            float muzzleX = rifleBounds.Left + rifleBounds.Width * 0.988601f;
            float muzzleY = rifleBounds.Top + rifleBounds.Height * 0.47241378f;
            // The flash fades linearly to 35% opacity over its 440 ms life; at flashAge 220 alpha
            // is 172, at 440 it is 89, and the clamp keeps it within 0–255.
            int alpha = Math.Max(0, Math.Min(255, (int)(255 * (1.0f - 0.65f * flashAge / RifleFlashMilliseconds))));
            GraphicsState state = g.Save();
            // The flame polygons and ellipses are defined around the muzzle as origin, pointing
            // toward +X.
            g.TranslateTransform(muzzleX, muzzleY);
            using (GraphicsPath outer = new GraphicsPath())
            using (GraphicsPath inner = new GraphicsPath())
            using (SolidBrush red = new SolidBrush(Color.FromArgb(alpha, 229, 54, 16)))
            using (SolidBrush orange = new SolidBrush(Color.FromArgb(alpha, 255, 139, 23)))
            using (SolidBrush yellow = new SolidBrush(Color.FromArgb(alpha, 255, 232, 81)))
            using (SolidBrush white = new SolidBrush(Color.FromArgb(alpha, 255, 255, 232)))
            {
                outer.AddPolygon(new[] {
                    new PointF(0, -5), new PointF(24, -15), new PointF(46, -31),
                    new PointF(49, -12), new PointF(91, -20), new PointF(77, -5),
                    new PointF(110, 0), new PointF(76, 8), new PointF(91, 24),
                    new PointF(46, 15), new PointF(39, 31), new PointF(21, 13),
                    new PointF(0, 5)
                });
                inner.AddPolygon(new[] {
                    new PointF(0, -4), new PointF(28, -11), new PointF(62, -15),
                    new PointF(52, -5), new PointF(84, 0), new PointF(48, 8),
                    new PointF(62, 17), new PointF(24, 11), new PointF(0, 4)
                });
                g.FillPath(red, outer);
                g.FillPath(orange, inner);
                g.FillEllipse(yellow, 1, -9, 49, 18);
                g.FillEllipse(white, 1, -4, 31, 8);
            }
            g.Restore(state);
        }

        void DrawAnimatedPistol(Graphics g, long elapsed)
        {
            // The pistol turns from 50 degrees to level over a window starting at 18% of the first
            // shot time and lasting 78% of it; with the first shot at 1000 ms, elapsed 570 gives
            // progress 0.5. Math.Max(1, …) prevents division by zero when that time is 0.
            float rotationProgress = Math.Max(0, Math.Min(1,
                (elapsed - ShotTimes[0] * 0.18f) / Math.Max(1, ShotTimes[0] * 0.78f)));
            // The smoothstep 3p²−2p³ eases the turn in and out while keeping 0 and 1 fixed; 0.5
            // stays 0.5, giving an angle of 25 degrees.
            rotationProgress = rotationProgress * rotationProgress * (3 - 2 * rotationProgress);
            float angle = 50 * (1 - rotationProgress);
            float recoil = 0;
            bool muzzleFlash = false;
            // Shots within 180 ms of their time add a half-sine recoil of up to 12 units, and
            // Math.Min keeps the deepest recoil when shots overlap; the flash shows only in the
            // first 105 ms of a shot.
            for (int i = 0; i < ShotTimes.Length; i++)
            {
                if (shotStarted[i] < 0)
                    continue;
                float shotAge = elapsed - shotStarted[i];
                if (shotAge >= 0 && shotAge <= 180)
                {
                    recoil = Math.Min(recoil, -12 * (float)Math.Sin(Math.PI * shotAge / 180.0));
                    if (shotAge <= 105)
                        muzzleFlash = true;
                }
            }
            RectangleF pistolBounds = FitInside(pistolImage, new RectangleF(825 + recoil, 345, 260, 188));
            float gripX = pistolBounds.Left + pistolBounds.Width * 0.58f;
            float gripY = pistolBounds.Top + pistolBounds.Height * 0.65f;
            GraphicsState state = g.Save();
            // Translating to the grip, rotating and translating back turns the image about its
            // grip point rather than the canvas origin.
            g.TranslateTransform(gripX, gripY);
            g.RotateTransform(angle);
            g.TranslateTransform(-gripX, -gripY);
            g.DrawImage(pistolImage, pistolBounds);
            if (muzzleFlash)
            {
                // The flash is added under the same rotation, so it stays at the muzzle as the
                // pistol turns, and is then enlarged by 1.18 around the muzzle.
                float muzzleX = pistolBounds.Left + pistolBounds.Width * 0.9244898f;
                float muzzleY = pistolBounds.Top + pistolBounds.Height * 0.34366196f;
                g.TranslateTransform(muzzleX, muzzleY);
                g.ScaleTransform(1.18f, 1.18f);
                float originX = 0, originY = -22.5f;
                using (GraphicsPath outer = new GraphicsPath())
                using (GraphicsPath inner = new GraphicsPath())
                using (SolidBrush red = new SolidBrush(Color.FromArgb(238, 220, 38, 20)))
                using (SolidBrush orange = new SolidBrush(Color.FromArgb(248, 255, 128, 22)))
                using (SolidBrush yellow = new SolidBrush(Color.FromArgb(255, 255, 224, 45)))
                using (SolidBrush white = new SolidBrush(Color.FromArgb(255, 255, 255, 225)))
                {
                    outer.AddPolygon(new[] {
                        new PointF(originX, originY + 20), new PointF(originX + 18, originY + 11),
                        new PointF(originX + 64, originY + 20), new PointF(originX + 27, originY + 27),
                        new PointF(originX + 40, originY + 40), new PointF(originX + 15, originY + 31),
                        new PointF(originX, originY + 36), new PointF(originX + 6, originY + 22)
                    });
                    inner.AddPolygon(new[] {
                        new PointF(originX + 2, originY + 20), new PointF(originX + 15, originY + 15),
                        new PointF(originX + 45, originY + 20), new PointF(originX + 20, originY + 25),
                        new PointF(originX + 29, originY + 33), new PointF(originX + 12, originY + 28),
                        new PointF(originX + 3, originY + 31), new PointF(originX + 7, originY + 22)
                    });
                    g.FillPath(red, outer);
                    g.FillPath(orange, inner);
                    g.FillEllipse(yellow, originX + 4, originY + 15, 27, 15);
                    g.FillEllipse(white, originX + 5, originY + 18, 17, 9);
                }
            }
            g.Restore(state);
        }

        static RectangleF FitInside(Image image, RectangleF bounds)
        {
            // Scales the image uniformly to fit and centres it; a 400×200 image in a 700×210 box
            // gets scale 1.05, size 420×210, and a 140 left offset.
            float scale = Math.Min(bounds.Width / image.Width, bounds.Height / image.Height);
            float width = image.Width * scale;
            float height = image.Height * scale;
            return new RectangleF(
                bounds.Left + (bounds.Width - width) / 2,
                bounds.Top + (bounds.Height - height) / 2, width, height);
        }

        static GraphicsPath BuildRoundedPath(RectangleF rectangle, float radius)
        {
            GraphicsPath path = new GraphicsPath();
            // Each corner arc uses a square of the diameter; Math.Max keeps that diameter at least
            // 2 for tiny or negative radii. The four arcs run clockwise from the top-left corner,
            // and CloseFigure adds the left edge.
            float diameter = Math.Max(2, radius * 2);
            RectangleF arc = new RectangleF(rectangle.X, rectangle.Y, diameter, diameter);
            path.AddArc(arc, 180, 90);
            arc.X = rectangle.Right - diameter;
            path.AddArc(arc, 270, 90);
            arc.Y = rectangle.Bottom - diameter;
            path.AddArc(arc, 0, 90);
            arc.X = rectangle.Left;
            path.AddArc(arc, 90, 90);
            path.CloseFigure();
            return path;
        }

        static void DrawCentered(Graphics g, string value, Font font, Brush brush, RectangleF bounds)
        {
            // The text is centred both ways inside the box; text too long for the box is laid out
            // by DrawString within those bounds.
            using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                g.DrawString(value, font, brush, bounds, format);
        }

        /// <summary>
        /// Copies the five colours of the saved theme so painting does not depend on the options
        /// object after loading.
        /// </summary>
        static SplashTheme LoadSavedTheme()
        {
            W400ThemeManager.ThemeDefinition selectedTheme = W1131StartupOptions.ReadTheme(
                W1131StartupOptions.DefaultSettingsPath);
            return new SplashTheme
            {
                Background = selectedTheme.Background,
                Surface = selectedTheme.Surface,
                Accent = selectedTheme.Accent,
                Text = selectedTheme.Text,
                Muted = selectedTheme.Muted
            };
        }

        static Image LoadEmbeddedImage(string resourceName)
        {
            try
            {
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                        return null;
                    // The image is copied into a new Bitmap because an Image created from a stream
                    // needs that stream open for its whole lifetime, and this stream is disposed
                    // on return.
                    using (Image original = Image.FromStream(stream))
                        return new Bitmap(original);
                }
            }
            catch
            {
                return null;
            }
        }

        void PrepareShotPlayers()
        {
            // Three separate copies of the pistol sound and one rifle sound give indexes 0–2 for
            // pistol shots and 3 for the rifle.
            foreach (string resource in new string[] { ShotResource, ShotResource, ShotResource, RifleShotResource })
            {
                MemoryStream stream = null;
                SoundPlayer player = null;
                try
                {
                    using (Stream source = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
                    {
                        if (source != null)
                        {
                            stream = new MemoryStream();
                            source.CopyTo(stream);
                            stream.Position = 0;
                            player = new SoundPlayer(stream);
                            player.Load();
                        }
                    }
                }
                catch
                {
                    if (player != null) player.Dispose();
                    if (stream != null) stream.Dispose();
                    player = null;
                    stream = null;
                }
                // An entry is added even on failure, as null, so the two lists keep the same
                // indexes.
                soundStreams.Add(stream);
                soundPlayers.Add(player);
            }
        }

        void PlayShot(int index)
        {
            // Out-of-range indexes and entries that failed to load are ignored silently.
            if (index < 0 || index >= soundPlayers.Count || index >= soundStreams.Count)
                return;
            if (soundPlayers[index] == null || soundStreams[index] == null)
                return;
            try
            {
                MemoryStream stream = soundStreams[index];
                // The stream is rewound before each play so a sound played before starts again
                // from its beginning.
                if (stream != null && stream.CanSeek)
                    stream.Position = 0;
                soundPlayers[index].Play();
            }
            catch
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is disposed first, before the images that its repaints draw; each
                // sound player is stopped before disposal, and each stream is disposed after its
                // player.
                if (animationTimer != null) animationTimer.Dispose();
                if (startupAudio != null) startupAudio.Dispose();
                if (branding != null) branding.Dispose();
                if (rifleImage != null) rifleImage.Dispose();
                if (pistolImage != null) pistolImage.Dispose();
                foreach (SoundPlayer player in soundPlayers)
                {
                    if (player != null)
                    {
                        try { player.Stop(); } catch { }
                        player.Dispose();
                    }
                }
                foreach (MemoryStream stream in soundStreams)
                {
                    if (stream != null)
                        stream.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Holds the colours OnPaint uses: the page background, the card surface, its border
        /// accent, and the main and muted text colours.
        /// </summary>
        sealed class SplashTheme
        {
            public Color Background;
            public Color Surface;
            public Color Accent;
            public Color Text;
            public Color Muted;
        }
    }
}
