/*
 * Lets a signed-in user change the password through a ClientLogin object bound as the data
 * context, and then logs that user out. The constructor fills the request from User and from the
 * credentials kept in isolated storage. The change button calls ValidateLogin, and a handler that
 * runs once per request reads User.AuthCode. On success, a message box and a one-second timer both
 * lead to HandleLogoutReq, which offers to save pending work before it sends the logout request;
 * the server's logout reply then shows the Logout view. When second-level authentication is on,
 * the Authentication events can show an OTP dialog and then load the main product XAP.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using IxtaVel.Common;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Windows.Browser;

namespace IxtaVel
{
    public partial class ChangePassword : UserControl
    {       
        /// <summary>
        /// Validation popup placed over LayoutRoot and shown when the bound ClientLogin has errors;
        /// its message is the message-table entry under the key "NNSL15".
        /// </summary>
        ValidationWindow vwLogin;
        InfoLogManager objInfoLog;
        /// <summary>
        /// The application and form names are saved by NavigateInXAP so that the download callbacks
        /// can build the control to navigate to.
        /// </summary>
        string _applicationName;
        string _FormName;
        /// <summary>
        /// Tracks the password box that last had focus; it starts on, and is reset to, txtPassword.
        /// </summary>
        PasswordBox focussedPasswordBox;
        List<IntroductionTextBoxObject> _IntroductionScreenItemsSource;
        List<MembershipDetails> _MemberDetailsItemsSource;
        
        public ChangePassword()
        {
            try
            {
                InitializeComponent();

                focussedPasswordBox = txtPassword;
                 
                try
                {
                    // If the configured length cannot be converted, the exception is swallowed and
                    // all three boxes keep their XAML MaxLength.
                    int pwdlen = Convert.ToInt32(IxtaVel.Common.ConfigManager.PASSWORD_LENGTH);
                    txtPassword.MaxLength    = pwdlen;
                    txtNewPassword.MaxLength = pwdlen;
                    txtConfirmPwd.MaxLength  = pwdlen;
                }
                catch (Exception)
                {
                }
                objInfoLog = new InfoLogManager();
                vwLogin = new ValidationWindow(LayoutRoot, 450d, 200d, IxtaVel.Common.ConfigManager.dMsgMaster["NNSL15"]);
                
                // objLogin must exist before GetDetailsFrmStorage runs, because that method writes
                // UserId and GroupId onto it.
                objLogin = new ClientLogin();
                this.DataContext = objLogin;

                btnChangePwd.Content = ResourceManager.GetCultureSpecificValues("Change Password");
                objLogin.IsChangePwdMandatory = true; // Enabling the Change Password Fields for Entering
                objLogin.IsChangePwdPostLogin = true;

                // Populate the input parameters for Change Password Request
                objLogin.GroupId = User.GroupId;
                objLogin.UserId = User.UserId;

                // Runs after the values are copied from User, so any non-empty stored value
                // replaces them.
                GetDetailsFrmStorage();
                
                // objAuth is created and its events are wired only when the setting is exactly
                // "ON". Otherwise it stays null and the two-factor handlers never fire.
                if (IxtaVel.Common.ConfigManager.CONST_SECONDLEVEL_AUTH_STATUS == "ON")
                {
                    objAuth = new Authentication();
                    objAuth.evtSetAuthentication += new Authentication.SetAuthenticationEvent(objAuth_evtSetAuthentication);
                    objAuth.evtAuthenticationCompleteEvent += new Authentication.AuthenticationCompleteEvent(objAuth_evtAuthenticationCompleteEvent);
                }
                // Setting the Platform property in Static Class
                User.Platform = Environment.OSVersion.Platform;
                // Every logout request sent through objLogin ends on the Logout view when the
                // server replies.
                objLogin.OnServerLogoutCompleted += new EventHandler(objLogin_OnServerLogoutCompleted);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Login.cs", "Login", ex);
            }
        }

        void txtNewPassword_TextInputStart(object sender, TextCompositionEventArgs e)
        {
            
        }

        private ClientLogin objLogin = null;

        /// <summary>
        /// Isolated-storage file that holds either "user" or "user,group".
        /// </summary>
        private String strFileName = "Credentials.txt";
        private Authentication objAuth = null;

        /// <summary>
        /// Reads the stored credentials. Text with a comma is split, with part 0 as the user and
        /// part 1 as the group: "U1,G1" gives user U1 and group G1. Text without a comma is used
        /// whole as the user. A missing file gives null, and an empty part is skipped, so the
        /// values already set on objLogin stay unchanged.
        /// </summary>
        public void GetDetailsFrmStorage()
        {
            String strUserId = String.Empty;
            String strGroupId = String.Empty;
            if (ISManager<String>.Retrieve(strFileName) != null && ISManager<String>.Retrieve(strFileName).IndexOf(',') != -1)
            {
                strUserId = ISManager<String>.Retrieve(strFileName).Split(',')[0];
                strGroupId = ISManager<String>.Retrieve(strFileName).Split(',')[1];
            }
            else
            {
                strUserId = ISManager<String>.Retrieve(strFileName);
            }

            if (strUserId != null && strUserId.Length > 0)
            {
                objLogin.UserId = strUserId;
            }

            if (strGroupId != null && strGroupId.Length > 0)
            {
                objLogin.GroupId = strGroupId;
            }

        }

        /// <summary>
        /// Stores the target names for ProductXAP, then starts the product download and subscribes
        /// ProductXAPLoader_DownloadCompleted, which opens the form.
        /// </summary>
        private void NavigateInXAP(String applicationname, String formname)
        {
            _applicationName = applicationname;
            _FormName = formname;
            ProductXAPLoader.LoadProductXAP();
            ProductXAPLoader.evtCompleteHandler += new ProductXAPLoader.DownloadCompleted(ProductXAPLoader_DownloadCompleted);
        }

        /// <summary>
        /// ProductXAPLoader_DownloadCompleted to check the Products download is complete
        /// </summary>
        void ProductXAPLoader_DownloadCompleted()
        {
            EnableDisableControls(true);
            ServiceManager.InvokeOperation("1", "130", objLogin.objDtPreferences);
            // Creates form "0" of the stored application and form names from the downloaded
            // product and makes it the current view.
            UINavigator.Navigate(ProductXAPLoader.LoadControl("0", _applicationName, _FormName));
        }

        /// <summary>
        /// Download Complete for XAP
        /// </summary>
        void loadxap_LoadXapCompleted(object sender, LoadXapCompletedEventArgs e)
        {
            String _productname = (String)e.UserState;
            EnableDisableControls(true);

            // Builds the type name as "application.product". For example, "IxtaVel" and
            // "MainPage" give "IxtaVel.MainPage". The type is taken from the first downloaded
            // assembly.
            UINavigator.Navigate(e.Assemblies[0].CreateInstance(String.Format("{0}.{1}", _applicationName, _productname)) as UserControl);
        }


        /// <summary>
        /// Sets the Product Code for Service Request
        /// </summary>
        private int GetProductCode()
        {
            int ProductCode = 0;
            try
            {
                // Always returns 7, which is passed as the product code to ValidateLogin.
                ProductCode = 7;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Login.cs", "GetProductCode", ex);
            }
            return ProductCode;
        }

        /// <summary>
        /// Sends the change password request
        /// </summary>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EnableDisableControls(false);
                // The handler is attached on every click and detaches itself when it runs, so each
                // request is handled once.
                objLogin.evSendLoginRequest += new ClientLogin.SendLoginRequest(objLogin_evSendLoginRequest);
                objLogin.ValidateLogin(false, true, GetProductCode(),false,false);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Login.cs", "btnLogin_Click", ex);
            }
        }



        /// <summary>
        /// Created only after a successful change when the workspace is unchanged. Its first tick
        /// stops it and logs out.
        /// </summary>
        private DispatcherTimer logoutTimer;
        private void logoutTimer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer sets IsEnabled to false, which tells the message-box callback
            // that the logout has already happened.
            if (logoutTimer != null) logoutTimer.Stop();
            WorkItemManager.IsUserLoggingOut = true;
            HandleLogoutReq();
        }
        /// <summary>
        /// Before logging out, shows a modal SaveOnLogout dialog if the workspace has changed or
        /// any work item is waiting to be saved. The dialog is told which of the two applies. With
        /// nothing pending, it logs out at once.
        /// </summary>
        private void HandleLogoutReq()
        {
            try
            {
                bool bIsWsChanged = WSManager.HasWorkSpaceChanged();
                bool bIsAnyUnsavedWorkItem = false;
                if (WorkItemManager.LstOfWorkItemsToSave != null && WorkItemManager.LstOfWorkItemsToSave.Count > 0)
                    bIsAnyUnsavedWorkItem = true;
                if (bIsWsChanged || bIsAnyUnsavedWorkItem)
                {
                    SaveOnLogout saveonlogout = new SaveOnLogout(bIsWsChanged, bIsAnyUnsavedWorkItem);
                    saveonlogout.Closed += new EventHandler(saveonlogout_Closed);
                    saveonlogout.Position(C1.Silverlight.Anchor.Center, UIManager.UIMainContainer, C1.Silverlight.Anchor.Center);
                    saveonlogout.ShowModal();
                }
                else
                {
                    this.objLogin.SendLogoutReq();
                    // Calls the host page's JavaScript function CloseAllAlliedMenus with no
                    // arguments.
                    HtmlPage.Window.Invoke("CloseAllAlliedMenus", new object[0]);
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Header.cs", "HandleLogoutReq", ex);
            }
        }

        void objLogin_OnServerLogoutCompleted(object sender, EventArgs e)
        {
            
                // The Logout view shows the contact number, feedback email, website and product
                // name taken from LogoutTextBoxObject.
                UINavigator.Navigate(new Logout() {FeedbackPhone = LogoutTextBoxObject.ContactNumber, FeedbackEmail = LogoutTextBoxObject.FeedbackEmail, WebSite = LogoutTextBoxObject.Website, ProductName = LogoutTextBoxObject.ProductName});
        }

        /// <summary>
        /// Logs out after the save dialog closes, whichever choice the user made in it.
        /// </summary>
        void saveonlogout_Closed(object sender, EventArgs e)
        {
            objLogin.SendLogoutReq();
            HtmlPage.Window.Invoke("CloseAllAlliedMenus", new object[0]);
        }

        private void objLogin_evSendLoginRequest()
        {
            // Detaches first, so a later ValidateLogin call only reaches this handler if it is
            // attached again.
            objLogin.evSendLoginRequest -= new ClientLogin.SendLoginRequest(objLogin_evSendLoginRequest);
            try
            {
                //Check Validation errors exists in textbox 
                if (objLogin.HasErrors)
                {
                    vwLogin.DisplayValidation(C1.Silverlight.Anchor.Center, btnChangePwd, C1.Silverlight.Anchor.Center, true, 0);
                    vwLogin.UpdateLayout();
                    vwLogin.Focus();
                }
                else if (User.AuthCode == "10051")
                {
                    // AuthCode "10051" is reported as a successful change. A logout follows,
                    // either from the message box button or from the timer, whichever comes first.
                    User.LoginThruODIN = true;
                    // The callback logs out unless the timer has already ticked and done so.
                    MELBERENMessageBox.Show("Password Changed Successfully", "Password Changed",
                        new Action<MessageBoxResult>(res => { if (logoutTimer == null || logoutTimer.IsEnabled) logoutTimer_Tick(null, null); }));
                    // With an unchanged workspace, the timer ticks after one second, stops itself
                    // and logs out; a later button press then sees IsEnabled false and does
                    // nothing. If the button is pressed first, the callback runs the tick, which
                    // stops the timer. If the workspace changed, no timer is made and the logout
                    // waits for the button.
                    if (!WSManager.HasWorkSpaceChanged())
                    {
                        logoutTimer = new DispatcherTimer();
                        logoutTimer.Interval = new TimeSpan(0, 0, 0, 1);
                        logoutTimer.Tick += new EventHandler(logoutTimer_Tick);
                        logoutTimer.Start();
                    }
                }
                else if (User.AuthCode == "10052")
                {
                    // AuthCode "10052" shows a fixed error and does not log out.
                    User.LoginThruODIN = true;
                    MELBERENMessageBox.Show("Error while Changing the password", "Error");
                }
                else if (User.AuthCode != ClientLogin.LOGIN_SUCCESS)
                {                    
                    // Any other code except LOGIN_SUCCESS shows the server's message.
                    // LOGIN_SUCCESS falls through with no message.
                    MELBERENMessageBox.Show(User.AuthMsg, "Error");                   
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Login.cs", "objLogin_evSendLoginRequest", ex);
            }

        }

        void vwStorageWindow_evtLandingpagehandler()
        {
            StoreLogInfoInStorage();
        }

        /// <summary>
        /// Makes sure the InfoLog file exists in isolated storage before opening the main page. If
        /// it is missing, it is downloaded asynchronously and the callback continues. If it exists,
        /// logging is set up and navigation starts right away.
        /// </summary>
        private void StoreLogInfoInStorage()
        {
            try
            {
                objInfoLog.CheckFileExists();

                if (!objInfoLog.bfileExists)
                {
                    string strHostUrl = Application.Current.Host.Source.AbsoluteUri;
                    // Keeps the host source up to "/ClientBin" and appends the file path, so
                    // ".../ClientBin/X.xap" becomes ".../ClientBin/Files/InfoLog.xml". A source
                    // without "/ClientBin" makes Substring throw, and the exception is logged
                    // below.
                    strHostUrl = strHostUrl.Substring(0, strHostUrl.IndexOf(@"/ClientBin")) + "/ClientBin/Files/InfoLog.xml";

                    Uri url = new Uri(strHostUrl, UriKind.Absolute);
                    
                    WebClient c = new WebClient();
                    c.DownloadStringCompleted += new DownloadStringCompletedEventHandler(c_DownloadStringCompleted);
                    c.DownloadStringAsync(url);
                }
                else
                {
                    // Log parameters are set up only while LogManager.bSuccess is false.
                    if (!LogManager.bSuccess)
                        LogManager.InitiateLogParams();
                    NavigateInXAP("IxtaVel", "MainPage");
                }

            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Login.cs", "StoreLogInfoInStorage", ex);
            }
        }


        /// <summary>
        /// Checks again whether the file exists, because it may have been written while the
        /// download was running. The XML is saved only when the download has no error. Logging
        /// setup and navigation to MainPage happen either way.
        /// </summary>
        void c_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                objInfoLog.CheckFileExists();

                if (!objInfoLog.bfileExists)
                {
                    if (e.Error == null)
                    {
                        System.IO.StringReader stringReader = new System.IO.StringReader(e.Result);
                        System.Xml.Linq.XDocument xdoc = System.Xml.Linq.XDocument.Load(stringReader);
                        if (!objInfoLog.bfileExists)
                        {
                            objInfoLog.SaveFileInIsoStorage(xdoc);
                        }
                    }
                }

                if (!LogManager.bSuccess)
                    LogManager.InitiateLogParams();
                NavigateInXAP("IxtaVel", "MainPage");
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Login.cs", "c_DownloadStringCompleted", ex);
            }
        }

        /// <summary>
        /// Handle MELBERENMessageBox Response from Login Button
        /// </summary>
        private void HandleForceLogin(MessageBoxResult result)
        {
            try
            {
                // Yes sends the request again with the first ValidateLogin argument set to true.
                // Any other answer only re-enables the controls.
                if (result == MessageBoxResult.Yes)
                {
                    EnableDisableControls(false);
                    this.objLogin.evSendLoginRequest += new ClientLogin.SendLoginRequest(objLogin_evSendLoginRequest);
                    this.objLogin.ValidateLogin(true, false, GetProductCode(),false,false);
                }
                else
                {
                    EnableDisableControls(true);
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Login.cs", "HandleForceLogin", ex);
            }
        }

        /// <summary>
        /// Clears the UserId and Password
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clear the UserId and Password
                this.objLogin.ClearAllValidations();
                this.objLogin.GroupId = String.Empty;
                this.objLogin.UserId = String.Empty;
                this.objLogin.Password = String.Empty;
                this.objLogin.NewPassword = String.Empty;
                this.objLogin.ConfirmPassword = String.Empty;
                // The focus tracking goes back to the first password box.
                focussedPasswordBox = txtPassword; 
                EnableDisableControls(true);
                
                 //Clear Proxy server details
                this.objLogin.ProxyEnabled = false;
                this.objLogin.ActiveXFlag = false;
                this.objLogin.ProxyIP = String.Empty;
                this.objLogin.ProxyPort = String.Empty;
                this.objLogin.ProxyUserId = string.Empty;
                this.objLogin.ProxyPassword = String.Empty;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Login.cs", "btnClear_Click", ex);
            }
        }

        /// <summary>
        /// Sets the online login mode.
        /// </summary>
        private void SetUserLoginMode()
        {
            try
            {
                // Writes login mode 2 to the shared User class.
                IxtaVel.Common.User.LoginMode = 2;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Login.cs", "SetUserLoginMode", ex);
            }

        }

        private void EnableDisableControls(bool bFlag)
        {
        }
       
      
        private void ChangePassword_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only in the browser, and only when the setting is "OFF", is focus moved from the
                // page body to the plugin so the control receives keyboard input.
                if (ConfigManager.XPLAZA_ACTIVE_STATUS == "OFF")
                {
                    if (!Application.Current.IsRunningOutOfBrowser)
                    {
                        HtmlPage.Document.Body.Focus();
                        HtmlPage.Plugin.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Login.cs", "Login_Loaded", ex);
            }
        }

        private void txtNewPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            // Becomes null if the sender is not a PasswordBox.
            focussedPasswordBox = sender as PasswordBox;
        }

        private void LoginUser()
        {
            StoreLogInfoInStorage();
        }

        /// <summary>
        /// When IsLoginLevel is false, the main page loads directly. Otherwise the second-level
        /// dialog opens, and its Closed handler decides the next step.
        /// </summary>
        void objAuth_evtSetAuthentication(bool IsLoginLevel)
        {
            if (!IsLoginLevel)
            {
                LoginUser();
            }
            else
            {
                SecondLevelAuth obj2FA = new SecondLevelAuth();
                obj2FA.Position(C1.Silverlight.Anchor.Center, LayoutRoot, C1.Silverlight.Anchor.Center);
                obj2FA.Closed += new EventHandler(obj2FA_Closed);
                obj2FA.ShowModal();
            }
        }

        /// <summary>
        /// A non-empty message opens the dialog again with that message, and bHideRegenerate turns
        /// off cipher generation. An empty message means authentication passed and the main page
        /// loads.
        /// </summary>
        void objAuth_evtAuthenticationCompleteEvent(string strAuthMsg, bool bHideRegenerate)
        {
            // The earlier cipher response is cleared before the result is handled.
            User.CipherRespMsg = String.Empty;
            if (strAuthMsg != String.Empty)
            {
                SecondLevelAuth obj2FA = new SecondLevelAuth();
                obj2FA.Position(C1.Silverlight.Anchor.Center, LayoutRoot, C1.Silverlight.Anchor.Center);
                if (bHideRegenerate)
                    obj2FA.IsGenerateCipherEnabled = false;
                else
                    obj2FA.IsGenerateCipherEnabled = true;
                obj2FA.DisplayValidation(strAuthMsg);
                obj2FA.Closed += new EventHandler(obj2FA_Closed);
                obj2FA.ShowModal();
            }
            else
            {
                LoginUser();
            }
        }

        void obj2FA_Closed(object sender, EventArgs e)
        {
            SecondLevelAuth obj2FA = sender as SecondLevelAuth;
            // OK sends the entered OTP token to AuthenticateUser, whose result comes back through
            // evtAuthenticationCompleteEvent. Cancelling or closing logs the user out.
            if (obj2FA != null && obj2FA.DialogResult == MessageBoxResult.OK)
            {
                objAuth.AuthenticateUser(obj2FA.OTPToken, true, "", "", false);
            }
            else
            {
                objLogin.SendLogoutReq();
                EnableDisableControls(true);
            }
        }

        public List<IntroductionTextBoxObject> IntroductionScreenItemsSource
        {
            get { return _IntroductionScreenItemsSource; }
            set
            {
                _IntroductionScreenItemsSource = value;
            }
        }

        public List<MembershipDetails> MemberDetailsItemsSource
        {
            get { return _MemberDetailsItemsSource; }
            set
            {
                _MemberDetailsItemsSource = value;
            }
        }

        void ChangePassword_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void txtPassword_KeyDown(object sender, KeyEventArgs e)
        {
        }

        #region "USER CREATION AND CHANGE PASSWORD LAYOUT MANAGEMENT"

        private void btnChangePwd_Click(object sender, RoutedEventArgs e)
        {
            ToggleChangePassword();
        }

        /// <summary>
        ///  Toggle the Change Password Button 
        /// </summary>
        private void ToggleChangePassword()
        {
            // The IsChangePwdMandatory flag on objLogin follows the panel's visibility: it is true
            // when the panel is shown and false when it is hidden.
            if (grdChangePwd.Visibility == Visibility.Collapsed)
            {
                grdChangePwd.Visibility = Visibility.Visible;
                txtConfirmPwd.IsTabStop = true;
                objLogin.IsChangePwdMandatory = true;
            }
            else
            {
                grdChangePwd.Visibility = Visibility.Collapsed;
                // Hiding the panel also hides the strength meter and clears all three boxes, so no
                // typed password remains.
                passwordMeter.Visibility = Visibility.Collapsed;
                txtConfirmPwd.IsTabStop = false;

                //  Clear the entered passwords
                txtPassword.Password = String.Empty;
                txtNewPassword.Password = string.Empty;
                txtConfirmPwd.Password = string.Empty;
                objLogin.IsChangePwdMandatory = false;
            }
        }



        #endregion

        private void txtNewPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // Hide the password helper as soon as focus is lost from Password fields

            if(IxtaVel.Common.ConfigManager.PWD_STRENGTH.Equals("ON"))
                passwordMeter.Visibility = Visibility.Collapsed;
        }

       
    }
}
