/*
 * Hosts a WPF user control that initializes its XAML components; its Loaded handler has an empty
 * body.
 */
using System.Windows;
using System.Windows.Controls;
using elneTo.businessLayer;

namespace elneTo.components
{
    public partial class UserControlRiepilogoSpecieTonnoRosso : UserControl
    {
        public UserControlRiepilogoSpecieTonnoRosso()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
