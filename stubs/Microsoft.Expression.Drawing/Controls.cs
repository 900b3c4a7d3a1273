// Stand-in for Blend's Microsoft.Expression.Controls (Microsoft.Expression.Drawing.dll): PathListBox (a ListBox whose
// items Blend lays along paths), LayoutPath and Callout (headless: no path layout, no drawing).
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.microsoft.com/expression/2010/controls", "Microsoft.Expression.Controls")]

namespace Microsoft.Expression.Controls
{
    public sealed class PathListBox : ListBox
    {
        public static readonly DependencyProperty StartItemIndexProperty = DependencyProperty.Register("StartItemIndex", typeof(double), typeof(PathListBox), new PropertyMetadata(0.0));

        /// <summary>Index of the item placed at the start of the first path.</summary>
        public double StartItemIndex { get => (double)GetValue(StartItemIndexProperty); set => SetValue(StartItemIndexProperty, value); }
        public LayoutPathCollection LayoutPaths { get; } = new LayoutPathCollection();
    }

    public sealed class LayoutPathCollection : ObservableCollection<LayoutPath> { }

    public sealed class LayoutPath : DependencyObject
    {
        public static readonly DependencyProperty SourceElementProperty = DependencyProperty.Register("SourceElement", typeof(FrameworkElement), typeof(LayoutPath), null);

        /// <summary>The shape whose outline the items follow.</summary>
        public FrameworkElement SourceElement { get => (FrameworkElement)GetValue(SourceElementProperty); set => SetValue(SourceElementProperty, value); }
    }

    public class Callout : ContentControl
    {
        public static readonly DependencyProperty AnchorPointProperty = DependencyProperty.Register("AnchorPoint", typeof(Point), typeof(Callout), null);

        /// <summary>Where the callout's tail points, relative to its size.</summary>
        public Point AnchorPoint { get => (Point)GetValue(AnchorPointProperty); set => SetValue(AnchorPointProperty, value); }
    }
}
