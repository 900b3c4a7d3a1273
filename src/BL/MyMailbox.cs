//File Name		    : MyMailBox.cs
//Functionality	    : Business logic that represents the data and methods which acts on the data.
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;

using IxtaVel.Common;
using IxtaVel.Common.LanteTorWCF;

namespace IxtaVel.BL
{
    /// <summary>
    /// Wraps three service calls in one chain each: the public method builds a pipe-separated
    /// request from its arguments and the User session values, encrypts it, and starts the async
    /// proxy call. The proxy's completed handler passes its args to a new BackgroundWorker, whose
    /// completion raises the matching public event. No state is kept between calls.
    /// </summary>
    public class MyMailbox
    {
        #region --Event declarations--

        /// <summary>
        /// Event contains the shared result
        /// </summary>
        public event EventHandler<MyMailboxEventArgs> GetClientInboxDetailsCompleted;

        /// <summary>
        /// Raised with the subject rows under "TBData" on success, or with empty args otherwise.
        /// </summary>
        public event EventHandler<MyMailboxEventArgs> GetSubjectCategoryCompleted;
        /// <summary>
        /// Raised with ResponseStatus copied from the service reply; it stays false when the call
        /// faulted or the worker threw.
        /// </summary>
        public event EventHandler<MyMailboxEventArgs> InsertClientMailsCompleted;

        #endregion

        #region --Required Event Methods--

        /// <summary>
        /// Calls the service method
        /// </summary>
        public void GetClientInboxDetails(int nId, string sFlag, string sFromDate, string sToDate, string sSubCategoryId)
        {
            // Each call gets a new proxy, so each completed handler is attached to its own proxy
            // and repeated calls don't stack handlers on a shared client.
            WCFClient objClient = new WCFClient();
            string sClientId = User.UserId;
            string sGroupId = User.GroupId;
            string sTemplateId = User.SITemplateId;
            string sTokenId = User.OCToken;

            // Only the encrypted form of the request is sent; the token and transaction id also
            // travel unencrypted as separate parameters.
            string sRequest = CommonMethods.Encrypt(CreateClientInboxRequest(nId, sClientId, sGroupId, sFlag, sFromDate, sToDate, sSubCategoryId, sTokenId, sTemplateId));
            objClient.GetClientInboxDetailsAsync(sRequest,User.OCToken,User.OCTransactionId);
            objClient.GetClientInboxDetailsCompleted += new EventHandler<GetClientInboxDetailsCompletedEventArgs>(objClient_GetClientInboxDetailsCompleted);
        }

        /// <summary>
        /// Callback to the WCF client proxy
        /// </summary>
        void objClient_GetClientInboxDetailsCompleted(object sender, GetClientInboxDetailsCompletedEventArgs e)
        {
            // The reply is parsed on a worker thread. RunWorkerCompleted is raised through the
            // synchronization context that RunWorkerAsync captured, so listeners of the public
            // event are called there.
            BackgroundWorker bgwClientInbox = new BackgroundWorker();
            bgwClientInbox.DoWork += new DoWorkEventHandler(bgwClientInbox_DoWork);
            bgwClientInbox.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgwClientInbox_RunWorkerCompleted);
            // The proxy's completed args are passed whole as e.Argument; DoWork reads Error and
            // Result from them.
            bgwClientInbox.RunWorkerAsync(e);
        }

        /// <summary>
        /// Raised even when the call failed. Listeners then get an empty MyMailboxEventArgs with no
        /// "TBData" entry and the default unread count; a worker's error is logged.
        /// </summary>
        private void bgwClientInbox_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The logged method name is the DoWork handler, since exceptions thrown there are what
            // arrive in e.Error.
            if (e.Error != null)
                LogManager.WriteErrorLog("MyMailbox.cs", "bgwClientInbox_DoWork", e.Error);
            if (GetClientInboxDetailsCompleted != null)
            {
                // RunWorkerCompletedEventArgs.Result throws when Error is set, so the cast is
                // reached only on the no-error branch; a failure gets fresh empty args instead.
                this.GetClientInboxDetailsCompleted(this, e.Error == null ? (MyMailboxEventArgs)e.Result : new MyMailboxEventArgs());
            }
        }
        private void bgwClientInbox_DoWork(object sender, DoWorkEventArgs e)
        {
            // Each worker fills its own result, so overlapping calls don't share one.
            MyMailboxEventArgs clientInboxResponse = new MyMailboxEventArgs();
            // Assigned before any parsing, so a reply that fails the checks below still publishes
            // these empty args rather than null.
            e.Result = clientInboxResponse;

            // A cast failure gives null here. The next line would then throw inside DoWork, and
            // the exception would surface in RunWorkerCompleted's e.Error.
            GetClientInboxDetailsCompletedEventArgs objInboxArgs = e.Argument as GetClientInboxDetailsCompletedEventArgs;

            // Session validation runs only for a call that did not fail, whose Result can be read.
            if (objInboxArgs.Error == null)
                CommonMethods.ValidateSession(objInboxArgs.Result);
            // All three must hold: no transport error, a non-null reply and a true ResponseStatus.
            // Otherwise the published args stay empty.
            if (objInboxArgs.Error == null && objInboxArgs.Result != null && objInboxArgs.Result.ResponseStatus)
            {
                SLDataSet objDs = objInboxArgs.Result.ResponseSLDataSet;
                GridDataTable objGridData = GridDataTable.GenerateGridDataTable(objDs, false);
                // A null grid leaves both UnReadCount and "TBData" unset, even when ResponseString
                // carries a count.
                if (objGridData != null)
                {
                    if (!string.IsNullOrEmpty(objInboxArgs.Result.ResponseString))
                    {
                        // ResponseString carries the unread count as text, so "5" gives 5. A
                        // non-numeric value makes Convert.ToInt32 throw; that reaches
                        // RunWorkerCompleted as e.Error, and listeners get empty args.
                        clientInboxResponse.UnReadCount = Convert.ToInt32(objInboxArgs.Result.ResponseString);
                    }
                    // Listeners bind to this key, the same "TBData" key that the category call
                    // fills.
                    clientInboxResponse.BindableDataSources["TBData"] = DataSourceCreator.ToDataSource(objGridData.lstGridDataRows);
                }
            }
        }


        /// <summary>
        /// Calls the service method
        /// </summary>
        public void GetSubjectCategory()
        {
            WCFClient objClient = new WCFClient();
            objClient.GetSubjectCategoryCompleted += new EventHandler<GetSubjectCategoryCompletedEventArgs>(objClient_GetSubjectCategoryCompleted);
            string sTemplateId = User.SITemplateId;
            string sTokenId = User.OCToken;
            // The category request carries only the token and the template id; no client or group
            // id is sent.
            string sRequest = CommonMethods.Encrypt(CreateSubjectCategoryRequest(sTemplateId, sTokenId));
            objClient.GetSubjectCategoryAsync(sRequest,User.OCToken,User.OCTransactionId);
        }

        /// <summary>
        /// Callback to the WCF client proxy
        /// </summary>
        void objClient_GetSubjectCategoryCompleted(object sender, GetSubjectCategoryCompletedEventArgs e)
        { 
            // Same worker pattern as the inbox callback: parsing happens off the calling thread,
            // and the result is published through RunWorkerCompleted.
            BackgroundWorker bgwMasterCategory = new BackgroundWorker();
            bgwMasterCategory.DoWork += new DoWorkEventHandler(bgwMasterCategory_DoWork);
            bgwMasterCategory.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgwMasterCategory_RunWorkerCompleted);
            bgwMasterCategory.RunWorkerAsync(e);
        }

        private void bgwMasterCategory_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                LogManager.WriteErrorLog("MyMailbox.cs", "bgwMasterCategory_DoWork", e.Error);
            if (GetSubjectCategoryCompleted != null)
            {
                // Listeners get "TBData" only on the success path; any worker exception yields
                // empty args.
                this.GetSubjectCategoryCompleted(this, e.Error == null ? (MyMailboxEventArgs)e.Result : new MyMailboxEventArgs());
            }
        }
        private void bgwMasterCategory_DoWork(object sender, DoWorkEventArgs e)
        {
            MyMailboxEventArgs masterCategoryResponse = new MyMailboxEventArgs();
            // Published even when the reply fails the checks below, so listeners then see args
            // without "TBData".
            e.Result = masterCategoryResponse;

            GetSubjectCategoryCompletedEventArgs objCategoryArgs = e.Argument as GetSubjectCategoryCompletedEventArgs;

            if (objCategoryArgs.Error == null)
                CommonMethods.ValidateSession(objCategoryArgs.Result);
            // Same three-part check as the inbox reply. There is no unread count here, and
            // ResponseString is not read.
            if (objCategoryArgs.Error == null && objCategoryArgs.Result != null && objCategoryArgs.Result.ResponseStatus)
            {
                SLDataSet objDs = objCategoryArgs.Result.ResponseSLDataSet;
                GridDataTable objGridData = GridDataTable.GenerateGridDataTable(objDs, false);
                // Only the grid rows are handed to listeners; the data set itself is not exposed.
                masterCategoryResponse.BindableDataSources["TBData"] = DataSourceCreator.ToDataSource(objGridData.lstGridDataRows);
            }
        }


        /// <summary>
        /// Calls the service method
        /// </summary>
        public void InsertClientMails(int nId, string strSubCategoryId, string strContent)
        {
            WCFClient objClient = new WCFClient();
            string sClientId = User.UserId;
            string sClientName = User.UserName;
            string sGroupId = User.GroupId;
            // The recipient name comes from configuration, not from the session or the caller.
            string sAdminName = ConfigManager.CLIENT_MAIL_TO;
            string sTemplateId = User.SITemplateId;
            string sTokenId = User.OCToken;

            // nId, the subcategory id and the typed content come from the caller; the sender id,
            // name, group, token and template come from the User session.
            string sRequest = CommonMethods.Encrypt(CreateSendMailRequest(nId, sClientId, sClientName, sGroupId, sAdminName,strSubCategoryId, strContent, sTokenId, sTemplateId));
            objClient.InsertClientMailsCompleted += new EventHandler<InsertClientMailsCompletedEventArgs>(objClient_InsertClientMailsCompleted);
            objClient.InsertClientMailsAsync(sRequest,User.OCToken,User.OCTransactionId);
        }

        /// <summary>
        /// Callback to the WCF client proxy
        /// </summary>
        void objClient_InsertClientMailsCompleted(object sender, InsertClientMailsCompletedEventArgs e)
        {
            // Same worker pattern, but here the worker only copies the reply's status.
            BackgroundWorker bgwInsertMail = new BackgroundWorker();
            bgwInsertMail.DoWork += new DoWorkEventHandler(bgwInsertMail_DoWork);
            bgwInsertMail.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgwInsertMail_RunWorkerCompleted);
            bgwInsertMail.RunWorkerAsync(e);
        }

        private void bgwInsertMail_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                LogManager.WriteErrorLog("MyMailbox.cs", "bgwInsertMail_DoWork", e.Error);
            if (InsertClientMailsCompleted != null)
            {
                // On any worker exception, listeners get new args whose ResponseStatus is false.
                this.InsertClientMailsCompleted(this, e.Error == null ? (MyMailboxEventArgs)e.Result : new MyMailboxEventArgs());
            }
        }
        private void bgwInsertMail_DoWork(object sender, DoWorkEventArgs e)
        {
            MyMailboxEventArgs sendMailResponse = new MyMailboxEventArgs();
            e.Result = sendMailResponse;

            InsertClientMailsCompletedEventArgs objSendMailArgs = e.Argument as InsertClientMailsCompletedEventArgs;

            // A faulted call leaves the default ResponseStatus, false; its Result is not read.
            if (objSendMailArgs.Error == null)
            {
                CommonMethods.ValidateSession(objSendMailArgs.Result);
                sendMailResponse.ResponseStatus = objSendMailArgs.Result.ResponseStatus;
            }
        }

        #endregion

        #region --Request Methods--

        /// <summary>
        /// Method  for insert my mails
        /// </summary>
        private string CreateSendMailRequest(int nId, string sClientId, string sClientName, string sGroupId, string sAdminName, string sSubCategoryId, string sContent, string sTokenId, string sTemplateId)
        {
            // Fields are joined as key=value with "|" between them. Header keys use the numeric
            // value of RequestHeader, and the other keys are literal names.
            StringBuilder objRequest = new StringBuilder();
            // If anything throws while appending, the error is logged and whatever was built so
            // far is returned and sent, rather than an empty string or an exception.
            try
            {
                // The typed content is escaped (Uri.EscapeDataString), so a "|" or "=" in it can't
                // split or corrupt the pair boundaries that the receiver parses.
                objRequest.Append(((int)RequestHeader.FormName) + "=" + "MyMailbox");
                objRequest.Append("|");
                objRequest.Append(((int)RequestHeader.ClientId) + "=" + sClientId);
                objRequest.Append("|");
                objRequest.Append(((int)RequestHeader.GroupId) + "=" + sGroupId);
                objRequest.Append("|");
                objRequest.Append("nId=" + nId);
                objRequest.Append("|");
                objRequest.Append("ClientName=" + sClientName);
                objRequest.Append("|");
                objRequest.Append("AdminName=" + sAdminName);
                objRequest.Append("|");
                // The Subject key holds the subcategory id passed in, not subject text.
                objRequest.Append("Subject=" + sSubCategoryId);
                objRequest.Append("|");
                // For example, content "a|b" is sent as "Content=a%7Cb". A null sContent makes
                // EscapeDataString throw; the catch then returns a request that ends after
                // "Subject=...|".
                objRequest.Append("Content=" + Uri.EscapeDataString(sContent));
                objRequest.Append("|");
                objRequest.Append(((int)RequestHeader.TokenId) + "=" + sTokenId);
                objRequest.Append("|");
                objRequest.Append(((int)RequestHeader.TemplateId) + "=" + sTemplateId);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("MyMailbox.cs", "CreateSendMailRequest", ex);
            }

            return objRequest.ToString();
        }

        /// <summary>
        /// Method  for my mails
        /// </summary>
        private string CreateClientInboxRequest(int nId, string sClientId, string sGroupId,string sFlag,string sFromDate, string sToDate, string sSubCategoryId, string sTokenId, string sTemplateId)
        {
            // Same layout as the send-mail request, but the flag, dates and subcategory id go in
            // unescaped, so a "|" or "=" in them would shift the pairs the receiver reads.
            StringBuilder objRequest = new StringBuilder();
            try
            {
                objRequest.Append(((int)RequestHeader.FormName) + "=" + "MyMailbox");
                objRequest.Append("|");
                objRequest.Append(((int)RequestHeader.ClientId) + "=" + sClientId);
                objRequest.Append("|");
                objRequest.Append(((int)RequestHeader.GroupId) + "=" + sGroupId);
                objRequest.Append("|");
                // With nId 3 and flag "U", the literal part reads "nId=3|Flag=U|FromDate=...",
                // placed between the numeric header pairs.
                objRequest.Append("nId=" + nId);
                objRequest.Append("|");
                objRequest.Append("Flag=" + sFlag);
                objRequest.Append("|");
                objRequest.Append("FromDate=" + sFromDate);
                objRequest.Append("|");
                objRequest.Append("ToDate=" + sToDate);
                objRequest.Append("|");
                objRequest.Append("Subject=" + sSubCategoryId);
                objRequest.Append("|");
                objRequest.Append(((int)RequestHeader.TokenId) + "=" + sTokenId);
                objRequest.Append("|");
                objRequest.Append(((int)RequestHeader.TemplateId) + "=" + sTemplateId);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("MyMailbox.cs", "CreateclientInboxRequest", ex);
            }

            return objRequest.ToString();
        }

          /// <summary>
        /// Method  for my mails
        /// </summary>
        private string CreateSubjectCategoryRequest(string sTemplateId, string sTokenId)
        {
            // Yields just two pairs. For example, token "abc" and template "7" give the TokenId
            // header number followed by "=abc|", then the TemplateId header number followed by
            // "=7".
            StringBuilder objRequest = new StringBuilder();
            try
            {
                objRequest.Append(((int)RequestHeader.TokenId) + "=" + sTokenId);
                objRequest.Append("|");
                objRequest.Append(((int)RequestHeader.TemplateId) + "=" + sTemplateId);
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("MyMailbox.cs", "CreateSubjectCategoryRequest", ex);
            }

            return objRequest.ToString();
        }
        #endregion   
    }
}
