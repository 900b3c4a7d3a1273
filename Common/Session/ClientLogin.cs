using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using IxtaVel.Common.LanteTorWCF;

namespace IxtaVel.Common
{
    /// <summary>
    /// View model of the sign-in and change-password forms. <see cref="ValidateLogin"/> checks the fields and sends the
    /// sign-in (or, with <see cref="IsChangePwdPostLogin"/>, the change-password) request; the answer's code goes to
    /// <see cref="User.AuthCode"/> (10000 signed in, 10051 changed, 10052 change failed, others with
    /// <see cref="User.AuthMsg"/>) and <see cref="evSendLoginRequest"/> is raised.
    /// </summary>
    public class ClientLogin : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        #region Members

        /// <summary>Code of a successful sign-in.</summary>
        public const string LOGIN_SUCCESS = "10000";
        /// <summary>Code of a user signed in elsewhere (a forced sign-in may follow).</summary>
        public const string LOGIN_ALREADY_ACTIVE = "10002";

        public delegate void SendLoginRequest();
        /// <summary>Raised after validation errors (at once) or after the answer of the request.</summary>
        public event SendLoginRequest evSendLoginRequest;
        /// <summary>Raised when the site has answered the sign-out (also when it failed).</summary>
        public event EventHandler OnServerLogoutCompleted;
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private readonly Dictionary<string, List<string>> dErrors = new Dictionary<string, List<string>>();
        private string strUserId = string.Empty, strGroupId = string.Empty, strPassword = string.Empty, strNewPassword = string.Empty, strConfirmPassword = string.Empty;

        #endregion

        #region Properties

        public string UserId { get { return strUserId; } set { SetField(ref strUserId, value, "UserId"); } }
        public string GroupId { get { return strGroupId; } set { SetField(ref strGroupId, value, "GroupId"); } }
        /// <summary>Password (the current one when changing it).</summary>
        public string Password { get { return strPassword; } set { SetField(ref strPassword, value, "Password"); } }
        public string NewPassword { get { return strNewPassword; } set { SetField(ref strNewPassword, value, "NewPassword"); } }
        public string ConfirmPassword { get { return strConfirmPassword; } set { SetField(ref strConfirmPassword, value, "ConfirmPassword"); } }
        /// <summary>The new-password fields are shown and must be filled.</summary>
        public bool IsChangePwdMandatory { get; set; }
        /// <summary>The user is signed in: <see cref="ValidateLogin"/> changes the password instead of signing in.</summary>
        public bool IsChangePwdPostLogin { get; set; }
        public bool ProxyEnabled { get; set; }
        public bool ActiveXFlag { get; set; }
        public string ProxyIP { get; set; }
        public string ProxyPort { get; set; }
        public string ProxyUserId { get; set; }
        public string ProxyPassword { get; set; }
        /// <summary>Preferences of the sign-in answer (table "2"), handed to product "1" by operation "130".</summary>
        public SLDataTable objDtPreferences { get; set; }

        #endregion

        #region Validation

        public bool HasErrors
        {
            get { return dErrors.Values.Any(l => l.Count > 0); }
        }

        /// <summary>The errors of a property; all errors for null or empty.</summary>
        public List<string> GetErrors(string strPropertyName)
        {
            List<string> lstErrors;
            if (string.IsNullOrEmpty(strPropertyName))
                return dErrors.Values.SelectMany(l => l).ToList();
            return dErrors.TryGetValue(strPropertyName, out lstErrors) ? new List<string>(lstErrors) : new List<string>();
        }

        IEnumerable INotifyDataErrorInfo.GetErrors(string strPropertyName)
        {
            return GetErrors(strPropertyName);
        }

        /// <summary>Removes every error.</summary>
        public void ClearAllValidations()
        {
            List<string> lstProperties = dErrors.Keys.ToList();
            dErrors.Clear();
            lstProperties.ForEach(RaiseErrorsChanged);
        }

        private void AddError(string strPropertyName, string strCode, string strDefault)
        {
            if (!dErrors.ContainsKey(strPropertyName))
                dErrors[strPropertyName] = new List<string>();
            dErrors[strPropertyName].Add(ConfigManager.GetMessage(strCode, strDefault));
            RaiseErrorsChanged(strPropertyName);
        }

        /// <summary>
        /// Checks the fields: user id and password required (10001, 10003); when changing the password the new one
        /// required (10004), MIN_PASSWORD_LENGTH..PASSWORD_LENGTH long (NNSL8, NNSL7), with letters and digits and no
        /// '|' or '=' (NNSL9), not the current one (10007), and confirmed (10005, 10006).
        /// </summary>
        public void Validate()
        {
            ClearAllValidations();
            if (string.IsNullOrEmpty(UserId))
                AddError("UserId", "10001", "User Id is required.");
            if (string.IsNullOrEmpty(Password))
                AddError("Password", "10003", "Password is required.");
            if (!IsChangePwdMandatory && !IsChangePwdPostLogin)
                return;
            int iMax = User.ToInt(ConfigManager.PASSWORD_LENGTH, 12), iMin = User.ToInt(ConfigManager.MIN_PASSWORD_LENGTH, 6);
            if (string.IsNullOrEmpty(NewPassword))
                AddError("NewPassword", "10004", "New Password is required.");
            else if (NewPassword.Length > iMax)
                AddError("NewPassword", "NNSL7", "Password cannot be longer than " + iMax + " characters.");
            else if (NewPassword.Length < iMin)
                AddError("NewPassword", "NNSL8", "Password must be at least " + iMin + " characters.");
            else if (!Regex.IsMatch(NewPassword, "[0-9]") || !Regex.IsMatch(NewPassword, "[a-zA-Z]") || Regex.IsMatch(NewPassword, "[|=]"))
                AddError("NewPassword", "NNSL9", "Password must contain letters and digits.");
            else if (NewPassword == Password)
                AddError("NewPassword", "10007", "New Password cannot be the same as the current Password.");
            if (string.IsNullOrEmpty(ConfirmPassword))
                AddError("ConfirmPassword", "10005", "Confirm Password is required.");
            else if (ConfirmPassword != NewPassword)
                AddError("ConfirmPassword", "10006", "New Password and Confirm Password do not match.");
        }

        #endregion

        #region Sign-in and change password

        /// <summary>
        /// Checks the fields (bValidate) and sends the change-password (<see cref="IsChangePwdPostLogin"/>) or sign-in
        /// request (bForceLogin after code 10002; product code 7 = IxtaVel); with errors, <see cref="evSendLoginRequest"/>
        /// is raised at once and nothing is sent.
        /// </summary>
        public void ValidateLogin(bool bForceLogin, bool bValidate, int iProductCode, bool bSSOLogin, bool bLoginBySSOToken)
        {
            try
            {
                if (bValidate)
                    Validate();
                else
                    ClearAllValidations();
                if (HasErrors)
                {
                    RaiseLoginRequest();
                    return;
                }
                WCFClient objClient = new WCFClient();
                if (IsChangePwdPostLogin)
                {
                    objClient.ChangePasswordCompleted += new EventHandler<ChangePasswordCompletedEventArgs>(objClient_Completed);
                    objClient.ChangePasswordAsync(CommonMethods.Encrypt(Request("64", "ChangePassword", "67", UserId, "396", GroupId, "68", Password, "NewPassword", NewPassword,
                        "7", User.OCToken, "5015", User.SITemplateId)), User.OCToken, User.OCTransactionId);
                }
                else
                {
                    objClient.ValidateUserCompleted += new EventHandler<ValidateUserCompletedEventArgs>(objClient_Completed);
                    objClient.ValidateUserAsync(CommonMethods.Encrypt(Request("64", "Login", "67", UserId, "396", GroupId, "68", Password, "ProductCode", iProductCode.ToString(),
                        "ForceLogin", bForceLogin ? "1" : "0", "SSO", bSSOLogin ? "1" : "0", "SSOToken", bLoginBySSOToken ? "1" : "0")));
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("ClientLogin.cs", "ValidateLogin", ex);
                SetResult(null, ex);
                RaiseLoginRequest();
            }
        }

        private void objClient_Completed(object sender, ServiceCompletedEventArgs e)
        {
            try
            {
                WebGenericResponse objResponse = e.Error == null ? e.Result : null;
                SetResult(objResponse, e.Error);
                CommonMethods.ValidateSession(objResponse);
                if (e is ValidateUserCompletedEventArgs && User.AuthCode == LOGIN_SUCCESS)
                {
                    User.FillFromResponse(objResponse);
                    objDtPreferences = User.GetRows(objResponse.ResponseSLDataSet, "2").Count > 0 ? objResponse.ResponseSLDataSet.Tables["2"] : new SLDataTable();
                    UserPreference.Fill(objDtPreferences);
                    ISManager<string>.Store("Credentials.txt", User.UserId + "," + User.GroupId);
                    LogManager.WriteInfoLog("Login", "Signed in");
                }
                else if (User.AuthCode == "10051")
                    LogManager.WriteInfoLog("Login", "Password changed");
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("ClientLogin.cs", "objClient_Completed", ex);
            }
            RaiseLoginRequest();
        }

        private static void SetResult(WebGenericResponse objResponse, Exception objError)
        {
            if (objResponse == null)
            {
                User.AuthCode = "-1";
                User.AuthMsg = ConfigManager.GetMessage("NNSL1", "The server could not be reached.") + (objError == null ? string.Empty : " " + objError.Message);
                return;
            }
            User.AuthCode = objResponse.ResponseCode.ToString();
            User.AuthMsg = string.IsNullOrEmpty(objResponse.ResponseString) ? ConfigManager.GetMessage(User.AuthCode, string.Empty) : objResponse.ResponseString;
        }

        private void RaiseLoginRequest()
        {
            if (evSendLoginRequest != null)
                evSendLoginRequest();
        }

        #endregion

        #region Sign-out

        /// <summary>
        /// Sends the sign-out and forgets the session at once (User ids and token become null);
        /// <see cref="OnServerLogoutCompleted"/> follows the site's answer.
        /// </summary>
        public void SendLogoutReq()
        {
            try
            {
                LogManager.WriteInfoLog("Login", "Signed out");
                WCFClient objClient = new WCFClient();
                objClient.LogoutUserCompleted += new EventHandler<LogoutUserCompletedEventArgs>(objClient_LogoutUserCompleted);
                objClient.LogoutUserAsync(CommonMethods.Encrypt(Request("64", "Logout", "67", User.UserId, "396", User.GroupId, "7", User.OCToken)), User.OCToken, User.OCTransactionId);
                User.Clear();
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("ClientLogin.cs", "SendLogoutReq", ex);
            }
        }

        private void objClient_LogoutUserCompleted(object sender, LogoutUserCompletedEventArgs e)
        {
            if (OnServerLogoutCompleted != null)
                OnServerLogoutCompleted(this, EventArgs.Empty);
        }

        #endregion

        #region Helpers

        /// <summary>Builds "key=value|key=value" from alternating keys and values.</summary>
        internal static string Request(params string[] arrPairs)
        {
            StringBuilder sbRequest = new StringBuilder();
            for (int i = 0; i + 1 < arrPairs.Length; i += 2)
                sbRequest.Append(i == 0 ? string.Empty : "|").Append(arrPairs[i]).Append('=').Append(arrPairs[i + 1]);
            return sbRequest.ToString();
        }

        private void SetField(ref string strField, string strValue, string strPropertyName)
        {
            if (strField == strValue)
                return;
            strField = strValue;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
        }

        private void RaiseErrorsChanged(string strPropertyName)
        {
            if (ErrorsChanged != null)
                ErrorsChanged(this, new DataErrorsChangedEventArgs(strPropertyName));
        }

        #endregion
    }
}
