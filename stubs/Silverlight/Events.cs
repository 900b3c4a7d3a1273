// Stand-in for Silverlight 5's event types: System.Windows.RoutedEvent/RoutedEventArgs and handlers, StartupEventArgs,
// ApplicationUnhandledExceptionEventArgs; System.Windows.Input keys and key/mouse/text event args (headless).
using System;
using System.Collections.Generic;

namespace System.Windows
{
    public sealed class RoutedEvent { internal RoutedEvent() { } }

    public class RoutedEventArgs : EventArgs
    {
        /// <summary>Settable (stand-in extra) so other stand-ins can raise events.</summary>
        public object OriginalSource { get; set; }
        internal virtual bool IsHandled { get => false; set { } }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public sealed class StartupEventArgs : EventArgs
    {
        internal StartupEventArgs(IDictionary<string, string> p) { InitParams = p ?? new Dictionary<string, string>(); }
        public IDictionary<string, string> InitParams { get; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Input
{
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void TextCompositionEventHandler(object sender, TextCompositionEventArgs e);

    [Flags] public enum ModifierKeys { None = 0, Alt = 1, Control = 2, Shift = 4, Windows = 8 }

    public enum Key
    {
        None = 0, Back = 1, Tab = 2, Enter = 3, Shift = 4, Ctrl = 5, Alt = 6, CapsLock = 7, Escape = 8, Space = 9,
        PageUp = 10, PageDown = 11, End = 12, Home = 13, Left = 14, Up = 15, Right = 16, Down = 17, Insert = 18, Delete = 19,
        D0 = 20, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 30, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 56, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        NumPad0 = 68, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 78, Add = 79, Subtract = 80, Decimal = 81, Divide = 82, Unknown = 255
    }

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        /// <summary>Stand-in extra: the host builds key events.</summary>
        public KeyEventArgs(Key key, int platformKeyCode) { Key = key; PlatformKeyCode = platformKeyCode; }
        public Key Key { get; }
        public int PlatformKeyCode { get; }
        public bool Handled { get; set; }
        internal override bool IsHandled { get => Handled; set => Handled = value; }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Always gives the point (0,0) in this stub, whatever element is passed, unlike
        /// Silverlight, which gives the pointer position relative to that element.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) => new Point();
    }

    public sealed class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
        internal override bool IsHandled { get => Handled; set => Handled = value; }
    }

    public sealed class TextCompositionEventArgs : RoutedEventArgs
    {
        internal TextCompositionEventArgs(string text) { Text = text; }
        public string Text { get; }
        public bool Handled { get; set; }
        internal override bool IsHandled { get => Handled; set => Handled = value; }
    }
}
