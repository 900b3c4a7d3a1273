/*
 * Shows a small client logo in a header control, loading it from an images folder beside the
 * application package's ClientBin directory. Errors in construction or in loading the logo are
 * written to the error log rather than thrown, so the header still appears without a logo.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using IxtaVel.Common;

namespace IxtaVel
{
	public partial class HeaderMini : UserControl
	{
        public IxtaVelMain MainPage { get; set; }

        /// <summary>
        /// The logo is bound right after InitializeComponent, because imgClientMiniLogo only exists
        /// once the XAML has been loaded.
        /// </summary>
        public HeaderMini()
        {
            try
            {
                InitializeComponent();
                BindLogoIfExists();
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Header.cs", "Header", ex);
            }
        }

        private void BindLogoIfExists()
        {
            try
            {
                string sXapPath = Application.Current.Host.Source.AbsoluteUri;
                int iClientBinIndex = sXapPath.IndexOf("/ClientBin");
                sXapPath = sXapPath.Substring(0, iClientBinIndex);

                var sImagePath = sXapPath + "/ClientBin/images/miniclientlogo.png";
                imgClientMiniLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(sImagePath, UriKind.RelativeOrAbsolute));
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Header.cs", "BindLogoIfExists", ex);
            }
        }

	}
}
