// Stand-in for ComponentOne's C1.Silverlight.Docking: C1DockControl (holds C1DockTabControls), C1DockTabControl
// (a C1TabControl docked on a side with its size and mode), C1DockTabItem and DockMode (headless: no docking layout,
// floating or sliding groups stay in the tree).
using System.Windows;
using System.Windows.Controls;

namespace C1.Silverlight.Docking
{
    /// <summary>Float is a stand-in alias of Floating (the shell names it).</summary>
    public enum DockMode { Docked, Floating, Sliding, Hidden, Float = Floating }

    public class C1DockControl : ItemsControl { }

    public class C1DockTabControl : C1TabControl
    {
        static DependencyProperty Reg(string name, System.Type type, object def)
            => DependencyProperty.Register(name, type, typeof(C1DockTabControl), new PropertyMetadata(def));

        public static readonly DependencyProperty DockProperty = Reg("Dock", typeof(Dock), Dock.Left);
        public static readonly DependencyProperty DockModeProperty = Reg("DockMode", typeof(DockMode), DockMode.Docked);
        public static readonly DependencyProperty DockWidthProperty = Reg("DockWidth", typeof(double), 200.0);
        public static readonly DependencyProperty DockHeightProperty = Reg("DockHeight", typeof(double), 200.0);
        public static readonly DependencyProperty ShowHeaderProperty = Reg("ShowHeader", typeof(bool), true);
        public static readonly DependencyProperty CanUserDockProperty = Reg("CanUserDock", typeof(bool), true);

        /// <summary>The side of the C1DockControl it is docked to.</summary>
        public Dock Dock { get => (Dock)GetValue(DockProperty); set => SetValue(DockProperty, value); }
        public DockMode DockMode { get => (DockMode)GetValue(DockModeProperty); set => SetValue(DockModeProperty, value); }
        public double DockWidth { get => (double)GetValue(DockWidthProperty); set => SetValue(DockWidthProperty, value); }
        public double DockHeight { get => (double)GetValue(DockHeightProperty); set => SetValue(DockHeightProperty, value); }
        public bool ShowHeader { get => (bool)GetValue(ShowHeaderProperty); set => SetValue(ShowHeaderProperty, value); }
        public bool CanUserDock { get => (bool)GetValue(CanUserDockProperty); set => SetValue(CanUserDockProperty, value); }

        protected override DependencyObject GetContainerForItemOverride() => new C1DockTabItem();
    }

    public class C1DockTabItem : C1TabItem { }
}
