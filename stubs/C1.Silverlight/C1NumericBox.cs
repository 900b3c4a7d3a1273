// Stand-in for ComponentOne's C1.Silverlight.C1NumericBox (headless): a numeric Value kept within Minimum..Maximum.
using System;
using System.Windows;
using System.Windows.Controls;

namespace C1.Silverlight
{
    public class C1NumericBox : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(C1NumericBox), null);

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, Math.Max(Minimum, Math.Min(Maximum, value))); }
        public double Minimum { get; set; }
        public double Maximum { get; set; } = double.MaxValue;
    }
}
