// Stand-in for Silverlight 5's System.Windows.Input (Keyboard, FocusManager, Cursor, Cursors) (headless; Keyboard.Modifiers
// is set by the host).
using System;
using System.Windows.Controls;

namespace System.Windows.Input
{
    public static class Keyboard
    {
        /// <summary>Settable by the host (stand-in extra).</summary>
        public static ModifierKeys Modifiers { get; set; }
    }

    public static class FocusManager
    {
        internal static UIElement focused;
        public static object GetFocusedElement() => focused;

        // A visible, enabled tab stop takes the focus; LostFocus then GotFocus bubble.
        internal static bool SetFocus(UIElement el)
        {
            if (!(el is Control c) || !c.IsEnabled || !c.IsTabStop) return false;
            for (var n = el; n != null; n = n.parentNode as UIElement) if (n.Visibility != Visibility.Visible) return false;
            if (focused == el) return true;
            var old = focused;
            focused = el;
            old?.RaiseEvent(UIElement.LostFocusEvent, new RoutedEventArgs());
            if (focused == el) el.RaiseEvent(UIElement.GotFocusEvent, new RoutedEventArgs());
            return true;
        }
    }

    public sealed class Cursor { internal string name; public override string ToString() => name; }

    public static class Cursors
    {
        public static Cursor Arrow { get; } = new Cursor { name = "Arrow" };
        public static Cursor Hand { get; } = new Cursor { name = "Hand" };
        internal static Cursor Parse(string s) => typeof(Cursors).GetProperty(s.Trim())?.GetValue(null) as Cursor ?? Arrow;
    }
}
