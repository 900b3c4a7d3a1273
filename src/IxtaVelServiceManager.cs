/*
 * A static dispatcher that maps operation ids to handlers. The handlers show the document
 * navigator strip, lock the console, check for a lock, expire the session or run the logout flow.
 * Logout asks for confirmation first. If the workspace changed or work items are waiting to be
 * saved, it shows a save dialog and defers the logout until that dialog closes. Otherwise it sends
 * the logout request at once and navigates to the Logout page. The static objLogin is created when
 * the logout key is pressed and used by both later steps, so those steps depend on that call
 * order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using C1.Silverlight;
using C1.Silverlight.Docking;
using Microsoft.Expression.Controls;
using IxtaVel.Common;
using System.Collections.Generic;

namespace IxtaVel
{
    public class IxtaVelServiceManager
    {
        /// <summary>
        /// Set only by HandleLogoutKeyPress. HandleLogoutReq and saveonlogout_Closed use it, so
        /// they must run after that call.
        /// </summary>
        static ClientLogin objLogin = null;
        /// <summary>
        /// An unknown id falls through the switch and does nothing, and param is not read.
        /// Exceptions thrown by a handler are logged rather than passed to the caller.
        /// </summary>
        public static void InvokeOperation(string OperationId, object[] param)
        {
            try
            {
                switch (OperationId)
                {
                    case "104":
                        HandleLogoutKeyPress();
                        break;

                    case "105":
                        HandleConsoleLockKeyPress();
                        break;

                    case "106":
                        HandleCheckForConsoleLockKeyPress();
                        break;

                    case "107":
                        HandleDocumentNavigatorKeyPress();
                        break;

                    case "103":
                        HandleSessionExpire();
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("IxtaVelServiceManager.cs", "InvokeMethod", ex);
            }
        }

        public static void HandleDocumentNavigatorKeyPress()
        {
            if (IxtaVelMenuManager.MainPage != null)
            {
                try
                {
                    // The navigator grid, its icon list and its menu list, by name.
                    Grid mainGrid = IxtaVelMenuManager.MainPage.grdDocumentNavigator;
                    PathListBox objLst = IxtaVelMenuManager.MainPage.pathListBox;
                    PathListBox objLstMenu = IxtaVelMenuManager.MainPage.verticalPathListBox;

                    // Acts only while the grid is collapsed, so pressing the key again while it is
                    // visible changes nothing here.
                    if (mainGrid.Visibility == Visibility.Collapsed)
                    {
                        mainGrid.Visibility = Visibility.Visible;

                        List<DocumentIcon> lstDocumentIcon = new List<DocumentIcon>();
                        List<Menu> lstMenu = new List<Menu>();
                        int i = 1;

                        foreach (UIEntity objUIEntity in UIManager.UIEntityList)
                        {
                            string strMenuId = objUIEntity.MenuId;
                            if (strMenuId.Contains("@"))
                                strMenuId = strMenuId.Substring(0, strMenuId.IndexOf("@"));

                            // Uses the same filter as DocumentNavigator: entries with base id 1001
                            // or 1002 are left out when their container is hidden.
                            if (!((strMenuId == "1001" && objUIEntity.UIContainer.DockMode != DockMode.Hidden)
                                || (strMenuId == "1002" && objUIEntity.UIContainer.DockMode != DockMode.Hidden))
                                && (strMenuId == "1001" || strMenuId == "1002"))
                                continue;

                            Menu objMenuCurrent = MenuManager.GetMenuEntity(strMenuId);

                            // A new Menu is built so that the numbered header below does not
                            // change the entity held by MenuManager. MenuId takes the full id with
                            // its suffix, so each open instance stays distinct.
                            Menu objMenu = new Menu()
                            {
                                AppMode = objMenuCurrent.AppMode,
                                Dock = objMenuCurrent.Dock,
                                DockGroupId = objMenuCurrent.DockGroupId,
                                GroupDock = objMenuCurrent.GroupDock,
                                ImageId = objMenuCurrent.ImageId,
                                IsGadget = objMenuCurrent.IsGadget,
                                IsModal = objMenuCurrent.IsModal,
                                IsMultipleAllowed = objMenuCurrent.IsMultipleAllowed,
                                IsMultipleContainer = objMenuCurrent.IsMultipleContainer,
                                IsPopUp = objMenuCurrent.IsPopUp,
                                IsSliding = objMenuCurrent.IsSliding,
                                IsVisible = objMenuCurrent.IsVisible,
                                MaxViews = objMenuCurrent.MaxViews,
                                MenuHeader = objMenuCurrent.MenuHeader,
                                MenuHeight = objMenuCurrent.MenuHeight,
                                MenuId = objUIEntity.MenuId,
                                MenuWidth = objMenuCurrent.MenuWidth,
                                ParentDockGroupId = objMenuCurrent.ParentDockGroupId,
                                ParentMenuId = objMenuCurrent.ParentMenuId,
                                ProductID = objMenuCurrent.ProductID,
                                ToolTip = objMenuCurrent.ToolTip,
                                UIContainerId = objMenuCurrent.UIContainerId,
                                BrowserMode = objMenuCurrent.BrowserMode,
                                BrowserURL = objMenuCurrent.BrowserURL
                            };

                            // Numbers only the entries that are listed, starting at 1. For
                            // example, the third listed entry with header "Orders" reads "3.
                            // Orders". A Header that is not a string makes the cast throw, and the
                            // exception is logged.
                            objMenu.MenuHeader = (i++).ToString() + ". " + (string)objUIEntity.UIControl.Header;

                            DocumentIcon objDocumentIcon = new DocumentIcon(objMenu);

                            lstDocumentIcon.Add(objDocumentIcon);

                            lstMenu.Add(objMenu);
                        }

                        // Both lists are filled in the same order, so index n of the icon list and
                        // of the menu list refer to the same document.
                        objLst.ItemsSource = lstDocumentIcon;
                        objLstMenu.ItemsSource = lstMenu;
                        objLst.SelectedIndex = 0;
                        objLst.Focus();
                        // Starts both path lists at the selected index 0 so that the icons and the
                        // menu titles stay aligned.
                        objLst.StartItemIndex = objLstMenu.StartItemIndex = objLst.SelectedIndex;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.WriteErrorLog("IxtaVelServiceManager.cs", "HandleDocumentNavigatorKeyPress", ex);
                }
            }
        }

        public static void HandleConsoleLockKeyPress()
        {
            ConsoleAutoLockHelper.LockConsole();
        }

        public static void HandleCheckForConsoleLockKeyPress()
        {
            ConsoleAutoLockHelper.CheckForLock();
        }
        
        public static void HandleLogoutKeyPress()
        {
            // A fresh login object is made on each press. IsUserLoggingOut is set before asking
            // and is reset in HandleLogoutReq if the user declines.
            objLogin = new ClientLogin();
            WorkItemManager.IsUserLoggingOut = true;
            MELBERENMessageBox.Show(ConfigManager.dMsgMaster["NNSL94"], ConfigManager.dMsgMaster["NNSL95"], C1MessageBoxButton.YesNoCancel, HandleLogoutReq);
        }

        private static void HandleLogoutReq(MessageBoxResult result)
        {

            try
            {
                // Only Yes logs out; No and Cancel both take the else branch and return focus.
                if (result == MessageBoxResult.Yes)
                {
                    bool blnHasWorkSpaceChanged = WSManager.HasWorkSpaceChanged();
                    Boolean blnHasWorkItemsToSave = false;
                    if (WorkItemManager.LstOfWorkItemsToSave != null && WorkItemManager.LstOfWorkItemsToSave.Count > 0)
                        blnHasWorkItemsToSave = true;
                    // Unsaved work defers the logout to saveonlogout_Closed, which runs once the
                    // modal dialog closes.
                    if (blnHasWorkSpaceChanged || blnHasWorkItemsToSave)
                    {
                        SaveOnLogout objSaveOnLogout = new SaveOnLogout(blnHasWorkSpaceChanged, blnHasWorkItemsToSave);
                        objSaveOnLogout.Closed += new EventHandler(saveonlogout_Closed);
                        objSaveOnLogout.Position(C1.Silverlight.Anchor.Center, UIManager.UIMainContainer, C1.Silverlight.Anchor.Center);
                        objSaveOnLogout.ShowModal();
                    }
                    else
                    {
                        // With nothing to save, the logout request is sent and the Logout page is
                        // filled from LogoutTextBoxObject.
                        objLogin.SendLogoutReq();
                        UINavigator.Navigate(new Logout() { FeedbackPhone = LogoutTextBoxObject.ContactNumber, FeedbackEmail = LogoutTextBoxObject.FeedbackEmail, WebSite = LogoutTextBoxObject.Website, ProductName = LogoutTextBoxObject.ProductName });
                    }

                }
                else
                {
                    WorkItemManager.IsUserLoggingOut = false;
                    // With more than two entities, focus goes through UIManager.SetFocus;
                    // otherwise it goes to the header container.
                    if(UIManager.UIEntityList.Count>2)
                    UIManager.SetFocus();
                    else
                    UIManager.UIHeaderContainer.Focus();
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("IxtaVelServiceManager.cs", "HandleLogoutReq", ex);
            }

        }
        /// <summary>
        /// Runs on any close of the save dialog, so in the code here the logout goes ahead however
        /// the dialog was closed.
        /// </summary>
        private static void saveonlogout_Closed(object sender, EventArgs e)
        {
            objLogin.SendLogoutReq();
            UINavigator.Navigate(new Logout() { FeedbackPhone = LogoutTextBoxObject.ContactNumber, FeedbackEmail = LogoutTextBoxObject.FeedbackEmail, WebSite = LogoutTextBoxObject.Website, ProductName = LogoutTextBoxObject.ProductName });
        }

        public static void HandleSessionExpire()
        {
            SessionManager.ExpireSession();
        }
    }
}
