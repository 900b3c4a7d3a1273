/*
 * Holds the signed-in user's general preferences and the editable tab that saves them.
 * UserPreference.Fill builds a GeneralPreferences from the sign-in table and then swaps it into
 * General. The tab works on a copy made with the copy constructor. Copying, parsing from text,
 * building the request and restoring defaults all walk StoredNames by reflection. A property
 * missing from that array is therefore neither copied nor sent, and every name in the array needs
 * a matching public property.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using IxtaVel.Common.LanteTorWCF;

namespace IxtaVel.Common;

/// <summary>The signed-in user's preferences; <see cref="General"/> is read by the shell.</summary>
public static class UserPreference
{
    public static GeneralPreferences General = new GeneralPreferences();

    /// <summary>Fills <see cref="General"/> from the sign-in answer's preferences table: row "0", columns named like the stored GeneralPreferences properties.</summary>
    public static void Fill(SLDataTable objTable)
    {
        GeneralPreferences objGen = new GeneralPreferences();
        SLDataRow objRow;
        // Reads the row keyed "0". If the table, its rows or that row are missing, every
        // preference keeps its default. SetValue skips columns that are not in StoredNames.
        if (objTable != null && objTable.Rows != null && objTable.Rows.TryGetValue("0", out objRow) && objRow != null)
            foreach (KeyValuePair<string, string> objCell in objRow) objGen.SetValue(objCell.Key, objCell.Value);
        // Filled into a fresh object and assigned last, so General never holds a half-filled set.
        General = objGen;
    }
}

/// <summary>The General tab of the preferences: a copy of <see cref="UserPreference.General"/>, saved to the site (SaveUserPreferences) or set back to the defaults.</summary>
public class GeneralPreferences : BaseViewModel
{
    #region Members

    public delegate void SavedGeneralPreferences(bool bIsSuccess);
    public delegate void RestoreUserGenPreferences();
    public event SavedGeneralPreferences evtSavedGeneralPreferences;
    public event RestoreUserGenPreferences evtRestoreUserGenPreferences;

    /// <summary>The properties stored at the site, in request order.</summary>
    public static readonly string[] StoredNames = { "ShowClock", "IsAutoLock", "AutoLockTime", "DefaultHotkeyTemplateName", "DefaultPeriodicityExpiryId", "Dividend", "InterestRate" };

    /// <summary>
    /// Defaults: clock shown, auto-lock off with 0 minutes, no default template, periodicity 1, and
    /// dividend and rate 0. RestoreUserGeneralPreferences copies these values from a new instance.
    /// </summary>
    private bool bShowClock = true, bIsAutoLock;
    private int iAutoLockTime;
    private string strDefaultHotkeyTemplateName = string.Empty;
    private long lDefaultPeriodicityExpiryId = 1;
    private double dDividend, dInterestRate;

    #endregion

    #region Properties

    public GeneralPreferences() { }

    /// <summary>A copy to edit.</summary>
    public GeneralPreferences(GeneralPreferences objOther)
    {
        // A null source leaves this instance at the defaults.
        foreach (string strName in objOther == null ? new string[0] : StoredNames) Property(strName).SetValue(this, Property(strName).GetValue(objOther));
    }

    public bool ShowClock { get => bShowClock; set => Set(ref bShowClock, value); }
    public bool IsAutoLock { get => bIsAutoLock; set => Set(ref bIsAutoLock, value); }
    public int AutoLockTime { get => iAutoLockTime; set => Set(ref iAutoLockTime, value); }
    public string DefaultHotkeyTemplateName { get => strDefaultHotkeyTemplateName; set => Set(ref strDefaultHotkeyTemplateName, value ?? string.Empty); }
    public double Dividend { get => dDividend; set => Set(ref dDividend, value); }
    public double InterestRate { get => dInterestRate; set => Set(ref dInterestRate, value); }
    /// <summary>
    /// SelectedPeriodicity is derived from this id, so it is notified only when Set reports a real
    /// change.
    /// </summary>
    public long DefaultPeriodicityExpiryId { get => lDefaultPeriodicityExpiryId; set { if (Set(ref lDefaultPeriodicityExpiryId, value)) RaisePropertyChanged("SelectedPeriodicity"); } }

    public List<KeyValuePair<long, string>> DefaultPeriodicityList
    {
        // Built on each read, with keys 1, 2 and 3 for the three entries.
        get { return new[] { "Near Month", "Next Month", "Far Month" }.Select((s, i) => new KeyValuePair<long, string>(i + 1, s)).ToList(); }
    }

    public KeyValuePair<long, string> SelectedPeriodicity
    {
        // An id outside 1 to 3 gives the default pair: Key 0 and a null text.
        get { return DefaultPeriodicityList.FirstOrDefault(a => a.Key == lDefaultPeriodicityExpiryId); }
        // Key 0, as from a cleared combo, is ignored and the stored id is kept.
        set { if (value.Key != 0) DefaultPeriodicityExpiryId = value.Key; }
    }

    public List<string> HotkeyTemplateNames { get { return User.UserHotkeyTemplates == null ? new List<string>() : User.UserHotkeyTemplates.Keys.ToList(); } }

    #endregion

    #region Methods

    private static PropertyInfo Property(string strName) { return typeof(GeneralPreferences).GetProperty(strName); }

    /// <summary>Sets a stored preference from its text (bools "1"/"true"; numbers invariant; unknown names ignored).</summary>
    internal void SetValue(string strName, string strValue)
    {
        // Unknown names and empty text leave the current value as it is.
        if (!StoredNames.Contains(strName) || string.IsNullOrEmpty(strValue)) return;
        Type objType = Property(strName).PropertyType;
        // Example: IsAutoLock with "1" or "True" gives true, and any other text gives false.
        // AutoLockTime with "15" gives 15. Text that fails to parse with a FormatException is
        // skipped, keeping the old value.
        try { Property(strName).SetValue(this, objType == typeof(bool) ? strValue == "1" || strValue.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ChangeType(strValue, objType, CultureInfo.InvariantCulture)); }
        catch (FormatException) { }
    }

    /// <summary>The request of SaveUserPreferences: "67=user|396=group|Name=value|..." (bools 1/0, numbers invariant).</summary>
    public string ToRequest()
    {
        // Example with the defaults: the two header pairs, then
        // "|ShowClock=1|IsAutoLock=0|AutoLockTime=0|DefaultHotkeyTemplateName=|DefaultPeriodicityExpiryId=1|Dividend=0|InterestRate=0".
        return (int)RequestHeader.ClientId + "=" + User.UserId + "|" + (int)RequestHeader.GroupId + "=" + User.GroupId + string.Concat(StoredNames.Select(n =>
        {
            object objValue = Property(n).GetValue(this);
            return "|" + n + "=" + (objValue is bool ? ((bool)objValue ? "1" : "0") : Convert.ToString(objValue, CultureInfo.InvariantCulture));
        }));
    }

    /// <summary>Sends the preferences (auto-lock 0 to 999 minutes, else false at once); once saved, the default hotkey template becomes the selected one.</summary>
    public void SaveUserGeneralPreferences()
    {
        ClearAllErrors();
        // An out-of-range time is reported both as an error on AutoLockTime and as a failed save.
        // No request is sent.
        if (AutoLockTime < 0 || AutoLockTime > 999)
        {
            AddError("AutoLockTime", "Auto lock time must be between 0 and 999 minutes.");
            if (evtSavedGeneralPreferences != null) evtSavedGeneralPreferences(false);
            return;
        }
        WCFClient objClient = new WCFClient();
        objClient.SaveUserPreferencesCompleted += new EventHandler<ServiceCompletedEventArgs>(objClient_SaveUserPreferencesCompleted);
        objClient.SaveUserPreferencesAsync(ToRequest(), User.OCToken, User.OCTransactionId);
    }

    private void objClient_SaveUserPreferencesCompleted(object sender, ServiceCompletedEventArgs e)
    {
        bool bSuccess = false;
        try
        {
            (sender as WCFClient).CloseAsync();
            // Result is read only when Error is null, because reading it after a failed call
            // throws.
            if (e.Error == null) CommonMethods.ValidateSession(e.Result);
            bSuccess = e.Error == null && e.Result.ResponseStatus;
            Dictionary<string, string> dTemplate;
            // Uses this copy's DefaultHotkeyTemplateName. A name with no session template leaves
            // the active template unchanged.
            if (bSuccess && User.UserHotkeyTemplates != null && User.UserHotkeyTemplates.TryGetValue(DefaultHotkeyTemplateName, out dTemplate)) User.SelectedHotkeyTemplate = dTemplate;
        }
        catch (Exception ex)
        {
            LogManager.WriteErrorLog("UserPreference.cs", "objClient_SaveUserPreferencesCompleted", ex);
        }
        // Also raised after an exception has been logged, so each reply produces one report.
        if (evtSavedGeneralPreferences != null) evtSavedGeneralPreferences(bSuccess);
    }

    /// <summary>Sets the defaults (kept once saved) and raises <see cref="evtRestoreUserGenPreferences"/>.</summary>
    public void RestoreUserGeneralPreferences()
    {
        ClearAllErrors();
        GeneralPreferences objDefaults = new GeneralPreferences();
        // Each setter raises its own change notification. Nothing reaches the site until
        // SaveUserGeneralPreferences is called.
        foreach (string strName in StoredNames) Property(strName).SetValue(this, Property(strName).GetValue(objDefaults));
        if (evtRestoreUserGenPreferences != null) evtRestoreUserGenPreferences();
    }

    #endregion
}
