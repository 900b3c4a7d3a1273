// Stand-in for the Silverlight 5 browser plug-in and its hosting HTML page (headless): UI thread, source, InitParams,
// the page's RunningFlag element and script functions, the isolated-storage folder, App's start, and the user's input.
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
/// <summary>
/// The plug-in, its page and the user: <see cref="Start"/> starts App, <see cref="Execute"/> runs one command
/// and returns what it printed (lines "page: ..." are what the page was asked to do).
/// </summary>
public class Host
{
    #region Variables

    /// <summary>Usage of the start command and its commands.</summary>
    public const string Help =
        "options: --site URL (default http://127.0.0.1:5080/) --init k=v,k=v --out-of-browser --store DIR --pump MS\n" +
        "commands: tree | click TARGET | close TARGET (tab or window) | type TARGET TEXT | select TARGET INDEX|TEXT | key KEYS | keyup KEYS | file PATH |\n" +
        "          answer OK|Cancel|Yes|No | wait MS | help | quit\n" +
        "TARGET: x:Name, exact text of a visible element (quote it when it has spaces), or Type#n (n-th visible of that type).\n" +
        "KEYS: Escape, Ctrl+Tab, Ctrl+Shift+Down...; Ctrl/Shift/Alt stay held until 'keyup Ctrl'.\n" +
        "MessageBox.Show takes the next 'answer' given, else OK (Yes when OK is not offered).";

    private readonly Dictionary<string, string> dInitParams = new Dictionary<string, string>();
    private readonly Queue<MessageBoxResult> lstAnswers = new Queue<MessageBoxResult>();
    private readonly List<Key> lstHeld = new List<Key>();
    private string strSite = "http://127.0.0.1:5080/", strStore;
    private bool bOutOfBrowser;
    private int iPumpMs = 400;

    /// <summary>True once 'quit' ran.</summary>
    public bool HasQuit { get; private set; }

    #endregion

    #region Start

    /// <summary>
    /// Reads the options; throws ArgumentException for a wrong one.
    /// </summary>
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
                foreach (string strPair in fnValue().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int iEq = strPair.IndexOf('=');
                    if (iEq <= 0) throw new ArgumentException("--init wants k=v,k=v");
                    dInitParams[strPair.Substring(0, iEq).Trim()] = strPair.Substring(iEq + 1).Trim();
                }
            else throw new ArgumentException("unknown option " + strArg);
        }
    }

    /// <summary>
    /// Makes this thread the UI thread, sets up page, store and answers, creates App, raises Startup with the
    /// InitParams and pumps until the root shows something (at most 20 s).
    /// </summary>
    public string Start()
    {
        return Capture(() =>
        {
            Dispatcher.InitializeUIThread();
            IsolatedStorageFile.StoreRoot = strStore = strStore ?? Path.Combine(Path.GetTempPath(), "IxtaVelStore-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(strStore);
            HtmlPage.ScriptHandler = ScriptCall;
            HtmlPage.Document.AddElement("RunningFlag", "input").SetAttribute("value", "0");
            MessageBox.Answer = AnswerMessageBox;
            Application objApp = new IxtaVel.App();
            objApp.UnhandledException += new EventHandler<ApplicationUnhandledExceptionEventArgs>((s, e) => Console.WriteLine("host: unhandled " + e.ExceptionObject.GetType().Name + ": " + e.ExceptionObject.Message));
            objApp.Host.Source = new Uri(strSite + "ClientBin/IxtaVel.xap");
            objApp.Host.InitParams = dInitParams;
            objApp.IsRunningOutOfBrowser = bOutOfBrowser;
            Console.WriteLine("host: store " + strStore + (bOutOfBrowser ? ", out of browser" : ""));
            objApp.RaiseStartup(dInitParams);
            Dispatcher.PumpUntil(() => Application.Current.RootVisual is Panel p && p.Children.Count > 0, 20000);
            Dispatcher.Pump(iPumpMs * 3);
            Panel objRoot = Application.Current.RootVisual as Panel;
            Console.WriteLine("host: ready, showing " + (objRoot != null && objRoot.Children.Count > 0 ? Describe(objRoot.Children[objRoot.Children.Count - 1]) : "nothing"));
        });
    }

    private object ScriptCall(string strName, object[] args)
    {
        if (strName == "CloseAllAlliedMenus" || strName == "InvokeFooterMenus" || strName == "InvokeFooterMenusWithParams") return null;
        throw new InvalidOperationException("Failed to Invoke: " + strName);
    }

    private MessageBoxResult AnswerMessageBox(string strText, string strCaption, MessageBoxButton objButton)
    {
        MessageBoxResult objResult = lstAnswers.Count > 0 ? lstAnswers.Dequeue() : MessageBoxResult.OK;
        if (objButton == MessageBoxButton.OK) objResult = MessageBoxResult.OK;
        Console.WriteLine("messagebox: [" + strCaption + "] " + strText + " -> " + objResult);
        return objResult;
    }

    #endregion

    #region Commands

    /// <summary>
    /// Runs one command line, pumps the dispatcher and returns what was printed.
    /// </summary>
    public string Execute(string strCommandLine)
    {
        return Capture(() =>
        {
            string strLine = (strCommandLine ?? string.Empty).Trim();
            if (strLine.Length == 0 || strLine.StartsWith("#")) return;
            int iSpace = strLine.IndexOf(' ');
            string strVerb = (iSpace < 0 ? strLine : strLine.Substring(0, iSpace)).ToLowerInvariant(), strRest = iSpace < 0 ? string.Empty : strLine.Substring(iSpace + 1).Trim();
            string[] arrArgs = SplitTarget(strRest);
            try
            {
                switch (strVerb)
                {
                    case "tree": Tree(); return;
                    case "click": Click(arrArgs[0]); break;
                    case "close": Invoke(Find(arrArgs[0]), "PerformClose", "Close"); break;
                    case "type": TypeText(Find(arrArgs[0]).Element, arrArgs[1]); break;
                    case "select": Select(Find(arrArgs[0]).Element, arrArgs[1]); break;
                    case "key": Keys(strRest, true); break;
                    case "keyup": Keys(strRest, false); break;
                    case "file": FileDialogHost.Answer = strRest.Length == 0 ? null : strRest; return;
                    case "answer": lstAnswers.Enqueue((MessageBoxResult)Enum.Parse(typeof(MessageBoxResult), strRest, true)); return;
                    case "wait": Dispatcher.Pump(int.Parse(strRest, CultureInfo.InvariantCulture)); return;
                    case "help": Console.WriteLine(Help); return;
                    case "quit": HasQuit = true; return;
                    default: Console.WriteLine("error: unknown command " + strVerb + " (help lists them)"); return;
                }
            }
            catch (Exception ex)
            {
                Exception objError = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Console.WriteLine("error: " + objError.Message);
            }
            Dispatcher.Pump(iPumpMs);
        });
    }

    private static string[] SplitTarget(string strRest)
    {
        int iEnd = strRest.StartsWith("\"") ? strRest.IndexOf('"', 1) : -1;
        if (iEnd > 0) return new[] { strRest.Substring(1, iEnd - 1), strRest.Substring(iEnd + 1).Trim() };
        int iSpace = strRest.IndexOf(' ');
        return iSpace < 0 ? new[] { strRest, string.Empty } : new[] { strRest.Substring(0, iSpace), strRest.Substring(iSpace + 1) };
    }

    private void Click(string strTarget)
    {
        List<Node> lstNodes = Walk();
        Node objNode = Find(lstNodes, strTarget, false);
        if (objNode == null)
        {
            foreach (Node objList in lstNodes)
                foreach (object objItem in ItemsOf(objList.Element))
                    if (ItemText(objList.Element, objItem) == strTarget) { SetProp(objList.Element, "SelectedItem", objItem); return; }
            throw new InvalidOperationException("no visible element " + strTarget);
        }
        for (Node n = objNode; n != null; n = n.Parent)
            if (n.Element is ButtonBase || n.Element is ListBoxItem) { HostInput.Click(n.Element); return; }
            else if (n.Element.GetType().GetMethod("PerformClick", Type.EmptyTypes) != null) { Invoke(n, "PerformClick"); return; }
        HostInput.Click(objNode.Element);
    }

    // Calls the first of the methods the target or its nearest ancestor has (tab close, window close, menu click).
    private static void Invoke(Node objNode, params string[] arrMethods)
    {
        for (Node n = objNode; n != null; n = n.Parent)
            foreach (string strMethod in arrMethods)
            {
                MethodInfo objMethod = n.Element.GetType().GetMethod(strMethod, Type.EmptyTypes);
                if (objMethod != null) { objMethod.Invoke(n.Element, null); return; }
            }
        throw new InvalidOperationException("nothing to " + arrMethods[0]);
    }

    // Text and password boxes take the text; other controls get its keys, then the text as their Value or Text.
    private void TypeText(UIElement objElement, string strText)
    {
        if (objElement is TextBox || objElement is PasswordBox) { HostInput.Type(objElement, strText); return; }
        if (objElement is Control objControl) objControl.Focus();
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
        int iIndex;
        if (int.TryParse(strWhich, NumberStyles.Integer, CultureInfo.InvariantCulture, out iIndex)) { SetProp(objElement, "SelectedIndex", iIndex); return; }
        object objItem = ItemsOf(objElement).Cast<object>().FirstOrDefault(i => ItemText(objElement, i) == strWhich);
        SetProp(objElement, "SelectedItem", objItem ?? throw new InvalidOperationException("no item " + strWhich));
    }

    private void Keys(string strKeys, bool bDown)
    {
        Popup objTop = VisualTreeHelper.GetOpenPopups().LastOrDefault();
        if (objTop != null && objTop.Child != null && !Walk().Any(n => n.Element == FocusManager.GetFocusedElement() && Root(n) == objTop.Child))
            foreach (Node n in Walk().Where(n => Root(n) == objTop.Child))
                if (n.Element is Control c && c.Focus()) break;
        foreach (string strKey in strKeys.Split('+').Select(k => k.Trim()).Where(k => k.Length > 0))
        {
            Key objKey = KeyOf(strKey);
            if (objKey == Key.Unknown) throw new ArgumentException("unknown key " + strKey);
            bool bModifier = objKey == Key.Ctrl || objKey == Key.Shift || objKey == Key.Alt;
            if (!bDown) { lstHeld.Remove(objKey); HostInput.KeyUp(objKey, Modifiers()); continue; }
            if (bModifier && lstHeld.Contains(objKey)) continue;
            if (bModifier) lstHeld.Add(objKey);
            HostInput.KeyDown(objKey, Modifiers());
            if (!bModifier) HostInput.KeyUp(objKey, Modifiers());
        }
        if (lstHeld.Count > 0) Console.WriteLine("host: held " + string.Join("+", lstHeld));
    }

    private ModifierKeys Modifiers()
    {
        return (lstHeld.Contains(Key.Ctrl) ? ModifierKeys.Control : 0) | (lstHeld.Contains(Key.Shift) ? ModifierKeys.Shift : 0) | (lstHeld.Contains(Key.Alt) ? ModifierKeys.Alt : 0);
    }

    private static Key KeyOf(string strKey)
    {
        string strName = strKey.ToLowerInvariant() == "control" ? "Ctrl" : strKey.ToLowerInvariant() == "esc" ? "Escape" : strKey.Length == 1 && char.IsDigit(strKey[0]) ? "D" + strKey : strKey;
        Key objKey;
        return Enum.TryParse(strName, true, out objKey) && !int.TryParse(strName, out _) ? objKey : Key.Unknown;
    }

    #endregion

    #region Tree

    private class Node
    {
        public UIElement Element;
        public Node Parent;
    }

    private static UIElement Root(Node n)
    {
        while (n.Parent != null) n = n.Parent;
        return n.Element;
    }

    private static List<Node> Walk()
    {
        List<Node> lstNodes = new List<Node>();
        foreach (Popup objPopup in VisualTreeHelper.GetOpenPopups().Reverse())
            if (objPopup.Child != null) Add(lstNodes, objPopup.Child, null);
        if (Application.Current.RootVisual != null) Add(lstNodes, Application.Current.RootVisual, null);
        return lstNodes;
    }

    private static void Add(List<Node> lstNodes, UIElement objElement, Node objParent)
    {
        if (objElement.Visibility != Visibility.Visible) return;
        Node objNode = new Node { Element = objElement, Parent = objParent };
        lstNodes.Add(objNode);
        foreach (UIElement objChild in HostInput.Children(objElement).OfType<UIElement>())
            Add(lstNodes, objChild, objNode);
    }

    private static Node Find(string strTarget)
    {
        return Find(Walk(), strTarget, true);
    }

    private static Node Find(List<Node> lstNodes, string strTarget, bool bRequired)
    {
        int iHash = strTarget.LastIndexOf('#'), iNth;
        Node objNode = iHash > 0 && int.TryParse(strTarget.Substring(iHash + 1), out iNth)
            ? lstNodes.Where(n => n.Element.GetType().Name == strTarget.Substring(0, iHash)).Skip(iNth - 1).FirstOrDefault()
            : lstNodes.FirstOrDefault(n => (n.Element as FrameworkElement)?.Name == strTarget) ?? lstNodes.FirstOrDefault(n => TextOf(n.Element) == strTarget);
        if (objNode == null && bRequired) throw new InvalidOperationException("no visible element " + strTarget);
        return objNode;
    }

    private static void Tree()
    {
        Dictionary<Node, int> dIndent = new Dictionary<Node, int>();
        foreach (Node objNode in Walk())
        {
            int iIndent = 0;
            for (Node p = objNode.Parent; p != null; p = p.Parent)
                if (dIndent.TryGetValue(p, out iIndent)) { iIndent++; break; }
            string strLine = Describe(objNode.Element), strPad = new string(' ', iIndent * 2);
            if (Environment.GetEnvironmentVariable("HOSTDUMP") != null) strLine += " dc=" + (objNode.Element as FrameworkElement)?.DataContext?.GetType().Name + " ch=" + HostInput.Children(objNode.Element).Count();
            else if (objNode.Parent != null && !(objNode.Element is Control) && strLine.IndexOf(' ') < 0) continue;
            dIndent[objNode] = iIndent;
            Console.WriteLine(strPad + strLine);
            if (!HostInput.Children(objNode.Element).Any())
                foreach (object objItem in ItemsOf(objNode.Element))
                    Console.WriteLine(strPad + "  - " + ItemText(objNode.Element, objItem));
            if (objNode.Element.GetType().Name == "ValidationSummary" && GetProp(objNode.Element, "Errors") is IEnumerable lstErrors)
                foreach (object objError in lstErrors)
                    Console.WriteLine(strPad + "  ! " + GetProp(objError, "Message"));
        }
    }

    private static string Describe(UIElement objElement)
    {
        StringBuilder sb = new StringBuilder(objElement.GetType().Name);
        string strName = (objElement as FrameworkElement)?.Name, strText = TextOf(objElement);
        if (!string.IsNullOrEmpty(strName)) sb.Append(" #" + strName);
        if (!string.IsNullOrEmpty(strText)) sb.Append(" \"" + strText + "\"");
        if (GetProp(objElement, "IsChecked") as bool? == true) sb.Append(" (checked)");
        if (GetProp(objElement, "IsSelected") as bool? == true) sb.Append(" (selected)");
        if (ItemsOf(objElement).Count > 0 && GetProp(objElement, "SelectedIndex") is int iSelected) sb.Append(" selected=" + iSelected);
        if (objElement is Control c && !c.IsEnabled) sb.Append(" (disabled)");
        if (objElement is Image && GetProp(GetProp(objElement, "Source"), "UriSource") is Uri objUri) sb.Append(" src=" + Path.GetFileName(objUri.AbsolutePath));
        if (GetProp(objElement, "Background") is SolidColorBrush objBrush) sb.Append(" bg=" + objBrush.Color);
        return sb.ToString();
    }

    private static string TextOf(UIElement objElement)
    {
        if (objElement is PasswordBox objPwd) return string.IsNullOrEmpty(objPwd.Password) ? null : "***";
        if (objElement is TextBox objText) return objText.Text;
        if (objElement is TextBlock objBlock) return objBlock.Text;
        object objValue = GetProp(objElement, "Header") ?? (objElement is ContentControl && !HostInput.Children(objElement).Any() ? GetProp(objElement, "Content") : null);
        return objValue == null || objValue is DependencyObject ? null : objValue.ToString();
    }

    private static IList ItemsOf(UIElement objElement)
    {
        IEnumerable lstItems = FindProp(objElement.GetType(), "ItemsSource") == null ? null : (GetProp(objElement, "Items") as IEnumerable) ?? (GetProp(objElement, "ItemsSource") as IEnumerable);
        return lstItems == null ? new object[0] : lstItems.Cast<object>().Where(i => !(i is UIElement)).ToList();
    }

    private static string ItemText(UIElement objList, object objItem)
    {
        string strPath = GetProp(objList, "DisplayMemberPath") as string, strText = Convert.ToString(objItem, CultureInfo.InvariantCulture);
        if (!string.IsNullOrEmpty(strPath)) return Convert.ToString(GetProp(objItem, strPath), CultureInfo.InvariantCulture);
        if (objItem == null || strText != objItem.GetType().ToString()) return strText;
        return string.Join("; ", objItem.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0).Select(p => p.Name + "=" + p.GetValue(objItem)));
    }

    #endregion

    #region Helpers

    private static PropertyInfo FindProp(Type objType, string strName)
    {
        for (; objType != null; objType = objType.BaseType)
        {
            PropertyInfo objProp = objType.GetProperty(strName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (objProp != null && objProp.GetIndexParameters().Length == 0) return objProp;
        }
        return null;
    }

    private static object GetProp(object objTarget, string strName)
    {
        try { return objTarget == null ? null : FindProp(objTarget.GetType(), strName)?.GetValue(objTarget); }
        catch (TargetInvocationException) { return null; }
    }

    private static void SetProp(object objTarget, string strName, object objValue)
    {
        (FindProp(objTarget.GetType(), strName) ?? throw new InvalidOperationException(objTarget.GetType().Name + " has no " + strName)).SetValue(objTarget, objValue);
    }

    private static string Capture(Action fnAction)
    {
        TextWriter objOld = Console.Out;
        StringWriter objWriter = new StringWriter();
        Console.SetOut(objWriter);
        try { fnAction(); }
        catch (Exception ex) { objWriter.WriteLine("error: " + ex); }
        finally { Console.SetOut(objOld); }
        return objWriter.ToString();
    }

    #endregion
}
