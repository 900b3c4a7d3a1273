/*
 * A view-model node for a site-map menu that holds its header, id, child menus, a browser-mode
 * string and a size. SelectedMenu and IsOpen raise change notifications, while the other
 * properties do not. OnSelectChange hands the selected child's values to OpenMenu and marks that
 * child open. OpenMenu reads the mode from the first "|"-separated segment of the browser string
 * and sends the menu to the matching MenuManager call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using IxtaVel.Common;
using C1.Silverlight.Docking;
using System.Runtime.Serialization.Json;

namespace IxtaVel.BL
{
    public class SiteMapMenu : BaseViewModel
    {
        private string _sMenuHeader;
        public string MenuHeader
        {
            get { return _sMenuHeader; }
            set { _sMenuHeader = value; }
        }

        private string _sMenuId;
        public string MenuId
        {
            get { return _sMenuId; }
            set { _sMenuId = value; }
        }

        private List<SiteMapMenu> _lstSubMenus;
        public List<SiteMapMenu> SubMenus
        {
            get { return _lstSubMenus; }
            set { _lstSubMenus = value; }
        }

        private string _sBrowser;
        public string Browser
        {
            get { return _sBrowser; }
            set { _sBrowser = value; }
        }

        private double _dMenuHeight;
        public double MenuHeight
        {
            get { return _dMenuHeight; }
            set { _dMenuHeight = value; }
        }

        private double _dMenuWidth;
        public double MenuWidth
        {
            get { return _dMenuWidth; }
            set { _dMenuWidth = value; }
        }      

        /// <summary>
        /// Setting IsOpen raises a change notification even when the value is unchanged.
        /// </summary>
        private bool _isOpen = false;
        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                _isOpen = value;
                RaisePropertyChanged("IsOpen");
            }
        }

        private SiteMapMenu _selectedMenu;
        public SiteMapMenu SelectedMenu
        {
            get { return _selectedMenu; }
            set
            {
                _selectedMenu = value;
                RaisePropertyChanged("SelectedMenu");
            }
        }

        public void OnSelectChange()
        {
            // With no selection, nothing opens and IsOpen is left as it was.
            if (_selectedMenu != null)
            {
                OpenMenu(_selectedMenu.MenuId, _selectedMenu.Browser, _selectedMenu.MenuHeight, _selectedMenu.MenuWidth);
                _selectedMenu.IsOpen = true;
            }
        }

        public void OpenMenu(string strMenuId, string strBrowser, double dHeight, double dWidth)
        {
            // Enum.Parse ignores case here, so "thirdparty|x" parses as THIRDPARTY; a first
            // segment that names no BrowserMode makes Enum.Parse throw. A string with no "|" is
            // parsed whole.
            BrowserMode openMode = (BrowserMode)Enum.Parse(typeof(BrowserMode), strBrowser.Split('|')[0], true);
            if (openMode == BrowserMode.INTERNAL)
            {
                MenuManager.InvokeParentMenuInBrowser(strMenuId);
            }
            else if (openMode == BrowserMode.THIRDPARTY)
            {
                // THIRDPARTY needs a second segment; "ThirdParty|x" opens "x", but "ThirdParty"
                // alone throws on the index.
                string strUrl = strBrowser.Split('|')[1];
                MenuManager.InvokeThirdPartyMenu(strUrl, "hMain", dWidth, dHeight);
            }
            else
            {
                // Under any other mode, only a menu with no children is invoked; a parent menu
                // does nothing here.
                int nChildMenuCount = MenuManager.GetChildMenuList(strMenuId).Count();
                if (nChildMenuCount == 0)
                    MenuManager.InvokeMenu(strMenuId, null, null);
            }
        }
    }
}
