/*
 * Records a transfer of bluefin tuna. On load it sums the available tuna quantities and counts
 * into the embedded species control and checks whether a transfer species row already exists. On
 * "Continua" it validates the fields and either inserts or updates that row. caricaDati sets
 * isTonnoRossoPresente, which Conferma reads to choose between insert and update. Gear code, FAO
 * zone and GSA area pass between the methods through App.GB, not through fields. After a save it
 * clears the gear code and moves to the tuna declarations view or the general declarations view.
 */
using System;
using System.Data;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;
using elneTo.Views;
using log4net;
using System.Windows;
using System.Windows.Controls;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserControlTonnoRossoTrasferimento.xaml
    /// </summary>
    public partial class UserControlTonnoRossoTrasferimento : System.Windows.Controls.UserControl
    {
        DL_MV2JPNT_SPE pnt_spe = new DL_MV2JPNT_SPE();
        /// <summary>
        /// Writes the transfer species row in Conferma.
        /// </summary>
        DL_MV2JRBTI_SPE bti_spe = new DL_MV2JRBTI_SPE();

        /// <summary>
        /// Set to true by caricaDati when a transfer species row already exists for the logbook
        /// entry. It makes Conferma update instead of insert, and it changes which availability
        /// query controlloCongruenzaPesi runs.
        /// </summary>
        bool isTonnoRossoPresente = false;

        public UserControlTonnoRossoTrasferimento()

        {
            InitializeComponent();
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            // Imposta Pagina
            Webpart.SetupPagina(true, false, false, true, false, false, "", "Tonno Rosso | Trasferimento", "", "");

        }

        /// <summary>
        /// Routes the main view's messages; "Aux" and unknown messages do nothing.
        /// </summary>
        public void MessageHandler(String message)
        {
            switch (message)
            {
                case "Continua":
                    Conferma();
                    break;
                case "Indietro":
                    Indietro();
                    break;
                case "Aux":
                    break;
                case "Unload":
                    if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
                    break;
            }
        }

        private void Conferma()
        {
            // This class's own presence and number checks run first. Because && short-circuits,
            // the species control's check runs only if they pass. If either check fails, nothing
            // is saved.
            if (controlloDatiOk() && userControlSpecieTonnoRosso.controlloDatiOk(false))
            {
                    // When App.GB.trasferimentoTonnoRosso is false, nothing happens even after
                    // validation succeeds.
                    if (App.GB.trasferimentoTonnoRosso)
                    {
                        // The insert carries the IR, the transfer code, species code BFT, all six
                        // fields, the coordinates, gear code, FAO zone and GSA area. The update is
                        // keyed on the transfer code and sends no gear code.
                        if (!isTonnoRossoPresente)
                            bti_spe.insert(App.GB.ir, App.GB.codiceTrasferimentoTonnoRosso, "BFT", userControlSpecieTonnoRosso.wt.Text,
                                userControlSpecieTonnoRosso.nf.Text, userControlSpecieTonnoRosso.nq.Text,
                                userControlSpecieTonnoRosso.nb.Text, userControlSpecieTonnoRosso.sizS6.Text,
                                userControlSpecieTonnoRosso.sizS8.Text, App.GB.latitudineGradiMinSec,
                                App.GB.longitudineGradiMinSec, App.GB.codiceAttrezzo, App.GB.zonaFAOSpeciePescata,
                                App.GB.areaGSASpeciePescata);
                        else
                            bti_spe.update(App.GB.codiceTrasferimentoTonnoRosso, userControlSpecieTonnoRosso.wt.Text,
                                userControlSpecieTonnoRosso.nf.Text, userControlSpecieTonnoRosso.nq.Text,
                                userControlSpecieTonnoRosso.nb.Text, userControlSpecieTonnoRosso.sizS6.Text,
                                userControlSpecieTonnoRosso.sizS8.Text, App.GB.latitudineGradiMinSec,
                                App.GB.longitudineGradiMinSec, App.GB.zonaFAOSpeciePescata,
                                App.GB.areaGSASpeciePescata);

                        // The confirmation appears after either the insert or the update. An
                        // exception from the write is not caught here, so it skips both the
                        // message and the navigation.
                        MessageBoxEx.Show("Il 'Trasferimento' è stato inserito correttamente.", "Notifica di Trasferimento",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk, TextAlignment.Center);

                        // The gear code is cleared before leaving. App.GB.tonnoRosso equal to "1"
                        // leads to the tuna declarations view; any other value leads to the
                        // general declarations view.
                        App.GB.codiceAttrezzo = "";
                        if (App.GB.tonnoRosso.Equals("1")) elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
                        else elneTo.core.ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
                    }
                
            }
        }

        private void Indietro()
        {
            elneTo.core.ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina);
            // BackViewState is overwritten only after navigating, so the navigation still uses the
            // previous back target; afterwards it holds App.GB.ViewState.
            App.GB.BackViewState = App.GB.ViewState;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            caricaDati();
        }

        private bool controlloDatiOk()
        {
            // Requires non-empty WT, NF, S6 and S8 after trimming; NQ and NB may be left blank. It
            // returns false with one message at the first failing group, so a blank field is
            // reported before a non-numeric one.
            if (!(!"".Equals(userControlSpecieTonnoRosso.wt.Text.Trim()) && !"".Equals(userControlSpecieTonnoRosso.nf.Text.Trim()) && !"".Equals(userControlSpecieTonnoRosso.sizS6.Text.Trim()) && !"".Equals(userControlSpecieTonnoRosso.sizS8.Text.Trim())))
            {
                MessageBoxEx.Show("Inserire i valori mancanti.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            else if (!(elneTo.dataLayer.businessLayer.Utility_di_validazione.ValoreNumerico(userControlSpecieTonnoRosso.wt.Text) && elneTo.dataLayer.businessLayer.Utility_di_validazione.ValoreIntero(userControlSpecieTonnoRosso.nf.Text) && elneTo.dataLayer.businessLayer.Utility_di_validazione.ValoreIntero(userControlSpecieTonnoRosso.sizS6.Text) && elneTo.dataLayer.businessLayer.Utility_di_validazione.ValoreIntero(userControlSpecieTonnoRosso.sizS8.Text.Trim())))
            {
                // WT only has to pass ValoreNumerico, while NF, S6 and S8 must pass ValoreIntero;
                // only S8 is trimmed before its check.
                MessageBoxEx.Show("Inserire valori numerici.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Compares the entered values with the totals in the first row of an availability query.
        /// The query is chosen by transfer kind and by isTonnoRossoPresente, and for an existing
        /// tuna row in a transfer it also receives the transfer code. Outside a tuna transfer with
        /// a row already present, no query runs, the data set stays empty and the method returns
        /// true.
        /// </summary>
        private bool controlloCongruenzaPesi()
        {
            DataSet dset = new DataSet();
            bool controlloOk = true;

            if (App.GB.trasferimentoTonnoRosso)
            {
                if (!isTonnoRossoPresente)
                {
                    dset = Utility.specieDisponibili(Utility.selectData(App.GB.codiceTrasferimentoTonnoRosso, App.GB.tabellaTrasferimento).ToString(), App.GB.tonnoRosso);
                }
                else
                {
                    dset = Utility.specieDisponibiliTonnoRossoAggiornamento(Utility.selectData(App.GB.codiceTrasferimentoTonnoRosso, App.GB.tabellaTrasferimento).ToString(), App.GB.tonnoRosso, App.GB.codiceTrasferimentoTonnoRosso);
                }
            }
            else
            {
                if (!isTonnoRossoPresente)
                {
                    dset = Utility.specieDisponibili(Utility.selectData(App.GB.codiceNotificaTrasferimento, App.GB.tabellaNotificaTraferimento).ToString(), App.GB.tonnoRosso);
                }
            }

            if ((dset.Tables.Count != 0) && (dset.Tables[0].Rows.Count != 0))
            {
                // The six comparisons run independently, so one call can show several message
                // boxes, and the result is false if any value exceeds its total. Example: NF 12
                // against TOTALENF 10 shows the total-count message and returns false, even if the
                // other five values are in range.
                if (Utility.ConverteToDecimal(userControlSpecieTonnoRosso.wt.Text) > (decimal)dset.Tables[0].Rows[0]["TOTALE"])
                {
                    MessageBoxEx.Show("Quantità di esemplari totale maggiore di quello disponibile.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    controlloOk = false;
                }
                if (Convert.ToInt32(userControlSpecieTonnoRosso.nb.Text) > Convert.ToInt32(dset.Tables[0].Rows[0]["TOTALENB"]))
                {
                    MessageBoxEx.Show("Numero di esemplari nelle reti maggiore di quello disponibile.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    controlloOk = false;
                }
                if (Convert.ToInt32(userControlSpecieTonnoRosso.nq.Text) > Convert.ToInt32(dset.Tables[0].Rows[0]["TOTALENQ"]))
                {
                    MessageBoxEx.Show("Quantità di esemplari nelle reti maggiore di quello disponibile.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    controlloOk = false;
                }
                if (Convert.ToInt32(userControlSpecieTonnoRosso.nf.Text) > Convert.ToInt32(dset.Tables[0].Rows[0]["TOTALENF"]))
                {
                    MessageBoxEx.Show("Numero di esemplari totale maggiore di quello disponibile.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    controlloOk = false;
                }
                if (Convert.ToInt32(userControlSpecieTonnoRosso.sizS6.Text) > Convert.ToInt32(dset.Tables[0].Rows[0]["TOTALES6"]))
                {
                    MessageBoxEx.Show("Quantità di esemplari tonno(peso 6.4-8 kg lunghezza 70-75 cm) maggiore di quello disponibile.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    controlloOk = false;
                }
                if (Convert.ToInt32(userControlSpecieTonnoRosso.sizS8.Text) > Convert.ToInt32(dset.Tables[0].Rows[0]["TOTALES8"]))
                {
                    MessageBoxEx.Show("Quantità di esemplari tonno(peso 8-30 kg lunghezza 75-115 cm) maggiore di quello disponibile.", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    controlloOk = false;
                }
            }
            return controlloOk;
        }

        private void caricaDati()
        {
            DataSet dset = new DataSet();

            decimal wt = 0;
            long nf = 0;
            decimal nq = 0;
            long nb = 0;
            long s6 = 0;
            long s8 = 0;

            DL_MV2J_RLC specieGiornale = new DL_MV2J_RLC();
            // Looks up the logbook entry for the tuna species, the IR and the transfer code. Its
            // PROGR stays empty when no row comes back, and it is then used to look up an existing
            // transfer species row.
            DataSet dsetGiornale = specieGiornale.selectTonnoRosso(App.GB.tonnoRosso, App.GB.ir, App.GB.codiceTrasferimentoTonnoRossoTrasferimento);
            string progrGiornale = "";

            if ((dsetGiornale.Tables.Count != 0) && (dsetGiornale.Tables[0].Rows.Count != 0))
            {
                progrGiornale = dsetGiornale.Tables[0].Rows[0]["PROGR"].ToString();
            }

            // Availability for App.GB.dataSbarco is summed over all returned rows. For example,
            // rows with TOTALE 10.5 and 4.5 and TOTALENF 3 and 2 give wt 15.0 and nf 5 before
            // formatting. The fields are left untouched when no rows come back.
            DataSet dsetTonnoRosso = Utility.specieDisponibili(App.GB.dataSbarco, App.GB.tonnoRosso);

            if ((dsetTonnoRosso.Tables.Count != 0) && (dsetTonnoRosso.Tables[0].Rows.Count != 0))
            {
                for (int i = 0; i < dsetTonnoRosso.Tables[0].Rows.Count; i++)
                {
                    wt = wt + Utility.ConverteToDecimal(dsetTonnoRosso.Tables[0].Rows[i]["TOTALE"]);
                    // long.Parse on the column text requires an integer value for NF, NB, S6 and
                    // S8 in every row.
                    nf = nf + long.Parse(dsetTonnoRosso.Tables[0].Rows[i]["TOTALENF"].ToString());
                    nq = nq + Utility.ConverteToDecimal(dsetTonnoRosso.Tables[0].Rows[i]["TOTALENQ"]);
                    nb = nb + long.Parse(dsetTonnoRosso.Tables[0].Rows[i]["TOTALENB"].ToString());
                    s6 = s6 + long.Parse(dsetTonnoRosso.Tables[0].Rows[i]["TOTALES6"].ToString());
                    s8 = s8 + long.Parse(dsetTonnoRosso.Tables[0].Rows[i]["TOTALES8"].ToString());
                    // Gear code, FAO zone and GSA area are overwritten on each pass, so after the
                    // loop they hold the last row's values.
                    App.GB.codiceAttrezzo = dsetTonnoRosso.Tables[0].Rows[i]["GE"].ToString();
                    App.GB.zonaFAOSpeciePescata = dsetTonnoRosso.Tables[0].Rows[i]["ZONA_FAO"].ToString();
                    App.GB.areaGSASpeciePescata = dsetTonnoRosso.Tables[0].Rows[i]["AREA_GSA"].ToString();
                }

                userControlSpecieTonnoRosso.wt.Text = Utility.ConverteToDecimal(wt);
                userControlSpecieTonnoRosso.nf.Text = nf.ToString();
                userControlSpecieTonnoRosso.nq.Text = Utility.ConverteToDecimal(nq);
                userControlSpecieTonnoRosso.nb.Text = nb.ToString();
                userControlSpecieTonnoRosso.sizS6.Text = s6.ToString();
                userControlSpecieTonnoRosso.sizS8.Text = s8.ToString();
            }

            DL_MV2JRBTI_SPE bti = new DL_MV2JRBTI_SPE();
            dset = bti.select(progrGiornale);
            // A transfer species row for the logbook PROGR marks the transfer as already present.
            // The title changes, isTonnoRossoPresente becomes true, and the gear code is taken
            // from that row, replacing the one set by the availability loop.
            if ((dset.Tables.Count != 0) && (dset.Tables[0].Rows.Count != 0))
            {
                ((MainView)App.GB.pagina).txtTitolo.Text = "Dichiarazione Trasferimento";
                isTonnoRossoPresente = true;
                App.GB.codiceAttrezzo = dset.Tables[0].Rows[0]["GE"].ToString();
            }
            else
            {
                // Otherwise the gear code comes from the last notification's species row, when
                // there is one; if that query is empty, the value from the availability loop
                // remains.
                DL_MV2JPNT_SPE pnt = new DL_MV2JPNT_SPE();
                dset = pnt.selectSpecieUltimaNotifica();
                if ((dset.Tables.Count != 0) && (dset.Tables[0].Rows.Count != 0))
                {
                    App.GB.codiceAttrezzo = dset.Tables[0].Rows[0]["GE"].ToString();
                }
            }
        }
    }

}
