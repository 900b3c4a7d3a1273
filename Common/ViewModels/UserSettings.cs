/*
 * Backs the password-settings form: a secret question, its answer and the current password.
 * FillSecretQuestions puts the site's questions into BindableDataSources under "TBData" and raises
 * evtSecretQuestionsLoaded. CheckPasswordSettings stores the site's status and message in
 * ResponseStatus and ResponseMsg, then raises evtValidatePwdSettings. ValidatePasswordSettings
 * fills the per-property errors. SavePasswordSettings sends the form and reports through the same
 * two properties and evtRequestSent. Each request creates a new WCFClient, which its completion
 * handler closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IxtaVel.Common.LanteTorWCF;

namespace IxtaVel.Common;

/// <summary>A secret question as the password-settings combo lists it.</summary>
public class SecretQuestion
{
    public string nSecretQuestCode { get; set; }
    public string sSecretQuestion { get; set; }
}

/// <summary>
/// Password settings (menu 225): the secret question and answer, confirmed with the current password.
/// Loads the questions, tells whether they are set, validates and saves (operations GetSecretQuestions, CheckPasswordSettings and SavePasswordSettings).
/// </summary>
public class UserSettings : BaseViewModel
{
    #region Events

    public delegate void SecretQuestionsLoaded();
    public delegate void RequestSent();
    public delegate void ValidatePwdSettings();

    public event SecretQuestionsLoaded evtSecretQuestionsLoaded;
    public event RequestSent evtRequestSent;
    public event ValidatePwdSettings evtValidatePwdSettings;

    #endregion

    #region Properties

    /// <summary>
    /// The question code starts at "1", the same value ClearForgotPwdDetails returns to.
    /// </summary>
    private string strPassword = string.Empty, strSecretAnswer = string.Empty, strSecretQuestionCode = "1";

    public Dictionary<string, IEnumerable> BindableDataSources = new Dictionary<string, IEnumerable>();

    /// <summary>
    /// Each setter drops its field's error first, so editing a field clears its message until
    /// validation runs again. Null becomes empty for the password and the answer.
    /// </summary>
    public string Password { get { return strPassword; } set { RemoveError("Password"); Set(ref strPassword, value ?? string.Empty); } }
    public string SecretAnswer { get { return strSecretAnswer; } set { RemoveError("SecretAnswer"); Set(ref strSecretAnswer, value ?? string.Empty); } }
    public string SecretQuestionCode { get { return strSecretQuestionCode; } set { RemoveError("SecretQuestionCode"); Set(ref strSecretQuestionCode, value); } }
    public bool ResponseStatus { get; set; }
    public string ResponseMsg { get; set; } = string.Empty;

    #endregion

    #region Requests

    /// <summary>Asks for the secret questions (GetSecretQuestions).</summary>
    public void FillSecretQuestions()
    {
        WCFClient objClient = new WCFClient();
        objClient.GetSecretQuestionsCompleted += new EventHandler<ServiceCompletedEventArgs>(objClient_GetSecretQuestionsCompleted);
        objClient.GetSecretQuestionsAsync(User.OCToken, User.OCTransactionId);
    }

    private void objClient_GetSecretQuestionsCompleted(object sender, ServiceCompletedEventArgs e)
    {
        try
        {
            (sender as WCFClient).CloseAsync();
            // A failed call returns without raising evtSecretQuestionsLoaded and leaves any
            // earlier list in place.
            if (e.Error != null) return;
            CommonMethods.ValidateSession(e.Result);
            GridDataTable objTable = GridDataTable.GenerateGridDataTable(e.Result.ResponseSLDataSet, false);
            // A missing table gives an empty list. A row without a column gets a null code or a
            // null text.
            BindableDataSources["TBData"] = objTable == null ? new List<SecretQuestion>() : objTable.lstGridDataRows.Select(a => new SecretQuestion()
            {
                nSecretQuestCode = a.ContainsKey("nSecretQuestCode") ? Convert.ToString(a["nSecretQuestCode"]) : null,
                sSecretQuestion = a.ContainsKey("sSecretQuestion") ? Convert.ToString(a["sSecretQuestion"]) : null
            }).ToList();
            if (evtSecretQuestionsLoaded != null) evtSecretQuestionsLoaded();
        }
        catch (Exception ex)
        {
            LogManager.WriteErrorLog("UserSettings.cs", "objClient_GetSecretQuestionsCompleted", ex);
        }
    }

    /// <summary>Asks whether the question and answer are set (CheckPasswordSettings).</summary>
    public void CheckPasswordSettings()
    {
        WCFClient objClient = new WCFClient();
        objClient.CheckPasswordSettingsCompleted += new EventHandler<ServiceCompletedEventArgs>(objClient_CheckPasswordSettingsCompleted);
        objClient.CheckPasswordSettingsAsync(CommonMethods.Encrypt((int)RequestHeader.ClientId + "=" + User.UserId + "|" + (int)RequestHeader.GroupId + "=" + User.GroupId), User.OCToken, User.OCTransactionId);
    }

    private void objClient_CheckPasswordSettingsCompleted(object sender, ServiceCompletedEventArgs e)
    {
        try
        {
            (sender as WCFClient).CloseAsync();
            // On a failed call, ResponseStatus and ResponseMsg keep their old values and no event
            // is raised.
            if (e.Error != null) return;
            CommonMethods.ValidateSession(e.Result);
            ResponseStatus = e.Result.ResponseStatus;
            ResponseMsg = e.Result.ResponseString ?? string.Empty;
            if (evtValidatePwdSettings != null) evtValidatePwdSettings();
        }
        catch (Exception ex)
        {
            LogManager.WriteErrorLog("UserSettings.cs", "objClient_CheckPasswordSettingsCompleted", ex);
        }
    }

    /// <summary>Checks the form: password given, not over PASSWORD_LENGTH and without '|' or '=' (NNSL9), a question chosen, an answer of 3 to 50 characters.</summary>
    public void ValidatePasswordSettings()
    {
        ClearAllErrors();
        int iMaxLength;
        string strAnswer = SecretAnswer.Trim();
        // The password checks form one chain, so at most one password error is added. If
        // PASSWORD_LENGTH does not parse as a number, the length check is skipped.
        if (Password.Length == 0) AddError("Password", "Please enter Password.");
        else if (int.TryParse(ConfigManager.PASSWORD_LENGTH, out iMaxLength) && Password.Length > iMaxLength) AddError("Password", ConfigManager.GetMessage("NNSL7", "Password is too long."));
        else if (Password.IndexOfAny(new[] { '|', '=' }) >= 0) AddError("Password", ConfigManager.GetMessage("NNSL9", "Password must contain letters and digits."));
        // An empty code or "0" counts as no question chosen.
        if (string.IsNullOrEmpty(SecretQuestionCode) || SecretQuestionCode == "0") AddError("SecretQuestionCode", "Please select a Secret Question.");
        // The answer is checked after trimming. Example: "  ab " trims to "ab", length 2, which
        // fails the 3 to 50 rule.
        if (strAnswer.Length == 0) AddError("SecretAnswer", "Please enter the Secret Answer.");
        else if (strAnswer.Length < 3 || strAnswer.Length > 50) AddError("SecretAnswer", "Secret Answer must be 3 to 50 characters long.");
    }

    /// <summary>Sends the question and answer (SavePasswordSettings); <see cref="evtRequestSent"/> reports.</summary>
    public void SavePasswordSettings()
    {
        WCFClient objClient = new WCFClient();
        objClient.SavePasswordSettingsCompleted += new EventHandler<ServiceCompletedEventArgs>(objClient_SavePasswordSettingsCompleted);
        // This method does not validate, so the form is sent as it stands. '|' and '=' separate
        // the request's pairs, and validation keeps them out of the password. The answer is
        // trimmed, as ValidatePasswordSettings measured it.
        objClient.SavePasswordSettingsAsync(CommonMethods.Encrypt((int)RequestHeader.ClientId + "=" + User.UserId + "|" + (int)RequestHeader.GroupId + "=" + User.GroupId + "|" + (int)RequestHeader.Password + "=" + Password + "|SQ=" + SecretQuestionCode + "|SA=" + SecretAnswer.Trim()), User.OCToken, User.OCTransactionId);
    }

    private void objClient_SavePasswordSettingsCompleted(object sender, ServiceCompletedEventArgs e)
    {
        try
        {
            (sender as WCFClient).CloseAsync();
            if (e.Error == null) CommonMethods.ValidateSession(e.Result);
            // Unlike the other two replies, a failed call still raises evtRequestSent, with status
            // false and a fixed message.
            ResponseStatus = e.Error == null && e.Result.ResponseStatus;
            ResponseMsg = e.Error != null ? "Password settings could not be saved." : e.Result.ResponseString ?? string.Empty;
            if (evtRequestSent != null) evtRequestSent();
        }
        catch (Exception ex)
        {
            LogManager.WriteErrorLog("UserSettings.cs", "objClient_SavePasswordSettingsCompleted", ex);
        }
    }

    /// <summary>Clears password, answer and errors; selects the first question.</summary>
    public void ClearForgotPwdDetails()
    {
        // Resets the form to its starting values. Each setter drops its own field's error, and
        // ClearAllErrors removes whatever remains.
        Password = string.Empty;
        SecretAnswer = string.Empty;
        SecretQuestionCode = "1";
        ClearAllErrors();
    }

    #endregion
}
