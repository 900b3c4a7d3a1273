/*
 * Lists five preference pages and hosts the chosen one in grdContent, replacing it whenever the
 * selection changes. The General page is built locally; the other four are loaded from the
 * IxtaVel.Trading package through ProductXAPLoader.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using IxtaVel.Common;

namespace IxtaVel
{
    public partial class UserPreferences : FTUserControl
    {

        public UserPreferences()
        {
            InitializeComponent();
            GetSettingsList();
        }
        
        private void GetSettingsList()
        {
            List<string> lstSettingNames= new List<string>();
            lstSettingNames.Add("General");
            lstSettingNames.Add("Market Watch");
            lstSettingNames.Add("Order");
            lstSettingNames.Add("Pivot Point Parameter");
            lstSettingNames.Add("Options/Derivative Chain");
            lstSettings.ItemsSource = lstSettingNames;
            // Selecting index 0 raises SelectionChanged, so the General page appears when the
            // control opens.
            lstSettings.SelectedIndex = 0;
        }
        private void lstSettings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetPreferencesControl();
        }
        
        private void SetPreferencesControl()
        {
            // The names compared below must match those added in GetSettingsList exactly; a name
            // matching none leaves grdContent empty.
            string strPrefName=Convert.ToString(lstSettings.SelectedItem);
            // Each call removes child 0 before adding one, so the grid keeps a single page.
            if (grdContent.Children.Count > 0)
            {
                grdContent.Children.RemoveAt(0);
            }
            if (strPrefName == "General")
            {
                grdContent.Children.Add(new UserGenPreferences());
            }
            else if (strPrefName == "Market Watch")
            {
                // Each Trading page is requested with the same first argument "1" and the
                // control's type name.
                grdContent.Children.Add(ProductXAPLoader.LoadControl("1", "IxtaVel.Trading", "UserMWPreferences"));
            }
            else if (strPrefName == "Order")
            {
                grdContent.Children.Add(ProductXAPLoader.LoadControl("1", "IxtaVel.Trading", "UserOrderPreferences"));
            }
            else if (strPrefName == "Pivot Point Parameter")
            {
                grdContent.Children.Add(ProductXAPLoader.LoadControl("1", "IxtaVel.Trading", "UserPivotPointPreferences"));
            }
            else if (strPrefName == "Options/Derivative Chain")
            {
                grdContent.Children.Add(ProductXAPLoader.LoadControl("1", "IxtaVel.Trading", "UserOptionsChainPreferences"));
            }
        }         
    }
}
