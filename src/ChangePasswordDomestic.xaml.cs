/*
 * Lets the signed-in user change their password. The constructor binds a ClientLogin object as
 * DataContext, and the Change Password button has that object validate and send the request. A
 * handler that removes itself after one call then reads User.AuthCode to report the result, or
 * shows validation errors. An optional on-screen keypad types into whichever password box last
 * took focus, held in focussedPasswordBox, under the same configured length limit as the boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using IxtaVel.Common;

namespace IxtaVel
{
    public partial class ChangePasswordDomestic : FTUserControl
    {
        #region Variables

        private ClientLogin objLogin = null;
        private ValidationWindow vwLogin;
        private InfoLogManager objInfoLog;
        private string _applicationName;
        private string _FormName;
        private PasswordBox focussedPasswordBox;

        #endregion

        public ChangePasswordDomestic()
        {
            InitializeComponent();
            try
            {
                // PASSWORD_LENGTH caps all three boxes; KeyPad_Click re-reads the same setting for
                // keypad input.
                int passwordLength = Convert.ToInt32(ConfigManager.PASSWORD_LENGTH);

                txtPassword.MaxLength = passwordLength;
                txtNewPassword.MaxLength = passwordLength;
                txtConfirmPwd.MaxLength = passwordLength;

                
                // The keypad target defaults to the current-password box, so keys pressed before
                // any box is focused still land there.
                focussedPasswordBox = txtPassword;
            }
            catch(Exception ex)
            {
            
            }                      
            vwLogin = new ValidationWindow(LayoutRoot, 450, 200, ConfigManager.dMsgMaster["NNSL15"]);
            btnChangePwd.Content = ResourceManager.GetCultureSpecificValues("Change Password");

            objLogin = new ClientLogin();
            DataContext = objLogin;
            
            objLogin.IsChangePwdMandatory = true;
            objLogin.IsChangePwdPostLogin = true;
            // The request is built for the user already held in User, copying its GroupId and
            // UserId.
            objLogin.GroupId = User.GroupId;
            objLogin.UserId = User.UserId;
         
            // The group ID labels show only when XPLAZA_ACTIVE_STATUS is exactly "ON"; any other
            // value, including a different case, hides them.
            if (ConfigManager.XPLAZA_ACTIVE_STATUS == "ON")
            {
                lblGroupID.Visibility = Visibility.Visible;
                lblGroupIDData.Visibility = Visibility.Visible;
            }
            else
            {
                lblGroupID.Visibility = Visibility.Collapsed;
                lblGroupIDData.Visibility = Visibility.Collapsed;
            }

            DefaultFocusElement = txtPassword;
        }

        void txtNewPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // Hides the strength meter on leaving, under the same PWD_STRENGTH "ON" check that
            // GotFocus uses to show it.
            if (ConfigManager.PWD_STRENGTH.Equals("ON"))
                passwordMeter.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Subscribes before validating so the reply reaches objLogin_evSendLoginRequest, which
        /// then removes itself.
        /// </summary>
        private void btnChangePwd_Click(object sender, RoutedEventArgs e)
        {
            objLogin.evSendLoginRequest += new ClientLogin.SendLoginRequest(objLogin_evSendLoginRequest);
            objLogin.ValidateLogin(false, true, GetProductCode(), false, false);
        }

        private int GetProductCode()
        {
            int iProdCode = 0;
            try
            {
                iProdCode = 7;

            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Login.cs", "GetProductCode", ex);
            }
            return iProdCode;
        }

        void objLogin_evSendLoginRequest()
        {
            // A new delegate for the same method on the same instance compares equal, so this
            // removes the handler added in btnChangePwd_Click.
            objLogin.evSendLoginRequest -= new ClientLogin.SendLoginRequest(objLogin_evSendLoginRequest);
            try
            {

                // Validation errors on objLogin open the validation window by the button, and the
                // auth code is then not examined.
                if (objLogin.HasErrors)
                {
                    vwLogin.DisplayValidation(Anchor.BottomLeft, btnChangePwd, Anchor.BottomLeft, true, 0);
                    vwLogin.UpdateLayout();
                    vwLogin.Focus();
                }

                else
                {
                    // "10051" clears the form and confirms success, and "10052" reports a failure;
                    // both set LoginThruODIN. Any other code except LOGIN_SUCCESS shows the
                    // server's AuthMsg, and LOGIN_SUCCESS itself shows nothing.
                    if (User.AuthCode == "10051")
                    {
                            User.LoginThruODIN = true;
                            Clear();
                            FTSLMessageBox.Show ("Password Changed Successfully", "Password Changed");
                    }
                    else if (User.AuthCode == "10052")
                    {
                            User.LoginThruODIN = true;
                            FTSLMessageBox.Show("Error while Changing the password", "Error");
                    }
                    else if (User.AuthCode != ClientLogin.LOGIN_SUCCESS)
                        FTSLMessageBox.Show(User.AuthMsg, "Error");
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Login.cs", "objLogin_evSendLoginRequest", ex);
            }
           
        }

        private void txtNewPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            // Records whichever box raised the event as the keypad target; the meter part runs
            // only for the box named txtNewPassword.
            this.focussedPasswordBox = sender as PasswordBox;
            if ((sender as PasswordBox).Name.Equals("txtNewPassword") && ConfigManager.PWD_STRENGTH.Equals("ON"))
            {
                passwordMeter.Visibility = Visibility.Visible;

                PasswordBox pwd = sender as PasswordBox;
                // Pushes the box's current text into its bound property at once, rather than
                // waiting for the binding's normal update.
                pwd.GetBindingExpression(PasswordBox.PasswordProperty).UpdateSource();
            }
        }

        private void txtNewPassword_KeyDown(object sender, KeyEventArgs e)
        {
           
        }

        private void txtNewPassword_TextInputStart(object sender, TextCompositionEventArgs e)
        {
            // Typing again into the new-password box drops a standing error equal to message
            // 10007. It does this by clearing every validation on objLogin, not only that one.
            if (objLogin.GetErrors("NewPassword").Contains(ConfigManager.dMsgMaster["10007"]))
            {
                objLogin.ClearAllValidations();
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            Clear();
        }

        private void Clear()
        {
            // Empties the three password values on objLogin; focus and the keypad target both
            // return to the current-password box.
            objLogin.NewPassword = string.Empty;            
            objLogin.Password = string.Empty;
            objLogin.ConfirmPassword = string.Empty;
            txtPassword.Focus();
            this.focussedPasswordBox = txtPassword;
        }

        private void chkVKBoard_Click(object sender, RoutedEventArgs e)
        {
            if (chkVKBoard.IsChecked.Value)
            {
                VisualStateManager.GoToState(this, "KeypadOn", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "KeypadOff", true);
            }

        }

        private void KeyPad_Click(object sender, LoadXapCompletedEventArgs e)
        {
            // UserState carries the pressed key. A single character is appended while the box is
            // below PASSWORD_LENGTH, and any longer string acts as backspace. With a limit of 8,
            // "abc" plus "d" gives "abcd", an 8-character password stays unchanged, and backspace
            // on "abcd" gives "abc".
            String strKey = e.UserState as string;
            if (strKey.Length == 1)
            {
                if (focussedPasswordBox.Password.Length < Convert.ToInt32(ConfigManager.PASSWORD_LENGTH))
                    focussedPasswordBox.Password += strKey;
            }
            else
            {
                // Backspace on an empty box does nothing, which avoids calling Remove with index
                // -1.
                if (!string.IsNullOrEmpty(focussedPasswordBox.Password))
                    focussedPasswordBox.Password = focussedPasswordBox.Password.Remove(focussedPasswordBox.Password.Length - 1);
            }             
        }
   }
}
