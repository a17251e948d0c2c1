/*
 * Shows the details of one notification record selected by App.GB.codiceInOut. The constructor
 * attaches MessageHandler to the main view's command event, so the shell's back command runs
 * Indietro, and the "Unload" message detaches it again. When the control is loaded it queries
 * DL_MV2J_GSA.GetNotifichePerCons and fills the labels from the first returned row. The row's
 * evento value chooses which panel is visible: a preventive notification shows the expected date
 * and time, and any other event shows latitude and longitude.
 */
namespace elneTo.components
{
    using elneTo.core;
    using elneTo.dataLayer;
    using elneTo.Resources;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for UserControlConsInOut.xaml
    /// </summary>
    public partial class UserControlConsInOut : UserControl
    {
        /// <summary>
        /// Runs inside Webpart.loadControl's CreateInstance call, before the control is placed. It
        /// records the current view state as the back target, subscribes to the main view's
        /// commands, and sets up the shell with only the back button and this title.
        /// </summary>
        public UserControlConsInOut()
        {
            InitializeComponent();
            App.GB.BackViewState = App.GB.ViewState;
            ((Views.MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione di Ingresso/Uscita Paesi Terzi");
        }

        /// <summary>
        /// Receives the command strings raised by the main view. "Continua" and "Aux" are accepted
        /// and do nothing on this read-only screen.
        /// </summary>
        public void MessageHandler(string message)
        {
            switch (message)
            {
                case "Continua": 
                    break;
                case "Indietro":
                    this.Indietro();
                    break;
                case "Aux": 
                    break;
                case "Unload":
                    // L'handler viene "distrutto" perchè così vede l'Evento della cmd solo l'ultimo handler del frame, altrimenti continua ad ascoltare sulla Istance di myPageInstance
                    if (App.GB.paginaPadre != null)
                        ((Views.MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
                    break;
                default:
                    break;
            }
            return;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {



            // App.GB.codiceInOut must not be null, because Equals is called on it outside the try.
            // An empty code skips the query and leaves every label untouched.
            if (!App.GB.codiceInOut.Equals(""))
            {
                try
                {
                    DL_MV2J_GSA ptc = new DL_MV2J_GSA();
                    // Only row 0 of table 0 is read. A result with no tables or no rows leaves the
                    // labels as they are.
                    System.Data.DataSet ds = ptc.GetNotifichePerCons(App.GB.codiceInOut);
                
                    
                    if(ds.Tables.Count != 0)
                    {
                        if (ds.Tables[0].Rows.Count != 0)
                        {

                            // The text is parsed with it-IT rules, so a numeric date is read day
                            // first. A value that cannot be parsed throws and ends in the catch
                            // below.
                            DateTime dataRediga = Convert.ToDateTime(ds.Tables[0].Rows[0]["da_ti"].ToString(), new System.Globalization.CultureInfo("it-IT"));
                            // ToShortDateString follows the thread culture, which
                            // Webpart.loadControl sets to it-IT after each load.
                            lbData.Content = dataRediga.ToShortDateString();
                            lbOra.Content = dataRediga.ToString("HH:mm", new System.Globalization.CultureInfo("it-IT"));
                            lbIdTrip.Content = ds.Tables[0].Rows[0]["id_trip"].ToString();
                            // The comparison is exact and case-sensitive. Only this evento text
                            // shows the expected-date panel and reads da_prev; every other value
                            // hides it and shows the coordinates.
                            if (ds.Tables[0].Rows[0]["evento"].ToString() == "NOTIFICA PREVENTIVA")
                            {
                                dataPrevista.Visibility = Visibility.Visible;
                                gps.Visibility = Visibility.Hidden;

                                DateTime dataPrevisto = Convert.ToDateTime(ds.Tables[0].Rows[0]["da_prev"].ToString(), new System.Globalization.CultureInfo("it-IT"));

                                lbDataPrevista.Content = dataPrevisto.ToShortDateString();
                                lbOraPrevista.Content = dataPrevisto.ToString("HH:mm", new System.Globalization.CultureInfo("it-IT"));

                            }
                            else
                            {
                                dataPrevista.Visibility = Visibility.Hidden;
                                gps.Visibility = Visibility.Visible;
                                lbLatitudine.Content = ds.Tables[0].Rows[0]["latitudine"].ToString();
                                lbLongitudine.Content = ds.Tables[0].Rows[0]["longitudine"].ToString();

                            }



                            lbSovranita.Content = ds.Tables[0].Rows[0]["sov_water_label"].ToString();
                            lbMotivo.Content = ds.Tables[0].Rows[0]["evento"].ToString();


                        }
                    }

                }
                catch (Exception exc)
                {
                    // A failure here, such as a missing column or a bad date, only shows a
                    // warning. Labels filled before the failure keep their new values.
                    MessageBoxEx.Show("Errore caricamento dati: " + exc.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                }
            }
        }


        /// <summary>
        /// Goes back by asking ViewState to load the LISTACONSULTAZIONE view into the main page.
        /// </summary>
        private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(path.LISTACONSULTAZIONE, "GDB", "vs=", App.GB.pagina);

        }

    }

}
