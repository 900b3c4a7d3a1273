using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Browser;
using C1.Silverlight;
using IxtaVel.Common.LanteTorWCF;

namespace IxtaVel.Common;

/// <summary>
/// The user's menus (from the site) and their opening: a menu goes to the product that owns it,
/// whose type "&lt;prefix&gt;MenuManager" (product "0": IxtaVel.IxtaVelMenuManager, "1":
/// IxtaVel.Trading.TradingMenuManager) is found by reflection and has a static InvokeMenu(string, object[], object).
/// </summary>
public static class MenuManager
{
    #region Members

    public delegate void MenuOpenedHandler(string menuId);

    public static event MenuOpenedHandler MenuOpened;

    public static event EventHandler MenusLoaded;

    public static List<Menu> SLMenus;

    public static bool IsLoaded;

    private static bool bLoading;
    private static readonly Dictionary<string, string> dManagerPrefix = new Dictionary<string, string> { { "0", "IxtaVel.IxtaVel" }, { "1", "IxtaVel.Trading.Trading" } };

    #endregion

    #region Lists

    public static List<Menu> MenuList { get { return SLMenus ?? new List<Menu>(); } }

    /// <summary>The menu-bar parents (ParentMenuId "0").</summary>
    public static List<Menu> GetParentMenuList() { return GetChildMenuList("0"); }

    /// <summary>The children of a menu, in the site's order.</summary>
    public static List<Menu> GetChildMenuList(string strParentMenuId)
    {
        return MenuList.Where(a => a.ParentMenuId == strParentMenuId && a.MenuId != strParentMenuId).ToList();
    }

    /// <summary>The menu of an id ("@n" ignored); null when unknown.</summary>
    public static Menu GetMenuEntity(string strMenuId)
    {
        string strId = UIManager.BaseId(strMenuId);
        return MenuList.FirstOrDefault(a => a.MenuId == strId);
    }

    #endregion

    #region Loading

    /// <summary>Asks the site for the user's menus (operation GetMenus) unless loaded or asked; <see cref="MenusLoaded"/> follows.</summary>
    public static void LoadMenus()
    {
        if (IsLoaded || bLoading) return;
        bLoading = true;
        WCFClient objClient = new WCFClient();
        objClient.GetMenusCompleted += new EventHandler<ServiceCompletedEventArgs>(objClient_GetMenusCompleted);
        objClient.GetMenusAsync(User.OCToken, User.OCTransactionId);
    }

    private static void objClient_GetMenusCompleted(object sender, ServiceCompletedEventArgs e)
    {
        try
        {
            (sender as WCFClient).CloseAsync();
            if (e.Error == null)
            {
                CommonMethods.ValidateSession(e.Result);
                GridDataTable objTable = GridDataTable.GenerateGridDataTable(e.Result.ResponseSLDataSet, false);
                if (objTable != null) SLMenus = objTable.lstGridDataRows.Select(ToMenu).ToList();
            }
        }
        catch (Exception ex)
        {
            LogManager.WriteErrorLog("MenuManager.cs", "objClient_GetMenusCompleted", ex);
        }
        bLoading = false;
        IsLoaded = true;
        if (MenusLoaded != null) MenusLoaded(null, EventArgs.Empty);
    }

    private static Menu ToMenu(Dictionary<string, object> dRow)
    {
        Menu objMenu = new Menu();
        foreach (PropertyInfo objProp in typeof(Menu).GetProperties().Where(p => p.CanWrite))
        {
            object objCell;
            string strValue = dRow.TryGetValue(objProp.Name, out objCell) ? Convert.ToString(objCell, CultureInfo.InvariantCulture) : null;
            if (string.IsNullOrEmpty(strValue)) continue;
            Type objType = objProp.PropertyType;
            objProp.SetValue(objMenu, objType == typeof(bool) ? strValue == "1" || strValue.Equals("true", StringComparison.OrdinalIgnoreCase)
                : objType.IsEnum ? Enum.Parse(objType, strValue, true) : Convert.ChangeType(strValue, objType, CultureInfo.InvariantCulture));
        }
        return objMenu;
    }

    #endregion

    #region Opening

    /// <summary>Hands a menu to the product owning it (its ProductID; "0" when unknown); the parameters reach its tab.</summary>
    public static void InvokeMenu(string sMenuId, object[] param, object objMenu)
    {
        try
        {
            Menu objKnown = GetMenuEntity(sMenuId) ?? objMenu as Menu;
            string strProductId = objKnown == null || string.IsNullOrEmpty(objKnown.ProductID) ? "0" : objKnown.ProductID;
            if (strProductId != "0" && !User.IsProductAllowed(strProductId)) return;
            MethodInfo objMethod = GetManagerMethod(strProductId, "MenuManager", "InvokeMenu");
            if (objMethod == null) throw new InvalidOperationException("No menu manager for product " + strProductId);
            UIManager.objPendingParams = param;
            try { objMethod.Invoke(null, new object[] { sMenuId, param, objMenu }); }
            finally { UIManager.objPendingParams = null; }
        }
        catch (Exception ex)
        {
            LogManager.WriteErrorLog("MenuManager.cs", "InvokeMenu", ex);
        }
    }

    /// <summary>Opens a menu the way its BrowserMode says (menu hotkeys); a parent with submenus does nothing.</summary>
    public static void OpenMenu(string sMenuId)
    {
        Menu objMenu = GetMenuEntity(sMenuId);
        if (objMenu != null && objMenu.BrowserMode == BrowserMode.M1) InvokeParentMenuInBrowser(sMenuId);
        else if (objMenu != null && objMenu.BrowserMode == BrowserMode.M2) InvokeThirdPartyMenu(objMenu.BrowserURL, "hMain", objMenu.MenuWidth, objMenu.MenuHeight);
        else if (GetChildMenuList(sMenuId).Count == 0) InvokeMenu(sMenuId, null, null);
    }

    /// <summary>Opens a menu in the product's page "{site}IxtaVelAllied.aspx?MenuId=..." (page script, or a window out of browser).</summary>
    public static void InvokeParentMenuInBrowser(string sMenuId)
    {
        Menu objMenu = GetMenuEntity(sMenuId) ?? new Menu() { MenuHeader = sMenuId };
        string strUrl = CommonMethods.GetSiteRoot() + "IxtaVelAllied.aspx?MenuId=" + sMenuId + "&UserID=" + User.UserId + "&GroupId=" + User.GroupId
            + "&OCToken=" + User.OCToken + "&ManagerId=" + User.ManagerIP + "&UserCode=" + User.UserCode + "&GroupCode=" + User.GroupCode + "&Product=LanteTor";
        OpenPage(strUrl, "Menu" + sMenuId, objMenu.MenuHeader, objMenu.MenuWidth, objMenu.MenuHeight);
    }

    /// <summary>Opens a third-party page (absolute, or relative to the site) in the named window (page script, or a window out of browser).</summary>
    public static void InvokeThirdPartyMenu(string strUrl, string strTarget, double dWidth, double dHeight)
    {
        if (!Uri.IsWellFormedUriString(strUrl, UriKind.Absolute)) strUrl = CommonMethods.GetSiteRoot() + (strUrl ?? string.Empty).TrimStart('/');
        OpenPage(strUrl, strTarget, strTarget, dWidth, dHeight);
    }

    private static void OpenPage(string strUrl, string strName, string strHeader, double dWidth, double dHeight)
    {
        try
        {
            bool bSized = dWidth > 0 && dHeight > 0;
            if (!Application.Current.IsRunningOutOfBrowser)
            {
                HtmlPage.Window.Invoke("InvokeFooterMenus", strUrl, strName, strHeader, bSized ? (object)dWidth : null, bSized ? (object)dHeight : null);
                return;
            }
            LanteTorAllied objWindow = new LanteTorAllied(strUrl) { Header = strHeader, Width = bSized ? dWidth : 800, Height = bSized ? dHeight : 500 };
            objWindow.Position(Anchor.Center, Application.Current.RootVisual as FrameworkElement, Anchor.Center);
            objWindow.ShowModal();
        }
        catch (Exception ex)
        {
            LogManager.WriteErrorLog("MenuManager.cs", "OpenPage", ex);
        }
    }

    /// <summary>The static method of a product's manager type ("MenuManager"/"ServiceManager"); null when not loaded.</summary>
    internal static MethodInfo GetManagerMethod(string strProductId, string strKind, string strMethod)
    {
        string strPrefix;
        if (!dManagerPrefix.TryGetValue(strProductId, out strPrefix)) return null;
        Type objType = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(strPrefix + strKind, false)).FirstOrDefault(t => t != null);
        return objType == null ? null : objType.GetMethod(strMethod, BindingFlags.Public | BindingFlags.Static);
    }

    internal static void RaiseMenuOpened(string strMenuId)
    {
        if (MenuOpened != null) MenuOpened(strMenuId);
    }

    #endregion
}
