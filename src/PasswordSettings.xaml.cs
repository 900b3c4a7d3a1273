/*
 * A user control for setting a password and secret question, with a UserSettings object as its
 * data context. The constructor subscribes to three UserSettings events; loading the control asks
 * for the secret questions and checks the current settings. The events come back to fill the
 * question list, show or hide a status message, and reset the form after a request. Submit
 * validates first and saves only when UserSettings reports no errors. Cancel and a finished
 * request both put the question list back to its first item and clear the entered details.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using C1.Silverlight;
using IxtaVel.Common;
using IxtaVel.Common.LanteTorWCF;
namespace IxtaVel
{
    /// <summary>
    /// Password Settings lets users set their password and secret question.
    /// </summary>
    public partial class PasswordSettings : FTUserControl
    {
        #region Private Variables

        /// <summary>
        /// The only UserSettings instance; the bindings, the event handlers and the buttons all use
        /// this object.
        /// </summary>
        private UserSettings objUserSettings;
        private ValidationWindow vwValidationWindow;

        #endregion 

        public PasswordSettings()
        {
            try
            {
                InitializeComponent();

                objUserSettings = new UserSettings();
                this.DataContext = objUserSettings;

                // The validation popup is 450 by 200, is placed inside LayoutRoot and shows the
                // NNSL135 message.
                vwValidationWindow = new ValidationWindow(LayoutRoot, 450d, 200d, ConfigManager.dMsgMaster["NNSL135"]);

                objUserSettings.evtSecretQuestionsLoaded += new UserSettings.SecretQuestionsLoaded(objUserSettings_evtSecretQuestionsLoaded);
                objUserSettings.evtRequestSent += new UserSettings.RequestSent(objUserSettings_evtRequestSent);
                objUserSettings.evtValidatePwdSettings += new UserSettings.ValidatePwdSettings(objUserSettings_evtValidatePwdSettings);

                // The password box is set as the default focus element, so it receives focus when
                // the control gets focus by default.
                DefaultFocusElement = txtPassword;
            }
            catch (Exception e)
            {
                LogManager.WriteErrorLog("PasswordSettings.cs", "PasswordSettings", e);
            }
        }

        #region Event Handlers

        void objUserSettings_evtValidatePwdSettings()
        {
            try
            {
                // The NNSL182 text appears only when the status is false and the response message
                // is empty; any other result hides it.
                if (!objUserSettings.ResponseStatus && objUserSettings.ResponseMsg == string.Empty)
                {
                    txtMsg.TextWrapping = TextWrapping.Wrap;
                    txtMsg.Visibility = Visibility.Visible;
                    txtMsg.Text = ConfigManager.dMsgMaster["NNSL182"];
                }
                else
                {
                    txtMsg.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception e)
            {
                LogManager.WriteErrorLog("PasswordSettings.cs", "objUserSettings_evtValidatePwdSettings", e);
            }
        }

        void objUserSettings_evtRequestSent()
        {
            try
            {
                // The response message is trimmed before display. The settings are then checked
                // again so the status text reflects the saved state.
                lblResponseMsg.Content = objUserSettings.ResponseMsg.Trim();
                objUserSettings.CheckPasswordSettings();
                cmbSecretQuestions.SelectedIndex = 0;

                objUserSettings.ClearForgotPwdDetails();
            }
            catch (Exception e)
            {
                LogManager.WriteErrorLog("PasswordSettings.cs", "objUserSettings_evtRequestSent", e);
            }
        }

        void objUserSettings_evtSecretQuestionsLoaded()
        {
            // SelectedIndexChanged takes the code from the value path, nSecretQuestCode.
            cmbSecretQuestions.ItemsSource = objUserSettings.BindableDataSources["TBData"];
            cmbSecretQuestions.DisplayMemberPath = "sSecretQuestion";
            cmbSecretQuestions.SelectedValuePath = "nSecretQuestCode";
            cmbSecretQuestions.SelectedIndex = 0;
        }

        /// <summary>
        /// The question list is requested before the settings check, and its items arrive later
        /// through evtSecretQuestionsLoaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                FillSecretQuestions();
                objUserSettings.CheckPasswordSettings();
            }
            catch (Exception exp)
            {
                LogManager.WriteErrorLog("PasswordSettings.cs", "UserControl_Loaded", exp);
            }
        }

        #endregion 

        #region Private Function

        /// <summary>
        /// The rethrow sends any failure back to UserControl_Loaded, which logs it.
        /// </summary>
        private void FillSecretQuestions()
        {
            try
            {
                objUserSettings.FillSecretQuestions();
            }
            catch
            {
                throw;
            }
        }

        #endregion

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // HasErrors is read right after validation, so it reflects only this submit.
                objUserSettings.ValidatePasswordSettings();
                
                if (objUserSettings.HasErrors)
                {
                    // The popup is centred on the submit button, and nothing is saved while any
                    // error remains.
                    vwValidationWindow.DisplayValidation(Anchor.MiddleCenter, btnSubmit, Anchor.MiddleCenter, true, 0);
                }
                else
                {
                    objUserSettings.SavePasswordSettings();
                }

            }
            catch (Exception exp)
            {
                LogManager.WriteErrorLog("PasswordSettings.cs", "btnSubmit_Click", exp);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                lblResponseMsg.Content = string.Empty;
                // Setting index 0 fires SelectedIndexChanged, which sets the question code back to
                // the first question's.
                cmbSecretQuestions.SelectedIndex = 0;

                objUserSettings.ClearForgotPwdDetails();
            }
            catch (Exception exp)
            {
                LogManager.WriteErrorLog("PasswordSettings.cs", "btnCancel_Click", exp);
            }
        }

        private void cmbSecretQuestions_SelectedIndexChanged(object sender, PropertyChangedEventArgs<int> e)
        {
            try
            {
                // The question code is the selected question's nSecretQuestCode. Index -1, meaning
                // nothing selected, is skipped.
                if (cmbSecretQuestions.SelectedIndex >= 0)
                    objUserSettings.SecretQuestionCode = Convert.ToString(cmbSecretQuestions.SelectedValue);
            }
            catch (Exception exp)
            {
                LogManager.WriteErrorLog("PasswordSettings.cs", "cmbSecretQuestions_SelectedIndexChanged", exp);
            }
        }
    }
}
