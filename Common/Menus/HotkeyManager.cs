using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace IxtaVel.Common;

/// <summary>
/// The reader of the session's hotkeys: a key press matching User.SystemHotkeyTemplate runs its action
/// through ServiceManager (103-107 go to product "0", others to "1"); one matching User.SelectedHotkeyTemplate
/// (menu id to hotkey) opens that menu. Hotkey text: "Ctrl+Alt+Shift+Key", digits as "0".."9".
/// </summary>
public static class HotkeyManager
{
    public static readonly string[] Modifiers = { "Ctrl", "Alt", "Shift" };

    private static FrameworkElement objRoot;

    #region Hotkey text

    /// <summary>The hotkey text of a key press, e.g. (Control|Shift, L) gives "Ctrl+Shift+L".</summary>
    public static string ToHotkey(ModifierKeys enmModifiers, Key enmKey)
    {
        string strKey = enmKey >= Key.D0 && enmKey <= Key.D9 ? (enmKey - Key.D0).ToString()
            : enmKey >= Key.NumPad0 && enmKey <= Key.NumPad9 ? (enmKey - Key.NumPad0).ToString() : enmKey.ToString();
        ModifierKeys[] arrKeys = { ModifierKeys.Control, ModifierKeys.Alt, ModifierKeys.Shift };
        return Compose(Modifiers.Where((m, i) => (enmModifiers & arrKeys[i]) != 0), strKey);
    }

    /// <summary>Joins modifiers (in Ctrl, Alt, Shift order; "Control" accepted) and the key with "+".</summary>
    public static string Compose(IEnumerable<string> lstModifiers, string strKey)
    {
        List<string> lstParts = Modifiers.Where(m => lstModifiers.Any(x => m.Equals(x == "Control" ? "Ctrl" : x, StringComparison.OrdinalIgnoreCase))).ToList();
        if (!string.IsNullOrEmpty(strKey)) lstParts.Add(strKey);
        return string.Join("+", lstParts);
    }

    /// <summary>Splits hotkey text into its modifiers and key ("" when missing).</summary>
    public static void Parse(string strHotkey, out List<string> lstModifiers, out string strKey)
    {
        string[] arrParts = (strHotkey ?? string.Empty).Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToArray();
        Func<string, bool> fnIsModifier = p => p.Equals("Control", StringComparison.OrdinalIgnoreCase) || Modifiers.Contains(p, StringComparer.OrdinalIgnoreCase);
        lstModifiers = Compose(arrParts.Where(fnIsModifier), null).Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        strKey = arrParts.LastOrDefault(p => !fnIsModifier(p)) ?? string.Empty;
    }

    /// <summary>True when two hotkey texts name the same keys (case and modifier order ignored).</summary>
    public static bool IsSame(string strA, string strB)
    {
        Func<string, string> fnNormal = s => { List<string> lstM; string strK; Parse(s, out lstM, out strK); return Compose(lstM, strK).ToUpperInvariant(); };
        return !string.IsNullOrEmpty(strA) && fnNormal(strA) == fnNormal(strB);
    }

    #endregion

    #region Key handling

    /// <summary>Listens to the key presses of the tree holding the element (at its topmost ancestor); UIManager calls it.</summary>
    public static void Attach(FrameworkElement objElement)
    {
        FrameworkElement objTop = objElement;
        while (objTop != null && objTop.Parent is FrameworkElement) objTop = (FrameworkElement)objTop.Parent;
        if (objTop == null || objTop == objRoot) return;
        if (objRoot != null) objRoot.KeyDown -= new KeyEventHandler(Root_KeyDown);
        objRoot = objTop;
        objRoot.KeyDown += new KeyEventHandler(Root_KeyDown);
    }

    private static void Root_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // Only while the dock area is still in that tree (not after navigating away from it).
            FrameworkElement objUp = UIManager.UIMainContainer;
            while (objUp != null && objUp != objRoot) objUp = objUp.Parent as FrameworkElement;
            if (!e.Handled && objUp != null && HandleKey(Keyboard.Modifiers, e.Key)) e.Handled = true;
        }
        catch (Exception ex)
        {
            LogManager.WriteErrorLog("HotkeyManager.cs", "Root_KeyDown", ex);
        }
    }

    /// <summary>Runs the action or opens the menu of a key press (system hotkeys first); true when it matched.</summary>
    public static bool HandleKey(ModifierKeys enmModifiers, Key enmKey)
    {
        if (enmKey == Key.Ctrl || enmKey == Key.Shift || enmKey == Key.Alt || User.IsConsoleInLockedState) return false;
        string strPressed = ToHotkey(enmModifiers, enmKey);
        string strAction = User.SystemHotkeyTemplate == null ? null : User.SystemHotkeyTemplate.FirstOrDefault(a => IsSame(a.Key, strPressed)).Value;
        if (strAction != null)
        {
            int iAction;
            ServiceManager.InvokeOperation(int.TryParse(strAction, out iAction) && iAction >= 103 && iAction <= 107 ? "0" : "1", strAction, null);
            return true;
        }
        string strMenuId = User.SelectedHotkeyTemplate == null ? null : User.SelectedHotkeyTemplate.FirstOrDefault(a => IsSame(a.Value, strPressed)).Key;
        if (strMenuId == null) return false;
        MenuManager.OpenMenu(strMenuId);
        return true;
    }

    #endregion
}
