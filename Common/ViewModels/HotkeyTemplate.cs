/*
 * Edits the user's custom hotkey templates, each a template name paired with a dictionary from
 * menu id to hotkey text. FillLists copies the session's templates into Templates, so edits stay
 * local until a save succeeds. Selecting a template rebuilds the Hotkeys display list. Picking a
 * parent menu, submenu, key and modifiers composes CurrentHotkey, which ValidateHotkeyTemplate
 * checks before AddHotkeyToMenu writes it into the selected dictionary. Save sends that dictionary
 * to the site and, on success, stores a fresh copy in the session. A snapshot made with the copy
 * constructor carries its own template copy but raises HotkeyTemplateSaved on the view model it
 * was taken from.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxtaVel.Common.LanteTorWCF;

namespace IxtaVel.Common;

/// <summary>One menu hotkey of a template, as the custom-hotkey list shows it.</summary>
public class HotkeyItem
{
    /// <summary>
    /// MenuId is the key in the template dictionary. MenuPath is "Parent-&gt;Child" as
    /// RefreshHotkeys builds it, or the bare id when the menu is unknown.
    /// </summary>
    public string MenuId { get; set; }
    public string MenuPath { get; set; }
    public string Hotkey { get; set; }
    public override string ToString() { return MenuPath + " : " + Hotkey; }
}

/// <summary>
/// Custom hotkeys (menu 255): the user's templates (menu id to hotkey text), edited on copies. Save sends the
/// selected template (HotkeyTemplate operation, mode 'I') and, once saved, makes it the session's.
/// </summary>
public class HotkeyTemplate : BaseViewModel
{
    #region Members

    public delegate void HotkeyTemplateSaveComplete(bool bSuccess);

    public event HotkeyTemplateSaveComplete HotkeyTemplateSaved;

    /// <summary>
    /// The view model a snapshot was taken from, and null on an original. A snapshot of a snapshot
    /// points to the first original, so RaiseSaved raises that original's event.
    /// </summary>
    private readonly HotkeyTemplate objSource;
    /// <summary>
    /// KeyValuePair is a struct, so no selection means the default pair with a null Key. That is
    /// why the code tests Key rather than comparing the pair to null.
    /// </summary>
    private KeyValuePair<string, Dictionary<string, string>> objTemplate;
    private Menu objParentMenu, objChildMenu;
    private string strKey;
    private List<string> lstModifiers = new List<string>(), lstKeys;
    private List<Menu> lstChildMenus = new List<Menu>();
    private HotkeyItem objHotkey;

    #endregion

    #region Constructors

    public HotkeyTemplate() { }

    /// <summary>A snapshot of another view model's selected template, to save later.</summary>
    public HotkeyTemplate(HotkeyTemplate objOther)
    {
        // The dictionary is copied, so later edits in the source do not change what this
        // snapshot's Save sends.
        objSource = objOther.objSource ?? objOther;
        if (objOther.objTemplate.Key != null) Templates.Add(objTemplate = new KeyValuePair<string, Dictionary<string, string>>(objOther.objTemplate.Key, new Dictionary<string, string>(objOther.objTemplate.Value)));
    }

    #endregion

    #region Lists and selection

    public ObservableCollection<KeyValuePair<string, Dictionary<string, string>>> Templates { get; } = new ObservableCollection<KeyValuePair<string, Dictionary<string, string>>>();
    public List<Menu> ParentMenuList { get; private set; } = new List<Menu>();
    public List<Menu> ChildMenuList { get { return lstChildMenus; } private set { Set(ref lstChildMenus, value); } }
    public ObservableCollection<HotkeyItem> Hotkeys { get; } = new ObservableCollection<HotkeyItem>();
    public List<string> ModifierList { get { return HotkeyManager.Modifiers.ToList(); } }

    public List<string> KeyList
    {
        // Built on the first read: A to Z, then 0 to 9, then F1 to F12, which makes 48 entries in
        // that order.
        get { return lstKeys ?? (lstKeys = Enumerable.Range('A', 26).Select(c => ((char)c).ToString()).Concat(Enumerable.Range(0, 10).Select(i => i.ToString())).Concat(Enumerable.Range(1, 12).Select(i => "F" + i)).ToList()); }
    }

    public KeyValuePair<string, Dictionary<string, string>> SelectedTemplate
    {
        get { return objTemplate; }
        // Errors are cleared because they belong to the previous template. RefreshHotkeys then
        // rebuilds the display list from the new dictionary.
        set { objTemplate = value; ClearAllErrors(); RefreshHotkeys(); RaisePropertyChanged("SelectedTemplate"); }
    }

    public Menu SelectedParentMenu
    {
        get { return objParentMenu; }
        set
        {
            Set(ref objParentMenu, value);
            // The submenu list follows the parent. The old submenu is cleared because it came from
            // the previous parent's list.
            ChildMenuList = value == null ? new List<Menu>() : MenuManager.GetChildMenuList(value.MenuId);
            SelectedChildMenu = null;
        }
    }

    public Menu SelectedChildMenu { get { return objChildMenu; } set { Set(ref objChildMenu, value); } }
    public string SelectedKey { get { return strKey; } set { Set(ref strKey, value); } }
    public List<string> SelectedModifiers { get { return lstModifiers; } set { Set(ref lstModifiers, value ?? new List<string>()); } }
    public string CurrentHotkey { get { return HotkeyManager.Compose(SelectedModifiers, SelectedKey); } }

    public HotkeyItem SelectedHotkey
    {
        get { return objHotkey; }
        set
        {
            Set(ref objHotkey, value);
            if (value == null) return;
            Menu objMenu = MenuManager.GetMenuEntity(value.MenuId);
            // Order matters here. Setting the parent first replaces ChildMenuList and clears
            // SelectedChildMenu, and only then can the submenu be found in the new list. With an
            // unknown menu id, both end up null.
            SelectedParentMenu = objMenu == null ? null : ParentMenuList.FirstOrDefault(a => a.MenuId == objMenu.ParentMenuId);
            SelectedChildMenu = ChildMenuList.FirstOrDefault(a => a.MenuId == value.MenuId);
            List<string> lstParsed;
            string strParsed;
            // Splits the stored hotkey text back into modifiers and key, so the editors show the
            // entry's combination.
            HotkeyManager.Parse(value.Hotkey, out lstParsed, out strParsed);
            SelectedKey = strParsed;
            SelectedModifiers = lstParsed;
        }
    }

    /// <summary>Loads the menus and the session's templates; selects the default template, else the first.</summary>
    public void FillLists()
    {
        // Only parent menus with at least one submenu are offered, since hotkeys are stored
        // against submenu ids.
        ParentMenuList = MenuManager.GetParentMenuList().Where(a => MenuManager.GetChildMenuList(a.MenuId).Count > 0).ToList();
        RaisePropertyChanged("ParentMenuList");
        Templates.Clear();
        // Each dictionary is copied, so the session's templates change only when a save succeeds.
        // A null session map or a null template value gives an empty dictionary.
        foreach (KeyValuePair<string, Dictionary<string, string>> objPair in User.UserHotkeyTemplates ?? new Dictionary<string, Dictionary<string, string>>())
            Templates.Add(new KeyValuePair<string, Dictionary<string, string>>(objPair.Key, new Dictionary<string, string>(objPair.Value ?? new Dictionary<string, string>())));
        KeyValuePair<string, Dictionary<string, string>> objDefault = Templates.FirstOrDefault(a => a.Key == UserPreference.General.DefaultHotkeyTemplateName);
        // Uses the default template when its name matches, else the first one. With no templates
        // this sets the default pair, so nothing is selected.
        SelectedTemplate = objDefault.Key != null ? objDefault : Templates.FirstOrDefault();
    }

    private void RefreshHotkeys()
    {
        Hotkeys.Clear();
        foreach (KeyValuePair<string, string> objPair in objTemplate.Value ?? new Dictionary<string, string>())
        {
            Menu objMenu = MenuManager.GetMenuEntity(objPair.Key);
            Menu objParent = objMenu == null ? null : MenuManager.GetMenuEntity(objMenu.ParentMenuId);
            // Example: menu M2 with header "New", under a parent headed "Orders", gives
            // "Orders->New". An unknown id shows as the id itself.
            Hotkeys.Add(new HotkeyItem() { MenuId = objPair.Key, Hotkey = objPair.Value, MenuPath = (objParent == null ? "" : objParent.MenuHeader + "->") + (objMenu == null ? objPair.Key : objMenu.MenuHeader) });
        }
    }

    #endregion

    #region Validation and editing

    /// <summary>Checks the hotkey to add or change: template, menu, submenu, key and a modifier chosen; not a system hotkey; not used by another menu of the template.</summary>
    public void ValidateHotkeyTemplate()
    {
        // Starts from cleared errors plus the template check. A missing submenu is reported only
        // once a parent has been chosen.
        ValidateHotkeyForDelete();
        if (SelectedParentMenu == null) AddError("SelectedParentMenu", "Please select a menu.");
        else if (SelectedChildMenu == null) AddError("SelectedChildMenu", "Please select a sub menu.");
        if (string.IsNullOrEmpty(SelectedKey)) AddError("SelectedKey", "Please select a key.");
        if (SelectedModifiers.Count == 0) AddError("SelectedModifiers", "Please select Ctrl, Alt or Shift.");
        // Stops here, so the lookups below never use a missing template or submenu.
        if (HasErrors) return;
        string strHotkey = CurrentHotkey;
        // The chosen submenu's own entry is skipped, so keeping a submenu's current hotkey is not
        // a clash. Example: the template maps M1 to a combination and M2 picks the same one, so
        // strUsedBy is M1.
        string strUsedBy = objTemplate.Value.FirstOrDefault(a => a.Key != SelectedChildMenu.MenuId && HotkeyManager.IsSame(a.Value, strHotkey)).Key;
        // A system-hotkey match is reported instead of a clash. The clash message names the other
        // menu's header, or its raw id when the menu is unknown.
        if (User.SystemHotkeyTemplate != null && User.SystemHotkeyTemplate.Keys.Any(k => HotkeyManager.IsSame(k, strHotkey))) AddError("SelectedKey", strHotkey + " is a system hotkey.");
        else if (strUsedBy != null) AddError("SelectedKey", strHotkey + " is already used by " + (MenuManager.GetMenuEntity(strUsedBy) ?? new Menu() { MenuHeader = strUsedBy }).MenuHeader + ".");
    }

    /// <summary>Checks that a template is selected.</summary>
    public void ValidateHotkeyForDelete()
    {
        ClearAllErrors();
        if (objTemplate.Key == null) AddError("SelectedTemplate", "Please select or type a template name.");
    }

    /// <summary>Gives the chosen submenu the chosen hotkey.</summary>
    public void AddHotkeyToMenu()
    {
        // Indexer assignment both adds a new entry and replaces an existing one, which is why
        // ModifyHotkeyForMenu reuses this method.
        if (objTemplate.Value == null || SelectedChildMenu == null) return;
        objTemplate.Value[SelectedChildMenu.MenuId] = CurrentHotkey;
        RefreshHotkeys();
    }

    /// <summary>Changes the chosen submenu's hotkey (as adding does).</summary>
    public void ModifyHotkeyForMenu() { AddHotkeyToMenu(); }

    /// <summary>Removes the hotkey of the chosen submenu (or list entry).</summary>
    public void DeleteHotkeyForMenu()
    {
        // The submenu in the editors takes precedence over the selected list entry. The display
        // list is rebuilt only when an entry was actually removed.
        string strMenuId = SelectedChildMenu != null ? SelectedChildMenu.MenuId : SelectedHotkey != null ? SelectedHotkey.MenuId : null;
        if (objTemplate.Value != null && strMenuId != null && objTemplate.Value.Remove(strMenuId)) RefreshHotkeys();
    }

    /// <summary>Removes every hotkey of the selected template.</summary>
    public void ResetAll()
    {
        // Clears the dictionary in place. Templates holds the same object, so the emptied template
        // stays emptied when it is reselected.
        if (objTemplate.Value != null) objTemplate.Value.Clear();
        RefreshHotkeys();
    }

    /// <summary>Adds an empty template of that name (or takes the existing one) and selects it.</summary>
    public void AddNewTemplate(string strName)
    {
        // An existing name is reused with its hotkeys, so no duplicate name appears in Templates.
        KeyValuePair<string, Dictionary<string, string>> objNew = Templates.FirstOrDefault(a => a.Key == strName);
        if (objNew.Key == null) Templates.Add(objNew = new KeyValuePair<string, Dictionary<string, string>>(strName, new Dictionary<string, string>()));
        SelectedTemplate = objNew;
    }

    /// <summary>Deletes the selected template here, in the session and at the site (mode 'D').</summary>
    public void DeleteTemplate()
    {
        string strName = objTemplate.Key;
        Dictionary<string, string> dOld;
        if (strName == null) return;
        Templates.Remove(objTemplate);
        // The session's active template is compared by reference. If the deleted dictionary was
        // the active one, no template remains active.
        if (User.UserHotkeyTemplates != null && User.UserHotkeyTemplates.TryGetValue(strName, out dOld))
        {
            if (User.SelectedHotkeyTemplate == dOld) User.SelectedHotkeyTemplate = null;
            User.UserHotkeyTemplates.Remove(strName);
        }
        SelectedTemplate = Templates.FirstOrDefault();
        // No completion handler is attached, so the site's reply to a delete is not reported.
        Send('D', strName, null);
    }

    #endregion

    #region Saving

    /// <summary>The wire form of a template: "menuId:hotkey$menuId:hotkey".</summary>
    public static string ToMenuKeys(Dictionary<string, string> dTemplate)
    {
        // Example: {M1: a, M2: b} gives "M1:a$M2:b", in the dictionary's enumeration order. A null
        // or empty dictionary gives an empty string.
        return string.Join("$", (dTemplate ?? new Dictionary<string, string>()).Select(a => a.Key + ":" + a.Value));
    }

    /// <summary>Saves the selected template (mode 'I'); <see cref="HotkeyTemplateSaved"/> reports the site's reply (it refuses a missing name).</summary>
    public void Save()
    {
        Send('I', objTemplate.Key, new EventHandler<HotkeyTemplateCompletedEventArgs>(objClient_SaveCompleted));
    }

    private void Send(char chMode, string strName, EventHandler<HotkeyTemplateCompletedEventArgs> objHandler)
    {
        // Only an insert carries menu keys; a delete sends MenuKeys empty.
        string strMenuKeys = chMode == 'I' ? ToMenuKeys(objTemplate.Value) : string.Empty;
        WCFClient objClient = new WCFClient();
        if (objHandler != null) objClient.HotkeyTemplateCompleted += objHandler;
        // The request is a '|'-separated list of key=value pairs, passed through
        // CommonMethods.Encrypt and sent with the session's transaction id.
        objClient.HotkeyTemplateAsync(CommonMethods.Encrypt((int)RequestHeader.TemplateId + "=" + User.SITemplateId + "|4=" + User.OCToken + "|mode=" + chMode + "|" + (int)RequestHeader.UserCode + "=" + User.UserCode + "|TemplateName=" + strName + "|MenuKeys=" + strMenuKeys), User.OCTransactionId);
    }

    private void objClient_SaveCompleted(object sender, HotkeyTemplateCompletedEventArgs e)
    {
        bool bSuccess = false;
        try
        {
            (sender as WCFClient).CloseAsync();
            // Result is read only when Error is null, because reading it after a failed call
            // throws.
            if (e.Error == null) CommonMethods.ValidateSession(e.Result);
            bSuccess = e.Error == null && e.Result.ResponseStatus;
            if (bSuccess)
            {
                // The session gets its own copy, so later edits in this view model do not change
                // the saved template.
                Dictionary<string, string> dOld, dSaved = new Dictionary<string, string>(objTemplate.Value);
                if (User.UserHotkeyTemplates == null) User.UserHotkeyTemplates = new Dictionary<string, Dictionary<string, string>>();
                User.UserHotkeyTemplates.TryGetValue(objTemplate.Key, out dOld);
                User.UserHotkeyTemplates[objTemplate.Key] = dSaved;
                // The new dictionary becomes the session's active one in two cases: when the
                // dictionary it replaced was active, or when this is the default template.
                if ((dOld != null && User.SelectedHotkeyTemplate == dOld) || objTemplate.Key == UserPreference.General.DefaultHotkeyTemplateName) User.SelectedHotkeyTemplate = dSaved;
            }
        }
        catch (Exception ex)
        {
            LogManager.WriteErrorLog("HotkeyTemplate.cs", "objClient_SaveCompleted", ex);
        }
        // Also runs after an exception has been logged, so each reply produces exactly one report,
        // with false on any failure.
        RaiseSaved(bSuccess);
    }

    private void RaiseSaved(bool bSuccess)
    {
        HotkeyTemplate objOwner = objSource ?? this;
        if (objOwner.HotkeyTemplateSaved != null) objOwner.HotkeyTemplateSaved(bSuccess);
    }

    #endregion
}
