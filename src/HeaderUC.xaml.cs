using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IxtaVel.Common;
using C1.Silverlight;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;
using System.Windows.Controls.Data;
using System.Windows.Browser;
using System.Collections;
using System.Windows.Controls.Primitives;
using System.IO.IsolatedStorage;
using GalaSoft.MvvmLight.Messaging;


namespace IxtaVel
{
    /// <summary>
    /// Provides the header section for the <see cref="IxtaVelMain"/> page. 
    /// The header section consists links for Export Workspace, Import Workspace, Manage Workspace and Logout.
    /// In addition to these features it displays the session information like User Id and Group Id.
    /// </summary>
    public partial class HeaderUC : UserControl
    {
        /// <summary>
        /// Occurs on Logout 
        /// </summary>
        public event EventHandler OnLogout;

        /// <summary>
        /// Gets or sets the MainPage.
        /// </summary>
        /// <value>The MainPage.</value>
        public IxtaVelMain MainPage{ get; set; }
        
        /// <summary>
        /// Created once per header, so the constructor's logon call and the handlers below all
        /// share the same ClientLogin instance.
        /// </summary>
        ClientLogin objLogin = null;
        /// <summary>
        /// Kept as a field so the default extension set in the constructor carries over to every
        /// export.
        /// </summary>
        SaveFileDialog dlg = new SaveFileDialog();
        OpenFileDialog opendlg = new OpenFileDialog();

        /// <summary>
        /// Initializes a new instance of the <see cref="HeaderUC"/> class.
        /// </summary>
        public HeaderUC()
        {
            try
            {
                InitializeComponent();
                // Exported layouts get this double extension unless the user types one of their
                // own.
                dlg.DefaultExt = ".IxtaVel.xml";
                // Group and user ids are read once here, so a change to User after construction
                // does not show in the header.
                this.txtBranchId.Text = User.GroupId;
                this.txtClientId.Text = User.UserId;

                this.Loaded += new RoutedEventHandler(HeaderUC_Loaded);
                this.Unloaded += new RoutedEventHandler(HeaderUC_Unloaded);

                // This has to exist before any logout path runs, because every one of them calls
                // SendLogoutReq on it.
                objLogin = new ClientLogin();
                SetHostSiteDetails();

                // This sets the first state only. ShowRefreshButton can change it later when an
                // AppInfoResponse arrives.
                if (User.LoginMode == 1)
                {
                    btnRefresh.Visibility = Visibility.Visible;
                }
                else
                {
                    btnRefresh.Visibility = Visibility.Collapsed;
                }

                // The match is exact and case-sensitive. Any value other than "ON", null included,
                // hides the button.
                if (ConfigManager.LIVEZILLA_CHAT == "ON")
                {
                    btnChat.Visibility = Visibility.Visible;
                }
                else
                {
                    btnChat.Visibility = Visibility.Collapsed;
                }

                if (ConfigManager.RSSFEED == "ON")
                {
                    btnRSS.Visibility = Visibility.Visible;
                }
                else
                {
                    btnRSS.Visibility = Visibility.Collapsed;
                }

                // A configured image wins. Otherwise the text name is shown, split on '|' into two
                // runs so each part can be styled on its own.
                if (ConfigManager.PRODUCT_NAME_IMAGE != null)
                {
                    imgProductName.Source = ConfigManager.PRODUCT_NAME_IMAGE;
                }
                else
                {
                    vbProductName.Visibility = Visibility.Visible;
                    string[] arrTemp = ConfigManager.PRODUCT_NAME.Split('|');
                    // Split always returns at least one element, so index 0 is safe even when the
                    // name has no '|'. For example, "Net|Net" gives "Net" and "Net".
                    MiniHeaderString1.Text = arrTemp[0];
                    if (arrTemp.Length > 1)
                        MiniHeaderString2.Text = arrTemp[1];
                }
            }
            catch (Exception e)
            {
                // Any failure during setup is only logged. The header can then come up partly set
                // up, for example with the product name never filled in.
                LogManager.WriteErrorLog("Header.cs", "Header",
                  e);
            }
        }

        /// <summary>
        /// Click handlers attached in XAML are detached here. Unregistering the messenger stops
        /// AppInfoResponse from reaching a header that has been unloaded.
        /// </summary>
        void HeaderUC_Unloaded(object sender, RoutedEventArgs e)
        {
            btnRefresh.Click -= new RoutedEventHandler(btnRefresh_Click);
            btnLogout.Click -= new RoutedEventHandler(btnLogout_Click);
            btnChat.Click -= new RoutedEventHandler(btnChat_Click);
            btnRSS.Click -= new RoutedEventHandler(btnRSS_Click);
            Messenger.Default.Unregister<AppInfoResponse>(this, ShowRefreshButton);
        }

        void HeaderUC_Loaded(object sender, RoutedEventArgs e)
        {
            // Registration happens on Loaded rather than in the constructor, so it pairs with the
            // Unregister in Unloaded when the control is loaded again. The click handlers that
            // Unloaded detached are attached again; detaching first keeps one of each.
            Messenger.Default.Register<AppInfoResponse>(this, ShowRefreshButton);
            btnRefresh.Click -= new RoutedEventHandler(btnRefresh_Click);
            btnRefresh.Click += new RoutedEventHandler(btnRefresh_Click);
            btnLogout.Click -= new RoutedEventHandler(btnLogout_Click);
            btnLogout.Click += new RoutedEventHandler(btnLogout_Click);
            btnChat.Click -= new RoutedEventHandler(btnChat_Click);
            btnChat.Click += new RoutedEventHandler(btnChat_Click);
            btnRSS.Click -= new RoutedEventHandler(btnRSS_Click);
            btnRSS.Click += new RoutedEventHandler(btnRSS_Click);
        }
        /// <summary>
        /// Shows refresh button in the console for Integrated mode
        /// </summary>
        /// <param name="objAppInfoResp"></param>
        public void ShowRefreshButton(AppInfoResponse objAppInfoResp)
        {
            // The button shows only for AppMode 0 or 1. A null AppMode or any other value
            // collapses it, overriding what the constructor set from LoginMode.
            if ((objAppInfoResp.AppMode != null && objAppInfoResp.AppMode == 0) ||
                 (objAppInfoResp.AppMode != null && objAppInfoResp.AppMode == 1))
                btnRefresh.Visibility = Visibility.Visible;
            else
                btnRefresh.Visibility = Visibility.Collapsed;
        }
    
        /// <summary>
        /// Handles the Click event of the btnRefresh control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Refresh goes through the generic service dispatcher with fixed codes and no
                // payload, and failures are logged only.
                ServiceManager.InvokeOperation("1", "101", null);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Header.cs", "btnRefresh_Click",
                   ex);
            }
        }

        /// <summary>
        /// Handles the Click event of the btnLogout control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            // This flag is set before the confirmation appears. HandleLogoutReq clears it if the
            // user cancels.
            WorkItemManager.IsUserLoggingOut = true;
            // Yes/No, since the callback goes on with the logout only for Yes.
            MELBERENMessageBox.Show(ConfigManager.dMsgMaster["NNSL94"], ConfigManager.dMsgMaster["NNSL95"], C1MessageBoxButton.YesNo, HandleLogoutReq);
        }

        /// <summary>
        /// Handles the save workspace request on logout.
        /// </summary>
        /// <param name="result">The result.</param>
        private void HandleSaveWorkSpace(MessageBoxResult result)
        {
            try
            {
                if (result == MessageBoxResult.Yes)
                {
                    // The built-in default workspace is never overwritten. Saving it asks for a
                    // new name through SaveWorkSpace instead.
                    if (WSManager.ActiveWorkSpace != "SystemDefault")
                    {
                        WSManager.SaveWorkSpace(null, false, false);
                        // The order is always: send logout to the server, raise OnLogout, then
                        // close the allied browser menus. Every logout path repeats it.
                        objLogin.SendLogoutReq();
                        if (OnLogout != null)
                            OnLogout(this, new EventArgs());
                        HtmlPage.Window.Invoke("CloseAllAlliedMenus");
                    }
                    else
                    {
                        SaveWorkSpace objSaveWorkSpace = new SaveWorkSpace();
                        objSaveWorkSpace.Position(Anchor.Top, UIManager.UIMainContainer, Anchor.Top);
                        objSaveWorkSpace.Closed += new EventHandler(saveworkspaceonlogout_Closed);
                        objSaveWorkSpace.ShowModal();                        
                    }
                }
                else
                {
                    objLogin.SendLogoutReq();
                    if (OnLogout != null)
                        OnLogout(this, new EventArgs());
                    HtmlPage.Window.Invoke("CloseAllAlliedMenus");
                }
            }
            catch (Exception e)
            {
                LogManager.WriteErrorLog("Header.cs", "HandleSaveWorkSpace",
                   e);
            }
        }
        /// <summary>
        /// Logout goes ahead whether the user confirmed a name or cancelled the dialog. The only
        /// difference is whether a save happens first.
        /// </summary>
        void saveworkspaceonlogout_Closed(object sender, EventArgs e)
        {
            SaveWorkSpace objSaveWorkSpace = sender as SaveWorkSpace;
            if (objSaveWorkSpace != null && objSaveWorkSpace.DialogResult == MessageBoxResult.OK)
            {
                WSManager.SaveWorkSpace(objSaveWorkSpace.WorkSpaceName, false, false);
            }
            objLogin.SendLogoutReq();
            if (OnLogout != null)
                OnLogout(this, new EventArgs());
            HtmlPage.Window.Invoke("CloseAllAlliedMenus");
        }

        /// <summary>
        /// Handles the logout request.
        /// </summary>
        /// <param name="result">The result.</param>
        private void HandleLogoutReq(MessageBoxResult result)
        {
            try
            {
                if (result == MessageBoxResult.Yes)
                {
                    // The prompt appears only if the layout or grid data has something unsaved. A
                    // null or empty save list counts as nothing pending.
                    bool hasWorkSpaceChanged = WSManager.HasWorkSpaceChanged();
                    bool isGridDataToSave = false;
                    if (WorkItemManager.LstOfWorkItemsToSave != null && WorkItemManager.LstOfWorkItemsToSave.Count > 0)
                        isGridDataToSave = true;

                    if (hasWorkSpaceChanged || isGridDataToSave )
                    {
                        // The dialog does its own saving. Its Closed handler logs out whatever the
                        // user picked.
                        SaveOnLogout saveOnLogout = new SaveOnLogout(hasWorkSpaceChanged, isGridDataToSave);                        
                        saveOnLogout.Closed += new EventHandler(saveonlogout_Closed);
                        saveOnLogout.Position(Anchor.Top, UIManager.UIMainContainer, Anchor.Top);
                        saveOnLogout.ShowModal();
                    }
                    else
                    {
                        objLogin.SendLogoutReq();
                        if (OnLogout != null)
                            OnLogout(this, new EventArgs());
                        HtmlPage.Window.Invoke("CloseAllAlliedMenus");
                        // This path also closes stray Silverlight popups, which the
                        // default-workspace save path never does.
                        CloseOpenPopups();
                    }
                }
                else
                {
                    // A cancelled logout clears the flag, so other code stops treating the session
                    // as ending.
                    WorkItemManager.IsUserLoggingOut = false;
                }
            }
            catch (Exception e)
            {
                LogManager.WriteErrorLog("Header.cs", "HandleLogoutReq",
                   e);
            }
        }


        private void CloseOpenPopups()
        {
            // Only popups open at this moment are closed. Ones that open later are not affected.
            IEnumerable<Popup> popups = VisualTreeHelper.GetOpenPopups();
            foreach (Popup p in popups)
                p.IsOpen = false;
            popups = null;
        }

        /// <summary>
        /// Saveonlogouts the closed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void saveonlogout_Closed(object sender, EventArgs e)
        {
            objLogin.SendLogoutReq();
            if (OnLogout != null)
                OnLogout(this, new EventArgs());
            HtmlPage.Window.Invoke("CloseAllAlliedMenus");
            CloseOpenPopups();
        }

        /// <summary>
        /// Handles the Click event of the menuItemLoad control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="C1.Silverlight.SourcedEventArgs"/> instance containing the event data.</param>
        private void menuItemLoad_Click(object sender, SourcedEventArgs e)
        {
            try
            {

                // This runs the same unsaved-changes check as logout, so a pending layout or grid
                // edit is offered for saving before another workspace replaces it.
                bool hasWorkSpaceChanged = WSManager.HasWorkSpaceChanged();
                bool isGridDataToSave = false;
                if (WorkItemManager.LstOfWorkItemsToSave != null && WorkItemManager.LstOfWorkItemsToSave.Count > 0)
                    isGridDataToSave = true;
                
                if (hasWorkSpaceChanged || isGridDataToSave)  
                {
                    SaveOnLogout saveOnLogout = new SaveOnLogout(hasWorkSpaceChanged, isGridDataToSave );
                    saveOnLogout.Closed += new EventHandler(saveonload_Closed);
                    saveOnLogout.Position(Anchor.Top, UIManager.UIMainContainer, Anchor.Top);
                    saveOnLogout.ShowModal();
                }
                else
                {
                    // With nothing to save, the picker opens straight away. Sender and args are
                    // null here, and saveonload_Closed ignores both.
                    saveonload_Closed(null, null);
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Header.cs", "menuItemLoad_Click", ex);
            }
        }

        /// <summary>
        /// Saveonloads the closed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void saveonload_Closed(object sender, EventArgs e)
        {
            // The list is refreshed before binding, so the picker shows workspaces saved earlier
            // in this session.
            WSManager.GetSavedWorkSpaces();
            ManageWorkSpace objManageWorkSpace = new ManageWorkSpace();
            objManageWorkSpace.Position(Anchor.Top, UIManager.UIMainContainer, Anchor.Top);
            objManageWorkSpace.ItemsSource = WSManager.SavedWorkSpaces;
            objManageWorkSpace.Closed += new EventHandler(manageworkspace_Closed);
            objManageWorkSpace.ShowModal();
        }

        /// <summary>
        /// Manageworkspaces the closed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void manageworkspace_Closed(object sender, EventArgs e)
        {
            // The cast is not null-checked. This handler is only attached to
            // ManageWorkSpace.Closed, so sender is always that type.
            ManageWorkSpace objManageWorkSpace = sender as ManageWorkSpace;
            // The handler is attached only for OK, since only LoadWorkSpace fires it to detach
            // itself.
            if (objManageWorkSpace.DialogResult == MessageBoxResult.OK)
            {
                WSManager.WorkSpaceLoaded += new EventHandler<EventArgs>(UIManager_WorkSpaceLoaded);
                if (MainPage != null)
                    MainPage.progressBarIxtaVelMain.Show();
                // The progress bar shown above is hidden only by UIManager_WorkSpaceLoaded, once
                // WorkSpaceLoaded fires.
                WSManager.LoadWorkSpace(objManageWorkSpace.SelectedObject.FileName);
            }
        }

        /// <summary>
        /// Handles the WorkSpaceLoaded event of the UIManager control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void UIManager_WorkSpaceLoaded(object sender, EventArgs e)
        {
            if (MainPage != null)
                MainPage.progressBarIxtaVelMain.Hide();
            // Removing a new delegate instance still detaches it, because delegates of the same
            // target and method count as equal. Each load fires once per subscription still
            // attached.
            WSManager.WorkSpaceLoaded -= new EventHandler<EventArgs>(UIManager_WorkSpaceLoaded);
        }

        /// <summary>
        /// Handles the Click event of the menuItemSave control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="C1.Silverlight.SourcedEventArgs"/> instance containing the event data.</param>
        private void menuItemSave_Click(object sender, SourcedEventArgs e)
        {
            // The built-in default workspace is never overwritten in place, so Save falls through
            // to Save As.
            if (WSManager.ActiveWorkSpace != "SystemDefault")
                WSManager.SaveWorkSpace(null, false, false);
            else
                menuItemSaveAs_Click(null, null);
        }

        /// <summary>
        /// Saveworkspaces the closed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void saveworkspace_Closed(object sender, EventArgs e)
        {
            SaveWorkSpace objSaveWorkSpace = sender as SaveWorkSpace;
            if (objSaveWorkSpace != null && objSaveWorkSpace.DialogResult == MessageBoxResult.OK)
            {
                List<SavedWorkSpaceObject> savedWSList = WSManager.SavedWorkSpaces;
                // A name counts as taken when it equals an existing FileName exactly. The
                // comparison is case-sensitive.
                SavedWorkSpaceObject savedWorkspace = savedWSList.FirstOrDefault(a => a.FileName == objSaveWorkSpace.WorkSpaceName);
                if (savedWorkspace != null)
                {
                    // The workspace is replaced only once the user answers Yes.
                    MELBERENMessageBox.Show("Workspace with this name already exists, Do you want to replace it?", "File Already exists", C1MessageBoxButton.YesNo,
                        new Action<MessageBoxResult>(result => { MessageResult(result); if (isOK) WSManager.SaveWorkSpace(objSaveWorkSpace.WorkSpaceName, false, false); }));
                }
                else
                    WSManager.SaveWorkSpace(objSaveWorkSpace.WorkSpaceName, false, false);
            }
        }
        /// <summary>
        /// This holds the last answer from the replace prompt and keeps it between calls. It starts
        /// out false.
        /// </summary>
        public bool isOK { get; set; }
        void MessageResult(MessageBoxResult result)
        {
            // The prompt is shown with Yes/No buttons; Yes sets this true.
            if (result == MessageBoxResult.Yes)
                isOK = true;
            else
                isOK = false;
        }

        /// <summary>
        /// Handles the Click event of the menuItemSaveAs control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="C1.Silverlight.SourcedEventArgs"/> instance containing the event data.</param>
        private void menuItemSaveAs_Click(object sender, SourcedEventArgs e)
        {
            SaveWorkSpace objSaveWorkSpace = new SaveWorkSpace();
            objSaveWorkSpace.Position(Anchor.Top, UIManager.UIMainContainer, Anchor.Top);
            objSaveWorkSpace.Closed += new EventHandler(saveworkspace_Closed);
            objSaveWorkSpace.ShowModal();
        }

        /// <summary>
        /// Handles the Click event of the ButtonExport control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="C1.Silverlight.SourcedEventArgs"/> instance containing the event data.</param>
        void ButtonExport_Click(object sender, SourcedEventArgs e)
        {
            try
            {
                // In Silverlight, ShowDialog must run inside a user-initiated event such as this
                // click, or it throws.
                bool? result = dlg.ShowDialog();
                if (result.HasValue && result.Value == true)
                {
                    List<UIFactoryObject> objUIFactoryInfo = UIManager.GetUIFactoryObjects(UIManager.UIMainContainer, false, null, null, C1.Silverlight.Dock.Bottom);
                    // Menu "227" is left out of export, and import filters it the same way, so it
                    // never travels in a layout file.
                    objUIFactoryInfo = objUIFactoryInfo.Where(m => m.MenuItem.MenuId != "227").ToList();
                    // Get a stream to which the file should be written.
                    using (Stream myStream = dlg.OpenFile())
                    {
                        DataContractSerializer serWriteInfo = new DataContractSerializer(objUIFactoryInfo.GetType());
                        // The writer is flushed but not disposed. Flush has to come before the
                        // stream closes, or the XML stays in the writer's buffer.
                        XmlWriter writer = XmlWriter.Create(myStream, null);
                        serWriteInfo.WriteObject(writer, objUIFactoryInfo);
                        writer.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Header.cs", "ButtonExport_Click", ex);
                MessageBox.Show("The workspace could not be exported.", "Export", System.Windows.MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Handles the Click event of the ButtonImport control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="C1.Silverlight.SourcedEventArgs"/> instance containing the event data.</param>
        void ButtonImport_Click(object sender, SourcedEventArgs e)
        {
            try
            {
                // The progress bar appears even when the user cancels. The else branch below hides
                // it again.
                bool? result = opendlg.ShowDialog();
                if (MainPage != null)
                    MainPage.progressBarIxtaVelMain.Show();
                List<UIFactoryObject> lstDesktopSettings = null;
                if (result.HasValue && result.Value == true)
                {
                    // Get a stream from which the file should be read.
                    using (FileStream stream = opendlg.File.OpenRead())
                    {
                        try
                        {
                            lstDesktopSettings = new List<UIFactoryObject>();
                            DataContractSerializer serReadInfo = new DataContractSerializer(lstDesktopSettings.GetType());

                            XmlReader reader = XmlReader.Create(stream);
                            // A wrong root type makes the as-cast give null, and the Where then
                            // throws. The inner catch swallows that, leaving the list null and the
                            // invalid-format message to report it.
                            lstDesktopSettings = serReadInfo.ReadObject(reader) as List<UIFactoryObject>;
                            lstDesktopSettings = lstDesktopSettings.Where(m => m.MenuItem.MenuId != "227").ToList();
                        }
                        catch
                        {
                        }
                    }
                    // An empty but valid file also counts as invalid, so the current layout is
                    // cleared only when at least one item is coming in.
                    if (lstDesktopSettings != null && lstDesktopSettings.Count > 0)
                    {
                        // The existing containers and entity lists are cleared before the new
                        // objects are built, so the imported layout replaces the old one instead
                        // of merging with it.
                        UIManager.UIMainContainer.Items.Clear();
                        UIManager.UIGadgetContainer = null;
                        UIManager.UIEntityList.Clear();
                        UIManager.UIContainerList.Clear();
                        if (MainPage != null)
                            MainPage.progressBarIxtaVelMain.Hide();
                        WSManager.InvokeFactoryObjects(lstDesktopSettings);
                    }
                    else
                    {
                        if (MainPage != null)
                            MainPage.progressBarIxtaVelMain.Hide();
                        MessageBox.Show("The file you tried to import is of invalid format.", "Invalid File format", System.Windows.MessageBoxButton.OK);
                    }
                }
                else
                {
                    if (MainPage != null)
                        MainPage.progressBarIxtaVelMain.Hide();
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Header.cs", "ButtonImport_Click", ex);
                if (MainPage != null)
                    MainPage.progressBarIxtaVelMain.Hide();
                MessageBox.Show("The workspace could not be imported.", "Import", System.Windows.MessageBoxButton.OK);
            }
        }
      
        private void btnChat_Click(object sender, RoutedEventArgs e)
        {
            string webSiteUrl = Application.Current.Host.Source.AbsoluteUri;
            // IndexOf returns -1 when the XAP is not served from "/ClientBin", and Substring then
            // throws. Nothing here catches that.
            string chatBaseUrl = webSiteUrl.Substring(0, webSiteUrl.IndexOf("/ClientBin")) + "/IxtaVelAllied.aspx?MenuId=2000" +
                                 "&UserID=" + User.UserId +
                                 "&GroupId=" + User.GroupId +
                                 "&OCToken=" + User.OCToken +
                                 "&ManagerId=" + User.ManagerIP +
                                 "&UserCode=" + User.UserCode +
                                 "&GroupCode=" + User.GroupCode +
                                 "&Product=LanteTor";

            // Out of browser there is no HTML page to call into, so chat opens in an in-app
            // window. Inside the browser it goes through the page's script function.
            if (Application.Current.IsRunningOutOfBrowser)
            {
                LanteTorAllied chat = new LanteTorAllied(chatBaseUrl);
                chat.Header = "Chat";
                Grid objRootContainer = Application.Current.RootVisual as Grid;
                chat.Height = 500;
                chat.Width = 500;
                chat.Position(Anchor.Center, objRootContainer, Anchor.Center);
                chat.ShowModal();
            }
            else
            {
                HtmlPage.Window.Invoke("InvokeFooterMenus", chatBaseUrl, "Chat", "Chat", null, null);
            }
        }
        private void btnRSS_Click(object sender, RoutedEventArgs e)
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            // The RSS button does nothing until an "RSSUrl" is stored in isolated storage. The
            // header falls back to "RSS Reader".
            if (settings.Contains("RSSUrl"))
            {
                string sHeader = settings.Contains("RSSHeader") ? Convert.ToString(settings["RSSHeader"]) : "RSS Reader";
                string sUrl = Convert.ToString(settings["RSSUrl"]);

                if (Application.Current.IsRunningOutOfBrowser)
                {
                    LanteTorAllied rssReader = new LanteTorAllied(sUrl);
                    rssReader.Header = sHeader;
                    Grid objRootContainer = Application.Current.RootVisual as Grid;
                    rssReader.Height = 420;
                    rssReader.Width = 850;
                    rssReader.Position(Anchor.Center, objRootContainer, Anchor.Center);
                    rssReader.ShowModal();
                }
                else
                {
                   HtmlPage.Window.Invoke("InvokeFooterMenus", sUrl, "RSSReader", sHeader, null, null);
                }
            }
        }
        private void SetHostSiteDetails()
        {
            string webSiteUrl = Application.Current.Host.Source.AbsoluteUri;
            // Only the exact path "ClientBin/IxtaVel.xap" is stripped, so the tooltip shows the
            // site root. Any other XAP name keeps its full path.
            webSiteUrl = webSiteUrl.Replace("ClientBin/IxtaVel.xap", "");
            // This is a substring test, not a scheme check, so "https" anywhere in the URL makes
            // the site count as secure.
            if (webSiteUrl.Contains("https"))
            {
                Secure.Visibility = Visibility.Visible;
                Open.Visibility = Visibility.Collapsed;
                ToolTipService.SetToolTip(Secure, webSiteUrl);
            }
            else
            {
                Secure.Visibility = Visibility.Collapsed;
                Open.Visibility = Visibility.Visible;
                ToolTipService.SetToolTip(Open, webSiteUrl);
            }
        }

        private void btnSiteMap_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The site map opens through the menu system by its id, the same way any menu
                // entry is invoked.
                MenuManager.InvokeMenu("1019", null, null);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("HeaderUC.xaml.cs", "btnSiteMap_Click",
                     ex);
            }
        }
   }
}
