/*
 * Shows a borderless, topmost, full-screen startup animation of pistol and rifle shots at a
 * target, then closes itself once the configured duration has elapsed. The form owns a Stopwatch
 * and a 16 ms timer. Each tick only invalidates, and OnPaint passes the elapsed seconds to the
 * renderer, which redraws the whole scene from that time and the current theme inside a 1440×810
 * design space scaled to fit. Startup audio starts from the clock's position and is restarted at
 * that position after the color or crest dialogs pause everything. The renderer caches a
 * theme-tinted background bitmap that SetTheme replaces, and it owns images, fonts and branding
 * that Dispose releases.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    /// <summary>
    /// Hosts the renderer and drives its timing; all animation state is derived from the stopwatch,
    /// so pausing the clock freezes the picture on the current frame.
    /// </summary>
    internal sealed class W1131CombinedSplashForm : Form
    {
        internal const double DurationSeconds = 7.0;
        internal const string RifleResource =
            "SchiesssportManagerW.W1131Combined.Rifle.png";
        internal const string PistolResource =
            "SchiesssportManagerW.W1131Combined.Pistol.png";
        internal const string AudioResource =
            "SchiesssportManagerW.W1131Combined.Audio.wav";

        private readonly System.Windows.Forms.Timer animationTimer;
        /// <summary>
        /// Sole time source: painting, audio restarts and the end check all read this stopwatch.
        /// </summary>
        private readonly Stopwatch clock = new Stopwatch();
        private readonly W1131CombinedSplashRenderer scene;
        private readonly double duration;
        private readonly Button colorButton;
        private readonly Button crestInfoButton;
        private W2300StartupAudio audio;
        /// <summary>
        /// Set only by the tick that sees the duration reached; until then OnFormClosing cancels
        /// user-initiated closes.
        /// </summary>
        private bool completed;
        /// <summary>
        /// Guards OnShown so the clock, audio and timer are started only once.
        /// </summary>
        private bool started;
        /// <summary>
        /// True while either modal dialog (color selector or crest info) is open; both handlers
        /// test it, so neither dialog can open over the other.
        /// </summary>
        private bool choosingColor;

        /// <summary>
        /// Opens on the monitor under the mouse cursor, using splash texts 0 and 1 as the large and
        /// small headline.
        /// </summary>
        internal W1131CombinedSplashForm()
            : this(
                Screen.FromPoint(Cursor.Position),
                W1131StartupOptions.SplashText(0),
                W1131StartupOptions.SplashText(1),
                W400Edition.VersionText)
        {
        }

        internal W1131CombinedSplashForm(Screen monitor, string title,
            string subtitle, string version)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            // A null monitor falls back to the primary screen; the form takes the full screen
            // bounds, not just the working area.
            Bounds = (monitor ?? Screen.PrimaryScreen).Bounds;
            // Scaling is left to the renderer, which fits its design space into ClientSize itself.
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            ShowInTaskbar = false;
            TopMost = true;
            ControlBox = false;
            MinimizeBox = false;
            MaximizeBox = false;
            Text = "W - Fenridor Softwareentwicklung";
            DoubleBuffered = true;
            // Every pixel is painted in OnPaint into a back buffer, and the background is not
            // erased separately, so the 16 ms repaints do not flicker.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer, true);

            duration = W1131StartupOptions.ReadDuration(
                W1131StartupOptions.DefaultSettingsPath);
            W400ThemeManager.ThemeDefinition theme =
                W1131StartupOptions.ReadTheme(
                    W1131StartupOptions.DefaultSettingsPath);
            // The theme's background also fills the margins outside the scaled scene.
            BackColor = theme.Background;
            scene = new W1131CombinedSplashRenderer(title, subtitle, version,
                duration, theme);
            // Any failure while creating the audio leaves it null; every later use checks for
            // null, so the splash then runs silently.
            try
            {
                audio = new W2300StartupAudio(duration);
            }
            catch
            {
                audio = null;
            }
            colorButton = W2300StartupTimeline.CreateColorButton(this,
                ChooseColor);
            W2300StartupTimeline.ApplyButtonTheme(colorButton, theme);
            // About 62 ticks per second; a tick does no drawing itself and only invalidates the
            // form or ends it.
            animationTimer = new System.Windows.Forms.Timer { Interval = 16 };
            animationTimer.Tick += OnAnimationTick;
            crestInfoButton = W2530CrestInfo.AddSplashButton(this, ShowCrestInfo);
            W2300StartupTimeline.ApplyButtonTheme(crestInfoButton, theme);
        }

        /// <summary>
        /// Order matters: Refresh paints the frame at time zero before audio, clock and timer
        /// start, so the first visible frame and the audio both begin at the same position.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (started)
            {
                return;
            }
            started = true;
            Refresh();
            PlayFromCurrentTime();
            clock.Start();
            animationTimer.Start();
        }

        /// <summary>
        /// Passing the stopwatch position lets audio resume in step with the animation after a
        /// pause; any exception from playback is swallowed, so the animation continues without
        /// sound.
        /// </summary>
        private void PlayFromCurrentTime()
        {
            try
            {
                if (audio != null)
                {
                    audio.PlayFrom(clock.Elapsed.TotalSeconds);
                }
            }
            catch
            {
                // Start fortsetzen unabhï¿½ngig von der Audioausgabe.
            }
        }

        /// <summary>
        /// Pauses clock, timer and audio, shows the color selector modally, and on confirmation
        /// re-reads the theme from the settings file and applies it to the form, scene and both
        /// buttons. The finally block resumes in every case, including a throwing dialog. Example:
        /// opened at 2.0 s and closed 30 s later, the stopwatch still reads 2.0 s, so the animation
        /// and audio continue from 2.0 s.
        /// </summary>
        private void ChooseColor()
        {
            if (choosingColor || completed)
            {
                return;
            }
            choosingColor = true;
            clock.Stop();
            animationTimer.Stop();
            if (audio != null)
            {
                audio.Stop();
            }
            try
            {
                if (W1131StartupOptions.ShowColorSelector(this))
                {
                    W400ThemeManager.ThemeDefinition theme =
                        W1131StartupOptions.ReadTheme(
                            W1131StartupOptions.DefaultSettingsPath);
                    BackColor = theme.Background;
                    scene.SetTheme(theme);
                    W2300StartupTimeline.ApplyButtonTheme(colorButton, theme);
                    W2300StartupTimeline.ApplyButtonTheme(crestInfoButton, theme);
                }
            }
            finally
            {
                choosingColor = false;
                Refresh();
                PlayFromCurrentTime();
                clock.Start();
                animationTimer.Start();
            }
        }

        /// <summary>
        /// Uses the same pause and resume sequence as ChooseColor and shares the choosingColor
        /// flag, so the two dialogs exclude each other and are ignored once the splash has
        /// completed.
        /// </summary>
        private void ShowCrestInfo()
        {
            if (choosingColor || completed)
            {
                return;
            }
            choosingColor = true;
            clock.Stop();
            animationTimer.Stop();
            if (audio != null)
            {
                audio.Stop();
            }
            try
            {
                W2530CrestInfo.Show(this);
            }
            finally
            {
                choosingColor = false;
                Refresh();
                PlayFromCurrentTime();
                clock.Start();
                animationTimer.Start();
            }
        }

        /// <summary>
        /// With a duration of 7.0 the first tick at or after 7.0 s sets completed before calling
        /// Close, which is what lets OnFormClosing accept the close.
        /// </summary>
        private void OnAnimationTick(object sender, EventArgs e)
        {
            if (clock.Elapsed.TotalSeconds >= duration)
            {
                completed = true;
                animationTimer.Stop();
                Close();
                return;
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Time is read at paint time rather than at tick time, so each frame matches the
            // stopwatch exactly.
            RenderAt(e.Graphics, ClientSize, clock.Elapsed.TotalSeconds);
        }

        /// <summary>
        /// Draws the scene at an arbitrary time into any Graphics and size, independent of the
        /// stopwatch.
        /// </summary>
        internal void RenderAt(Graphics graphics, Size viewport,
            double timeSeconds)
        {
            scene.RenderAt(graphics, viewport, timeSeconds);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only user-initiated closes such as Alt+F4 are blocked before completion; other close
            // reasons pass through.
            if (!completed && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Stops the timer before disposing it so no tick runs against disposed audio or scene
        /// objects.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                clock.Stop();
                if (animationTimer != null)
                {
                    animationTimer.Stop();
                    animationTimer.Dispose();
                }
                if (audio != null)
                {
                    audio.Dispose();
                    audio = null;
                }
                if (scene != null)
                {
                    scene.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Draws one frame of the splash for a given time; apart from the theme, every element is
    /// computed from the time, so frames can be rendered in any order.
    /// </summary>
    internal sealed class W1131CombinedSplashRenderer : IDisposable
    {
        /// <summary>
        /// All coordinates in this class are in this 1440×810 design space.
        /// </summary>
        private const float DesignWidth = 1440f;
        private const float DesignHeight = 810f;
        private const double Pi = 3.141592653589793;
        /// <summary>
        /// Seconds a projectile needs from muzzle to target; a hit mark and its impact burst start
        /// this long after the shot.
        /// </summary>
        internal const double ProjectileFlight = 0.20;
        internal static readonly double[] PistolTimes =
            { 0.90, 1.65, 2.40 };
        internal static readonly double[] RifleTimes =
            { 3.50, 4.75 };
        private static readonly PointF RifleBase =
            new PointF(96f, 365f);
        private static readonly PointF PistolBase =
            new PointF(342f, 520f);
        private static readonly PointF TargetCenter =
            new PointF(1090f, 300f);
        /// <summary>
        /// Hit positions in the target's unrotated space: indices 0–2 belong to the three pistol
        /// shots, 3–4 to the two rifle shots, and DrawTarget and DrawProjectiles pair index i with
        /// pistolTimes[i] for i below 3, otherwise rifleTimes[i - 3].
        /// </summary>
        internal static readonly PointF[] HitPoints = new PointF[]
        {
            new PointF(1081f, 294f), new PointF(1097f, 295f),
            new PointF(1085f, 308f), new PointF(1090f, 300f),
            new PointF(1102f, 310f)
        };
        /// <summary>
        /// Fixed pistol aim at the target centre: dx = 748, dy = −220, so about −0.286 rad (16.4°
        /// above horizontal, since y grows downward).
        /// </summary>
        private static readonly double PistolAngle = Math.Atan2(
            TargetCenter.Y - PistolBase.Y,
            TargetCenter.X - PistolBase.X);

        /// <summary>
        /// Muzzle position and barrel angle in design space, returned by the gun drawing methods so
        /// flash and smoke start at the moving muzzle.
        /// </summary>
        private struct Origin
        {
            internal readonly float X;
            internal readonly float Y;
            internal readonly double Angle;
            internal Origin(PointF p, double angle)
            {
                X = p.X;
                Y = p.Y;
                Angle = angle;
            }
        }

        private readonly Image rifleImage;
        private readonly Image pistolImage;
        private readonly W2300StartupBranding branding =
            new W2300StartupBranding();
        private readonly Font brandFont = new Font("Segoe UI", 42f,
            FontStyle.Regular, GraphicsUnit.Pixel);
        private readonly Font subtitleFont = new Font("Segoe UI", 18f,
            FontStyle.Regular, GraphicsUnit.Pixel);
        private readonly Font familyFont = new Font("Segoe UI", 22f,
            FontStyle.Regular, GraphicsUnit.Pixel);
        private readonly Font footerFont = new Font("Segoe UI", 15f,
            FontStyle.Regular, GraphicsUnit.Pixel);
        /// <summary>
        /// Rebuilt by SetTheme; drawn 1:1 over the design space at the start of each frame.
        /// </summary>
        private Bitmap background;
        private W400ThemeManager.ThemeDefinition theme;
        private readonly double duration;
        private readonly double[] pistolTimes;
        private readonly double[] rifleTimes;
        private readonly string subtitle;
        private readonly string slogan;
        private readonly string version;
        private readonly string versionLabel =
            W1131StartupOptions.SplashText(2);
        private readonly string footerSlogan =
            W1131StartupOptions.SplashText(10);

        internal W1131CombinedSplashRenderer(string title, string subtitle,
            string version)
            : this(title, subtitle, version, 7.0,
                W400ThemeManager.DefinitionAt(0))
        {
        }

        /// <summary>
        /// Null texts become empty strings. The duration is clamped to 5–10 s, so 3 becomes 5, 12
        /// becomes 10 and 7 stays 7.
        /// </summary>
        internal W1131CombinedSplashRenderer(string title, string subtitle,
            string version, double duration,
            W400ThemeManager.ThemeDefinition theme)
        {
            this.subtitle = title ?? string.Empty;
            this.slogan = subtitle ?? string.Empty;
            this.version = version ?? string.Empty;
            this.duration = Math.Max(5.0, Math.Min(10.0, duration));
            this.theme = theme;
            // The timeline must return at least five times: the first three drive the pistol and
            // the next two the rifle.
            double[] timing = W2300StartupTimeline.ShotTimes(this.duration);
            pistolTimes = new double[] { timing[0], timing[1], timing[2] };
            rifleTimes = new double[] { timing[3], timing[4] };
            rifleImage = LoadImage(
                "SchiesssportManagerW.W1131Combined.Rifle.png");
            pistolImage = LoadImage(
                "SchiesssportManagerW.W1131Combined.Pistol.png");
            background = CreateBackground(theme);
        }

        /// <summary>
        /// The replacement bitmap is built before the old one is swapped out and disposed, so a
        /// failure while building keeps the previous background and RenderAt never sees a disposed
        /// bitmap.
        /// </summary>
        internal void SetTheme(W400ThemeManager.ThemeDefinition selected)
        {
            Bitmap replacement = CreateBackground(selected);
            Bitmap previous = background;
            background = replacement;
            theme = selected;
            previous.Dispose();
        }

        /// <summary>
        /// A missing resource throws InvalidOperationException from the constructor. The decoded
        /// image is copied into a new Bitmap because an Image created by FromStream needs its
        /// stream for its whole lifetime, and here the stream is closed on return.
        /// </summary>
        private static Image LoadImage(string resource)
        {
            using (Stream input = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(resource))
            {
                if (input == null)
                {
                    throw new InvalidOperationException(
                        "Startbild-Ressource fehlt: " + resource);
                }
                using (Image image = Image.FromStream(input))
                {
                    return new Bitmap(image);
                }
            }
        }

        /// <summary>
        /// A null Graphics throws, and a zero or negative viewport draws nothing. NaN time counts
        /// as 0, and other times are clamped to [0, duration]. The caller's Graphics state is
        /// restored at the end.
        /// </summary>
        internal void RenderAt(Graphics g, Size viewport, double seconds)
        {
            if (g == null) throw new ArgumentNullException("g");
            if (viewport.Width <= 0 || viewport.Height <= 0) return;
            double t = double.IsNaN(seconds)
                ? 0d : Math.Max(0d, Math.Min(duration, seconds));
            GraphicsState restore = g.Save();
            try
            {
                g.Clear(theme.Background);
                // Uniform fit with centred letterboxing: for 1920×1200 the scale is min(1.333,
                // 1.481) = 1.333, the scene is 1920×1080, and the y offset is (1200 − 1080) / 2 =
                // 60.
                float scale = Math.Min(viewport.Width / DesignWidth,
                    viewport.Height / DesignHeight);
                g.TranslateTransform((viewport.Width - DesignWidth * scale) / 2,
                    (viewport.Height - DesignHeight * scale) / 2);
                g.ScaleTransform(scale, scale);
                // Clipping to the design rectangle hides anything drawn past it, such as smoke, so
                // the margins keep only the cleared background colour.
                g.SetClip(new RectangleF(0, 0, DesignWidth, DesignHeight),
                    CombineMode.Intersect);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                g.DrawImage(background, 0, 0, DesignWidth, DesignHeight);

                // Particles are drawn before the shake transform, so they do not move with rifle
                // recoil.
                DrawParticles(g, t);
                GraphicsState recoil = g.Save();
                // Screen shake for 0.16 s after each rifle shot, decaying linearly. At e = 0.01 it
                // gives sin(1.15) × 0.9375 × 2.3 ≈ 1.97 px. The shake moves the guns, target,
                // flashes, smoke and projectiles; the labels are drawn after the restore and stay
                // still.
                double recoilX = 0.0;
                double[] rifleShots = rifleTimes;
                foreach (double shot in rifleShots)
                {
                    double e = t - shot;
                    if (e >= 0.0 && e < 0.16)
                        recoilX += Math.Sin(e * 115.0) *
                            (1.0 - e / 0.16) * 2.3;
                }
                g.TranslateTransform((float)recoilX, 0);
                Origin rifle = DrawRifle(g, t);
                Origin pistol = DrawPistol(g, t);
                DrawTarget(g, t);

                double[] pistolShots = pistolTimes;
                foreach (double shot in pistolShots)
                {
                    // Pistol flashes last 0.15 s at size 109, and the seed of shot × 10 gives each
                    // shot its own flicker phase. Rifle flashes last 0.40 s at size 191. Both
                    // helpers return early outside their time windows, so calling them for every
                    // shot each frame is cheap.
                    DrawFlash(g, pistol, t - shot,
                        0.15, 109.0, shot * 10.0);
                    DrawSmoke(g, pistol, t - shot);
                }
                foreach (double shot in rifleShots)
                {
                    DrawFlash(g, rifle, t - shot,
                        0.40, 191.0, 7.0);
                    DrawSmoke(g, rifle, t - shot);
                }
                DrawProjectiles(g, t);
                g.Restore(recoil);
                DrawLabels(g, t);
            }
            finally
            {
                g.Restore(restore);
            }
        }

        /// <summary>
        /// Builds a vertical Background → Surface → Background gradient, whose black start colours
        /// are replaced by the blend. Over it go two faint accent glows, five rings of radius 260
        /// to 568 around (730, 410), and a rule at y = 717. The bitmap matches the design size.
        /// </summary>
        private static Bitmap CreateBackground(
            W400ThemeManager.ThemeDefinition theme)
        {
            Bitmap bitmap = new Bitmap(1440, 810);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (LinearGradientBrush bg = new LinearGradientBrush(
                    new PointF(0, 0), new PointF(0, DesignHeight),
                    Color.Black, Color.Black))
                {
                    ColorBlend blend = new ColorBlend();
                    blend.Colors = new Color[]
                    {
                        theme.Background, theme.Surface, theme.Background
                    };
                    blend.Positions = new float[] { 0, 0.5f, 1 };
                    bg.InterpolationColors = blend;
                    g.FillRectangle(bg, 0, 0, DesignWidth, DesignHeight);
                }
                Glow(g, 220, 460, 500, Color.FromArgb(20, theme.Accent));
                Glow(g, 1140, 420, 480, Color.FromArgb(20, theme.Accent));
                for (int i = 0; i < 5; i++)
                {
                    float r = 260 + i * 77;
                    using (Pen pen = new Pen(
                        Color.FromArgb(14, theme.Accent), 1f))
                    {
                        g.DrawEllipse(pen, 730 - r, 410 - r, r * 2, r * 2);
                    }
                }
                Line(g, 85, 717, 1355, 717,
                    Color.FromArgb(51, theme.Accent), 1f);
            }
            return bitmap;
        }

        /// <summary>
        /// 42 dots whose positions are fixed by index: x = i × 173.13 mod 1440, y in the 185–695
        /// band bobbing ±3 px. Alpha swings between 0.02 and 0.14 (byte values 5 to 35), and the
        /// radius cycles 1, 1.5, 2 with i mod 3. The colour is fixed and not taken from the theme.
        /// </summary>
        private static void DrawParticles(Graphics g, double t)
        {
            for (int i = 0; i < 42; i++)
            {
                double x = (i * 173.13) % 1440;
                double y = 185 + (i * 59.31 % 510) - Math.Sin(t + i) * 3;
                double alpha = 0.08 + 0.06 * Math.Sin(i + t * 0.7);
                Ellipse(g, x, y, 1 + i % 3 * 0.5, 1 + i % 3 * 0.5,
                    Color.FromArgb((int)(255 * alpha), 173, 216, 137));
            }
        }

        /// <summary>
        /// Recoil pushes the rifle back along x and, through the subtracted angle term, tilts the
        /// muzzle upward. The aim switches from hit 3 to hit 4 halfway between the two rifle shots.
        /// The muzzle reported for effects lies 469 px along the barrel axis from the recoiled
        /// pivot.
        /// </summary>
        private Origin DrawRifle(Graphics g, double t)
        {
            double recoil = Recoil(t, rifleTimes, 18.0);
            bool second = t >= (rifleTimes[0] + rifleTimes[1]) / 2.0;
            PointF target = TargetWorld(HitPoints[second ? 4 : 3]);
            double angle = Math.Atan2(target.Y - RifleBase.Y,
                target.X - RifleBase.X) - recoil * 0.0006;
            GraphicsState save = g.Save();
            g.TranslateTransform((float)(RifleBase.X - recoil), RifleBase.Y);
            g.RotateTransform((float)(angle * 180.0 / Pi));
            g.DrawImage(rifleImage, -12.10321f, -69.59355f,
                486.65054f, 146.24731f);
            g.Restore(save);
            return new Origin(World(new PointF(
                (float)(RifleBase.X - recoil), RifleBase.Y),
                angle, 469, 0), angle);
        }

        /// <summary>
        /// The aim stays fixed at PistolAngle apart from the recoil tilt of 0.0020 rad per pixel.
        /// The pivot is moved 156 px along the barrel before the image is drawn, and the muzzle is
        /// taken at that same 156 px.
        /// </summary>
        private Origin DrawPistol(Graphics g, double t)
        {
            double recoil = Recoil(t, pistolTimes, 10.0);
            double angle = PistolAngle - recoil * 0.0020;
            GraphicsState save = g.Save();
            g.TranslateTransform((float)(PistolBase.X - recoil), PistolBase.Y);
            g.RotateTransform((float)(angle * 180.0 / Pi));
            g.TranslateTransform(156f, 0);
            g.DrawImage(pistolImage, -332f, -90f, 362f, 244f);
            g.Restore(save);
            return new Origin(World(new PointF(
                (float)(PistolBase.X - recoil), PistolBase.Y),
                angle, 156, 0), angle);
        }

        /// <summary>
        /// Maps a point from target space to design space with the same 0.86 horizontal squash and
        /// −12° rotation about the centre that DrawTarget applies through transforms, so
        /// projectiles aimed here meet the drawn hit marks. The centre maps to itself, so hit 3
        /// (1090, 300) is the exact centre.
        /// </summary>
        private static PointF TargetWorld(PointF p)
        {
            double a = -12.0 * Pi / 180.0;
            double x = (p.X - TargetCenter.X) * 0.86;
            double y = p.Y - TargetCenter.Y;
            return P(TargetCenter.X + x * Math.Cos(a) - y * Math.Sin(a),
                     TargetCenter.Y + x * Math.Sin(a) + y * Math.Cos(a));
        }

        /// <summary>
        /// Draws an offset shadow disc of radius 133, then six rings of radius 132 down to 22 in
        /// steps of 22; 132, 110 and 88 are light, and 66, 44 and 22 are dark. Hit marks are drawn
        /// in untransformed HitPoints coordinates because the Graphics already carries the target
        /// transform.
        /// </summary>
        private void DrawTarget(Graphics g, double t)
        {
            GraphicsState save = g.Save();
            g.TranslateTransform(TargetCenter.X, TargetCenter.Y);
            g.RotateTransform(-12f);
            g.ScaleTransform(0.86f, 1f);
            g.TranslateTransform(-TargetCenter.X, -TargetCenter.Y);
            Ellipse(g, TargetCenter.X + 6, TargetCenter.Y + 2,
                133, 133, C("50604a"));
            for (int radius = 132; radius > 0; radius -= 22)
            {
                Ellipse(g, TargetCenter.X, TargetCenter.Y,
                    radius, radius, C(radius > 66 ? "edf0df" : "15241b"));
                using (Pen pen = new Pen(
                    C(radius > 66 ? "425441" : "b6c1a1"), 2f))
                {
                    g.DrawEllipse(pen, TargetCenter.X - radius,
                        TargetCenter.Y - radius,
                        radius * 2, radius * 2);
                }
            }
            for (int i = 0; i < HitPoints.Length; i++)
            {
                double at = i < pistolTimes.Length
                    ? pistolTimes[i] : rifleTimes[i - pistolTimes.Length];
                // The mark stays from the moment of arrival onward; the impact burst uses the same
                // dt and shows only during its first 0.27 s.
                double dt = t - at - ProjectileFlight;
                if (dt >= 0.0)
                    Ellipse(g, HitPoints[i].X, HitPoints[i].Y, 5, 5,
                        C("f6dc80"));
                DrawImpact(g, HitPoints[i], dt, C("fff4bf"));
            }
            g.Restore(save);
        }

        /// <summary>
        /// Fade a falls linearly from 1 to 0 over the duration, while the polygons stay fully
        /// opaque until halfway (255 × min(1, 2a)). Flicker f ranges 0.56–1.0, and the flame length
        /// shrinks to 55 % by the end. Shapes are laid out along local +x, the barrel direction,
        /// with the glow 28 px ahead of the muzzle.
        /// </summary>
        private static void DrawFlash(Graphics g, Origin origin,
            double elapsed, double duration, double size, double seed)
        {
            if (elapsed < 0.0 || elapsed > duration) return;
            double a = Clamp(1.0 - elapsed / duration);
            double f = 0.78 + 0.22 * Math.Sin(elapsed * 97.0 + seed);
            GraphicsState save = g.Save();
            g.TranslateTransform(origin.X, origin.Y);
            g.RotateTransform((float)(origin.Angle * 180.0 / Pi));
            Glow(g, 28, 0, size * 1.05,
                Color.FromArgb((int)(a * 110), 255, 190, 75));
            double s = size * (0.55 + 0.45 * a) * f;
            int alpha = (int)(255 * Math.Min(1.0, a * 2.0));
            Polygon(g, new PointF[] {
                P(0,0), P(s*.27,-13), P(s*.17,-28), P(s*.55,-9),
                P(s,-3), P(s*.66,5), P(s*.75,17), P(s*.32,11),
                P(s*.15,24), P(4,5)
            }, Color.FromArgb(alpha, 237, 152, 31), Color.Empty, 0f);
            Polygon(g, new PointF[] {
                P(0,0), P(s*.37,-7), P(s*.79,0), P(s*.31,7)
            }, Color.FromArgb(alpha, 255, 244, 200), Color.Empty, 0f);
            Polygon(g, new PointF[] { P(0,0), P(s*.4,0), P(s*.12,3) },
                Color.FromArgb(alpha, 255, 255, 255), Color.Empty, 0f);
            g.Restore(save);
        }

        /// <summary>
        /// For 1.30 s six puffs drift right and upward, faster for higher indices, and grow from
        /// radius 4. Opacity fades from 24 to 0. The drift uses design axes, not the barrel
        /// direction.
        /// </summary>
        private static void DrawSmoke(Graphics g, Origin origin,
            double elapsed)
        {
            if (elapsed < 0.0 || elapsed > 1.30) return;
            for (int i = 0; i < 6; i++)
            {
                double lifetime = 4.0 + elapsed * (10 + i * 2);
                double x = origin.X + 10.0 + elapsed * (31 + i * 18);
                double y = origin.Y - elapsed * (25 + i * 5) +
                    Math.Sin(i + elapsed * 4.0) * 7.0;
                Color color = Color.FromArgb(
                    (int)((1.0 - elapsed / 1.30) * 24.0), 176, 195, 173);
                Glow(g, x, y, lifetime, color);
            }
        }

        /// <summary>
        /// A 0.27 s burst of nine rays 40° apart, each running from 45 % to 100 % of a distance
        /// that grows from 7 to about 36.7 px, plus a central dot shrinking from radius 4. Negative
        /// dt (shot not yet arrived) draws nothing.
        /// </summary>
        private static void DrawImpact(Graphics g, PointF target,
            double dt, Color color)
        {
            if (dt < 0.0 || dt > 0.27) return;
            double a = 1.0 - dt / 0.27;
            for (int i = 0; i < 9; i++)
            {
                double angle = i * 2.0 * Math.PI / 9.0;
                double distance = 7.0 + dt * 110.0;
                Line(g,
                    target.X + Math.Cos(angle) * distance * 0.45,
                    target.Y + Math.Sin(angle) * distance * 0.45,
                    target.X + Math.Cos(angle) * distance,
                    target.Y + Math.Sin(angle) * distance,
                    Color.FromArgb((int)(255 * a), color), 2.2f);
            }
            Ellipse(g, target.X, target.Y, 4 * a, 4 * a,
                Color.FromArgb((int)(255 * a), 255, 244, 191));
        }

        /// <summary>
        /// u is the fraction of flight completed, and only 0 ≤ u &lt; 1 is drawn. Example: a pistol
        /// shot at 0.90 s seen at t = 1.00 gives u = 0.5, halfway. The streak runs from a tail 0.07
        /// (pistol) or 0.14 (rifle) behind the head, so rifle tracers look longer.
        /// </summary>
        private void DrawProjectiles(Graphics g, double t)
        {
            for (int i = 0; i < HitPoints.Length; i++)
            {
                bool pistol = i < pistolTimes.Length;
                double start = pistol
                    ? pistolTimes[i] : rifleTimes[i - pistolTimes.Length];
                double u = (t - start) / ProjectileFlight;
                if (u < 0.0 || u >= 1.0) continue;
                PointF target = TargetWorld(HitPoints[i]);
                double angle = pistol
                    ? PistolAngle
                    : Math.Atan2(target.Y - RifleBase.Y,
                                 target.X - RifleBase.X);
                PointF origin = World(pistol ? PistolBase : RifleBase,
                    angle, pistol ? 156 : 469, 0);
                PointF p = Lerp(origin, target, u);
                PointF tail = Lerp(origin, target,
                    Math.Max(0, u - (pistol ? 0.07 : 0.14)));
                Line(g, tail.X, tail.Y, p.X, p.Y, C("ffe6a6"), 3.5f);
                Ellipse(g, p.X, p.Y, 3, 2, C("fff4bf"));
            }
        }

        /// <summary>
        /// The headline is shrunk to fit an 840 px box at x 300 and the small line an 890 px box at
        /// x 275. The remaining lines are centred in the 72–1368 band and cut with an ellipsis if
        /// too long.
        /// </summary>
        private void DrawLabels(Graphics g, double t)
        {
            branding.DrawCrests(g, theme);
            CenterText(g, subtitle, brandFont, theme.Text, 48, 62,
                300, 840);
            CenterText(g, slogan, subtitleFont, theme.Muted, 113, 52,
                275, 890);
            CenterText(g, "W * M", familyFont, theme.Accent, 637, 36);
            string versionText = versionLabel + " " + version;
            CenterText(g, versionText, footerFont, theme.Muted, 727, 25);
            CenterText(g, footerSlogan, footerFont, theme.Muted, 756, 28);
        }

        /// <summary>
        /// The font is only ever shrunk: ratio = box width / measured width, capped at 1, and
        /// Max(1, …) prevents division by zero for zero-width text. Example: text measuring 1050 px
        /// at 42 px in an 840 px box gives ratio 0.8, so a 33.6 px font.
        /// </summary>
        private static void CenterText(Graphics g, string value, Font font,
            Color color, float y, float height, float x, float width)
        {
            using (SolidBrush brush = new SolidBrush(color))
            using (StringFormat format = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisCharacter,
                FormatFlags = StringFormatFlags.NoWrap
            })
            {
                float ratio = Math.Min(1f,
                    width / Math.Max(1f, g.MeasureString(value, font).Width));
                using (Font scaled = new Font(font.FontFamily,
                    font.Size * ratio, font.Style, GraphicsUnit.Pixel))
                {
                    g.DrawString(value, scaled, brush,
                        new RectangleF(x, y, width, height), format);
                }
            }
        }

        /// <summary>
        /// Fixed 1296 px band starting at x 72, with no shrinking; overlong text ends in an
        /// ellipsis.
        /// </summary>
        private static void CenterText(Graphics g, string value, Font font,
            Color color, float y, float height)
        {
            using (SolidBrush brush = new SolidBrush(color))
            using (StringFormat format = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisCharacter,
                FormatFlags = StringFormatFlags.NoWrap
            })
            {
                g.DrawString(value, font, brush,
                    new RectangleF(72, y, 1296, height), format);
            }
        }

        /// <summary>
        /// Each shot adds a kick for 0.36 s, rising as a quarter sine over the first 0.055 s and
        /// decaying as exp(−13e). The peak is about power × 0.49 (8.8 px for the rifle, 4.9 px for
        /// the pistol), and by 0.36 s it has fallen below 1 % of power, so the cutoff is invisible.
        /// Overlapping shots add up.
        /// </summary>
        private static double Recoil(double t, double[] shots, double power)
        {
            double value = 0.0;
            foreach (double shot in shots)
            {
                double e = t - shot;
                if (e >= 0.0 && e < 0.36)
                    value += power * Math.Exp(-e * 13.0) *
                        Math.Sin(Math.Min(1.0, e / 0.055) * Pi / 2.0);
            }
            return value;
        }
        /// <summary>
        /// Parses six-digit RGB hex and forces full opacity; text that is not valid hex throws a
        /// FormatException.
        /// </summary>
        private static Color C(string hex)
        {
            return Color.FromArgb(
                int.Parse(hex, System.Globalization.NumberStyles.HexNumber) |
                unchecked((int)0xff000000));
        }
        private static double Clamp(double n)
        {
            return Math.Max(0.0, Math.Min(1.0, n));
        }
        private static PointF P(double x, double y)
        {
            return new PointF((float)x, (float)y);
        }
        /// <summary>
        /// Returns the point x units along, and y units across, a direction at the given angle from
        /// base b; used for muzzle positions.
        /// </summary>
        private static PointF World(PointF b, double angle, double x,
            double y)
        {
            return P(b.X + x * Math.Cos(angle) - y * Math.Sin(angle),
                b.Y + x * Math.Sin(angle) + y * Math.Cos(angle));
        }
        /// <summary>
        /// u = 0 gives a and u = 1 gives b, with no clamping.
        /// </summary>
        private static PointF Lerp(PointF a, PointF b, double u)
        {
            return P(a.X + (b.X - a.X) * u, a.Y + (b.Y - a.Y) * u);
        }
        private static void Line(Graphics g, double x, double y,
            double x2, double y2, Color color, float width)
        {
            using (Pen pen = new Pen(color, width))
            {
                g.DrawLine(pen, (float)x, (float)y, (float)x2, (float)y2);
            }
        }
        /// <summary>
        /// x, y are the centre and rx, ry the radii; a zero or negative radius draws nothing, which
        /// ends fading shapes cleanly.
        /// </summary>
        private static void Ellipse(Graphics g, double x, double y,
            double rx, double ry, Color fill)
        {
            if (rx <= 0 || ry <= 0) return;
            using (SolidBrush brush = new SolidBrush(fill))
            {
                g.FillEllipse(brush, (float)(x - rx), (float)(y - ry),
                    (float)(rx * 2), (float)(ry * 2));
            }
        }
        /// <summary>
        /// The outline is drawn only with a positive width and a non-empty colour; all callers here
        /// pass Color.Empty and 0, so only the fill is drawn.
        /// </summary>
        private static void Polygon(Graphics g, PointF[] points,
            Color fill, Color stroke, float width)
        {
            using (SolidBrush brush = new SolidBrush(fill))
            {
                g.FillPolygon(brush, points);
            }
            if (width > 0f && !stroke.IsEmpty)
            {
                using (Pen pen = new Pen(stroke, width))
                    g.DrawPolygon(pen, points);
            }
        }
        /// <summary>
        /// Radial fade from the centre colour to fully transparent at the edge; skipped when the
        /// colour's alpha is 0 or the radius is not positive, for example a flash whose fade has
        /// reached 0.
        /// </summary>
        private static void Glow(Graphics g, double x, double y,
            double radius, Color center)
        {
            if (center.A == 0 || radius <= 0) return;
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddEllipse((float)(x - radius), (float)(y - radius),
                    (float)(radius * 2), (float)(radius * 2));
                using (PathGradientBrush brush = new PathGradientBrush(path))
                {
                    brush.CenterColor = center;
                    brush.SurroundColors = new Color[]
                    {
                        Color.FromArgb(0, center)
                    };
                    brush.CenterPoint =
                        P(x, y);
                    g.FillPath(brush, path);
                }
            }
        }
        /// <summary>
        /// Builds a closed path of four corner arcs of the given radius; the caller owns the
        /// returned path and must dispose it.
        /// </summary>
        private static GraphicsPath RoundedRect(float x, float y,
            float w, float h, float radius)
        {
            GraphicsPath path = new GraphicsPath();
            float arc = radius * 2.0f;
            path.AddArc(x, y, arc, arc, 180, 90);
            path.AddArc(x + w - arc, y, arc, arc, 270, 90);
            path.AddArc(x + w - arc, y + h - arc, arc, arc, 0, 90);
            path.AddArc(x, y + h - arc, arc, arc, 90, 90);
            path.CloseFigure();
            return path;
        }
        /// <summary>
        /// Releases images, cached background, fonts and branding; RenderAt must not be called
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            rifleImage.Dispose();
            pistolImage.Dispose();
            background.Dispose();
            brandFont.Dispose();
            subtitleFont.Dispose();
            familyFont.Dispose();
            footerFont.Dispose();
            branding.Dispose();
        }
    }
}
