using System;
using System.Collections;
using System.Reflection;
using System.Windows;
using IxtaVel.BL;
using IxtaVel.Common;

namespace IxtaVel
{
    /// <summary>
    /// My mailbox (menu 239): the mail categories, the inbox with its unread count, and a form that
    /// sends a mail to the admin, over the service calls of <see cref="IxtaVel.BL.MyMailbox"/>.
    /// </summary>
    public partial class MyMailbox : FTUserControl
    {
        #region Variables

        private IxtaVel.BL.MyMailbox objMailbox = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Asks for the categories and the inbox at once; both fill the view when they arrive.
        /// </summary>
        public MyMailbox()
        {
            InitializeComponent();
            try
            {
                objMailbox = new IxtaVel.BL.MyMailbox();
                objMailbox.GetSubjectCategoryCompleted += new EventHandler<MyMailboxEventArgs>(objMailbox_GetSubjectCategoryCompleted);
                objMailbox.GetClientInboxDetailsCompleted += new EventHandler<MyMailboxEventArgs>(objMailbox_GetClientInboxDetailsCompleted);
                objMailbox.InsertClientMailsCompleted += new EventHandler<MyMailboxEventArgs>(objMailbox_InsertClientMailsCompleted);
                DefaultFocusElement = txtContent;
                objMailbox.GetSubjectCategory();
                LoadInbox();
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("MyMailbox.xaml.cs", "MyMailbox", ex);
            }
        }

        #endregion

        #region Events

        private void objMailbox_GetSubjectCategoryCompleted(object sender, MyMailboxEventArgs e)
        {
            IEnumerable lstCategories;
            if (e != null && e.BindableDataSources.TryGetValue("TBData", out lstCategories))
                cmbCategory.ItemsSource = lstCategories;
        }

        /// <summary>
        /// Shows the mails and the unread count; a failed call leaves the previous list.
        /// </summary>
        private void objMailbox_GetClientInboxDetailsCompleted(object sender, MyMailboxEventArgs e)
        {
            IEnumerable lstMails;
            if (e != null && e.BindableDataSources.TryGetValue("TBData", out lstMails))
            {
                dgInbox.ItemsSource = lstMails;
                txtUnreadCount.Text = "Unread: " + e.UnReadCount;
            }
        }

        private void objMailbox_InsertClientMailsCompleted(object sender, MyMailboxEventArgs e)
        {
            if (e != null && e.ResponseStatus)
            {
                txtStatus.Text = "Mail sent.";
                txtContent.Text = string.Empty;
                LoadInbox();
            }
            else
                txtStatus.Text = "The mail could not be sent.";
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LoadInbox();
        }

        /// <summary>
        /// Sends the typed text under the chosen category; both are required.
        /// </summary>
        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cmbCategory.SelectedItem == null)
                    txtStatus.Text = "Select a subject.";
                else if (string.IsNullOrWhiteSpace(txtContent.Text))
                    txtStatus.Text = "Enter the message.";
                else
                    objMailbox.InsertClientMails(0, GetColumnValue(cmbCategory.SelectedItem, "nSubCategoryId"), txtContent.Text.Trim());
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("MyMailbox.xaml.cs", "btnSend_Click", ex);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// All mails of every category and date (flag "A").
        /// </summary>
        private void LoadInbox()
        {
            objMailbox.GetClientInboxDetails(0, "A", string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// A column of a row made by DataSourceCreator.
        /// </summary>
        private static string GetColumnValue(object objRow, string strColumn)
        {
            PropertyInfo objProperty = objRow.GetType().GetProperty(DataSourceCreator.ToPropertyName(strColumn));
            return objProperty == null ? string.Empty : Convert.ToString(objProperty.GetValue(objRow, null));
        }

        #endregion
    }
}
