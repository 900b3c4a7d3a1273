// Stand-in for Silverlight 5's System.Windows.Controls basic controls (Control, ContentControl, ContentPresenter, UserControl,
// buttons, TextBlock, TextBox, PasswordBox, Image, Border, ScrollViewer, ProgressBar, ToolTipService), the Toolkit's
// ScrollViewerExtensions and System.Windows.Controls.Primitives (ButtonBase, ToggleButton, Popup) (headless).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Browser;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical = 0, Horizontal = 1 }
    public enum ScrollBarVisibility { Disabled = 0, Auto = 1, Hidden = 2, Visible = 3 }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);
    public sealed class TextChangedEventArgs : RoutedEventArgs { }

    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Reg<Control, Brush>("Background");
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Reg<Control, Brush>("Foreground");
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Reg<Control, Brush>("BorderBrush");
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Reg<Control, Thickness>("BorderThickness");
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Reg<Control, Thickness>("Padding");
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Reg<Control, double>("FontSize", 11.0);
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Reg<Control, FontWeight>("FontWeight", FontWeights.Normal);
        /// <summary>
        /// IsEnabled reads only this control's own value here, so a control under a disabled parent
        /// still reports true; Silverlight makes a child's IsEnabled false while a parent is
        /// disabled, which this stub only mirrors through IsEffectivelyEnabled.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Reg<Control, bool>("IsEnabled", true);
        public static readonly DependencyProperty IsTabStopProperty = DependencyProperty.Reg<Control, bool>("IsTabStop", true);
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Reg<Control, ControlTemplate>("Template", null, (d, e) => ((Control)d).TemplateChanged());

        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
        public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontWeight FontWeight { get => (FontWeight)GetValue(FontWeightProperty); set => SetValue(FontWeightProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public bool IsTabStop { get => (bool)GetValue(IsTabStopProperty); set => SetValue(IsTabStopProperty, value); }
        public ControlTemplate Template { get => (ControlTemplate)GetValue(TemplateProperty); set => SetValue(TemplateProperty, value); }
        public int TabIndex { get; set; }

        bool templateApplied;
        internal UIElement templateRoot; // built from Template; its TemplatedParent is this control

        /// <summary>Builds the template's elements (when it has any) and calls OnApplyTemplate once per template.</summary>
        public bool ApplyTemplate()
        {
            if (templateApplied || (Template != null && Template.ContentFactory == null && !isLive)) return false;
            templateApplied = true;
            if (Template?.Build() is UIElement root) { templateRoot = root; Templated(root); AttachChild(root); }
            OnApplyTemplate();
            return true;
        }

        void Templated(UIElement e)
        {
            if (e is FrameworkElement fe) fe.TemplatedParent = this;
            foreach (var c in e.GetVisualChildren().OfType<UIElement>()) Templated(c);
        }

        void TemplateChanged()
        {
            DetachChild(templateRoot); templateRoot = null; templateApplied = false;
            if (Template?.ContentFactory != null) ApplyTemplate();
        }

        protected DependencyObject GetTemplateChild(string childName) =>
            templateRoot == null ? null : (NameScope.GetNameScope(templateRoot)?.FindName(childName) ?? FindInSubtree(templateRoot, childName)) as DependencyObject;

        protected internal override IEnumerable<DependencyObject> GetVisualChildren() { if (templateRoot != null) yield return templateRoot; }

        // Enabled, and every ancestor control enabled.
        internal bool IsEffectivelyEnabled
        {
            get { for (var n = this as UIElement; n != null; n = n.parentNode as UIElement) if (n is Control c && !c.IsEnabled) return false; return true; }
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Reg<ContentControl, object>("Content", null, (d, e) => ((ContentControl)d).Rebuild(e.OldValue as UIElement));
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        DataTemplate contentTemplate;
        public DataTemplate ContentTemplate { get => contentTemplate; set { contentTemplate = value; Rebuild(null); } }
        UIElement templated;

        void Rebuild(UIElement old)
        {
            DetachChild(old); DetachChild(templated); templated = null;
            var c = Content;
            if (c is UIElement u) AttachChild(u);
            else if (c != null && ContentTemplate?.Build() is FrameworkElement t) { templated = t; t.DataContext = c; AttachChild(t); }
        }

        // What a ContentPresenter of this control's template shows.
        internal UIElement ContentElement => Content as UIElement ?? templated;

        /// <summary>The template's root when templated (its ContentPresenter shows the content), else the content element.</summary>
        protected internal override IEnumerable<DependencyObject> GetVisualChildren() { if ((templateRoot ?? ContentElement) is UIElement e) yield return e; }
    }

    /// <summary>Shows content: a UIElement, the template built with the item as DataContext, or a TextBlock of its text.</summary>
    [ContentProperty("Content")]
    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Reg<ContentPresenter, object>("Content", null, (d, e) => ((ContentPresenter)d).Rebuild());
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public DataTemplate ContentTemplate { get; set; }
        internal string DisplayMemberPath;
        UIElement child;
        TextBlock implicitText; object implicitFor;

        void Rebuild()
        {
            DetachChild(child); child = null;
            var c = Content;
            if (c is UIElement u) child = u;
            else if (c != null && ContentTemplate?.Build() is FrameworkElement t) { child = t; t.DataContext = c; }
            else if (c != null) child = new TextBlock { Text = ItemsControl.DisplayText(c, DisplayMemberPath) };
            AttachChild(child);
        }

        // In a ContentControl's template, a presenter without Content shows the templated parent's content.
        protected internal override IEnumerable<DependencyObject> GetVisualChildren()
        {
            if (child != null) { yield return child; yield break; }
            if (HasLocalValue(ContentProperty) || !(TemplatedParent is ContentControl cc) || cc.Content == null) yield break;
            if (cc.ContentElement != null) { yield return cc.ContentElement; yield break; }
            if (!Equals(implicitFor, cc.Content)) { implicitFor = cc.Content; implicitText = new TextBlock { Text = cc.Content.ToString(), parentNode = this }; }
            yield return implicitText;
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Reg<UserControl, UIElement>("Content", null, (d, e) =>
        {
            var uc = (UserControl)d;
            uc.DetachChild(e.OldValue as UIElement);
            uc.AttachChild(e.NewValue as UIElement);
        });
        public UserControl() { IsTabStop = false; }
        public UIElement Content { get => (UIElement)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        protected internal override IEnumerable<DependencyObject> GetVisualChildren() { if ((templateRoot ?? Content) is UIElement e) yield return e; }
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }
        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri != null) HtmlPage.Window.Navigate(NavigateUri, string.IsNullOrEmpty(TargetName) ? "_self" : TargetName);
        }
    }

    public class CheckBox : ToggleButton { }

    public class RadioButton : ToggleButton
    {
        static readonly List<WeakReference<RadioButton>> all = new List<WeakReference<RadioButton>>();
        public RadioButton() { lock (all) { all.RemoveAll(w => !w.TryGetTarget(out _)); all.Add(new WeakReference<RadioButton>(this)); } }
        public string GroupName { get; set; }
        protected override void OnToggle() => IsChecked = true;

        // Checking one unchecks the others of its group (same GroupName in the same tree, else same parent).
        internal override void OnCheckedChanged(bool? value)
        {
            if (value != true) return;
            List<RadioButton> others;
            lock (all) others = all.Select(w => w.TryGetTarget(out var r) ? r : null).Where(r => r != null && r != this && r.IsChecked == true).ToList();
            foreach (var r in others)
                if (string.IsNullOrEmpty(GroupName) ? string.IsNullOrEmpty(r.GroupName) && r.parentNode != null && r.parentNode == parentNode : r.GroupName == GroupName && Root(r) == Root(this))
                    r.IsChecked = false;
        }

        static UIElement Root(UIElement e) { while (e.parentNode is UIElement p) e = p; return e; }
    }

    [ContentProperty("Inlines")]
    public sealed class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Reg<TextBlock, string>("Text", "");
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Reg<TextBlock, Brush>("Foreground");
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Reg<TextBlock, double>("FontSize", 11.0);
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Reg<TextBlock, FontWeight>("FontWeight", FontWeights.Normal);
        InlineCollection inlines;

        // Text is the inlines' text until Text itself is set (which clears them).
        public string Text
        {
            get => inlines != null && inlines.Count > 0 && !HasLocalValue(TextProperty) ? inlines.Text : (string)GetValue(TextProperty);
            set { inlines?.ClearSilently(); SetValue(TextProperty, value ?? ""); }
        }
        public InlineCollection Inlines => inlines ?? (inlines = new InlineCollection(this, () => ClearValue(TextProperty)));
        internal override IEnumerable<DependencyObject> BindingExtras() => inlines?.ToArray() ?? Enumerable.Empty<DependencyObject>();
        public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontWeight FontWeight { get => (FontWeight)GetValue(FontWeightProperty); set => SetValue(FontWeightProperty, value); }
        public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;
        public Thickness Padding { get; set; }
        public override string ToString() => Text;
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Reg<TextBox, string>("Text", "", (d, e) => ((TextBox)d).TextChangedCore());
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Reg<TextBox, int>("MaxLength");
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value ?? ""); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public bool IsReadOnly { get; set; }
        public bool AcceptsReturn { get; set; }
        public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        int start, length;
        public int SelectionStart { get => start; set => Select(value, length); }
        public int SelectionLength { get => length; set => Select(start, value); }
        /// <summary>
        /// Out-of-range arguments are clamped into the text here, so a negative start gives 0 and a
        /// too-long length is cut to the rest of the text; Silverlight throws an ArgumentException
        /// for a negative start or length.
        /// </summary>
        public void Select(int start, int length)
        {
            this.start = Math.Max(0, Math.Min(start, Text.Length));
            this.length = Math.Max(0, Math.Min(length, Text.Length - this.start));
            SelectionChanged?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }
        public void SelectAll() => Select(0, Text.Length);
        public event TextChangedEventHandler TextChanged;
        public event RoutedEventHandler SelectionChanged;
        void TextChangedCore()
        {
            start = Math.Min(start, Text.Length); length = Math.Min(length, Text.Length - start);
            TextChanged?.Invoke(this, new TextChangedEventArgs { OriginalSource = this });
        }
    }

    public sealed class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Reg<PasswordBox, string>("Password", "", (d, e) => ((PasswordBox)d).PasswordChanged?.Invoke(d, new RoutedEventArgs { OriginalSource = d }));
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Reg<PasswordBox, int>("MaxLength");
        public string Password { get => (string)GetValue(PasswordProperty); set => SetValue(PasswordProperty, value ?? ""); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        /// <summary>
        /// Does nothing in this stub, unlike Silverlight, where it selects every character of the
        /// password.
        /// </summary>
        public void SelectAll() { }
        public event RoutedEventHandler PasswordChanged;
    }

    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Reg<Image, ImageSource>("Source");
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Stretch Stretch { get; set; } = Stretch.Uniform;
    }

    [ContentProperty("Child")]
    public sealed class Border : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Reg<Border, Brush>("Background");
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Reg<Border, Brush>("BorderBrush");
        UIElement child;
        public UIElement Child { get => child; set { DetachChild(child); child = value; AttachChild(value); } }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        protected internal override IEnumerable<DependencyObject> GetVisualChildren() { if (child != null) yield return child; }
    }

    public sealed class ScrollViewer : ContentControl
    {
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; } = ScrollBarVisibility.Visible;
        public double HorizontalOffset { get; private set; }
        public double VerticalOffset { get; private set; }
        /// <summary>
        /// Only negative offsets are raised to 0 here. Silverlight also keeps the offset within the
        /// scrollable extent, so a value past the end does not stick there the way it does in this
        /// stub.
        /// </summary>
        public void ScrollToHorizontalOffset(double offset) => HorizontalOffset = Math.Max(0, offset);
        public void ScrollToVerticalOffset(double offset) => VerticalOffset = Math.Max(0, offset);
    }

    /// <summary>Stand-in for the Silverlight Toolkit's ScrollViewerExtensions (headless: scrolling only moves the offsets).</summary>
    public static class ScrollViewerExtensions
    {
        /// <summary>
        /// Does nothing in this stub, unlike the Toolkit's extension, which scrolls the viewer so
        /// that the element comes into view.
        /// </summary>
        public static void ScrollIntoView(this ScrollViewer viewer, FrameworkElement element) { }
        public static void ScrollToLeft(this ScrollViewer viewer) => viewer.ScrollToHorizontalOffset(0);
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
        /// <summary>
        /// Value is a plain property here, so any number is kept as given; Silverlight's RangeBase
        /// coerces Value into the range between Minimum and Maximum.
        /// </summary>
        public double Value { get; set; }
        public double Maximum { get; set; } = 100;
    }

    public static class ToolTipService
    {
        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(object), typeof(ToolTipService), null);
        public static object GetToolTip(DependencyObject element) => element.GetValue(ToolTipProperty);
        public static void SetToolTip(DependencyObject element, object value) => element.SetValue(ToolTipProperty, value);
    }
}

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        /// <summary>
        /// Setting a command here does not tie IsEnabled to its CanExecute the way Silverlight
        /// does; CanExecute is only checked when a click happens.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Reg<ButtonBase, ICommand>("Command");
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Reg<ButtonBase, object>("CommandParameter");
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public event RoutedEventHandler Click;

        protected virtual void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }

        /// <summary>Stand-in extra: the host's click (nothing when disabled or hidden).</summary>
        public void PerformClick() { if (IsEffectivelyEnabled && Visibility == Visibility.Visible) OnClick(); }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Reg<ToggleButton, bool?>("IsChecked", false, (d, e) => ((ToggleButton)d).CheckedChanged((bool?)e.NewValue));
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public bool IsThreeState { get; set; }
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        void CheckedChanged(bool? v)
        {
            OnCheckedChanged(v);
            (v == true ? Checked : v == false ? Unchecked : null)?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal virtual void OnCheckedChanged(bool? value) { }
        protected override void OnClick() { OnToggle(); base.OnClick(); }
        /// <summary>
        /// From null this stub goes to true, so a three-state cycle runs false, true, null, true.
        /// Silverlight goes from null to false, so its cycle is false, true, null, false.
        /// </summary>
        protected virtual void OnToggle() => IsChecked = IsChecked == true ? (IsThreeState ? (bool?)null : false) : true;
    }

    [ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        internal static readonly List<Popup> openPopups = new List<Popup>();
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Reg<Popup, bool>("IsOpen", false, (d, e) => ((Popup)d).OpenChanged((bool)e.NewValue));
        UIElement child;

        // The child is live (Loaded) only while the popup is open; open popups are listed by VisualTreeHelper.GetOpenPopups.
        public UIElement Child
        {
            get => child;
            set { DetachChild(child); child?.SetLive(false); child = value; AttachChild(value); if (IsOpen) value?.SetLive(true); }
        }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public event EventHandler Opened;
        public event EventHandler Closed;

        void OpenChanged(bool open)
        {
            lock (openPopups) { openPopups.Remove(this); if (open) openPopups.Add(this); }
            child?.SetLive(open);
            (open ? Opened : Closed)?.Invoke(this, EventArgs.Empty);
        }

        protected internal override IEnumerable<DependencyObject> GetVisualChildren() { if (child != null) yield return child; }
        internal override IEnumerable<DependencyObject> GetLiveChildren() => Enumerable.Empty<DependencyObject>();
    }
}
