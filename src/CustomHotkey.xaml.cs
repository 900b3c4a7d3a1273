/*
 * Edits hotkey templates. Once a session check succeeds, a HotkeyTemplate object is filled and
 * bound as DataContext. Each button validates where needed, asks a Yes/No question, and runs the
 * matching HotkeyTemplate operation from the answer callback. isModified records unsaved edits:
 * adding, editing or resetting a hotkey, or typing a new template name. It triggers a save prompt
 * when another template is picked or the control unloads; a prompt raised by a template change
 * saves a snapshot held in oldObjTemplate, and the save result arrives later through the
 * HotkeyTemplateSaved event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using IxtaVel.Common;

namespace IxtaVel
{
    public partial class CustomHotkey : FTUserControl
    {

        #region Variables

        /// <summary>
        /// The live template bound as DataContext; every button acts on it.
        /// </summary>
        HotkeyTemplate objTemplate;
        CheckSession checkSession;
        ValidationWindow winvalidation;
        /// <summary>
        /// Set only when a template change raises the save prompt, and cleared after a save
        /// completes or the prompt is declined.
        /// </summary>
        HotkeyTemplate oldObjTemplate = null;
        /// <summary>
        /// Letters and digits typed into the template combo, collected until it loses focus.
        /// </summary>
        string newTemplate = string.Empty;
        bool isModified = false;

        #endregion

        #region Constructor

        public CustomHotkey()
        {
            InitializeComponent();
            objTemplate = new HotkeyTemplate();
            checkSession = new CheckSession();
            winvalidation = new ValidationWindow(LayoutRoot, 450, 200, ConfigManager.dMsgMaster["NNSL292"]);
            checkSession.evChkSession += new CheckSession.ChkSession(checkSession_evChkSession);
            // The progress bar stays up until the session check answers.
            progressBarHotkeys.Show();
            checkSession.checkSession();
        }

        #endregion

        void checkSession_evChkSession(bool bResult)
        {
            // On a failed check the lists are not filled and no DataContext is set, but the
            // progress bar still closes.
            if (bResult)
            {
                objTemplate.FillLists();
                DataContext = objTemplate;
            }            
            progressBarHotkeys.Hide();
        }

        #region Add

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Add and Edit both validate first; on errors the validation window opens by the
            // clicked button and no prompt appears.
            objTemplate.ValidateHotkeyTemplate();
            if (objTemplate.HasErrors)
            {
                winvalidation.DisplayValidation(Anchor.BottomLeft, btnAdd, Anchor.BottomLeft, true, 0);                
            }
            else
            {
                // The confirmation names the target as parent menu header, "->", then child menu
                // header, for example "File->Open".
                FTSLMessageBox.Show(ConfigManager.dMsgMaster["NNSL284"] 
                    + objTemplate.SelectedParentMenu.MenuHeader + "->" + objTemplate.SelectedChildMenu.MenuHeader, 
                    ConfigManager.dMsgMaster["NNSL292"], IxtaVel.Common.FTSLMessageBoxType.YesNo, AddHotkeyToMenu);
            }
        }

        private void AddHotkeyToMenu(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                objTemplate.AddHotkeyToMenu();
                isModified = true;
            }
        }

        #endregion

        #region Combo events

        private void cmbTemplates_KeyDown(object sender, KeyEventArgs e)
        {
            // Digit keys arrive as D0–D9 or NumPad0–NumPad9 and are reduced to the digit, so
            // Key.D5 adds "5" and Key.NumPad3 adds "3". Letter keys add their upper-case name, so
            // typing T then 1 builds "T1". Any other key is ignored.
            if ((e.Key >= System.Windows.Input.Key.D0) && (e.Key <= System.Windows.Input.Key.D9) || ((e.Key >= System.Windows.Input.Key.NumPad0) && (e.Key <= System.Windows.Input.Key.NumPad9)))
                newTemplate += e.Key.ToString().Replace("D", "").Replace("NumPad", "");
            else if ((e.Key >= System.Windows.Input.Key.A) && (e.Key <= System.Windows.Input.Key.Z))
                newTemplate += e.Key;
        }

        private void cmbTemplates_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty buffer means nothing was typed, so losing focus without typing adds no
            // template.
            if (!string.IsNullOrEmpty(newTemplate))
            {
                isModified = true;
                objTemplate.AddNewTemplate(newTemplate);
                newTemplate = string.Empty;
            }
        }

        #endregion

        #region Reset

        private void btnResetTemplate_Click(object sender, RoutedEventArgs e)
        {
            // The prompt appends the selected template's key to the message.
            FTSLMessageBox.Show(ConfigManager.dMsgMaster["NNSL288"] + " " + objTemplate.SelectedTemplate.Key, ConfigManager.dMsgMaster["NNSL292"], IxtaVel.Common.FTSLMessageBoxType.YesNo, Reset);
        }

        private void Reset(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                objTemplate.DeleteHotkeyForMenu();
                isModified = true;
            }
        }

        #endregion

        #region Edit

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            objTemplate.ValidateHotkeyTemplate();
            if (objTemplate.HasErrors)
            {
                winvalidation.DisplayValidation(Anchor.BottomLeft, btnEdit, Anchor.BottomLeft, true, 0);
            }
            else
            {
                FTSLMessageBox.Show(ConfigManager.dMsgMaster["NNSL288"], ConfigManager.dMsgMaster["NNSL292"], IxtaVel.Common.FTSLMessageBoxType.YesNo, Edit);
            }
        }

        private void Edit(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                objTemplate.ModifyHotkeyForMenu();
                isModified = true;
            }
        }

        #endregion

        #region Save

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Save goes through SaveChanges, which saves the live template unless a snapshot is
            // waiting in oldObjTemplate.
            FTSLMessageBox.Show(ConfigManager.dMsgMaster["NNSL288"], ConfigManager.dMsgMaster["NNSL292"], IxtaVel.Common.FTSLMessageBoxType.YesNo, SaveChanges);
        }

        #endregion

        #region Delete

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            objTemplate.ValidateHotkeyForDelete();
            if (objTemplate.HasErrors)
            {
                winvalidation.DisplayValidation(Anchor.BottomLeft, btnDelete, Anchor.BottomLeft, true, 0);
            }
            else
            {
                FTSLMessageBox.Show(ConfigManager.dMsgMaster["NNSL290"], ConfigManager.dMsgMaster["NNSL292"], IxtaVel.Common.FTSLMessageBoxType.YesNo, DeleteTemplate);
            }
        }

        /// <summary>
        /// Deleting a template does not set isModified, so it raises no later save prompt.
        /// </summary>
        private void DeleteTemplate(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                objTemplate.DeleteTemplate();
            }
        }

        private void cmbTemplates_SelectedItemChanged(object sender, C1.Silverlight.PropertyChangedEventArgs<object> e)
        {
            try
            {
                // A null new value, such as a cleared selection, skips the prompt.
                if (e.NewValue != null)
                {
                    if (isModified)
                    {
                        // The snapshot is taken now because the answer arrives later, in
                        // SaveChanges, which saves this object rather than objTemplate.
                        oldObjTemplate = new HotkeyTemplate(objTemplate);
                        FTSLMessageBox.Show(ConfigManager.dMsgMaster["NNSL285"], ConfigManager.dMsgMaster["NNSL292"], IxtaVel.Common.FTSLMessageBoxType.YesNo, SaveChanges);
                    }

                }
            }
            catch(Exception ex)
            {
                LogManager.WriteErrorLog("CustomHotkey.xaml.cs", "cmbTemplates_SelectedItemChanged", ex.ToString());
            }
        }
        
        #endregion

        private void SaveChanges(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                if (oldObjTemplate == null)
                    objTemplate.Save();
                else
                    oldObjTemplate.Save();
                // Removing first keeps a single handler attached however many saves are made. It
                // is attached after Save is called; the completion comes later, with the site's reply.
                objTemplate.HotkeyTemplateSaved -= new HotkeyTemplate.HotkeyTemplateSaveComplete(objTemplate_HotkeyTemplateSaved);
                objTemplate.HotkeyTemplateSaved += new HotkeyTemplate.HotkeyTemplateSaveComplete(objTemplate_HotkeyTemplateSaved);
                isModified = false;
            }
            else
                // A No drops the copy too, so the next save uses the live template.
                oldObjTemplate = null;
        }

        void objTemplate_HotkeyTemplateSaved(bool bSuccess)
        {
            string strMessage = string.Empty;
            // Picks message NNSL294 for success and NNSL295 for failure, and drops the snapshot
            // either way so later saves use the live template.
            if(bSuccess)
                strMessage = ConfigManager.dMsgMaster["NNSL294"];
            else
                strMessage = ConfigManager.dMsgMaster["NNSL295"];
            oldObjTemplate = null;
            FTSLMessageBox.Show(strMessage, ConfigManager.dMsgMaster["NNSL292"], IxtaVel.Common.FTSLMessageBoxType.MessageBox);
        }


        private void btnResetAll_Click(object sender, RoutedEventArgs e)
        {
            FTSLMessageBox.Show(ConfigManager.dMsgMaster["NNSL289"], ConfigManager.dMsgMaster["NNSL292"], IxtaVel.Common.FTSLMessageBoxType.YesNo, ResetAll);
        }

        /// <summary>
        /// ResetAll, like DeleteTemplate, leaves isModified as it was.
        /// </summary>
        private void ResetAll(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                objTemplate.ResetAll();
            }
        }

        private void lstHotkeys_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Mirrors objTemplate.SelectedModifiers into lstModifiers as strings; when there are
            // none, the list keeps its previous selection.
            if (objTemplate.SelectedModifiers != null && objTemplate.SelectedModifiers.Count > 0)
            {
                List<string> modifiersCollection = new List<string>();
                foreach (var item in objTemplate.SelectedModifiers)
                    modifiersCollection.Add(item.ToString());

                // Clearing before the assignment removes the old selection; a null SelectedItems
                // is skipped.
                if (lstModifiers.SelectedItems != null)
                    lstModifiers.SelectedItems.Clear();
                lstModifiers.SelectedItems = modifiersCollection;
            }
        }

        private void FTUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unsaved edits raise the same save prompt when the control unloads; oldObjTemplate,
            // if set, is what gets saved.
            if (isModified)
            {
                FTSLMessageBox.Show(ConfigManager.dMsgMaster["NNSL285"], ConfigManager.dMsgMaster["NNSL292"], IxtaVel.Common.FTSLMessageBoxType.YesNo, SaveChanges);
            }
        }
    }
}
