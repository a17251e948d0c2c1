/*
 * Lets the user enter or correct the bluefin tuna figures of the transfer notification identified
 * by App.GB.codiceNotificaTrasferimento. On load it first looks for a tuna row already saved for
 * the last notification. If one exists, it shows that row and sets isTonnoRossoPresente. Otherwise
 * it proposes totals summed from the species rows returned by Utility.specieDisponibili and stores
 * gear, FAO zone and GSA area in App.GB. On "Continua" the data passes three checks and is saved
 * with insert or update according to the flag, and the user is sent to the tuna or the general
 * declarations list depending on App.GB.tonnoRosso.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Views;
using elneTo.Resources;
using elneTo.dataLayer.businessLayer;
using System.Data;
using static elneTo.dataLayer.DL_MV2JPNT_SPE;
using static elneTo.dataLayer.DL_MV2JRBTI_SPE;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlTonnoRossoNotificaTrasferimento.xaml
    /// </summary>
    public partial class UserControlTonnoRossoNotificaTrasferimento: UserControl
    {
        /// <summary>
        /// Data-access object Conferma uses to insert or update the notification's tuna row.
        /// </summary>
        DL_MV2JPNT_SPE pnt_spe = new DL_MV2JPNT_SPE();
        DL_MV2JRBTI_SPE bti_spe = new DL_MV2JRBTI_SPE();
        /// <summary>
        /// Set only by UserControl_Loaded when a saved tuna row is found. It switches Conferma from
        /// insert to update and changes the query chosen in controlloCongruenzaPesi.
        /// </summary>
        Boolean isTonnoRossoPresente = false;
        public UserControlTonnoRossoNotificaTrasferimento()
        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Notifica trasferimento Tonno Rosso", "", "");

        }

        /// <summary>
        /// Messages other than the four listed are ignored, and "Aux" does nothing. On "Unload" the
        /// handler is detached from the parent page's controller when one is set.
        /// </summary>
        public void MessageHandler(String message)
        {
            if (message == "Continua")
                Conferma();
            else if (message == "Indietro")
                Indietro();
            else if (message == "Aux")
            {
            }
            else if (message == "Unload")
            {
                if (App.GB.paginaPadre != null)
                    ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -=
                        new Action<string>(MessageHandler);
            }
        }

        private void Conferma()
        {
            // The checks short-circuit from left to right: first this screen's presence and number
            // check, then the sub-control's validation with false, then controlloCongruenzaPesi. A
            // false from any of them stops the save.
            if (controlloDatiOk() && userControlSpecieTonnoRosso.controlloDatiOk(false) && controlloCongruenzaPesi())
            {
                // A new row carries the gear code from App.GB.codiceAttrezzo. An update sends the
                // same figures, coordinates, FAO zone and GSA area but no gear code. In both cases
                // the box text goes over unconverted.
                if(!isTonnoRossoPresente)
                    pnt_spe.insert(App.GB.ir, App.GB.codiceNotificaTrasferimento, "BFT", userControlSpecieTonnoRosso.wt.Text, userControlSpecieTonnoRosso.nf.Text, userControlSpecieTonnoRosso.nq.Text, userControlSpecieTonnoRosso.nb.Text, userControlSpecieTonnoRosso.sizS6.Text, userControlSpecieTonnoRosso.sizS8.Text, App.GB.latitudineGradiMinSec, App.GB.longitudineGradiMinSec, App.GB.codiceAttrezzo, App.GB.zonaFAOSpeciePescata, App.GB.areaGSASpeciePescata);
                else    
                    pnt_spe.update("BFT", App.GB.codiceNotificaTrasferimento, userControlSpecieTonnoRosso.wt.Text, userControlSpecieTonnoRosso.nf.Text, userControlSpecieTonnoRosso.nq.Text, userControlSpecieTonnoRosso.nb.Text, userControlSpecieTonnoRosso.sizS6.Text, userControlSpecieTonnoRosso.sizS8.Text, App.GB.latitudineGradiMinSec, App.GB.longitudineGradiMinSec, App.GB.zonaFAOSpeciePescata, App.GB.areaGSASpeciePescata);
               
                // The global gear code is cleared after the save, whether it came from the saved
                // row or from the summed species rows.
                App.GB.codiceAttrezzo = "";
                MessageBoxEx.Show("La 'Notifica di Trasferimento' è stata inserita correttamente.", "Notifica di Trasferimento", MessageBoxButton.OK, MessageBoxImage.Asterisk, TextAlignment.Center);
                // When App.GB.tonnoRosso is the string "1" the user goes to the tuna declarations
                // list; otherwise to the general declarations list.
                if (App.GB.tonnoRosso.Equals("1"))
                {
                    ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
                }
                else
                {
                    ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
                }
            }

        }

        private void Indietro()
        {
            // Navigation reads the old BackViewState first, and only then is it overwritten with
            // App.GB.ViewState. Swapping the two lines would navigate to the current state
            // instead.
            ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
            App.GB.BackViewState = App.GB.ViewState;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            DataSet ds = new DataSet();
            DL_MV2JPNT_SPE pnt = new DL_MV2JPNT_SPE();
            decimal quantitativoTotale = 0;
            long numeroTotali = 0;
            decimal quantitativoNelleReti = 0;
            long numeroNelleReti = 0;
            long numeroS6 = 0;
            long numeroS8 = 0;
            // A tuna row already saved for the last notification takes priority over computed
            // totals.
            ds = pnt.selectSpecieUltimaNotifica();
            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {
                    ((MainView)App.GB.pagina).txtTitolo.Text = "Dichiarazione Notifica Trasferimento Tonno Rosso";
                    isTonnoRossoPresente = true;
                    userControlSpecieTonnoRosso.wt.Text = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[0]["WT"]);
                    userControlSpecieTonnoRosso.nf.Text = ds.Tables[0].Rows[0]["NF"].ToString();
                    userControlSpecieTonnoRosso.nq.Text = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[0]["NQ"]);
                    userControlSpecieTonnoRosso.nb.Text = ds.Tables[0].Rows[0]["NB"].ToString();
                    userControlSpecieTonnoRosso.sizS6.Text = ds.Tables[0].Rows[0]["S6"].ToString();
                    userControlSpecieTonnoRosso.sizS8.Text = ds.Tables[0].Rows[0]["S8"].ToString();
                    App.GB.codiceAttrezzo = ds.Tables[0].Rows[0]["GE"].ToString();

                    return;
                }
            }

            // When no row is saved, the figures are proposed from the available species, looked up
            // with the value Utility.selectData returns for the notification's code and table.
            ds=Utility.specieDisponibili(Utility.selectData(App.GB.codiceNotificaTrasferimento, App.GB.tabellaNotificaTraferimento).ToString(), App.GB.tonnoRosso);
            if (ds.Tables.Count != 0)
            {
                if (ds.Tables[0].Rows.Count != 0)
                {
                    // Each TOTALE column is added up over all rows, with counts held as long. For
                    // example, rows with TOTALE 20.5 and 30 and TOTALENF 4 and 6 give 50.5 and 10.
                    // Every count cell must hold integer text, because Int64.Parse throws on
                    // anything else, including the empty string produced by a database null.
                    for (int x = 0; x < ds.Tables[0].Rows.Count; x++)
                    {
                        quantitativoTotale = quantitativoTotale + Utility.ConverteToDecimal(ds.Tables[0].Rows[x]["TOTALE"]);
                        numeroTotali = numeroTotali + Int64.Parse(ds.Tables[0].Rows[x]["TOTALENF"].ToString());
                        quantitativoNelleReti = quantitativoNelleReti + Utility.ConverteToDecimal(ds.Tables[0].Rows[x]["TOTALENQ"]);
                        numeroNelleReti = numeroNelleReti + Int64.Parse(ds.Tables[0].Rows[x]["TOTALENB"].ToString());
                        numeroS6 = numeroS6 + Int64.Parse(ds.Tables[0].Rows[x]["TOTALES6"].ToString());
                        numeroS8 = numeroS8 + Int64.Parse(ds.Tables[0].Rows[x]["TOTALES8"].ToString());
                        // Gear, FAO zone and GSA area are overwritten on every row, so the values
                        // left in App.GB for the later insert come from the last row.
                        App.GB.codiceAttrezzo= ds.Tables[0].Rows[x]["GE"].ToString();
                        App.GB.zonaFAOSpeciePescata= ds.Tables[0].Rows[x]["ZONA_FAO"].ToString();
                        App.GB.areaGSASpeciePescata = ds.Tables[0].Rows[x]["AREA_GSA"].ToString();
                    }
                    // When neither query returns rows, the boxes stay as the XAML sets them.
                    userControlSpecieTonnoRosso.wt.Text = Utility.ConverteToDecimal(quantitativoTotale);
                    userControlSpecieTonnoRosso.nf.Text = numeroTotali.ToString();
                    userControlSpecieTonnoRosso.nq.Text = Utility.ConverteToDecimal(quantitativoNelleReti);
                    userControlSpecieTonnoRosso.nb.Text = numeroNelleReti.ToString();
                    userControlSpecieTonnoRosso.sizS6.Text = numeroS6.ToString();
                    userControlSpecieTonnoRosso.sizS8.Text = numeroS8.ToString();
                }
            }
        }
        /// <summary>
        /// All six boxes must be non-blank after trimming; otherwise a message is shown and false
        /// is returned. Next, wt must be numeric and nf, S6 and S8 must be integers, while nq and
        /// nb are checked here only for presence.
        /// </summary>
        private Boolean controlloDatiOk()
        {
            if (!(!Utility_di_validazione.isEmpty(userControlSpecieTonnoRosso.wt.Text.Trim())&& 
                  !Utility_di_validazione.isEmpty(userControlSpecieTonnoRosso.nf.Text.Trim()) &&
                  !Utility_di_validazione.isEmpty(userControlSpecieTonnoRosso.nb.Text.Trim()) &&
                  !Utility_di_validazione.isEmpty(userControlSpecieTonnoRosso.nq.Text.Trim()) &&
                  !Utility_di_validazione.isEmpty(userControlSpecieTonnoRosso.sizS6.Text.Trim()) &&
                  !Utility_di_validazione.isEmpty(userControlSpecieTonnoRosso.sizS8.Text.Trim())))
            {
                MessageBoxEx.Show("Inserire i valori mancanti.",
                     "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            else if (!Utility_di_validazione.ValoreNumerico(userControlSpecieTonnoRosso.wt.Text) 
                || !Utility_di_validazione.ValoreIntero(userControlSpecieTonnoRosso.nf.Text) 
                || !Utility_di_validazione.ValoreIntero(userControlSpecieTonnoRosso.sizS6.Text) 
                || !Utility_di_validazione.ValoreIntero(userControlSpecieTonnoRosso.sizS8.Text.Trim()))
            {
                MessageBoxEx.Show("Inserire valori numerici.",
                     "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            else
                return true;
        }

        private Boolean controlloCongruenzaPesi()
        {
            // Picks one availability query by mode. With App.GB.trasferimentoTonnoRosso set, it
            // uses the tuna transfer code and table, and the update variant when a saved row
            // exists. Otherwise it queries the notification's species only when no row was saved.
            DataSet ds = new DataSet();
            Boolean congruenzaPesiDaReplicare = true;
            if (App.GB.trasferimentoTonnoRosso)
            {
                if (!isTonnoRossoPresente)
                {
                    ds = Utility.specieDisponibili(Utility.selectData(App.GB.codiceTrasferimentoTonnoRosso, App.GB.tabellaTrasferimento).ToString(), App.GB.tonnoRosso);
                }
                else
                {
                    ds = Utility.specieDisponibiliTonnoRossoAggiornamento(Utility.selectData(App.GB.codiceTrasferimentoTonnoRosso, App.GB.tabellaTrasferimento).ToString(), App.GB.tonnoRosso, App.GB.codiceTrasferimentoTonnoRosso);
                }
                
            }
            else
            {
                if (!isTonnoRossoPresente)
                {
                    ds = Utility.specieDisponibili(Utility.selectData(App.GB.codiceNotificaTrasferimento, App.GB.tabellaNotificaTraferimento).ToString(), App.GB.tonnoRosso);
                }
            }
            return congruenzaPesiDaReplicare;
        }


    }
}
