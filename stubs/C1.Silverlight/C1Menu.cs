// Stand-in for ComponentOne's C1.Silverlight menus: C1Menu, C1MenuItem (Header, nested Items, Click) and
// C1ContextMenu with ItemClick (headless: submenus are always in the tree; the host clicks an item with PerformClick).
using System;
using System.Windows;
using System.Windows.Controls;

namespace C1.Silverlight
{
    public class C1Menu : ItemsControl
    {
        /// <summary>Raised after the Click of any item below this menu, with the item as Source.</summary>
        public event EventHandler<SourcedEventArgs> ItemClick;

        internal void RaiseItemClick(C1MenuItem item) => ItemClick?.Invoke(this, new SourcedEventArgs(item) { OriginalSource = item });
    }

    public class C1ContextMenu : C1Menu { }

    public class C1MenuItem : C1Menu
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(C1MenuItem), null);

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

        public event EventHandler<SourcedEventArgs> Click;

        /// <summary>Stand-in extra: the user's click (nothing when disabled or hidden): raises Click, then ItemClick of every C1Menu above it.</summary>
        public void PerformClick()
        {
            for (DependencyObject n = this; n is UIElement u; n = (u as FrameworkElement)?.Parent)
                if (u.Visibility != Visibility.Visible || (u is Control c && !c.IsEnabled)) return;
            OnClick();
        }

        protected virtual void OnClick()
        {
            Click?.Invoke(this, new SourcedEventArgs(this) { OriginalSource = this });
            for (var p = Parent; p is FrameworkElement fe; p = fe.Parent)
                if (p is C1Menu m && !(p is C1MenuItem)) m.RaiseItemClick(this);
        }

        public override string ToString() => Header?.ToString() ?? base.ToString();
    }
}
