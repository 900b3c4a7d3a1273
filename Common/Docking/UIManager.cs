using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using C1.Silverlight;
using C1.Silverlight.Docking;

namespace IxtaVel.Common;

/// <summary>An open menu: its tab and the dock group holding it.</summary>
public class UIEntity
{
    public string MenuId { get; set; }
    public Menu Menu { get; set; }
    public object[] Params { get; set; }
    public MELBERENDockTabItem UIControl { get; set; }
    public MELBERENDockTabControl UIContainer { get; set; }
}

/// <summary>
/// The open menus of the dock area: one tab per menu unless the menu allows several, grouped by
/// DockGroupId; focus; the workspace view of the tabs. Closing a tab raises <see cref="MenuClosed"/>.
/// </summary>
public static class UIManager
{
    #region Members

    public delegate void MenuClosedHandler(string menuId);

    public static event MenuClosedHandler MenuClosed;

    private static MELBERENDockControl objMainContainer;
    private static UIEntity objFocusedEntity;
    internal static object[] objPendingParams;

    public static Control UIHeaderContainer;
    public static MELBERENDockTabControl UIGadgetContainer;
    public static List<UIEntity> UIEntityList = new List<UIEntity>();
    public static List<MELBERENDockTabControl> UIContainerList = new List<MELBERENDockTabControl>();

    public static MELBERENDockControl UIMainContainer
    {
        get { return objMainContainer; }
        set { objMainContainer = value; HotkeyManager.Attach(value); }
    }

    #endregion

    #region Entities

    /// <summary>
    /// The tab of a menu: the open one unless the menu allows several (up to MaxViews), else a new
    /// tab ("id@n" for multiples) in the menu's group (GroupDock + DockGroupId) or in a new group
    /// docked, sized and shown as the menu says; raises MenuManager.MenuOpened for a new tab.
    /// </summary>
    public static UIEntity AddUIEntity(Menu objMenu)
    {
        string strBaseId = BaseId(objMenu.MenuId), strMenuId = objMenu.MenuId;
        List<UIEntity> lstOpen = UIEntityList.Where(a => BaseId(a.MenuId) == strBaseId).ToList();
        if (lstOpen.Count > 0 && (!objMenu.IsMultipleAllowed || (objMenu.MaxViews > 0 && lstOpen.Count >= objMenu.MaxViews)))
        {
            UIEntity objOpen = lstOpen.FirstOrDefault(a => a.MenuId == strMenuId) ?? lstOpen.Last();
            ManageFocus(objOpen);
            return objOpen;
        }
        if (objMenu.IsMultipleAllowed && (!strMenuId.Contains("@") || lstOpen.Any(a => a.MenuId == strMenuId)))
        {
            int iNumber = 1;
            while (lstOpen.Any(a => a.MenuId == strBaseId + "@" + iNumber)) iNumber++;
            strMenuId = strBaseId + "@" + iNumber;
        }
        string strName = strMenuId.Replace("@", "_").Replace(" ", "_");
        MELBERENDockTabControl objContainer = objMenu.GroupDock && !string.IsNullOrEmpty(objMenu.DockGroupId) ? UIContainerList.FirstOrDefault(a => a.DockGroupId == objMenu.DockGroupId) : null;
        if (objContainer == null)
        {
            objContainer = new MELBERENDockTabControl()
            {
                Name = "dtc" + strName,
                DockGroupId = string.IsNullOrEmpty(objMenu.DockGroupId) ? strMenuId : objMenu.DockGroupId,
                Dock = objMenu.Dock,
                DockWidth = objMenu.MenuWidth,
                DockHeight = objMenu.MenuHeight,
                DockMode = !objMenu.IsVisible ? DockMode.Hidden : (objMenu.IsPopUp ? DockMode.Float : DockMode.Docked),
                Visibility = objMenu.IsVisible ? Visibility.Visible : Visibility.Collapsed
            };
            objContainer.TabItemClosed += new EventHandler<SourcedEventArgs>(objContainer_TabItemClosed);
            objContainer.SelectionChanged += new SelectionChangedEventHandler(objContainer_SelectionChanged);
            if (objMainContainer != null) objMainContainer.Items.Add(objContainer);
            UIContainerList.Add(objContainer);
            if (objMenu.IsGadget) UIGadgetContainer = objContainer;
        }
        MELBERENDockTabItem objItem = new MELBERENDockTabItem() { Header = objMenu.MenuHeader, MenuId = strMenuId, Name = "dti" + strName };
        objContainer.Items.Add(objItem);
        objContainer.SelectedItem = objItem;
        UIEntity objEntity = new UIEntity() { MenuId = strMenuId, Menu = new Menu(objMenu) { MenuId = strMenuId }, Params = objPendingParams, UIControl = objItem, UIContainer = objContainer };
        UIEntityList.Add(objEntity);
        ManageFocus(objEntity);
        MenuManager.RaiseMenuOpened(strMenuId);
        return objEntity;
    }

    /// <summary>The entity of a menu id: an exact match, else the first tab of that menu; null when none.</summary>
    public static UIEntity GetUIEntity(string strMenuId)
    {
        return strMenuId == null ? null : UIEntityList.FirstOrDefault(a => a.MenuId == strMenuId) ?? UIEntityList.FirstOrDefault(a => BaseId(a.MenuId) == BaseId(strMenuId));
    }

    /// <summary>Removes a tab's entity (and its group when empty) and raises <see cref="MenuClosed"/>.</summary>
    public static void RemoveUIEntity(UIEntity objEntity)
    {
        if (objEntity == null || !UIEntityList.Remove(objEntity)) return;
        MELBERENDockTabControl objContainer = objEntity.UIContainer;
        objContainer.Items.Remove(objEntity.UIControl);
        if (objContainer.Items.Count == 0)
        {
            if (objMainContainer != null) objMainContainer.Items.Remove(objContainer);
            UIContainerList.Remove(objContainer);
            if (UIGadgetContainer == objContainer) UIGadgetContainer = null;
        }
        if (objFocusedEntity == objEntity) objFocusedEntity = UIEntityList.LastOrDefault();
        if (MenuClosed != null) MenuClosed(objEntity.MenuId);
    }

    private static void objContainer_TabItemClosed(object sender, SourcedEventArgs e)
    {
        try
        {
            RemoveUIEntity(UIEntityList.FirstOrDefault(a => a.UIControl == e.Source));
        }
        catch (Exception ex)
        {
            LogManager.WriteErrorLog("UIManager.cs", "objContainer_TabItemClosed", ex);
        }
    }

    private static void objContainer_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ManageFocus(UIEntityList.FirstOrDefault(a => a.UIContainer == sender && a.UIControl == a.UIContainer.SelectedItem));
    }

    /// <summary>Removes every dock group and entity, raising <see cref="MenuClosed"/> for each entity.</summary>
    public static void RemoveAllUIContainer()
    {
        List<UIEntity> lstEntities = UIEntityList.ToList();
        if (objMainContainer != null) objMainContainer.Items.Clear();
        UIContainerList.Clear();
        UIEntityList.Clear();
        UIGadgetContainer = null;
        objFocusedEntity = null;
        foreach (UIEntity objEntity in lstEntities)
            if (MenuClosed != null) MenuClosed(objEntity.MenuId);
    }

    #endregion

    #region Focus

    /// <summary>Makes an entity the one <see cref="SetFocus()"/> focuses.</summary>
    public static void ManageFocus(UIEntity objEntity)
    {
        if (objEntity != null) objFocusedEntity = objEntity;
    }

    /// <summary>Selects the current entity's tab and focuses its screen (DefaultFocusElement); the header when no tab is open.</summary>
    public static void SetFocus()
    {
        try
        {
            UIEntity objEntity = UIEntityList.Contains(objFocusedEntity) ? objFocusedEntity : UIEntityList.LastOrDefault();
            if (objEntity == null)
            {
                if (UIHeaderContainer != null) UIHeaderContainer.Focus();
                return;
            }
            objEntity.UIContainer.SelectedItem = objEntity.UIControl;
            object objScreen = objEntity.UIControl.Content;
            if (objScreen is FTUserControl) ((FTUserControl)objScreen).FocusDefault();
            else ((objScreen as Control) ?? objEntity.UIControl).Focus();
        }
        catch (Exception ex)
        {
            LogManager.WriteErrorLog("UIManager.cs", "SetFocus", ex);
        }
    }

    /// <summary>Makes the tab of a menu current and focuses it.</summary>
    public static void SetFocus(Menu objMenu)
    {
        UIEntity objEntity = objMenu == null ? null : GetUIEntity(objMenu.MenuId);
        if (objEntity == null) return;
        ManageFocus(objEntity);
        SetFocus();
    }

    #endregion

    #region Workspace

    /// <summary>
    /// The workspace view of a dock area's tabs in opening order: each menu with its group's dock side, size and
    /// visibility (floating groups get the default side). Gadgets only when asked; a product or parent menu id (when given) limits the list.
    /// </summary>
    public static List<UIFactoryObject> GetUIFactoryObjects(MELBERENDockControl objDockControl, bool bIncludeGadgets, string strProductId, string strParentMenuId, Dock enmDefaultDock)
    {
        List<UIFactoryObject> lstObjects = new List<UIFactoryObject>();
        foreach (UIEntity objEntity in UIEntityList)
        {
            MELBERENDockTabControl objGroup = objEntity.UIContainer;
            if ((objDockControl != null && !objDockControl.Items.Contains(objGroup)) || (!bIncludeGadgets && objEntity.Menu.IsGadget)
                || (strProductId != null && objEntity.Menu.ProductID != strProductId) || (strParentMenuId != null && objEntity.Menu.ParentMenuId != strParentMenuId)) continue;
            bool bFloat = objGroup.DockMode == DockMode.Float, bGrouped = objGroup.Items.Count > 1;
            Menu objMenu = new Menu(objEntity.Menu)
            {
                MenuHeader = Convert.ToString(objEntity.UIControl.Header, CultureInfo.InvariantCulture),
                Dock = bFloat ? enmDefaultDock : objGroup.Dock,
                MenuWidth = objGroup.DockWidth,
                MenuHeight = objGroup.DockHeight,
                IsVisible = objGroup.DockMode != DockMode.Hidden,
                IsPopUp = bFloat,
                DockGroupId = bGrouped ? objGroup.DockGroupId : objEntity.Menu.DockGroupId,
                GroupDock = bGrouped || objEntity.Menu.GroupDock
            };
            lstObjects.Add(new UIFactoryObject() { MenuItem = objMenu, Params = objEntity.Params, IsSelected = objGroup.SelectedItem == objEntity.UIControl });
        }
        return lstObjects;
    }

    /// <summary>"WidthxHeight" of the application's area, e.g. "1280x1024"; "1024x768" when unknown.</summary>
    public static string GetScreenResolution()
    {
        System.Windows.Interop.Content objContent = Application.Current.Host.Content;
        if (objContent == null || objContent.ActualWidth <= 0 || objContent.ActualHeight <= 0) return "1024x768";
        return string.Format(CultureInfo.InvariantCulture, "{0:0}x{1:0}", objContent.ActualWidth, objContent.ActualHeight);
    }

    /// <summary>A menu id without its "@n" suffix.</summary>
    public static string BaseId(string strMenuId)
    {
        return strMenuId == null || !strMenuId.Contains("@") ? strMenuId : strMenuId.Substring(0, strMenuId.IndexOf("@"));
    }

    #endregion
}
