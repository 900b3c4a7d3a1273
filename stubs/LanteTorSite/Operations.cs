// Stand-in for the LanteTor web service: every operation of Common's WCFClient, computed from the site's state and the request.
// "req{k,..}" = fields of the first argument; the usual arguments are [req, token, txn] or [token, txn].
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace LanteTorSite
{
    /// <summary>
    /// Every operation is a non-public static method that takes a Call and returns JsonNode. Table
    /// finds these by reflection and keys them by method name, so adding an operation only needs
    /// such a method. Helpers such as Resp, Ok, Fail and Expired are declared to return JsonObject,
    /// so they stay out of Table. Most operations first check the token's session and answer code
    /// 109 without one. They then read request fields through the Call indexer and change the
    /// SiteState's JSON (users, sessions, mails, notices, templates) in place. Program runs each
    /// call inside SiteState.Locked, and nothing here takes a lock of its own. Resp turns each
    /// table into rows keyed "0", "1" and so on, with text cells. It drops nested arrays and
    /// objects, and it sends a null data set when no table is given.
    /// </summary>
    public static class Operations
    {
        /// <summary>Every static JsonNode Op(Call) of this class, by its name (= the operation name).</summary>
        public static readonly Dictionary<string, Func<Call, JsonNode>> Table = typeof(Operations).GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
            .Where(m => m.ReturnType == typeof(JsonNode) && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(Call) }))
            .ToDictionary(m => m.Name, m => (Func<Call, JsonNode>)m.CreateDelegate(typeof(Func<Call, JsonNode>)));

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>A WebGenericResponse: tables keyed "0".., rows "0".., cells as text; no table = a null data set.</summary>
        static JsonObject Resp(int nCode, bool bOk, string strText, params IEnumerable<JsonObject>[] lstTables)
        {
            JsonObject objTables = new JsonObject();
            for (int t = 0; t < lstTables.Length; t++)
            {
                JsonObject objRows = new JsonObject();
                foreach (JsonObject row in lstTables[t])
                {
                    JsonObject o = new JsonObject();
                    foreach (KeyValuePair<string, JsonNode> kv in row.Where(kv => !(kv.Value is JsonArray || kv.Value is JsonObject))) o[kv.Key] = Call.Str(kv.Value) ?? "";
                    objRows[objRows.Count.ToString()] = o;
                }
                objTables[t.ToString()] = new JsonObject { ["Rows"] = objRows };
            }
            return new JsonObject { ["ResponseCode"] = nCode, ["ResponseStatus"] = bOk, ["ResponseString"] = strText ?? "", ["ResponseSLDataSet"] = lstTables.Length == 0 ? null : new JsonObject { ["Tables"] = objTables } };
        }

        static JsonObject Ok(string strText = "", params IEnumerable<JsonObject>[] lstTables) => Resp(0, true, strText, lstTables);
        static JsonObject Fail(int nCode, string strText) => Resp(nCode, false, strText);
        static JsonObject Expired(Call c) => Resp(109, false, c.S.Message("109"));
        static IEnumerable<JsonObject> Rows(JsonArray a) => a.OfType<JsonObject>();
        static string Str(JsonNode n) => Call.Str(n);
        static bool Flag(JsonNode n) => Str(n) is string s && (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("ON", StringComparison.OrdinalIgnoreCase));
        static string B(bool b) => b ? "1" : "0";

        // ---- Sign-in and session ----

        /// <summary>ValidateUser(req{67,396,68,ForceLogin,SSO,SSOToken}): 10000 (tables user, products, preferences, profiles), 10001 wrong, 10002 signed in elsewhere, 10003 locked.</summary>
        static JsonNode ValidateUser(Call c)
        {
            JsonObject u = c.S.FindUser(c["67"], c["396"]);
            bool bByToken = c["SSOToken"] == "1";
            string strSecret = u == null ? null : Str(bByToken ? u["SSOToken"] : u["Password"]);
            if (string.IsNullOrEmpty(strSecret) || c["68"] != strSecret || (c["SSO"] == "1" && !Flag(u["SSO"])))
                return Fail(10001, "Invalid User Id, Group Id or Password.");
            if (Flag(u["Locked"])) return Fail(10003, "The user is locked. Please contact the administrator.");
            List<Session> lstLive = c.S.Sessions.Values.Where(x => x.User == u).ToList();
            if (lstLive.Count > 0 && c["ForceLogin"] != "1") return Fail(10002, "The user is already signed in elsewhere. Sign in here and end that session?");
            lstLive.ForEach(x => c.S.Sessions.Remove(x.Token));
            Session o = c.S.Open(u);
            if (Flag(u["SecondLevelAuth"])) NewOtp(o);
            string strNotice = Str(u["NoticeURL"]);
            JsonObject objUser = new JsonObject
            {
                ["sUserId"] = u["UserId"]?.DeepClone(), ["sGroupId"] = u["GroupId"]?.DeepClone(), ["sUserCode"] = u["UserCode"]?.DeepClone(),
                ["sGroupCode"] = u["GroupCode"]?.DeepClone(), ["sUserName"] = u["UserName"]?.DeepClone(), ["sOCToken"] = o.Token,
                ["sOCTransactionId"] = o.TransactionId, ["sSITemplateId"] = "1", ["sManagerIP"] = c.S.Setting("MANAGER_ID"),
                ["nLoginMode"] = Str(u["LoginMode"]) ?? "2", ["bSSOEnabled"] = B(Flag(u["SSO"])), ["bLoginBySSOToken"] = B(bByToken),
                ["bSecondLevelAuth"] = B(Flag(u["SecondLevelAuth"])), ["sClientBanner"] = Str(u["ClientBanner"]) ?? c.S.Setting("CLIENT_BANNER"),
                ["sBrokerUrl"] = c.S.Setting("BROKER_URL"), ["sBrokerName"] = c.S.Setting("BROKER_NAME"),
                ["sNoticeURL"] = string.IsNullOrEmpty(strNotice) ? "" : new Uri(new Uri(c.Root), strNotice).AbsoluteUri,
                ["sNoticeHeight"] = u["NoticeHeight"]?.DeepClone(), ["sNoticeWidth"] = u["NoticeWidth"]?.DeepClone(),
                ["sServerTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv)
            };
            IEnumerable<JsonObject> lstProducts = (Str(u["Products"]) ?? "0").Split(',').Select(p => new JsonObject
                { ["nProductId"] = p.Trim(), ["sProductName"] = p.Trim() == "0" ? "IxtaVel" : p.Trim() == "1" ? "IxtaVel.Trading" : "" });
            JsonObject objPrefs = (JsonObject)c.S.Obj("Preferences").DeepClone();
            if (u["Preferences"] is JsonObject objOwn) foreach (KeyValuePair<string, JsonNode> kv in objOwn) objPrefs[kv.Key] = kv.Value?.DeepClone();
            return Resp(10000, true, "Signed in.", new[] { objUser }, lstProducts, new[] { objPrefs }, Rows(c.S.List("Profiles", u)));
        }

        /// <summary>LogoutUser: signs the token out.</summary>
        static JsonNode LogoutUser(Call c)
        {
            if (c.Session == null) return Expired(c);
            c.S.Sessions.Remove(c.Session.Token);
            return Ok("Signed out.");
        }

        /// <summary>CheckSession: 0 while the token is live.</summary>
        static JsonNode CheckSession(Call c) => c.Session == null ? Expired(c) : Ok("Session is live.");

        /// <summary>GetMenus(token, txn): table 0 = the menus, columns named like IxtaVel.Common.Menu's properties.</summary>
        static JsonNode GetMenus(Call c) => c.Session == null ? Expired(c) : Ok("", Rows(c.S.List("Menus")));

        /// <summary>GetLinksDetail(): table 0 = footer links (sName, sDisplayName, sNavigateURL, sTarget, sPopupParams, nDisplayMode).</summary>
        static JsonNode GetLinksDetail(Call c) => Ok("", Rows(c.S.List("FooterLinks")));

        // ---- Passwords ----

        /// <summary>AuthenticateUserPassword(plain req{67,68}): ResponseString "true"; ResponseStatus = it is the user's password.</summary>
        static JsonNode AuthenticateUserPassword(Call c)
        {
            if (c.Session == null) return Expired(c);
            JsonObject u = c.Session.User;
            bool bOk = (c["67"] == null || c["67"].Equals(Str(u["UserId"]), StringComparison.OrdinalIgnoreCase)) && c["68"] == Str(u["Password"]);
            return Resp(bOk ? 0 : 10052, bOk, "true");
        }

        /// <summary>ChangePassword(req{68,NewPassword}): 10051 changed, 10053 current password wrong, 10052 the new one breaks the rules.</summary>
        static JsonNode ChangePassword(Call c)
        {
            if (c.Session == null) return Expired(c);
            JsonObject u = c.Session.User;
            string strNew = c["NewPassword"] ?? "", strOld = Str(u["Password"]);
            if (c["68"] != strOld) return Fail(10053, "The current password is wrong.");
            int nMin = int.TryParse(c.S.Setting("MIN_PASSWORD_LENGTH"), out int a) ? a : 6, nMax = int.TryParse(c.S.Setting("PASSWORD_LENGTH"), out int b) ? b : 12;
            string strBroken = strNew.Length < nMin ? "NNSL8" : strNew.Length > nMax ? "NNSL7"
                : !Regex.IsMatch(strNew, "[A-Za-z]") || !Regex.IsMatch(strNew, "[0-9]") ? "NNSL9" : strNew == strOld ? "10007" : null;
            if (strBroken != null) return Fail(10052, c.S.Message(strBroken));
            u["Password"] = strNew;
            return Resp(10051, true, "Password changed successfully.");
        }

        static void NewOtp(Session o) { o.Otp = new Random().Next(100000, 999999).ToString(); o.OtpTries = 0; }

        /// <summary>AuthenticateSecondLevel(req{Mode,OTP,QuestionCode,Answer}): G = new code (10061, shown in the stand-in's message); V: 0, 10062 wrong, 10063 too many.</summary>
        static JsonNode AuthenticateSecondLevel(Call c)
        {
            Session o = c.Session;
            if (o == null) return Expired(c);
            if ("G".Equals(c["Mode"], StringComparison.OrdinalIgnoreCase)) { NewOtp(o); return Fail(10061, "A new code was sent (stand-in: the code is " + o.Otp + ")."); }
            if (o.OtpTries >= 3) return Fail(10063, "Too many wrong tries. Please sign in again.");
            bool bOk = string.IsNullOrEmpty(c["OTP"])
                ? !string.IsNullOrEmpty(Str(o.User["SecretQuestion"])) && c["QuestionCode"] == Str(o.User["SecretQuestion"])
                    && (c["Answer"] ?? "").Trim().Equals(Str(o.User["SecretAnswer"]), StringComparison.OrdinalIgnoreCase)
                : c["OTP"] == o.Otp;
            if (bOk) { o.OtpTries = 0; return Ok("Authenticated."); }
            return ++o.OtpTries >= 3 ? Fail(10063, "Too many wrong tries. Please sign in again.") : Fail(10062, "The code or answer is wrong.");
        }

        /// <summary>GetSecretQuestions(token, txn): table 0 = nSecretQuestCode, sSecretQuestion.</summary>
        static JsonNode GetSecretQuestions(Call c) => c.Session == null ? Expired(c) : Ok("", Rows(c.S.List("SecretQuestions")));

        /// <summary>CheckPasswordSettings: ResponseStatus true when the user has a secret question.</summary>
        static JsonNode CheckPasswordSettings(Call c) => c.Session == null ? Expired(c) : Resp(0, !string.IsNullOrEmpty(Str(c.Session.User["SecretQuestion"])), "");

        /// <summary>SavePasswordSettings(req{68,SQ,SA}): stores question and answer when the password is the user's.</summary>
        static JsonNode SavePasswordSettings(Call c)
        {
            if (c.Session == null) return Expired(c);
            JsonObject u = c.Session.User;
            if (c["68"] != Str(u["Password"])) return Fail(1, "The password is wrong. Password settings were not saved.");
            if (!Rows(c.S.List("SecretQuestions")).Any(q => Str(q["nSecretQuestCode"]) == c["SQ"])) return Fail(2, "Please select a secret question.");
            if (string.IsNullOrWhiteSpace(c["SA"])) return Fail(3, "Please enter the secret answer.");
            u["SecretQuestion"] = c["SQ"];
            u["SecretAnswer"] = c["SA"].Trim();
            return Ok("Password settings saved successfully.");
        }

        // ---- Preferences and hotkeys ----

        /// <summary>SaveUserPreferences(plain req{Name=value,..}): stored, returned as table 2 of the next sign-in.</summary>
        static JsonNode SaveUserPreferences(Call c)
        {
            if (c.Session == null) return Expired(c);
            if (c["AutoLockTime"] is string strLock && (!int.TryParse(strLock, out int n) || n < 0 || n > 999)) return Fail(1, "Auto-lock time must be 0 to 999 minutes.");
            foreach (string k in new[] { "Dividend", "InterestRate" })
                if (c[k] is string v && (!double.TryParse(v, NumberStyles.Float, Inv, out double d) || d < 0 || d > 99.99)) return Fail(2, k + " must be between 0 and 99.99.");
            JsonObject o = c.Session.User["Preferences"] as JsonObject ?? (JsonObject)(c.Session.User["Preferences"] = new JsonObject());
            foreach (KeyValuePair<string, string> kv in c.Fields.Where(kv => kv.Key != "67" && kv.Key != "396" && kv.Key != "7")) o[kv.Key] = kv.Value;
            return Ok("Preferences saved.");
        }

        /// <summary>HotkeyTemplate(req{4=token,mode,TemplateName,MenuKeys}, txn): V lists (system hotkeys, templates); D deletes; I adds or replaces.</summary>
        static JsonNode HotkeyTemplate(Call c)
        {
            if (c.Session == null) return Expired(c);
            JsonArray lst = c.S.List("HotkeyTemplates", c.Session.User);
            string strMode = (c["mode"] ?? "V").ToUpperInvariant(), strName = c["TemplateName"];
            if (strMode == "V") return Ok("", Rows(c.S.List("SystemHotkeys")), Rows(lst));
            if (string.IsNullOrWhiteSpace(strName)) return Fail(1, "Template name is required.");
            JsonObject o = Rows(lst).FirstOrDefault(t => Str(t["sTemplateName"]) == strName);
            if (strMode == "D") return o != null && lst.Remove(o) ? Ok("Template deleted.") : Fail(1, "No template " + strName);
            if (o == null) lst.Add(o = new JsonObject { ["sTemplateName"] = strName });
            o["sMenuKeys"] = c["MenuKeys"] ?? "";
            return Ok("Template saved.");
        }

        // ---- Addendum notices ----

        /// <summary>GetAccepetdNoticeStatus: one row of the notices not yet answered (no row when none is left).</summary>
        static JsonNode GetAccepetdNoticeStatus(Call c)
        {
            if (c.Session == null) return Expired(c);
            JsonArray lstDone = c.S.List("AcceptedNotices", c.Session.User);
            List<JsonObject> lst = Rows(c.S.List("Notices")).Where(n => !lstDone.Any(x => Str(x) == Str(n["Id"]))).ToList();
            JsonObject o = new JsonObject { ["Notice List"] = string.Join("|", lst.Select(n => Str(n["Text"]))),
                ["Notice ID List"] = string.Join("|", lst.Select(n => Str(n["Id"]))), ["Notice Title List"] = string.Join("|", lst.Select(n => Str(n["Title"]))) };
            return Ok(lst.Count.ToString(), lst.Count == 0 ? new JsonObject[0] : new[] { o });
        }

        /// <summary>SaveNoticeStatusDetails(req{NoticeId,mode}): stores the answer; fails for an unknown or already answered notice.</summary>
        static JsonNode SaveNoticeStatusDetails(Call c)
        {
            if (c.Session == null) return Expired(c);
            JsonArray lstDone = c.S.List("AcceptedNotices", c.Session.User);
            string strId = c["NoticeId"];
            if (!Rows(c.S.List("Notices")).Any(n => Str(n["Id"]) == strId)) return Fail(1, "Unknown notice " + strId);
            if (lstDone.Any(x => Str(x) == strId)) return Fail(2, "Notice " + strId + " is already saved.");
            lstDone.Add(strId);
            return Ok("Notice " + strId + " saved (" + c["mode"] + ").");
        }

        // ---- Mailbox ----

        /// <summary>GetSubjectCategory: table 0 = mail categories (nSubCategoryId, sSubCategory).</summary>
        static JsonNode GetSubjectCategory(Call c) => c.Session == null ? Expired(c) : Ok("", Rows(c.S.List("MailCategories")));

        /// <summary>GetClientInboxDetails(req{nId,Flag,FromDate,ToDate,Subject}): the user's mails, newest first; ResponseString = unread count; nId marks one read.</summary>
        static JsonNode GetClientInboxDetails(Call c)
        {
            if (c.Session == null) return Expired(c);
            JsonArray lstMails = c.S.List("Mails", c.Session.User);
            foreach (JsonObject m in Rows(lstMails).Where(m => c["nId"] != "0" && Str(m["nId"]) == c["nId"])) m["bRead"] = "1";
            DateTime Date(string s) => DateTime.TryParse(s, Inv, DateTimeStyles.None, out DateTime d) ? d.Date : DateTime.MinValue;
            IEnumerable<JsonObject> lst = Rows(lstMails).Where(m => (string.IsNullOrEmpty(c["Subject"]) || c["Subject"] == "0" || Str(m["nSubCategoryId"]) == c["Subject"])
                && Date(Str(m["dtDate"])) >= Date(c["FromDate"]) && (Date(c["ToDate"]) == DateTime.MinValue || Date(Str(m["dtDate"])) <= Date(c["ToDate"]))
                && (c["Flag"] != "U" || Str(m["bRead"]) == "0"));
            return Ok(Rows(lstMails).Count(m => Str(m["bRead"]) == "0").ToString(), lst.OrderByDescending(m => Str(m["dtDate"])).ThenByDescending(m => int.Parse(Str(m["nId"]))).ToList());
        }

        /// <summary>InsertClientMails(req{ClientName,AdminName,Subject,Content (Uri-escaped)}): adds the mail (bRead "1") to the user's mailbox.</summary>
        static JsonNode InsertClientMails(Call c)
        {
            if (c.Session == null) return Expired(c);
            JsonObject objCat = Rows(c.S.List("MailCategories")).FirstOrDefault(x => Str(x["nSubCategoryId"]) == c["Subject"]);
            if (objCat == null) return Fail(1, "Select a subject.");
            string strContent = Uri.UnescapeDataString(c["Content"] ?? "");
            if (string.IsNullOrWhiteSpace(strContent)) return Fail(2, "Enter the message.");
            c.S.List("Mails", c.Session.User).Add(new JsonObject
            {
                ["nId"] = c.S.NextId().ToString(), ["sSubject"] = objCat["sSubCategory"]?.DeepClone(), ["nSubCategoryId"] = c["Subject"], ["sContent"] = strContent,
                ["sFrom"] = c["ClientName"] ?? Str(c.Session.User["UserName"]), ["sTo"] = c["AdminName"] ?? "", ["dtDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv), ["bRead"] = "1"
            });
            return Ok("Mail sent.");
        }
    }
}
