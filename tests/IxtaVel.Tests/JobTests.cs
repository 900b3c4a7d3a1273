/*
 * Tests that drive a running shell through each user job (sign-in, menus, notices, console lock,
 * passwords, preferences, hotkeys, site map, mailbox, logs, workspaces, logout, session expiry,
 * document navigator, footer, header, ticker, clock and standalone controls) and check what the
 * screens and the site state show afterwards. The private helpers and the ViewExtensions methods
 * find controls by element name, tag or button text, so most assertions read the live visual tree.
 * The tests share static state such as User, UIManager, ConfigManager and the site data under S,
 * so a test that changes it restores it in a finally block or calls S.Dirty afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using C1.Silverlight;
using GalaSoft.MvvmLight.Messaging;
using IxtaVel.Common;
using Xunit;

namespace IxtaVel.Tests
{
    /// <summary>One test per job the shell offers, each driving the shell as the user would.</summary>
    public class JobTests : ShellTest
    {
        /// <summary>
        /// The shell instance is passed on to ShellTest; the helpers below are static and reach the
        /// shell only through Shell's static members.
        /// </summary>
        public JobTests(Shell objShell) : base(objShell) { }

        /// <summary>
        /// Reads each MenuButton in the submenu strip in visual order and takes the MenuId from its
        /// bound Menu, so callers can compare the strip against a site menu list with Assert.Equal,
        /// where order matters.
        /// </summary>
        static List<string> SubMenuIds() => Shell.Find<StackPanel>(p => p.Name == "SubMenuPanel").Children.OfType<MenuButton>().Select(m => ((Menu)m.DataContext).MenuId).ToList();

        /// <summary>
        /// Returns the top-level radio button whose Tag equals the menu id; First throws
        /// InvalidOperationException when no button has that tag.
        /// </summary>
        static RadioButton ParentMenu(string strMenuId) => Shell.Find<StackPanel>(p => p.Name == "ParentMenuPanel").Children.OfType<RadioButton>().First(r => (string)r.Tag == strMenuId);

        /// <summary>
        /// Looks through the open UI entities for the first one hosting a T and returns null when
        /// none does, so tests can wait on it becoming non-null to see that a screen opened.
        /// </summary>
        static T Tab<T>() where T : class => UIManager.UIEntityList.Select(a => a.UIControl.Content).OfType<T>().FirstOrDefault();

        /// <summary>
        /// Picks the text by element type: a Run, TextBlock or TextBox gives its Text, and anything
        /// else gives the Content of a ContentControl; an element that is not a ContentControl
        /// yields Convert.ToString(null), which is an empty string.
        /// </summary>
        static string Text(object objView, string strField) => Shell.Get<object>(objView, strField) switch { Run r => r.Text, TextBlock t => t.Text, TextBox b => b.Text, var o => Convert.ToString((o as ContentControl)?.Content) };

        [Fact]
        public void Job01_Start_SignsInAndShowsMenusHeaderWorkspaceFooterNoticesAndHotkeys()
        {
            // The accepted list is emptied before Start so that the notice window counted at the
            // end of this test appears.
            S.SiteUser()["AcceptedNotices"] = new JsonArray();
            S.Start();

            // The DEMO sign-in is expected to leave an auth code of 10000.
            Assert.Equal("10000", User.AuthCode);
            Assert.NotNull(Shell.Find<MainPage>());
            // The parent strip must list the site's top-level menus in the same order, read from
            // each radio button's Tag.
            Assert.Equal(S.SiteMenus("0"), Shell.Find<StackPanel>(p => p.Name == "ParentMenuPanel").Children.OfType<RadioButton>().Select(r => (string)r.Tag));
            // Submenus of menu "1" without MF and IPO, whose products DEMO lacks, and the chart (227) the strip hides.
            Assert.Equal(S.SiteMenus("1").Except(new[] { "301", "302", "227" }), SubMenuIds());
            // The header shows branch G1 and client DEMO, with the Open grid shown and the Secure
            // grid collapsed.
            HeaderUC objHeader = Shell.Find<HeaderUC>();
            Assert.Equal("G1", Text(objHeader, "txtBranchId"));
            Assert.Equal("DEMO", Text(objHeader, "txtClientId"));
            Assert.Equal(Visibility.Visible, Shell.Get<Grid>(objHeader, "Open").Visibility);
            Assert.Equal(Visibility.Collapsed, Shell.Get<Grid>(objHeader, "Secure").Visibility);
            Assert.Equal("IxtaVel", Text(objHeader, "MiniHeaderString1"));
            Assert.Equal(Visibility.Visible, Shell.Find<Grid>(g => g.Name == "grdClock").Visibility);
            // Menus 201 and 204 are open after start; they are the menus that the Default template
            // binds to Ctrl+M and Ctrl+O.
            Assert.Contains(UIManager.UIEntityList, a => a.MenuId == "201");
            Assert.Contains(UIManager.UIEntityList, a => a.MenuId == "204");
            IxtaVelMain objMain = Shell.Find<IxtaVelMain>();
            Assert.Equal("IxtaVel Trader 5.0", Text(objMain, "prdBrandNameWithVers"));
            // The footer child is matched by its full type name, as that type lives in the
            // IxtaVel.Trading assembly.
            Assert.Contains(Shell.Get<Grid>(objMain, "ProductFooter").Children, c => c.GetType().FullName == "IxtaVel.Trading.Footer");
            Assert.NotEmpty(Shell.Find<FooterLinks>().Get<Panel>("stkpnlFooterLinks").Children);
            // Single also fails if more than one notice window was opened.
            Assert.Single(Shell.Windows<AddendumNotice>());
            // Five system hotkeys are expected, and the selected template maps menu 201 to Ctrl+M.
            Assert.Equal(5, User.SystemHotkeyTemplate.Count);
            Assert.Equal("Ctrl+M", User.SelectedHotkeyTemplate["201"]);
        }

        [Fact]
        public void Job02_Menus_ParentSwapsTheStripAndASubmenuOpensItsScreen()
        {
            S.Ready();
            // The strip is read only after S.Pump, so the swap need not be finished when the click
            // returns.
            ParentMenu("2").PerformClick();
            S.Pump();
            Assert.Equal(S.SiteMenus("2"), SubMenuIds());

            // The click goes to the inner SubMenuButton of the MenuButton bound to menu 225, which
            // opens the PasswordSettings screen.
            Shell.Find<StackPanel>(p => p.Name == "SubMenuPanel").Children.OfType<MenuButton>().First(m => ((Menu)m.DataContext).MenuId == "225").Get<Button>("SubMenuButton").PerformClick();
            Assert.True(S.Until(() => Tab<PasswordSettings>() != null));

            // A parent without submenus opens its page (M2, help.html) and keeps the strip it had.
            string strOut = S.Capture(() => ParentMenu("4").PerformClick());
            // S.Capture returns the text written while the click ran, and the page name is
            // expected to appear in it.
            Assert.Contains("help.html", strOut);
            // Menu 225 belongs to the strip of menu 2, so finding it here shows the strip was not
            // replaced.
            Assert.Contains("225", SubMenuIds());
        }

        [Fact]
        public void Job03_AddendumNotice_PagesAcceptsAndClosesAfterTheLast()
        {
            // The private static page index outlives each window, and Job01 shows a notice too, so
            // it is reset to 0 through reflection to make the window open on page 1.
            typeof(AddendumNotice).GetField("_currentNotice", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 0);
            S.SiteUser()["AcceptedNotices"] = new JsonArray();
            S.Start();
            AddendumNotice w = Shell.Windows<AddendumNotice>().Single();
            // Two notices are pending and the first page shows "Trading hours".
            Assert.Equal(("1", "2", "Trading hours"), (Text(w, "txtCurrentPage"), Text(w, "txtTotalPage"), Text(w, "txtNoticeTitle")));
            Assert.False(w.Get<Button>("btnPrevious").IsEnabled);

            w.Get<Button>("btnNext").PerformClick();
            Assert.Equal(("2", "Margin rules"), (Text(w, "txtCurrentPage"), Text(w, "txtNoticeTitle")));
            // On the last page Next is disabled and Previous is enabled.
            Assert.False(w.Get<Button>("btnNext").IsEnabled);
            Assert.True(w.Get<Button>("btnPrevious").IsEnabled);

            // Accepting page 2 drops it from the set: the total falls to 1 and the remaining
            // notice moves to page 1.
            w.Get<Button>("btnAccept").PerformClick();
            Assert.True(S.Until(() => Text(w, "txtTotalPage") == "1"));
            Assert.Equal(("1", "Trading hours"), (Text(w, "txtCurrentPage"), Text(w, "txtNoticeTitle")));
            w.Get<Button>("btnAccept").PerformClick();
            // Once both are accepted the window closes; OrderBy is needed because they were
            // accepted in the order 2 then 1.
            Assert.True(S.Until(() => Shell.Windows<AddendumNotice>().Count == 0));
            Assert.Equal(new[] { "1", "2" }, S.SiteUser()["AcceptedNotices"].AsArray().Select(n => (string)n).OrderBy(x => x));
        }

        [Fact]
        public void Job04_ConsoleAutoLock_IdleLocksOnceWrongPasswordFailsRightOneUnlocks()
        {
            S.Ready();
            // The lock timeout is static config shared by later tests, so the old value is kept
            // and put back in finally.
            int iTimeout = ConfigManager.CONSOLELOCK_TIMEOUT_VALUE;
            ConfigManager.CONSOLELOCK_TIMEOUT_VALUE = 100;
            try
            {
                // Moves the last activity back by one minute more than the lock time, for example
                // 6 minutes ago when AutoLockTime is 5, so the idle time exceeds it.
                User.LastUserActivityTime = DateTime.Now.AddMinutes(-(UserPreference.General.AutoLockTime + 1));
                Shell.Find<HeaderUC>().Get<Button>("btnLogout").Focus();
                // Two keys are sent, and Single below checks that the second one does not open a
                // second lock window.
                S.Do("key A", "key B");
                AutoLock w = Shell.Windows<AutoLock>().Single();
                Assert.True(User.IsConsoleInLockedState);
                // ConsoleTimeOut must turn true while the lock window is up, within the longer
                // wait passed to S.Until.
                Assert.True(S.Until(() => User.ConsoleTimeOut, 2000));

                S.Do("type txtPwd Wrong1234", "click OKButton");
                // A wrong password leaves the window open and puts "Authentication Failed." into
                // the validation summary.
                Assert.True(S.Until(() => w.Get<ValidationSummary>("vsPswdErrors").Errors.Any(e => e.Message == "Authentication Failed.")));

                // The right password closes the window and clears both the locked and timed-out
                // flags.
                S.Do("type txtPwd " + Shell.Password, "click OKButton");
                Assert.True(S.Until(() => Shell.Windows<AutoLock>().Count == 0));
                Assert.False(User.IsConsoleInLockedState);
                Assert.False(User.ConsoleTimeOut);
            }
            finally { ConfigManager.CONSOLELOCK_TIMEOUT_VALUE = iTimeout; }
        }

        [Fact]
        public void Job05_ChangePassword_International_ChangesOnTheSiteThenLogsOut()
        {
            S.Ready();
            try
            {
                // The screen is opened by its menu id rather than through the strip.
                MenuManager.InvokeMenu("291", null, null);
                Assert.True(S.Until(() => Tab<ChangePassword>() != null));
                S.Do("type txtPassword " + Shell.Password, "type txtNewPassword Fresh2468", "type txtConfirmPwd Fresh2468", "click btnChangePwd");
                Assert.True(S.Until(() => Shell.MessageText() == "Password Changed Successfully"));
                // The site holds the new password once the success message shows.
                Assert.Equal("Fresh2468", (string)S.SiteUser()["Password"]);
                S.Do("click btnOK");
                // Confirming the message ends the session and shows the logout page.
                Assert.True(S.Until(() => Shell.Find<Logout>() != null));
            }
            finally
            {
                // The site password goes back to Shell.Password whether or not the test passed,
                // since later sign-ins depend on it.
                S.SiteUser()["Password"] = Shell.Password;
                S.Dirty();
            }
        }

        [Fact]
        public void Job06_PasswordSettings_WarnsWhenUnsetThenSavesQuestionAndAnswer()
        {
            // With no question and answer on the site, the screen must show the NNSL182 warning.
            S.SiteUser()["SecretQuestion"] = "";
            S.SiteUser()["SecretAnswer"] = "";
            // Question codes that are not the list positions: 5, 7, 9.
            JsonArray lstQuestions = S.State.List("SecretQuestions");
            // The list is kept as JSON text so that the finally block can rebuild it from scratch
            // after the codes are edited in place.
            string strQuestions = lstQuestions.ToJsonString();
            for (int i = 0; i < lstQuestions.Count; i++) lstQuestions[i]["nSecretQuestCode"] = (5 + 2 * i).ToString();
            try
            {
                S.Ready();
                MenuManager.InvokeMenu("225", null, null);
                PasswordSettings v = null;
                // v is set inside the condition, and the wait lasts until the combo holds three
                // questions, so the selection below finds them loaded.
                Assert.True(S.Until(() => (v = Tab<PasswordSettings>()) != null && v.Get<C1ComboBox>("cmbSecretQuestions").Items.Count == 3));
                Assert.True(S.Until(() => v.Get<TextBlock>("txtMsg").Visibility == Visibility.Visible));
                Assert.Equal(ConfigManager.dMsgMaster["NNSL182"], v.Get<TextBlock>("txtMsg").Text);

                S.Do("type txtPassword " + Shell.Password, "select cmbSecretQuestions 1", "type txtSecretAns Lisbon", "click btnSubmit");
                Assert.True(S.Until(() => "Lisbon" == (string)S.SiteUser()["SecretAnswer"]));
                // Index 1 maps to code 5 + 2 * 1 = 7, so a save that stored the list position
                // would give "1" and fail here.
                Assert.Equal("7", (string)S.SiteUser()["SecretQuestion"]);
            // After saving, the warning is hidden and the response label holds some text.
            Assert.True(S.Until(() => v.Get<TextBlock>("txtMsg").Visibility == Visibility.Collapsed));
            Assert.False(string.IsNullOrEmpty(Convert.ToString(v.Get<ContentControl>("lblResponseMsg").Content)));

                S.Do("click btnCancel");
                // Cancel clears the response label to an empty string.
                Assert.Equal(string.Empty, Convert.ToString(v.Get<ContentControl>("lblResponseMsg").Content));
            }
            finally { S.State.Data["SecretQuestions"] = JsonNode.Parse(strQuestions); }
        }

        [Fact]
        public void Job07_Preferences_GeneralSavesToTheSiteAndOtherTabsLoadTheProductsControls()
        {
            S.Ready();
            MenuManager.InvokeMenu("240", null, null);
            S.Dirty();
            UserGenPreferences v = null;
            Assert.True(S.Until(() => (v = Shell.Find<UserGenPreferences>()) != null));
            // The edits go straight to the bound GeneralPreferences rather than through the
            // controls.
            GeneralPreferences objGen = (GeneralPreferences)v.DataContext;
            objGen.ShowClock = false;
            objGen.InterestRate = 7.5;
            try
            {
                v.Button("Save").PerformClick();
                Assert.True(S.Until(() => Shell.MessageText() == ConfigManager.dMsgMaster["NNSL221"]));
                Assert.False(UserPreference.General.ShowClock);
                // The site stores both values as strings: ShowClock false becomes "0" and the rate
                // becomes "7.5".
                Assert.Equal(("0", "7.5"), ((string)S.SiteUser()["Preferences"]["ShowClock"], (string)S.SiteUser()["Preferences"]["InterestRate"]));
            }
            finally { S.SiteUser().Remove("Preferences"); }
            // CloseWindows clears the save message before the second settings page is opened.
            S.CloseWindows();

            UserPreferences objPrefs = Tab<UserPreferences>();
            // Selecting the second settings entry must load a UserMWPreferences control as the
            // only child of grdContent, checked by type name.
            objPrefs.Get<ListBox>("lstSettings").SelectedIndex = 1;
            Assert.Equal("UserMWPreferences", objPrefs.Get<Grid>("grdContent").Children.Single().GetType().Name);
        }

        [Fact]
        public void Job08_CustomHotkeys_AddAKeyAndSaveTheTemplateOnTheSite()
        {
            S.Ready();
            MenuManager.InvokeMenu("255", null, null);
            CustomHotkey v = null;
            // The wait also covers the DataContext becoming a HotkeyTemplate, which the casts
            // below need.
            Assert.True(S.Until(() => (v = Tab<CustomHotkey>()) != null && v.DataContext is HotkeyTemplate));
            HotkeyTemplate t = (HotkeyTemplate)v.DataContext;
            Assert.Contains(t.Templates, x => x.Key == "Default");
            // The key is set through the view model: template Default, menu 239 under parent 2,
            // and Ctrl+Alt+B.
            t.SelectedTemplate = t.Templates.First(x => x.Key == "Default");
            t.SelectedParentMenu = t.ParentMenuList.First(m => m.MenuId == "2");
            t.SelectedChildMenu = t.ChildMenuList.First(m => m.MenuId == "239");
            t.SelectedKey = "B";
            t.SelectedModifiers = new List<string> { "Ctrl", "Alt" };
            v.Get<Button>("btnAdd").PerformClick();
            // Both Add and Save ask for confirmation, each answered with btnYes.
            S.Do("click btnYes");
            v.Button("Save").PerformClick();
            S.Do("click btnYes");
            Assert.True(S.Until(() => Shell.MessageText() == ConfigManager.dMsgMaster["NNSL294"]));
            // sMenuKeys is one string of menuId:keys entries, so the new entry is found with
            // Contains.
            string strKeys = (string)S.SiteUser()["HotkeyTemplates"].AsArray().First(x => (string)x["sTemplateName"] == "Default")["sMenuKeys"];
            Assert.Contains("239:Ctrl+Alt+B", strKeys);
            // The Default template is written back with only its two start entries, joined by "$",
            // which are the bindings Job01 and Job16 expect.
            S.SiteUser()["HotkeyTemplates"] = new JsonArray(new JsonObject { ["sTemplateName"] = "Default", ["sMenuKeys"] = "201:Ctrl+M$204:Ctrl+O" });
            S.Dirty();
        }

        [Fact]
        public void Job09_SiteMap_ListsMenusOpensAClickedOneAndHighlightsOpenMenus()
        {
            S.Ready();
            // The site map opens from the header button and shows as a tab.
            S.Do("click btnSiteMap");
            SiteMap v = null;
            Assert.True(S.Until(() => (v = Tab<SiteMap>()) != null));
            IxtaVel.BL.SiteMap vm = Shell.Get<IxtaVel.BL.SiteMap>(v, "siteMapVm");
            // The view model lists every top-level menu in site order followed by one extra entry
            // with a null MenuId, the "Others" group.
            Assert.Equal(S.SiteMenus("0").Append(null), vm.AllMenus.Select(m => m.MenuId));
            Assert.Equal("Others", vm.AllMenus.Last().MenuHeader);
            // The Others group lists the site's NA menus except these six ids.
            Assert.Equal(S.SiteMenus("NA").Except(new[] { "1001", "1002", "1005", "1006", "1007", "1008" }), vm.AllMenus.Last().SubMenus.Select(m => m.MenuId));
            // Menu 201 is open from start, so its site map entry is marked open.
            Assert.True(vm.AllMenus[0].SubMenus.First(m => m.MenuId == "201").IsOpen);

            // Clicking the entry opens menu 239, and IsOpen follows it being opened and removed in
            // UIManager.
            v.Button("My Mailbox").PerformClick();
            Assert.True(S.Until(() => UIManager.GetUIEntity("239") != null));
            Assert.True(vm.AllMenus[1].SubMenus.First(m => m.MenuId == "239").IsOpen);
            UIManager.RemoveUIEntity(UIManager.GetUIEntity("239"));
            Assert.False(vm.AllMenus[1].SubMenus.First(m => m.MenuId == "239").IsOpen);
        }

        [Fact]
        public void Job10_MyMailbox_ShowsCategoriesAndUnreadCountAndASentMailLandsInTheInbox()
        {
            S.Ready();
            MenuManager.InvokeMenu("239", null, null);
            MyMailbox v = null;
            // The wait covers three categories loaded and the unread count filled in.
            Assert.True(S.Until(() => (v = Tab<MyMailbox>()) != null && v.Get<ComboBox>("cmbCategory").Items.Count == 3 && Text(v, "txtUnreadCount") != ""));
            // Unread mails are those whose bRead is the string "0".
            int iUnread = S.SiteUser()["Mails"].AsArray().Count(m => (string)m["bRead"] == "0");
            Assert.Equal("Unread: " + iUnread, Text(v, "txtUnreadCount"));

            v.Get<ComboBox>("cmbCategory").SelectedIndex = 2;
            // The content carries '|', '=' and '%', and the check below requires it to reach the
            // site exactly as typed.
            S.Do("type txtContent Please call me back|Subject=1 at 50%", "click Send");
            Assert.True(S.Until(() => Text(v, "txtStatus") == "Mail sent."));
            Assert.Contains(S.SiteUser()["Mails"].AsArray(), m => (string)m["sContent"] == "Please call me back|Subject=1 at 50%");
            // The inbox is reloaded until it has one row per mail on the site, the sent one
            // included.
            Assert.True(S.Until(() => v.Get<ItemsControl>("dgInbox").ItemsSource.Cast<object>().Count() == S.SiteUser()["Mails"].AsArray().Count));
        }

        [Fact]
        public void Job11_Logs_AdminPasswordOpensTheLoggerWithModulesApplyAndTodaysErrors()
        {
            S.Ready();
            MenuManager.InvokeMenu("222", null, null);
            Assert.True(S.Until(() => Tab<InfoLogContainer>() != null));
            // The admin password is "#ADMIN#" followed by today's date in yyyyMMdd form.
            S.Do("type txtNewPwd #ADMIN#" + DateTime.Now.ToString("yyyyMMdd"), "click OK");
            InfoLogger v = null;
            // The logger shows one control per entry of InfoLogModules, so the wait ends when all
            // are built.
            Assert.True(S.Until(() => (v = Shell.Find<InfoLogger>()) != null && v.Get<Panel>("stkControl").Children.Count == S.State.Data["InfoLogModules"].AsObject().Count));
            List<CheckBox> lstBoxes = v.Get<Panel>("stkControl").Children.OfType<CheckBox>().ToList();
            JsonObject objModules = S.State.Data["InfoLogModules"].AsObject();
            // The checked boxes, in order, must be exactly the modules whose value is "ON",
            // matched by box name.
            Assert.Equal(objModules.Where(m => (string)m.Value == "ON").Select(m => m.Key), lstBoxes.Where(c => c.IsChecked == true).Select(c => c.Name));
            // The first module that is not ON is checked and applied, after which LogManager
            // allows it.
            string strOff = objModules.First(m => (string)m.Value != "ON").Key;
            lstBoxes.First(c => c.Name == strOff).IsChecked = true;
            S.Do("click Apply");
            Assert.True(LogManager.AllowedModules[strOff]);

            // An error written now must show in the error log grid with the signed-in user DEMO.
            LogManager.WriteErrorLog("JobTests.cs", "Job11", "a logged failure");
            S.Do("click \"Error Log\"");
            Assert.Contains(((IEnumerable<ErrorLogParameter>)v.Get<ItemsControl>("dgLogData").ItemsSource), r => r.PageName == "JobTests.cs" && r.FunctionName == "Job11" && r.UserID == "DEMO");

            // A new logger reads the modules back as applied.
            MenuManager.InvokeMenu("222", new object[] { "again" }, null);
            S.Do("type txtNewPwd #ADMIN#" + DateTime.Now.ToString("yyyyMMdd"), "click OK");
            // The new logger is any InfoLogger other than v, and its box for the applied module
            // must start checked.
            Assert.True(S.Until(() => Shell.Find<InfoLogger>(x => x != v) is InfoLogger w && w.Get<Panel>("stkControl").Children.OfType<CheckBox>().Any(c => c.Name == strOff && c.IsChecked == true)));
        }

        [Fact]
        public void Job12_Workspaces_SaveAsLoadExportAndImport()
        {
            S.Ready(bFresh: true);
            // The name is typed as "desk1" and the active workspace becomes "DESK1".
            S.Do("click Workspace", "click menuItemSaveAs", "type tboxWorkSpaceName desk1", "click OK");
            Assert.True(S.Until(() => WSManager.ActiveWorkSpace == "DESK1"));
            Assert.Equal("DESK1 has been saved", Shell.MessageText());
            S.CloseWindows();

            MenuManager.InvokeMenu("240", null, null);
            // Opening menu 240 marks the workspace as changed, and Save clears the mark.
            Assert.True(WSManager.HasWorkSpaceChanged());
            S.Do("click Workspace", "click menuItemSave");
            Assert.False(WSManager.HasWorkSpaceChanged());
            S.CloseWindows();

            // A GUID in "N" format gives a temp file name no other run shares, ending in
            // .IxtaVel.xml.
            string strFile = Path.Combine(Path.GetTempPath(), "ixtavel-" + Guid.NewGuid().ToString("N") + ".IxtaVel.xml");
            // The file step comes before the clicks that ask for a file; the export lists the open
            // menu 240.
            S.Do("file " + strFile, "click Workspace", "click menuItemExport");
            Assert.Contains("<MenuId>240</MenuId>", File.ReadAllText(strFile));

            S.Do("click Workspace", "click menuItemLoad");
            ManageWorkSpace m = Shell.Windows<ManageWorkSpace>().Single();
            // The load dialog offers exactly the saved DESK1 and SystemDefault, sorted here since
            // the dialog order is not checked.
            Assert.Equal(new[] { "DESK1", "SystemDefault" }, m.ItemsSource.Select(x => x.FileName).OrderBy(x => x));
            m.Get<ListBox>("listboxSavedWorkSpaces").SelectedItem = m.ItemsSource.First(x => x.FileName == "SystemDefault");
            S.Do("click OK");
            // Loading SystemDefault reopens menu 201 and closes menu 240.
            Assert.True(S.Until(() => WSManager.ActiveWorkSpace == "SystemDefault" && UIManager.UIEntityList.Any(a => a.MenuId == "201") && UIManager.GetUIEntity("240") == null));

            S.Do("file " + strFile, "click Workspace", "click menuItemImport");
            // Importing the exported file brings menu 240 back.
            Assert.True(S.Until(() => UIManager.GetUIEntity("240") != null));
            // The same file is overwritten with text that is not a workspace, and the import
            // reports an invalid format.
            File.WriteAllText(strFile, "not a workspace");
            string strOut = S.Do("file " + strFile, "click Workspace", "click menuItemImport");
            Assert.Contains("The file you tried to import is of invalid format.", strOut);
            File.Delete(strFile);
            S.Dirty();
        }

        [Fact]
        public void Job13_Logout_ConfirmedLogoutSignsOutAndShowsTheLogoutPage()
        {
            S.Ready(bFresh: true);
            // The session token is read before logout so the site's session list can be checked
            // for it afterwards.
            string strToken = User.OCToken;
            string strOut = S.Do("click btnLogout");
            Assert.NotNull(Shell.MessageText());
            // Answers whichever dialog the logout raised, btnYes when a confirm button exists and
            // btnOK otherwise, keeping its output too.
            strOut += S.Do("click " + (Shell.Find<Button>(b => b.Name == "btnYes") != null ? "btnYes" : "btnOK"));
            Assert.True(S.Until(() => Shell.Find<Logout>() != null));
            Logout v = Shell.Find<Logout>();
            Assert.Equal((string)S.State.Data["Logout"]["ProductName"], Text(v, "txtProductName"));
            Assert.Equal(Visibility.Visible, v.Get<Grid>("grdLogOutMessage").Visibility);
            Assert.Equal(Visibility.Visible, v.Get<HyperlinkButton>("hyperLink").Visibility);
            // The output of both steps must contain these two names.
            Assert.Contains("CloseAllAlliedMenus", strOut);
            Assert.Contains("RunningFlag", strOut);
            Assert.True(S.Until(() => !S.State.Sessions.ContainsKey(strToken)));
            S.Dirty();
        }

        [Fact]
        public void Job14_SessionExpiry_ACode109AnswerShowsTheSessionExpiredPage()
        {
            S.Ready(bFresh: true);
            // With every site session removed, the next request is answered with code 109.
            S.State.Sessions.Clear();
            MenuManager.InvokeMenu("239", null, null);
            Assert.True(S.Until(() => Shell.Find<SessionExpire>() != null));
            // The main page is gone and the expired page shows the product name from the site's
            // logout data.
            Assert.Null(Shell.Find<MainPage>());
            Assert.Equal((string)S.State.Data["Logout"]["ProductName"], Text(Shell.Find<SessionExpire>(), "txtProductName"));
            S.Dirty();
        }

        [Fact]
        public void Job15_DocumentNavigator_HotkeyShowsOpenDocumentsCtrlDownMovesReleasingCtrlActivates()
        {
            S.Ready();
            IxtaVelMain objMain = Shell.Find<IxtaVelMain>();
            // Operation 107 shows the navigator with the first icon selected.
            IxtaVelServiceManager.InvokeOperation("107", null);
            Assert.Equal(Visibility.Visible, objMain.Get<Grid>("grdDocumentNavigator").Visibility);
            Microsoft.Expression.Controls.PathListBox objList = objMain.Get<Microsoft.Expression.Controls.PathListBox>("pathListBox");
            List<object> lstIcons = objList.ItemsSource.Cast<object>().ToList();
            // At least two documents must be open so that Ctrl+Down can move to index 1.
            Assert.True(lstIcons.Count >= 2);
            Assert.Equal(0, objList.SelectedIndex);

            S.Do("key Ctrl+Down");
            Assert.Equal(1, objList.SelectedIndex);
            // Releasing Ctrl hides the navigator and focuses the entity whose menu id is in the
            // Tag of the chosen icon's text, read through UIManager's private objFocusedEntity.
            S.Do("keyup Ctrl");
            Assert.Equal(Visibility.Collapsed, objMain.Get<Grid>("grdDocumentNavigator").Visibility);
            UIEntity objEntity = UIManager.GetUIEntity((string)((DocumentIcon)lstIcons[1]).IconText.Tag);
            Assert.Same(objEntity, Shell.Get<UIEntity>(typeof(UIManager), "objFocusedEntity"));
        }

        [Fact]
        public void Job16_Hotkeys_SystemKeyRunsItsActionAndTemplateKeyOpensItsMenu()
        {
            S.Ready();
            List<string> lstOpened = new List<string>();
            // The handler is removed in finally so later tests do not keep adding to it.
            MenuManager.MenuOpenedHandler fnOpened = id => lstOpened.Add(id);
            MenuManager.MenuOpened += fnOpened;
            try
            {
                // Menu 204 is closed first, so only Ctrl+O can make it appear again.
                UIEntity objOrderBook = UIManager.GetUIEntity("204");
                if (objOrderBook != null) UIManager.RemoveUIEntity(objOrderBook);
                S.Do("key Ctrl+O", "keyup Ctrl");
                Assert.True(S.Until(() => UIManager.GetUIEntity("204") != null));

                // Ctrl+Shift+N is a system key and shows the document navigator.
                S.Do("key Ctrl+Shift+N");
                Assert.True(S.Until(() => Shell.Find<IxtaVelMain>().Get<Grid>("grdDocumentNavigator").Visibility == Visibility.Visible));
            }
            finally
            {
                // Held modifiers are released in finally so a failing assertion does not leave
                // them down for later tests.
                S.Do("keyup Shift", "keyup Ctrl");
                MenuManager.MenuOpened -= fnOpened;
                S.Dirty();
            }
        }

        [Fact]
        public void Job17_FooterLinks_SignedInLinksGoToThePageScriptAndTheRssAddressIsKept()
        {
            S.Ready();
            FooterLinks v = Shell.Find<FooterLinks>();
            List<HyperlinkButton> lstLinks = v.Get<Panel>("stkpnlFooterLinks").Children.OfType<HyperlinkButton>().ToList();
            // A signed-in footer shows exactly these two links in this order.
            Assert.Equal(new[] { "Disclaimer", "Help & Support" }, lstLinks.Select(l => (string)l.Content));
            // The RSS address is kept in isolated storage settings under "RSSUrl".
            Assert.Equal("http://www.example.com/rss.xml", System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["RSSUrl"]);

            // The support link writes a call naming InvokeFooterMenusWithParams, the page and
            // HelpSupport.
            string strOut = S.Capture(() => lstLinks[1].PerformClick());
            Assert.Contains("InvokeFooterMenusWithParams", strOut);
            Assert.Contains("support.html", strOut);
            Assert.Contains("HelpSupport", strOut);
        }

        [Fact]
        public void Job18_HeaderButtons_RefreshByAppModeChatAndRssGoToThePage()
        {
            S.Ready();
            HeaderUC objHeader = Shell.Find<HeaderUC>();
            // Refresh is hidden until AppMode 1 arrives through the messenger, and AppMode 5 hides
            // it again.
            Assert.Equal(Visibility.Collapsed, objHeader.Get<Button>("btnRefresh").Visibility);
            Messenger.Default.Send(new AppInfoResponse { AppMode = 1 });
            Assert.Equal(Visibility.Visible, objHeader.Get<Button>("btnRefresh").Visibility);
            objHeader.Get<Button>("btnRefresh").PerformClick();
            // The refresh click leaves operation 101 recorded in the trading service manager.
            Assert.Equal("101", Convert.ToString(Shell.Trading("LastOperationId")));
            // A header unloaded and loaded again keeps its buttons working.
            Panel objParent = (Panel)VisualTreeHelper.GetParent(objHeader);
            // The header is removed and added back, with pumping after each step, to check its
            // handlers still work after an unload and reload.
            objParent.Children.Remove(objHeader);
            S.Pump(50);
            objParent.Children.Add(objHeader);
            S.Pump(50);
            // LastOperationId is reset to null by reflection, so the next assertion can only pass
            // if the reloaded header's click sets it again.
            AppDomain.CurrentDomain.GetAssemblies().Last(a => a.GetName().Name == "IxtaVel.Trading").GetType("IxtaVel.Trading.TradingServiceManager").GetField("LastOperationId").SetValue(null, null);
            objHeader.Get<Button>("btnRefresh").PerformClick();
            Assert.Equal("101", Convert.ToString(Shell.Trading("LastOperationId")));
            Messenger.Default.Send(new AppInfoResponse { AppMode = 5 });
            Assert.Equal(Visibility.Collapsed, objHeader.Get<Button>("btnRefresh").Visibility);

            string strChat = S.Capture(() => objHeader.Get<Button>("btnChat").PerformClick());
            // The chat link carries menu 2000, the user and the group.
            Assert.Contains("IxtaVelAllied.aspx?MenuId=2000&UserID=DEMO&GroupId=G1", strChat);
            string strRss = S.Capture(() => objHeader.Get<Button>("btnRSS").PerformClick());
            Assert.Contains("http://www.example.com/rss.xml", strRss);
        }

        [Fact]
        public void Job19_StockTicker_FooterToggleAddsItBelowTheMenuRemovesItAndUnchecksTheToggle()
        {
            S.Ready();
            Grid objRoot = Shell.Find<IxtaVelMain>().Get<Grid>("LayoutRoot");
            // The ticker is looked up by full type name each time the function runs, so it tells
            // whether the ticker is present right now.
            Func<UIElement> fnTicker = () => objRoot.Children.FirstOrDefault(c => c.GetType().FullName == "IxtaVel.Trading.StockTickerControl");
            ToggleButton objToggle = Shell.Find<ToggleButton>(t => t.Name == "tglStockTicker");
            S.Do("click tglStockTicker");
            Assert.NotNull(fnTicker());
            Assert.True(objToggle.IsChecked == true);
            // The ticker sits in row 3 of LayoutRoot, and invoking the "Stock Ticker" menu removes
            // it and unchecks the toggle.
            Assert.Equal(3, Grid.GetRow((FrameworkElement)fnTicker()));
            MenuManager.InvokeMenu("Stock Ticker", null, null);
            Assert.Null(fnTicker());
            Assert.False(objToggle.IsChecked == true);
        }

        [Fact]
        public void Job20_Clock_StartsFromTheServerTimeAndTicksEachSecond()
        {
            S.Ready();
            AnalogClock objClock = Shell.Find<AnalogClock>();
            // The clock shows the current year.
            Assert.Equal(DateTime.Now.Year.ToString(), Text(objClock, "txtYear"));
            string strFirst = Text(objClock, "txtFrstSec") + Text(objClock, "txtLstSec");
            // The two second digits must change within the wait, which shows the clock ticking.
            Assert.True(S.Until(() => Text(objClock, "txtFrstSec") + Text(objClock, "txtLstSec") != strFirst, 2500));

            // A server a day ahead keeps its date on each tick (called here, as clocks of earlier shells tick too).
            DateTime dtServer = DateTime.Now.AddDays(1);
            // The server date is set one day ahead, then SetClock and one tick run by reflection.
            User.OdinMgrDate = dtServer;
            Shell.Call(objClock, "SetClock");
            Shell.Call(objClock, "timer_Tick", null, EventArgs.Empty);
            // After the tick, User.OdinMgrDate still carries the server's date.
            Assert.Equal(dtServer.Date, User.OdinMgrDate.Date);
            S.Dirty();
        }

        [Fact]
        public void Job21_PublicControls_ContextMenuTellsTheSideAndTheClientLogoOpensTheBrokerSite()
        {
            S.Ready();
            // A context menu built directly reports the clicked side in a message, which
            // CloseWindows then dismisses.
            IxtaVel.ContextMenu objMenu = new IxtaVel.ContextMenu();
            objMenu.Items.OfType<C1MenuItem>().First(i => (string)i.Header == "Buy").PerformClick();
            Assert.Equal("Item clicked - Buy", Shell.MessageText());
            S.CloseWindows();

            ClientLogoInner objLogo = new ClientLogoInner();
            // The logo button's output contains the broker URL held by User.
            string strOut = S.Capture(() => objLogo.Get<Button>("button").PerformClick());
            Assert.Contains(User.BrokerUrl, strOut);
        }
    }

    /// <summary>
    /// Extension methods used by the tests: Get reads a named element through Shell.Get, and Button
    /// searches the elements below a view for a Button whose Content is exactly the given string;
    /// one with non-string content never matches, and First throws when nothing does.
    /// </summary>
    static class ViewExtensions
    {
        /// <summary>A named element of a view (the generated field).</summary>
        public static T Get<T>(this object objView, string strName) => Shell.Get<T>(objView, strName);

        /// <summary>A button of a view by its text.</summary>
        public static Button Button(this DependencyObject objView, string strText) => Shell.Below(objView).OfType<Button>().First(b => b.Content as string == strText);
    }
}
