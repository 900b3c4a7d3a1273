// Stand-in for ComponentOne's C1.Silverlight.C1TabControl and C1TabItem (headless): a Selector of tab items (every tab's
// content stays in the tree); closing a tab raises TabItemClosing (cancellable) and TabItemClosed.
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace C1.Silverlight
{
    public class C1TabControl : Selector
    {
        /// <summary>Before a tab closes; Source is the C1TabItem; Cancel keeps it.</summary>
        public event EventHandler<CancelSourceEventArgs> TabItemClosing;
        /// <summary>After a tab was removed from Items; Source is the C1TabItem.</summary>
        public event EventHandler<SourcedEventArgs> TabItemClosed;

        int lastIndex = -1;

        protected override bool IsItemItsOwnContainerOverride(object item) => item is C1TabItem;
        protected override DependencyObject GetContainerForItemOverride() => new C1TabItem();

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (SelectedIndex >= 0) lastIndex = SelectedIndex;
            base.OnSelectionChanged(e);
        }

        /// <summary>With no selection, the tab at the last selected position (or the last one) gets selected.</summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedIndex < 0 && Items.Count > 0) SelectedIndex = Math.Max(0, Math.Min(lastIndex, Items.Count - 1));
        }

        /// <summary>Closes <paramref name="item"/> as its close button does: TabItemClosing, then (unless cancelled) the
        /// neighbour tab is selected, the tab is removed from Items and TabItemClosed is raised.</summary>
        protected internal virtual bool CloseTab(C1TabItem item)
        {
            int i = ItemContainerGenerator.IndexFromContainer(item);
            if (i < 0) return false;
            var e = new CancelSourceEventArgs(item);
            OnTabItemClosing(e);
            if (e.Cancel) return false;
            if (i == SelectedIndex && Items.Count > 1) SelectedIndex = i > 0 ? i - 1 : 1;
            if (ItemsSource == null) Items.RemoveAt(i);
            OnTabItemClosed(new SourcedEventArgs(item) { OriginalSource = item });
            return true;
        }

        protected virtual void OnTabItemClosing(CancelSourceEventArgs e) => TabItemClosing?.Invoke(this, e);
        protected virtual void OnTabItemClosed(SourcedEventArgs e) => TabItemClosed?.Invoke(this, e);
    }

    public class C1TabItem : ListBoxItem
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(C1TabItem), null);
        public static readonly DependencyProperty CanUserCloseProperty = DependencyProperty.Register("CanUserClose", typeof(bool), typeof(C1TabItem), new PropertyMetadata(true));

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        /// <summary>Whether the user may close this tab.</summary>
        public bool CanUserClose { get => (bool)GetValue(CanUserCloseProperty); set => SetValue(CanUserCloseProperty, value); }

        /// <summary>Stand-in extra: the user's click on the tab header (selects it).</summary>
        public void PerformClick() { if (IsEnabled && Visibility == Visibility.Visible) IsSelected = true; }

        /// <summary>Stand-in extra: the user's click on the tab's close button. False when CanUserClose is off or Closing cancelled.</summary>
        public bool PerformClose() => CanUserClose && Parent is C1TabControl o && o.CloseTab(this);

        public override string ToString() => Header?.ToString() ?? base.ToString();
    }
}
