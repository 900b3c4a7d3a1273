/*
 * A password gate: if the entered password matches a value built from today's date, this control
 * swaps its own content for an InfoLogger view; otherwise it shows an error in a validation
 * summary. On construction it starts a session check, and the handler for that check's result does
 * nothing. Exceptions in the click handlers are written to the error log instead of being
 * rethrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using C1.Silverlight;
using GalaSoft.MvvmLight.Messaging;
using IxtaVel.Messages;
using IxtaVel.Common;

namespace IxtaVel
{    
    public partial class InfoLogContainer : IxtaVel.Common.FTUserControl
    {
        CheckSession checkSession;
        public InfoLogContainer()
        {
            InitializeComponent();
            checkSession = new CheckSession();
            // The handler is attached before checkSession() runs, so it is in place whenever the
            // result is raised.
            checkSession.evChkSession += new CheckSession.ChkSession(checkSession_evChkSession);
            checkSession.checkSession();
        }
        void checkSession_evChkSession(bool bResult)
        {

        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try { 
            // Clearing first means the summary shows only the errors from this attempt.
            vsChangePwd.Errors.Clear();
            ValidationSummaryItem itmPwdVal;
            if (txtNewPwd.Password.Length == 0)
            {
                itmPwdVal = new ValidationSummaryItem();
                itmPwdVal.Message = "Please enter Password";
                vsChangePwd.Errors.Add(itmPwdVal);

            }
            else
            {
                // The expected value is a fixed prefix followed by the local date as a four-digit
                // year, a two-digit month and a two-digit day, so it changes at local midnight.
                string strAdminPwd = "#ADMIN#" + DateTime.Now.Year.ToString("0000") + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00");
                if (txtNewPwd.Password != strAdminPwd)
                {
                    itmPwdVal = new ValidationSummaryItem();
                    itmPwdVal.Message = "Invalid Password";
                    vsChangePwd.Errors.Add(itmPwdVal);
                }
                else
                {
                    // Setting Content replaces this control's whole visual tree, including the
                    // password box.
                    Content = new InfoLogger();

                }
            }
            DefaultFocusElement = txtNewPwd;
            }
            catch(Exception ex)
            {
                LogManager.WriteErrorLog("InfoLogContainer.cs", "OKButton_Click", ex);
            }
        }

        private void btnVsChangePwd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Dismissing the summary clears its errors and also collapses the grid that hosts
                // it.
                vsChangePwd.Errors.Clear();
                GrdVsSummary.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("ConfirmPassword.cs", "btnVsChangePwd_Click", ex);
            }
        }
    }
}
