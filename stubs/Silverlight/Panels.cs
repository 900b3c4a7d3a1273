// Stand-in for Silverlight 5's System.Windows.Controls panels (Panel, UIElementCollection, Grid with row/column definitions,
// StackPanel, Canvas) and Viewbox (headless, no layout).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public sealed class UIElementCollection : PresentationFrameworkCollection<UIElement>
    {
        readonly UIElement owner;
        internal UIElementCollection(UIElement owner) { this.owner = owner; }
        protected override void InsertItem(int index, UIElement item) { owner.AttachChild(item); base.InsertItem(index, item); }
        internal override void OnRemove(UIElement item) => owner.DetachChild(item);
    }

    [ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Reg<Panel, Brush>("Background");
        UIElementCollection children;
        public UIElementCollection Children => children ?? (children = new UIElementCollection(this));
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        protected internal override IEnumerable<DependencyObject> GetVisualChildren() => children?.ToArray() ?? Enumerable.Empty<DependencyObject>();
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static int GetRow(FrameworkElement element) => (int)element.GetValue(RowProperty);
        public static void SetRow(FrameworkElement element, int value) => element.SetValue(RowProperty, value);
        public static int GetColumn(FrameworkElement element) => (int)element.GetValue(ColumnProperty);
        public static void SetColumn(FrameworkElement element, int value) => element.SetValue(ColumnProperty, value);
        public static void SetRowSpan(FrameworkElement element, int value) => element.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(FrameworkElement element, int value) => element.SetValue(ColumnSpanProperty, value);
        public PresentationFrameworkCollection<RowDefinition> RowDefinitions { get; } = new PresentationFrameworkCollection<RowDefinition>();
        public PresentationFrameworkCollection<ColumnDefinition> ColumnDefinitions { get; } = new PresentationFrameworkCollection<ColumnDefinition>();
    }

    public sealed class RowDefinition : DependencyObject { public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star); }
    public sealed class ColumnDefinition : DependencyObject { public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star); }

    public class StackPanel : Panel
    {
        /// <summary>
        /// Orientation is a plain property here, so no Style setter or binding can target it;
        /// Silverlight's StackPanel backs it with OrientationProperty.
        /// </summary>
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), null);
        public static double GetLeft(UIElement element) => (double)element.GetValue(LeftProperty);
        public static void SetLeft(UIElement element, double length) => element.SetValue(LeftProperty, length);
        public static double GetTop(UIElement element) => (double)element.GetValue(TopProperty);
        public static void SetTop(UIElement element, double length) => element.SetValue(TopProperty, length);
        public static int GetZIndex(UIElement element) => (int)element.GetValue(ZIndexProperty);
        public static void SetZIndex(UIElement element, int value) => element.SetValue(ZIndexProperty, value);
    }

    [ContentProperty("Child")]
    public sealed class Viewbox : FrameworkElement
    {
        UIElement child;
        public UIElement Child { get => child; set { DetachChild(child); child = value; AttachChild(value); } }
        /// <summary>
        /// Stretch is only stored and nothing is scaled, while Silverlight's Viewbox scales its
        /// child to fit its own size.
        /// </summary>
        public Stretch Stretch { get; set; } = Stretch.Uniform;
        protected internal override IEnumerable<DependencyObject> GetVisualChildren() { if (child != null) yield return child; }
    }
}
