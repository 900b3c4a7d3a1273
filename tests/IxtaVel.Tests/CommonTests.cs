/*
 * Checks the client's login, service and encryption code against a running site through the Shell
 * fixture S. Each test that talks to the site first calls S.Ready(), starts a ClientLogin or
 * WCFClient request, and then waits with S.Until or S.Pump, because answers arrive asynchronously.
 * Results are compared with the site's own state, read through S.SiteUser() and S.State.Sessions.
 * The sign-in test calls S.Dirty() at its end. The unreachable-site test points
 * Application.Current.Host.Source elsewhere and restores it in a finally block, so later tests
 * still reach the original site.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using IxtaVel.Common;
using IxtaVel.Common.LanteTorWCF;
using Xunit;

namespace IxtaVel.Tests
{
    /// <summary>Rules of IxtaVel.Common against the site: request and response parsing, ClientLogin validation and result codes, session code 109.</summary>
    public class CommonTests : ShellTest
    {
        public CommonTests(Shell objShell) : base(objShell) { }

        /// <summary>
        /// Each row gives old, new and confirm passwords, the field expected to hold the one error,
        /// and its code. For example, new and confirm both "Ab1" expect a single NewPassword error
        /// with code NNSL8, and confirm "Fresh1358" expects a ConfirmPassword error with code
        /// 10006.
        /// </summary>
        [Theory]
        [InlineData("", "Fresh1357", "Fresh1357", "Password", "10003")]
        [InlineData(Shell.Password, "", "", "NewPassword", "10004")]
        [InlineData(Shell.Password, "Ab1", "Ab1", "NewPassword", "NNSL8")]
        [InlineData(Shell.Password, "Abcdefgh12345", "Abcdefgh12345", "NewPassword", "NNSL7")]
        [InlineData(Shell.Password, "Abcdefgh", "Abcdefgh", "NewPassword", "NNSL9")]
        [InlineData(Shell.Password, Shell.Password, Shell.Password, "NewPassword", "10007")]
        [InlineData(Shell.Password, "Fresh1357", "", "ConfirmPassword", "10005")]
        [InlineData(Shell.Password, "Fresh1357", "Fresh1358", "ConfirmPassword", "10006")]
        public void ClientLogin_ChangePasswordValidationRefusesWithoutSending(string strOld, string strNew, string strConfirm, string strField, string strCode)
        {
            S.Ready();
            bool bRaised = false;
            ClientLogin o = new ClientLogin { UserId = User.UserId, GroupId = User.GroupId, IsChangePwdPostLogin = true, IsChangePwdMandatory = true, Password = strOld, NewPassword = strNew, ConfirmPassword = strConfirm };
            o.evSendLoginRequest += () => bRaised = true;
            // The evSendLoginRequest handler is expected to run even for these failing inputs.
            // That nothing reached the site is checked afterwards through the site's stored
            // password.
            o.ValidateLogin(false, true, 7, false, false);
            Assert.True(bRaised);
            Assert.True(o.HasErrors);
            List<string> lstErrors = o.GetErrors(strField);
            Assert.Single(lstErrors);
            // The message text is compared only for codes that ConfigManager.dMsgMaster knows.
            // Otherwise only the single error is checked.
            if (ConfigManager.dMsgMaster.ContainsKey(strCode)) Assert.Equal(ConfigManager.dMsgMaster[strCode], lstErrors[0]);
            S.Pump(300);
            // After 300 ms of pumping, the site's password must still be Shell.Password, so no
            // change was applied.
            Assert.Equal(Shell.Password, (string)S.SiteUser()["Password"]);
            // Clearing must leave no error on any field.
            o.ClearAllValidations();
            Assert.False(o.HasErrors);
        }

        /// <summary>
        /// Rows: the right password without force expects 10002, with force 10000, and a wrong
        /// password with force 10001.
        /// </summary>
        [Theory]
        [InlineData(Shell.Password, false, "10002")]
        [InlineData(Shell.Password, true, "10000")]
        [InlineData("Wrong1234", true, "10001")]
        public void ClientLogin_SignInResultCodes(string strPassword, bool bForce, string strCode)
        {
            S.Ready();
            string strOldToken = User.OCToken;
            bool bRaised = false;
            ClientLogin o = new ClientLogin { UserId = Shell.UserId, GroupId = Shell.GroupId, Password = strPassword };
            o.evSendLoginRequest += () => bRaised = true;
            o.ValidateLogin(bForce, true, 7, false, false);
            Assert.True(S.Until(() => bRaised));
            Assert.False(o.HasErrors);
            Assert.Equal(strCode, User.AuthCode);
            // On success, the site user must have exactly one session, and its token must be the
            // OCToken the client now holds.
            if (strCode == ClientLogin.LOGIN_SUCCESS)
                Assert.Equal(new[] { User.OCToken }, S.State.Sessions.Values.Where(x => x.User == S.SiteUser()).Select(x => x.Token));
            else
            {
                // On refusal, a message is set and the token from before the attempt is kept.
                Assert.False(string.IsNullOrEmpty(User.AuthMsg));
                Assert.Equal(strOldToken, User.OCToken);
            }
            S.Dirty();
        }

        [Fact]
        public void WCFClient_AnswersLaterOnTheUIThreadWithTablesAndRowsInOrder()
        {
            S.Ready();
            GetLinksDetailCompletedEventArgs objArgs = null;
            // The test's thread id is kept so the handler can prove it ran on the same thread as
            // the call.
            int iThread = Environment.CurrentManagedThreadId, iAnswerThread = -1;
            WCFClient c = new WCFClient();
            c.GetLinksDetailCompleted += (s, e) => { objArgs = e; iAnswerThread = Environment.CurrentManagedThreadId; };
            c.GetLinksDetailAsync();
            // Null right after the call shows the answer is never delivered synchronously.
            Assert.Null(objArgs);
            Assert.True(S.Until(() => objArgs != null));
            Assert.Equal(iThread, iAnswerThread);
            Assert.Null(objArgs.Error);
            SLDataTable t = objArgs.Result.ResponseSLDataSet.Tables["0"];
            // Row keys come back in the order "0" to "4", and GridDataTable keeps that order in
            // its rows.
            Assert.Equal(new[] { "0", "1", "2", "3", "4" }, t.Rows.Keys);
            Assert.Equal("Help & Support", t.Rows["2"]["sDisplayName"]);
            GridDataTable g = GridDataTable.GenerateGridDataTable(objArgs.Result.ResponseSLDataSet, false);
            Assert.Equal(new[] { "Disclaimer", "Register", "Feedback", "RSSReader", "Chat" }, g.lstGridDataRows.Select(r => (string)r["sName"]));
        }

        [Fact]
        public void WCFClient_TwoTablesOfTheHotkeyAnswerParseApart()
        {
            S.Ready();
            HotkeyTemplateCompletedEventArgs objArgs = null;
            WCFClient c = new WCFClient();
            c.HotkeyTemplateCompleted += (s, e) => objArgs = e;
            // The request is pipe-separated key=value pairs built from the signed-in user,
            // encrypted before sending.
            c.HotkeyTemplateAsync(CommonMethods.Encrypt("5015=" + User.SITemplateId + "|4=" + User.OCToken + "|mode=V|397=" + User.UserCode + "|TemplateName=|MenuKeys="), User.OCTransactionId);
            Assert.True(S.Until(() => objArgs != null));
            GridDataTable[] arrTables = GridDataTable.GenerateGridDataTables(objArgs.Result.ResponseSLDataSet);
            Assert.Equal(2, arrTables.Length);
            Assert.Equal(5, arrTables[0].lstGridDataRows.Count);
            Assert.Equal("Default", arrTables[1].lstGridDataRows.Single()["sTemplateName"]);
        }

        [Fact]
        public void WCFClient_AnUnknownTokenAnswers109()
        {
            S.Ready();
            AuthenticateUserPasswordCompletedEventArgs objArgs = null;
            WCFClient c = new WCFClient();
            c.AuthenticateUserPasswordCompleted += (s, e) => objArgs = e;
            c.AuthenticateUserPasswordAsync("67=DEMO|68=" + Shell.Password + "|", "no-such-token", User.OCTransactionId);
            Assert.True(S.Until(() => objArgs != null));
            // An unknown token is answered with code 109 and a false status rather than an error.
            Assert.Equal(109, objArgs.Result.ResponseCode);
            Assert.False(objArgs.Result.ResponseStatus);
        }

        [Fact]
        public void WCFClient_AnUnreachableSiteGivesAnErrorNotAResult()
        {
            S.Ready();
            Uri objSource = Application.Current.Host.Source;
            GetLinksDetailCompletedEventArgs objArgs = null;
            try
            {
                // The address change is undone in finally before the wait, so a failing assert
                // cannot leave it changed.
                Application.Current.Host.Source = new Uri("http://127.0.0.1:9/ClientBin/IxtaVel.xap");
                WCFClient c = new WCFClient();
                c.GetLinksDetailCompleted += (s, e) => objArgs = e;
                c.GetLinksDetailAsync();
            }
            finally { Application.Current.Host.Source = objSource; }
            Assert.True(S.Until(() => objArgs != null, 10000));
            Assert.NotNull(objArgs.Error);
            // With Error set, reading Result throws instead of returning a value.
            Assert.ThrowsAny<Exception>(() => objArgs.Result);
        }

        [Fact]
        public void CommonMethods_EncryptIsReversedBySiteAndSaltedEachTime()
        {
            // The text holds '=', '|', spaces and non-ASCII characters, so the round trip covers
            // them.
            string strPlain = "67=DEMO|Content=a=b|c ü €";
            string strOne = CommonMethods.Encrypt(strPlain), strTwo = CommonMethods.Encrypt(strPlain);
            // Two encryptions of the same text differ, yet the site decrypts them back to the
            // plain text.
            Assert.NotEqual(strOne, strTwo);
            Assert.Equal(strPlain, LanteTorSite.Call.Decrypt(strOne));
        }
    }
}
