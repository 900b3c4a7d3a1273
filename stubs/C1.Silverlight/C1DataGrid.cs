// Stand-in for ComponentOne's C1.Silverlight.DataGrid (only C1DataGrid's rows source; headless: no columns or cells).
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace C1.Silverlight.DataGrid
{
    public class C1DataGrid : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(C1DataGrid), null);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    }
}
