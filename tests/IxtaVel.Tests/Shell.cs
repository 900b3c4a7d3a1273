using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using C1.Silverlight;
using IxtaVel.Common;
using LanteTorSite;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using SilverlightHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxtaVel.Tests
{
    [CollectionDefinition("Shell")]
    public class ShellCollection : ICollectionFixture<Shell> { }

    /// <summary>
    /// The site stand-in started in-process on a free port, and the shell started on it by the host stand-in
    /// as the user "DEMO" (restarted when a test left it signed out or asks for a fresh one).
    /// </summary>
    public sealed class Shell : IDisposable
    {
        public const string UserId = "DEMO", GroupId = "G1", Password = "Demo1234";
        public readonly WebApplication Site;
        public readonly string Root;
        public Host Host;
        public string StartOutput;
        private bool bDirty = true;

        public Shell()
        {
            Site = LanteTorSite.Program.Start("http://127.0.0.1:0");
            Root = LanteTorSite.Program.Address(Site);
        }

        public SiteState State => Site.Services.GetRequiredService<SiteState>();

        /// <summary>The site's data node of a user.</summary>
        public System.Text.Json.Nodes.JsonObject SiteUser(string strUserId = UserId, string strGroupId = GroupId) => State.FindUser(strUserId, strGroupId);

        /// <summary>Ids of the site's menus under a parent, in the data's order.</summary>
        public List<string> SiteMenus(string strParent) => State.List("Menus").Select(m => m.AsObject()).Where(m => (string)m["ParentMenuId"] == strParent).Select(m => (string)m["MenuId"]).ToList();

        /// <summary>Makes the calling thread the UI thread (xunit may run each test on another one).</summary>
        public void Bind() => Dispatcher.InitializeUIThread();

        /// <summary>The shell signed in and showing, with no window open; restarted when asked or when a test left it unusable.</summary>
        public Shell Ready(bool bFresh = false, bool bOutOfBrowser = false, string strUser = UserId, string strGroup = GroupId, string strPassword = Password)
        {
            Bind();
            if (bFresh || bDirty || Host == null || bOutOfBrowser || Find<IxtaVelMain>() == null || User.UserId != strUser)
                Start(bOutOfBrowser, strUser, strGroup, strPassword);
            CloseWindows();
            // The hotkey templates and the workspace arrive a little after the shell shows.
            Until(() => User.SystemHotkeyTemplate != null && UIManager.UIEntityList.Count > 0, 5000);
            return this;
        }

        /// <summary>Starts a new host (plug-in, page and App) on a fresh isolated store.</summary>
        public string Start(bool bOutOfBrowser = false, string strUser = UserId, string strGroup = GroupId, string strPassword = Password)
        {
            Bind();
            CloseWindows();
            // A new plug-in starts with fresh statics; these would keep the last shell's menus and workspace.
            WSManager.ActiveWorkSpace = "SystemDefault";
            MenuManager.IsLoaded = false;
            User.SystemHotkeyTemplate = null;
            // A user signed in elsewhere is refused (10002): end the previous shell's sessions first.
            foreach (Session o in State.Sessions.Values.Where(x => x.User == State.FindUser(strUser, strGroup)).ToList()) State.Sessions.Remove(o.Token);
            List<string> lstArgs = new List<string> { "--site", Root, "--pump", "100", "--init", "UserId=" + strUser + ",GroupId=" + strGroup + ",Password=" + strPassword };
            if (bOutOfBrowser) lstArgs.Add("--out-of-browser");
            Host = new Host(lstArgs.ToArray());
            StartOutput = Host.Start();
            Until(() => Find<IxtaVelMain>() != null && UIManager.UIEntityList.Count > 0, 10000);
            Pump(300);
            bDirty = bOutOfBrowser;
            return StartOutput;
        }

        /// <summary>The next test starts a new shell (this one signed out, expired or runs out of browser).</summary>
        public void Dirty() => bDirty = true;

        /// <summary>Runs host commands (tree, click, type, select, key, keyup, file, answer, wait) and returns what they printed.</summary>
        public string Do(params string[] arrCommands)
        {
            Bind();
            StringBuilder sb = new StringBuilder();
            foreach (string strCommand in arrCommands) sb.Append(Host.Execute(strCommand));
            return sb.ToString();
        }

        public bool Until(Func<bool> fnCondition, int iTimeoutMs = 5000)
        {
            Bind();
            return Dispatcher.PumpUntil(fnCondition, iTimeoutMs);
        }

        /// <summary>Runs an action on the UI thread and pumps; returns what was printed meanwhile (page calls print "page: ...").</summary>
        public string Capture(Action fnAction, int iPumpMs = 300)
        {
            Bind();
            System.IO.TextWriter objOld = Console.Out;
            System.IO.StringWriter objWriter = new System.IO.StringWriter();
            Console.SetOut(objWriter);
            try { fnAction(); Dispatcher.Pump(iPumpMs); }
            finally { Console.SetOut(objOld); }
            return objWriter.ToString();
        }

        public void Pump(int iMs = 200)
        {
            Bind();
            Dispatcher.Pump(iMs);
        }

        #region Tree

        /// <summary>The open windows and popups (topmost first), then the root.</summary>
        public static IEnumerable<UIElement> Roots()
        {
            foreach (Popup p in VisualTreeHelper.GetOpenPopups().Reverse().ToList())
                if (p.Child != null) yield return p.Child;
            if (Application.Current?.RootVisual != null) yield return Application.Current.RootVisual;
        }

        /// <summary>An element and all below it, hidden ones included.</summary>
        public static IEnumerable<DependencyObject> Below(DependencyObject objRoot)
        {
            yield return objRoot;
            int iCount = VisualTreeHelper.GetChildrenCount(objRoot);
            for (int i = 0; i < iCount; i++)
            {
                DependencyObject objChild = VisualTreeHelper.GetChild(objRoot, i);
                if (objChild != null)
                    foreach (DependencyObject d in Below(objChild)) yield return d;
            }
        }

        public static List<T> All<T>(Func<T, bool> fnWhere = null) where T : class
            => Roots().SelectMany(Below).OfType<T>().Where(x => fnWhere == null || fnWhere(x)).Distinct().ToList();

        public static T Find<T>(Func<T, bool> fnWhere = null) where T : class => All(fnWhere).FirstOrDefault();

        public static List<T> Windows<T>() where T : C1Window
            => VisualTreeHelper.GetOpenPopups().Select(p => p.Child).OfType<T>().ToList();

        /// <summary>Closes every open window and popup.</summary>
        public void CloseWindows()
        {
            for (int i = 0; i < 5 && VisualTreeHelper.GetOpenPopups().Any(); i++)
            {
                foreach (Popup p in VisualTreeHelper.GetOpenPopups().ToList())
                {
                    try
                    {
                        if (p.Child is C1Window w) w.Close();
                        if (p.IsOpen) p.IsOpen = false;
                    }
                    catch (Exception) { p.IsOpen = false; }
                }
                Pump(50);
            }
            typeof(ConsoleAutoLockHelper).GetField("autoLockWindow", ALL).SetValue(null, null);
            User.IsConsoleInLockedState = false;
        }

        /// <summary>The text of a message box on screen, or null.</summary>
        public static string MessageText() => Windows<MELBERENMessageBox>().Select(w => Below(w).OfType<System.Windows.Controls.TextBlock>().First().Text).LastOrDefault();

        #endregion

        #region Reflection (private members the jobs rest on)

        const BindingFlags ALL = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>Calls a method (private ones too) of an object, or a static one of a Type.</summary>
        public static object Call(object objTarget, string strMethod, params object[] args)
        {
            Type t = objTarget as Type ?? objTarget.GetType();
            MethodInfo m = null;
            for (Type u = t; m == null && u != null; u = u.BaseType)
                m = u.GetMethods(ALL | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == strMethod && x.GetParameters().Length == args.Length);
            try { return m.Invoke(objTarget is Type ? null : objTarget, args); }
            catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
        }

        /// <summary>A field (private ones too) of an object, or a static one of a Type.</summary>
        public static T Get<T>(object objTarget, string strField)
        {
            Type t = objTarget as Type ?? objTarget.GetType();
            FieldInfo f = null;
            for (Type u = t; f == null && u != null; u = u.BaseType) f = u.GetField(strField, ALL | BindingFlags.DeclaredOnly);
            return (T)f.GetValue(objTarget is Type ? null : objTarget);
        }

        /// <summary>A static field of product "1"'s service manager (loaded at run time from its xap).</summary>
        public static object Trading(string strField) => AppDomain.CurrentDomain.GetAssemblies().Last(a => a.GetName().Name == "IxtaVel.Trading")
            .GetType("IxtaVel.Trading.TradingServiceManager").GetField(strField).GetValue(null);

        #endregion

        public void Dispose()
        {
            try { Site.StopAsync().Wait(5000); } catch (Exception) { }
        }
    }

    /// <summary>Tests sharing the shell (User, UIManager, WSManager are static): one collection, run one after another.</summary>
    [Collection("Shell")]
    public abstract class ShellTest
    {
        protected readonly Shell S;

        protected ShellTest(Shell objShell)
        {
            S = objShell;
            S.Bind();
        }
    }
}
