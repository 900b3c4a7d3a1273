// Stand-in for Silverlight 5's System.Windows.ResourceDictionary, Style, Setter, templates (FrameworkTemplate, DataTemplate,
// ControlTemplate), PresentationFrameworkCollection and System.Windows.Markup attributes (headless).
using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace System.Windows
{
    public class PresentationFrameworkCollection<T> : Collection<T>
    {
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); OnAdd(item); }
        protected override void RemoveItem(int index) { var v = this[index]; base.RemoveItem(index); OnRemove(v); }
        protected override void SetItem(int index, T item) { var v = this[index]; base.SetItem(index, item); OnRemove(v); OnAdd(item); }
        protected override void ClearItems() { var all = new T[Count]; CopyTo(all, 0); base.ClearItems(); foreach (var v in all) OnRemove(v); }
        internal virtual void OnAdd(T item) { }
        internal virtual void OnRemove(T item) { }
    }

    // Storyboards kept in an element's resources resolve TargetName from that element.
    public class ResourceDictionary : Hashtable
    {
        internal FrameworkElement owner;
        public override object this[object key] { get => base[key]; set { base[key] = value; Adopt(value); } }
        public override void Add(object key, object value) { base.Add(key, value); Adopt(value); }
        void Adopt(object value) { if (value is Media.Animation.Storyboard sb && sb.owner == null) sb.owner = owner; }
        internal bool TryGet(object key, out object value) { value = key == null ? null : base[key]; return value != null || (key != null && ContainsKey(key)); }
    }

    public abstract class SetterBase : DependencyObject { }

    public sealed class Setter : SetterBase
    {
        public Setter() { }
        public Setter(DependencyProperty property, object value) { Property = property; Value = value; }
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    public sealed class SetterBaseCollection : PresentationFrameworkCollection<SetterBase> { }

    public sealed class Style : DependencyObject
    {
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        /// <summary>
        /// Setters stay editable after the style is applied to an element, whereas Silverlight
        /// seals a style once it is in use and throws on later changes.
        /// </summary>
        public SetterBaseCollection Setters { get; } = new SetterBaseCollection();
    }

    public abstract class FrameworkTemplate : DependencyObject
    {
        // Builds one copy of the content (set by the XAML loader).
        internal Func<DependencyObject> ContentFactory;

        /// <summary>Stand-in extra: gives a template its content factory from outside this assembly.</summary>
        public void SetContentFactory(Func<DependencyObject> factory) => ContentFactory = factory;
        internal DependencyObject Build() => ContentFactory?.Invoke();
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent() => Build();
        public object DataType { get; set; }
    }
}

namespace System.Windows.Controls
{
    public sealed class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XmlnsDefinitionAttribute : Attribute
    {
        public XmlnsDefinitionAttribute(string xmlNamespace, string clrNamespace) { XmlNamespace = xmlNamespace; ClrNamespace = clrNamespace; }
        public string XmlNamespace { get; }
        public string ClrNamespace { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
