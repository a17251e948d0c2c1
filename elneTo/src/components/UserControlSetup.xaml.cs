/*
 * Lets the user pick a vessel from the globally loaded list and shows its details. On confirmation
 * it registers the vessel with the server and writes it to the local database. The host MainView
 * sends button messages to MessageHandler, which routes Continua to Conferma and Indietro to back
 * navigation. Conferma validates the fields and calls registra for the server association, then
 * writes the vessel record and its partita, reloads the vessel data and moves to the commander
 * screen. aggiornamentoGrafica locks and unlocks the form around the server call, and the field ir
 * carries the selected registry number from Conferma into registra.
 */
namespace elneTo.components
{
    using businessLayer;
    using core;
    using dataLayer;
    using dataLayer.businessLayer;
    using elneTo.Resources;
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Threading.Tasks;
    using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Threading;
    using Views;
    
    
    /// <summary>
    /// Interaction logic for UserControlSetup.xaml
    /// </summary>
    public partial class UserControlSetup : UserControl
    {
        private DL_MV2JANAG ANAG = new DL_MV2JANAG();
		/// <summary>
		/// Registry number of the vessel being confirmed; Conferma sets it before registra reads
		/// it.
		/// </summary>
		private string ir = "";
        /// <summary>
        /// Length taken from the selected vessel in cbIR_SelectionChanged and passed to
        /// ANAG.insert; 0 when the vessel has none.
        /// </summary>
        private double lft = 0;
        private System.Collections.Generic.List<Imbarcazione> listaImbarcazioni = App.GB.listaImbarcazioni;

        private enum mode { start, stop, text }

        public UserControlSetup()
        {
            InitializeComponent();
            App.GB.modoDiUscita = App.GlobalData.modiDiUscita.esciMaChiedi;
            alertBorder.Visibility = Visibility.Hidden;
            ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
            Webpart.SetupPagina(/*Indietro*/ true,  /*Conferma*/ false,  /*Riepilogo*/ false,  /*Header*/ true,  /*RiepilogoLaterale*/ false,  /*Alert*/ false, /*title*/ "", /*intestaPopUp */"Autenticazione Imbarcazione", /*LblContinua*/ "", /*LblIndietro*/ "");
            // Records the current view so that screens opened from here can return to it.
            App.GB.BackViewState = App.GB.ViewState;
            popolaComboIr(cbIR, listaImbarcazioni);
            // Continua starts disabled unless the combo already has a selection.
            AbilitaConferma();
        }

        public void MessageHandler(string message)
        {
            switch (message)
            {
                case "Continua":
                    {
                        Conferma();
                        break;
                    }
                case "Indietro":
                    {
                        Indietro();
                        break;
                    }
                case "Aux":
                    {
                        break;
                    }
                // On unload, detaches from the parent page's controller so this handler stops
                // receiving button messages.
                case "Unload": if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler; break;
            }
        }

        /// <summary>
        /// Checks the fields in order and stops at the first failure, showing its message. The
        /// external identifier must be non-empty and at most 14 characters, while the boat name may
        /// be empty but at most 35.
        /// </summary>
        private bool validaCampi()
        {
            if (cbIR.SelectedValue == null)
            {
                MessageBoxEx.Show("Il Numero UE di registro è un campo obbligatorio", "Verifica parametri", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            if (Utility_di_validazione.isEmpty(tbIdentificativoEsterno.Text) || !Utility_di_validazione.LunghezzaTestoMax(tbIdentificativoEsterno.Text, 14))
            {
                MessageBoxEx.Show("L'identificativo esterno è un campo obbligatorio e può avere al massimo 14 caratteri", "Verifica parametri", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            if (!Utility_di_validazione.LunghezzaTestoMax(tbNomeBarca.Text, 35))
            {
                MessageBoxEx.Show("Il nome della barca può avere al massimo 35 caratteri", "Verifica parametri", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                return false;
            }
            return true;
        }

        private void cbIR_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Imbarcazione i = (Imbarcazione)cbIR.SelectedValue;
            tbRadio.Text = i.Rc;
            tbIdentificativoEsterno.Text = i.Xr;
            tbNomeBarca.Text = i.Na;
            // Parses with the invariant culture, so the dot is the decimal separator: "12.5" gives
            // 12.5, and a null or empty value gives 0.
            lft = (i.Lft != null && i.Lft != "") ? double.Parse(i.Lft, CultureInfo.InvariantCulture) : 0;
            // Missing IMO and ICCAT codes are shown as n.d., and Conferma saves that text as is.
            if (String.IsNullOrEmpty(i.Imo)) tbImo.Text = "n.d."; else tbImo.Text = i.Imo;
            if (String.IsNullOrEmpty(i.Iccat)) tbIcaat.Text = "n.d."; else tbIcaat.Text = i.Iccat;

            AbilitaConferma();
        }

        private void popolaComboIr(ComboBox cb, System.Collections.Generic.List<Imbarcazione> listaImbarcazioni)
        {
			cb.ItemsSource = listaImbarcazioni;
        }

		private async Task<bool> registra()
		{
            // The demo registry number skips the server call and counts as registered.
            if (ir.Equals(App.GB.irDemo))
            {
                return true;
            }
            Api update = new Api();
            aggiornamentoGrafica(mode.start, "Autenticazione Armatore, attendere...");

			Request.RequestResult updateResult = await update.associaArmatore(ir);

			if (updateResult.Error)
			{
                aggiornamentoGrafica(mode.start, updateResult.ResultString);
                // Shows the server error; a Cancel result, from the second button, opens the
                // portal link before failure is reported.
                if(MessageBoxEx.Show(updateResult.ResultString, "Autentica Armatore", MessageBoxButton.OKCancel,  MessageBoxImage.Exclamation, TextAlignment.Center, "OK", "PORTALE", "")== MessageBoxResult.Cancel)
                {
                    Process.Start(App.GB.portaleLink);
                }
				return false;
			}
			return true;
		}

		private void Indietro()
        {
            ViewState.getInstance().getViewState_STATIC(path.AUTENTICAARMATORE, "GDB", "vs=", App.GB.pagina);
        }

        private async void Conferma()
        {
			if (validaCampi())
		    {
                string idRadio = Utility_di_validazione.isEmpty(tbRadio.Text) ? "n.d." : tbRadio.Text;
                string icaat = Utility_di_validazione.isEmpty(tbIcaat.Text) ? "n.d." : tbIcaat.Text;
                string imo = Utility_di_validazione.isEmpty(tbImo.Text) ? "n.d." : tbImo.Text;
                // Stored in the field because registra reads it from there.
                ir = ((Imbarcazione)cbIR.SelectedValue).Ir;
				aggiornamentoGrafica(mode.start, "Connessione in corso, attendere...");

				if(await registra())
                {
					// When aggiornaAnagrafica is set (this method sets it after each success), the
					// script runs before the new vessel record is inserted.
					if (App.GB.aggiornaAnagrafica)
					{
						Utility.aggiornaDB("scriptDisinstallaPeschereccio.txt");
					}
					ANAG.insert(ir, idRadio, tbIdentificativoEsterno.Text, tbNomeBarca.Text.ToUpperInvariant(), icaat, imo, "", "", App.GB.numeroInstallazione, "", "", "", lft);
					string partita = ((Imbarcazione)cbIR.SelectedValue).Partita;
					string irPartita = "";
					string dataSbarco = "";
					int progressivo = 0;
					// A stored partita is split on '/': a value like IR/dd.MM.yyyy/3 gives
					// irPartita IR, the date with its dots turned into slashes, and progressivo 3.
					if (!partita.Equals(""))
					{
						string[] arrayPartita = partita.Split('/');
						irPartita = arrayPartita[0];
						dataSbarco = arrayPartita[1].Replace('.', '/');
						progressivo = Convert.ToInt32(arrayPartita[2]);
					}
					else
					{
						// With no partita, one is built from the registry number, the GPS local
						// date and progressivo 0, in the same IR/dd.MM.yyyy/n form that the other
						// branch splits.
						irPartita = ir;
						dataSbarco = App.GB.gpsLocalData.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT"));
						progressivo = 0;
						partita = ir + "/" + App.GB.gpsLocalData.ToString("dd.MM.yyyy", new System.Globalization.CultureInfo("it-IT")) + "/" + progressivo.ToString();
					}
					new DL_MV2J_ETI().insertPartita(irPartita, dataSbarco, progressivo, partita);
					// The vessel just written is the one the next screens read, with its
					// enablements checked on the server.
					await ((MainView)App.GB.pagina).CaricaDatiNave();
                    // Makes a later confirmation run the script before it inserts its vessel.
                    App.GB.aggiornaAnagrafica = true;
					aggiornamentoGrafica(mode.stop, "");
					MessageBoxEx.Show("Registrazione avvenuta con successo", "Registrazione", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center);
				    ViewState.getInstance().getViewState_STATIC(path.COMANDANTE, "GDB", "vs=", App.GB.pagina);
				}
				else
                {
					// The stop mode disables Continua, so it is enabled again here to let the user
					// retry.
					aggiornamentoGrafica(mode.stop, "");
					((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Continua is enabled only while a vessel is selected; a SelectedIndex of -1 means none
        /// is.
        /// </summary>
        private void AbilitaConferma()
        {
            if (cbIR.SelectedIndex > -1) { ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true; }
            else { ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false; }
        }

        /// <summary>
        /// start disables navigation and inputs and shows the text in the alert banner. stop
        /// restores them but leaves Continua disabled. text only changes the message.
        /// </summary>
        private void aggiornamentoGrafica(mode modo, string testo)
        {
            if (modo == mode.start)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    ((MainView)App.GB.pagina).cmdIndietro.IsEnabled = false;
                    ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
                    alertBorder.Visibility = Visibility.Visible;
                    cbIR.IsEnabled = false;
                    tbNomeBarca.IsEnabled = false;
                    tbIcaat.IsEnabled = false;
                    tbIdentificativoEsterno.IsEnabled = false;
                    tbImo.IsEnabled = false;
                    tbRadio.IsEnabled = false;
                    alert.Text = testo;
                }));
            }
            else if (modo == mode.stop)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    ((MainView)App.GB.pagina).cmdIndietro.IsEnabled = true;
                    ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
                    alertBorder.Visibility = Visibility.Hidden;
                    cbIR.IsEnabled = true;
                    tbNomeBarca.IsEnabled = true;
                    tbIcaat.IsEnabled = true;
                    tbIdentificativoEsterno.IsEnabled = true;
                    tbImo.IsEnabled = true;
                    tbRadio.IsEnabled = true;
                    alert.Text = testo;
                }));
            }
            else if (modo == mode.text) { alert.Text = testo; }
            // Running an empty action at Background priority lets pending higher-priority work,
            // rendering included, finish first, so the change shows before the caller goes on to a
            // long step.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));

        }

        
    }
}
