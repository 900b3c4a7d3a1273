// Stand-in for Silverlight 5's data binding (System.Windows.Data: Binding, BindingExpression, IValueConverter,
// BindingOperations, RelativeSource; System.Windows.PropertyPath): one-time/one-way/two-way, INotifyPropertyChanged,
// ElementName, converters (headless).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace System.Windows
{
    public sealed class PropertyPath
    {
        public PropertyPath(string path, params object[] pathParameters) { Path = path; }
        public PropertyPath(string path) { Path = path; }
        public string Path { get; }
    }
}

namespace System.Windows.Data
{
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }
    /// <summary>
    /// Silverlight 5 also has a FindAncestor mode, which this stub lacks.
    /// </summary>
    public enum RelativeSourceMode { TemplatedParent = 1, Self = 2 }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class RelativeSource
    {
        public RelativeSource() { }
        public RelativeSource(RelativeSourceMode mode) { Mode = mode; }
        public RelativeSourceMode Mode { get; set; }
    }

    public abstract class BindingBase { }

    public class Binding : BindingBase
    {
        public Binding() { }
        public Binding(string path) { if (path != null) Path = new PropertyPath(path); }
        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; } = BindingMode.OneWay;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string ElementName { get; set; }
        public object Source { get; set; }
        public RelativeSource RelativeSource { get; set; }

        // Converts a value (often XAML text) to a property type as Silverlight's type converters would.
        internal static object ConvertTo(object value, Type type)
        {
            if (value == null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            var u = Nullable.GetUnderlyingType(type) ?? type;
            var inv = CultureInfo.InvariantCulture;
            try
            {
                if (u == typeof(string)) return System.Convert.ToString(value, inv);
                string s = value as string;
                if (u.IsEnum) return s != null ? Enum.Parse(u, s, true) : Enum.ToObject(u, value);
                if (s != null)
                {
                    var n = s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    double N(int i) => double.Parse(n[i], inv);
                    if (u == typeof(Thickness)) return n.Length == 1 ? new Thickness(N(0)) : n.Length == 2 ? new Thickness(N(0), N(1), N(0), N(1)) : new Thickness(N(0), N(1), N(2), N(3));
                    if (u == typeof(GridLength)) return GridLength.Parse(s);
                    if (u == typeof(Color)) return Color.Parse(s);
                    if (u == typeof(Brush) || u == typeof(SolidColorBrush)) return new SolidColorBrush(Color.Parse(s));
                    if (u == typeof(FontWeight)) return FontWeights.Parse(s);
                    if (u == typeof(Point)) return new Point(N(0), N(1));
                    if (u == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
                    if (u == typeof(PropertyPath)) return new PropertyPath(s);
                    if (u == typeof(TimeSpan)) return TimeSpan.Parse(s, inv);
                    if (u == typeof(Media.Animation.KeyTime)) return Media.Animation.KeyTime.FromTimeSpan(TimeSpan.Parse(s, inv));
                    if (u == typeof(ImageSource)) return new Media.Imaging.BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
                    if (u == typeof(Input.Cursor)) return Input.Cursors.Parse(s);
                    if (u == typeof(double) && s == "Auto") return double.NaN;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(u)) return System.Convert.ChangeType(value, u, inv);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is InvalidCastException || ex is OverflowException || ex is IndexOutOfRangeException) { }
            return value;
        }
    }

    public abstract class BindingExpressionBase { }

    public class BindingExpression : BindingExpressionBase
    {
        readonly DependencyObject target;
        readonly DependencyProperty dp;
        readonly List<Action> unhook = new List<Action>();
        object leaf; PropertyInfo leafProp; DependencyProperty leafDp;
        bool resolved, detached, hookedLoaded;
        int retries;
        internal bool Setting;

        internal BindingExpression(DependencyObject target, DependencyProperty dp, Binding b) { this.target = target; this.dp = dp; ParentBinding = b; }

        public Binding ParentBinding { get; }

        internal void Detach() { detached = true; Unhook(); }
        void Unhook() { foreach (var a in unhook) a(); unhook.Clear(); }

        // The inherited DataContext of the target may have changed.
        internal void OnDataContextChanged() { var b = ParentBinding; if (!resolved || (b.Source == null && b.ElementName == null && b.RelativeSource == null)) Refresh(); }
        internal void OnLoaded() { if (!resolved) Refresh(); }

        object FindSource(out bool ok)
        {
            ok = true;
            var b = ParentBinding;
            if (b.Source != null) return b.Source;
            var fe = target as FrameworkElement ?? target.InheritanceParent as FrameworkElement;
            if (b.ElementName != null)
            {
                var el = fe?.FindNameForBinding(b.ElementName) ?? FindInLiveTrees(b.ElementName);
                if (el != null) return el;
                ok = false;
                if (!hookedLoaded && fe != null) { hookedLoaded = true; fe.Loaded += (s, e) => OnLoaded(); }
                if (retries++ < 3) Threading.Dispatcher.Post(() => { if (!resolved && !detached) Refresh(); });
                return null;
            }
            if (b.RelativeSource != null) return b.RelativeSource.Mode == RelativeSourceMode.Self ? target : fe?.TemplatedParent;
            if (dp == FrameworkElement.DataContextProperty || !(target is FrameworkElement)) return target.InheritanceParent?.GetValue(FrameworkElement.DataContextProperty);
            return target.GetValue(FrameworkElement.DataContextProperty);
        }

        // ElementName for targets outside the element tree: the root visual, then open popups.
        static object FindInLiveTrees(string name)
        {
            foreach (var r in new UIElement[] { Application.Current?.RootVisual }.Concat(Popup.openPopups.ToArray()))
                if (r != null && FrameworkElement.FindInSubtree(r, name) is object o) return o;
            return null;
        }

        internal static List<string> Split(string path)
        {
            var list = new List<string>();
            int depth = 0; var cur = new System.Text.StringBuilder();
            foreach (char ch in path ?? "")
            {
                if (ch == '(') depth++; else if (ch == ')') depth--;
                if (depth == 0 && (ch == '.' || (ch == '[' && cur.Length > 0))) { if (cur.Length > 0) list.Add(cur.ToString().Trim()); cur.Clear(); if (ch == '.') continue; }
                cur.Append(ch);
            }
            if (cur.Length > 0 && cur.ToString().Trim() != "") list.Add(cur.ToString().Trim());
            return list;
        }

        // Reads one path step ("Name", "(Owner.Name)", "[0]"); false if it cannot be resolved.
        internal static bool Step(object obj, string seg, out object value, out PropertyInfo pi, out DependencyProperty pdp)
        {
            value = null; pi = null; pdp = null;
            if (obj == null) return false;
            if (seg.StartsWith("["))
            {
                string key = seg.Trim('[', ']');
                if (obj is IList il && int.TryParse(key, out int i)) { if (i < 0 || i >= il.Count) return false; value = il[i]; return true; }
                var ix = obj.GetType().GetProperty("Item", new[] { typeof(string) });
                if (ix == null) return false;
                try { value = ix.GetValue(obj, new object[] { key }); return true; } catch (TargetInvocationException) { return false; }
            }
            if (obj is DependencyObject d && (seg.StartsWith("(") || obj.GetType().GetProperty(seg) == null))
            {
                pdp = DependencyProperty.FromName(obj.GetType(), seg);
                if (pdp != null) { value = d.GetValue(pdp); return true; }
            }
            pi = obj.GetType().GetProperty(seg.Trim('(', ')'), BindingFlags.Public | BindingFlags.Instance);
            if (pi == null || pi.GetIndexParameters().Length > 0) return false;
            if (obj is DependencyObject d2) pdp = DependencyProperty.FromName(obj.GetType(), seg);
            try { value = pi.GetValue(obj); return true; } catch (TargetInvocationException) { return false; }
        }

        void Hook(object obj, string seg)
        {
            string name = seg.Trim('(', ')').Split('.').Last();
            if (obj is DependencyObject d)
            {
                Action<DependencyObject, DependencyProperty> h = (s, p) => { if (p.Name == name) Refresh(); };
                d.ValueChanged += h; unhook.Add(() => d.ValueChanged -= h);
            }
            if (obj is INotifyPropertyChanged npc)
            {
                PropertyChangedEventHandler h = (s, e) => { if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || (seg.StartsWith("[") && e.PropertyName.StartsWith("Item"))) Refresh(); };
                npc.PropertyChanged += h; unhook.Add(() => npc.PropertyChanged -= h);
            }
        }

        internal void Refresh()
        {
            if (detached) return;
            Unhook();
            var b = ParentBinding;
            object src = FindSource(out bool ok);
            resolved = ok;
            if (!ok) return;
            leaf = null; leafProp = null; leafDp = null;
            var segs = Split(b.Path?.Path == "." ? null : b.Path?.Path);
            object cur = src; bool good = src != null || segs.Count == 0;
            for (int i = 0; i < segs.Count && good; i++)
            {
                if (b.Mode != BindingMode.OneTime) Hook(cur, segs[i]);
                object owner = cur;
                good = Step(cur, segs[i], out cur, out var pi, out var pdp);
                if (i == segs.Count - 1) { leaf = owner; leafProp = pi; leafDp = pdp; }
            }
            object value = dp.Metadata.DefaultValue;
            if (good)
            {
                value = cur;
                if (b.Converter != null) value = b.Converter.Convert(value, dp.PropertyType, b.ConverterParameter, CultureInfo.CurrentCulture);
                if (value == DependencyProperty.UnsetValue) value = dp.Metadata.DefaultValue;
                else if (value != null && !dp.PropertyType.IsInstanceOfType(value)) value = Binding.ConvertTo(value, dp.PropertyType);
            }
            Setting = true;
            try { target.SetValueCore(dp, value); } finally { Setting = false; }
        }

        /// <summary>
        /// Here a two-way binding writes each change of the target back to the source at once. In
        /// Silverlight, TextBox.Text by default updates its source only when the box loses focus.
        /// </summary>
        internal void TargetChanged() { if (!Setting && !detached && ParentBinding.Mode == BindingMode.TwoWay) UpdateSource(); }

        public void UpdateSource()
        {
            if (detached || leaf == null || (leafDp == null && (leafProp == null || !leafProp.CanWrite))) return;
            var b = ParentBinding;
            object v = target.GetValue(dp);
            Type t = leafProp?.PropertyType ?? leafDp.PropertyType;
            if (b.Converter != null) v = b.Converter.ConvertBack(v, t, b.ConverterParameter, CultureInfo.CurrentCulture);
            if (v != null && !t.IsInstanceOfType(v)) v = Binding.ConvertTo(v, t);
            // As in Silverlight, a value that does not convert leaves the source as it was.
            if (v != null && !t.IsInstanceOfType(v)) return;
            Setting = true;
            try { if (leafDp != null && leafProp == null) ((DependencyObject)leaf).SetValue(leafDp, v); else leafProp.SetValue(leaf, v); }
            catch (TargetInvocationException) { }
            finally { Setting = false; }
        }
    }

    public static class BindingOperations
    {
        public static BindingExpressionBase SetBinding(DependencyObject target, DependencyProperty dp, BindingBase binding)
        {
            target.bindings = target.bindings ?? new Dictionary<DependencyProperty, BindingExpression>();
            if (target.bindings.TryGetValue(dp, out var old)) old.Detach();
            var be = new BindingExpression(target, dp, (Binding)binding);
            target.bindings[dp] = be;
            be.Refresh();
            return be;
        }
    }
}
