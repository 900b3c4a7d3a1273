/*
 * Locks the console behind a password prompt, and starts a one-shot timer that marks the console
 * timed out if the prompt stays open too long. OK runs local checks on the typed password; the
 * request goes to the service only if no error was added. The completion handler either clears the
 * locked state or adds a failure message. The timer tick and a successful unlock are linked
 * through RequestsUnsubscribed, so operation "101" is invoked only after a tick has invoked "102".
 * Closing the window stops the timer and resets the last-activity time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using C1.Silverlight;
using IxtaVel.Common;
using IxtaVel.Common.LanteTorWCF;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.Text;

namespace IxtaVel
{
    public partial class AutoLock : C1Window
    {
        /// <summary>
        /// Declared but not assigned anywhere in this class; the typed password is read straight
        /// from txtPwd.
        /// </summary>
        string userPassword;
        /// <summary>
        /// Set only by the timer tick, so a successful unlock invokes operation "101" only after
        /// the tick has invoked "102", and only once per tick.
        /// </summary>
        bool RequestsUnsubscribed = false;
        DispatcherTimer timerStopSocket;
        public AutoLock()
        {
            InitializeComponent();
            txtPwd.Focus();
            // The box refuses input past the configured maximum, so the too-long check in
            // ValidationCheck mostly guards against the config value and the box disagreeing.
            txtPwd.MaxLength = Convert.ToInt32(ConfigManager.PASSWORD_LENGTH);
            timerStopSocket = new DispatcherTimer();
            // The five-argument TimeSpan takes milliseconds last, so the config value is a
            // millisecond count: a value of 300000 gives a five-minute timeout.
            timerStopSocket.Interval = new TimeSpan(0, 0, 0, 0, ConfigManager.CONSOLELOCK_TIMEOUT_VALUE);
            timerStopSocket.Tick += new EventHandler(timerStopSocket_Tick);
            timerStopSocket.Start();
        }
        void timerStopSocket_Tick(object sender, EventArgs e)
        {
            // Stopping the timer inside its own tick makes it fire at most once for each window.
            ServiceManager.InvokeOperation("1", "102", null);
            User.ConsoleTimeOut = true;
            RequestsUnsubscribed = true;
            timerStopSocket.Stop();
        }
        /// <summary>
        /// One field is reused for every error, but each error gets a new instance before it is
        /// added, so earlier items in the summary are not changed.
        /// </summary>
        private System.Windows.Controls.ValidationSummaryItem obj;
        private void objClient_AuthenticateUserPasswordCompleted(object sender, AuthenticateUserPasswordCompletedEventArgs e)
        {
            // Both the response string "true" and ResponseStatus must be set. A failed call shows
            // the failure message; any other ResponseString shows nothing.
            if (e.Error != null || e.Result.ResponseString == "true")
            {
                if (e.Error == null && e.Result.ResponseStatus)
                {
                    if (RequestsUnsubscribed)
                    {
                        RequestsUnsubscribed = false;
                        User.ConsoleTimeOut = false;
                        ServiceManager.InvokeOperation("1", "101", null);
                    }
                    // The locked flag is cleared only on this path, so a refused password leaves
                    // the console locked.
                    this.DialogResult = MessageBoxResult.OK;
                    User.IsConsoleInLockedState = false;
                }
                else
                {
                    obj = new System.Windows.Controls.ValidationSummaryItem();
                    obj.Message = "Authentication Failed.";
                    this.vsPswdErrors.Errors.Add(obj);
                }
            }
        }

        /// <summary>
        /// Exceptions from validation or from building the request are logged, not shown, so the
        /// user sees no message for them.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ValidationCheck();
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("AutoLock.cs", "OKButton_Click", ex);
            }
        }

        private void ValidationCheck()
        {
            // Errors from the previous attempt are cleared first; the count check before
            // authenticating then sees only errors from this attempt.
            if (this.vsPswdErrors.Errors.Count > 0)
                this.vsPswdErrors.Errors.Clear();

            if (string.IsNullOrEmpty(txtPwd.Password))
            {
                obj = new System.Windows.Controls.ValidationSummaryItem();
                obj.Message = "Password is required field.";
                this.vsPswdErrors.Errors.Add(obj);
            }
            else
            {
                bool bPasswordRefused = false;
                if (txtPwd.Password.Length > 0)
                {
                    // The length checks run one after the other without else, but both cannot fail
                    // at once unless the minimum is greater than the maximum.
                    if (txtPwd.Password.Length > Convert.ToInt32(ConfigManager.PASSWORD_LENGTH))
                    {
                        obj = new System.Windows.Controls.ValidationSummaryItem();
                        obj.Message = ConfigManager.dMsgMaster["NNSL7"];
                        this.vsPswdErrors.Errors.Add(obj);
                        bPasswordRefused = true;
                    }
                    if (txtPwd.Password.Length < Convert.ToInt32(ConfigManager.MIN_PASSWORD_LENGTH))
                    {
                        obj = new System.Windows.Controls.ValidationSummaryItem();
                        obj.Message = ConfigManager.dMsgMaster["NNSL8"];
                        this.vsPswdErrors.Errors.Add(obj);
                        bPasswordRefused = true;
                    }
                    // The lookaheads reject passwords made only of digits or only of letters, and
                    // any "|" or "=", which no password may hold (they would split the request).
                    // The length range comes from the same config values as the checks above.
                    Regex regexNumberAlphabet = new Regex("(?!^[0-9]*$)(?!^[a-zA-Z]*$)(?!.*[|=])^([a-zA-Z0-9<>',._:;~!@#$%^&*(){}" +
                       "+-=\"|`/\\\\\\]\\[]{" + ConfigManager.MIN_PASSWORD_LENGTH + "," + ConfigManager.PASSWORD_LENGTH + "})$");
                    // The pattern checks are skipped once a length check has failed. With a
                    // minimum of 8, "abc123" gets only the too-short message; with a maximum of
                    // 15, "abcdefgh" passes the length checks but the letters-only lookahead
                    // refuses it with NNSL9.
                    if (!bPasswordRefused)
                    {
                        if (!regexNumberAlphabet.IsMatch(txtPwd.Password))
                        {
                            obj = new System.Windows.Controls.ValidationSummaryItem();
                            obj.Message = ConfigManager.dMsgMaster["NNSL9"];
                            this.vsPswdErrors.Errors.Add(obj);
                            bPasswordRefused = true;
                        }
                    }
                    // The leading lookahead asks for at least one letter or digit, so a password
                    // made only of symbols is refused here.
                    Regex regexValDigitAlpha = new Regex(@"^(?=.*[0-9a-zA-Z]+.*)[0-9a-zA-Z<>'`,._:;~!@#$%^&*()+-{}" +
                        "=\"|/\\\\\\]\\[]{" + ConfigManager.MIN_PASSWORD_LENGTH + "," + ConfigManager.PASSWORD_LENGTH + "}$");
                    if (!bPasswordRefused)
                    {
                        if (!regexValDigitAlpha.IsMatch(txtPwd.Password))
                        {
                            obj = new System.Windows.Controls.ValidationSummaryItem();
                            obj.Message = ConfigManager.dMsgMaster["NNSL9"];
                            this.vsPswdErrors.Errors.Add(obj);
                        }
                    }
                    // Only an attempt with no error item in the summary reaches the service.
                    if (this.vsPswdErrors.Errors.Count == 0)
                    {
                        AuthenticatePassword(txtPwd.Password);
                    }
                }
            }
        }
        private void AuthenticatePassword(string typedPwd)
        {
            StringBuilder strbWebInputParameters = new StringBuilder();
            // Pipe-separated "key=value" pairs with numeric keys. The typed password is added
            // as-is; ValidationCheck has refused any "|" or "=" in it.
            strbWebInputParameters.Append((int)RequestHeader.ClientId).Append("=").Append(User.UserId).Append("|");
            strbWebInputParameters.Append((int)RequestHeader.GroupId).Append("=").Append(User.GroupId).Append("|");
            strbWebInputParameters.Append((int)RequestHeader.UserCode).Append("=").Append(User.UserCode).Append("|");
            strbWebInputParameters.Append((int)RequestHeader.TemplateId).Append("=").Append(User.SITemplateId).Append("|");
            strbWebInputParameters.Append((int)RequestHeader.Password).Append("=").Append(typedPwd).Append("|");

            // A new client is created for each attempt, and the handler is attached before the
            // async call so the completion reaches this window.
            WCFClient objClient = new WCFClient();
            objClient.AuthenticateUserPasswordCompleted += new EventHandler<AuthenticateUserPasswordCompletedEventArgs>(objClient_AuthenticateUserPasswordCompleted);
            objClient.AuthenticateUserPasswordAsync(strbWebInputParameters.ToString(), User.OCToken, User.OCTransactionId);
        }

        private void C1Window_Closing(object sender, C1.Silverlight.CancelEventArgs e)
        {
            try
            {
                // Resets the idle clock, so the console doesn't lock again straight away after it
                // is unlocked. The timeout timer stops with the window.
                User.LastUserActivityTime = DateTime.Now;
                timerStopSocket.Stop();
                UIManager.SetFocus();
            }
            catch (Exception exp)
            {
                IxtaVel.Common.LogManager.WriteErrorLog("AutoLock.cs", "C1Window_Closing", exp);
            }
        } 
    }
}
