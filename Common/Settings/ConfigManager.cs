using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SLDataContracts;

namespace SLDataContracts
{
    /// <summary>Contract of ClientBin/Settings.json.</summary>
    public class SettingsContract
    {
        /// <summary>Setting name (a ConfigManager field) to value.</summary>
        public Dictionary<string, string> Settings { get; set; }
        /// <summary>Message code to text (dMsgMaster).</summary>
        public Dictionary<string, string> Messages { get; set; }
        public LogoutContract Logout { get; set; }
        /// <summary>Culture name to (text to translation).</summary>
        public Dictionary<string, Dictionary<string, string>> Resources { get; set; }
    }

    /// <summary>Texts and contacts of the logout and session-expiry pages.</summary>
    public class LogoutContract
    {
        public string LogOutLabel1 { get; set; }
        public string LogOutLabel2 { get; set; }
        public string LogOutLabel3 { get; set; }
        public string LogOutLabel4 { get; set; }
        public List<string> ContactNumber { get; set; }
        public List<string> FeedbackEmail { get; set; }
        public List<string> Website { get; set; }
        public string ProductName { get; set; }
    }
}

namespace IxtaVel.Common
{
    #region ConfigManager

    /// <summary>
    /// Settings of the site, filled by field name from ClientBin/Settings.json; "ON"/"OFF" switches are text.
    /// </summary>
    public static class ConfigManager
    {
        #region Settings
        public static string PASSWORD_LENGTH = "12";
        public static string MIN_PASSWORD_LENGTH = "6";
        public static string PWD_STRENGTH = "OFF";
        public static string CHANGEPWD_INTERNATIONAL_EXCH = "ON";
        public static string CONST_SECONDLEVEL_AUTH_STATUS = "OFF";
        public static string XPLAZA_ACTIVE_STATUS = "OFF";
        public static string ADDENDUM_NOTICE_DISPLAY_FLAG = "OFF";
        public static string CLIENT_MAIL_TO = "Admin";
        /// <summary>Milliseconds the lock window waits before stopping the product's requests.</summary>
        public static int CONSOLELOCK_TIMEOUT_VALUE = 60000;
        public static bool CONSOLE_LOCK_FLAG = false;
        /// <summary>Idle milliseconds before the console locks when the user has no preference.</summary>
        public static int CONSOLE_SESSION_TIMEOUT = 900000;
        public static string CONST_ALERT_ALLOWED = "ON";
        public static string CONST_EVENT_SCANNER_ALLOWED = "ON";
        public static string CONTACTINFO_LOGOUT = "OFF";
        public static string ENABLE_STOCKTICKER_TOPPOSITION = "OFF";
        public static string LIVEZILLA_CHAT = "OFF";
        public static string RSSFEED = "OFF";
        public static string MAIN_PAGE_TITLE_SILVERLIGHT = string.Empty;
        /// <summary>Product name; '|' splits it into two styled parts.</summary>
        public static string PRODUCT_NAME = "IxtaVel";
        /// <summary>From a file name under ClientBin/images; null shows PRODUCT_NAME.</summary>
        public static ImageSource PRODUCT_NAME_IMAGE = null;
        public static bool SSO_NORMAL_LOGIN_SHOW2FA_ONSESSIONEXPIRE = false;
        /// <summary>Message texts by code.</summary>
        public static Dictionary<string, string> dMsgMaster = new Dictionary<string, string>();
        #endregion

        #region Loading

        /// <summary>Raised on the UI thread when <see cref="LoadSettings"/> ends (Error set when it failed).</summary>
        public static event EventHandler<AsyncCompletedEventArgs> SettingsLoaded;

        /// <summary>Reads {root}ClientBin/Settings.json, applies it and raises <see cref="SettingsLoaded"/>.</summary>
        public static void LoadSettings()
        {
            WebClient objClient = new WebClient();
            objClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(objClient_DownloadStringCompleted);
            objClient.DownloadStringAsync(new Uri(CommonMethods.GetSiteRoot() + "ClientBin/Settings.json", UriKind.Absolute));
        }

        private static void objClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            Exception objError = e.Error;
            try
            {
                if (objError == null)
                    ApplySettings(e.Result);
            }
            catch (Exception ex)
            {
                objError = ex;
                LogManager.WriteErrorLog("ConfigManager.cs", "objClient_DownloadStringCompleted", ex);
            }
            if (SettingsLoaded != null)
                SettingsLoaded(null, new AsyncCompletedEventArgs(objError, false, null));
        }

        /// <summary>
        /// Applies a Settings.json text: each setting naming a field is converted to its type (int; bool from
        /// "ON"/"true"/"1"; text; image); messages, logout contacts and culture texts replace the current ones.
        /// </summary>
        public static void ApplySettings(string strJson)
        {
            SettingsContract objContract = JsonSerializer.Deserialize<SettingsContract>(strJson, new JsonSerializerOptions() { PropertyNameCaseInsensitive = true });
            foreach (KeyValuePair<string, string> objSetting in objContract.Settings ?? new Dictionary<string, string>())
            {
                FieldInfo objField = typeof(ConfigManager).GetField(objSetting.Key, BindingFlags.Public | BindingFlags.Static);
                if (objField == null || objField.FieldType == typeof(Dictionary<string, string>))
                    continue;
                object objValue = objSetting.Value;
                if (objField.FieldType == typeof(int))
                    objValue = User.ToInt(objSetting.Value, (int)objField.GetValue(null));
                else if (objField.FieldType == typeof(bool))
                    objValue = User.ToBool(objSetting.Value);
                else if (objField.FieldType == typeof(ImageSource))
                    objValue = string.IsNullOrEmpty(objSetting.Value) ? null : new BitmapImage(new Uri(CommonMethods.GetSiteRoot() + "ClientBin/images/" + objSetting.Value, UriKind.Absolute));
                objField.SetValue(null, objValue);
            }
            if (objContract.Messages != null)
                dMsgMaster = objContract.Messages;
            if (objContract.Logout != null)
                LogoutTextBoxObject.Fill(objContract.Logout);
            if (objContract.Resources != null)
                ResourceManager.dCultureTexts = objContract.Resources;
        }

        /// <summary>Text of a message code, or the default when the code is unknown.</summary>
        public static string GetMessage(string strCode, string strDefault)
        {
            string strText;
            return dMsgMaster.TryGetValue(strCode, out strText) && !string.IsNullOrEmpty(strText) ? strText : strDefault;
        }

        #endregion
    }

    #endregion

    #region ResourceManager

    /// <summary>Culture-specific texts (the "Resources" part of Settings.json).</summary>
    public static class ResourceManager
    {
        internal static Dictionary<string, Dictionary<string, string>> dCultureTexts = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>The text in the current UI culture; the text itself when it has no translation.</summary>
        public static string GetCultureSpecificValues(string strText)
        {
            Dictionary<string, string> dTexts;
            string strValue;
            return strText != null && dCultureTexts.TryGetValue(CultureInfo.CurrentUICulture.Name, out dTexts) && dTexts.TryGetValue(strText, out strValue) ? strValue : strText;
        }
    }

    #endregion

    #region Logout contacts

    /// <summary>Texts and contacts of the logout and session-expiry pages.</summary>
    public static class LogoutTextBoxObject
    {
        public static string LogOutLabel1 = string.Empty;
        public static string LogOutLabel2 = string.Empty;
        public static string LogOutLabel3 = string.Empty;
        public static string LogOutLabel4 = string.Empty;
        public static List<IntroductionTextBoxObject> ContactNumber = new List<IntroductionTextBoxObject>();
        public static List<ContactHyperlinkObject> FeedbackEmail = new List<ContactHyperlinkObject>();
        public static List<ContactHyperlinkObject> Website = new List<ContactHyperlinkObject>();
        public static IntroductionTextBoxObject ProductName = null;

        internal static void Fill(LogoutContract objLogout)
        {
            LogOutLabel1 = objLogout.LogOutLabel1 ?? string.Empty;
            LogOutLabel2 = objLogout.LogOutLabel2 ?? string.Empty;
            LogOutLabel3 = objLogout.LogOutLabel3 ?? string.Empty;
            LogOutLabel4 = objLogout.LogOutLabel4 ?? string.Empty;
            ContactNumber = (objLogout.ContactNumber ?? new List<string>()).ConvertAll(s => new IntroductionTextBoxObject() { Text = s });
            FeedbackEmail = (objLogout.FeedbackEmail ?? new List<string>()).ConvertAll(s => new ContactHyperlinkObject() { Text = s, Address = s });
            Website = (objLogout.Website ?? new List<string>()).ConvertAll(s => new ContactHyperlinkObject() { Text = s, Address = s });
            ProductName = string.IsNullOrEmpty(objLogout.ProductName) ? null : new IntroductionTextBoxObject() { Text = objLogout.ProductName };
        }
    }

    /// <summary>A line of text on the logout, session-expiry and change-password pages.</summary>
    public class IntroductionTextBoxObject
    {
        public string Text { get; set; }
    }

    /// <summary>A contact link: the text shown and the address (mail or URL) the click reads from the link's Tag.</summary>
    public class ContactHyperlinkObject
    {
        public string Text { get; set; }
        public string Address { get; set; }
    }

    /// <summary>A membership of the broker at an exchange.</summary>
    public class MembershipDetails
    {
        public string Exchange { get; set; }
        public string MemberId { get; set; }
    }

    #endregion
}
