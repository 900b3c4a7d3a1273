// Stand-in for Silverlight 5's dependency property system (System.Windows.DependencyObject, DependencyProperty,
// PropertyMetadata): local, style and inherited values, change callbacks, bindings (headless).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);
    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { PropertyChangedCallback = propertyChangedCallback; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback) { DefaultValue = defaultValue; PropertyChangedCallback = propertyChangedCallback; }
        public object DefaultValue { get; internal set; }
        public PropertyChangedCallback PropertyChangedCallback { get; }
        internal bool Inherits;
    }

    public sealed class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty p, object o, object n) { Property = p; OldValue = o; NewValue = n; }
        public DependencyProperty Property { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    public class DependencyProperty
    {
        public static readonly object UnsetValue = new object();
        static readonly List<DependencyProperty> all = new List<DependencyProperty>();
        internal string Name;
        internal Type OwnerType;
        internal PropertyMetadata Metadata;
        public Type PropertyType { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata) => Make(name, propertyType, ownerType, typeMetadata);
        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata) => Make(name, propertyType, ownerType, defaultMetadata);

        internal static DependencyProperty Make(string name, Type type, Type owner, PropertyMetadata md = null, bool inherits = false)
        {
            md = md ?? new PropertyMetadata(null);
            if (md.DefaultValue == null && type.IsValueType && Nullable.GetUnderlyingType(type) == null) md.DefaultValue = Activator.CreateInstance(type);
            md.Inherits = inherits;
            var dp = new DependencyProperty { Name = name, PropertyType = type, OwnerType = owner, Metadata = md };
            lock (all) all.Add(dp);
            return dp;
        }

        // Shorthand for the stand-in's own properties.
        internal static DependencyProperty Reg<TOwner, TValue>(string name, object def = null, PropertyChangedCallback cb = null) => Make(name, typeof(TValue), typeof(TOwner), new PropertyMetadata(def, cb));

        /// <summary>Stand-in extra: the property "Name" of <paramref name="type"/> or a base, or an attached one given as "Owner.Name".</summary>
        public static DependencyProperty FromName(Type type, string name)
        {
            if (name == null) return null;
            name = name.Trim().Trim('(', ')');
            int dot = name.LastIndexOf('.');
            if (dot > 0)
            {
                string owner = name.Substring(0, dot).Split(':').Last(), prop = name.Substring(dot + 1);
                for (int pass = 0; pass < 2; pass++)
                {
                    lock (all) { var hit = all.FirstOrDefault(d => d.Name == prop && d.OwnerType.Name == owner); if (hit != null) return hit; }
                    Init(type);
                }
                name = prop;
            }
            for (var t = type; t != null; t = t.BaseType)
            {
                Init(t);
                lock (all) { var hit = all.FirstOrDefault(d => d.Name == name && d.OwnerType == t); if (hit != null) return hit; }
                if (t.GetField(name + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) is DependencyProperty f) return f;
            }
            return null;
        }

        static void Init(Type t) { if (t != null) try { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle); } catch { } }
        public override string ToString() => OwnerType.Name + "." + Name;
    }

    public abstract class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> local = new Dictionary<DependencyProperty, object>();
        internal Dictionary<DependencyProperty, object> styleValues;
        internal Dictionary<DependencyProperty, BindingExpression> bindings;
        internal DependencyObject inheritanceParent;

        // Raised after any effective value change (bindings listen to sources through it).
        internal event Action<DependencyObject, DependencyProperty> ValueChanged;

        public Dispatcher Dispatcher => Dispatcher.Current;
        public bool CheckAccess() => Dispatcher.CheckAccess();
        internal virtual DependencyObject InheritanceParent => inheritanceParent;

        public object GetValue(DependencyProperty dp)
        {
            for (var o = this; o != null; o = dp.Metadata.Inherits ? o.InheritanceParent : null)
            {
                if (o.local.TryGetValue(dp, out var v)) return v;
                if (o.styleValues != null && o.styleValues.TryGetValue(dp, out v)) return v;
            }
            return dp.Metadata.DefaultValue;
        }

        internal bool HasLocalValue(DependencyProperty dp) => local.ContainsKey(dp);

        public void SetValue(DependencyProperty dp, object value)
        {
            if (value is BindingBase b && !dp.PropertyType.IsInstanceOfType(value)) { BindingOperations.SetBinding(this, dp, b); return; }
            if (bindings != null && bindings.TryGetValue(dp, out var be) && !be.Setting && be.ParentBinding.Mode != BindingMode.TwoWay) { bindings.Remove(dp); be.Detach(); }
            SetValueCore(dp, value);
        }

        internal void SetValueCore(DependencyProperty dp, object value)
        {
            if (value == DependencyProperty.UnsetValue) { ClearValueCore(dp); return; }
            value = Coerce(dp, value);
            object old = GetValue(dp);
            local[dp] = value;
            Changed(dp, old, value);
        }

        public void ClearValue(DependencyProperty dp)
        {
            if (bindings != null && bindings.TryGetValue(dp, out var be)) { bindings.Remove(dp); be.Detach(); }
            ClearValueCore(dp);
        }

        void ClearValueCore(DependencyProperty dp)
        {
            if (!local.ContainsKey(dp)) return;
            object old = GetValue(dp);
            local.Remove(dp);
            Changed(dp, old, GetValue(dp));
        }

        internal void SetStyleValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            styleValues = styleValues ?? new Dictionary<DependencyProperty, object>();
            if (value == DependencyProperty.UnsetValue) styleValues.Remove(dp); else styleValues[dp] = Coerce(dp, value);
            Changed(dp, old, GetValue(dp));
        }

        /// <summary>
        /// A value of the wrong type is converted here through Binding.ConvertTo, so setting a
        /// double property to the int 5 stores 5.0; Silverlight's SetValue throws an
        /// ArgumentException for a value that does not match the property type.
        /// </summary>
        static object Coerce(DependencyProperty dp, object value) => value == null || dp.PropertyType.IsInstanceOfType(value) ? value : Binding.ConvertTo(value, dp.PropertyType);

        void Changed(DependencyProperty dp, object old, object now)
        {
            if (ReferenceEquals(old, now) || (old != null && (old.GetType().IsValueType || old is string) && Equals(old, now))) return;
            OnPropertyChangedInternal(dp, old, now);
            dp.Metadata.PropertyChangedCallback?.Invoke(this, new DependencyPropertyChangedEventArgs(dp, old, now));
            ValueChanged?.Invoke(this, dp);
            if (bindings != null && bindings.TryGetValue(dp, out var be)) be.TargetChanged();
            if (dp.Metadata.Inherits) OnInheritedChanged(dp);
        }

        internal virtual void OnPropertyChangedInternal(DependencyProperty dp, object oldValue, object newValue) { }
        internal virtual void OnInheritedChanged(DependencyProperty dp) { }
    }
}
