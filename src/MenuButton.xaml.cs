/*
 * Displays one menu entry by binding the given Menu object as the button's DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using IxtaVel.Common;

namespace IxtaVel
{
	public partial class MenuButton : UserControl
	{
		public MenuButton(Menu objMenu)
        {
            this.InitializeComponent();
            this.DataContext = objMenu;
        }
    }
}
