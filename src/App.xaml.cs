using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using IxtaVel.Common;

namespace IxtaVel
{
    /// <summary>
    /// The application the plug-in starts: reads the site's settings, signs in the user the hosting
    /// page passes in InitParams (UserId, GroupId, Password or SSOToken) and, on success, logs the parameters,
    /// loads the products and shows MainPage, as ChangePassword's StoreLogInfoInStorage/NavigateInXAP do.
    /// </summary>
    public partial class App : Application
    {
        #region Variables

        /// <summary>
        /// RootVisual: UINavigator swaps pages inside it and FooterLinks sizes its windows from it.
        /// </summary>
        private Grid objRootGrid = null;
        private ClientLogin objLogin = null;
        private InfoLogManager objInfoLog = null;
        private IDictionary<string, string> dInitParams = null;
        private bool bSSOToken = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Wires Startup and UnhandledException, then loads the resources of App.xaml.
        /// </summary>
        public App()
        {
            this.Startup += new StartupEventHandler(Application_Startup);
            this.UnhandledException += new EventHandler<ApplicationUnhandledExceptionEventArgs>(Application_UnhandledException);
            InitializeComponent();
        }

        #endregion

        #region Startup

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                objRootGrid = new Grid();
                this.RootVisual = objRootGrid;
                dInitParams = e.InitParams;
                User.Platform = Environment.OSVersion.Platform;
                ConfigManager.SettingsLoaded += new EventHandler<AsyncCompletedEventArgs>(ConfigManager_SettingsLoaded);
                ConfigManager.LoadSettings();
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("App.xaml.cs", "Application_Startup", ex);
            }
        }

        /// <summary>
        /// Signs in the InitParams user once the settings (and message texts) are known.
        /// </summary>
        private void ConfigManager_SettingsLoaded(object sender, AsyncCompletedEventArgs e)
        {
            ConfigManager.SettingsLoaded -= new EventHandler<AsyncCompletedEventArgs>(ConfigManager_SettingsLoaded);
            try
            {
                if (e.Error != null)
                {
                    ShowStatus("The settings of the site could not be read: " + e.Error.Message);
                    return;
                }
                objInfoLog = new InfoLogManager();
                objLogin = new ClientLogin();
                objLogin.GroupId = GetInitParam("GroupId");
                objLogin.UserId = GetInitParam("UserId");
                bSSOToken = GetInitParam("SSOToken").Length > 0;
                objLogin.Password = bSSOToken ? GetInitParam("SSOToken") : GetInitParam("Password");
                SignIn(false);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("App.xaml.cs", "ConfigManager_SettingsLoaded", ex);
            }
        }

        /// <summary>
        /// Sends the sign-in (password, or the SSO token InitParams gave); bForceLogin ends a session open elsewhere.
        /// </summary>
        private void SignIn(bool bForceLogin)
        {
            objLogin.evSendLoginRequest += new ClientLogin.SendLoginRequest(objLogin_evSendLoginRequest);
            objLogin.ValidateLogin(bForceLogin, true, 7, bSSOToken, bSSOToken);
        }

        /// <summary>
        /// Validation errors or a refused sign-in are shown on the page; a session open elsewhere is ended on Yes;
        /// a success goes on to the shell.
        /// </summary>
        private void objLogin_evSendLoginRequest()
        {
            objLogin.evSendLoginRequest -= new ClientLogin.SendLoginRequest(objLogin_evSendLoginRequest);
            try
            {
                if (objLogin.HasErrors)
                    ShowStatus(string.Join(Environment.NewLine, objLogin.GetErrors(null)));
                else if (User.AuthCode == ClientLogin.LOGIN_SUCCESS)
                    StoreLogInfoInStorage();
                else if (User.AuthCode == ClientLogin.LOGIN_ALREADY_ACTIVE)
                    MELBERENMessageBox.Show(User.AuthMsg, "Sign In", C1.Silverlight.C1MessageBoxButton.YesNo,
                        new Action<MessageBoxResult>(result => { if (result == MessageBoxResult.Yes) SignIn(true); else ShowStatus(User.AuthMsg); }));
                else
                    ShowStatus(User.AuthMsg);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("App.xaml.cs", "objLogin_evSendLoginRequest", ex);
            }
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Seeds InfoLog.xml from the site when the store has none, then starts logging and navigation.
        /// </summary>
        private void StoreLogInfoInStorage()
        {
            try
            {
                objInfoLog.CheckFileExists();
                if (!objInfoLog.bfileExists)
                {
                    WebClient objClient = new WebClient();
                    objClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(objClient_DownloadStringCompleted);
                    objClient.DownloadStringAsync(new Uri(CommonMethods.GetSiteRoot() + "ClientBin/Files/InfoLog.xml", UriKind.Absolute));
                }
                else
                {
                    if (!LogManager.bSuccess)
                        LogManager.InitiateLogParams();
                    NavigateInXAP();
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("App.xaml.cs", "StoreLogInfoInStorage", ex);
            }
        }

        private void objClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                objInfoLog.CheckFileExists();
                if (!objInfoLog.bfileExists && e.Error == null)
                    objInfoLog.SaveFileInIsoStorage(System.Xml.Linq.XDocument.Parse(e.Result));
                // As at sign-in on the change-password page, a failed download does not block entry.
                if (!LogManager.bSuccess)
                    LogManager.InitiateLogParams();
                NavigateInXAP();
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("App.xaml.cs", "objClient_DownloadStringCompleted", ex);
            }
        }

        private void NavigateInXAP()
        {
            ProductXAPLoader.evtCompleteHandler += new ProductXAPLoader.DownloadCompleted(ProductXAPLoader_DownloadCompleted);
            ProductXAPLoader.LoadProductXAP();
        }

        /// <summary>
        /// Products are loaded: the stored preferences go to product "1" (operation "130"), then MainPage
        /// is shown once the menus it builds from are known.
        /// </summary>
        private void ProductXAPLoader_DownloadCompleted()
        {
            ProductXAPLoader.evtCompleteHandler -= new ProductXAPLoader.DownloadCompleted(ProductXAPLoader_DownloadCompleted);
            try
            {
                ServiceManager.InvokeOperation("1", "130", objLogin.objDtPreferences);
                MenuManager.MenusLoaded += new EventHandler(MenuManager_MenusLoaded);
                // The signed-in user's menus are read afresh, also when an earlier start in this process read them.
                MenuManager.IsLoaded = false;
                MenuManager.LoadMenus();
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("App.xaml.cs", "ProductXAPLoader_DownloadCompleted", ex);
            }
        }

        private void MenuManager_MenusLoaded(object sender, EventArgs e)
        {
            MenuManager.MenusLoaded -= new EventHandler(MenuManager_MenusLoaded);
            try
            {
                UINavigator.Navigate(ProductXAPLoader.LoadControl("0", "IxtaVel", "MainPage"));
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("App.xaml.cs", "MenuManager_MenusLoaded", ex);
            }
        }

        #endregion

        #region Helpers

        private string GetInitParam(string strKey)
        {
            string strValue;
            return dInitParams != null && dInitParams.TryGetValue(strKey, out strValue) ? strValue : string.Empty;
        }

        /// <summary>
        /// Shows a start-up message on the page in place of the shell.
        /// </summary>
        private void ShowStatus(string strMessage)
        {
            objRootGrid.Children.Clear();
            objRootGrid.Children.Add(new TextBlock() { Text = strMessage, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(20) });
        }

        /// <summary>
        /// Logs what escaped a handler and keeps the application running, as the plug-in's page would.
        /// </summary>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            LogManager.WriteErrorLog("App.xaml.cs", "Application_UnhandledException", e.ExceptionObject);
            e.Handled = true;
        }

        #endregion
    }
}
