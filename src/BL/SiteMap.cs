/*
 * Builds a two-level menu tree for a site map from MenuManager's flat menu list, and opens a
 * menu's target when it is picked. The constructor groups top-level menus with their child menus
 * and appends an "Others" group of ungrouped menus. It takes each child's open flag from the UI
 * entities UIManager currently lists. HighlightOpen keeps those flags current afterwards, and
 * OpenParentMenu sends a childless parent to an in-app view, an external page or
 * MenuManager.InvokeMenu.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using GalaSoft.MvvmLight;
using IxtaVel.Common;
using C1.Silverlight.Docking;
using System.Linq;

namespace IxtaVel.BL
{
    public class SiteMap : BaseViewModel
    {
        SiteMapMenu _selectedParentMenu;

        /// <summary>
        /// Set only by the constructor: top-level menus in MenuManager order, then the "Others"
        /// group as the last entry.
        /// </summary>
        public List<SiteMapMenu> AllMenus { get; set; }

        public SiteMapMenu SelectedParentMenu
        {
            get
            {
                return _selectedParentMenu;
            }
            set
            {
                _selectedParentMenu = value;
                // A parent with no submenus opens at once when selected and is marked open. The
                // "Others" group, which has no MenuId, is never opened, even when empty.
                if (_selectedParentMenu != null && _selectedParentMenu.MenuId != null && !_selectedParentMenu.SubMenus.Any())
                {
                    OpenParentMenu(_selectedParentMenu.MenuId, _selectedParentMenu.Browser, _selectedParentMenu.MenuHeight, _selectedParentMenu.MenuWidth);
                    _selectedParentMenu.IsOpen = true;
                }
                RaisePropertyChanged("SelectedParentMenu");
            }
        }

        public SiteMap()
        {
            // Top-level menus are those with ParentMenuId "0". Their children come from
            // GetChildMenuList, and only the children get an IsOpen value at construction time.
            AllMenus = MenuManager.MenuList
                .Where(menu => menu.ParentMenuId.Equals("0"))
                .Select(menu => new SiteMapMenu
                {
                    MenuId = menu.MenuId,

                    MenuHeader = menu.MenuHeader,

                    Browser = menu.Browser,

                    MenuWidth = menu.MenuWidth,

                    MenuHeight = menu.MenuHeight,

                    SubMenus = MenuManager.GetChildMenuList(menu.MenuId).Select(submenu => new SiteMapMenu
                    {
                        MenuId = submenu.MenuId,

                        MenuHeader = submenu.MenuHeader,

                        IsOpen = IsMenuOpen(submenu.MenuId),

                        Browser = submenu.Browser,

                        MenuHeight = submenu.MenuHeight,

                        MenuWidth = submenu.MenuWidth
                    }).ToList()
                })
                .ToList();

            // Menus with ParentMenuId "NA" go into "Others" unless their id is in the
            // IsMenuExcluded list or their header is exactly "Chart".
            List<SiteMapMenu> otherMenus = new List<SiteMapMenu>(
                MenuManager.MenuList
                .Where(menu => menu.ParentMenuId.Equals("NA") && !IsMenuExcluded(menu.MenuId) && menu.MenuHeader != "Chart")
                .Select(menu => new SiteMapMenu
                {
                    MenuId = menu.MenuId,

                    MenuHeader = menu.MenuHeader,

                    IsOpen = IsMenuOpen(menu.MenuId),

                    Browser = menu.Browser,

                    MenuHeight = menu.MenuHeight,

                    MenuWidth = menu.MenuWidth
                })
                .ToList());

            AllMenus.Add(new SiteMapMenu { MenuHeader = "Others", SubMenus = otherMenus });
        }

        /// <summary>
        /// Drops any suffix from the first '@' on, so "2003@7" matches menu "2003". Only submenus
        /// are searched, including those under "Others", and the first match is used. An id with no
        /// match does nothing. menuId must not be null.
        /// </summary>
        public void HighlightOpen(string menuId, bool bIsHighlighted)
        {
            string newMenuId = menuId.Contains("@") ? menuId.Substring(0, menuId.IndexOf("@")) : menuId;
            SiteMapMenu openMenu = AllMenus.SelectMany(x => x.SubMenus).Where(x => x.MenuId == newMenuId).FirstOrDefault();
            if (openMenu != null)
            {
                openMenu.IsOpen = bIsHighlighted;
            }
        }

        private bool IsMenuOpen(string strMenuId)
        {
            // Compares ids after the same '@' trimming as HighlightOpen. Id "1001" counts as open
            // only when its container is not floating, id "1002" never counts, and any other id
            // counts when any entity has it.
            string sMenuId = UIManager.UIEntityList.Select(uientity => new { uientity, newMenuId = uientity.MenuId.Contains("@") ? uientity.MenuId.Substring(0, uientity.MenuId.IndexOf("@")) : uientity.MenuId })
                                                    .Where(a => strMenuId.Equals(a.newMenuId) && ((a.newMenuId == "1001" && a.uientity.UIContainer.DockMode != DockMode.Float) || (a.newMenuId != "1001" && a.newMenuId != "1002")))
                                                    .Select(a => a.uientity.MenuId).FirstOrDefault();
            return !string.IsNullOrEmpty(sMenuId);
        }

        private bool IsMenuExcluded(string strMenuId)
        {
            // The ids are joined by '$'. Split gives six entries, and Contains needs an exact
            // match.
            return "1001$1002$1005$1006$1007$1008".Split('$').Contains(strMenuId);
        }

        public void OpenParentMenu(string strMenuId, string strBrowser, double dHeight, double dWidth)
        {
            // strBrowser is a mode, optionally followed by '|' and a value. The mode is matched to
            // BrowserMode ignoring case; a name that is not a BrowserMode member makes Enum.Parse
            // throw.
            BrowserMode openMode = (BrowserMode)System.Enum.Parse(typeof(BrowserMode), strBrowser.Split('|')[0], true);
            if (openMode == BrowserMode.Internal)
            {
                MenuManager.InvokeParentMenuInBrowser(strMenuId);
            }
            else if (openMode == BrowserMode.HTML)
            {
                // For HTML the text after the first '|' is used as the page address, so
                // "HTML|page" passes "page". Width comes before height in this call.
                string url = strBrowser.Split('|')[1];
                MenuManager.InvokeThirdPartyMenu(url, "hMain", dWidth, dHeight);
            }
            else
            {
                // Any other mode starts the menu only when it has no child menus.
                if (MenuManager.GetChildMenuList(strMenuId).Count() == 0)
                    MenuManager.InvokeMenu(strMenuId, null, null);
            }
        }
    }
}
