/*
 * A dialog that lists the unsaved work items and the changed workspace, each preselected, so they
 * can be named and saved before logout. OK validates the selected Profile, Column View and
 * WorkSpace entries into validationsummary, collecting every error before deciding. Only when none
 * fail is each selected Profile or Column View sent as a WorkItem through the MVVM Light
 * Messenger; the pending list in WorkItemManager is then cleared and the workspace is saved
 * through WSManager. The dialog then closes with OK, either at once or after the user confirms a
 * message. Cancel and Escape close it with Cancel, and name boxes force uppercase.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using IxtaVel.Common;
using System.Linq;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight.Messaging;

namespace IxtaVel
{
    public partial class SaveOnLogout : C1.Silverlight.C1Window
    {
        /// <summary>
        /// The two flags choose which rows appear: the pending work items, a workspace row, or
        /// both. With both false the list is empty and OK does nothing.
        /// </summary>
        public SaveOnLogout(bool bIsWorkSpaceChanged, bool bIsWorkItemsToSave)
        {
            InitializeComponent();

            List<SaveOnLogoutObject> lstWrkItms = new List<SaveOnLogoutObject>();

            if (bIsWorkItemsToSave)
            {
                foreach (WorkItem wItem in WorkItemManager.LstOfWorkItemsToSave)
                {
                    // A new profile, with ItemId "0" or "100", gets a blank name so the user has
                    // to type one. The WorkItem in the shared WorkItemManager list is changed too,
                    // not only this row.
                    if (wItem.Type == "Profile")
                        if (wItem.ItemId == "0" || wItem.ItemId == "100")
                            wItem.Name = string.Empty;

                    // Every row starts selected and carries UId, ItemId and MaxLength, so the
                    // WorkItem rebuilt on OK matches the original.
                    lstWrkItms.Add(new SaveOnLogoutObject() { 
                        UId = wItem.UId, ItemId = wItem.ItemId, 
                        Type = wItem.Type, Name = wItem.Name, IsSelected = true ,
                        MaxLength = wItem.MaxLength});
                }
            }

            // The workspace row has no UId or ItemId. Its name is blank while "SystemDefault" is
            // active, so a new name has to be entered, and it carries a MaxLength of 10.
            if (bIsWorkSpaceChanged)
                lstWrkItms.Add(new SaveOnLogoutObject() { Type = "WorkSpace", IsSelected = true ,
                    Name = (WSManager.ActiveWorkSpace == "SystemDefault") ? "" : WSManager.ActiveWorkSpace,
                    MaxLength = 10});

            // OK reads this list back from ItemsSource, so the edits made through bindings are
            // what gets validated.
            itemsControlSaveItems.ItemsSource = lstWrkItms;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = MessageBoxResult.Cancel;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cleared on each click, so the summary only shows errors from the current
                // attempt.
                validationsummary.Errors.Clear();

                //Validation for all Work Items
                List<SaveOnLogoutObject> lstWrkDataItems = itemsControlSaveItems.ItemsSource.Cast<SaveOnLogoutObject>().ToList();
                

                // With nothing selected the click does nothing and the dialog stays open.
                if (lstWrkDataItems.Where(x => x.IsSelected == true).Count() > 0)
                {    
                    bool bIsErrorExists = false;
                    bool bIsErrorExistsInWkSpace = false;

                    // There is at most one workspace row; the result is null when that row is
                    // absent or not selected.
                    SaveOnLogoutObject objWorkSpace = lstWrkDataItems.Where(x => x.Type == "WorkSpace" && x.IsSelected == true).FirstOrDefault();

                    #region Validation for all Saved Items
                    #region Type - Profile and Column View
                    List<SaveOnLogoutObject> lstWrkItems = lstWrkDataItems.Where(x => (x.Type == "Profile" || x.Type == "Column View") && x.IsSelected == true).ToList<SaveOnLogoutObject>();

                    if (lstWrkItems != null)
                    {
                        // Allows letters, digits, underscore, ampersand and hyphen. "Q1_R&D"
                        // matches, but "MY PROFILE" fails, because Trim removes only outer spaces.
                        var elemMatch = new Regex("^[A-Za-z0-9_&-]*$");

                        //Showing All Validation Errors Related to Saved Items
                        foreach (SaveOnLogoutObject wrkItem in lstWrkItems)
                        {
                            if (wrkItem.Type == "Profile")
                            {
                                // Each check adds its own message and only sets the flag, so one
                                // blank profile can show several errors at once.
                                if (String.IsNullOrWhiteSpace(wrkItem.Name))
                                {
                                    validationsummary.Errors.Add(new ValidationSummaryItem()
                                    {
                                        MessageHeader = wrkItem.Type,
                                        Message = ConfigManager.dMsgMaster["NNSL105"]
                                    });
                                    bIsErrorExists = true;
                                }

                                // A null Name is flagged by the check above but still throws here
                                // when Trim is called; the catch then logs it. An empty or blank
                                // name passes this regex, because * allows zero characters, so
                                // the check above refuses it.
                                if (!elemMatch.IsMatch(wrkItem.Name.Trim()))
                                {
                                    validationsummary.Errors.Add(new ValidationSummaryItem()
                                    {
                                        MessageHeader = wrkItem.Type,
                                        Message = ConfigManager.dMsgMaster["NNSL195"]
                                    });
                                    bIsErrorExists = true;
                                }
                              
                                //If the workitem is new check if any profile with the same name exist
                                if (wrkItem.ItemId == "0" || wrkItem.ItemId == "100")
                                {
                                    // KeyValuePair is a struct, so when no match is found
                                    // FirstOrDefault returns the default pair, whose Value is
                                    // null. The match is exact and case-sensitive on the trimmed
                                    // name.
                                    KeyValuePair<string, string> pair = User.ProfileList.FirstOrDefault(x => x.Value == wrkItem.Name.Trim());
                                    if (pair.Value != null)
                                    {
                                        validationsummary.Errors.Add(new ValidationSummaryItem()
                                        {
                                            MessageHeader = wrkItem.Type,
                                            Message = ConfigManager.dMsgMaster["PR5"]
                                        });
                                        bIsErrorExists = true;
                                    }
                                }
                                
                            }

                            // Column View names are only required to be non-blank; no character or
                            // duplicate check is made.
                            if (wrkItem.Type == "Column View")
                            {
                                if (String.IsNullOrWhiteSpace(wrkItem.Name))
                                {
                                    validationsummary.Errors.Add(new ValidationSummaryItem()
                                    {
                                        MessageHeader = wrkItem.Type,
                                        Message = ConfigManager.dMsgMaster["NNSL106"]
                                    });
                                    bIsErrorExists = true;
                                }
                            }

                        }
                    }
                    #endregion
                    #endregion

                    #region Validation for WorkSpace
                    if (objWorkSpace != null)
                    {
                        // A non-empty name goes on to the checks. An empty name makes the second
                        // operand false ("" is not "systemdefault") and falls to the else branch.
                        // A null name throws on ToLower, and the catch logs it.
                        if (!String.IsNullOrEmpty(objWorkSpace.Name) || objWorkSpace.Name.ToLower() == "SystemDefault".ToLower())
                        {
                            // Only letters and digits are allowed, so "WS 2" and "WS_2" are both
                            // refused.
                            var wSpaceElemMatch = new Regex("^[A-Za-z0-9]*$");
                            if (!wSpaceElemMatch.IsMatch(objWorkSpace.Name.Trim()))
                            {
                                validationsummary.Errors.Add(new ValidationSummaryItem()
                                {
                                    MessageHeader = objWorkSpace.Type,
                                    Message = objWorkSpace.Type + " name contains invalid characters"
                                });
                                bIsErrorExistsInWkSpace = true;
                            }
                            // A name of spaces only gets past the gate above and the regex,
                            // because "   " trimmed is "" and * allows zero characters. This check
                            // catches it.
                            if (objWorkSpace.Name.Trim() == string.Empty)
                            {
                                validationsummary.Errors.Add(new ValidationSummaryItem()
                                {
                                    MessageHeader = objWorkSpace.Type,
                                    Message = "Name cannot be empty"
                                });
                                bIsErrorExistsInWkSpace = true;
                            }

                            // The comparison ignores case, so the uppercase "SYSTEMDEFAULT" that
                            // tboxName produces is refused as well.
                            if (objWorkSpace.Name.Trim().ToLower() == "SystemDefault".ToLower())
                            {
                                validationsummary.Errors.Add(new ValidationSummaryItem()
                                {
                                    MessageHeader = objWorkSpace.Type,
                                    Message = "Default work space cannot be replaced"
                                });
                                bIsErrorExistsInWkSpace = true;
                            }
                        }
                        else
                        {
                            validationsummary.Errors.Add(new ValidationSummaryItem()
                            {
                                MessageHeader = objWorkSpace.Type,
                                Message = objWorkSpace.Type + " name cannot be empty"
                            });
                            // Leaves at once. Any profile errors already added stay visible, and
                            // nothing is saved.
                            return;
                        }
                    }
                    #endregion

                    // Saving starts only when every selected Profile, Column View and WorkSpace
                    // entry has passed.
                    if (!bIsErrorExists && !bIsErrorExistsInWkSpace)
                    {
                        List<WorkItem> lstSaveItems = new List<WorkItem>();
                        foreach (SaveOnLogoutObject wrkItem in lstWrkDataItems)
                        {
                            if (wrkItem.IsSelected && (wrkItem.Type == "Profile" || wrkItem.Type == "Column View"))
                            {
                                // A fresh WorkItem is built from the edited row and broadcast
                                // through Messenger.Default.Send; recipients registered for
                                // WorkItem handle the actual save.
                                WorkItem wItem = new WorkItem()
                                  {
                                      UId = wrkItem.UId,
                                      ItemId = wrkItem.ItemId,
                                      Type = wrkItem.Type,
                                      Name = wrkItem.Name,
                                      IsSelected = wrkItem.IsSelected,
                                      MaxLength = wrkItem.MaxLength
                                  };


                                //sending save item details to particular panel...
                                Messenger.Default.Send<WorkItem>(wItem);

                                wItem = null;
                               
                            }
                        }

                        //Clear all the Save Items...
                        WorkItemManager.ClearItems();


                        // The pending items have been cleared by now, whatever the workspace
                        // outcome. When the chosen name equals the active workspace, and that is
                        // not "SystemDefault", SaveWorkSpace receives null; otherwise it receives
                        // the entered name.
                        if (objWorkSpace != null)
                        {
                            if (WSManager.ActiveWorkSpace == objWorkSpace.Name && WSManager.ActiveWorkSpace != "SystemDefault")
                                WSManager.SaveWorkSpace(null, false, true);
                            else
                                WSManager.SaveWorkSpace(objWorkSpace.Name, false, true);

                            if (objWorkSpace.Name.ToLower() == "SystemDefault".ToLower())
                            {
                                this.DialogResult = MessageBoxResult.OK;
                            }
                            else
                            {                               
                                // The dialog stays open until the user acknowledges the message;
                                // WorkSpaceSaved then sets the OK result.
                                MELBERENMessageBox.Show(
                                        "Changes saved successfully",
                                        "Save Your Work",
                                        C1.Silverlight.C1MessageBoxButton.OK,
                                        new Action<MessageBoxResult>(WorkSpaceSaved));                        
                            }
                        }
                        else
                        {
                            MELBERENMessageBox.Show(
                                    "Changes saved successfully",
                                    "Save Your Work",
                                    C1.Silverlight.C1MessageBoxButton.OK,
                                    new Action<MessageBoxResult>(WorkSpaceSaved));   
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("SaveOnLogout.cs", "OKButton_Click", ex);
            }
        }

        /// <summary>
        /// Only OK closes the dialog; any other result leaves it open.
        /// </summary>
        void WorkSpaceSaved(MessageBoxResult result)
        {
            if (result == MessageBoxResult.OK)
                this.DialogResult = MessageBoxResult.OK;
        }

        /// <summary>
        /// Typing "abc" gives "ABC". Replacing Text would otherwise leave the caret at the start,
        /// so it is moved to the end to let typing continue.
        /// </summary>
        private void tboxName_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tbText = sender as TextBox;

            tbText.Text = tbText.Text.ToUpper();
            tbText.SelectionStart = tbText.Text.Length;
        }

        /// <summary>
        /// Escape closes the dialog with Cancel, like the Cancel button. Any exception while doing
        /// so is swallowed.
        /// </summary>
        private void C1Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    this.DialogResult = MessageBoxResult.Cancel;
                }
            }
            catch (Exception) { }
        }
    }
}
