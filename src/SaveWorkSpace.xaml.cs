using System;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Browser;

namespace IxtaVel
{
    /// <summary>
    /// Prompts the user to enter text and presents standard OK and Cancel
    /// buttons.
    /// </summary>
    public partial class SaveWorkSpace : C1.Silverlight.C1Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SaveWorkSpace"/> class.
        /// </summary>
        public SaveWorkSpace()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the input text.
        /// </summary>
        /// <value>The input text.</value>
        public string WorkSpaceName
        {
            // Surrounding whitespace is trimmed. Because of the TextChanged handler the name is
            // upper case.
            get
            {
                return tboxWorkSpaceName.Text.Trim();
            }
        }


        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            validationsummary.Errors.Clear();
            // The pattern also matches the empty string, so the emptiness check has to follow it
            // rather than be replaced by it. Anything other than ASCII letters and digits is
            // rejected, including inner spaces.
            Regex regEx = new Regex("^[A-Za-z0-9]*$");
            if (!regEx.IsMatch(tboxWorkSpaceName.Text.Trim()))
            {
                validationsummary.Errors.Add(new ValidationSummaryItem() { MessageHeader = "Invalid value", Message = tboxWorkSpaceName.Text + " name contains invalid characters" });
                tboxWorkSpaceName.Focus();
            }

            else if (tboxWorkSpaceName.Text.Trim() == string.Empty)
            {
                validationsummary.Errors.Add(new ValidationSummaryItem() { MessageHeader = "Invalid value", Message = "Name cannot be empty" });
                tboxWorkSpaceName.Focus();
            }
            else if (tboxWorkSpaceName.Text.Trim().ToLower() == "SystemDefault".ToLower())
            {
                validationsummary.Errors.Add(new ValidationSummaryItem() { MessageHeader = "Invalid value", Message = "Default work space cannot be replaced" });
                tboxWorkSpaceName.Focus();
            }
            
            else this.DialogResult = MessageBoxResult.OK;
        }

        /// <summary>
        /// Handles the Click event of the CancelButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = MessageBoxResult.Cancel;
        }

        private void tboxWorkSpaceName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Forces upper case. Assigning Text raises TextChanged again, but the second pass
            // leaves the text unchanged, so it stops there.
            string text = tboxWorkSpaceName.Text.ToUpper();
            int iCaret = tboxWorkSpaceName.SelectionStart;
            tboxWorkSpaceName.Text = text;
            // Setting Text moves the caret, so it is put back where it was to let typing continue.
            tboxWorkSpaceName.SelectionStart = iCaret;
        }

        private void C1Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Escape cancels the dialog, the same as the Cancel button.
                if(e.Key == Key.Escape)
                {
                    this.DialogResult = MessageBoxResult.Cancel;
                }
                
            }
            catch (Exception)
            {

            }
        }
    }
}
