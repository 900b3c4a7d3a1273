using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using IxtaVel.Common;
using System.Windows.Browser;

namespace IxtaVel
{
    public partial class ClientLogoInner : UserControl
    {
        public ClientLogoInner()
        {
            try
            {
                InitializeComponent();

                string strClientLogoPath = Application.Current.Host.Source.AbsoluteUri;
                // The logo URL is rebuilt from the XAP location by cutting at "/ClientBin"; if the
                // XAP is hosted elsewhere IndexOf returns -1, Substring throws and the catch logs
                // it, leaving the control without logo, data context or click handler.
                strClientLogoPath = strClientLogoPath.Substring(0, strClientLogoPath.IndexOf("/ClientBin"));
                ImageClientLogo.Source = new BitmapImage(new Uri(strClientLogoPath + "/ClientBin/images/Client_logo.png", UriKind.Absolute));
                this.DataContext = User.HeaderData;
                button.Click += new RoutedEventHandler(button_Click);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("ClientLogoInner.cs", "ClientLogoInner", ex);
            }
        }
        private void button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the broker site in a new browser window; an empty or relative BrokerUrl
                // makes the Uri constructor throw, which is swallowed.
                HtmlPage.Window.Navigate(new Uri(User.BrokerUrl), "_blank");
            }
            catch (Exception ex)
            {

            }
        }

    }
}
