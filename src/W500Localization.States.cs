/*
 * Declares the private state holders for the partial W500Localization class: a saved original
 * text, an empty marker type, and tooltip bindings that pair a ToolTip with a weakly referenced
 * control and its original text, kept in a list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    internal static partial class W500Localization
    {
        private sealed class OriginalTextState { public string Text; }
        private sealed class FormattingMarker { }
        private sealed class ToolTipBinding
        {
            public ToolTip ToolTip;
            public WeakReference Control;
            public string OriginalText;
        }

        private sealed class ToolTipBindingCollection
        {
            public readonly List<ToolTipBinding> Bindings = new List<ToolTipBinding>();
        }
    }
}
