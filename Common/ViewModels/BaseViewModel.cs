using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;

namespace IxtaVel.Common;

/// <summary>Base of the view models: MVVM Light's ViewModelBase with errors per property (INotifyDataErrorInfo).</summary>
public class BaseViewModel : ViewModelBase, INotifyDataErrorInfo
{
    private readonly Dictionary<string, List<string>> dErrors = new Dictionary<string, List<string>>();

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    public bool HasErrors { get { return dErrors.Count > 0; } }

    /// <summary>The errors of a property (all errors when the name is null or empty); never null.</summary>
    public List<string> GetErrors(string strPropertyName)
    {
        List<string> lstErrors;
        if (string.IsNullOrEmpty(strPropertyName)) return GetAllErrors();
        return dErrors.TryGetValue(strPropertyName, out lstErrors) ? lstErrors.ToList() : new List<string>();
    }

    IEnumerable INotifyDataErrorInfo.GetErrors(string strPropertyName) { return GetErrors(strPropertyName); }

    /// <summary>Every error, in the order the properties got their first one.</summary>
    public List<string> GetAllErrors() { return dErrors.Values.SelectMany(a => a).ToList(); }

    /// <summary>Adds an error to a property (once).</summary>
    public void AddError(string strPropertyName, string strError)
    {
        List<string> lstErrors;
        if (!dErrors.TryGetValue(strPropertyName, out lstErrors)) dErrors[strPropertyName] = lstErrors = new List<string>();
        if (lstErrors.Contains(strError)) return;
        lstErrors.Add(strError);
        OnErrorsChanged(strPropertyName);
    }

    /// <summary>Removes the errors of a property.</summary>
    public void RemoveError(string strPropertyName)
    {
        if (dErrors.Remove(strPropertyName)) OnErrorsChanged(strPropertyName);
    }

    /// <summary>Removes every error.</summary>
    public void ClearAllErrors()
    {
        foreach (string strProperty in dErrors.Keys.ToList()) RemoveError(strProperty);
    }

    private void OnErrorsChanged(string strPropertyName)
    {
        if (ErrorsChanged != null) ErrorsChanged(this, new DataErrorsChangedEventArgs(strPropertyName));
        RaisePropertyChanged("HasErrors");
    }
}
