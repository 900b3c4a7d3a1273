/*
 * Shows the session-expired screen and tears down the running session's UI when it is constructed.
 * The constructor flags the logout and closes the console lock and every open popup. In the
 * browser it also calls a page script to close allied menus and sets the page's RunningFlag
 * element to "0". It then fills the title and product name from configuration. A link back to the
 * start URL is offered only in the browser, and SSO sessions with expiry code 109 may be sent
 * straight to the start URL with encoded credentials; the write-only properties bind contact lists
 * supplied by the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using IxtaVel.Common;
using System.Windows.Browser;
using System.Collections.Generic;
using System.Windows.Media;

namespace IxtaVel
{
    public partial class SessionExpire : UserControl
    {
        public List<IntroductionTextBoxObject> FeedbackPhone
        {
            set { itemsCntrlPhone.ItemsSource = value; }
        }

        public List<ContactHyperlinkObject> FeedbackEmail
        {
            set { itemsCntrlEmail.ItemsSource = value; }
        }

        public List<ContactHyperlinkObject> WebSite
        {
            set { itemsCntrlWebsite.ItemsSource = value; }
        }

        public IntroductionTextBoxObject ProductName
        {
            set
            {
                // A null value keeps the name the constructor took from configuration; a non-null
                // value replaces it, so it only takes effect when assigned after construction.
                if (value != null)
                this.txtProductName.Text = value.Text;
            }
        }

        public SessionExpire()
        {
            InitializeComponent();
            WorkItemManager.IsUserLoggingOut = true;
            ConsoleAutoLockHelper.CloseConsoleLock();
            CloseOpenPopups();
            
            if (!Application.Current.IsRunningOutOfBrowser)
            {
                HtmlPage.Window.Invoke("CloseAllAlliedMenus");
                HtmlDocument doc = HtmlPage.Document;
                var RunningFlag = doc.GetElementById("RunningFlag");
                RunningFlag.SetAttribute("value", "0");
            }

            if (!string.IsNullOrEmpty(ConfigManager.MAIN_PAGE_TITLE_SILVERLIGHT))
                prdBrandNameWithVers.Text = ConfigManager.MAIN_PAGE_TITLE_SILVERLIGHT;

            // Pipe characters are removed from the product name, for example "IxtaVel|Trader"
            // becomes "IxtaVelTrader".
            if (ConfigManager.PRODUCT_NAME.Contains("|"))
            {
                txtProductName.Text = ConfigManager.PRODUCT_NAME.Replace("|", "");
            }
            else
            {
                txtProductName.Text = ConfigManager.PRODUCT_NAME;
            }

            if (!Application.Current.IsRunningOutOfBrowser)
            {
                hyperLink.Click += new System.Windows.RoutedEventHandler(hyperLink_Click);
                hyperLink.Visibility = Visibility.Visible;
            }
            else
            {
                hyperLink.Visibility = Visibility.Collapsed;
            }

            // A redirect needs an SSO user whose session ended with code 109, and also either a
            // login by SSO token or the configuration flag; otherwise the expired screen stays.
            if (User.SSOEnabled && User.SessionExpiryCode == 109)
            {
                bool ShowSSOLogin = User.IsLoginBySSOToken || ConfigManager.SSO_NORMAL_LOGIN_SHOW2FA_ONSESSIONEXPIRE;
                if (ShowSSOLogin)
                {
                    // User id and token are each Base64 encoded before going into the query
                    // string, giving uId=<encoded id>&tkn=<encoded token>.
                    string urlParams = "uId=" + CommonMethods.EncodeToBase64(User.UserId) + "&tkn=" + CommonMethods.EncodeToBase64(User.OCToken);
                    string nnSLRedirectUrl = CommonMethods.GetIxtaVelUrl();
                    HtmlPage.Window.Eval(string.Format("window.location.href='{0}';", nnSLRedirectUrl + "?" + urlParams));
                }
            }
        }

        private void CloseOpenPopups()
        {
            var popups = VisualTreeHelper.GetOpenPopups();
            // Every popup open at this moment is closed so none stays above the expired screen.
            foreach (Popup popup in popups)
            {
                popup.IsOpen = false;
            }
            popups = null;
        }

        private void EnumChildWindows()
        {
        }

        void lnkFeedbackEmail_Click(object sender, RoutedEventArgs e)
        {
            HyperlinkButton link = sender as HyperlinkButton;
            // The button's Tag holds the mail address; the message opens with the fixed subject
            // Feedback.
            HtmlPage.Window.Navigate(new Uri("mailto:" + link.Tag.ToString() + "?Subject=Feedback"));
        }

        void hyperLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string nnSLRedirectUrl = CommonMethods.GetIxtaVelUrl();
                HtmlPage.Window.Eval(String.Format("window.location.href='{0}';", nnSLRedirectUrl));
            }
            catch (Exception)
            {
                // If building the URL or running the script fails, the click does nothing.
                return;
            }
        }
        void Website_Click(object sender, RoutedEventArgs e)
        {
            HyperlinkButton link = sender as HyperlinkButton;
            HtmlPage.Window.Navigate(new Uri(link.Tag.ToString()), "_blank"); //String refers to the window open. _blank will result in a new window.
        }
    }
}
