using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using IxtaVel.Common;

namespace IxtaVel
{
    /// <summary>
    /// Header User Control: Shows IxtaVel header, Product Header... etc.,
    /// </summary>
    public partial class Header : UserControl
    {

        public Header()
        {
            try
            {
                InitializeComponent();

                // Runs before the clock visibility is set, so an exception here leaves grdClock in
                // its XAML state.
                LoadProductHeader();

                if (UserPreference.General.ShowClock)
                {
                    grdClock.Visibility = Visibility.Visible;
                }
                else
                    grdClock.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                // Every constructor failure is logged and swallowed, so a header may show partly
                // built.
                LogManager.WriteErrorLog("Header.cs", "Header", ex);
            }
        }

        /// <summary>
        /// Method to load Product Header control 
        /// </summary>
        private void LoadProductHeader()
        {
            //Load all allowed Product header on top
            if (User.IsProductAllowed("1"))
                ProductHeader.Children.Add(ProductXAPLoader.LoadControl("1", "IxtaVel.Trading", "Header"));
        }
    }
}
