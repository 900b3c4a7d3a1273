using System.Windows;
using System.Windows.Controls;
using C1.Silverlight.Docking;

namespace IxtaVel.Common;

#region Dock controls

/// <summary>The shell's dock area: one <see cref="MELBERENDockTabControl"/> per dock group.</summary>
public class MELBERENDockControl : C1DockControl { }

/// <summary>A dock group: tabs docked together on one side, floating or hidden.</summary>
public class MELBERENDockTabControl : C1DockTabControl
{
    public string DockGroupId { get; set; }

    /// <summary>Hides the group (DockMode Hidden, collapsed), as the order-entry panels start.</summary>
    public void SetVisibility()
    {
        DockMode = DockMode.Hidden;
        Visibility = Visibility.Collapsed;
    }
}

/// <summary>A document tab; its Content is the menu's screen.</summary>
public class MELBERENDockTabItem : C1DockTabItem
{
    public string MenuId { get; set; }
}

#endregion

#region MELBERENProgressBar

/// <summary>A busy indicator, hidden until <see cref="Show"/>.</summary>
public class MELBERENProgressBar : UserControl
{
    public MELBERENProgressBar()
    {
        Content = new ProgressBar() { IsIndeterminate = true };
        Visibility = Visibility.Collapsed;
    }

    public void Show() { Visibility = Visibility.Visible; }

    public void Hide() { Visibility = Visibility.Collapsed; }
}

#endregion

#region DocumentIcon

/// <summary>An open document in the document navigator: its header text, whose Tag is the tab's menu id.</summary>
public class DocumentIcon : UserControl
{
    public DocumentIcon(Menu objMenu)
    {
        Menu = objMenu;
        Content = IconText = new TextBlock() { Text = objMenu.MenuHeader, Tag = objMenu.MenuId };
    }

    public Menu Menu { get; private set; }

    public TextBlock IconText { get; private set; }

    public override string ToString() { return IconText.Text; }
}

#endregion
