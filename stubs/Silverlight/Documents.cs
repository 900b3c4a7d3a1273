// Stand-in for Silverlight 5's System.Windows.Documents (Inline, Run, LineBreak, InlineCollection) (headless: text only).
using System;
using System.Linq;
using System.Windows.Markup;

namespace System.Windows.Documents
{
    public abstract class Inline : DependencyObject { internal abstract string PlainText { get; } }

    [ContentProperty("Text")]
    public sealed class Run : Inline
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Reg<Run, string>("Text", "");
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value ?? ""); }
        internal override string PlainText => Text;
    }

    public sealed class LineBreak : Inline { internal override string PlainText => "\n"; }

    public sealed class InlineCollection : PresentationFrameworkCollection<Inline>
    {
        readonly DependencyObject owner;
        readonly Action changed;
        bool silent;
        internal InlineCollection(DependencyObject owner, Action changed) { this.owner = owner; this.changed = changed; }
        internal override void OnAdd(Inline item) { item.inheritanceParent = owner; if (!silent) changed(); }
        internal override void OnRemove(Inline item) { if (!silent) changed(); }
        internal void ClearSilently() { silent = true; Clear(); silent = false; }
        internal string Text => string.Concat(this.Select(i => i.PlainText));
    }
}
