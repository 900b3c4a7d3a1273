// Stand-in for Silverlight 5's System.Windows.UIElement, FrameworkElement and NameScope (headless): tree, routed events,
// Loaded/Unloaded when joining/leaving a live tree, DataContext inheritance, styles, resources, FindName.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows
{
    public class UIElement : DependencyObject
    {
        internal DependencyObject parentNode;
        internal bool isLive, loadedRaised;
        internal object itemOf;
        Dictionary<RoutedEvent, List<(Delegate d, bool too)>> handlers;

        public static readonly RoutedEvent KeyDownEvent = new RoutedEvent(), KeyUpEvent = new RoutedEvent(),
            MouseLeftButtonDownEvent = new RoutedEvent(), MouseLeftButtonUpEvent = new RoutedEvent();
        internal static readonly RoutedEvent MouseMoveEvent = new RoutedEvent(), MouseEnterEvent = new RoutedEvent(), MouseLeaveEvent = new RoutedEvent(),
            GotFocusEvent = new RoutedEvent(), LostFocusEvent = new RoutedEvent(), TextInputStartEvent = new RoutedEvent();

        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Reg<UIElement, Visibility>("Visibility");
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Reg<UIElement, double>("Opacity", 1.0);
        public Visibility Visibility { get => (Visibility)GetValue(VisibilityProperty); set => SetValue(VisibilityProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        /// <summary>
        /// Only stored: HostInput.Click raises its events whatever this value is, where Silverlight
        /// routes no mouse input to an element that is not hit-test visible.
        /// </summary>
        public bool IsHitTestVisible { get; set; } = true;

        public event KeyEventHandler KeyDown { add => AddHandler(KeyDownEvent, value, false); remove => RemoveHandler(KeyDownEvent, value); }
        public event KeyEventHandler KeyUp { add => AddHandler(KeyUpEvent, value, false); remove => RemoveHandler(KeyUpEvent, value); }
        public event MouseButtonEventHandler MouseLeftButtonDown { add => AddHandler(MouseLeftButtonDownEvent, value, false); remove => RemoveHandler(MouseLeftButtonDownEvent, value); }
        public event MouseButtonEventHandler MouseLeftButtonUp { add => AddHandler(MouseLeftButtonUpEvent, value, false); remove => RemoveHandler(MouseLeftButtonUpEvent, value); }
        public event MouseEventHandler MouseMove { add => AddHandler(MouseMoveEvent, value, false); remove => RemoveHandler(MouseMoveEvent, value); }
        public event MouseEventHandler MouseEnter { add => AddHandler(MouseEnterEvent, value, false); remove => RemoveHandler(MouseEnterEvent, value); }
        public event MouseEventHandler MouseLeave { add => AddHandler(MouseLeaveEvent, value, false); remove => RemoveHandler(MouseLeaveEvent, value); }
        public event RoutedEventHandler GotFocus { add => AddHandler(GotFocusEvent, value, false); remove => RemoveHandler(GotFocusEvent, value); }
        public event RoutedEventHandler LostFocus { add => AddHandler(LostFocusEvent, value, false); remove => RemoveHandler(LostFocusEvent, value); }
        public event TextCompositionEventHandler TextInputStart { add => AddHandler(TextInputStartEvent, value, false); remove => RemoveHandler(TextInputStartEvent, value); }

        public void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            if (handler == null) return;
            handlers = handlers ?? new Dictionary<RoutedEvent, List<(Delegate, bool)>>();
            if (!handlers.TryGetValue(routedEvent, out var l)) handlers[routedEvent] = l = new List<(Delegate, bool)>();
            l.Add((handler, handledEventsToo));
        }

        public void RemoveHandler(RoutedEvent routedEvent, Delegate handler)
        {
            if (handlers != null && handlers.TryGetValue(routedEvent, out var l)) { int i = l.FindLastIndex(p => Equals(p.d, handler)); if (i >= 0) l.RemoveAt(i); }
        }

        // Raises a routed event here, bubbling to ancestors (MouseEnter/Leave do not bubble).
        internal void RaiseEvent(RoutedEvent ev, RoutedEventArgs e)
        {
            if (e.OriginalSource == null) e.OriginalSource = this;
            bool bubble = ev != MouseEnterEvent && ev != MouseLeaveEvent;
            for (var u = this; u != null; u = bubble ? u.parentNode as UIElement : null)
            {
                if (!e.IsHandled) u.OnRoutedEvent(ev, e);
                if (u.handlers != null && u.handlers.TryGetValue(ev, out var l))
                    foreach (var h in l.ToArray())
                        if (!e.IsHandled || h.too) Invoke(h.d, u, e);
            }
        }

        internal static void Invoke(Delegate d, object sender, object e)
        {
            try { d.DynamicInvoke(sender, e); }
            catch (System.Reflection.TargetInvocationException ex) when (ex.InnerException != null) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
        }

        internal virtual void OnRoutedEvent(RoutedEvent ev, RoutedEventArgs e) { }

        public bool Focus() => FocusManager.SetFocus(this);
        /// <summary>
        /// Does nothing here, as no measure or arrange pass exists and sizes come only from the
        /// ActualWidth and ActualHeight rules; Silverlight's UpdateLayout runs layout
        /// synchronously.
        /// </summary>
        public void UpdateLayout() { }

        internal override DependencyObject InheritanceParent => parentNode ?? inheritanceParent;

        /// <summary>Stand-in contract: the visual children (Panel: Children; Border/Popup: Child; ContentControl: template root or
        /// content element; ItemsControl: its containers).</summary>
        protected internal virtual IEnumerable<DependencyObject> GetVisualChildren() => Enumerable.Empty<DependencyObject>();

        // Children that are live when this element is (a Popup's child only while it is open).
        internal virtual IEnumerable<DependencyObject> GetLiveChildren() => GetVisualChildren();

        // Non-visual objects whose bindings follow this element's DataContext (TextBlock: its inlines).
        internal virtual IEnumerable<DependencyObject> BindingExtras() => Enumerable.Empty<DependencyObject>();

        internal void AttachChild(UIElement child)
        {
            if (child == null || child.parentNode == this) return;
            if (child.parentNode != null) throw new InvalidOperationException("Element is already the child of another element.");
            child.parentNode = this;
            FrameworkElement.ParentDataContextChanged(child);
            if (isLive && !(this is Popup)) child.SetLive(true);
        }

        internal void DetachChild(UIElement child)
        {
            if (child == null || child.parentNode != this) return;
            child.parentNode = null;
            if (child.isLive) child.SetLive(false);
            FrameworkElement.ParentDataContextChanged(child);
        }

        // Joins or leaves the live tree; Loaded/Unloaded follow on the next dispatcher turn.
        internal void SetLive(bool live)
        {
            if (isLive == live) return;
            isLive = live;
            if (!live && FocusManager.focused == this) FocusManager.focused = null;
            foreach (var c in GetLiveChildren().OfType<UIElement>().ToArray()) c.SetLive(live);
            // Loaded and Unloaded are only queued, so they fire when the host next pumps the
            // dispatcher rather than by themselves as in Silverlight. An element attached and
            // detached before that pump sees neither, since RaiseLoadedState checks isLive against
            // loadedRaised.
            if (this is FrameworkElement fe) Threading.Dispatcher.Post(fe.RaiseLoadedState);
        }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Make("DataContext", typeof(object), typeof(FrameworkElement), null, true);
        public static readonly DependencyProperty TagProperty = DependencyProperty.Reg<FrameworkElement, object>("Tag");
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Reg<FrameworkElement, double>("Width", double.NaN);
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Reg<FrameworkElement, double>("Height", double.NaN);
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Reg<FrameworkElement, Thickness>("Margin");
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Reg<FrameworkElement, HorizontalAlignment>("HorizontalAlignment", HorizontalAlignment.Stretch);
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Reg<FrameworkElement, VerticalAlignment>("VerticalAlignment", VerticalAlignment.Stretch);
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Reg<FrameworkElement, Style>("Style");

        public object DataContext { get => GetValue(DataContextProperty); set => SetValue(DataContextProperty, value); }
        public object Tag { get => GetValue(TagProperty); set => SetValue(TagProperty, value); }
        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public double Height { get => (double)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public HorizontalAlignment HorizontalAlignment { get => (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); set => SetValue(HorizontalAlignmentProperty, value); }
        public VerticalAlignment VerticalAlignment { get => (VerticalAlignment)GetValue(VerticalAlignmentProperty); set => SetValue(VerticalAlignmentProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public string Name { get; set; } = "";
        public double MinWidth { get; set; }
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        public Cursor Cursor { get; set; }
        public DependencyObject Parent => parentNode;
        internal DependencyObject TemplatedParent;

        // No layout: Width; else the host's size for the root; else a stretched child takes its parent's (less margins).
        public double ActualWidth => Actual(true);
        public double ActualHeight => Actual(false);
        /// <summary>
        /// No measuring runs and MinWidth and MaxWidth are not applied, so an element not set to
        /// Stretch, one on a Canvas, or one measured along a StackPanel's stacking direction
        /// reports 0 where Silverlight reports its laid-out size. Example: with Width unset, a
        /// parent 200 wide and Margin 10 on each side, a stretched child gives 200 - 10 - 10 = 180.
        /// </summary>
        double Actual(bool w)
        {
            double v = w ? Width : Height;
            if (!double.IsNaN(v)) return v;
            var host = Application.Current?.Host.Content;
            if (host != null && Application.Current.RootVisual == this) return w ? host.ActualWidth : host.ActualHeight;
            var m = Margin;
            if (parentNode is FrameworkElement p && !(p is Canvas) && !(p is StackPanel sp && (sp.Orientation == Orientation.Horizontal) == w)
                && (w ? HorizontalAlignment == HorizontalAlignment.Stretch : VerticalAlignment == VerticalAlignment.Stretch))
                return Math.Max(0, w ? p.ActualWidth - m.Left - m.Right : p.ActualHeight - m.Top - m.Bottom);
            return 0;
        }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        ResourceDictionary resources;
        internal ResourceDictionary ResourcesIfAny => resources;
        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary { owner = this });
            set { resources = value; if (value != null) value.owner = this; }
        }

        public BindingExpressionBase SetBinding(DependencyProperty dp, Binding binding) => BindingOperations.SetBinding(this, dp, binding);
        public BindingExpression GetBindingExpression(DependencyProperty dp) => bindings != null && bindings.TryGetValue(dp, out var be) ? be : null;
        public virtual void OnApplyTemplate() { }

        // The nearest NameScope up the Parent chain (self first); else a search of the subtree by Name.
        public object FindName(string name)
        {
            // Silverlight looks a name up only in the name scope. Here a miss in the scope, and
            // any lookup with no scope above, falls back to walking the visual subtree by Name, so
            // elements added in code without RegisterName are found too.
            if (string.IsNullOrEmpty(name)) return null;
            for (DependencyObject e = this; e != null; e = (e as UIElement)?.parentNode)
                if (NameScope.GetNameScope(e) is NameScope ns)
                    return ns.FindName(name) ?? FindInSubtree((UIElement)e, name) ?? FindInSubtree(this, name);
            return FindInSubtree(this, name);
        }

        // ElementName: FindName here and in the scopes above, then the whole tree this element is in.
        internal object FindNameForBinding(string name)
        {
            UIElement top = this;
            for (var e = this as UIElement; e != null; e = e.parentNode as UIElement)
            {
                top = e;
                if ((e == this || NameScope.GetNameScope(e) != null) && ((FrameworkElement)e).FindName(name) is object hit) return hit;
            }
            return FindInSubtree(top, name);
        }

        internal static object FindInSubtree(UIElement root, string name)
        {
            var stack = new Stack<UIElement>(); stack.Push(root);
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                if (e is FrameworkElement fe && fe.Name == name) return fe;
                foreach (var c in e.GetVisualChildren().OfType<UIElement>().Reverse()) stack.Push(c);
            }
            return null;
        }

        // Resource lookup: element resources up the tree, then Application.Resources (used by the XAML loader).
        internal object TryFindResource(object key)
        {
            for (DependencyObject e = this; e != null; e = (e as UIElement)?.parentNode)
                if (e is FrameworkElement fe && fe.resources != null && fe.resources.TryGet(key, out var v)) return v;
            return Application.Current != null && Application.Current.Resources.TryGet(key, out var av) ? av : null;
        }

        internal void RaiseLoadedState()
        {
            if (isLive && !loadedRaised)
            {
                loadedRaised = true;
                if (Style == null && TryFindResource(GetType()) is Style s) SetStyleValue(StyleProperty, s);
                (this as Control)?.ApplyTemplate();
                Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
                if (bindings != null) foreach (var be in bindings.Values.ToArray()) be.OnLoaded();
            }
            else if (!isLive && loadedRaised)
            {
                loadedRaised = false;
                Unloaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        internal override void OnPropertyChangedInternal(DependencyProperty dp, object oldValue, object newValue)
        {
            if (dp != StyleProperty) return;
            var done = new HashSet<DependencyProperty>();
            foreach (var st in Setters(newValue as Style)) if (done.Add(st.Property)) { if (st.Value is Binding b) SetBinding(st.Property, b); else SetStyleValue(st.Property, st.Value); }
            foreach (var st in Setters(oldValue as Style)) if (done.Add(st.Property)) SetStyleValue(st.Property, DependencyProperty.UnsetValue);
        }

        static IEnumerable<Setter> Setters(Style s)
        {
            for (; s != null; s = s.BasedOn) foreach (var st in s.Setters.OfType<Setter>()) if (st.Property != null) yield return st;
        }

        internal override void OnInheritedChanged(DependencyProperty dp) { if (dp == DataContextProperty) RefreshDataContext(this); }

        static void RefreshDataContext(DependencyObject el)
        {
            if (el.bindings != null) foreach (var kv in el.bindings.ToArray()) if (kv.Key != DataContextProperty) kv.Value.OnDataContextChanged();
            if (!(el is UIElement u)) return;
            foreach (var x in u.BindingExtras()) if (x.bindings != null) foreach (var be in x.bindings.Values.ToArray()) be.OnDataContextChanged();
            foreach (var c in u.GetVisualChildren().ToArray()) ParentDataContextChanged(c);
        }

        // The inherited DataContext of child may have changed (new parent, or the parent's changed).
        internal static void ParentDataContextChanged(DependencyObject child)
        {
            if (child.bindings != null && child.bindings.TryGetValue(DataContextProperty, out var be)) be.OnDataContextChanged();
            if (!child.HasLocalValue(DataContextProperty)) RefreshDataContext(child);
        }
    }

    /// <summary>Name scope of an x:Class root or template (stand-in helper; public as the XAML loader and host use it).</summary>
    public sealed class NameScope
    {
        readonly Dictionary<string, object> names = new Dictionary<string, object>();
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<DependencyObject, NameScope> scopes = new System.Runtime.CompilerServices.ConditionalWeakTable<DependencyObject, NameScope>();
        public static NameScope GetNameScope(DependencyObject d) => d != null && scopes.TryGetValue(d, out var s) ? s : null;
        public static void SetNameScope(DependencyObject d, NameScope scope) { scopes.Remove(d); if (scope != null) scopes.Add(d, scope); }
        public void RegisterName(string name, object scopedElement) { if (!string.IsNullOrEmpty(name)) names[name] = scopedElement; }
        public object FindName(string name) => name != null && names.TryGetValue(name, out var o) ? o : null;
    }
}
