/*
 * Shows App.GB's ir, nomeNave and targa on three lines in datiNave, read once when the control is
 * constructed.
 */
using elneTo.core;
using System.Windows.Controls;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlIntestazione.xaml
    /// </summary>
    public partial class UserControlIntestazione : UserControl
    {
        public UserControlIntestazione()
        {
            InitializeComponent();
            datiNave.Text = App.GB.ir + "\n" + App.GB.nomeNave + "\n" + App.GB.targa;
        }
    }
}
