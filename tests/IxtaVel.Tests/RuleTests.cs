/*
 * Rule-level xunit tests that drive the running shell through the shared Shell fixture S: Ready
 * signs in or reuses a shell, Do clicks and types through the host, Until and Pump run the UI
 * dispatcher until a condition holds or a time passes, and Capture collects what page calls print.
 * Many tests change static settings in ConfigManager, User or the site's JSON data and put them
 * back in finally blocks, because every test in the collection shares those statics and runs one
 * after another. A test that signs out, expires the session or changes stored workspaces calls
 * S.Dirty, so the next Ready starts a new host instead of reusing this one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using C1.Silverlight;
using IxtaVel.Common;
using Xunit;

namespace IxtaVel.Tests
{
    /// <summary>The rules, branches and error paths of the shell's own code that the jobs rest on.</summary>
    public class RuleTests : ShellTest
    {
        /// <summary>
        /// The Shell instance comes from the "Shell" collection fixture, so all tests get the same
        /// signed-in shell; the base constructor binds the current thread as the UI thread.
        /// </summary>
        public RuleTests(Shell objShell) : base(objShell) { }

        /// <summary>A message text: a dMsgMaster key (NNSL.., PR..) or the text itself.</summary>
        static string Msg(string strKeyOrText) => strKeyOrText != null && ConfigManager.dMsgMaster.ContainsKey(strKeyOrText) ? ConfigManager.dMsgMaster[strKeyOrText] : strKeyOrText;

        /// <summary>
        /// Collects the messages of the named ValidationSummary in display order; since callers
        /// compare whole lists, an extra or reordered error fails a test just as a missing one
        /// does.
        /// </summary>
        static List<string> Errors(object objView, string strSummary) => objView.Get<ValidationSummary>(strSummary).Errors.Select(e => e.Message).ToList();

        #region AutoLock password rules

        /// <summary>
        /// Each row expects exactly one error, given either as a dMsgMaster key that Msg resolves
        /// or as literal text; the rows vary the password's length and its mix of letters, digits,
        /// spaces and symbols.
        /// </summary>
        [Theory]
        [InlineData("", "Password is required field.")]
        [InlineData("Abcd12345678x", "NNSL7")]
        [InlineData("Ab1", "NNSL8")]
        [InlineData("12345678", "NNSL9")]
        [InlineData("abcdefgh", "NNSL9")]
        [InlineData("Abc 1234", "NNSL9")]
        [InlineData("Abc1|67=X", "NNSL9")]
        public void AutoLock_RefusesBadPasswordsWithoutAskingTheSite(string strPassword, string strExpected)
        {
            S.Ready();
            AutoLock w = new AutoLock();
            // The timer is stopped before the click so the 300 ms pump below runs only the OK
            // handler's checks, not this timer's tick.
            w.Get<DispatcherTimer>("timerStopSocket").Stop();
            w.Get<PasswordBox>("txtPwd").Password = strPassword;
            w.Get<Button>("OKButton").PerformClick();
            S.Pump(300);
            // The single-element array means the password must produce that one message and no
            // other.
            Assert.Equal(new[] { Msg(strExpected) }, Errors(w, "vsPswdErrors"));
        }

        [Fact]
        public void AutoLock_UnlockingBeforeTheTimeoutStopsItsTimer()
        {
            S.Ready();
            // The saved timeout is restored in finally, since ConfigManager is static and later
            // tests read it.
            int iTimeout = ConfigManager.CONSOLELOCK_TIMEOUT_VALUE;
            // At 1500 ms the lock timeout falls inside the 2000 ms pump below, so a timer still
            // running after unlock would have fired by then.
            ConfigManager.CONSOLELOCK_TIMEOUT_VALUE = 1500;
            try
            {
                ConsoleAutoLockHelper.LockConsole();
                S.Do("type txtPwd " + Shell.Password, "click OKButton");
                // Unlocking must close every AutoLock window before the timer check.
                Assert.True(S.Until(() => Shell.Windows<AutoLock>().Count == 0));
                S.Pump(2000);
                // ConsoleTimeOut staying false after 2000 ms shows the timer was stopped by the
                // unlock and did not fire.
                Assert.False(User.ConsoleTimeOut);
            }
            finally { ConfigManager.CONSOLELOCK_TIMEOUT_VALUE = iTimeout; }
        }

        [Fact]
        public void AutoLock_AFailedCallSaysAuthenticationFailed()
        {
            S.Ready();
            AutoLock w = new AutoLock();
            w.Get<DispatcherTimer>("timerStopSocket").Stop();
            w.Get<PasswordBox>("txtPwd").Password = Shell.Password;
            // The real host source is kept so it can be put back whatever the click throws.
            Uri objSource = Application.Current.Host.Source;
            try
            {
                // Port 9 on the loopback address makes the authentication call fail, which drives
                // the window's failure branch.
                Application.Current.Host.Source = new Uri("http://127.0.0.1:9/ClientBin/IxtaVel.xap");
                w.Get<Button>("OKButton").PerformClick();
            }
            finally { Application.Current.Host.Source = objSource; }
            // The error comes back from a failing network call, so this waits up to 10 s instead
            // of the default 5 s.
            Assert.True(S.Until(() => Errors(w, "vsPswdErrors").Contains("Authentication Failed."), 10000));
        }

        #endregion

        #region Workspace name rules

        /// <summary>
        /// Both names fail before any save: "desk 1" is reported upper-cased as "DESK 1", and a
        /// name of only spaces counts as empty.
        /// </summary>
        [Theory]
        [InlineData("desk 1", "DESK 1 name contains invalid characters")]
        [InlineData("   ", "Name cannot be empty")]
        public void SaveWorkSpace_NameRules(string strName, string strError)
        {
            S.Ready();
            S.Do("click Workspace", "click menuItemSaveAs", "type tboxWorkSpaceName " + strName);
            SaveWorkSpace w = Shell.Windows<SaveWorkSpace>().Single();
            S.Do("click OK");
            // The summary holds exactly the one message for the name.
            Assert.Equal(new[] { strError }, Errors(w, "validationsummary"));
            // A refused name leaves the dialog open for another try.
            Assert.True(w.IsOpen);
        }

        [Fact]
        public void SaveWorkSpace_AnExistingNameAsksAndYesReplacesIt()
        {
            // A fresh shell starts on a new isolated store, so DESK6 below is the only saved
            // workspace besides the default.
            S.Ready(bFresh: true);
            // DESK6 is saved first so the name already exists; opening menu 240 afterwards makes
            // the current layout differ from the stored one.
            WSManager.SaveWorkSpace("DESK6", false, true);
            MenuManager.InvokeMenu("240", null, null);
            // The lower-case "desk6" still matches the stored DESK6, so the name check ignores
            // case.
            S.Do("click Workspace", "click menuItemSaveAs", "type tboxWorkSpaceName desk6", "click OK");
            Assert.Equal("Workspace with this name already exists, Do you want to replace it?", Shell.MessageText());
            S.Do("click btnYes");
            // Workspaces are stored under a folder named UserId + GroupId, here "DEMOG1/DESK6".
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamReader r = new StreamReader(store.OpenFile(User.UserId + User.GroupId + "/DESK6", FileMode.Open, FileAccess.Read)))
                Assert.Contains("<MenuId>240</MenuId>", r.ReadToEnd());
            // The store and active workspace now differ from a plain start, so the next test gets
            // a new shell.
            S.Dirty();
        }

        /// <summary>
        /// A null error marks the one row expected to save; NNSL and PR entries are dMsgMaster
        /// keys, the rest literal text.
        /// </summary>
        [Theory]
        [InlineData("WorkSpace", "", "WorkSpace name cannot be empty")]
        [InlineData("WorkSpace", "MY DESK", "WorkSpace name contains invalid characters")]
        [InlineData("WorkSpace", "SYSTEMDEFAULT", "Default work space cannot be replaced")]
        [InlineData("Profile", "", "NNSL105")]
        [InlineData("Profile", "   ", "NNSL105")]
        [InlineData("Profile", "bad name!", "NNSL195")]
        [InlineData("Profile", "Existing", "PR5")]
        [InlineData("Column View", "", "NNSL106")]
        [InlineData("WorkSpace", "DESK9", null)]
        public void SaveOnLogout_NameRules(string strType, string strName, string strError)
        {
            S.Ready();
            // Profile key "7" named "Existing" gives the "Existing" row a name that is already
            // taken.
            User.ProfileList["7"] = "Existing";
            // Profile and Column View rows need a work item to show; the WorkSpace row comes from
            // the constructor's first flag.
            if (strType != "WorkSpace")
                WorkItemManager.LstOfWorkItemsToSave.Add(new WorkItem { UId = "u1", ItemId = "0", Type = strType, Name = "x", MaxLength = 20 });
            try
            {
                SaveOnLogout w = new SaveOnLogout(strType == "WorkSpace", strType != "WorkSpace");
                // Exactly one row is expected, whichever of the two kinds the constructor was
                // asked for.
                List<SaveOnLogoutObject> lstRows = w.Get<ItemsControl>("itemsControlSaveItems").ItemsSource.Cast<SaveOnLogoutObject>().ToList();
                lstRows.Single().Name = strName;
                w.ShowModal();
                w.Button("OK").PerformClick();
                S.Pump(300);
                // On success the validation summary is empty, a confirmation message shows and
                // DESK9 becomes the active workspace.
                if (strError == null)
                {
                    Assert.Empty(Errors(w, "validationsummary"));
                    Assert.Equal("Changes saved successfully", Shell.MessageText());
                    Assert.Equal("DESK9", WSManager.ActiveWorkSpace);
                    S.Dirty();
                }
                else
                    Assert.Contains(Msg(strError), Errors(w, "validationsummary"));
            }
            finally
            {
                // The work item and seeded profile are removed even on failure, as both lists are
                // static.
                WorkItemManager.ClearItems();
                User.ProfileList.Remove("7");
            }
        }

        #endregion

        #region MainPage hotkey parsing

        /// <summary>MainPage's private members need no page: they touch no field.</summary>
        static readonly MainPage objPage = (MainPage)RuntimeHelpers.GetUninitializedObject(typeof(MainPage));

        /// <summary>
        /// GetMenuKeys splits on "$" into pairs and each pair on ":" into menu id and keys:
        /// "201:Ctrl+M$204:Ctrl+O" gives 201→Ctrl+M and 204→Ctrl+O, joined here as
        /// "201=Ctrl+M;204=Ctrl+O"; an empty string gives an empty dictionary.
        /// </summary>
        [Theory]
        [InlineData("201:Ctrl+M$204:Ctrl+O", "201=Ctrl+M;204=Ctrl+O")]
        [InlineData("", "")]
        public void MainPage_GetMenuKeys_ParsesMenuKeyPairs(string strKeys, string strExpected)
        {
            // The method is private, so it is reached through Shell.Call by name and parameter
            // count.
            Dictionary<string, string> d = (Dictionary<string, string>)Shell.Call(objPage, "GetMenuKeys", strKeys);
            Assert.Equal(strExpected, string.Join(";", d.Select(kv => kv.Key + "=" + kv.Value)));
        }

        [Theory]
        [InlineData("201")]
        [InlineData("201:Ctrl+M$201:Ctrl+N")]
        public void MainPage_GetMenuKeys_ThrowsOnAPairWithoutColonOrARepeatedMenu(string strKeys)
        {
            // Shell.Call rethrows the inner exception, so the thrown type is the one GetMenuKeys
            // raised, not a reflection wrapper.
            Assert.ThrowsAny<Exception>(() => Shell.Call(objPage, "GetMenuKeys", strKeys));
        }

        [Fact]
        public void MainPage_ProcessHotkeyTemplate_WritesFieldsInTheirOrderWithoutTheId()
        {
            // With mode 'I', id "1002", name "Desk" and keys "201:Ctrl+M", the text starts with
            // template id and token, then the fields in order; the last argument "99" never
            // appears.
            string strOut = (string)Shell.Call(objPage, "ProcessHotkeyTemplate", 'I', "1002", "Desk", "201:Ctrl+M", "99");
            Assert.Equal("5015=" + User.SITemplateId + "|4=" + User.OCToken + "|mode=I|397=1002|TemplateName=Desk|MenuKeys=201:Ctrl+M", strOut);
        }

        [Fact]
        public void MainPage_ABadTemplateOnTheSiteLeavesTheUserTemplatesAsTheyWere()
        {
            // Both are cleared first so a null afterwards can only mean the bad template was not
            // taken.
            User.UserHotkeyTemplates = null;
            User.SelectedHotkeyTemplate = null;
            // The original array is kept to rebuild the site data in finally.
            JsonArray lstOld = S.SiteUser()["HotkeyTemplates"].AsArray();
            // "201" has no colon, the same shape that makes GetMenuKeys throw.
            S.SiteUser()["HotkeyTemplates"] = new JsonArray(new JsonObject { ["sTemplateName"] = "Default", ["sMenuKeys"] = "201" });
            try
            {
                // A new start makes the shell read hotkey templates from the site again.
                S.Start();
                Assert.True(S.Until(() => User.SystemHotkeyTemplate != null));
                // The extra pump gives the user templates time to be set if parsing had gone
                // through.
                S.Pump(300);
                Assert.Null(User.UserHotkeyTemplates);
                Assert.Null(User.SelectedHotkeyTemplate);
            }
            finally
            {
                // The array is rebuilt from JSON text because a JsonNode can have only one parent,
                // and the saved one may still be attached.
                S.SiteUser()["HotkeyTemplates"] = JsonNode.Parse(lstOld.ToJsonString());
                // The running shell holds no user templates now, so the next test restarts it.
                S.Dirty();
            }
        }

        #endregion

        #region Custom hotkeys

        [Fact]
        public void CustomHotkey_ClickingAnotherTemplateAndYesSavesTheTemplateLeftAndNoDropsIt()
        {
            S.Ready();
            JsonArray lstOld = S.SiteUser()["HotkeyTemplates"].AsArray();
            try
            {
                // Menu 255 opens the custom hotkey view; the loop below finds it among the open UI
                // entities once its DataContext is set.
                MenuManager.InvokeMenu("255", null, null);
                CustomHotkey v = null;
                Assert.True(S.Until(() => (v = UIManager.UIEntityList.Select(a => a.UIControl.Content).OfType<CustomHotkey>().FirstOrDefault()) != null && v.DataContext is HotkeyTemplate));
                // The view moves to SWING2 with No answered to the prompt, so nothing is saved on
                // the way.
                S.Do("type cmbTemplates SWING2", "click Template", "click btnNo");
                HotkeyTemplate t = (HotkeyTemplate)v.DataContext;
                Assert.Equal("SWING2", t.SelectedTemplate.Key);
                // Parent 2, child 239, modifier Alt and key L make the entry "239:Alt+L" asserted
                // below.
                t.SelectedParentMenu = t.ParentMenuList.First(m => m.MenuId == "2");
                t.SelectedChildMenu = t.ChildMenuList.First(m => m.MenuId == "239");
                t.SelectedKey = "L";
                t.SelectedModifiers = new List<string> { "Alt" };
                // After adding, Yes confirms it, then clicking Default and Yes saves the SWING2
                // template being left.
                S.Do("click btnAdd", "click btnYes", "click Default", "click btnYes");
                Assert.True(S.Until(() => Shell.MessageText() == ConfigManager.dMsgMaster["NNSL294"]));
                JsonNode objSaved = S.SiteUser()["HotkeyTemplates"].AsArray().FirstOrDefault(x => (string)x["sTemplateName"] == "SWING2");
                // The ?? "" turns a missing SWING2 entry into a failed Contains, not a null
                // reference.
                Assert.Contains("239:Alt+L", (string)objSaved?["sMenuKeys"] ?? "");

                // A change left with No is dropped: a later Save stores the template on screen.
                S.CloseWindows();
                // The view is now on Default, so this "240:Alt+K" entry goes into Default.
                t.SelectedParentMenu = t.ParentMenuList.First(m => m.MenuId == "2");
                t.SelectedChildMenu = t.ChildMenuList.First(m => m.MenuId == "240");
                t.SelectedKey = "K";
                t.SelectedModifiers = new List<string> { "Alt" };
                // Moving to SWING2 and answering No drops the Default change.
                S.Do("click btnAdd", "click btnYes", "click SWING2", "click btnNo");
                // Answering No still moves the view to the clicked template.
                Assert.Equal("SWING2", t.SelectedTemplate.Key);
                // "240:Alt+J" is added on SWING2 and stored with an explicit Save.
                t.SelectedParentMenu = t.ParentMenuList.First(m => m.MenuId == "2");
                t.SelectedChildMenu = t.ChildMenuList.First(m => m.MenuId == "240");
                t.SelectedKey = "J";
                t.SelectedModifiers = new List<string> { "Alt" };
                S.Do("click btnAdd", "click btnYes");
                v.Button("Save").PerformClick();
                S.Do("click btnYes");
                // The Save may finish after the confirmation, so the site data is polled.
                Assert.True(S.Until(() => ((string)S.SiteUser()["HotkeyTemplates"].AsArray().FirstOrDefault(x => (string)x["sTemplateName"] == "SWING2")?["sMenuKeys"] ?? "").Contains("240:Alt+J")));
                // Default must not hold the K entry left with No.
                Assert.DoesNotContain("240:Alt+K", (string)S.SiteUser()["HotkeyTemplates"].AsArray().First(x => (string)x["sTemplateName"] == "Default")["sMenuKeys"]);
            }
            finally
            {
                // The site's templates are rebuilt from text for the same single-parent reason as
                // above, and the shell is marked for restart.
                S.SiteUser()["HotkeyTemplates"] = JsonNode.Parse(lstOld.ToJsonString());
                S.Dirty();
            }
        }

        #endregion

        #region Converters

        /// <summary>
        /// Rows only: "204@T1" shows for "OrderBook", "204" is hidden for "MW", and "999" shows for
        /// "MW".
        /// </summary>
        [Theory]
        [InlineData("204@T1", "OrderBook", Visibility.Visible)]
        [InlineData("204", "MW", Visibility.Collapsed)]
        [InlineData("999", "MW", Visibility.Visible)]
        public void MenuConverter_ShowsOnlyTheMatchingScreen(string strMenuId, string strParameter, Visibility enmExpected)
        {
            Assert.Equal(enmExpected, new MenuConverter().Convert(strMenuId, typeof(Visibility), strParameter, null));
        }

        /// <summary>
        /// An open item gets OpenMenuItemsColor whatever the parameter; a closed one gets
        /// OpenMenuItemHeaderColor only with "Header", else null.
        /// </summary>
        [Theory]
        [InlineData(true, "Header", "OpenMenuItemsColor")]
        [InlineData(false, "Header", "OpenMenuItemHeaderColor")]
        [InlineData(true, null, "OpenMenuItemsColor")]
        [InlineData(false, null, null)]
        public void EnabledColorConverter_BrushByOpenStateAndHeader(bool bOpen, string strParameter, string strResource)
        {
            // Ready ensures Application.Current and its resources exist for the lookup.
            S.Ready();
            object objBrush = ((System.Windows.Data.IValueConverter)new EnabledColorConverter()).Convert(bOpen, typeof(System.Windows.Media.Brush), strParameter, null);
            // Assert.Same requires the exact resource instance, not an equal brush.
            Assert.Same(strResource == null ? null : Application.Current.Resources[strResource], objBrush);
        }

        #endregion

        #region Footer links, addendum, menus

        /// <summary>
        /// The expected text lists, in panel order, every link a signed-out visitor sees.
        /// </summary>
        [Theory]
        [InlineData("Disclaimer|Register")]
        public void FooterLinks_SignedOutShowsTheLinksForEveryoneAndForSignedOut(string strExpected)
        {
            S.Ready();
            string strUser = User.UserId;
            try
            {
                // A null UserId puts the footer in its signed-out state; the real id is restored
                // in finally.
                User.UserId = null;
                FooterLinks v = new FooterLinks();
                Panel objPanel = v.Get<Panel>("stkpnlFooterLinks");
                // The links are added after construction, so the panel is polled until it has
                // children.
                Assert.True(S.Until(() => objPanel.Children.Count > 0));
                Assert.Equal(strExpected, string.Join("|", objPanel.Children.OfType<HyperlinkButton>().Select(h => (string)h.Content)));
            }
            finally { User.UserId = strUser; }
        }

        [Fact]
        public void FooterLinks_OutOfBrowserOpensAnInAppWindow()
        {
            // Ready always starts a new host out of browser, and Start leaves the fixture dirty so
            // the next test returns to the browser shell.
            S.Ready(bOutOfBrowser: true);
            // The footer's first link is taken, which the signed-out test above shows is
            // Disclaimer.
            HyperlinkButton objLink = Shell.Find<FooterLinks>().Get<Panel>("stkpnlFooterLinks").Children.OfType<HyperlinkButton>().First();
            objLink.PerformClick();
            S.Pump();
            // Out of browser the link opens an in-app window rather than a browser page.
            LanteTorAllied w = Shell.Windows<LanteTorAllied>().Single();
            Assert.Equal("Disclaimer", w.Header);
            Assert.Contains("disclaimer.html", w.Url);
        }

        [Fact]
        public void AddendumNotice_AFailedSaveSaysSoAndKeepsTheNotice()
        {
            // With no accepted notices the site shows the addendum notice at start, so the shell
            // is started directly.
            S.SiteUser()["AcceptedNotices"] = new JsonArray();
            S.Start();
            AddendumNotice w = Shell.Windows<AddendumNotice>().Single();
            // The site's accepted list is changed while the notice is up; the test expects the
            // accept save that follows to fail.
            S.SiteUser()["AcceptedNotices"] = new JsonArray("1");
            w.Get<Button>("btnAccept").PerformClick();
            Assert.True(S.Until(() => Shell.MessageText() == "There was an error saving"));
            // The notice still shows its page count of "2", so it was not closed.
            Assert.Equal("2", w.Get<System.Windows.Documents.Run>("txtTotalPage").Text);
            S.Dirty();
        }

        /// <summary>
        /// Each row clicks a parent menu and, if given, a sub-menu, then expects the text printed
        /// by the page call.
        /// </summary>
        [Theory]
        [InlineData("3", "229", "news.html")]
        [InlineData("3", "231", "MenuId=231")]
        [InlineData("5", null, "MenuId=5")]
        public void MenuUI_PageModesGoToThePage(string strParent, string strSubMenu, string strExpected)
        {
            S.Ready();
            // Parent buttons carry their menu id in Tag.
            RadioButton objParent = Shell.Find<StackPanel>(p => p.Name == "ParentMenuPanel").Children.OfType<RadioButton>().First(r => (string)r.Tag == strParent);
            string strOut = S.Capture(() =>
            {
                objParent.PerformClick();
                // A null sub-menu means the parent click alone must navigate.
                if (strSubMenu != null)
                    Shell.Find<StackPanel>(p => p.Name == "SubMenuPanel").Children.OfType<MenuButton>().First(m => ((Menu)m.DataContext).MenuId == strSubMenu).Get<Button>("SubMenuButton").PerformClick();
            });
            Assert.Contains(strExpected, strOut);
            // Page navigation leaves the shell changed, so the next test restarts it.
            S.Dirty();
        }

        /// <summary>
        /// The rows show 236 and 237 follow the alert setting, 269 the scanner setting, and login
        /// mode 1 hides all three.
        /// </summary>
        [Theory]
        [InlineData("ON", "ON", 0, "236,237,269")]
        [InlineData("OFF", "ON", 0, "269")]
        [InlineData("ON", "OFF", 0, "236,237")]
        [InlineData("ON", "ON", 1, "")]
        public void MenuUI_AlertAndScannerMenusFollowSettingsAndLoginMode(string strAlerts, string strScanner, int iLoginMode, string strShown)
        {
            S.Ready();
            // The settings and login mode are saved and restored in finally, as all three are
            // static.
            string strA = ConfigManager.CONST_ALERT_ALLOWED, strE = ConfigManager.CONST_EVENT_SCANNER_ALLOWED;
            int iMode = User.LoginMode;
            try
            {
                ConfigManager.CONST_ALERT_ALLOWED = strAlerts;
                ConfigManager.CONST_EVENT_SCANNER_ALLOWED = strScanner;
                User.LoginMode = iLoginMode;
                StackPanel objParents = Shell.Find<StackPanel>(p => p.Name == "ParentMenuPanel");
                // Clicking parent 2 then 1 rebuilds the sub-menu panel under the new settings.
                objParents.Children.OfType<RadioButton>().First(r => (string)r.Tag == "2").PerformClick();
                objParents.Children.OfType<RadioButton>().First(r => (string)r.Tag == "1").PerformClick();
                List<string> lstIds = Shell.Find<StackPanel>(p => p.Name == "SubMenuPanel").Children.OfType<MenuButton>().Select(m => ((Menu)m.DataContext).MenuId).ToList();
                // Only the three ids under test are kept, in panel order.
                Assert.Equal(strShown, string.Join(",", lstIds.Where(id => id == "236" || id == "237" || id == "269")));
                // Menu 227 must never be listed in this panel.
                Assert.DoesNotContain("227", lstIds);
            }
            finally
            {
                ConfigManager.CONST_ALERT_ALLOWED = strA;
                ConfigManager.CONST_EVENT_SCANNER_ALLOWED = strE;
                User.LoginMode = iMode;
            }
        }

        #endregion

        #region InfoLogger CSV reading

        /// <summary>
        /// Builds today's log path, e.g. "InfoLog" gives "InfoLogDir/InfoLog" + the yyyyMMdd date +
        /// ".csv".
        /// </summary>
        static string Today(string strKind) => strKind + "Dir/" + strKind + DateTime.Now.ToString("yyyyMMdd") + ".csv";

        /// <summary>
        /// Creates the folder if it is missing; FileMode.Create truncates an existing file, so each
        /// test writes its own content.
        /// </summary>
        static void WriteStore(string strPath, string strText)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.DirectoryExists(Path.GetDirectoryName(strPath))) store.CreateDirectory(Path.GetDirectoryName(strPath));
                using (StreamWriter w = new StreamWriter(store.OpenFile(strPath, FileMode.Create, FileAccess.Write))) w.Write(strText);
            }
        }

        [Fact]
        public void InfoLogger_ReadsTodaysInfoLogSixColumnsSkippingBlankLines()
        {
            S.Ready();
            // The empty line and the spaces-only line must be skipped; in each six-field row the
            // fifth field is InfoData and the sixth Module.
            WriteStore(Today("InfoLog"), "d1,DEMO,G1,s1,signed in,Login\n\n  \nd2,DEMO,G1,s1,opened,MarketWatch\n");
            InfoLogger v = new InfoLogger();
            // The private click handler is called by reflection with null sender and args, which
            // it must accept.
            Shell.Call(v, "btnReport_Click", null, null);
            List<InfoLogParameter> lstRows = ((IEnumerable<InfoLogParameter>)v.Get<ItemsControl>("dgLogData").ItemsSource).ToList();
            Assert.Equal(new[] { "Login", "MarketWatch" }, lstRows.Select(r => r.Module));
            Assert.Equal("opened", lstRows[1].InfoData);
        }

        [Fact]
        public void InfoLogger_ErrorLogWrittenByLogManagerKeepsItsSevenColumns()
        {
            S.Ready();
            // The log is emptied first, so the entry written next is the only one.
            WriteStore(Today("ErrorLog"), "");
            // The message holds a comma and a newline; the read back row must still split into
            // seven columns.
            LogManager.WriteErrorLog("Page.cs", "Fn", new InvalidOperationException("broken, badly\nnext line"));
            InfoLogger v = new InfoLogger();
            Shell.Call(v, "btnErrorLog_Click", null, null);
            ErrorLogParameter r = ((IEnumerable<ErrorLogParameter>)v.Get<ItemsControl>("dgLogData").ItemsSource).Single();
            Assert.Equal(("DEMO", "G1", "Page.cs", "Fn"), (r.UserID, r.GroupID, r.PageName, r.FunctionName));
            // The newline comes back as a space, and the comma stays inside the stack trace field.
            Assert.Contains("badly next line", r.StackTrace);
        }

        #endregion

        #region WSManager

        /// <summary>
        /// A missing folder gives an empty list; the "dir/" pattern lists the files directly in
        /// that folder.
        /// </summary>
        static List<string> StoreFiles(string strDir)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                return store.DirectoryExists(strDir) ? store.GetFileNames(strDir + "/").ToList() : new List<string>();
        }

        [Fact]
        public void WSManager_SaveListsMarksAndLoadsAWorkspaceAndDeleteRemovesIt()
        {
            S.Ready(bFresh: true);
            MenuManager.InvokeMenu("240", null, null);
            // One save writes three files: DESK3, DESK3_MWGL and selected/DESK3, which marks it as
            // loaded.
            WSManager.SaveWorkSpace("DESK3", false, true);
            string strDir = User.UserId + User.GroupId;
            Assert.Contains("DESK3", StoreFiles(strDir));
            Assert.Contains("DESK3_MWGL", StoreFiles(strDir));
            Assert.Equal(new[] { "DESK3" }, StoreFiles(strDir + "/selected"));
            SavedWorkSpaceObject o = WSManager.GetSavedWorkSpaces().Single(x => x.FileName == "DESK3");
            Assert.True(o.IsLoaded);
            // The loaded workspace cannot be deleted.
            Assert.False(o.CanDelete);
            // The _MWGL companion files never show as workspaces of their own.
            Assert.DoesNotContain(WSManager.SavedWorkSpaces, x => x.FileName.Contains("_MWGL"));

            // Loading the default closes 240 and opens 201, and DESK3 becomes deletable.
            WSManager.LoadWorkSpace("SystemDefault");
            Assert.True(S.Until(() => UIManager.GetUIEntity("201") != null && UIManager.GetUIEntity("240") == null));
            Assert.Equal(new[] { "DESK3" }, WSManager.GetSavedWorkSpaces().Where(x => x.CanDelete).Select(x => x.FileName));
            // Reloading DESK3 reopens menu 240 and makes it active again.
            WSManager.LoadWorkSpace("DESK3");
            Assert.True(S.Until(() => UIManager.GetUIEntity("240") != null));
            Assert.Equal("DESK3", WSManager.ActiveWorkSpace);

            // Deleting removes the stored file and its entry from SavedWorkSpaces.
            WSManager.DeleteWorkSpace("DESK3");
            Assert.DoesNotContain("DESK3", StoreFiles(strDir));
            Assert.DoesNotContain(WSManager.SavedWorkSpaces, x => x.FileName == "DESK3");
            S.Dirty();
        }

        [Fact]
        public void WSManager_ChangeDetection_TheGridLineFlagCountsTheMessageBoardDoesNot()
        {
            // A fresh shell matches its stored workspace, so no change is reported.
            S.Ready(bFresh: true);
            Assert.False(WSManager.HasWorkSpaceChanged());
            // The grid-line flag alone counts as a change; it is reset in finally so later checks
            // start clean.
            User.bMWGridLineSettingWSChanged = true;
            try { Assert.True(WSManager.HasWorkSpaceChanged()); }
            finally { User.bMWGridLineSettingWSChanged = false; }

            // The Message Board (227) is left out of a saved workspace, and so of the comparison.
            MenuManager.InvokeMenu("227", null, null);
            Assert.True(S.Until(() => UIManager.GetUIEntity("227") != null));
            // Saved with 227 open, the layout still compares equal, as 227 is left out of both
            // sides.
            WSManager.SaveWorkSpace("DESK4", false, true);
            Assert.False(WSManager.HasWorkSpaceChanged());
            S.Dirty();
        }

        /// <summary>
        /// SystemDefault stays active, so only DESK5 can be deleted.
        /// </summary>
        [Theory]
        [InlineData("SystemDefault", false)]
        [InlineData("DESK5", true)]
        public void ManageWorkSpace_DeleteOnlyOffersInactiveWorkspaces(string strSelected, bool bDeletes)
        {
            S.Ready(bFresh: true);
            WSManager.SaveWorkSpace("DESK5", false, true);
            WSManager.LoadWorkSpace("SystemDefault");
            Assert.True(S.Until(() => WSManager.ActiveWorkSpace == "SystemDefault"));
            ManageWorkSpace w = new ManageWorkSpace { ItemsSource = WSManager.GetSavedWorkSpaces() };
            w.ShowModal();
            S.Pump();
            w.Get<ListBox>("listboxSavedWorkSpaces").SelectedItem = w.ItemsSource.First(x => x.FileName == strSelected);
            // The Delete button's enabled state alone shows whether deleting is offered.
            Assert.Equal(bDeletes, w.Get<Button>("DeleteButton").IsEnabled);
            w.Get<Button>("DeleteButton").PerformClick();
            S.Pump();
            // Only an enabled Delete asks for confirmation.
            if (bDeletes) S.Do("click btnYes");
            // A delete must both close the prompt and remove the row from the list.
            Assert.Equal(bDeletes, Shell.Windows<MELBERENMessageBox>().Count == 0 && !w.ItemsSource.Any(x => x.FileName == strSelected));
            S.Dirty();
        }

        #endregion

        #region Session expiry

        /// <summary>
        /// Only code 109 opens SessionExpire; 0 and 10052 leave the session alone.
        /// </summary>
        [Theory]
        [InlineData(109, true)]
        [InlineData(0, false)]
        [InlineData(10052, false)]
        public void SessionManager_OnlyCode109ExpiresTheSession(int iCode, bool bExpires)
        {
            S.Ready();
            SessionManager.ValidateSession(new WebGenericResponse { ResponseCode = iCode });
            S.Pump();
            Assert.Equal(bExpires, Shell.Find<SessionExpire>() != null);
            // An expired session leaves the shell signed out, so it is marked for restart.
            if (bExpires) S.Dirty();
        }

        [Fact]
        public void SessionExpire_SsoUserIsRedirectedWithEncodedIdAndToken()
        {
            // The SSO user needs its own sign-in, which Ready gets by starting a new host.
            S.Ready(strUser: "SSOUSER", strGroup: "G2", strPassword: "Sso12345");
            bool bSso = ConfigManager.SSO_NORMAL_LOGIN_SHOW2FA_ONSESSIONEXPIRE;
            // The flag is forced on and restored in finally, since ConfigManager is static.
            ConfigManager.SSO_NORMAL_LOGIN_SHOW2FA_ONSESSIONEXPIRE = true;
            try
            {
                Assert.True(User.SSOEnabled);
                // Capture collects the redirect address printed during the call.
                string strOut = S.Capture(() => CommonMethods.ValidateSession(new WebGenericResponse { ResponseCode = 109 }));
                Assert.NotNull(Shell.Find<SessionExpire>());
                // Both user id and token are Base64-encoded in the address.
                Assert.Contains("uId=" + CommonMethods.EncodeToBase64("SSOUSER") + "&tkn=" + CommonMethods.EncodeToBase64(User.OCToken), strOut);
            }
            finally
            {
                ConfigManager.SSO_NORMAL_LOGIN_SHOW2FA_ONSESSIONEXPIRE = bSso;
                S.Dirty();
            }
        }

        #endregion

        #region Change password (domestic) and logs password

        /// <summary>
        /// A correct old password changes the site's password; a wrong one leaves it and shows the
        /// refusal.
        /// </summary>
        [Theory]
        [InlineData(Shell.Password, "Fresh1357", "Password Changed Successfully")]
        [InlineData("Wrong1357", "Fresh1357", null)]
        public void ChangePasswordDomestic_ResultCodes(string strOld, string strNew, string strMessage)
        {
            S.Ready();
            string strSetting = ConfigManager.CHANGEPWD_INTERNATIONAL_EXCH;
            // With this setting OFF, menu 291 opens the domestic change-password view.
            ConfigManager.CHANGEPWD_INTERNATIONAL_EXCH = "OFF";
            try
            {
                MenuManager.InvokeMenu("291", null, null);
                ChangePasswordDomestic v = null;
                Assert.True(S.Until(() => (v = UIManager.UIEntityList.Select(a => a.UIControl.Content).OfType<ChangePasswordDomestic>().FirstOrDefault()) != null));
                // The view binds its fields to a ClientLogin DataContext, so the test sets them
                // there.
                ClientLogin objLogin = (ClientLogin)v.DataContext;
                objLogin.Password = strOld;
                objLogin.NewPassword = strNew;
                objLogin.ConfirmPassword = strNew;
                v.Get<Button>("btnChangePwd").PerformClick();
                Assert.True(S.Until(() => Shell.MessageText() != null));
                if (strMessage != null)
                {
                    Assert.Equal(strMessage, Shell.MessageText());
                    Assert.Equal(strNew, (string)S.SiteUser()["Password"]);
                    // After success all three password fields are cleared.
                    Assert.Equal(string.Empty, objLogin.Password + objLogin.NewPassword + objLogin.ConfirmPassword);
                }
                else
                {
                    // Auth code 10052 shows a fixed text; any other code shows the site's AuthMsg.
                    Assert.Equal(User.AuthCode == "10052" ? "Error while Changing the password" : User.AuthMsg, Shell.MessageText());
                    Assert.Equal(Shell.Password, (string)S.SiteUser()["Password"]);
                }
            }
            finally
            {
                ConfigManager.CHANGEPWD_INTERNATIONAL_EXCH = strSetting;
                // The site password is always reset so later sign-ins still work.
                S.SiteUser()["Password"] = Shell.Password;
                S.Dirty();
            }
        }

        /// <summary>
        /// "7" appends to "ab" giving "ab7"; "Back" removes the last character giving "a".
        /// </summary>
        [Theory]
        [InlineData("7", "ab7")]
        [InlineData("Back", "a")]
        public void ChangePasswordDomestic_KeypadTypesAndErasesWithinTheLimit(string strKey, string strAfter)
        {
            S.Ready();
            string strSetting = ConfigManager.CHANGEPWD_INTERNATIONAL_EXCH;
            ConfigManager.CHANGEPWD_INTERNATIONAL_EXCH = "OFF";
            try
            {
                ChangePasswordDomestic v = new ChangePasswordDomestic();
                PasswordBox objBox = v.Get<PasswordBox>("txtPassword");
                objBox.Password = "ab";
                // The key goes in as the event args' last argument, the only value the handler
                // reads from them here.
                Shell.Call(v, "KeyPad_Click", null, new LoadXapCompletedEventArgs(null, null, false, strKey));
                Assert.Equal(strAfter, objBox.Password);
                // At the configured length a further key press must leave the length unchanged.
                objBox.Password = new string('a', int.Parse(ConfigManager.PASSWORD_LENGTH));
                Shell.Call(v, "KeyPad_Click", null, new LoadXapCompletedEventArgs(null, null, false, "7"));
                Assert.Equal(int.Parse(ConfigManager.PASSWORD_LENGTH), objBox.Password.Length);
            }
            finally { ConfigManager.CHANGEPWD_INTERNATIONAL_EXCH = strSetting; }
        }

        /// <summary>
        /// The empty password and a wrong admin password each give one message.
        /// </summary>
        [Theory]
        [InlineData("", "Please enter Password")]
        [InlineData("#ADMIN#19990101", "Invalid Password")]
        public void InfoLogContainer_RefusesEmptyAndWrongAdminPassword(string strPassword, string strError)
        {
            S.Ready();
            InfoLogContainer v = new InfoLogContainer();
            v.Get<PasswordBox>("txtNewPwd").Password = strPassword;
            // The private OK handler is called by reflection with null sender and args.
            Shell.Call(v, "OKButton_Click", null, null);
            Assert.Equal(new[] { strError }, Errors(v, "vsChangePwd"));
            // A refused password must not swap the content to the log viewer.
            Assert.IsNotType<InfoLogger>(v.Content);
        }

        #endregion
    }
}
