/*
 * The page shown after logout. It loads the logo and banner from the app's ClientBin folder, fills
 * four labels and shows the message grid only when contact info is "ON" and all four labels have
 * text. Contact lists and the product name arrive through setters. In the browser it clears the
 * host page's RunningFlag field and shows a link back to the application. It submits the host
 * page's document when the user's auth code is "10051".
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using IxtaVel.Common;


namespace IxtaVel
{
    public partial class Logout : UserControl
    {
        /// <summary>
        /// Write-only setters that bind straight to items controls. An object initializer sets them
        /// after the constructor has finished.
        /// </summary>
        public List<IntroductionTextBoxObject> FeedbackPhone { set { itemsCntrlPhone.ItemsSource = value; } }
        public List<ContactHyperlinkObject> FeedbackEmail { set { itemsCntrlEmail.ItemsSource = value; } }
        public List<ContactHyperlinkObject> WebSite { set { itemsCntrlWebsite.ItemsSource = value; } }
        /// <summary>
        /// A null value is ignored. A non-null value overwrites the product text that the
        /// constructor already set from ConfigManager.PRODUCT_NAME.
        /// </summary>
        public IntroductionTextBoxObject ProductName { set { if (value != null) txtProductName.Text = value.Text; } }
        public Logout()
        {

            // Required to initialize variables
            InitializeComponent();
            
            string strClientLogoPath = Application.Current.Host.Source.AbsoluteUri;
            // Keeps everything before "/ClientBin" in the XAP URL. If that segment is missing,
            // IndexOf returns -1 and Substring throws, with no catch in this constructor.
            strClientLogoPath = strClientLogoPath.Substring(0, strClientLogoPath.IndexOf("/ClientBin"));
            imagelogo.Source = new BitmapImage(new Uri(strClientLogoPath + "/ClientBin/images/Client_logo.png", UriKind.Absolute));
            clientBanner.Source = new BitmapImage(new Uri(strClientLogoPath + "/ClientBin/images/" + User.ClientBanner, UriKind.Absolute));

            lblLogOut1.Text = LogoutTextBoxObject.LogOutLabel1;
            lblLogOut2.Text = LogoutTextBoxObject.LogOutLabel2;
            lblLogOut3.Text = LogoutTextBoxObject.LogOutLabel3;
            lblLogOut4.Text = LogoutTextBoxObject.LogOutLabel4;
            if (!string.IsNullOrEmpty(ConfigManager.MAIN_PAGE_TITLE_SILVERLIGHT))
                prdBrandNameWithVers.Text = ConfigManager.MAIN_PAGE_TITLE_SILVERLIGHT;
            // All four labels must be non-empty; a single empty label hides the whole message
            // grid.
            if (ConfigManager.CONTACTINFO_LOGOUT == "ON"
                && (!string.IsNullOrEmpty(LogoutTextBoxObject.LogOutLabel1))
                 && (!string.IsNullOrEmpty(LogoutTextBoxObject.LogOutLabel2))
                 && (!string.IsNullOrEmpty(LogoutTextBoxObject.LogOutLabel3))
                 && (!string.IsNullOrEmpty(LogoutTextBoxObject.LogOutLabel4)))
            {
                grdLogOutMessage.Visibility = Visibility.Visible;
            }
            else
            {
                grdLogOutMessage.Visibility = Visibility.Collapsed;
            }

            if (!Application.Current.IsRunningOutOfBrowser)
            {
                // The HTML bridge exists only in the browser. The page must contain an element
                // with id "RunningFlag", whose value is set to "0".
                HtmlDocument htmlDoc = HtmlPage.Document;
                HtmlElement RunningFlag = htmlDoc.GetElementById("RunningFlag");
                RunningFlag.SetAttribute("value", "0");
            }
            if (!Application.Current.IsRunningOutOfBrowser)
            {
                hyperLink.Click += new RoutedEventHandler(hyperLink_Click);
                hyperLink.Visibility = Visibility.Visible;
                
                if (ConfigManager.PRODUCT_NAME_IMAGE != null)
                    imgProductName.Source = ConfigManager.PRODUCT_NAME_IMAGE;
                else
                {
                    txtProductName.Visibility = Visibility.Visible;
                    // Removes every "|", so "A|B" is shown as "AB".
                    if (ConfigManager.PRODUCT_NAME.Contains("|"))
                        txtProductName.Text = ConfigManager.PRODUCT_NAME.Replace("|", "");
                    else
                        txtProductName.Text = ConfigManager.PRODUCT_NAME;
                }
            }
            else
            {
                hyperLink.Visibility = Visibility.Collapsed;
            }
            if (User.AuthCode == "10051")
                HtmlPage.Document.Submit();
        }

        private void lnkFeedbackEmail_Click(object sender, RoutedEventArgs e)
        {
            HyperlinkButton link = sender as HyperlinkButton;
            // The link's Tag holds the address, which becomes a mailto link with the subject set
            // to Feedback.
            HtmlPage.Window.Navigate(new Uri("mailto:" + link.Tag.ToString() + "?Subject=Feedback"));
        }

        void hyperLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string StrURL = CommonMethods.GetIxtaVelUrl();
                // Sets window.location through script, so the current page is replaced instead of
                // a new window opening.
                HtmlPage.Window.Eval(string.Format("window.location.href='{0}';", StrURL));
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Logout.cs", "hyperLink_Click", ex);
            }

        }

        private void Website_Click(object sender, RoutedEventArgs e)
        {
            HyperlinkButton link = sender as HyperlinkButton;
            // The Tag must hold an absolute URI string, or the Uri constructor throws; the page
            // opens in a new window.
            HtmlPage.Window.Navigate(new Uri(link.Tag.ToString()), "_blank");
        }
    }
}
