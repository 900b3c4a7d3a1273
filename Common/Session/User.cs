/*
 * The static User class holds the signed-in session as process-wide state. FillFromResponse copies
 * the sign-in answer's tables into it. Clear resets only the ids, token, transaction id and lock
 * flags, so codes, products and profiles stay until the next fill. GetRows, ToInt and ToBool are
 * the tolerant readers used here and by the settings and login classes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace IxtaVel.Common
{
    /// <summary>
    /// Static session of the signed-in user (filled from the sign-in answer); UserId is null when nobody is signed in.
    /// </summary>
    public static class User
    {
        #region Identity and tokens
        public static string UserId { get; set; }
        public static string GroupId { get; set; }
        public static string UserCode { get; set; }
        public static string GroupCode { get; set; }
        public static string UserName { get; set; }
        /// <summary>
        /// OCToken and OCTransactionId go beside the encrypted request of the session check,
        /// second-level check, change-password and sign-out calls.
        /// </summary>
        public static string OCToken { get; set; }
        public static string OCTransactionId { get; set; }
        public static string SITemplateId { get; set; }
        public static string ManagerIP { get; set; }
        #endregion

        #region Sign-in result
        /// <summary>Code of the last sign-in or change-password answer ("10000" signed in, "10051" changed...).</summary>
        public static string AuthCode { get; set; }
        /// <summary>
        /// Set from the answer's text, or from ConfigManager's message for AuthCode when that text
        /// is empty. With no answer it is the unreachable-server text plus the error's message.
        /// </summary>
        public static string AuthMsg { get; set; }
        /// <summary>1 = integrated, 2 = online.</summary>
        public static int LoginMode { get; set; }
        public static bool LoginThruODIN { get; set; }
        public static int SessionExpiryCode { get; set; }
        public static bool SSOEnabled { get; set; }
        public static bool IsLoginBySSOToken { get; set; }
        public static bool IsSecondLevelAuthRequired { get; set; }
        /// <summary>
        /// Holds the ResponseString of the last second-level answer, whether it passed or not.
        /// </summary>
        public static string CipherRespMsg { get; set; }
        #endregion

        #region Products, profiles and display
        /// <summary>Allowed products: id to package name, e.g. "1" to "IxtaVel.Trading".</summary>
        public static Dictionary<string, string> AllowedProductsList = new Dictionary<string, string>();

        /// <summary>True when the product is allowed for the user.</summary>
        public static bool IsProductAllowed(string strProductId)
        {
            // The null test is needed because Dictionary.ContainsKey throws on a null key.
            return strProductId != null && AllowedProductsList.ContainsKey(strProductId);
        }

        /// <summary>Saved profiles: id to name.</summary>
        public static Dictionary<string, string> ProfileList = new Dictionary<string, string>();
        public static NoticePageDetails NoticePageStats = new NoticePageDetails();
        public static HeaderDetails HeaderData = new HeaderDetails();
        public static string BrokerUrl { get; set; }
        public static string ClientBanner { get; set; }
        public static PlatformID Platform { get; set; }
        #endregion

        #region Clock, console lock, grid and hotkeys
        /// <summary>Server date and time the header clock runs from.</summary>
        public static DateTime OdinMgrDate { get; set; }
        public static string OdinMgrTime { get; set; }
        public static DateTime LastUserActivityTime { get; set; }
        public static bool ConsoleTimeOut { get; set; }
        public static bool IsConsoleInLockedState { get; set; }
        public static bool bMWGridLineSettingWS { get; set; }
        public static bool bMWGridLineSettingWSChanged { get; set; }
        /// <summary>System hotkeys: key text to action id.</summary>
        public static Dictionary<string, string> SystemHotkeyTemplate { get; set; }
        /// <summary>User templates: name to (key text to menu id).</summary>
        public static Dictionary<string, Dictionary<string, string>> UserHotkeyTemplates { get; set; }
        public static Dictionary<string, string> SelectedHotkeyTemplate { get; set; }
        #endregion

        #region Fill and clear

        /// <summary>
        /// Fills the session from the sign-in answer: table "0" row "0" the user, "1" the products, "3" the profiles.
        /// </summary>
        public static void FillFromResponse(WebGenericResponse objResponse)
        {
            // objResponse must not be null, but GetRows copes with a null dataset or a missing
            // table.
            SLDataSet objDs = objResponse.ResponseSLDataSet;
            // The break ends the loop after the first row of table "0". Without that table, the
            // identity fields keep their old values.
            foreach (SLDataRow r in GetRows(objDs, "0"))
            {
                // The ?? keeps the id typed at sign-in when the answer lacks it. The other fields
                // are overwritten even with null.
                UserId = r["sUserId"] ?? UserId;
                GroupId = r["sGroupId"] ?? GroupId;
                UserCode = r["sUserCode"];
                GroupCode = r["sGroupCode"];
                UserName = r["sUserName"];
                OCToken = r["sOCToken"];
                OCTransactionId = r["sOCTransactionId"];
                SITemplateId = r["sSITemplateId"];
                ManagerIP = r["sManagerIP"];
                // A missing or non-numeric nLoginMode falls back to 2.
                LoginMode = ToInt(r["nLoginMode"], 2);
                SSOEnabled = ToBool(r["bSSOEnabled"]);
                IsLoginBySSOToken = ToBool(r["bLoginBySSOToken"]);
                IsSecondLevelAuthRequired = ToBool(r["bSecondLevelAuth"]);
                ClientBanner = r["sClientBanner"];
                BrokerUrl = r["sBrokerUrl"];
                HeaderData = new HeaderDetails() { BrokerName = r["sBrokerName"], BrokerUrl = BrokerUrl };
                NoticePageStats = new NoticePageDetails() { URL = r["sNoticeURL"], Height = r["sNoticeHeight"], Width = r["sNoticeWidth"] };
                DateTime dtServer;
                // Parsed with the invariant culture. When it is missing or unparsable, the local
                // clock is used, and OdinMgrTime is that value's 24-hour time.
                OdinMgrDate = DateTime.TryParse(r["sServerTime"], CultureInfo.InvariantCulture, DateTimeStyles.None, out dtServer) ? dtServer : DateTime.Now;
                OdinMgrTime = OdinMgrDate.ToString("HH:mm:ss");
                break;
            }
            // A fresh dictionary replaces the one from any earlier sign-in, so products from a
            // previous user never remain. A null id becomes the empty-string key, and a repeated
            // id keeps the last row's name.
            AllowedProductsList = new Dictionary<string, string>();
            foreach (SLDataRow r in GetRows(objDs, "1"))
                AllowedProductsList[r["nProductId"] ?? string.Empty] = r["sProductName"];
            ProfileList = new Dictionary<string, string>();
            foreach (SLDataRow r in GetRows(objDs, "3"))
                ProfileList[r["sProfileId"] ?? string.Empty] = r["sProfileName"];
            // Restarts the idle clock and clears any session-expiry code for the new session.
            LastUserActivityTime = DateTime.Now;
            SessionExpiryCode = 0;
        }

        /// <summary>Forgets the session after sign-out.</summary>
        public static void Clear()
        {
            // The product, profile and display fields are left as they were.
            UserId = GroupId = OCToken = OCTransactionId = null;
            IsConsoleInLockedState = ConsoleTimeOut = false;
        }

        /// <summary>
        /// Rows are keyed by index text. The loop tries "0" to Count-1 and skips missing or null
        /// entries. Example: Count 3 with keys "0", "2", "5" returns the rows for "0" and "2" only.
        /// It always returns a list, empty for a null dataset or an absent table.
        /// </summary>
        internal static List<SLDataRow> GetRows(SLDataSet objDs, string strTable)
        {
            List<SLDataRow> lstRows = new List<SLDataRow>();
            SLDataTable objTable;
            SLDataRow objRow;
            if (objDs != null && objDs.Tables.TryGetValue(strTable, out objTable) && objTable != null)
                for (int i = 0; i < objTable.Rows.Count; i++)
                    if (objTable.Rows.TryGetValue(i.ToString(), out objRow) && objRow != null)
                        lstRows.Add(objRow);
            return lstRows;
        }

        /// <summary>
        /// Example: ToInt("abc", 12) and ToInt(null, 12) both give 12, since int.TryParse fails on
        /// both.
        /// </summary>
        internal static int ToInt(string strValue, int iDefault)
        {
            int iValue;
            return int.TryParse(strValue, out iValue) ? iValue : iDefault;
        }

        internal static bool ToBool(string strValue)
        {
            // "1", or "true"/"ON" in any case, gives true. Null, "0", "yes" and everything else
            // give false.
            return strValue == "1" || "true".Equals(strValue, StringComparison.OrdinalIgnoreCase) || "ON".Equals(strValue, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }

    /// <summary>Notice page opened after sign-in (empty URL = none).</summary>
    public class NoticePageDetails
    {
        public string URL { get; set; }
        public string Height { get; set; }
        public string Width { get; set; }
    }

    /// <summary>Broker details the header logo binds to.</summary>
    public class HeaderDetails
    {
        public string BrokerName { get; set; }
        public string BrokerUrl { get; set; }
    }
}
