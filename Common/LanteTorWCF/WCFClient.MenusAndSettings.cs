//File Name		    : WCFClient.MenusAndSettings.cs
//Functionality	    : LanteTor operations of the menus, password settings and preferences.
using System;

namespace IxtaVel.Common.LanteTorWCF
{
    public partial class WCFClient
    {
        #region Events

        public event EventHandler<ServiceCompletedEventArgs> GetMenusCompleted, GetSecretQuestionsCompleted, CheckPasswordSettingsCompleted, SavePasswordSettingsCompleted, SaveUserPreferencesCompleted;

        #endregion

        #region Operations

        /// <summary>The user's menus (table 0: a row per menu, columns named like the Menu properties).</summary>
        public void GetMenusAsync(string strToken, string strTransactionId) { Call("GetMenus", () => GetMenusCompleted, strToken, strTransactionId); }

        /// <summary>The secret questions (table 0: nSecretQuestCode, sSecretQuestion).</summary>
        public void GetSecretQuestionsAsync(string strToken, string strTransactionId) { Call("GetSecretQuestions", () => GetSecretQuestionsCompleted, strToken, strTransactionId); }

        /// <summary>Whether the user's secret question is set (request: encrypted "67|396").</summary>
        public void CheckPasswordSettingsAsync(string strRequest, string strToken, string strTransactionId) { Call("CheckPasswordSettings", () => CheckPasswordSettingsCompleted, strRequest, strToken, strTransactionId); }

        /// <summary>Saves the secret question and answer (request: encrypted "67|396|68|SQ|SA").</summary>
        public void SavePasswordSettingsAsync(string strRequest, string strToken, string strTransactionId) { Call("SavePasswordSettings", () => SavePasswordSettingsCompleted, strRequest, strToken, strTransactionId); }

        /// <summary>Saves the general preferences (request: "67|396|Name=value|...").</summary>
        public void SaveUserPreferencesAsync(string strRequest, string strToken, string strTransactionId) { Call("SaveUserPreferences", () => SaveUserPreferencesCompleted, strRequest, strToken, strTransactionId); }

        private void Call(string strOperation, Func<EventHandler<ServiceCompletedEventArgs>> fnHandler, params object[] arrArgs)
        {
            Invoke(strOperation, arrArgs, (r, e, s) => new ServiceCompletedEventArgs(r, e, s), fnHandler);
        }

        #endregion
    }
}
