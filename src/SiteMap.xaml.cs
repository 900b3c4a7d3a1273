/*
 * Code-behind for a site map view whose layout is bound to an IxtaVel.BL.SiteMap model. While
 * loaded, it listens to static menu-opened and menu-closed events and has the model set or clear
 * the highlight for that menu id. A menu button click marks the button's bound SiteMapMenu as
 * selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace IxtaVel
{
    public partial class SiteMap : IxtaVel.Common.FTUserControl
    {
        IxtaVel.BL.SiteMap siteMapVm = new IxtaVel.BL.SiteMap();
        public SiteMap()
        {
            InitializeComponent();
            LayoutRoot.DataContext = siteMapVm;
            // Static events are joined on Loaded and left on Unloaded, so they don't keep this
            // control alive; removal with a new delegate works because delegates compare by target
            // and method.
            this.Unloaded += new RoutedEventHandler(SiteMap_Unloaded);
            this.Loaded += new RoutedEventHandler(SiteMap_Loaded);
        }

        void SiteMap_Unloaded(object sender, RoutedEventArgs e)
        {
            IxtaVel.Common.MenuManager.MenuOpened -= new IxtaVel.Common.MenuManager.MenuOpenedHandler(MenuManager_MenuOpened);            
            IxtaVel.Common.UIManager.MenuClosed -= new IxtaVel.Common.UIManager.MenuClosedHandler(UIManager_MenuClosed);
        }

        void SiteMap_Loaded(object sender, RoutedEventArgs e)
        {
            IxtaVel.Common.MenuManager.MenuOpened += new IxtaVel.Common.MenuManager.MenuOpenedHandler(MenuManager_MenuOpened);
            IxtaVel.Common.UIManager.MenuClosed += new IxtaVel.Common.UIManager.MenuClosedHandler(UIManager_MenuClosed);
        }

        void UIManager_MenuClosed(string menuId)
        {
            siteMapVm.HighlightOpen(menuId, false);
        }

        void MenuManager_MenuOpened(string menuId)
        {
            siteMapVm.HighlightOpen(menuId,true);
        }

        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            Button btnMenu = sender as Button;
            IxtaVel.BL.SiteMapMenu siteMapMenu = btnMenu.CommandParameter as IxtaVel.BL.SiteMapMenu;
            // A button whose CommandParameter isn't a SiteMapMenu is ignored.
            if (siteMapMenu != null)
            {
                siteMapMenu.SelectedMenu = siteMapMenu;
                siteMapMenu.OnSelectChange();
            }
        }

    }
}
