// Stand-in for Silverlight 5's System.Windows.Controls items controls (ItemsControl, ItemCollection, ItemContainerGenerator,
// Selector, ListBox, ListBoxItem, ComboBox, ComboBoxItem, SelectionChangedEventArgs) (headless): one container per item
// (the DataTemplate built per item, else DisplayMemberPath text); selection by index, item or value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; }
        public IList RemovedItems { get; }
    }

    // Items: read-only while ItemsSource is set.
    public sealed class ItemCollection : ObservableCollection<object>
    {
        internal bool fromSource, resetting;
        void Check() { if (fromSource && !resetting) throw new InvalidOperationException("Operation not supported on read-only collection."); }
        protected override void InsertItem(int index, object item) { Check(); base.InsertItem(index, item); }
        protected override void RemoveItem(int index) { Check(); base.RemoveItem(index); }
        protected override void SetItem(int index, object item) { Check(); base.SetItem(index, item); }
        protected override void ClearItems() { Check(); base.ClearItems(); }
        internal void Reset(IEnumerable source)
        {
            resetting = true;
            Items.Clear();
            if (source != null) foreach (var o in source) Items.Add(o);
            resetting = false;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    public sealed class ItemContainerGenerator
    {
        readonly ItemsControl owner;
        internal ItemContainerGenerator(ItemsControl owner) { this.owner = owner; }
        public DependencyObject ContainerFromIndex(int index) => index >= 0 && index < owner.containers.Count ? owner.containers[index] : null;
        public DependencyObject ContainerFromItem(object item) => ContainerFromIndex(owner.Items.IndexOf(item));
        public int IndexFromContainer(DependencyObject container) => owner.containers.IndexOf(container as UIElement);
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Reg<ItemsControl, IEnumerable>("ItemsSource", null, (d, e) => ((ItemsControl)d).SourceChanged((IEnumerable)e.NewValue));
        internal readonly List<UIElement> containers = new List<UIElement>();
        INotifyCollectionChanged watched;
        DataTemplate itemTemplate;
        string displayMemberPath;

        public ItemsControl()
        {
            Items.CollectionChanged += (s, e) => { Regenerate(false); OnItemsChanged(e); };
            ItemContainerGenerator = new ItemContainerGenerator(this);
        }

        public ItemCollection Items { get; } = new ItemCollection();
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => itemTemplate; set { itemTemplate = value; Regenerate(true); } }
        public string DisplayMemberPath { get => displayMemberPath; set { displayMemberPath = value; Regenerate(true); } }
        public ItemContainerGenerator ItemContainerGenerator { get; }

        void SourceChanged(IEnumerable source)
        {
            if (watched != null) watched.CollectionChanged -= SourceCollectionChanged;
            watched = source as INotifyCollectionChanged;
            if (watched != null) watched.CollectionChanged += SourceCollectionChanged;
            Items.fromSource = source != null;
            Items.Reset(source);
        }

        /// <summary>
        /// Any change in the source collection reloads all of Items and raises a single Reset
        /// event, unlike Silverlight, which passes on the specific add, remove or replace.
        /// </summary>
        void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Items.Reset(ItemsSource);

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e) { }
        protected virtual DependencyObject GetContainerForItemOverride() => new ContentPresenter();
        protected virtual bool IsItemItsOwnContainerOverride(object item) => item is UIElement;

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (element == item) return;
            if (!(item is UIElement) && element is FrameworkElement fe) fe.DataContext = item;
            if (element is ContentPresenter cp) { cp.DisplayMemberPath = DisplayMemberPath; cp.ContentTemplate = ItemTemplate; cp.Content = item; }
            else if (element is ContentControl cc) { cc.ContentTemplate = ItemTemplate; cc.Content = item is UIElement || ItemTemplate != null ? item : DisplayText(item, DisplayMemberPath); }
        }

        // An item without template shows DisplayMemberPath's value, else its ToString().
        internal static string DisplayText(object item, string path)
        {
            object v = item;
            foreach (var seg in string.IsNullOrEmpty(path) ? new string[0] : path.Split('.'))
                if (!BindingExpression.Step(v, seg, out v, out _, out _)) return "";
            return v?.ToString() ?? "";
        }

        // Rebuilds the container list; unless all, containers of items still present are kept.
        internal void Regenerate(bool all)
        {
            var old = containers.ToList();
            var reuse = all ? new List<UIElement>() : old.ToList();
            containers.Clear();
            foreach (var item in Items)
            {
                var c = reuse.FirstOrDefault(x => ReferenceEquals(x.itemOf ?? x, item));
                if (c != null) reuse.Remove(c);
                else if (IsItemItsOwnContainerOverride(item)) c = (UIElement)item;
                else { c = (UIElement)GetContainerForItemOverride(); c.itemOf = item; }
                containers.Add(c);
            }
            foreach (var c in old.Except(containers)) DetachChild(c);
            for (int i = 0; i < containers.Count; i++)
                if (!old.Contains(containers[i])) { if (Items[i] is UIElement u && u.parentNode is ContentControl holder && holder != containers[i]) holder.Content = null; AttachChild(containers[i]); PrepareContainerForItemOverride(containers[i], Items[i]); }
            OnContainersChanged();
        }

        internal virtual void OnContainersChanged() { }
        /// <summary>
        /// The visual children here are the item containers themselves, with no template, scroll
        /// viewer, items presenter or panel between, unlike Silverlight's templated tree.
        /// </summary>
        protected internal override IEnumerable<DependencyObject> GetVisualChildren() => containers.ToArray();
    }

    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Reg<Selector, int>("SelectedIndex", -1, (d, e) => ((Selector)d).Select((int)e.NewValue));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Reg<Selector, object>("SelectedItem", null, (d, e) => ((Selector)d).SelectItem(e.NewValue, e.OldValue));
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public string SelectedValuePath { get; set; }
        /// <summary>
        /// SelectedValue here is computed from SelectedItem and cannot be set, unlike Silverlight,
        /// where it is a settable dependency property that selects the item with that value.
        /// </summary>
        public object SelectedValue => SelectedItem == null || string.IsNullOrEmpty(SelectedValuePath) ? SelectedItem : BindingExpression.Step(SelectedItem, SelectedValuePath, out var v, out _, out _) ? v : null;
        public event SelectionChangedEventHandler SelectionChanged;
        bool selecting;
        object current;

        // An item not in Items is refused (the old selection stays).
        void SelectItem(object item, object previous)
        {
            if (selecting) return;
            int i = Items.IndexOf(item);
            if (i < 0 && item != null) { selecting = true; try { SetValueCore(SelectedItemProperty, previous); } finally { selecting = false; } return; }
            Select(i);
        }

        // Makes item index (-1: none) the selection and raises SelectionChanged when the item changed; as in Silverlight,
        // TwoWay bindings of SelectedIndex/SelectedItem write the new selection back to their sources after the events.
        void Select(int index)
        {
            if (selecting) return;
            if (index >= Items.Count) index = -1;
            object item = index >= 0 ? Items[index] : null, old = current;
            var held = new List<BindingExpression>();
            if (index != SelectedIndex) Hold(SelectedIndexProperty, held);
            if (!Equals(item, SelectedItem)) Hold(SelectedItemProperty, held);
            selecting = true;
            try
            {
                current = item;
                SetValueCore(SelectedIndexProperty, index);
                SetValueCore(SelectedItemProperty, item);
                for (int i = 0; i < containers.Count; i++) if (containers[i] is ListBoxItem li) li.SetSelected(i == index);
            }
            finally { selecting = false; foreach (var be in held) be.Setting = false; }
            if (!Equals(old, item)) OnSelectionChanged(new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, item == null ? new object[0] : new[] { item }) { OriginalSource = this });
            foreach (var be in held) be.TargetChanged();
        }

        // Keeps the property's binding (unless it is the one setting the value) from writing back until the events are raised.
        void Hold(DependencyProperty dp, List<BindingExpression> held)
        {
            if (bindings != null && bindings.TryGetValue(dp, out var be) && !be.Setting) { be.Setting = true; held.Add(be); }
        }

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e) => SelectionChanged?.Invoke(this, e);

        // The selection follows its item when Items change; it is cleared when the item goes.
        internal override void OnContainersChanged()
        {
            int i = current == null ? -1 : Items.IndexOf(current);
            if (current != null && i < 0) Select(-1);
            else if (i != SelectedIndex) { selecting = true; try { SetValueCore(SelectedIndexProperty, i); } finally { selecting = false; } }
            for (int k = 0; k < containers.Count; k++) if (containers[k] is ListBoxItem li) li.SetSelected(k == i);
        }

        internal void ContainerSelected(ListBoxItem item, bool selected)
        {
            int i = containers.IndexOf(item);
            if (selected && i >= 0) SelectedIndex = i; else if (!selected && i >= 0 && SelectedIndex == i) SelectedIndex = -1;
        }
    }

    public class ListBoxItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Reg<ListBoxItem, bool>("IsSelected", false, (d, e) => ((ListBoxItem)d).SelectedChanged((bool)e.NewValue));
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        bool silent;
        internal void SetSelected(bool v) { silent = true; try { IsSelected = v; } finally { silent = false; } }
        void SelectedChanged(bool v) { if (!silent) (parentNode as Selector)?.ContainerSelected(this, v); }

        // A click (left button down) selects the item.
        internal override void OnRoutedEvent(RoutedEvent ev, RoutedEventArgs e)
        {
            if (ev != MouseLeftButtonDownEvent || !IsEffectivelyEnabled) return;
            e.IsHandled = true;
            (parentNode as Selector)?.ContainerSelected(this, true);
            Focus();
        }
    }

    public class ComboBoxItem : ListBoxItem { }

    public class ListBox : Selector
    {
        /// <summary>
        /// Holds at most the one SelectedItem, since this stub has no SelectionMode; Silverlight's
        /// ListBox can hold several selected items.
        /// </summary>
        public IList SelectedItems => SelectedItem == null ? new List<object>() : new List<object> { SelectedItem };
        /// <summary>
        /// Does nothing here, unlike Silverlight, which scrolls the list so the item is visible.
        /// </summary>
        public void ScrollIntoView(object item) { }
        protected override DependencyObject GetContainerForItemOverride() => new ListBoxItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is ListBoxItem;
    }

    public class ComboBox : Selector
    {
        /// <summary>
        /// A plain property in this stub: setting it opens no drop-down and raises no events,
        /// unlike Silverlight's dependency property.
        /// </summary>
        public bool IsDropDownOpen { get; set; }
        public bool IsEditable => false;
        protected override DependencyObject GetContainerForItemOverride() => new ComboBoxItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is ComboBoxItem;
    }
}
