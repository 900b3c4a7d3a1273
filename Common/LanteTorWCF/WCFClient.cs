/*
 * Sends LanteTor service operations over HTTP and reports each answer through a typed Completed
 * event. Each XxxAsync method packs its arguments into an object array and hands Invoke a factory
 * for its event-args type and a getter for its event. Invoke serializes the array to JSON, posts
 * it on a thread-pool task and turns the reply into a WebGenericResponse. It then raises the event
 * through the synchronization context captured at call time. A closed proxy, a network or HTTP
 * failure, or a bad reply becomes the args' Error instead of an exception to the caller, and
 * reading Result then throws.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace IxtaVel.Common.LanteTorWCF
{
    #region Completed event args

    /// <summary>Answer of a LanteTor operation; reading <see cref="Result"/> of a failed call throws, as generated proxies do.</summary>
    public class ServiceCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Stays null whenever the call failed, because Invoke only assigns a response after a
        /// successful parse.
        /// </summary>
        private readonly WebGenericResponse objResult;

        /// <summary>
        /// Cancelled is always passed as false. Invoke always passes null as the user state.
        /// </summary>
        public ServiceCompletedEventArgs(WebGenericResponse objResult, Exception objError, object objUserState) : base(objError, false, objUserState)
        {
            this.objResult = objResult;
        }

        public WebGenericResponse Result
        {
            // The base method throws when Error is set, so a handler should test Error before
            // touching Result.
            get { RaiseExceptionIfNecessary(); return objResult; }
        }
    }

    /// <summary>
    /// These subclasses add no members. They exist only so that each operation's event has its own
    /// args type for the Invoke factory.
    /// </summary>
    public class HotkeyTemplateCompletedEventArgs : ServiceCompletedEventArgs { public HotkeyTemplateCompletedEventArgs(WebGenericResponse r, Exception e, object s) : base(r, e, s) { } }
    public class GetAccepetdNoticeStatusCompletedEventArgs : ServiceCompletedEventArgs { public GetAccepetdNoticeStatusCompletedEventArgs(WebGenericResponse r, Exception e, object s) : base(r, e, s) { } }
    public class SaveNoticeStatusDetailsCompletedEventArgs : ServiceCompletedEventArgs { public SaveNoticeStatusDetailsCompletedEventArgs(WebGenericResponse r, Exception e, object s) : base(r, e, s) { } }
    public class GetClientInboxDetailsCompletedEventArgs : ServiceCompletedEventArgs { public GetClientInboxDetailsCompletedEventArgs(WebGenericResponse r, Exception e, object s) : base(r, e, s) { } }
    public class GetSubjectCategoryCompletedEventArgs : ServiceCompletedEventArgs { public GetSubjectCategoryCompletedEventArgs(WebGenericResponse r, Exception e, object s) : base(r, e, s) { } }
    public class InsertClientMailsCompletedEventArgs : ServiceCompletedEventArgs { public InsertClientMailsCompletedEventArgs(WebGenericResponse r, Exception e, object s) : base(r, e, s) { } }
    public class AuthenticateUserPasswordCompletedEventArgs : ServiceCompletedEventArgs { public AuthenticateUserPasswordCompletedEventArgs(WebGenericResponse r, Exception e, object s) : base(r, e, s) { } }
    public class GetLinksDetailCompletedEventArgs : ServiceCompletedEventArgs { public GetLinksDetailCompletedEventArgs(WebGenericResponse r, Exception e, object s) : base(r, e, s) { } }
    public class ValidateUserCompletedEventArgs : ServiceCompletedEventArgs { public ValidateUserCompletedEventArgs(WebGenericResponse r, Exception e, object s) : base(r, e, s) { } }
    public class ChangePasswordCompletedEventArgs : ServiceCompletedEventArgs { public ChangePasswordCompletedEventArgs(WebGenericResponse r, Exception e, object s) : base(r, e, s) { } }
    public class LogoutUserCompletedEventArgs : ServiceCompletedEventArgs { public LogoutUserCompletedEventArgs(WebGenericResponse r, Exception e, object s) : base(r, e, s) { } }
    public class CheckSessionCompletedEventArgs : ServiceCompletedEventArgs { public CheckSessionCompletedEventArgs(WebGenericResponse r, Exception e, object s) : base(r, e, s) { } }
    public class AuthenticateSecondLevelCompletedEventArgs : ServiceCompletedEventArgs { public AuthenticateSecondLevelCompletedEventArgs(WebGenericResponse r, Exception e, object s) : base(r, e, s) { } }

    #endregion

    /// <summary>
    /// Proxy of the LanteTor service: each XxxAsync POSTs its arguments as a JSON array to {root}LanteTor/Xxx and raises
    /// XxxCompleted on the caller's synchronization context on a later turn, never inside the call.
    /// </summary>
    public partial class WCFClient
    {
        /// <summary>
        /// One static client serves every proxy instance. A request running past 60 seconds fails
        /// with the client's timeout exception, which Invoke reports as Error.
        /// </summary>
        private static readonly HttpClient objHttpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(60) };
        /// <summary>
        /// Case-insensitive matching lets reply properties differing from WebGenericResponse only
        /// by letter case still bind.
        /// </summary>
        private static readonly JsonSerializerOptions objJsonOptions = new JsonSerializerOptions() { PropertyNameCaseInsensitive = true };
        /// <summary>
        /// Read once per instance and joined to "LanteTor/" with no separator, so the root has to
        /// end with a slash.
        /// </summary>
        private readonly string strRoot = CommonMethods.GetSiteRoot();
        /// <summary>
        /// Only ever set to true by CloseAsync, so a closed instance stays closed.
        /// </summary>
        private bool bClosed = false;

        #region Operations

        /// <summary>
        /// Each handler is looked up when the answer arrives, so a subscription made after the call
        /// but before the reply still receives it.
        /// </summary>
        public event EventHandler<HotkeyTemplateCompletedEventArgs> HotkeyTemplateCompleted;
        public event EventHandler<GetAccepetdNoticeStatusCompletedEventArgs> GetAccepetdNoticeStatusCompleted;
        public event EventHandler<SaveNoticeStatusDetailsCompletedEventArgs> SaveNoticeStatusDetailsCompleted;
        public event EventHandler<GetClientInboxDetailsCompletedEventArgs> GetClientInboxDetailsCompleted;
        public event EventHandler<GetSubjectCategoryCompletedEventArgs> GetSubjectCategoryCompleted;
        public event EventHandler<InsertClientMailsCompletedEventArgs> InsertClientMailsCompleted;
        public event EventHandler<AuthenticateUserPasswordCompletedEventArgs> AuthenticateUserPasswordCompleted;
        public event EventHandler<GetLinksDetailCompletedEventArgs> GetLinksDetailCompleted;
        public event EventHandler<ValidateUserCompletedEventArgs> ValidateUserCompleted;
        public event EventHandler<ChangePasswordCompletedEventArgs> ChangePasswordCompleted;
        public event EventHandler<LogoutUserCompletedEventArgs> LogoutUserCompleted;
        public event EventHandler<CheckSessionCompletedEventArgs> CheckSessionCompleted;
        public event EventHandler<AuthenticateSecondLevelCompletedEventArgs> AuthenticateSecondLevelCompleted;

        /// <summary>Hotkey templates (encrypted request 5015|4|mode|397|TemplateName|MenuKeys).</summary>
        public void HotkeyTemplateAsync(string strRequest, string strTransactionId) => Invoke("HotkeyTemplate", new object[] { strRequest, strTransactionId }, (r, e, s) => new HotkeyTemplateCompletedEventArgs(r, e, s), () => HotkeyTemplateCompleted);
        /// <summary>Notices not yet accepted.</summary>
        public void GetAccepetdNoticeStatusAsync(string strRequest, string strToken, string strTransactionId) => Invoke("GetAccepetdNoticeStatus", new object[] { strRequest, strToken, strTransactionId }, (r, e, s) => new GetAccepetdNoticeStatusCompletedEventArgs(r, e, s), () => GetAccepetdNoticeStatusCompleted);
        /// <summary>Saves the user's decision on a notice.</summary>
        public void SaveNoticeStatusDetailsAsync(string strRequest, string strToken, string strTransactionId) => Invoke("SaveNoticeStatusDetails", new object[] { strRequest, strToken, strTransactionId }, (r, e, s) => new SaveNoticeStatusDetailsCompletedEventArgs(r, e, s), () => SaveNoticeStatusDetailsCompleted);
        /// <summary>Mails of the inbox.</summary>
        public void GetClientInboxDetailsAsync(string strRequest, string strToken, string strTransactionId) => Invoke("GetClientInboxDetails", new object[] { strRequest, strToken, strTransactionId }, (r, e, s) => new GetClientInboxDetailsCompletedEventArgs(r, e, s), () => GetClientInboxDetailsCompleted);
        /// <summary>Mail subject categories.</summary>
        public void GetSubjectCategoryAsync(string strRequest, string strToken, string strTransactionId) => Invoke("GetSubjectCategory", new object[] { strRequest, strToken, strTransactionId }, (r, e, s) => new GetSubjectCategoryCompletedEventArgs(r, e, s), () => GetSubjectCategoryCompleted);
        /// <summary>Sends a mail.</summary>
        public void InsertClientMailsAsync(string strRequest, string strToken, string strTransactionId) => Invoke("InsertClientMails", new object[] { strRequest, strToken, strTransactionId }, (r, e, s) => new InsertClientMailsCompletedEventArgs(r, e, s), () => InsertClientMailsCompleted);
        /// <summary>Checks the lock window's password (plain request).</summary>
        public void AuthenticateUserPasswordAsync(string strRequest, string strToken, string strTransactionId) => Invoke("AuthenticateUserPassword", new object[] { strRequest, strToken, strTransactionId }, (r, e, s) => new AuthenticateUserPasswordCompletedEventArgs(r, e, s), () => AuthenticateUserPasswordCompleted);
        /// <summary>Footer links.</summary>
        public void GetLinksDetailAsync() => Invoke("GetLinksDetail", new object[0], (r, e, s) => new GetLinksDetailCompletedEventArgs(r, e, s), () => GetLinksDetailCompleted);
        /// <summary>Signs a user in (encrypted request).</summary>
        public void ValidateUserAsync(string strRequest) => Invoke("ValidateUser", new object[] { strRequest }, (r, e, s) => new ValidateUserCompletedEventArgs(r, e, s), () => ValidateUserCompleted);
        /// <summary>Changes the password (encrypted request).</summary>
        public void ChangePasswordAsync(string strRequest, string strToken, string strTransactionId) => Invoke("ChangePassword", new object[] { strRequest, strToken, strTransactionId }, (r, e, s) => new ChangePasswordCompletedEventArgs(r, e, s), () => ChangePasswordCompleted);
        /// <summary>Signs the session out (encrypted request).</summary>
        public void LogoutUserAsync(string strRequest, string strToken, string strTransactionId) => Invoke("LogoutUser", new object[] { strRequest, strToken, strTransactionId }, (r, e, s) => new LogoutUserCompletedEventArgs(r, e, s), () => LogoutUserCompleted);
        /// <summary>Checks that the session is alive (encrypted request).</summary>
        public void CheckSessionAsync(string strRequest, string strToken, string strTransactionId) => Invoke("CheckSession", new object[] { strRequest, strToken, strTransactionId }, (r, e, s) => new CheckSessionCompletedEventArgs(r, e, s), () => CheckSessionCompleted);
        /// <summary>Checks or regenerates the second-level code (encrypted request).</summary>
        public void AuthenticateSecondLevelAsync(string strRequest, string strToken, string strTransactionId) => Invoke("AuthenticateSecondLevel", new object[] { strRequest, strToken, strTransactionId }, (r, e, s) => new AuthenticateSecondLevelCompletedEventArgs(r, e, s), () => AuthenticateSecondLevelCompleted);

        /// <summary>Closes the proxy; calls made afterwards fail.</summary>
        public void CloseAsync()
        {
            // Only the flag changes. Calls already started still complete and raise their events,
            // while later calls report ObjectDisposedException as Error.
            bClosed = true;
        }

        #endregion

        #region Invoke

        /// <summary>
        /// Sends an operation; its Completed handler (read when the answer arrives) runs through the context captured
        /// here, or on a worker when there is none.
        /// </summary>
        protected void Invoke<TArgs>(string strOperation, object[] arrArgs, Func<WebGenericResponse, Exception, object, TArgs> fnCreateArgs, Func<EventHandler<TArgs>> fnGetHandler) where TArgs : EventArgs
        {
            // Must be read here on the calling thread; inside Task.Run the current context would
            // be the worker's, usually none.
            SynchronizationContext objContext = SynchronizationContext.Current;
            // For example, the operation "CheckSession" posts to root + "LanteTor/CheckSession".
            string strUrl = strRoot + "LanteTor/" + strOperation;
            // The body is built before the task starts, so later changes to the argument array
            // cannot alter it. Three strings become ["a","b","c"], and GetLinksDetail's empty
            // array becomes "[]".
            string strBody = JsonSerializer.Serialize(arrArgs);
            // Snapshot of the flag: a CloseAsync arriving after this line does not stop the call.
            bool bWasClosed = bClosed;
            Task.Run(async () =>
            {
                WebGenericResponse objResponse = null;
                Exception objError = null;
                try
                {
                    // Thrown inside the try so the closed case still flows into the args and
                    // raises the Completed event like any other failure.
                    if (bWasClosed)
                        throw new ObjectDisposedException("WCFClient");
                    // ConfigureAwait(false) keeps the continuations on the pool; the caller's
                    // context is used only for the final Post.
                    using (HttpResponseMessage objAnswer = await objHttpClient.PostAsync(strUrl, new StringContent(strBody, Encoding.UTF8, "application/json")).ConfigureAwait(false))
                    {
                        // The body is read before the status check so that the error message can
                        // include the server's text.
                        string strAnswer = await objAnswer.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // Any non-2xx status fails the call, with a message such as
                        // "LanteTor/ValidateUser answered 500: ..." carrying the code and body.
                        if (!objAnswer.IsSuccessStatusCode)
                            throw new HttpRequestException("LanteTor/" + strOperation + " answered " + (int)objAnswer.StatusCode + ": " + strAnswer);
                        // A reply that is the JSON literal null leaves objResponse null. The log
                        // line below then throws, and the call is reported as failed.
                        objResponse = JsonSerializer.Deserialize<WebGenericResponse>(strAnswer, objJsonOptions);
                    }
                    // Written only when the "Service" module is switched on in LogManager's
                    // AllowedModules.
                    LogManager.WriteInfoLog("Service", strOperation + " answered " + objResponse.ResponseCode);
                }
                catch (Exception ex)
                {
                    // The exception is kept as the args' Error, and the response stays null.
                    objError = ex;
                    LogManager.WriteErrorLog("WCFClient.cs", strOperation, ex);
                }
                // The args are built on the worker in both outcomes, so exactly one Completed
                // event follows each call.
                TArgs objArgs = fnCreateArgs(objResponse, objError, null);
                // The handler getter runs inside the callback, at raise time. With no subscriber
                // the answer is dropped silently.
                SendOrPostCallback objRaise = new SendOrPostCallback(state => { EventHandler<TArgs> objHandler = fnGetHandler(); if (objHandler != null) objHandler(this, objArgs); });
                // Post queues the callback, so with a UI context handlers run on that thread after
                // the call has returned. Without a context they run on the pool thread and must
                // marshal UI work themselves.
                if (objContext != null)
                    objContext.Post(objRaise, null);
                else
                    objRaise(null);
            });
        }

        #endregion
    }
}

namespace IxtaVel
{
    /// <summary>The LanteTor proxy under the shell's namespace, for shell classes that import only IxtaVel.Common (BL.AddendumNotice).</summary>
    public class WCFClient : IxtaVel.Common.LanteTorWCF.WCFClient
    {
    }
}
