/*
 * A C1 context menu whose item clicks are dispatched on the clicked item's header text: "Buy" and
 * "Sell" each show an information box naming the item, and any other header does nothing.
 */
using System;
using System.Windows.Controls;
using C1.Silverlight;
using IxtaVel.Common;

namespace IxtaVel
{
    public partial class ContextMenu : C1ContextMenu
    {
        public ContextMenu()
        {
            InitializeComponent();
        }

        private void ContextMenu_ItemClick(object sender, SourcedEventArgs e)
        {
            try
            {
                // The header is matched as text, so renaming an item's header in XAML changes
                // which branch runs and can make a click fall through to default.
                string strMenuItem = ((C1MenuItem)e.Source).Header.ToString();

                switch (strMenuItem)
                {
                    case "Buy":
                        MELBERENMessageBox.Show("Item clicked - " + strMenuItem, "Market Watch", C1MessageBoxButton.OK, C1MessageBoxIcon.Information);
                        break;
                    case "Sell":
                        MELBERENMessageBox.Show("Item clicked - " + strMenuItem, "Market Watch", C1MessageBoxButton.OK, C1MessageBoxIcon.Information);
                        break;
                    default:
                        break;
                }
            }
            catch(Exception ex)
            {

            }
        }
       
    }
}
