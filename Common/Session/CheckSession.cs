using System;
using System.Threading;
using IxtaVel.Common.LanteTorWCF;

namespace IxtaVel.Common
{
    /// <summary>Asks the site whether the session is alive; an expired one (109) opens the session-expired page.</summary>
    public class CheckSession
    {
        public delegate void ChkSession(bool bResult);
        /// <summary>Raised on a later turn: true when the session is alive.</summary>
        public event ChkSession evChkSession;

        /// <summary>Sends the check.</summary>
        public void checkSession()
        {
            try
            {
                WCFClient objClient = new WCFClient();
                objClient.CheckSessionCompleted += new EventHandler<CheckSessionCompletedEventArgs>(objClient_CheckSessionCompleted);
                objClient.CheckSessionAsync(CommonMethods.Encrypt(ClientLogin.Request("67", User.UserId, "396", User.GroupId, "7", User.OCToken)), User.OCToken, User.OCTransactionId);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("CheckSession.cs", "checkSession", ex);
            }
        }

        private void objClient_CheckSessionCompleted(object sender, CheckSessionCompletedEventArgs e)
        {
            bool bAlive = e.Error == null && e.Result.ResponseStatus && e.Result.ResponseCode != 109;
            if (e.Error == null)
                CommonMethods.ValidateSession(e.Result);
            if (evChkSession != null)
                evChkSession(bAlive);
        }
    }

    /// <summary>Second level of authentication after sign-in: a one-time code sent to the user, or the secret answer.</summary>
    public class Authentication
    {
        /// <summary>True: the second level is needed.</summary>
        public delegate void SetAuthenticationEvent(bool IsLoginLevel);
        /// <summary>Empty message = passed; else the text to show, and whether to hide "regenerate".</summary>
        public delegate void AuthenticationCompleteEvent(string strAuthMsg, bool bHideRegenerate);
        public event SetAuthenticationEvent evtSetAuthentication;
        public event AuthenticationCompleteEvent evtAuthenticationCompleteEvent;

        /// <summary>
        /// Raises <see cref="evtSetAuthentication"/> on a later turn: true when CONST_SECONDLEVEL_AUTH_STATUS is "ON" and
        /// the sign-in answer asked for the second level.
        /// </summary>
        public void CheckAuthenticationLevel()
        {
            bool bIsLoginLevel = ConfigManager.CONST_SECONDLEVEL_AUTH_STATUS == "ON" && User.IsSecondLevelAuthRequired;
            (SynchronizationContext.Current ?? new SynchronizationContext()).Post(new SendOrPostCallback(state =>
            {
                if (evtSetAuthentication != null)
                    evtSetAuthentication(bIsLoginLevel);
            }), null);
        }

        /// <summary>Checks the code typed (or, with no code, the secret answer), or with bRegenerate asks for a new code.</summary>
        public void AuthenticateUser(string strOTPToken, bool bIsLoginLevel, string strQuestionCode, string strAnswer, bool bRegenerate)
        {
            try
            {
                WCFClient objClient = new WCFClient();
                objClient.AuthenticateSecondLevelCompleted += new EventHandler<AuthenticateSecondLevelCompletedEventArgs>(objClient_AuthenticateSecondLevelCompleted);
                objClient.AuthenticateSecondLevelAsync(CommonMethods.Encrypt(ClientLogin.Request("67", User.UserId, "396", User.GroupId, "7", User.OCToken, "Mode", bRegenerate ? "G" : "V",
                    "OTP", strOTPToken, "QuestionCode", strQuestionCode, "Answer", strAnswer)), User.OCToken, User.OCTransactionId);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Authentication.cs", "AuthenticateUser", ex);
            }
        }

        /// <summary>Codes: 0 passed; 10061 new code sent; 10062 wrong code; 10063 too many tries (no new code).</summary>
        private void objClient_AuthenticateSecondLevelCompleted(object sender, AuthenticateSecondLevelCompletedEventArgs e)
        {
            string strMessage = ConfigManager.GetMessage("NNSL1", "The server could not be reached.");
            if (e.Error == null)
            {
                CommonMethods.ValidateSession(e.Result);
                User.CipherRespMsg = e.Result.ResponseString;
                strMessage = e.Result.ResponseCode == 0 ? string.Empty : string.IsNullOrEmpty(e.Result.ResponseString) ? "Authentication Failed." : e.Result.ResponseString;
            }
            if (evtAuthenticationCompleteEvent != null)
                evtAuthenticationCompleteEvent(strMessage, e.Error == null && e.Result.ResponseCode == 10063);
        }
    }
}
