using System;
using System.Windows;
using System.Windows.Controls;
using elneTo.core;
using elneTo.Views;
using elneTo.Resources;
using System.Windows.Threading;
using elneTo.dataLayer;
using System.Data;
using elneTo;

namespace elneTo.components
{
	/// <summary>
	/// Interaction logic for UserControlListaTrasbordo.xaml
	/// </summary>
	public partial class UserControlListaTrasbordo : UserControl
	{
		/// <summary>
		/// Accesso ai dati dei trasbordi
		/// </summary>
		DL_MV2JTRA tra = new DL_MV2JTRA();

		public UserControlListaTrasbordo()
		{
			InitializeComponent();

			// Clearing the progressive here means the transshipment page opens in insert mode
			// unless an edit sets it again.
			App.GB.progressivoTrasbordo = "";

			((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
			Webpart.SetupPagina(true, false, false, false, false, false, "", "Dichiarazione di Trasbordo", "", "");
		}

		/// <summary>
		/// Messagehandler.
		/// </summary>
		/// <param name="message">Messaggio</param>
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
				// The handler was added on App.GB.pagina but is removed from paginaPadre. On
				// unload the current page is expected to have become the parent.
				if (App.GB.paginaPadre != null) ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
			}
		}

		/// <summary>
		/// Bottone per aggiungere un trasbordo.
		/// </summary>
		/// <param name="sender">Oggetto da cui scaturisce l'evento.</param>
		/// <param name="e">Dato relativo all'evento</param>
		private void buttonAggiungiTrasbordo_Click(object sender, RoutedEventArgs e)
		{
			// progressivoTrasbordo is left empty from the constructor, so the transshipment page
			// gets no existing record to load.
			ViewState.getInstance().getViewState_STATIC(path.TRASBORDO, "GDB", "vs=", App.GB.pagina);
		}

		/// <summary>
		/// Bottone per aggiornare un trasbordo.
		/// </summary>
		/// <param name="sender">Oggetto da cui scaturisce l'evento.</param>
		/// <param name="e">Dato relativo all'evento</param>
		private void buttonAggiornaTrasbordo_Click(object sender, RoutedEventArgs e)
		{
			DataRowView item = (DataRowView)listBoxOperazioniTrasbordo.SelectedItem;

			if (item == null)
				MessageBoxEx.Show("Selezionare un Trasbordo.", "Inserimento Trasbordo", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
			else
			{
				// Column 1 of the selected row is the transshipment's progressive key. The edit
				// page reads it from App.GB.progressivoTrasbordo, which tells it to edit this
				// record instead of creating one.
				App.GB.progressivoTrasbordo = item[1].ToString();
				ViewState.getInstance().getViewState_STATIC(path.TRASBORDO, "GDB", "vs=", App.GB.pagina);
			}
		}

		/// <summary>
		/// Bottone per eliminare il trasbordo selezionato.
		/// </summary>
		/// <param name="sender">Oggetto da cui scaturisce l'evento.</param>
		/// <param name="e">Dato relativo all'evento</param>
		private void buttonEliminaTrasbordo_Click(object sender, RoutedEventArgs e)
		{
			DataRowView item = (DataRowView)listBoxOperazioniTrasbordo.SelectedItem;

			if (item == null)
				MessageBoxEx.Show("Selezionare un Trasbordo", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
			else
			{
				MessageBoxResult result = MessageBoxEx.Show("Vuoi eliminare la 'Dichiarazione di Trasbordo' selezionata?", "Conferma", MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center, "", "", "");

				if (result == MessageBoxResult.Yes)
				{
					DL_MV2JTRA tra = new DL_MV2JTRA();

					// Uses a fresh data-access instance rather than the field. The key comes from
					// column 1, as in the edit path.
					tra.deleteTrasbordo(item[1].ToString());

					// Reloads so the deleted row disappears. The selection is gone, so both
					// buttons are disabled again below.
					loadListaTrasbordi();

					// These stay disabled until the list gets focus again with at least one row,
					// so edit and delete never start with a stale selection.
					buttonAggiornaTrasbordo.IsEnabled = false;
					buttonEliminaTrasbordo.IsEnabled = false;
				}
			}
		}

		/// <summary>
		/// Evento richiamato dal bottone indietro che rimanda alla viewstate dichiarazioni
		/// </summary>
		private void Indietro()
		{
			String codiceAttrezzo = App.GB.codiceAttrezzo;

			// se attrezzo tonno rosso rimanda alla pagina delle dichiarazioni tonno rosso
			if (App.GB.tonnoRosso.Equals("1")) {
				ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONITONNOROSSO, "GDB", "vs=", App.GB.pagina);
			} else {
				ViewState.getInstance().getViewState_STATIC(path.DICHIARAZIONI, "GDB", "vs=", App.GB.pagina);
			}
		}

		/// <summary>
		/// Metodo richiamato al termine della generazione della Listbox.
		/// </summary>
		/// <param name="sender">Oggetto da cui scaturisce l'evento.</param>
		/// <param name="e">Dato relativo all'evento.</param>
		private void listBoxOperazioniTrasbordo_Loaded(object sender, RoutedEventArgs e)
		{
			loadListaTrasbordi();
		}

		/// <summary>
		/// Metodo per il caricamento della listbox dei trasbordi
		/// </summary>
		private void loadListaTrasbordi()
		{
			DataSet dsTrasbordi = new DataSet();

			// Filters on the bluefin-tuna flag, so only unsent declarations of the active catch
			// type are listed.
			dsTrasbordi = tra.selectTrasbordoNonInviato(App.GB.tonnoRosso);

			// carica se ha trovato tabelle
			if (dsTrasbordi.Tables.Count != 0)
				listBoxOperazioniTrasbordo.DataContext = dsTrasbordi;
		}

		/// <summary>
		/// Metodo che abilita i bottoni solo quando vi siano delle righe nella listbox
		/// </summary>
		/// <param name="sender">Oggetto da cui scaturisce l'evento.</param>
		/// <param name="e">Dato relativo all'evento.</param>
		private void listBoxOperazioniTrasbordo_GotFocus(object sender, RoutedEventArgs e)
		{
			// Buttons are enabled on focus, not on selection, so clicking them with nothing
			// selected still reaches the null checks in the handlers.
			if (listBoxOperazioniTrasbordo.Items.Count > 0)
			{
				buttonAggiornaTrasbordo.IsEnabled = true;
				buttonEliminaTrasbordo.IsEnabled = true;
			}
		}
	}
}
