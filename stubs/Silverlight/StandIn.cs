// Stand-in extras of the headless Silverlight 5 stand-in (Silverlight has none of these): what the host and tests drive.
//   Dispatcher.InitializeUIThread(); Dispatcher.Pump(int ms); Dispatcher.PumpUntil(Func<bool>, int timeoutMs) -> bool.
//   Application: RaiseStartup(IDictionary<string,string>); settable Host.Source, Host.InitParams,
//     Host.Content.ActualWidth/ActualHeight, IsRunningOutOfBrowser. Keyboard.Modifiers settable.
//   MessageBox.Answer: Func<string text, string caption, MessageBoxButton, MessageBoxResult> (null: OK).
//   FileDialogHost.Answer: path for the next Save/OpenFileDialog (null: cancel). IsolatedStorageFile.StoreRoot: folder.
//   HtmlPage.ScriptHandler: Func<string name, object[] args, object>; HtmlPage.Log, HtmlPage.Print;
//     HtmlPage.Document.AddElement(string id, string tagName = "input").
//   ButtonBase.PerformClick(); HostInput.Click/Type/Select/KeyDown/KeyUp/MouseEnter/MouseLeave/Children (below).
//   Tree: UIElement.GetVisualChildren() (protected internal virtual), NameScope, DependencyProperty.FromName(Type, string),
//     FrameworkTemplate.SetContentFactory(Func<DependencyObject>), RoutedEventArgs.OriginalSource settable.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows
{
    /// <summary>Stand-in extra: the host's user input.</summary>
    public static class HostInput
    {
        /// <summary>A button-like control is clicked; anything else (a list item selects) gets left button down and up.</summary>
        public static void Click(UIElement element)
        {
            if (element is Control c && c.IsTabStop) c.Focus();
            if (element is ButtonBase b) { b.PerformClick(); return; }
            element.RaiseEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs());
            element.RaiseEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs());
        }

        /// <summary>Types into a TextBox (Text, cut at MaxLength) or PasswordBox (Password) after focusing it.</summary>
        public static void Type(UIElement element, string text)
        {
            (element as Control)?.Focus();
            element.RaiseEvent(UIElement.TextInputStartEvent, new TextCompositionEventArgs(text));
            int max = (element as TextBox)?.MaxLength ?? (element as PasswordBox)?.MaxLength ?? 0;
            if (max > 0 && text.Length > max) text = text.Substring(0, max);
            if (element is TextBox tb && !tb.IsReadOnly && tb.IsEffectivelyEnabled) { tb.Text = text; tb.Select(text.Length, 0); }
            else if (element is PasswordBox pb && pb.IsEffectivelyEnabled) pb.Password = text;
        }

        public static void Select(Selector selector, int index) => selector.SelectedIndex = index;

        /// <summary>Key down/up to the focused element (else the root visual), bubbling; true if handled.</summary>
        public static bool KeyDown(Key key, ModifierKeys modifiers = ModifierKeys.None) => SendKey(UIElement.KeyDownEvent, key, modifiers);
        public static bool KeyUp(Key key, ModifierKeys modifiers = ModifierKeys.None) => SendKey(UIElement.KeyUpEvent, key, modifiers);

        static bool SendKey(RoutedEvent ev, Key key, ModifierKeys modifiers)
        {
            var saved = Keyboard.Modifiers;
            Keyboard.Modifiers = modifiers;
            try
            {
                var target = FocusManager.GetFocusedElement() as UIElement ?? Application.Current?.RootVisual;
                var e = new KeyEventArgs(key, PlatformKeyCode(key));
                target?.RaiseEvent(ev, e);
                return e.Handled;
            }
            finally { Keyboard.Modifiers = saved; }
        }

        /// <summary>The Windows virtual-key code of a key.</summary>
        public static int PlatformKeyCode(Key key)
        {
            if (key >= Key.A && key <= Key.Z) return 'A' + (key - Key.A);
            if (key >= Key.D0 && key <= Key.D9) return '0' + (key - Key.D0);
            if (key >= Key.F1 && key <= Key.F12) return 0x70 + (key - Key.F1);
            if (key >= Key.NumPad0 && key <= Key.NumPad9) return 0x60 + (key - Key.NumPad0);
            int i = Array.IndexOf(new[] { Key.Back, Key.Tab, Key.Enter, Key.Shift, Key.Ctrl, Key.Alt, Key.Escape, Key.Space, Key.PageUp, Key.PageDown, Key.End, Key.Home, Key.Left, Key.Up, Key.Right, Key.Down, Key.Insert, Key.Delete }, key);
            return i < 0 ? 0 : new[] { 8, 9, 13, 16, 17, 18, 27, 32, 33, 34, 35, 36, 37, 38, 39, 40, 45, 46 }[i];
        }

        public static void MouseEnter(UIElement element) => element.RaiseEvent(UIElement.MouseEnterEvent, new MouseEventArgs());
        public static void MouseLeave(UIElement element) => element.RaiseEvent(UIElement.MouseLeaveEvent, new MouseEventArgs());

        /// <summary>The visual children of an element (GetVisualChildren).</summary>
        public static IEnumerable<DependencyObject> Children(UIElement element) => element.GetVisualChildren();
    }
}
