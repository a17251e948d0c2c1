/*
 * Shows the label menu and decides whether each label action may open its view. At construction
 * the control hooks its handler to the main view's NewMessage event, sets up the page frame, saves
 * the current ViewState as BackViewState and reads progrSbarco once through lan.selectMaxProgr.
 * The preparation, print and reprint buttons check that progrSbarco is non-empty and that matching
 * rows exist, copy it into App.GB.codiceSbarco, then navigate. Otherwise they show an Italian
 * warning. Configuration and sending navigate without checks, and any exception from a check is
 * shown as its message text.
 */
using elneTo.core;
using elneTo.Resources;
using elneTo.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using elneTo.dataLayer;
using elneTo.businessLayer;
using System.Globalization;

namespace elneTo.components
{
    public partial class UserControlEtichettatura : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Queried only by the preparation button, through selectSenzaScarti with progrSbarco
        /// converted to an int.
        /// </summary>
        DL_MV2JLSPE_PRO lspe_pro = new DL_MV2JLSPE_PRO();
        /// <summary>
        /// Used by both print and reprint; dsEti keeps the result of whichever query ran last.
        /// </summary>
        DL_MV2J_ETI eti = new DL_MV2J_ETI();
        DL_MV2J_LAN lan = new DL_MV2J_LAN();
        /// <summary>
        /// An empty string means there is nothing to work on; preparation, print and reprint all
        /// test for it before using the value.
        /// </summary>
        string progrSbarco;
        DataSet dsLSpe_Pro = new DataSet();
        DataSet dsEti = new DataSet();

        public UserControlEtichettatura()
        {
            InitializeComponent();
            
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<String>(MessageHandler);

            Webpart.SetupPagina(true, false, false, false, false, false, "", "Etichette", "", "");
            
            // Saved before any navigation from this menu; the position control in this document
            // uses BackViewState as its target when going back.
            App.GB.BackViewState = App.GB.ViewState;

            App.GB.primoCaricamentoPagina = true;

            // Read only once, so a value written to the database later is not seen until the
            // control is built again.
            progrSbarco = lan.selectMaxProgr();
        }

        /// <summary>
        /// Commands are matched by exact, case-sensitive string comparison.
        /// </summary>
        public void MessageHandler(string message)
        {
            if (message == "Continua")
            {
                
            }
            else if (message == "Indietro")
            {
                Indietro();
            }
            else if (message == "Aux")
            {
                
            }
            else if (message == "Unload")
            {
                // Removal with a new delegate instance still works because delegates compare equal
                // when target and method match.
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<String>(MessageHandler);
            }
        }

        private void Indietro()
        {
            // Going back always lands on the fixed OPERAZIONI view, not on BackViewState.
            ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
        }

        private void configurazione_Click(object sender, RoutedEventArgs e)
        {
            ViewState.getInstance().getViewState_STATIC(path.CONFIGURAZIONEETICHETTE, "GDB", "vs=", App.GB.pagina);
        }

        private void preparazione_etichette_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With an empty progrSbarco the declaration warning at the bottom of this method
                // is shown.
                if (!progrSbarco.Equals(""))
                {
                    // Convert.ToInt32 throws on non-numeric text, and the catch below shows that
                    // exception's message.
                    dsLSpe_Pro = lspe_pro.selectSenzaScarti(Convert.ToInt32(progrSbarco));
                    // Only the number of tables is tested here, so a returned table with zero rows
                    // still lets preparation go ahead.
                    if(dsLSpe_Pro.Tables.Count != 0)
                    {
                        // Stored in the shared App.GB before navigating; print and reprint set the
                        // same value.
                        App.GB.codiceSbarco = progrSbarco;
                        ViewState.getInstance().getViewState_STATIC(path.PREPARAZIONEETICHETTE, "GDB", "vs=", App.GB.pagina);
                    } else
                    {
                        MessageBoxEx.Show("Non è possibile preparare le etichette perché non è stata effettuata nessuna Presentazione di Sbarco", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                    }
                } else
                {
                    MessageBoxEx.Show("Non è possibile preparare le etichette perché non è stata effettuata nessuna Dichiarazione di Sbarco", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
        }

        private void stampa_etichette_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks run in a fixed order (not travelling, label setup done, progrSbarco
                // present with a passing date check, labels found), and the first one that fails
                // chooses the warning.
                if (!Utility.isViaggioInCorso())
                {
                    if (new DL_MV2J_CONFIG().isSetupEtichettaEffettuato())
                    {
                        // The latest date from tabellaSbarco is passed as text with two-digit day
                        // and month and a four-digit year, separated by slashes; because of &&, an
                        // empty progrSbarco skips the date check.
                        if (!progrSbarco.Equals("") && Utility.isDataMaggioreDichiarazione(Utility.getUltimaDaTi(App.GB.tabellaSbarco).ToString("dd/MM/yyyy", new CultureInfo("it-IT")), App.GB.tabellaPartenza, progrSbarco))
                        {
                            App.GB.codiceSbarco = progrSbarco;
                            // The empty filter here and "R" in the reprint query are the only
                            // difference between the two label queries.
                            dsEti = eti.selectListaEtichettePerPartita(Convert.ToInt32(App.GB.codiceSbarco), "");
                            // Requires at least one row in the first table, a stricter test than
                            // the one used for preparation.
                            if(dsEti.Tables.Count != 0 && dsEti.Tables[0].Rows.Count != 0)
                            {
                                ViewState.getInstance().getViewState_STATIC(path.STAMPAETICHETTE, "GDB", "vs=", App.GB.pagina);
                            }
                            else
                            {
                                MessageBoxEx.Show("Non sono presenti etichette da stampare.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                            }
                            
                        } else
                        {
                            MessageBoxEx.Show("Non è possibile stampare le etichette perché non è stato effettuato alcuno sbarco.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                        }
                    } else
                    {
                        MessageBoxEx.Show("Non è possibile stampare le etichette perché non è stato effettuata la configurazione etichette.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                    }
                }
                else
                {
                    MessageBoxEx.Show("Non è possibile stampare le etichette perché si è in viaggio.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
        }

        /// <summary>
        /// Mirrors the print handler step for step; only the "R" filter, the target view and the
        /// wording differ.
        /// </summary>
        private void ristampa_etichette_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Utility.isViaggioInCorso())
                {
                    if (new DL_MV2J_CONFIG().isSetupEtichettaEffettuato())
                    {
                        if (!progrSbarco.Equals("") && Utility.isDataMaggioreDichiarazione(Utility.getUltimaDaTi(App.GB.tabellaSbarco).ToString("dd/MM/yyyy", new CultureInfo("it-IT")), App.GB.tabellaPartenza, progrSbarco))
                        {
                            App.GB.codiceSbarco = progrSbarco;
                            dsEti = eti.selectListaEtichettePerPartita(Convert.ToInt32(App.GB.codiceSbarco), "R");
                            if(dsEti.Tables.Count != 0 && dsEti.Tables[0].Rows.Count != 0)
                            {
                                ViewState.getInstance().getViewState_STATIC(path.RISTAMPAETICHETTE, "GDB", "vs=", App.GB.pagina);
                            } else
                            {
                                MessageBoxEx.Show("Non sono presenti etichette da ristampare.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                            }
                        }
                        else
                        {
                            MessageBoxEx.Show("Non è possibile ristampare le etichette perché non è stato effettuato alcuno sbarco.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                        }
                    }
                    else
                    {
                        MessageBoxEx.Show("Non è possibile ristampare le etichette perché non è stato effettuata la configurazione etichette.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                    }
                }
                else
                {
                    MessageBoxEx.Show("Non è possibile ristampare le etichette perché si è in viaggio.", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
        }

        /// <summary>
        /// Sending opens its view with no checks on progrSbarco or travel state.
        /// </summary>
        private void invio_Click(object sender, RoutedEventArgs e)
        {
            ViewState.getInstance().getViewState_STATIC(path.INVIOETICHETTE, "GDB", "vs=", App.GB.pagina);
        }
    }
}
