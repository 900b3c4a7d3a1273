using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using IxtaVel.Common;

namespace IxtaVel
{
    /// <summary>
    /// Logo User Control: Shows the watermark image.
    /// </summary>
    public partial class LogoClient : UserControl
    {

        public LogoClient()
        {
            InitializeComponent();

            //This Usercontrol will work standalone. So, part of Header user control is made as in here.
            
            string strImageUri = Application.Current.Host.Source.AbsoluteUri;
            // Throws if the host address has no "/ClientBin" segment, because IndexOf then returns
            // -1 and Substring rejects a negative length.
            strImageUri = strImageUri.Substring(0, strImageUri.IndexOf("/ClientBin"));
            // Builds the watermark address from the site root so the control works without the
            // header.
            logoimage.Source = new BitmapImage(new Uri(strImageUri + "/ClientBin/images/Watermark.png", UriKind.Absolute));

        }
    }
}
