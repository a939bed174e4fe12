/*
 * Checks W2510Voice.Apply, which splits an utterance into a field name or id plus a value and
 * writes the value into the matching target. It refuses the utterance, leaving the field as it
 * was, when no target matches, the value is missing or out of range, or the target is locked.
 * Text, Series and Number targets each carry a predicate that decides whether they can be edited.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using SchiesssportManagerW;
using Xunit;

public class VoiceTests
{
    /// <summary>
    /// Say ignores the message and keeps only whether the utterance was applied.
    /// </summary>
    static bool Say(List<W2510VoiceTarget> targets, string utterance) { string message; return W2510Voice.Apply(targets, utterance, out message); }

    [Fact]
    public void FieldNameOrIdThenValueFillsTheField()
    {
        TextBox first = new TextBox(), last = new TextBox();
        var targets = new List<W2510VoiceTarget> { W2510VoiceTarget.Text("W-03.20", "Vorname", first, () => true), W2510VoiceTarget.Text("W-03.30", "Nachname", last, () => true) };
        // The name is matched without regard to case, and the spaces around it and at the ends are
        // dropped. The single space inside "Anna Lena" is kept.
        Assert.True(Say(targets, "  vorname   Anna Lena "));
        // A field can also be addressed by its id followed by a colon.
        Assert.True(Say(targets, "W-03.30: Müller"));
        Assert.Equal("Anna Lena", first.Text);
        Assert.Equal("Müller", last.Text);
        // "Vornamen" matches no name, and "Vorname" with no value is refused; either way the field
        // keeps "Anna Lena".
        Assert.False(Say(targets, "Vornamen Berta"));
        Assert.False(Say(targets, "Vorname"));
        Assert.Equal("Anna Lena", first.Text);
    }

    [Fact]
    public void SeriesTakesTheLongestNameAndSpokenKommaAndStaysInRange()
    {
        TextBox one = new TextBox(), ten = new TextBox();
        // "Serie 10 95" would also start with "Serie 1", so the longest matching name has to win.
        // Both series are limited to 109.
        var targets = new List<W2510VoiceTarget> { W2510VoiceTarget.Series("S1", "Serie 1", one, 109m, () => true), W2510VoiceTarget.Series("S10", "Serie 10", ten, 109m, () => true) };
        Assert.True(Say(targets, "Serie 10 95 komma 4"));
        // The spoken "komma" acts as the decimal separator, and the value is written in the
        // current culture's format.
        Assert.Equal(95.4m.ToString("0.##", CultureInfo.CurrentCulture), ten.Text);
        Assert.Equal("", one.Text);
        // 110 is above the limit of 109, and the spelled-out "neun" is not read as a number; both
        // are refused.
        Assert.False(Say(targets, "Serie 1 110"));
        Assert.False(Say(targets, "Serie 1 neun"));
        Assert.Equal("", one.Text);
        // A series with a maximum of 0 accepts no value at all.
        var unscored = new List<W2510VoiceTarget> { W2510VoiceTarget.Series("S1", "Serie 1", one, 0m, () => true) };
        Assert.False(Say(unscored, "Serie 1 5"));
    }

    [Fact]
    public void LockedFieldsAndNumbersOutsideTheBoxAreRefused()
    {
        bool editable = false;
        NumericUpDown tie = new NumericUpDown { Minimum = 0, Maximum = 50, DecimalPlaces = 1 };
        // The editable predicate reads the local variable, so it is evaluated afresh on every
        // Apply.
        var targets = new List<W2510VoiceTarget> { W2510VoiceTarget.Number("W-03.60", "Teilerabstand", tie, () => editable) };
        // While the field is locked, even a valid value is refused and the box stays at 0.
        Assert.False(Say(targets, "Teilerabstand 12,5"));
        Assert.Equal(0m, tie.Value);
        editable = true;
        // 51 is above the box's Maximum of 50, but 12,5 with a comma fits.
        Assert.False(Say(targets, "Teilerabstand 51"));
        Assert.True(Say(targets, "Teilerabstand 12,5"));
        Assert.Equal(12.5m, tie.Value);
    }

    [Fact]
    public void FieldsBehindAModalDialogAreFilledButALockedFieldIsNot()
    {
        // Voice input opened from the modal 2.2.1 window fills the workspace behind it (Mono's
        // ShowDialog disables the other forms, Windows does not); a field locked itself stays refused.
        TextBox first = new TextBox(), last = new TextBox { Enabled = false };
        Form workspace = new Form(), dialog = new Form();
        workspace.Controls.Add(first); workspace.Controls.Add(last);
        var targets = new List<W2510VoiceTarget> { W2510VoiceTarget.Text("W-03.20", "Vorname", first, () => true), W2510VoiceTarget.Text("W-03.30", "Nachname", last, () => true) };
        bool filled = false, refused = false;
        // Both utterances run in the dialog's Shown handler while it is modal. Closing the dialog
        // there lets ShowDialog return.
        dialog.Shown += delegate { filled = Say(targets, "Vorname Anna"); refused = !Say(targets, "Nachname Berg"); dialog.Close(); };
        workspace.Show(); dialog.ShowDialog(workspace); workspace.Close();
        Assert.True(filled);
        Assert.True(refused);
        // The disabled Nachname box is refused and stays empty.
        Assert.Equal("", last.Text);
    }
}
