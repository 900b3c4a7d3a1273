/*
 * Opens the screen for a menu id. InvokeMenu resolves or accepts a Common.Menu and dispatches on
 * the id to a handler. Every handler except the stock ticker asks UIManager for the menu's UI
 * entity and creates its content control only when it has none (or, for some, when a parameter
 * array is passed). It then selects the entity in its container. The stock ticker goes through the
 * static MainPage instead. Exceptions are logged and not rethrown.
 */
using System;
using C1.Silverlight.DataGrid;
using IxtaVel.Common;
using IxtaVel.BL;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;
using C1.Silverlight;

namespace IxtaVel
{
    public class IxtaVelMenuManager
    {
        /// <summary>
        /// A passed objMen is used through an 'as' cast, so anything that is not a Common.Menu
        /// becomes null; otherwise the menu is built from MenuManager.GetMenuEntity. Ids not listed
        /// in the switch, such as "201", do nothing beyond that lookup.
        /// </summary>
        static public void InvokeMenu(string sMenuId, object[] param, object objMen = null)
        {
            try
            {
                Common.Menu objMenu = (objMen == null) ? new Common.Menu(MenuManager.GetMenuEntity(sMenuId)) : objMen as Common.Menu;
                // Only "239", "222" and "291" forward param; the others get null, so the "param !=
                // null" rebuild branch in their handlers is never taken from this dispatcher.
                switch (sMenuId)
                {
                    case "240":
                        InvokeUserPreferences(objMenu, null);
                        break;
                    case "239":
                        InvokeMyMailbox(objMenu, param);
                        break;
                    case "222":
                        InvokeLogs(objMenu, param);
                        break;
                    case "225":
                        InvokePwdSettings(objMenu, null);
                        break;
                    // Unlike the other cases, this one is a literal name rather than a number.
                    case "Stock Ticker":
                        InvokeStockTicker(objMenu, null);
                        break;
                    case "255":
                        InvokeCustomHotkey(objMenu, null);
                        break;
                    case "291":
                        InvokeChangePassword(objMenu, param);
                        break;
                    case "1019":
                        InvokeSiteMap(objMenu, null);
                        break;
                }
            }
            catch (Exception ex)
            {
                // This catch also covers InvokeStockTicker, which has no try block of its own.
                LogManager.WriteErrorLog("IxtaVelMenuManager.cs", "InvokeMenu", ex);
            }
        }

        private static void InvokeMyMailbox(Common.Menu objMenu, object[] param)
        {
            try
            {
                UIEntity objUIEntity = UIManager.AddUIEntity(objMenu);
                // Content is created only when the entity has none; otherwise the existing screen
                // is just reselected.
                if (objUIEntity.UIControl.Content == null)
                {
                    objUIEntity.UIControl.Content = new MyMailbox();
                }
                objUIEntity.UIContainer.SelectedItem = objUIEntity.UIControl;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("IxtaVelMenuManager.cs", "InvokeMyMailbox", ex);
            }
        }

        private static void InvokeChangePassword(Common.Menu objMenu, object[] param)
        {
            try
            {
                UIEntity objUIEntity = UIManager.AddUIEntity(objMenu);
                if (objUIEntity.UIControl.Content == null)
                {
                    // The match on "ON" is exact and case-sensitive, so any other value, null
                    // included, gives the domestic screen. The choice is made only when content is
                    // first created, so a later config change does not replace an existing screen.
                    if (ConfigManager.CHANGEPWD_INTERNATIONAL_EXCH == "ON")
                        objUIEntity.UIControl.Content = new ChangePassword();
                    else
                        objUIEntity.UIControl.Content = new ChangePasswordDomestic();
                        
                }
                objUIEntity.UIContainer.SelectedItem = objUIEntity.UIControl;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("IxtaVelMenuManager.cs", "InvokeChangePassword", ex);
            }
        }

        private static void InvokeLogs(Common.Menu objMenu, object[] param)
        {
            try
            {
                UIEntity objUIEntity = UIManager.AddUIEntity(objMenu);
                // A non-null param forces a new InfoLogContainer even when content exists. For
                // example, InvokeMenu("222", new object[0]) rebuilds the screen, while
                // InvokeMenu("222", null) only reselects it.
                if (objUIEntity.UIControl.Content == null || param != null)
                {
                    objUIEntity.UIControl.Content = new InfoLogContainer();
                }
                objUIEntity.UIContainer.SelectedItem = objUIEntity.UIControl;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("IxtaVelMenuManager.cs", "InvokeLogs", ex);
            }
        }

        private static void InvokeUserPreferences(Common.Menu objMenu, object[] param)
        {
            try
            {
                UIEntity objUIEntity = UIManager.AddUIEntity(objMenu);
                if (objUIEntity.UIControl.Content == null || param != null)
                {
                    objUIEntity.UIControl.Content = new UserPreferences();
                }
                objUIEntity.UIContainer.SelectedItem = objUIEntity.UIControl;
                // This is set after selection on every call, so docking stays off even when the
                // entity is reused.
                objUIEntity.UIContainer.CanUserDock = false;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("IxtaVelMenuManager.cs", "InvokeUserPreferences", ex);
            }
        }

        private static void InvokePwdSettings(Common.Menu objMenu, object[] param)
        {
            try
            {
                UIEntity objUIEntity = UIManager.AddUIEntity(objMenu);
                if (objUIEntity.UIControl.Content == null || param != null)
                {
                    objUIEntity.UIControl.Content = new PasswordSettings();
                }
                objUIEntity.UIContainer.SelectedItem = objUIEntity.UIControl;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("IxtaVelMenuManager.cs", "InvokePwdSettings", ex);
            }
        }

        private static void InvokeSiteMap(Common.Menu objMenu, object[] param)
        {
            try
            {
                UIEntity objUIEntity = UIManager.AddUIEntity(objMenu);
                if (objUIEntity.UIControl.Content == null || param != null)
                {
                    objUIEntity.UIControl.Content = new SiteMap();
                }
                objUIEntity.UIContainer.SelectedItem = objUIEntity.UIControl;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("IxtaVelMenuManager.cs", "InvokeSiteMap", ex);
            }
        }

        private static void InvokeStockTicker(Common.Menu objMenu, object[] param)
        {
            // Does nothing while MainPage is unassigned.
            if (MainPage != null)
                MainPage.LoadStockTicker();
        }

        private static void InvokeCustomHotkey(Common.Menu objMenu, object[] param)
        {
            try
            {
                UIEntity objUIEntity = UIManager.AddUIEntity(objMenu);
                if (objUIEntity.UIControl.Content == null)
                {
                    objUIEntity.UIControl.Content = new CustomHotkey();
                }
                objUIEntity.UIContainer.SelectedItem = objUIEntity.UIControl;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("TradingMenuManager.cs", "InvokeCustomHotkey", ex);
            }
        }

        #region Members

        private static ClientLogin objLogin = null;
        /// <summary>
        /// Only InvokeStockTicker reads this here, and nothing in this class assigns it.
        /// </summary>
        public static IxtaVelMain MainPage = null;

        #endregion
    }
}
