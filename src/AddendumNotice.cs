using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using C1.Silverlight;
using IxtaVel.Common;
using IxtaVel.BL;
using System.Runtime.Serialization.Json;

namespace IxtaVel
{
    public partial class AddendumNotice : C1Window
    {
       #region Private Variables
        /// <summary>
        /// Static, so the position is shared by every AddendumNotice window and survives between
        /// windows. SetControls pulls it back to 0 when it runs past the end of the current list.
        /// </summary>
        private static int _currentNotice=0;
        private string[] _noticeIdArray;
        private string[] _noticeArray;
        private string[] _noticeTitleArray;
        #endregion

        #region Bindable Fields For Page Setup
        /// <summary>
        /// A Dictionary of ItemsSource to be used by the various Lists and Grids in the ChildWindow
        /// </summary>
        private Dictionary<string, System.Collections.IEnumerable> _bindableDataSources;
        public Dictionary<string, System.Collections.IEnumerable> BindableDataSources
        {
            get { return _bindableDataSources; }
            set { _bindableDataSources = value; }
        }
        #endregion
        
        #region Constructor
        public AddendumNotice()
        {
            InitializeComponent();
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Calls the service to get the Addendum details
        /// </summary>
        public void ShowNotice()
        {
            BL.AddendumNotice objAddendum = new BL.AddendumNotice();
            objAddendum.GetAcceptedNoticeCompleted += new EventHandler<AddendumNoticeEventArgs>(objAddendum_GetAcceptedNoticeCompleted);
            objAddendum.GetAcceptedNoticeStatus();
        }
        #endregion


        #region Event Handlers

        /// <summary>
        /// On completion from the service which gives information about the accepted 
        /// notices, the function shows the child window
        /// </summary>
        /// <param name="sender">BL.AddendumNotice</param>
        /// <param name="e">AddendumNoticeEventArgs</param>
        void objAddendum_GetAcceptedNoticeCompleted(object sender, AddendumNoticeEventArgs e)
        {
            if (e.ResponseStatus)
            {
                // Show runs before the data is copied in, so the window is briefly visible with
                // empty fields.
                CenterOnScreen();

                Show();
                _bindableDataSources = e.BindableDataSources;

                SetFields();

                SetControls();

                btnAccept.Focus();
            }
        }

        /// <summary>
        /// Function to invoke save notice service
        /// </summary>
        /// <param name="sender">object of type System.Object</param>
        /// <param name="e">object of type System.Windows.RoutedEventArgs</param>
        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            SaveNoticeStatusDetails();
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Function to Set Array Variables
        /// </summary>
        private void SetFields()
        {
            // The three arrays are parallel: the same index gives a notice's text, its id and its
            // title. The keys must match the ones the service puts in the dictionary, and a
            // missing key throws here.
            _noticeArray = (string[])_bindableDataSources["Notice List"];
            _noticeIdArray = (string[])_bindableDataSources["Notice ID List"];
            _noticeTitleArray = (string[])_bindableDataSources["Notice Title List"];
        }
        /// <summary>
        /// Function to show contents in the controls of the form
        /// </summary>
        private void SetControls()
        {
            // Puts the index back in range after the last notice is removed or after an older
            // window left it high. For example, with 3 notices at index 2, accepting one leaves 2
            // notices, and the index goes back to 0.
            if (_currentNotice > _noticeIdArray.Length - 1)
            {
                _currentNotice = 0;
            }

            if (_currentNotice == 0)
            {
                btnPrevious.IsEnabled = false;
            }
            else
            {
                btnPrevious.IsEnabled = true;
            }

            // Using >= also disables Next when only one notice is left (Length - 1 is 0).
            if (_currentNotice >= _noticeIdArray.Length - 1)
            {
                btnNext.IsEnabled = false;
            }
            else
            {
                btnNext.IsEnabled = true;
            }

            // The index starts at 0 but the page number shown starts at 1, so index 2 shows page
            // "3 of N".
            txtCurrentPage.Text = (_currentNotice + 1).ToString();
            txtTotalPage.Text = _noticeIdArray.Count().ToString();
            txtNoticeTitle.Text = _noticeTitleArray[_currentNotice];
            txtNoticeDescription.Text = _noticeArray[_currentNotice];
        }

        /// <summary>
        /// Calls the service to Save notice status
        /// </summary>
        private void SaveNoticeStatusDetails()
        {
            BL.AddendumNotice objAddendum = new BL.AddendumNotice();
            // The action code "A" is sent with the notice id shown on screen when the user presses
            // Accept.
            string nAction = "A";
            objAddendum.SaveNoticeStatusCompleted += new EventHandler<AddendumNoticeEventArgs>(objAddendum_SaveNoticeStatusCompleted);
            objAddendum.SaveNoticeStatusDetails(_noticeIdArray[_currentNotice], nAction);
        }
        /// <summary>
        /// Function to remove the accepted notice from the arrays
        /// and set controls accordingly
        /// </summary>
        /// <param name="sender">BL.AddendumNotice</param>
        /// <param name="e">AddendumNoticeEventArgs</param>
        void objAddendum_SaveNoticeStatusCompleted(object sender, AddendumNoticeEventArgs e)
        {
            if (e.ResponseStatus)
            {
                // All three arrays lose the same index, so they stay lined up. The list is rebuilt
                // because an array cannot shrink.
                List<string> _tempList = new List<string>(_noticeArray);
                _tempList.RemoveAt(_currentNotice);
                _noticeArray = _tempList.ToArray<string>();

                _tempList = new List<string>(_noticeIdArray);
                _tempList.RemoveAt(_currentNotice);
                _noticeIdArray = _tempList.ToArray<string>();

                _tempList = new List<string>(_noticeTitleArray);
                _tempList.RemoveAt(_currentNotice);
                _noticeTitleArray = _tempList.ToArray<string>();

                // _tempList now holds the titles, so a count of 0 means every notice has been
                // accepted and the window closes.
                if (_tempList.Count == 0)
                {
                    this.Close();
                }
                else
                    SetControls();
            }
            else
            {
                FTSLMessageBox.Show("There was an error saving", "Error");
            }
        }

        void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            // This can't go below 0 because btnPrevious is disabled at index 0.
            _currentNotice--;
            SetControls();
        }

        void btnNext_Click(object sender, RoutedEventArgs e)
        {
            _currentNotice++;
            SetControls();
        }
        #endregion
    }
}
