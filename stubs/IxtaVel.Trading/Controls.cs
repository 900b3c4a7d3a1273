// Stand-in for product "1" (IxtaVel.Trading): the controls the shell loads from it (plain placeholders naming themselves)
// and its menu and service managers, which Common's MenuManager/ServiceManager find by type name.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using IxtaVel.Common;

namespace IxtaVel.Trading
{
    /// <summary>A placeholder: a panel whose first child is a TextBlock with the control's name.</summary>
    public class ProductPlaceholder : UserControl
    {
        protected readonly StackPanel Panel = new StackPanel();

        public ProductPlaceholder(string strName)
        {
            Name = strName.Replace(" ", "");
            Panel.Children.Add(new TextBlock { Text = strName });
            Content = Panel;
        }
    }

    /// <summary>The product's footer: its toggle button invokes the "Stock Ticker" menu (the shell unchecks it on removal).</summary>
    public class Footer : ProductPlaceholder
    {
        public readonly ToggleButton StockTickerToggle = new ToggleButton { Name = "tglStockTicker", Content = "Stock Ticker" };

        public Footer() : base("Footer")
        {
            StockTickerToggle.Click += new RoutedEventHandler((s, e) => MenuManager.InvokeMenu("Stock Ticker", null, null));
            Panel.Children.Add(StockTickerToggle);
        }
    }

    public class Header : ProductPlaceholder { public Header() : base("Header") { } }
    public class StockTickerControl : ProductPlaceholder { public StockTickerControl() : base("StockTickerControl") { } }
    public class Communicator : ProductPlaceholder { public Communicator() : base("Communicator") { } }
    public class UserMWPreferences : ProductPlaceholder { public UserMWPreferences() : base("UserMWPreferences") { } }
    public class UserOrderPreferences : ProductPlaceholder { public UserOrderPreferences() : base("UserOrderPreferences") { } }
    public class UserPivotPointPreferences : ProductPlaceholder { public UserPivotPointPreferences() : base("UserPivotPointPreferences") { } }
    public class UserOptionsChainPreferences : ProductPlaceholder { public UserOptionsChainPreferences() : base("UserOptionsChainPreferences") { } }

    /// <summary>Opens the product's menus as dock tabs titled by the menu, each showing a placeholder with the menu's header.</summary>
    public static class TradingMenuManager
    {
        public static void InvokeMenu(string sMenuId, object[] param, object objMenu)
        {
            try
            {
                Menu objKnown = (objMenu as Menu) ?? MenuManager.GetMenuEntity(sMenuId) ?? new Menu { MenuId = sMenuId, MenuHeader = sMenuId, ProductID = "1", IsVisible = true };
                UIEntity objUIEntity = UIManager.AddUIEntity(new Menu(objKnown));
                if (objUIEntity.UIControl.Content == null) objUIEntity.UIControl.Content = new ProductPlaceholder(objKnown.MenuHeader);
                objUIEntity.UIContainer.SelectedItem = objUIEntity.UIControl;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("TradingMenuManager.cs", "InvokeMenu", ex);
            }
        }
    }

    /// <summary>Takes the shell's operations: 101 (subscribe again), 102 (console locked: stop), 130 (the user's preferences table).</summary>
    public static class TradingServiceManager
    {
        public static bool IsSubscribed = true;
        public static object Preferences;
        public static string LastOperationId;

        public static void InvokeOperation(string strOperationId, object[] param)
        {
            LastOperationId = strOperationId;
            if (strOperationId == "101" || strOperationId == "102") IsSubscribed = strOperationId == "101";
            else if (strOperationId == "130") Preferences = param != null && param.Length > 0 ? param[0] : null;
        }
    }
}
