/*
 * Hosts the application's main shell. The constructor registers the page with the menu and header
 * helpers, clears work items, records user activity, and wires the mouse and logout events. In the
 * browser, it also marks the hosting HTML page as running, then applies any configured title,
 * addendum notice, trading footer and notice window. When the layout root loads, the UI manager
 * gets the dock container and header, a progress bar shows, and the workspace loads; once
 * WorkSpaceLoaded fires, the bar hides and the handler is detached. Key handlers drive a document
 * navigator: while it is visible, Ctrl-based keys cycle its selection and releasing Ctrl activates
 * the chosen document.
 */
namespace IxtaVel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Resources;
    using System.Windows.Threading;
    using C1.Silverlight;
    using C1.Silverlight.DataGrid;
    using SLDataContracts.WorkspaceService;
    using System.Xml.Linq;
    using System.Windows.Browser;
    using IxtaVel.Common;

    public partial class IxtaVelMain : UserControl
    {
        public IxtaVelMain()
        {
            // The whole constructor shares one catch, so an exception in any step is logged and
            // every step after it is skipped.
            try
            {
                InitializeComponent();

                IxtaVelMenuManager.MainPage = this;
                WorkItemManager.ClearItems();
                Header.HeaderUC.MainPage = this;
                HeaderMini.HeaderUC.MainPage = this;
                User.LastUserActivityTime = System.DateTime.Now;

                MouseMove += new MouseEventHandler(IxtaVelMain_MouseMove);

                this.Unloaded += new RoutedEventHandler(IxtaVelMain_Unloaded);
                this.Header.HeaderUC.OnLogout += new EventHandler(Header_OnLogout);
                this.HeaderMini.HeaderUC.OnLogout += new EventHandler(Header_OnLogout);
                //Let the browser know that the application is running
               if(!App.Current.IsRunningOutOfBrowser)
               {
                    HtmlDocument doc = HtmlPage.Document;
                    // If the page has no element with this id, the call returns null and
                    // SetAttribute throws. The outer catch then logs it, so the title, addendum,
                    // footer and notice steps do not run.
                    HtmlElement RunningFlag = doc.GetElementById("RunningFlag");
                    RunningFlag.SetAttribute("value", "1");
                }
                // The text set in XAML is replaced only when the configured title is non-empty.
                if (!string.IsNullOrEmpty(ConfigManager.MAIN_PAGE_TITLE_SILVERLIGHT)) prdBrandNameWithVers.Text = ConfigManager.MAIN_PAGE_TITLE_SILVERLIGHT;
                GetAddendums();
                LoadProductFooter();
                GetNoticePage();
            }
            catch (Exception exp)
            {
                LogManager.WriteErrorLog("IxtaVelMain.cs", "IxtaVelMain", exp);
            }
        }

        private void LoadProductFooter()
        {
            // The footer is loaded only when product "1" is allowed for the user; otherwise the
            // footer panel stays empty.
            if (User.IsProductAllowed("1")) ProductFooter.Children.Add(ProductXAPLoader.LoadControl("1", "IxtaVel.Trading", "Footer"));
        }

        void IxtaVelMain_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Every mouse move runs the auto-lock check, and any exception from it is discarded
        /// without logging.
        /// </summary>
        void IxtaVelMain_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                ConsoleAutoLockHelper.CheckForLock();
            }
            catch (Exception)
            {
            }
        }

        void Header_OnLogout(object sender, EventArgs e)
        {
            // The logout page is filled from LogoutTextBoxObject's contact number, feedback email,
            // website and product name.
            UINavigator.Navigate(new Logout() { FeedbackPhone = LogoutTextBoxObject.ContactNumber, FeedbackEmail = LogoutTextBoxObject.FeedbackEmail, WebSite = LogoutTextBoxObject.Website, ProductName = LogoutTextBoxObject.ProductName });
        }

        /// <summary>
        /// Toggles the stock ticker. If the root grid holds no control of that type, one is loaded
        /// and added; otherwise the existing one is removed and the footer's toggle button is
        /// unchecked.
        /// </summary>
        public void LoadStockTicker()
        {
            if (User.IsProductAllowed("1"))
            {
                // Types are matched by their full name string, so this check needs no compile-time
                // reference to the ticker type that ProductXAPLoader loads at run time.
                int count = LayoutRoot.Children.Where(a => a.GetType().ToString() == "IxtaVel.Trading.StockTickerControl").Count();
                System.Windows.Controls.UserControl stockTickerControl;

                if (count == 0)
                {
                    stockTickerControl = ProductXAPLoader.LoadControl("1", "IxtaVel.Trading", "StockTickerControl");

                    // The ticker goes to grid row 1 only when the setting is exactly "ON"; any
                    // other value, including "on", puts it in row 3.
                    Grid.SetRow(stockTickerControl, ConfigManager.ENABLE_STOCKTICKER_TOPPOSITION == "ON" ? 1 : 3);

                    // A z-index of 80 draws the ticker above siblings in the same grid that have a
                    // lower z-index.
                    Canvas.SetZIndex(stockTickerControl, 80);
                    LayoutRoot.Children.Add(stockTickerControl);
                }
                else
                {
                    stockTickerControl = LayoutRoot.Children.Where(a => a.GetType().ToString() == "IxtaVel.Trading.StockTickerControl").First() as System.Windows.Controls.UserControl;
                    LayoutRoot.Children.Remove(stockTickerControl);
                    try
                    {
                        // When the helper finds a toggle button in the footer, it is reset to
                        // unchecked so its state agrees with the ticker having been removed.
                        ToggleButton toggleButton = ProductFooter.GetChild<ToggleButton>();
                        if (toggleButton != null) toggleButton.IsChecked = false;
                    }
                    catch (Exception exp)
                    {
                        LogManager.WriteErrorLog("IxtaVelMain.cs", "LoadStockTicker", exp);
                    }
                }
            }
        }

        void PopulateUIManager()
        {
            UIManager.UIMainContainer = this.dDockContainer;
            UIManager.UIHeaderContainer = Header;
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // Called first so UIManager already holds the dock container and header before the
            // workspace starts loading.
            PopulateUIManager();
            progressBarIxtaVelMain.Show();
            // The handler is attached before LoadWorkSpace so the completion event is caught even
            // if it is raised during the call.
            WSManager.WorkSpaceLoaded += new EventHandler<EventArgs>(UIManager_WorkSpaceLoaded);
            WSManager.LoadWorkSpace(null);
        }

        void UIManager_WorkSpaceLoaded(object sender, EventArgs e)
        {
            progressBarIxtaVelMain.Hide();
            // Removing a new delegate instance works because delegates compare equal by target and
            // method. Detaching means a later WorkSpaceLoaded does not run this handler again.
            WSManager.WorkSpaceLoaded -= new EventHandler<EventArgs>(UIManager_WorkSpaceLoaded);
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                ConsoleAutoLockHelper.CheckForLock();
                if (grdDocumentNavigator.Visibility == Visibility.Visible)
                {
                    // Ctrl+Up, or Tab with both Ctrl and Shift, moves back. This test must come
                    // before the next branch, which checks only the Control bit and would
                    // otherwise also take Ctrl+Shift+Tab as a forward move.
                    if (((e.Key == Key.Up && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) || ((e.Key == Key.Tab) && (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift))))
                    {
                        // Wraps backward: with 4 items, index 0 becomes 3. An index of -1 also
                        // goes to the last item.
                        if (pathListBox.SelectedIndex > 0)
                        {
                            pathListBox.SelectedIndex--;
                        }
                        else
                            pathListBox.SelectedIndex = pathListBox.Items.Count - 1;
                    }
                    else if ((e.Key == Key.Down || (e.Key == Key.Tab)) && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        // Wraps forward: with 4 items, index 3 becomes 0 and index 1 becomes 2.
                        if (pathListBox.SelectedIndex < pathListBox.Items.Count - 1)
                        {
                            pathListBox.SelectedIndex++;
                        }
                        else
                            pathListBox.SelectedIndex = 0;
                    }
                    // This runs for every key while the navigator is visible, so all key presses
                    // are consumed, not only the navigation keys.
                    e.Handled = true;
                    // With no items, the index is -1, the indexer throws, and the empty catch
                    // discards the exception.
                    pathListBox.SelectedItem = pathListBox.Items[pathListBox.SelectedIndex];
                    // Both list boxes start at the selected index, so the horizontal and vertical
                    // views stay aligned with the selection.
                    pathListBox.StartItemIndex = verticalPathListBox.StartItemIndex = pathListBox.SelectedIndex;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the addendum notice when it is enabled
        /// </summary>
        private void GetAddendums()
        {
            // The notice is shown only when the flag is exactly "ON".
            if (IxtaVel.Common.ConfigManager.ADDENDUM_NOTICE_DISPLAY_FLAG == "ON")
            {
                AddendumNotice addendums = new AddendumNotice();
                addendums.ShowNotice();
            }
        }

        //Opens the configured notice page in a new browser window
        private void GetNoticePage()
        {
            if (!string.IsNullOrEmpty(User.NoticePageStats.URL))
            {
                // The window features come from the stats; for example, Height 400 and Width 600
                // give "height=400,width=600". An invalid or relative URL makes the Uri
                // constructor throw into the constructor's catch.
                HtmlPage.Window.Navigate(new Uri(User.NoticePageStats.URL), "_blank", "height=" + User.NoticePageStats.Height + ",width=" + User.NoticePageStats.Width);
            }
        }

        /// <summary>
        /// Releasing Ctrl closes the navigator and brings the selected document forward. Releasing
        /// any other key leaves the navigator open.
        /// </summary>
        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (grdDocumentNavigator.Visibility == Visibility.Visible)
                {
                    if (e.Key == Key.Ctrl)
                    {
                        grdDocumentNavigator.Visibility = Visibility.Collapsed;
                        DocumentIcon icon = pathListBox.SelectedItem as DocumentIcon;
                        if (icon != null)
                        {
                            // The icon's text Tag holds the unique id that UIManager uses to find
                            // the document's UI entity.
                            string uniqueId = icon.IconText.Tag as string;
                            UIEntity uiEntity = UIManager.GetUIEntity(uniqueId);
                            if (uiEntity != null)
                            {
                                // The document is first selected in its container, then UIManager
                                // handles focus for that entity and applies it.
                                uiEntity.UIContainer.SelectedItem = uiEntity.UIControl;
                                UIManager.ManageFocus(uiEntity);
                                UIManager.SetFocus();
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                LogManager.WriteErrorLog("IxtaVelMain.xaml.cs", "UserControl_KeyUp", exp);
            }
        }
    }
}
