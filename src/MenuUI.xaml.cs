/*
 * Builds the main menu bar. The constructor loads menu data, adds a radio button for each parent
 * menu whose product is allowed, and fills the sub-menu strip with the children of menu "1".
 * Clicking a parent that has children rebuilds the strip. Clicking one without children launches
 * it in the browser, as a third-party page, or as an in-app menu, based on the mode before the
 * first '|' in its content, while the earlier parent stays checked. Hovering Next or Previous
 * scrolls the strip every 100 ms by 7 units through a shared timer and _acceleration, and clicking
 * them jumps 500 units.
 */
namespace IxtaVel
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using IxtaVel.Common;

    public partial class MenuUI : UserControl
    {
        /// <summary>
        /// Holds the parent button whose children are shown in the strip. It is checked again after
        /// a childless parent is launched.
        /// </summary>
        RadioButton prevSelectedMenu = null;
        /// <summary>
        /// The amount added to the strip's horizontal offset on each timer tick or click; the sign
        /// sets the direction (+7 right, -7 left).
        /// </summary>
        private int _acceleration = 0;
        DispatcherTimer _thumbnailScrollTimer = new DispatcherTimer();
        bool _thumbnailScrollTimerStarted;
        public MenuUI()
        {
            InitializeComponent();
            try
            {
                // Menus must be loaded before SLMenus is tested and before the parent and child
                // lists are read.
                MenuManager.LoadMenus();
                if (MenuManager.SLMenus != null)
                {
                    foreach (Menu objMenu in MenuManager.GetParentMenuList())
                    {
                        bool inValid;
						
                        // Products 0, 10, 6 and 1 are always shown. Any other product is shown
                        // only if its id is a key in the user's allowed products list.
                        if (Convert.ToInt32(objMenu.ProductID) == 0 || Convert.ToInt32(objMenu.ProductID) == 10 || Convert.ToInt32(objMenu.ProductID) == 6)
                        {
                            inValid =  false;
                        }
                        else if (Convert.ToInt32(objMenu.ProductID) == 1)
                        {
                            inValid = false;
                        }
                        else if (User.AllowedProductsList.ContainsKey(objMenu.ProductID))
                        {
                            inValid = false;
                        }
                        else
                        {
                            inValid = true;
                        }
							
						if(inValid)
							continue;
							
                        RadioButton objParentMenuButton = new RadioButton();
                        // Tag holds the menu id, used later to look up children and to launch the
                        // menu. Content holds the Browser string that the click handler splits on
                        // '|'.
                        objParentMenuButton.Tag = objMenu.MenuId;
                        objParentMenuButton.Content = objMenu.Browser;
                        objParentMenuButton.DataContext = objMenu;
                        objParentMenuButton.Style = Application.Current.Resources["Radio_Menu"] as Style;
                        ParentMenuPanel.Children.Add(objParentMenuButton);
                        (ParentMenuPanel.Children[0] as RadioButton).IsChecked = true;
                        objParentMenuButton.Click += new RoutedEventHandler(objParentMenuButton_Click);
                    }
                    // If no parent passed the filter, Children[0] throws. The catch logs it, and
                    // the sub-menus and timer setup below are skipped.
                    prevSelectedMenu = (ParentMenuPanel.Children[0] as RadioButton);
                    // The first strip uses the children of menu "1", with the same alert,
                    // event-scanner, product and "Advance Chart" filters as the parent click
                    // handler.
                    foreach (Menu objSubMenu in MenuManager.GetChildMenuList("1"))
                    {
                        // The same menus stay hidden as when the parent is clicked.
                        if ((objSubMenu.MenuId == "236" || objSubMenu.MenuId == "237") && (ConfigManager.CONST_ALERT_ALLOWED == "OFF" || User.LoginMode == 1))
                            continue;
                        // The event scanner entry, id "269", is hidden when that feature is "OFF"
                        // or LoginMode is 1.
                        if (objSubMenu.MenuId == "269" && (ConfigManager.CONST_EVENT_SCANNER_ALLOWED == "OFF" || User.LoginMode == 1))
                            continue;
                        if (CheckProductAllowedForSubMenu(objSubMenu) && objSubMenu.MenuHeader != "Advance Chart")
                        {
                            MenuButton subMenuButton = new MenuButton(objSubMenu);
                            SubMenuPanel.Children.Add(subMenuButton);
                            subMenuButton.SubMenuButton.Click += new RoutedEventHandler(SubMenuButton_Click);
                        }
                    }
                    // At 100 ms per tick and a step of 7, hovering scrolls about 70 units per
                    // second.
                    _thumbnailScrollTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    _thumbnailScrollTimer.Tick += new EventHandler(_thumbnailScrollTimer_Tick);
                }
            }
            catch (Exception exp)
            {
                LogManager.WriteErrorLog("MenuUI.cs", "MenuUI.cs", exp);
            }

        }

        void objParentMenuButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton pMenu = sender as RadioButton;
                List<Menu> subMenuList = MenuManager.GetChildMenuList(pMenu.Tag.ToString());

                // A parent with children rebuilds the strip. A parent without children is launched
                // as a command instead.
                if (subMenuList.Count > 0)
                {
                    // The old buttons are removed before rebuilding, so entries from the previous
                    // parent do not build up.
                    SubMenuPanel.Children.Clear();

                    foreach (Menu objSubMenu in subMenuList)
                    {
                        if(objSubMenu.MenuId=="236" || objSubMenu.MenuId=="237") 
                        {
                            if(ConfigManager.CONST_ALERT_ALLOWED == "OFF" || User.LoginMode == 1)
                            {
                                continue;
                            }
                        }
                        if(objSubMenu.MenuId=="269") 
                        {
                            if(ConfigManager.CONST_EVENT_SCANNER_ALLOWED == "OFF" || User.LoginMode == 1)
                            {
                                continue;
                            }
                        }


                        if (CheckProductAllowedForSubMenu(objSubMenu))
                        {
                            if (objSubMenu.MenuHeader != "Advance Chart")
                            {
                                MenuButton subMenuButton = new MenuButton(objSubMenu);
                                SubMenuPanel.Children.Add(subMenuButton);
                                subMenuButton.SubMenuButton.Click += new RoutedEventHandler(SubMenuButton_Click);
                            }
                        }
                    }
                    // The strip returns to its left edge so the new entries are visible from the
                    // start.
                    thumbnailViewerScroller.ScrollToLeft();
                    prevSelectedMenu = pMenu;
                }
                else
                {
                    // A launch happens only when the clicked parent's Tag differs from the one
                    // whose children are shown; clicking that same parent again does nothing.
                    if (prevSelectedMenu.Tag.ToString() != pMenu.Tag.ToString())
                    {
                        string browserAndId = (string)pMenu.Content;

                        // The text before the first '|' is parsed into BrowserMode, ignoring case;
                        // for example, "m2|x.html" gives M2 and the file name x.html. An unknown
                        // mode throws, and the catch logs it.
                        BrowserMode browser = (BrowserMode)Enum.Parse(typeof(BrowserMode), browserAndId.Split('|')[0], true);
                        if (browser == BrowserMode.M1)
                            MenuManager.InvokeParentMenuInBrowser(pMenu.Tag.ToString());
                        else if (browser == BrowserMode.M2)
                        {
                            Menu tmpMenu = pMenu.DataContext as Menu;
                            string newHTMLFileName = browserAndId.Split('|')[1];
                            // The page opens in the window named "hMain", sized by the menu's
                            // MenuWidth and MenuHeight.
                            MenuManager.InvokeThirdPartyMenu(newHTMLFileName, "hMain", tmpMenu.MenuWidth, tmpMenu.MenuHeight);
                        }
                        else
                        {
                            MenuManager.InvokeMenu(pMenu.Tag.ToString(), null, null);
                        }
                        // The radio selection is moved back to the earlier parent, so the checked
                        // button still matches the strip's contents.
                        pMenu.IsChecked = false;
                        prevSelectedMenu.IsChecked = true;
                    }
                }
            }
            catch (Exception exp)
            {
                LogManager.WriteErrorLog("MenuUI.cs", "objParentMenuButton_Click", exp);
            }
        }

        void SubMenuButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sender is the inner button of a MenuButton. Its Content must be a
                // "mode|file" string, like a parent button's, or the cast or parse throws into the
                // catch.
                Button menu = sender as Button;
                string browserAndId = (string)menu.Content;

                BrowserMode browser = (BrowserMode)Enum.Parse(typeof(BrowserMode), browserAndId.Split('|')[0], true);
                if (browser == BrowserMode.M1)
                {
                    MenuManager.InvokeParentMenuInBrowser(menu.Tag.ToString());
                }
                else if (browser == BrowserMode.M2)
                {
                    string newHTMLFileName = browserAndId.Split('|')[1];
                    Menu tmpMenu = menu.DataContext as Menu;
                    MenuManager.InvokeThirdPartyMenu(newHTMLFileName, "hMain", tmpMenu.MenuWidth, tmpMenu.MenuHeight);
                }
                else
                {
                    MenuManager.InvokeMenu(menu.Tag.ToString(), null, null);
                }
            }
            catch (Exception exp)
            {
                LogManager.WriteErrorLog("MenuUI.cs", "SubMenuButton_Click", exp);
            }
        }

        /// <summary>
        /// On each tick the step is added to the offset. The timer stops only when offset plus step
        /// is zero or less, which happens near the left edge while scrolling left; scrolling right
        /// keeps ticking until the mouse leaves.
        /// </summary>
        private void _thumbnailScrollTimer_Tick(object sender, EventArgs e)
        {
            thumbnailViewerScroller.ScrollToHorizontalOffset(thumbnailViewerScroller.HorizontalOffset + _acceleration);
            if (thumbnailViewerScroller.HorizontalOffset + _acceleration <= 0) _thumbnailScrollTimer.Stop();
        }

        private void thumbnailViewer_MouseMove(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Handles both Next and Previous: the step is reset and then set to +7 or -7 by the button
        /// name. Because the flag is cleared just before the test, the timer restarts on every
        /// mouse-move event.
        /// </summary>
        private void Next_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                _acceleration = 0;
                _thumbnailScrollTimer.Stop();
                _thumbnailScrollTimerStarted = false;
                if (btn.Name == Next.Name) _acceleration = 7;
                else if (btn.Name == Previous.Name) _acceleration = -7;
                if (!_thumbnailScrollTimerStarted) _thumbnailScrollTimer.Start();
                _thumbnailScrollTimerStarted = true;
            }
            catch (Exception exp)
            {
                LogManager.WriteErrorLog("MenuUI.cs", "Next_MouseMove", exp);
            }
        }

        /// <summary>
        /// Leaving either button stops the scroll and clears the step, so a later tick does not
        /// move the strip.
        /// </summary>
        private void Next_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                _acceleration = 0;
                _thumbnailScrollTimer.Stop();
                _thumbnailScrollTimerStarted = false;
            }
            catch (Exception exp)
            {
                LogManager.WriteErrorLog("MenuUI.cs", "Next_MouseLeave", exp);
            }
        }

        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            _thumbnailScrollTimer.Stop();
            _thumbnailScrollTimerStarted = false;
            // Jumps 500 units left at once. The step is left at -500 while the timer is stopped,
            // and the next hover sets it back to ±7.
            _acceleration = -500;
            thumbnailViewerScroller.ScrollToHorizontalOffset(thumbnailViewerScroller.HorizontalOffset + _acceleration);

        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            _thumbnailScrollTimer.Stop();
            _thumbnailScrollTimerStarted = false;
            // Jumps 500 units right at once. As with Previous, the timer is stopped first so hover
            // scrolling does not add to the jump.
            _acceleration = 500;
            thumbnailViewerScroller.ScrollToHorizontalOffset(thumbnailViewerScroller.HorizontalOffset + _acceleration);
        }


        /// <summary>
        /// Only entries headed "MF" or "IPO" depend on the user's allowed products list. Every
        /// other header is allowed.
        /// </summary>
        private bool CheckProductAllowedForSubMenu(Menu objSubMenu)
        {
            if (objSubMenu.MenuHeader == "MF" || objSubMenu.MenuHeader == "IPO")
            {
                if (User.AllowedProductsList.ContainsKey(objSubMenu.ProductID))
                    return true;
                else
                    return false;
            }
            else
            {
                return true;
            }
        }
    }
}
