/*
 * Edits the two COM port numbers kept in the general settings row. The constructor reads PORTACOM
 * and PORTACOMTHRANE from the first row returned by ANAG.select, if there is one. button6
 * validates both fields and saves them with aggiornaPorte before returning to the INVIO view.
 * Indietro goes to the same view without saving.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO.Ports;
using elneTo.businessLayer;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.Resources;
using System.Data;
using System.Management;
using elneTo.Views;
using elneTo.core;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlSetupPorte.xaml
    /// </summary>
    public partial class UserControlSetupPorte : UserControl
    {
        DL_MV2JANAG ANAG = new DL_MV2JANAG();
        List<Imbarcazione> listaImbarcazioni = App.GB.listaImbarcazioni;


        public UserControlSetupPorte()
        {
            InitializeComponent();
            MainView m = ((MainView)App.GB.pagina);
            m.AssegnaControllo().NewMessage += new Action<String>(MessageHandler);

            Webpart.SetupPagina(true, false, false, false, false, false, "", "Configura Porte", "", "");


            DataSet dsGeneraliFileXml = ANAG.select();

            // Both conditions guard the Rows[0] access; when there is no row, the text boxes keep
            // their XAML defaults.
            if (dsGeneraliFileXml.Tables.Count != 0 && dsGeneraliFileXml.Tables[0].Rows.Count != 0)
            {
                tbPortaCOM.Text = dsGeneraliFileXml.Tables[0].Rows[0]["PORTACOM"].ToString();
                tbPortaCOMTHRANE.Text = dsGeneraliFileXml.Tables[0].Rows[0]["PORTACOMTHRANE"].ToString();
            }

        }

        //funzione necessaria per gestire i parametri
        public void MessageHandler(String message)
        {
            if (message == "Continua")
            {

            }

            else if (message == "Indietro")
            {
                ViewState.getInstance().getViewState_STATIC(path.INVIO,
                            "GDB", "vs=", App.GB.pagina);
            }

            else if (message == "Aux")
            {
                return;
            }

            else if (message == "Unload")
            {
                //Cancella l'handler precedente per evitare loop.
                if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
            }
        }

        private void button6_Click(object sender, RoutedEventArgs e)
        {
            if (validaCampi())
            {
                // Saving happens only when both ports pass validation, and the navigation follows
                // the save.
                ANAG.aggiornaPorte(tbPortaCOM.Text, tbPortaCOMTHRANE.Text);
                ViewState.getInstance().getViewState_STATIC(path.INVIO,
                                        "GDB", "vs=", App.GB.pagina);
            }
        }

        private Boolean validaCampi()
        {
            Boolean valido = true;

            // Each field is checked on its own, so two invalid ports produce two messages before
            // false is returned.
            if (!(Utility_di_validazione.ValoreInteroPositivo(tbPortaCOM.Text)))
            {
                MessageBoxEx.Show("La porta COM deve essere un valore intero positivo", "Configura Porte", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                TextAlignment.Center, "", "", "");
                valido = false;
            }

            if (!(Utility_di_validazione.ValoreInteroPositivo(tbPortaCOMTHRANE.Text)))
            {
                MessageBoxEx.Show("La porta COMTHRANE deve essere un valore intero positivo", "Configura Porte", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                TextAlignment.Center, "", "", "");
                valido = false;
            }

            return valido;
        }
    }
}
