/*
 * Maps the five shot times of the splash animation onto the chosen display duration. Also supplies
 * the colour button placed at the top right of the splash form, along with its theme colours.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    /// <summary>Ursprüngliche fünf Schüsse (bis 0:04,75) in die neue 5–10-Sekunden-Spanne projiziert.</summary>
    internal static class W2300StartupTimeline
    {
        internal static readonly double[] OriginalShots = new double[] { .9, 1.65, 2.4, 3.5, 4.75 };

        internal static double[] ShotTimes(double duration)
        {
            // Clamps to 5..10 seconds and scales each original time by (duration - 1) / 4.75, so
            // the last shot lands one second before the selected duration. With 7 seconds the span
            // is 6, giving shots at about 1.14, 2.08, 3.03, 4.42 and 6.0.
            double selected = Math.Max(5.0, Math.Min(10.0, duration)), span = selected - 1.0;
            double[] result = new double[OriginalShots.Length];
            for (int index = 0; index < result.Length; index ++) result[index] = OriginalShots[index] / 4.75 * span;
            return result;
        }

        internal static Button CreateColorButton(Form form, Action open)
        {
            Button button = new Button(); button.Name = "W2300SplashColor";
            button.Text = W1131StartupOptions.SplashText(7); button.AutoSize = true;
            button.MinimumSize = new Size(82, 36); button.Height = 36;
            button.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button.FlatStyle = FlatStyle.Flat;
            button.Tag = "NO_LOCALIZE;NO_NUMBER";
            button.AccessibleName = W1131StartupOptions.SplashText(3);
            button.Click += delegate { open(); };
            form.Controls.Add(button);
            // Keeps the button 18 pixels from the right edge at y 14, but never left of x 10. The
            // position is recalculated whenever the form or the auto-sized button changes size.
            Action position = delegate { button.Location = new Point(Math.Max(10, form.ClientSize.Width - button.Width - 18), 14); };
            form.SizeChanged += delegate { position(); };
            button.SizeChanged += delegate { position(); }; position();
            return button;
        }

        internal static void ApplyButtonTheme(Button button, W400ThemeManager.ThemeDefinition theme)
        {
            button.BackColor = theme.Surface; button.ForeColor = theme.Text;
            // The border colour set through FlatAppearance takes effect because the button uses
            // FlatStyle.Flat.
            button.FlatAppearance.BorderColor = theme.Accent;
        }
    }
}
