using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;

namespace elneTo.Views
{
    /// <summary>
    /// Pagina principale: intestazione con i pulsanti comuni, area delle schermate
    /// (ContentCanvasMain) e barra di stato (ContentCanvasStatusBar). Le schermate ricevono i
    /// comandi dell'intestazione iscrivendosi a AssegnaControllo().NewMessage.
    /// </summary>
    public partial class MainView : Page
    {
        /// <summary>
        /// Inoltra alla schermata caricata i comandi dell'intestazione: "Continua", "Indietro",
        /// "Aux" e, prima che la schermata venga sostituita, "Unload".
        /// </summary>
        public class ControlloEventi
        {
            public event Action<string> NewMessage;

            public void InviaMessaggio(string messaggio)
            {
                Action<string> handler = NewMessage;
                if (handler != null)
                    handler(messaggio);
            }
        }

        private readonly ControlloEventi controlloEventi = new ControlloEventi();
        private bool avviata = false;
        private bool frecciaAnimata = false;

        public MainView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Restituisce sempre lo stesso oggetto, così una schermata si stacca dall'oggetto a cui
        /// si è iscritta.
        /// </summary>
        public ControlloEventi AssegnaControllo()
        {
            return controlloEventi;
        }

        /// <summary>
        /// Chiamato da Webpart prima di sostituire la schermata: la schermata uscente riceve
        /// "Unload" e si stacca dai comandi; l'animazione della freccia avviata da lei si ferma.
        /// </summary>
        public void LiberaControlloEventi()
        {
            cmdContinua.BeginAnimation(UIElement.OpacityProperty, null);
            frecciaAnimata = false;
            controlloEventi.InviaMessaggio("Unload");
        }

        /// <summary>
        /// Fa lampeggiare il pulsante Continua (la freccia di invio) quando ci sono dichiarazioni
        /// da inviare.
        /// </summary>
        public void AnimazioneFreccia()
        {
            // Le schermate la richiamano a ogni controllo periodico: l'animazione in corso continua.
            if (frecciaAnimata)
                return;
            frecciaAnimata = true;

            DoubleAnimation animazione = new DoubleAnimation(1.0, 0.3, new Duration(TimeSpan.FromMilliseconds(700)));
            animazione.AutoReverse = true;
            animazione.RepeatBehavior = RepeatBehavior.Forever;
            cmdContinua.BeginAnimation(UIElement.OpacityProperty, animazione);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (avviata)
                return;
            avviata = true;

            // Barra di stato, creata con App.GB
            if (App.GB.statusBarControl != null && ContentCanvasStatusBar.Content == null)
                ContentCanvasStatusBar.Content = App.GB.statusBarControl;

            // La prima schermata si carica dopo che la finestra è visibile, perché un eventuale
            // MessageBoxEx ha la finestra principale come Owner.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(PrimaSchermata));
        }

        /// <summary>
        /// Prima installazione o nessuna imbarcazione registrata: autenticazione dell'armatore
        /// (che porta al setup). Altrimenti il menu principale.
        /// </summary>
        private async void PrimaSchermata()
        {
            // Una versione precedente va rimossa prima di proseguire: se l'utente rifiuta (o la
            // rimozione non riesce) l'applicazione si chiude.
            if (!new Uninstall().VerificaInstallazione())
            {
                App.GB.modoDiUscita = App.GlobalData.modiDiUscita.esciSubito;
                Application.Current.Shutdown();
                return;
            }

            string pagina = path.OPERAZIONI;

            if (App.GB.primaInstallazione || !await CaricaDatiNave())
                pagina = path.AUTENTICAARMATORE;

            Log.LogWrite("Prima schermata: " + pagina, Log.logType.info);
            ViewState.getInstance().getViewState_STATIC(pagina, "GDB", "vs=", App.GB.pagina);
        }

        /// <summary>
        /// Legge l'imbarcazione registrata (MV2JANAG) in App.GB e ne verifica sul server le
        /// abilitazioni che le schermate leggono; false se non ce n'è. Il setup la richiama dopo
        /// aver registrato l'imbarcazione.
        /// </summary>
        public async Task<bool> CaricaDatiNave()
        {
            DataSet ds = new DL_MV2JANAG().select();
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return false;

            DataRow nave = ds.Tables[0].Rows[0];
            App.GB.ir = nave["IR"].ToString();
            App.GB.nomeNave = nave["NA"].ToString();
            App.GB.targa = nave["XR"].ToString();

            txtDatiNave.Text = App.GB.ir + "\n" + App.GB.nomeNave + "\n" + App.GB.targa;

            // Le abilitazioni salvate dall'ultima verifica valgono finché il server non risponde.
            Func<string, string, string> salvata = (colonna, predefinita) => nave[colonna].ToString() != "" ? nave[colonna].ToString() : predefinita;
            App.GB.abilitazioneTonnoRosso = salvata("ABIL_TONNO_ROSSO", "N");
            App.GB.abilitazioneTrapLine = salvata("ABIL_TRAP_LINE", "N");
            App.GB.abilitazioneEntrataUscita = salvata("ABIL_ENTRATA_USCITA", "N");
            App.GB.abilitazioneTracciaturaZSTonnoRosso = salvata("TRACC_TONNO_ROSSO", "N");
            App.GB.abilitazioneInWhiteList = salvata("WHITE_LIST", "N");
            App.GB.pregressoAbilitato = salvata("PREGRESSO_ENABLE", "");
            App.GB.pregressoDataInizio = salvata("PREGRESSO_DATA_INIZIO", "");
            App.GB.pregressoDataFine = salvata("PREGRESSO_DATA_TERMINE", "");

            // Ogni verifica salva il valore in App.GB e in MV2JANAG; gli errori si mostrano insieme.
            Api api = new Api();
            string errori = "";
            foreach (Func<Task<Request.RequestResult>> verifica in new Func<Task<Request.RequestResult>>[] { Api.ApiVerificaAbilitazioneToRoToRo,
                api.ApiVerificaAbilitazioneTrapLine, api.VerificaAbilitazioneEntrataUscita, api.VerificaPregresso, () => api.aggiornaTracciaturaZoneDiSforzoTonnoRosso(null) })
            {
                Request.RequestResult esito = await verifica();
                if (esito.Error) errori += esito.ResultString + "\n\n";
            }
            // Le versioni del server segnano da aggiornare gli archivi locali più vecchi.
            List<DL_MV2J_DB_VERSIONI.ListaDB> listaDB = new List<DL_MV2J_DB_VERSIONI.ListaDB>();
            Request.RequestResult versioniServer = await api.verificaAggiornamenti(listaDB);
            string errVersioni;
            if (versioniServer.Error) errori += versioniServer.ResultString + "\n\n";
            else if (!api.AggiornaDBlocali(new DL_MV2J_DB_VERSIONI(), listaDB, out errVersioni)) errori += errVersioni + "\n\n";
            if (errori != "")
                MessageBoxEx.Show(errori.Trim(), "Verifica abilitazioni", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            return true;
        }

        private void cmdContinua_Click(object sender, RoutedEventArgs e)
        {
            controlloEventi.InviaMessaggio("Continua");
        }

        private void cmdIndietro_Click(object sender, RoutedEventArgs e)
        {
            controlloEventi.InviaMessaggio("Indietro");
        }

        private void cmdAux_Click(object sender, RoutedEventArgs e)
        {
            controlloEventi.InviaMessaggio("Aux");
        }

        private void cmdInfo_Click(object sender, RoutedEventArgs e)
        {
            ViewState.getInstance().getViewState_STATIC(path.ABOUT, "GDB", "vs=", App.GB.pagina);
        }

        private void cmdArmatore_Click(object sender, RoutedEventArgs e)
        {
            ViewState.getInstance().getViewState_STATIC(path.AUTENTICAARMATORE, "GDB", "vs=", App.GB.pagina);
        }
    }
}
