// Stand-in for small parts of Silverlight 5 that the shell's files import: System.Windows.Ink (Stroke, StrokeCollection),
// System.Windows.Automation (AutomationProperties), System.Windows.Resources (StreamResourceInfo) and the SDK data
// namespace System.Windows.Controls.Data (headless).
using System;

namespace System.Windows.Ink
{
    /// <summary>
    /// Stroke here is empty, unlike Silverlight's Stroke, which carries StylusPoints and
    /// DrawingAttributes and can be built from a StylusPointCollection.
    /// </summary>
    public sealed class Stroke : DependencyObject { }
    public sealed class StrokeCollection : PresentationFrameworkCollection<Stroke> { }
}

namespace System.Windows.Automation
{
    public static class AutomationProperties
    {
        public static readonly DependencyProperty NameProperty = DependencyProperty.RegisterAttached("Name", typeof(string), typeof(AutomationProperties), null);
        public static string GetName(DependencyObject element) => (string)element.GetValue(NameProperty);
        public static void SetName(DependencyObject element, string value) => element.SetValue(NameProperty, value);
    }
}

namespace System.Windows.Controls.Data
{
    public enum DataGridRowDetailsVisibilityMode { VisibleWhenSelected = 0, Visible = 1, Collapsed = 2 }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(System.IO.Stream stream, string contentType) { Stream = stream; ContentType = contentType; }
        public System.IO.Stream Stream { get; }
        public string ContentType { get; }
    }
}
