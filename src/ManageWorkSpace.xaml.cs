/*
 * Dialog for choosing or deleting a saved workspace. On first load it selects the entry marked as
 * loaded, and the Delete button follows each entry's CanDelete flag. OK closes with OK only when
 * exactly one item is selected, while Cancel and Escape set Cancel. A delete needs a Yes answer,
 * is refused for the system default and the active workspace, and then reloads the list from
 * WSManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using C1.Silverlight;
using IxtaVel.Common;

namespace IxtaVel
{
    public partial class ManageWorkSpace : C1Window
    {
        public ManageWorkSpace()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(C1Window_Loaded);
        }

        public SavedWorkSpaceObject SelectedObject
        {
            get { return listboxSavedWorkSpaces.SelectedItem as SavedWorkSpaceObject; }
        }

        public List<SavedWorkSpaceObject> ItemsSource
        {
            // Builds a new list from the list box on every read, so changing it does not change
            // what is shown.
            get { return listboxSavedWorkSpaces.ItemsSource.Cast<SavedWorkSpaceObject>().ToList(); }
            set { listboxSavedWorkSpaces.ItemsSource = value; }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (listboxSavedWorkSpaces.SelectedItems.Count == 1)
            {
                this.DialogResult = MessageBoxResult.OK;
                Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = MessageBoxResult.Cancel;
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The same rule as CanDelete is checked again here, so a click on an undeletable entry
            // shows no prompt.
            if (this.SelectedObject != null && this.SelectedObject.FileName != "SystemDefault" && this.SelectedObject.FileName != WSManager.ActiveWorkSpace)
                FTSLMessageBox.Show("Do you want to delete the selected workspace?", "Delete", C1MessageBoxButton.YesNo, DeleteWorkSpace);
        }

        private void DeleteWorkSpace(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                // SelectedObject is read when the answer arrives, not when Delete was clicked.
                WSManager.DeleteWorkSpace(this.SelectedObject.FileName);
                this.ItemsSource = WSManager.SavedWorkSpaces;
            }
        }

        private void listboxSavedWorkSpaces_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only newly added items are looked at, so a pure deselection leaves the button as it
            // was.
            if (e.AddedItems.Count > 1)
            {
                this.DeleteButton.IsEnabled = false;
            }
            if (e.AddedItems.Count == 1)
            {
                // Only the last assignment counts: CanDelete already leaves out the loaded
                // workspace and the system default.
                this.DeleteButton.IsEnabled = !(e.AddedItems[0] as SavedWorkSpaceObject).IsLoaded;
                this.DeleteButton.IsEnabled = !((e.AddedItems[0] as SavedWorkSpaceObject).FileName == "SystemDefault");
                this.DeleteButton.IsEnabled = (e.AddedItems[0] as SavedWorkSpaceObject).CanDelete;
            }
        }

        private void C1Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Stops at the first loaded entry. The handler is then removed so a later Loaded event
            // does not reset the user's choice.
            foreach (SavedWorkSpaceObject item in listboxSavedWorkSpaces.Items) if (item.IsLoaded) { listboxSavedWorkSpaces.SelectedItem = item; break; }
            this.Loaded -= new RoutedEventHandler(C1Window_Loaded);
        }

        private void C1Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Escape sets DialogResult to Cancel, the same as the Cancel button. Other keys
                // are ignored.
                if (e.Key == Key.Escape)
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
