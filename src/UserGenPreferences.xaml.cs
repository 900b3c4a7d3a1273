/*
 * Lets the user edit general preferences through a GeneralPreferences object that is built from
 * UserPreference.General and bound as DataContext. UserPreference.General is replaced only after a
 * save succeeds. On load, the code caps two numeric inputs, subscribes to the save event and
 * selects the saved default periodicity in the combo box. A successful or failed save shows a
 * message box and then returns focus, and unloading removes the event handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using C1.Silverlight;
using IxtaVel.Common;

namespace IxtaVel
{
	public partial class UserGenPreferences : UserControl
	{
        GeneralPreferences objGen;
		public UserGenPreferences()
		{
			// Required to initialize variables
			InitializeComponent();
            objGen = new GeneralPreferences(UserPreference.General);
            DataContext = objGen;

            // Loaded can fire again if the control re-enters the tree; each Unloaded removes what
            // the matching Loaded added, so handlers do not pile up.
            this.Loaded += new RoutedEventHandler(UserGenPreferences_Loaded);
            this.Unloaded += new RoutedEventHandler(UserGenPreferences_Unloaded);
		}


        void objGen_evtRestoreUserGenPreferences()
        {
        }

        void UserGenPreferences_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing with a new delegate instance works because delegates compare equal by
            // target and method.
            objGen.evtSavedGeneralPreferences -= new GeneralPreferences.SavedGeneralPreferences(objGen_evtSavedGeneralPreferences);
            objGen.evtRestoreUserGenPreferences -= new GeneralPreferences.RestoreUserGenPreferences(objGen_evtRestoreUserGenPreferences);
        }

        void UserGenPreferences_Loaded(object sender, RoutedEventArgs e)
        {
            bnDividend.Maximum = 99.99;
            bnInterestRate.Maximum = 99.99;

            if (objGen != null)
            {
                objGen.evtSavedGeneralPreferences += new GeneralPreferences.SavedGeneralPreferences(objGen_evtSavedGeneralPreferences);
                
                // The list is walked as key-value pairs, so the position is counted by hand; if
                // the match is the third pair, nIndex is 2. If no key matches, SelectedIndex stays
                // unchanged.
                int nIndex = -1;
                foreach (KeyValuePair<long, string> kvp in objGen.DefaultPeriodicityList)
                {
                    nIndex++;
                    if (kvp.Key == objGen.DefaultPeriodicityExpiryId)
                    {
                        cmbDefaultPeriodicity.SelectedIndex = nIndex;
                        break;
                    }
                }
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The outcome arrives through evtSavedGeneralPreferences. If an exception is
                // thrown, the catch calls the same handler with false, so the user sees the
                // failure message.
                objGen.SaveUserGeneralPreferences();
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("UserGeneralPreferences.xaml.cs", "btnSave_Click", ex);
                objGen_evtSavedGeneralPreferences(false);
            }
        }
        void objGen_evtSavedGeneralPreferences(bool bIsSuccess)
        {
            if (bIsSuccess)
            {
                // Only on success is the global preference replaced, by a new object built from
                // the edited one.
                UserPreference.General = new GeneralPreferences(objGen);
                FTSLMessageBox.Show(ConfigManager.dMsgMaster["NNSL221"], ConfigManager.dMsgMaster["NNSL243"], HandleClose);
            }
            else
                FTSLMessageBox.Show(ConfigManager.dMsgMaster["NNSL222"], ConfigManager.dMsgMaster["NNSL243"], HandleClose);
        }
        /// <summary>
        /// Both outcome message boxes close through here, which returns focus to the application.
        /// </summary>
        private void HandleClose(MessageBoxResult objRes)
        {
            UIManager.SetFocus();        
        }

        private void btnRestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            // Detached first, so repeated clicks keep one handler for Unloaded to remove.
            objGen.evtRestoreUserGenPreferences -= new GeneralPreferences.RestoreUserGenPreferences(objGen_evtRestoreUserGenPreferences);
            objGen.evtRestoreUserGenPreferences += new GeneralPreferences.RestoreUserGenPreferences(objGen_evtRestoreUserGenPreferences);
            try
            {
                // BeginInvoke queues the restore to run after this handler returns, so exceptions
                // thrown by the restore itself are not caught by this try.
                this.Dispatcher.BeginInvoke(objGen.RestoreUserGeneralPreferences);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("UserGeneralPreferences.xaml.cs", "btnRestoreDefaults_Click", ex);
            }
        }

       
    }
}
