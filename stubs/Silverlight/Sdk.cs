// Stand-in for Silverlight 5 SDK controls in System.Windows.Controls: DataGrid (rows hold one text cell per column,
// auto-generated from public properties), Label, ValidationSummary and ValidationSummaryItem (headless).
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Data;

namespace System.Windows.Controls
{
    /// <summary>Headless DataGrid: a Selector whose rows are DataGridRows holding a StackPanel of TextBlocks.</summary>
    public class DataGrid : Selector
    {
        public bool AutoGenerateColumns { get; set; } = true;
        public bool IsReadOnly { get; set; }
        public ObservableCollection<DataGridTextColumn> Columns { get; } = new ObservableCollection<DataGridTextColumn>();
        protected override DependencyObject GetContainerForItemOverride() => new DataGridRow();
        protected override bool IsItemItsOwnContainerOverride(object item) => false;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var row = (DataGridRow)element;
            row.DataContext = item;
            var cells = new StackPanel { Orientation = Orientation.Horizontal };
            // Generated columns are never added to Columns, and every property, bool included, is
            // shown as a TextBlock. Silverlight's DataGrid adds generated columns to Columns and
            // uses a check box column for bool properties.
            var cols = Columns.Count > 0 || !AutoGenerateColumns ? Columns.Select(c => c.Binding) :
                item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0).Select(p => new Binding(p.Name));
            foreach (var b in cols) { var tb = new TextBlock(); if (b != null) tb.SetBinding(TextBlock.TextProperty, b); cells.Children.Add(tb); }
            row.Content = cells;
        }
    }

    public class DataGridRow : ListBoxItem { }

    public class DataGridTextColumn : DependencyObject
    {
        public object Header { get; set; }
        public Binding Binding { get; set; }
    }

    public class Label : ContentControl { public Label() { IsTabStop = false; } }

    public class ValidationSummaryItem
    {
        public ValidationSummaryItem() { }
        public ValidationSummaryItem(string message) { Message = message; }
        public string Message { get; set; }
        public string MessageHeader { get; set; }
        public override string ToString() => Message;
    }

    /// <summary>SDK ValidationSummary: Errors and HasErrors (the host prints the errors).</summary>
    public class ValidationSummary : Control
    {
        public ValidationSummary() { IsTabStop = false; }
        public ObservableCollection<ValidationSummaryItem> Errors { get; } = new ObservableCollection<ValidationSummaryItem>();
        public bool HasErrors => Errors.Count > 0;
        public object Header { get; set; }
    }
}
