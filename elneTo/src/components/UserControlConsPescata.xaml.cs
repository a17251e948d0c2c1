/*
 * Shows a read-only view of one fishing operation, keyed by App.GB.codicePescata. The constructor
 * points the global "other species" table and code at this operation, then subscribes to the main
 * view's messages. On load it fills the date, time and position. It then chooses which panels to
 * show from FLAG_TONNOROSSO, LR, FLAG_PARTNER and the longline check, and ends by loading the
 * gear, which stores App.GB.codiceAttrezzo. Each list (partner vessels, species, sensitive
 * species, CVT, CVO) queries its own data in its Loaded event. The detail buttons copy the
 * selected row's key into App.GB before navigating to a detail page.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;
using elneTo.Views;

namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for UserControlConsPescata.xaml
    /// </summary>
    public partial class UserControlConsPescata : UserControl
    {
        private DL_MV2J_FAR far = new DL_MV2J_FAR();
        private DataSet ds = new DataSet();

        public UserControlConsPescata()
        {
            InitializeComponent();
            // These globals are set as soon as the control is built, so later pages see values for
            // this operation even before Loaded runs.
            App.GB.tabellaConsultazioneAltraSpecie = "MV2JFSPE";
            App.GB.codiceAltraSpecie = App.GB.codicePescata;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
            Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione di Operazione di Pesca");
        }

        /// <summary>
        /// Only "Indietro" and "Unload" have an effect. Unsubscribing goes through paginaPadre, so
        /// a null parent page leaves the handler attached.
        /// </summary>
        public void MessageHandler(string message)
        {
            switch (message)
            {
                case "Continua":
                    break;
                case "Indietro":
                    Indietro();
                    break;
                case "Aux":
                    return;
                case "Unload":
                    if (App.GB.paginaPadre != null)
                        ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
                    break;
            }
        }

        private void Indietro()
        {
           ViewState.getInstance().getViewState_STATIC(path.LISTACONSULTAZIONE, "GDB", "vs=", App.GB.pagina);
        }

       private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
            // This local DataSet is separate from the ds field.
            DataSet ds = far.select(App.GB.codicePescata);
            if (ds.Tables.Count != 0)
            {
                if(ds.Tables[0].Rows.Count != 0)
                {
                    // it-IT parsing reads the stored text day-first. The date label uses the
                    // current culture and the time is always 24-hour HH:mm.
                    DateTime dataCompleta = Convert.ToDateTime(ds.Tables[0].Rows[0]["DA_TI"].ToString(), new CultureInfo("it-IT"));
                    lbData.Content = dataCompleta.ToShortDateString();
                    lbOra.Content = dataCompleta.ToString("HH:mm", new CultureInfo("it-IT"));
                    lbLatitudine.Content = ds.Tables[0].Rows[0]["LT"].ToString();
                    lbLongitudine.Content = ds.Tables[0].Rows[0]["LG"].ToString();
                    // True only for the exact text "1"; "0", an empty string or DBNull all give
                    // false.
                    bool flagTonnoRosso = (ds.Tables[0].Rows[0]["FLAG_TONNOROSSO"].ToString().Equals("1")) ? true : false;
                    if (!flagTonnoRosso)
                    {
                        // The raw column object is compared with a string here, so it matches only
                        // when the column holds the string "1", not a numeric 1.
                        if (ds.Tables[0].Rows[0]["LR"].Equals("1"))
                            lbUltimaPescata.Visibility = Visibility.Visible;
                        else
                            lbUltimaPescata.Visibility = Visibility.Hidden;

                        if (ds.Tables[0].Rows[0]["FLAG_PARTNER"].Equals("1"))
                            stackNavi.Visibility = Visibility.Visible;
                        else
                        {
                            // The last assignment wins, so the partner panel ends Collapsed and
                            // takes no layout space.
                            stackNavi.Visibility = Visibility.Hidden;
                            stackNavi.Visibility = Visibility.Collapsed;
                        }
                            
                    }
                    
                    // The CVT and CVO lists are loaded here and again by their own Loaded
                    // handlers, so each may be queried twice.
                    if (flagTonnoRosso)
                    {
                        stackNoTonnoRosso.Visibility = Visibility.Hidden;
                        stackNoTonnoRosso.Visibility = Visibility.Collapsed;

                        stackTonnoRosso.Visibility = Visibility.Visible;
                        stackButtonJCI.Visibility = Visibility.Visible;
                        
                        loadListaCVT();
                        loadListaCVO();
                    }

                    // Trap per il palangaro
                    DL_MV2J_FAR dlFar = new DL_MV2J_FAR();
                    // This runs after the flag check and overrides it. For a longline operation
                    // stackTonnoRosso is collapsed even when the flag is set, while stackButtonJCI
                    // keeps the visibility set above.
                    if (dlFar.isPescataConAttrezzoPalangaro(App.GB.codicePescata))
                    {
                        stackTonnoRosso.Visibility = Visibility.Collapsed;
                    }

                    // Runs for every operation that was found, whatever the flags.
                    caricaAttrezzo();
                }                
            }
        }

        /// <summary>
        /// Reads the gear row for the operation. Managed gear shows the management button and hides
        /// the FO/DU counts; other gear does the reverse. In both cases GE is stored in
        /// App.GB.codiceAttrezzo for later pages. Nothing changes if no row is returned.
        /// </summary>
        private void caricaAttrezzo()
        {
            DL_MV2JFGEA ger = new DL_MV2JFGEA();
            DataSet dsAttrezzo = ger.infoAttrezzoPescata(App.GB.codicePescata);
            if(dsAttrezzo.Tables.Count != 0)
            {
                if(dsAttrezzo.Tables[0].Rows.Count != 0)
                {
                    lbAttrezzo.Content = dsAttrezzo.Tables[0].Rows[0]["DENOM"].ToString();
                    // Only "0" means not managed. For example "1" or an empty string both set
                    // ges_ger to true.
                    bool ges_ger = (dsAttrezzo.Tables[0].Rows[0]["GES_GER"].ToString().Equals("0")) ? false : true;
                    if (ges_ger)
                    {
                        buttonGestione.Visibility = Visibility.Visible;
                        stackNumOperazioniDurata.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        stackNumOperazioniDurata.Visibility = Visibility.Visible;
                        buttonGestione.Visibility = Visibility.Collapsed;
                        lbNumOperazioni.Content = dsAttrezzo.Tables[0].Rows[0]["FO"].ToString();
                        lbDurata.Content = dsAttrezzo.Tables[0].Rows[0]["DU"].ToString();

                    }
                    App.GB.codiceAttrezzo = dsAttrezzo.Tables[0].Rows[0]["GE"].ToString();
                }  
            }
            
        }

        private void lbNaviPartner_Loaded(object sender, RoutedEventArgs e)
        {
            DL_MV2JFPFP dlFPFP = new DL_MV2JFPFP();
            // The whole DataSet becomes the DataContext, and the XAML binding picks the table to
            // show. With no tables the list keeps its previous context.
            DataSet ds = dlFPFP.selectListaNaviPartner(App.GB.codicePescata);
            if (ds.Tables.Count != 0)
                lbNaviPartner.DataContext = ds;
        }

        private void buttonCaratteristiche_Click(object sender, RoutedEventArgs e)
        {
            DataRowView DR;
            // The cast succeeds for a null selection, which is handled next.
            DR = ((DataRowView)(this.lbNaviPartner.SelectedItem));
            if (DR == null)
                MessageBoxEx.Show("Selezionare una nave partner!", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            else
                App.GB.codiceNavePartner = DR[7].ToString();
        }

        private void lbSpecie_Loaded(object sender, RoutedEventArgs e)
        {
            DL_MV2JFSPE spe = new DL_MV2JFSPE();
            DataSet ds = spe.selectSpeciePesca(App.GB.codicePescata);
            if (ds.Tables.Count != 0)
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    // Each WT value is replaced in place with
                    // Utility.ConverteDaObjectToStringaDecimal's result before binding. This needs
                    // the column type to accept the returned value.
                    ds.Tables[0].Rows[i]["WT"] = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["WT"]);
                }                
                lbSpecie.DataContext = ds;
            }
            
        }

        private void buttonGestione_Click(object sender, RoutedEventArgs e)
        {
            // Management details open on the same page; they can use App.GB.codiceAttrezzo set in
            // caricaAttrezzo.
            ViewState.getInstance().getViewState_STATIC(path.CONSLISTAGESGER, "GDB", "vs=", App.GB.pagina);
        }

        private void buttonGestioneCVTCVO_Click(object sender, RoutedEventArgs e)
        {
        }

        private void listaCVT_Loaded(object sender, RoutedEventArgs e)
        {
            loadListaCVT();
        }

        private void listaCVO_Loaded(object sender, RoutedEventArgs e)
        {
            loadListaCVO();
        }

        /// <summary>
        /// Queries by App.GB.ir and the operation code. A DataSet with no tables is turned into an
        /// exception, so it and any query error reach the same message box. In both cases listaCVT
        /// keeps its previous DataContext.
        /// </summary>
        private void loadListaCVT()
        {
            DL_MV2JFCVT cvt = new DL_MV2JFCVT();
            try
            {
                DataSet dsCVT = cvt.selectByProgr(App.GB.ir, App.GB.codicePescata);
                if (dsCVT.Tables.Count != 0)
                {
                    listaCVT.DataContext = dsCVT;
                }
                else
                {
                    throw new Exception("Errore durante il recupero della nave che trasporta il pesce");
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
         }

        /// <summary>
        /// Same pattern as loadListaCVT for the CVO list, including the same error text.
        /// </summary>
        private void loadListaCVO()
        {
            DL_MV2JFCVO cvo = new DL_MV2JFCVO();
            try
            {
                DataSet dsCVO = cvo.selectByProgr(App.GB.ir, App.GB.codicePescata);
                if (dsCVO.Tables.Count != 0)
                {
                    listaCVO.DataContext = dsCVO;
                }
                else
                {
                    throw new Exception("Errore durante il recupero della nave che trasporta il pesce");
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }         
        }

        private void buttonDettaglioCVO_Click(object sender, RoutedEventArgs e)
        {
            DataRowView DR;
            DR = ((DataRowView)(this.listaCVO.SelectedItem));
            // The CVO list must have a selection. Without one only a warning is shown and
            // App.GB.contCVO is left unchanged.
            if (DR == null)
                MessageBoxEx.Show("Selezionare un elemento!", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            else
            {
                // The key is stored globally before navigating so the CONSCVO page can be opened
                // for this row.
                App.GB.contCVO = DR["CONT_CVO"].ToString();
                ViewState.getInstance().getViewState_STATIC(path.CONSCVO, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void buttonDettaglioCVT_Click(object sender, RoutedEventArgs e)
        {
            DataRowView DR;
            DR = ((DataRowView)(this.listaCVT.SelectedItem));
            // Same rule as the CVO button: there is no navigation without a selected CVT row.
            if (DR == null)
                MessageBoxEx.Show("Selezionare un elemento!", "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            else
            {
                App.GB.contCVT = DR["CONT_CVT"].ToString();
                ViewState.getInstance().getViewState_STATIC(path.CONSCVT, "GDB", "vs=", App.GB.pagina);
            }
        }

        private void buttonDettaglioJCI_Click(object sender, RoutedEventArgs e)
        {
            // Needs no selection; it opens the summary for the current operation code.
            ViewState.getInstance().getViewState_STATIC(path.CONSRIEPILOGOPESCATATONNOROSSO, "GDB", "vs=", App.GB.pagina);
        }

        private void lbSpecie_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This enables the CVO button from the species list. The click handler still checks
            // the CVO list's own selection.
            buttonDettaglioCVO.IsEnabled = true;
        }

        private void lbNaviPartner_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            buttonDettaglioCVT.IsEnabled = true;
        }

        private void listaCVO_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse press on a non-empty list enables the button, even on empty space, which
            // is why the click handler checks for a null selection.
            if (listaCVO.Items.Count > 0)
            {
                buttonDettaglioCVO.IsEnabled = true;
            }
        }

        private void listaCVT_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (listaCVT.Items.Count > 0)
            {
                buttonDettaglioCVT.IsEnabled = true;
            }
        }

        private void lbSpecieSensibili_Loaded(object sender, RoutedEventArgs e)
        {
            DL_MV2JFSPE spe = new DL_MV2JFSPE();
            // Unlike lbSpecie, these rows are bound as returned, with no WT conversion.
            DataSet ds = spe.selectSpecieSensibili(App.GB.codicePescata);
            if (ds.Tables.Count != 0)
            {
                lbSpecieSensibili.DataContext = ds;
            }
        }
    }
}
