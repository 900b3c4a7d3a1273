/*
 * Hosts the main page. On load it adds the communicator control when product "1" is allowed, then
 * asks the WCF service for hotkey templates. The request is a pipe-delimited detail string that is
 * encrypted before it is sent. When the reply arrives the client is unhooked and closed, and a
 * BackgroundWorker turns the two returned tables into the user's system hotkey map, named user
 * templates and the selected default template. Failures in loading and parsing are logged rather
 * than thrown.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Browser;
using IxtaVel.Common;
using IxtaVel.Common.LanteTorWCF;
using SLDataContracts;

namespace IxtaVel
{
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs first, so if it throws, the hotkey request is skipped and only the error is
                // logged.
                LoadCommunicator();
                SetHotkeyTemplates(User.UserCode);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("MainPage.cs", "MainPage_Loaded", ex);
            }
        }

        private void LoadCommunicator()
        {
            if (User.IsProductAllowed("1"))
                CommunicatorPanel.Children.Add(ProductXAPLoader.LoadControl("1", "IxtaVel.Trading", "Communicator"));
        }

        private void MainPage_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void SetHotkeyTemplates(string strUserCode)
        {
            WCFClient Client = new WCFClient();
            Client.HotkeyTemplateCompleted += new EventHandler<HotkeyTemplateCompletedEventArgs>(Client_HotkeyTemplateCompleted);

            // Mode 'V' is sent with an empty template name, menu keys and template id.
            string strProcessDetail = IxtaVel.Common.CommonMethods.Encrypt(ProcessHotkeyTemplate('V', strUserCode, string.Empty, string.Empty, string.Empty));
            Client.HotkeyTemplateAsync(strProcessDetail, IxtaVel.Common.User.OCTransactionId);
        }

        private void Client_HotkeyTemplateCompleted(object sender, HotkeyTemplateCompletedEventArgs e)
        {
            try
            {
                BackgroundWorker _hotkeyTemplateWorker = new BackgroundWorker();
                _hotkeyTemplateWorker.DoWork += new DoWorkEventHandler(bgwHotkeyTemplate_DoWork);
                _hotkeyTemplateWorker.RunWorkerAsync(e);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("Client.cs", "Client_HotkeyTemplateCompleted", ex.ToString());
            }
            finally
            {
                // Runs whether or not the worker starts. Removing a new delegate works because it
                // matches the same target and method, and it stops this client from calling back
                // again.
                WCFClient Client = sender as WCFClient;
                Client.HotkeyTemplateCompleted -= new EventHandler<HotkeyTemplateCompletedEventArgs>(Client_HotkeyTemplateCompleted);
                Client.CloseAsync();
            }
        }

        private void bgwHotkeyTemplate_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                IxtaVel.Common.LanteTorWCF.HotkeyTemplateCompletedEventArgs hotkeyResult = e.Argument as IxtaVel.Common.LanteTorWCF.HotkeyTemplateCompletedEventArgs;

                // With no response data set nothing on User changes. A null Result or fewer than
                // two tables throws here and ends up in the log.
                if (hotkeyResult.Result.ResponseSLDataSet != null)
                {
                    GridDataTable[] gridDataTable = GridDataTable.GenerateGridDataTables(hotkeyResult.Result.ResponseSLDataSet);

                    GridDataTable hotkeyTemplate = gridDataTable[0];
                    GridDataTable userTemplate = gridDataTable[1];

                    // Table 0 maps each sHotkey to its nActionId, and table 1 maps each template
                    // name to its parsed menu keys. A duplicate key in either table throws and
                    // stops the rest.
                    User.SystemHotkeyTemplate = hotkeyTemplate.lstGridDataRows.ToDictionary(key => key["sHotkey"].ToString(), value => value["nActionId"].ToString());
                    User.UserHotkeyTemplates = userTemplate.lstGridDataRows.ToDictionary(key => key["sTemplateName"].ToString(), value => GetMenuKeys(value["sMenuKeys"].ToString()));
                    // SelectedHotkeyTemplate becomes null when no template has the preferred name.
                    // It is left unchanged when no default name is set.
                    if (!string.IsNullOrEmpty(UserPreference.General.DefaultHotkeyTemplateName))
                        User.SelectedHotkeyTemplate = User.UserHotkeyTemplates.Where(template => template.Key.Equals(UserPreference.General.DefaultHotkeyTemplateName)).Select(template => template.Value).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("ClientLogin.cs", "bgwHotkeyTemplate_DoWork", ex.ToString());
            }
        }

        /// <summary>
        /// Splits "A:1$B:2" into {A → "1", B → "2"}, and an empty or null string gives an empty
        /// map. An entry without ':' or a repeated key throws.
        /// </summary>
        private Dictionary<string, string> GetMenuKeys(string sMenuKeys)
        {
            Dictionary<string, string> menuKeys = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(sMenuKeys))
            {
                string[] sMenuGridKeys = sMenuKeys.Split('$');
                menuKeys = sMenuGridKeys.ToDictionary(sKey => sKey.Split(':')[0], sElement => sElement.Split(':')[1]);
            }

            return menuKeys;
        }

        /// <summary>
        /// For mode 'V', user "U1" and empty name and keys this builds
        /// "&lt;TemplateId&gt;=&lt;SITemplateId&gt;|4=&lt;OCToken&gt;|mode=V|&lt;UserCode&gt;=U1|TemplateName=|MenuKeys=".
        /// The numeric keys are RequestHeader values cast to int. strTemplateId is not added to the
        /// string.
        /// </summary>
        private string ProcessHotkeyTemplate(char cMode, string strUserCode, string strTemplateName, string strMenuKeys, string strTemplateId)
        {
            StringBuilder details = new StringBuilder();

            try
            {
                details.Append(((int)RequestHeader.TemplateId) + "=" + User.SITemplateId + "|");

                details.Append("4=" + User.OCToken + "|");

                details.Append("mode=" + cMode);

                details.Append("|");

                details.Append(((int)RequestHeader.UserCode) + "=" + strUserCode);

                details.Append("|");

                details.Append("TemplateName=" + strTemplateName);

                details.Append("|");

                details.Append("MenuKeys=" + strMenuKeys);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return details.ToString();
        }
    }
}
