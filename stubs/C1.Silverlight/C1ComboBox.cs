// Stand-in for ComponentOne's C1.Silverlight.C1ComboBox and C1ComboBoxItem (headless): a Selector with Text, IsEditable,
// and SelectedIndexChanged/SelectedItemChanged raised with PropertyChangedEventArgs<T>.
using System;
using System.Windows;
using System.Windows.Controls;

namespace C1.Silverlight
{
    public class C1ComboBoxItem : ListBoxItem { }

    public class C1ComboBox : Selector
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(C1ComboBox), new PropertyMetadata("", (d, e) => ((C1ComboBox)d).TextChangedCore()));
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(C1ComboBox), new PropertyMetadata(true));

        /// <summary>The selected item's text; text typed that equals an item's text (ignoring case) selects that item.</summary>
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value ?? ""); }
        public bool IsEditable { get => (bool)GetValue(IsEditableProperty); set => SetValue(IsEditableProperty, value); }

        public event EventHandler<PropertyChangedEventArgs<int>> SelectedIndexChanged;
        public event EventHandler<PropertyChangedEventArgs<object>> SelectedItemChanged;

        int lastIndex = -1;
        bool syncing;

        protected override bool IsItemItsOwnContainerOverride(object item) => item is ListBoxItem;
        protected override DependencyObject GetContainerForItemOverride() => new C1ComboBoxItem();

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            int old = lastIndex; lastIndex = SelectedIndex;
            syncing = true; try { Text = TextOf(SelectedIndex); } finally { syncing = false; }
            base.OnSelectionChanged(e);
            if (old != lastIndex) SelectedIndexChanged?.Invoke(this, new PropertyChangedEventArgs<int>(old, lastIndex));
            SelectedItemChanged?.Invoke(this, new PropertyChangedEventArgs<object>(e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null, SelectedItem));
        }

        string TextOf(int i)
        {
            if (i < 0) return "";
            object c = ItemContainerGenerator.ContainerFromIndex(i) is ContentControl cc ? cc.Content : Items[i];
            return (c is string s ? s : c is TextBlock tb ? tb.Text : Items[i]?.ToString()) ?? "";
        }

        void TextChangedCore()
        {
            if (syncing) return;
            for (int i = 0; i < Items.Count; i++)
                if (string.Equals(TextOf(i), Text, StringComparison.OrdinalIgnoreCase)) { SelectedIndex = i; return; }
        }
    }
}
