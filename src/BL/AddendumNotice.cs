/*
 * Fetches the current user's notice lists and saves a notice's status through the WCF client, then
 * reports each result through a public event. Both operations take the same path. A public method
 * builds a pipe-separated key=value request from the User fields, encrypts it, subscribes to the
 * client's completion event and starts the async call. The completion handler passes the service's
 * event args to a new BackgroundWorker, whose DoWork builds an AddendumNoticeEventArgs; its
 * RunWorkerCompleted logs any error and raises the public event. Each call gets its own client and
 * worker.
 */
#region Namespace referred

using System;
using System.ComponentModel;
using System.Text;
using IxtaVel.Common;
using LanteTorWCF = IxtaVel.Common.LanteTorWCF;

#endregion

namespace IxtaVel.BL
{
    /// <summary>
    /// Once a worker finishes, subscribers always receive an AddendumNoticeEventArgs: the built
    /// result on success, or a new empty one when the worker reports an error.
    /// </summary>
    public class AddendumNotice
    {
        /// <summary>
        /// Delegate to handle Accept Notice
        /// </summary>
        public event EventHandler<AddendumNoticeEventArgs> GetAcceptedNoticeCompleted;

        /// <summary>
        /// Delegate to handle Save Notice
        /// </summary>
        public event EventHandler<AddendumNoticeEventArgs> SaveNoticeStatusCompleted;

        /// <summary>
        /// Function to get Accepted or Rejected Notice
        /// </summary>
        public void GetAcceptedNoticeStatus()
        {
            // A fresh client per call means the handler attached below belongs to this request
            // only and does not pile up on a shared client.
            WCFClient objClient = new WCFClient();

            //Create request template string for GetAcceptedorRejectedNotice service
            string userId = User.UserId;
            string groupId = User.GroupId;
            string sSITemplateID = User.SITemplateId;
            string sTokenID = User.OCToken;
            // For example, userId "u1", groupId "g1", token "t" and template "s" give
            // "64=AddendumNotice|67=u1|396=g1|7=t|5015=s", which is then passed to
            // CommonMethods.Encrypt.
            string strRequest = CommonMethods.Encrypt(CreateAcceptNoticeRequest(userId, groupId,sTokenID,sSITemplateID));
            // The handler is attached before the async call starts, so the completion cannot be
            // missed.
            objClient.GetAccepetdNoticeStatusCompleted += new EventHandler<LanteTorWCF.GetAccepetdNoticeStatusCompletedEventArgs>(objClient_GetAccepetdNoticeStatusCompleted);
            // The token goes out twice: inside the encrypted request under key 7, and as a
            // separate argument next to the transaction id.
            objClient.GetAccepetdNoticeStatusAsync(strRequest,User.OCToken,User.OCTransactionId);
        }

        /// <summary>
        /// The service's event args become the worker argument, so parsing the response happens in
        /// DoWork rather than in this callback.
        /// </summary>
        void objClient_GetAccepetdNoticeStatusCompleted(object sender, LanteTorWCF.GetAccepetdNoticeStatusCompletedEventArgs e)
        {
            BackgroundWorker bgwAcceptedNotice = new BackgroundWorker();
            bgwAcceptedNotice.DoWork += new DoWorkEventHandler(bgwAcceptedNotice_DoWork);
            bgwAcceptedNotice.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgwAcceptedNotice_RunWorkerCompleted);
            bgwAcceptedNotice.RunWorkerAsync(e);
        }

        /// <summary>
        /// When e.Error is set, e.Result is never read, because BackgroundWorker throws on reading
        /// Result after an error; subscribers get an empty args object instead.
        /// </summary>
        void bgwAcceptedNotice_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed call or worker is logged and reported as a failure.
            if (e.Error != null)
                LogManager.WriteErrorLog("AddendumNotice.cs", "bgwAcceptedNotice_DoWork", e.Error);
            if (GetAcceptedNoticeCompleted != null)
            {
                GetAcceptedNoticeCompleted(this, e.Error == null ? (AddendumNoticeEventArgs)e.Result : new AddendumNoticeEventArgs());
            }
        }

        void bgwAcceptedNotice_DoWork(object sender, DoWorkEventArgs e)
        {
            // A fresh args object per worker, so lists from an earlier or overlapping call never
            // leak into this one.
            AddendumNoticeEventArgs noticeAcceptedResponse = new AddendumNoticeEventArgs();
            // This is assigned before the table is read, so a response with no rows still returns
            // this empty object, with ResponseStatus not taken from the response.
            e.Result = noticeAcceptedResponse;
            // Any exception from here on, including one from reading Result of a failed call, ends
            // the worker with e.Error set, and the completed handler then reports an empty result.
            LanteTorWCF.GetAccepetdNoticeStatusCompletedEventArgs objAcceptedStatusArgs = e.Argument as LanteTorWCF.GetAccepetdNoticeStatusCompletedEventArgs;
            SLDataTable acceptedNotices = objAcceptedStatusArgs.Result.ResponseSLDataSet.Tables["0"];
            if (acceptedNotices.Rows.Count > 0)
            {
                // Only the row keyed "0" of the table keyed "0" is read; any further rows are
                // ignored.
                var objRow = acceptedNotices.Rows["0"];

                // Each column holds pipe-separated values in matching order; for "1|2|3" Split
                // gives three items, and an empty column still gives one empty item. Each list is
                // split on its own, so the three can differ in length if the server's lists do.
                string[] arrNotices = objRow["Notice List"].Split('|');
                string[] arrNoticeIds = objRow["Notice ID List"].Split('|');
                string[] arrNoticeTitles = objRow["Notice Title List"].Split('|');

                noticeAcceptedResponse.BindableDataSources.Add("Notice List", arrNotices);
                noticeAcceptedResponse.BindableDataSources.Add("Notice ID List", arrNoticeIds);
                noticeAcceptedResponse.BindableDataSources.Add("Notice Title List", arrNoticeTitles);
                // ResponseStatus is copied only when a row exists.
                noticeAcceptedResponse.ResponseStatus = objAcceptedStatusArgs.Result.ResponseStatus;
            }
        }

        /// <summary>
        /// Saves the status of one notice, sending noticeId and mode under their own key names; the
        /// result arrives through SaveNoticeStatusCompleted.
        /// </summary>
        public void SaveNoticeStatusDetails(string noticeId,string mode)
        {
            WCFClient objClient = new WCFClient();

            //Create request template string for GetAcceptedorRejectedNotice service
            string userId = User.UserId;
            string groupId = User.GroupId;
            string sSITemplateID = User.SITemplateId;
            string sTokenID = User.OCToken;
            string strRequest = CommonMethods.Encrypt(CreateSaveNoticeRequest(userId, groupId,noticeId,mode,sTokenID,sSITemplateID));
            objClient.SaveNoticeStatusDetailsCompleted += new EventHandler<LanteTorWCF.SaveNoticeStatusDetailsCompletedEventArgs>(objClient_SaveNoticeStatusDetailsCompleted);
            objClient.SaveNoticeStatusDetailsAsync(strRequest, User.OCToken, User.OCTransactionId);
        }

        void objClient_SaveNoticeStatusDetailsCompleted(object sender, LanteTorWCF.SaveNoticeStatusDetailsCompletedEventArgs e)
        {
            BackgroundWorker bgwSaveNotice = new BackgroundWorker();
            bgwSaveNotice.DoWork += new DoWorkEventHandler(bgwSaveNotice_DoWork);
            bgwSaveNotice.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgwSaveNotice_RunWorkerCompleted);
            bgwSaveNotice.RunWorkerAsync(e);
        }

        /// <summary>
        /// Works like bgwAcceptedNotice_RunWorkerCompleted: an error is logged and replaced with an
        /// empty args object, so e.Result is never read after a failure.
        /// </summary>
        void bgwSaveNotice_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                LogManager.WriteErrorLog("AddendumNotice.cs", "bgwSaveNotice_DoWork", e.Error);
            if (SaveNoticeStatusCompleted != null)
            {
                SaveNoticeStatusCompleted(this, e.Error == null ? (AddendumNoticeEventArgs)e.Result : new AddendumNoticeEventArgs());
            }
        }

        void bgwSaveNotice_DoWork(object sender, DoWorkEventArgs e)
        {
            LanteTorWCF.SaveNoticeStatusDetailsCompletedEventArgs objSaveNoticeArgs = e.Argument as LanteTorWCF.SaveNoticeStatusDetailsCompletedEventArgs;
            AddendumNoticeEventArgs saveNoticeResponse = new AddendumNoticeEventArgs();
            // If reading ResponseStatus throws, the completed handler discards this object and
            // reports an empty one.
            e.Result = saveNoticeResponse;
            saveNoticeResponse.ResponseStatus = objSaveNoticeArgs.Result.ResponseStatus;
        }

        #region Helper Functions

        /// <summary>
        /// Builds five key=value pairs in a fixed order joined by '|', with the first value fixed
        /// as "AddendumNotice"; a null argument adds nothing after its '='.
        /// </summary>
        private string CreateAcceptNoticeRequest(string userId, string groupId,string sTokenId,string sTemplateId)
        {
            StringBuilder sb = new StringBuilder();

            try
            {

                sb.Append("64" + "=" + "AddendumNotice");
                sb.Append("|");
                sb.Append("67" + "=" + userId);
                sb.Append("|");
                sb.Append("396" + "=" + groupId);
                sb.Append("|");
                sb.Append("7" + "=" + sTokenId);
                sb.Append("|");
                sb.Append("5015" + "=" + sTemplateId);
            }

            catch (Exception ex)
            {
                // On an exception, the text built so far is still returned.
                LogManager.WriteErrorLog("AddendumNotice.cs", "CreateAcceptNoticeRequest", ex);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Uses the same layout as CreateAcceptNoticeRequest but inserts the NoticeId and mode
        /// pairs after the key-396 pair, giving seven pairs; for example, noticeId "n1" and mode
        /// "m" add "NoticeId=n1|mode=m".
        /// </summary>
        private string CreateSaveNoticeRequest(string userId, string groupId,string noticeId,string mode, string sTokenId,string sTemplateId)
        {
            StringBuilder sb = new StringBuilder();

            try
            {

                sb.Append("64" + "=" + "AddendumNotice");
                sb.Append("|");
                sb.Append("67" + "=" + userId);
                sb.Append("|");
                sb.Append("396" + "=" + groupId);
                sb.Append("|");
                sb.Append("NoticeId=" + noticeId);
                sb.Append("|");
                sb.Append("mode=" + mode);
                sb.Append("|");
                sb.Append("7" + "=" + sTokenId);
                sb.Append("|");
                sb.Append("5015" + "=" + sTemplateId);
            }

            catch (Exception ex)
            {
                LogManager.WriteErrorLog("AddendumNotice.cs", "CreateAcceptNoticeRequest", ex);
            }
            return sb.ToString();
        }

        #endregion
    }
}
