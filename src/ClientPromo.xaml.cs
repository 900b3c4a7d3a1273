/*
 * Creates a user control that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace IxtaVel
{
    public partial class ClientPromo : UserControl
    {
        public ClientPromo()
        {
            InitializeComponent();
        }
    }
}
