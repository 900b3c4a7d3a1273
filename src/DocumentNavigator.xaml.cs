/*
 * A window that lists the open documents as menu buttons and lets the keyboard pick one. The list
 * is built from UIManager.UIEntityList each time the window loads. Ctrl with Down or Tab moves the
 * selection forward, and Ctrl with Up or Shift moves it back. When C1Window_KeyUp sees Ctrl
 * released, it closes the window and brings the selected document to the front. Handlers are
 * hooked in the constructor, and the Loaded and scroll key handlers are unhooked on Closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using C1.Silverlight.Docking;
using IxtaVel.Common;
using C1.Silverlight;
using System.Collections.Generic;
using System.Linq;

namespace IxtaVel
{
    public partial class DocumentNavigator
    {
        /// <summary>
        /// Rebuilt on every Loaded and searched by SubMenuButton_Click, so it must be filled before
        /// any button can be clicked.
        /// </summary>
        List<MenuButton> menuButtons;

        public DocumentNavigator()
        {
            InitializeComponent();
            BindEvents();
        }

        private void DocumentNavigator_Loaded(object sender, RoutedEventArgs e)
        {
            menuButtons = new List<MenuButton>();

            foreach (UIEntity objUIEntity in UIManager.UIEntityList)
            {
                string strMenuId = objUIEntity.MenuId;
                // An id with an "@" suffix, such as "1001@2", is cut to "1001" for the menu
                // lookup. The full id is still kept as the button tag, so several open instances
                // of one menu stay distinct.
                if (strMenuId.Contains("@"))
                    strMenuId = strMenuId.Substring(0, strMenuId.IndexOf("@"));

                // Skips an entry only when its base id is 1001 or 1002 and its container is
                // hidden. Other ids, and 1001 or 1002 in a container that is not hidden, get a
                // button.
                if (!((strMenuId == "1001" && objUIEntity.UIContainer.DockMode != DockMode.Hidden)
                    || (strMenuId == "1002" && objUIEntity.UIContainer.DockMode != DockMode.Hidden))
                    && (strMenuId == "1001" || strMenuId == "1002"))
                    continue;

                Menu objMenu = null;

                objMenu = MenuManager.GetMenuEntity(strMenuId);

                MenuButton menuButton = new MenuButton(objMenu);
                // The tag holds the full id with any suffix, which C1Window_KeyUp later passes to
                // UIManager.GetUIEntity.
                menuButton.SubMenuButton.Tag = objUIEntity.MenuId;
                menuButton.SubMenuButton.Click += new RoutedEventHandler(SubMenuButton_Click);

                menuButtons.Add(menuButton);
            }

            lstOpenDocuments.ItemsSource = menuButtons;
        }

        private void BindEvents()
        {
            Closed += new EventHandler(DocumentNavigator_Closed);
            Loaded+=new RoutedEventHandler(DocumentNavigator_Loaded);

            scrollViewer.KeyUp += new KeyEventHandler(ScrollViewer_KeyUp);
        }

        private void SubMenuButton_Click(object sender, RoutedEventArgs e)
        {
            Button objSubMenuButton = sender as Button;

            // The sender is itself one of the stored buttons, so its own tag object matches. If
            // nothing matches, FirstOrDefault gives null and the selection is cleared.
            MenuButton menuButton = menuButtons.Where(menu => menu.SubMenuButton.Tag == objSubMenuButton.Tag).FirstOrDefault();
            lstOpenDocuments.SelectedItem = menuButton;
        }

        private void ScrollViewer_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                ScrollViewer objScroll = sender as ScrollViewer;
                FrameworkElement fe = FocusManager.GetFocusedElement() as FrameworkElement;
                // Keeps the focused element visible before the key is handled.
                objScroll.ScrollIntoView(fe);

                if ((e.Key == Key.Down || e.Key == Key.Tab) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                {
                    // Stops at the ends of the list. With 3 items, a selected index of 2 stays 2
                    // on Ctrl+Down, and index 0 stays 0 on Ctrl+Up.
                    if (lstOpenDocuments.SelectedIndex < lstOpenDocuments.Items.Count - 1)
                        lstOpenDocuments.SelectedIndex = lstOpenDocuments.SelectedIndex + 1;
                }
                else if ((e.Key == Key.Up || e.Key == Key.Shift) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                {
                    if (lstOpenDocuments.SelectedIndex > 0)
                        lstOpenDocuments.SelectedIndex = lstOpenDocuments.SelectedIndex - 1;
                }

                // Focus follows the selection so that the next key-up is raised on the chosen
                // button.
                if (lstOpenDocuments.SelectedItem != null)
                    (lstOpenDocuments.SelectedItem as MenuButton).Focus();
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("DocumentNavigator.cs", "ScrollViewer_KeyUp", ex);
            }
        }

        private void C1Window_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Releasing Ctrl commits the choice. The selection is still read after Close, and
                // a null selection does nothing more.
                if (e.Key == Key.Ctrl)

                {
                    this.Close();

                    MenuButton menuButton = lstOpenDocuments.SelectedItem as MenuButton;

                    if (menuButton != null)
                    {
                        string strMenuId = (menuButton.SubMenuButton.Tag as String);

                        UIEntity objUIEntity = UIManager.GetUIEntity(strMenuId);

                        if (objUIEntity != null)
                        {
                            // Selects the document's control in its own container, then passes
                            // focus to it through UIManager.
                            objUIEntity.UIContainer.SelectedItem = objUIEntity.UIControl;
                            UIManager.ManageFocus(objUIEntity);
                            UIManager.SetFocus();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteErrorLog("DocumentNavigator.cs", "C1Window_KeyUp", ex);
            }
        }

        /// <summary>
        /// Undoes the hooks made in BindEvents except Closed itself, so reopening the window does
        /// not double the handlers.
        /// </summary>
        void DocumentNavigator_Closed(object sender, EventArgs e)
        {
            Loaded -= new RoutedEventHandler(DocumentNavigator_Loaded);
            scrollViewer.KeyUp -= new KeyEventHandler(ScrollViewer_KeyUp);
        }
    }
}
