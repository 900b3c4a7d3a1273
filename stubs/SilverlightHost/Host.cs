// Stand-in for the Silverlight 5 browser plug-in and its hosting HTML page (headless): the start command; it starts App
// and plays the user's commands read from standard input, one a line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace SilverlightHost;

/// <summary>The plug-in, its page and the user; Execute returns what a command printed ("page: ..." = asked of the page).</summary>
public class Host
{
    #region Variables

    /// <summary>Usage of the options and commands.</summary>
    public const string Help =
        "options: --site URL (http://127.0.0.1:5080/) --init k=v,k=v --out-of-browser --store DIR --pump MS\n" +
        "commands: tree [T] | click T | close T | type T TEXT | select T INDEX|TEXT | key KEYS | keyup KEYS | file PATH |\n" +
        "  answer OK|Cancel (next MessageBox.Show; default OK) | wait MS | help | quit\n" +
        "T: x:Name or text of a visible element (\"quoted\"; top window first), Type#n, or SCOPE/T. KEYS: Escape, Ctrl+Tab\n" +
        "  (Ctrl/Shift/Alt stay held until 'keyup Ctrl'). file: the next file dialog's answer (empty = cancel).";

    private readonly Dictionary<string, string> dInitParams = new();
    private readonly Queue<MessageBoxResult> lstAnswers = new();
    private readonly List<Key> lstHeld = new();
    private string strSite = "http://127.0.0.1:5080/", strStore;
    private bool bOutOfBrowser;
    private int iPumpMs = 400;

    /// <summary>True once 'quit' ran.</summary>
    public bool HasQuit { get; private set; }

    #endregion

    #region Start

    /// <summary>The start command; exit code 2 for wrong options.</summary>
    public static int Main(string[] args)
    {
        Host objHost;
        try { objHost = new Host(args); }
        catch (Exception ex) when (ex is ArgumentException || ex is FormatException) { Console.Error.WriteLine(ex.Message + "\n" + Help); return 2; }
        Console.Write(objHost.Start());
        string strLine;
        while (!objHost.HasQuit && (strLine = Console.ReadLine()) != null) Console.Write(objHost.Execute(strLine));
        return 0;
    }

    /// <summary>Reads the options; throws ArgumentException for a wrong one.</summary>
    public Host(string[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            string strArg = args[i];
            Func<string> fnValue = () => ++i < args.Length ? args[i] : throw new ArgumentException(strArg + " needs a value");
            if (strArg == "--site") strSite = fnValue().TrimEnd('/') + "/";
            else if (strArg == "--store") strStore = fnValue();
            else if (strArg == "--pump") iPumpMs = int.Parse(fnValue(), CultureInfo.InvariantCulture);
            else if (strArg == "--out-of-browser") bOutOfBrowser = true;
            else if (strArg == "--init")
                foreach (string strPair in fnValue().Split(','))
                {
                    int iEq = strPair.IndexOf('=');
                    if (iEq <= 0) throw new ArgumentException("--init wants k=v,k=v");
                    dInitParams[strPair.Substring(0, iEq).Trim()] = strPair.Substring(iEq + 1).Trim();
                }
            else throw new ArgumentException("unknown option " + strArg);
        }
    }

    /// <summary>UI thread, store, page (RunningFlag, script), answers, then App's Startup; pumps until something shows (20 s at most).</summary>
    public string Start() => Capture(() =>
    {
        Dispatcher.InitializeUIThread();
        // Isolated storage here is an ordinary folder on disk: the --store directory, or a new
        // folder under the temp path on each run without --store. Silverlight instead keeps it in
        // its own per-user store.
        IsolatedStorageFile.StoreRoot = strStore = strStore ?? Path.Combine(Path.GetTempPath(), "IxtaVelStore-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        Directory.CreateDirectory(strStore);
        if (!bOutOfBrowser) HtmlPage.Document.AddElement("RunningFlag", "input").SetAttribute("value", "0");
        // Page script calls are answered here and no JavaScript runs. confirm always gives true
        // without asking anyone. eval, CloseAllAlliedMenus and any name starting with
        // InvokeFooterMenus give null. Every other name throws. In a browser, the named function
        // runs and confirm returns the user's choice.
        HtmlPage.ScriptHandler = (strName, args) => strName == "confirm" ? true : strName == "eval" || strName == "CloseAllAlliedMenus" || strName.StartsWith("InvokeFooterMenus") ? null : throw new InvalidOperationException("Failed to Invoke: " + strName);
        MessageBox.Answer = (strText, strCaption, objButton) =>
        {
            // MessageBox.Show returns at once instead of blocking until the user picks a button as
            // in Silverlight. An OK-only box gives OK, and other boxes take the next queued
            // 'answer' result, or OK when none is queued.
            MessageBoxResult objResult = objButton == MessageBoxButton.OK || lstAnswers.Count == 0 ? MessageBoxResult.OK : lstAnswers.Dequeue();
            Console.WriteLine("messagebox: [" + strCaption + "] " + strText + " -> " + objResult);
            return objResult;
        };
        Application objApp = new IxtaVel.App();
        objApp.UnhandledException += new EventHandler<ApplicationUnhandledExceptionEventArgs>((s, e) => Console.WriteLine("host: unhandled " + e.ExceptionObject.GetType().Name + ": " + e.ExceptionObject.Message));
        objApp.Host.Source = new Uri(strSite + "ClientBin/IxtaVel.xap");
        objApp.Host.InitParams = dInitParams;
        objApp.IsRunningOutOfBrowser = bOutOfBrowser;
        Console.WriteLine("host: store " + strStore + (bOutOfBrowser ? ", out of browser" : ""));
        objApp.RaiseStartup(dInitParams);
        // The dispatcher runs only while this host pumps it, whereas the plug-in runs its UI
        // thread's message loop all the time. Here it pumps until the root panel has a child or a
        // popup is open, for at most 20000 ms, then for three more pump periods.
        Dispatcher.PumpUntil(() => (Application.Current.RootVisual as Panel)?.Children.Count > 0 || VisualTreeHelper.GetOpenPopups().Any(), 20000);
        Dispatcher.Pump(iPumpMs * 3);
        Panel objRoot = Application.Current.RootVisual as Panel;
        Console.WriteLine("host: ready, showing " + (objRoot?.Children.Count > 0 ? Describe(objRoot.Children.Last()) : "nothing") + ", " + VisualTreeHelper.GetOpenPopups().Count() + " window(s) open");
    });

    #endregion

    #region Commands

    /// <summary>Runs one command line, pumps the dispatcher and returns what was printed.</summary>
    public string Execute(string strCommandLine) => Capture(() =>
    {
        string strLine = (strCommandLine ?? string.Empty).Trim();
        if (strLine.Length == 0 || strLine.StartsWith("#")) return;
        int iSpace = strLine.IndexOf(' ');
        string strVerb = (iSpace < 0 ? strLine : strLine.Substring(0, iSpace)).ToLowerInvariant(), strRest = iSpace < 0 ? string.Empty : strLine.Substring(iSpace + 1).Trim();
        int iEnd = strRest.StartsWith("\"") ? strRest.IndexOf('"', 1) : strRest.IndexOf(' ');
        string strTarget = iEnd < 0 ? strRest.Trim('"') : strRest.Substring(0, iEnd).Trim('"'), strArg = iEnd < 0 ? string.Empty : strRest.Substring(iEnd + 1).Trim();
        try
        {
            switch (strVerb)
            {
                case "tree": Tree(strRest.Length == 0 ? null : Find(strTarget)); return;
                case "click": Click(Find(strTarget)); break;
                case "close": Invoke(Find(strTarget), "PerformClose", "Close"); break;
                case "type": TypeText(Find(strTarget).Element, strArg); break;
                case "select": Select(Find(strTarget).Element, strArg); break;
                case "key": case "keyup": Keys(strRest, strVerb == "key"); break;
                // The next file dialog returns this path without any user choosing a file. An
                // empty rest makes it act as cancelled.
                case "file": FileDialogHost.Answer = strRest.Length == 0 ? null : strRest; return;
                case "answer": lstAnswers.Enqueue((MessageBoxResult)Enum.Parse(typeof(MessageBoxResult), strRest, true)); return;
                case "wait": Dispatcher.Pump(int.Parse(strRest, CultureInfo.InvariantCulture)); return;
                case "help": Console.WriteLine(Help); return;
                case "quit": HasQuit = true; return;
                default: Console.WriteLine("error: unknown command " + strVerb + " (help lists them)"); return;
            }
        }
        catch (Exception ex) { Console.WriteLine("error: " + (ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex).Message); }
        Dispatcher.Pump(iPumpMs);
    });

    // The nearest button, list item or element with PerformClick (menu item) at or above the target; a text or password box takes the focus.
    private static void Click(Node objNode)
    {
        for (Node n = objNode; n != null; n = n.Parent)
            if (n.Element is TextBox || n.Element is PasswordBox) { ((Control)n.Element).Focus(); return; }
            else if (n.Element is ButtonBase || n.Element is ListBoxItem) { HostInput.Click(n.Element); return; }
            else if (n.Element.GetType().GetMethod("PerformClick", Type.EmptyTypes) != null) { Invoke(n, "PerformClick"); return; }
        HostInput.Click(objNode.Element);
    }

    private static void Invoke(Node objNode, params string[] arrMethods)
    {
        for (Node n = objNode; n != null; n = n.Parent)
            foreach (string strMethod in arrMethods)
                if (n.Element.GetType().GetMethod(strMethod, Type.EmptyTypes) is MethodInfo objMethod) { objMethod.Invoke(n.Element, null); return; }
        throw new InvalidOperationException("nothing to " + arrMethods[0]);
    }

    // Text and password boxes take the text; other controls its keys, then Value or Text.
    private void TypeText(UIElement objElement, string strText)
    {
        if (objElement is TextBox || objElement is PasswordBox) { HostInput.Type(objElement, strText); return; }
        (objElement as Control)?.Focus();
        foreach (Key objKey in strText.Select(c => KeyOf(c.ToString())).Where(k => k != Key.Unknown))
        {
            HostInput.KeyDown(objKey, Modifiers());
            HostInput.KeyUp(objKey, Modifiers());
        }
        PropertyInfo objProp = FindProp(objElement.GetType(), "Value") ?? FindProp(objElement.GetType(), "Text");
        if (objProp != null && objProp.CanWrite) objProp.SetValue(objElement, Convert.ChangeType(strText, objProp.PropertyType, CultureInfo.InvariantCulture));
    }

    private static void Select(UIElement objElement, string strWhich)
    {
        if (int.TryParse(strWhich, out int iIndex)) SetProp(objElement, "SelectedIndex", iIndex);
        else SetProp(objElement, "SelectedItem", ItemsOf(objElement).FirstOrDefault(i => ItemText(objElement, i) == strWhich) ?? throw new InvalidOperationException("no item " + strWhich));
    }

    // To the focused element; focus moves into the top window first.
    private void Keys(string strKeys, bool bDown)
    {
        UIElement objTop = VisualTreeHelper.GetOpenPopups().LastOrDefault()?.Child;
        if (objTop != null && !Walk().Any(n => n.Element == FocusManager.GetFocusedElement() && Root(n) == objTop))
            Walk().FirstOrDefault(n => Root(n) == objTop && n.Element is Control c && c.Focus());
        foreach (string strKey in strKeys.Split('+').Select(k => k.Trim()).Where(k => k.Length > 0))
        {
            Key objKey = KeyOf(strKey);
            bool bModifier = objKey == Key.Ctrl || objKey == Key.Shift || objKey == Key.Alt;
            if (objKey == Key.Unknown) throw new ArgumentException("unknown key " + strKey);
            if (!bDown) { lstHeld.Remove(objKey); HostInput.KeyUp(objKey, Modifiers()); continue; }
            if (bModifier && lstHeld.Contains(objKey)) continue;
            if (bModifier) lstHeld.Add(objKey);
            HostInput.KeyDown(objKey, Modifiers());
            if (!bModifier) HostInput.KeyUp(objKey, Modifiers());
        }
        if (lstHeld.Count > 0) Console.WriteLine("host: held " + string.Join("+", lstHeld));
    }

    private ModifierKeys Modifiers() => (lstHeld.Contains(Key.Ctrl) ? ModifierKeys.Control : 0) | (lstHeld.Contains(Key.Shift) ? ModifierKeys.Shift : 0) | (lstHeld.Contains(Key.Alt) ? ModifierKeys.Alt : 0);

    private static Key KeyOf(string strKey)
    {
        string strName = strKey.ToLowerInvariant() == "control" ? "Ctrl" : strKey.ToLowerInvariant() == "esc" ? "Escape" : strKey.Length == 1 && char.IsDigit(strKey[0]) ? "D" + strKey : strKey;
        return Enum.TryParse(strName, true, out Key objKey) && !int.TryParse(strName, out _) ? objKey : Key.Unknown;
    }

    #endregion

    #region Tree

    private class Node
    {
        public UIElement Element;
        public Node Parent;
    }

    private static UIElement Root(Node n) => n.Parent == null ? n.Element : Root(n.Parent);

    private static List<Node> Walk()
    {
        List<Node> lstNodes = new();
        foreach (UIElement objTop in VisualTreeHelper.GetOpenPopups().Reverse().Select(p => p.Child).Append(Application.Current.RootVisual).Where(e => e != null))
            Add(lstNodes, objTop, null);
        return lstNodes;
    }

    private static void Add(List<Node> lstNodes, UIElement objElement, Node objParent)
    {
        if (objElement.Visibility != Visibility.Visible) return;
        Node objNode = new() { Element = objElement, Parent = objParent };
        lstNodes.Add(objNode);
        foreach (UIElement objChild in HostInput.Children(objElement).OfType<UIElement>()) Add(lstNodes, objChild, objNode);
    }

    private static Node Find(string strTarget) => Find(Walk(), strTarget) ?? throw new InvalidOperationException("no visible element " + strTarget);

    private static Node Find(List<Node> lstNodes, string strTarget)
    {
        int iSlash = strTarget.IndexOf('/'), iHash = strTarget.LastIndexOf('#');
        Node objScope = iSlash > 0 ? Find(lstNodes, strTarget.Substring(0, iSlash)) : null;
        if (objScope != null) return Find(lstNodes.Where(n => n != objScope && Under(n, objScope)).ToList(), strTarget.Substring(iSlash + 1));
        if (iHash > 0 && int.TryParse(strTarget.Substring(iHash + 1), out int iNth))
            return lstNodes.Where(n => n.Element.GetType().Name == strTarget.Substring(0, iHash)).Skip(iNth - 1).FirstOrDefault();
        // Among equal texts: the one nearest the focused element, then not an item of a (closed) submenu.
        Node objFocus = lstNodes.FirstOrDefault(n => n.Element == FocusManager.GetFocusedElement());
        return lstNodes.GroupBy(Root).Select(g => g.FirstOrDefault(n => (n.Element as FrameworkElement)?.Name == strTarget)
            ?? g.Where(n => TextOf(n.Element) == strTarget).OrderByDescending(n => Shared(n, objFocus)).ThenBy(n => n.Parent?.Element.GetType().Name.EndsWith("MenuItem")).FirstOrDefault()
            ?? g.FirstOrDefault(n => n.Element.GetType().Name == strTarget)).FirstOrDefault(n => n != null);
    }

    private static int Shared(Node n, Node objFocus) => n == null ? 0 : Under(objFocus, n) ? 1 + Shared(n.Parent, objFocus) : Shared(n.Parent, objFocus);

    private static bool Under(Node n, Node objScope) => n != null && (n.Element == objScope.Element || Under(n.Parent, objScope));

    private static void Tree(Node objScope)
    {
        Dictionary<Node, int> dIndent = new();
        foreach (Node objNode in Walk().Where(n => objScope == null || Under(n, objScope)))
        {
            Node objParent = objNode.Parent;
            while (objParent != null && !dIndent.ContainsKey(objParent)) objParent = objParent.Parent;
            int iIndent = objParent == null ? 0 : dIndent[objParent] + 1;
            string strLine = Describe(objNode.Element), strPad = new string(' ', iIndent * 2);
            if (objNode.Parent != null && objNode.Element != objScope?.Element && !(objNode.Element is Control) && strLine.IndexOf(' ') < 0) continue;
            dIndent[objNode] = iIndent;
            Console.WriteLine(strPad + strLine);
            if (objNode.Element.GetType().Name == "ValidationSummary" && GetProp(objNode.Element, "Errors") is IEnumerable lstErrors)
                foreach (object objError in lstErrors) Console.WriteLine(strPad + "  ! " + GetProp(objError, "Message"));
        }
    }

    // Type #name "text" (checked) (selected) selected=i (disabled) bg=#color
    private static string Describe(UIElement objElement)
    {
        StringBuilder sb = new(objElement.GetType().Name);
        string strName = (objElement as FrameworkElement)?.Name, strText = TextOf(objElement);
        if (!string.IsNullOrEmpty(strName)) sb.Append(" #" + strName);
        if (!string.IsNullOrEmpty(strText)) sb.Append(" \"" + strText + "\"");
        if (GetProp(objElement, "IsChecked") as bool? == true) sb.Append(" (checked)");
        if (GetProp(objElement, "IsSelected") as bool? == true) sb.Append(" (selected)");
        if (ItemsOf(objElement).Count > 0 && GetProp(objElement, "SelectedIndex") is int iSelected) sb.Append(" selected=" + iSelected);
        if (objElement is Control c && !c.IsEnabled) sb.Append(" (disabled)");
        if (GetProp(objElement, "Background") is SolidColorBrush objBrush) sb.Append(" bg=" + objBrush.Color);
        return sb.ToString();
    }

    private static string TextOf(UIElement objElement)
    {
        if (objElement is PasswordBox objPwd) return string.IsNullOrEmpty(objPwd.Password) ? null : "***";
        if (objElement is TextBox objText) return objText.Text;
        if (objElement is TextBlock objBlock) return objBlock.Text;
        object objValue = GetProp(objElement, "Header") ?? GetProp(objElement, "Value") ?? (objElement is ContentControl && !HostInput.Children(objElement).Any() ? GetProp(objElement, "Content") : null);
        return objValue == null || objValue is DependencyObject ? null : objValue.ToString();
    }

    private static List<object> ItemsOf(UIElement objElement) =>
        ((FindProp(objElement.GetType(), "ItemsSource") == null ? null : GetProp(objElement, "Items") ?? GetProp(objElement, "ItemsSource")) as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();

    private static string ItemText(UIElement objList, object objItem) =>
        GetProp(objList, "DisplayMemberPath") is string strPath && strPath.Length > 0 ? Convert.ToString(GetProp(objItem, strPath), CultureInfo.InvariantCulture)
        : objItem is UIElement objElement ? TextOf(objElement) : Convert.ToString(objItem, CultureInfo.InvariantCulture);

    #endregion

    #region Helpers

    private static PropertyInfo FindProp(Type objType, string strName)
    {
        for (; objType != null; objType = objType.BaseType)
            if (objType.GetProperty(strName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) is PropertyInfo p && p.GetIndexParameters().Length == 0) return p;
        return null;
    }

    private static object GetProp(object objTarget, string strName)
    {
        try { return objTarget == null ? null : FindProp(objTarget.GetType(), strName)?.GetValue(objTarget); }
        catch (TargetInvocationException) { return null; }
    }

    private static void SetProp(object objTarget, string strName, object objValue) =>
        (FindProp(objTarget.GetType(), strName) ?? throw new InvalidOperationException(objTarget.GetType().Name + " has no " + strName)).SetValue(objTarget, objValue);

    private static string Capture(Action fnAction)
    {
        TextWriter objOld = Console.Out;
        StringWriter objWriter = new();
        Console.SetOut(objWriter);
        try { fnAction(); }
        catch (Exception ex) { objWriter.WriteLine("error: " + ex); }
        finally { Console.SetOut(objOld); }
        return objWriter.ToString();
    }

    #endregion
}
