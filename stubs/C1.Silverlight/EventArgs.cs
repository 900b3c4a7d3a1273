// Stand-in for ComponentOne's C1.Silverlight shared types: Anchor, Dock, C1MessageBoxButton/Icon and the event-args
// (SourcedEventArgs, CancelEventArgs, CancelSourceEventArgs, PropertyChangedEventArgs<T>) (headless).
using System;
using System.Windows;

namespace C1.Silverlight
{
    /// <summary>A point of an element. Top, Middle and MiddleCenter are stand-in extras the shell names
    /// (Middle and MiddleCenter mean Center).</summary>
    public enum Anchor { TopLeft, TopRight, BottomLeft, BottomRight, Center, Top, Middle = Center, MiddleCenter = Center }

    public enum Dock { Left, Top, Right, Bottom }

    public enum C1MessageBoxButton { OK, OKCancel, YesNo, YesNoCancel }

    public enum C1MessageBoxIcon { None, Question, Information, Warning, Error }

    public class SourcedEventArgs : RoutedEventArgs
    {
        public SourcedEventArgs() { }
        public SourcedEventArgs(object source) { Source = source; }
        public object Source { get; set; }
    }

    public class CancelEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public delegate void CancelEventHandler(object sender, CancelEventArgs e);

    public class CancelSourceEventArgs : CancelEventArgs
    {
        public CancelSourceEventArgs() { }
        public CancelSourceEventArgs(object source) { Source = source; }
        public object Source { get; set; }
    }

    public class PropertyChangedEventArgs<T> : EventArgs
    {
        public PropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }
}
