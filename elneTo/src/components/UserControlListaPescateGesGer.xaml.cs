/*
 * Lets the user manage at most one calata (listaGES) and one recupero (listaGER) for the fishing
 * operation identified by App.GB.progressivoPescata, loading and deleting rows through the
 * data-layer classes. The constructor saves the back view state, subscribes MessageHandler to the
 * main view's messages and sets up the page, so the main view's Continua and Indietro commands
 * then drive Conferma and Indietro. Each delete reloads both lists from the database, and the
 * Aggiungi buttons open the entry views only while the matching list is empty. Conferma moves on
 * to species entry when a recupero exists. Otherwise it deletes already stored species if the user
 * agrees, clears the operation flags and returns to the operations view or the catch list.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;


using elneTo.core;
using elneTo.Resources;
using elneTo.dataLayer;
using elneTo.Views;
using elneTo.businessLayer;


namespace elneTo.components
{
	/// <summary>
	/// Logica di interazione per UserControlListaPescateGesGer.xaml
	/// </summary>
	public partial class UserControlListaPescateGesGer : UserControl
	{
		/// <summary>
		/// Set to true in Conferma when stored species rows exist for the current operation;
		/// nothing in this control sets it back to false, so it stays true for this instance.
		/// </summary>
		private bool specieInserite = false;

		public UserControlListaPescateGesGer()
		{
			InitializeComponent();
			// Saves the current view state as the back target before this page becomes the active
			// one.
			App.GB.BackViewState = App.GB.ViewState;
			// The label shows the gear name already held in the global state; no query is made
			// here.
			lbNome.Content = App.GB.nomeAttrezzoPescata;
			((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
			Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Operazione di Pesca", "", "");
			((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
		}

		/// <summary>
		/// Receives the commands broadcast by the main view; Aux and any unknown message are
		/// ignored.
		/// </summary>
		public void MessageHandler(string message)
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
					// On Unload the handler is detached from paginaPadre's message source; nothing
					// is detached when paginaPadre is null.
					if (App.GB.paginaPadre != null)
						((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
					break;
			}
		}

		private void Conferma()
		{
			// At least one of the two lists must have a row before the user can continue;
			// otherwise only the message is shown and the page stays.
			if (!listaGES.HasItems && !listaGER.HasItems)
			{
				MessageBoxEx.Show("E' necessario inserire almeno una calata o un recupero per l'attrezzo selezionato per l'Operazione di Pesca.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			else
			{
				DL_MV2JFSPE b = new DL_MV2JFSPE();
				// Species already stored for this operation, whichever it is.
				if (b.selectSpeciePesca(App.GB.progressivoPescata).Tables[0].Rows.Count != 0)
				{
					specieInserite = true;
				}
				// With no recupero, stored species cannot stay: the user must confirm, and
				// answering No returns with nothing deleted and no navigation.
				if (!listaGER.HasItems && specieInserite)
				{
					if (MessageBoxEx.Show("Senza un 'Recupero' le Specie già inserite saranno eliminate, continuare?", "Pescata", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
						return;
					b.deleteTutteSpecie(App.GB.progressivoPescata);
				}
				// A recupero leads on to species entry, through the partner list first when the
				// vessel is flagged as a partner.
				if (listaGER.HasItems)
				{
					if (App.GB.isNavePartner)
						ViewState.getInstance().getViewState_STATIC(path.LISTAPARTNER, "GDB", "vs=", App.GB.pagina);
					else
						ViewState.getInstance().getViewState_STATIC(path.LISTASPECIEPESCA, "GDB", "vs=", App.GB.pagina);
				}
				else
				{
					// Without a recupero the operation ends here, so the partner, gear and edit
					// flags and the last-species variables are cleared before leaving.
					App.GB.isNavePartner = false;
					App.GB.isAttrezzoGesGer = false;
					App.GB.isModificaPescata = false;
					Utility.resettaVaribiliUltimaSpecie();
					// In correction mode the flow returns to the operations view instead of the
					// catch list.
					if (App.GB.correzione)
						ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
					else
						ViewState.getInstance().getViewState_STATIC(path.LISTAPESCATE, "GDB", "vs=", App.GB.pagina);
				}
			}
		}

		private void buttonEliminaGes_Click(object sender, RoutedEventArgs e)
		{
			// Rows are bound as DataRowView items; column 0 holds the id passed to deleteGes.
			DataRowView v = (DataRowView)listaGES.SelectedItem;
			if (v == null)
				MessageBoxEx.Show("Selezionare un elemento.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.YesNo, MessageBoxImage.Question);
			else
			{
				string id = v[0].ToString();
				DL_MV2JFGEA_GES dataLayer = new DL_MV2JFGEA_GES();
				dataLayer.deleteGes(id);
				// Both lists are reloaded from the database after the delete so the view matches
				// the stored data.
				loadListaGES();
				loadListaGER();
			}
			VerificaContinua();
		}

		private void VerificaContinua()
		{
			if (listaGER.Items.Count > 0 || listaGES.Items.Count > 0)
			{
				((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
			}
			else
			{
				((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
			}
		}

		private void buttonAggiungiGes_Click(object sender, RoutedEventArgs e)
		{
			// Only one calata is allowed per operation, so adding is refused while listaGES
			// already has a row.
			if (listaGES.HasItems)
			{
				MessageBoxEx.Show("Impossibile inserire più di una calata per l'Operazione di Pesca.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.YesNo, MessageBoxImage.Question);
			}
			else
			{
				ViewState.getInstance().getViewState_STATIC(path.INFOGES, "GDB", "vs=", App.GB.pagina);
			}
		}

		private void buttonEliminaGer_Click(object sender, RoutedEventArgs e)
		{
			DataRowView v = (DataRowView)listaGER.SelectedItem;
			if (v == null)
				MessageBoxEx.Show("Selezionare un elemento.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
			else
			{
				string id = v[0].ToString();
				DL_MV2JFGEA_GER dataLayer = new DL_MV2JFGEA_GER();
				dataLayer.deleteGer(id);
				loadListaGES();
				loadListaGER();
			}
			VerificaContinua();
		}


		private void buttonAggiungiGer_Click(object sender, RoutedEventArgs e)
		{
			// Only one recupero is allowed per operation, so adding is refused while listaGER
			// already has a row.
			if (listaGER.HasItems)
			{
				MessageBoxEx.Show("Impossibile inserire più di un recupero per l'Operazione di Pesca.", "Dichiarazione di Operazione di Pesca", MessageBoxButton.YesNo, MessageBoxImage.Question);
			}
			else
			{
				ViewState.getInstance().getViewState_STATIC(path.INFOGER, "GDB", "vs=", App.GB.pagina);
			}
		}




		/// <summary>
		/// Each list fills itself when its element loads, so the constructor does not query the
		/// data.
		/// </summary>
		private void listaGES_Loaded(object sender, RoutedEventArgs e)
		{
			loadListaGES();
		}

		private void listaGER_Loaded(object sender, RoutedEventArgs e)
		{
			loadListaGER();
		}


		/// <summary>
		/// Binds the whole DataSet as DataContext for the XAML to read. A result with no tables is
		/// turned into an exception so it shows the same error box as a data-layer failure, and the
		/// previous DataContext stays in place.
		/// </summary>
		private void loadListaGES()
		{
			DL_MV2JFGEA_GES dataLayer = new DL_MV2JFGEA_GES();
			try
			{
				DataSet ds = dataLayer.select(App.GB.ir, App.GB.progressivoPescata);
				if (ds.Tables.Count != 0)
				{
					listaGES.DataContext = ds;
				}
				else
				{
					throw new Exception("Errore durante il recupero della lista delle calate effettuate");
				}
			}
			catch (Exception exp)
			{
				MessageBoxEx.Show(exp.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}

		}


		/// <summary>
		/// Same pattern as loadListaGES for the recupero rows, keyed by App.GB.ir and the operation
		/// number.
		/// </summary>
		private void loadListaGER()
		{
			DL_MV2JFGEA_GER dataLayer = new DL_MV2JFGEA_GER();
			try
			{
				DataSet ds = dataLayer.select(App.GB.ir, App.GB.progressivoPescata);
				if (ds.Tables.Count != 0)
				{
					listaGER.DataContext = ds;
				}
				else
				{
					throw new Exception("Errore durante il recupero della lista dei recuperi effettuati");
				}
			}
			catch (Exception exp)
			{
				MessageBoxEx.Show(exp.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}

		}


		private void Indietro()
		{
			// Indietro goes back to the operation edit view.
			ViewState.getInstance().getViewState_STATIC(path.MODIFICAPESCATA, "GDB", "vs=", App.GB.pagina);
		}


		///Setto enable del tasto elimina a true quando perde il focus e la lista contiene elemento
		private void listaGES_LostFocus(object sender, RoutedEventArgs e)
		{
			// Focus changes enable the delete button only when the list has rows; with an empty
			// list the button keeps its current state.
			if (listaGES.Items.Count > 0)
			{
				buttonEliminaGes.IsEnabled = true;
				((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
			}
		}

		private void listaGER_LostFocus(object sender, RoutedEventArgs e)
		{
			if (listaGER.Items.Count > 0)
			{
				buttonEliminaGer.IsEnabled = true;
				((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
			}
		}

		///Setto enable del tasto elimina a true quando prende il focus e la lista contiene elemento
		private void listaGES_GotFocus(object sender, RoutedEventArgs e)
		{
			if (listaGES.Items.Count > 0)
			{
				buttonEliminaGes.IsEnabled = true;
				((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
			}
		}

		private void listaGER_GotFocus(object sender, RoutedEventArgs e)
		{
			if (listaGER.Items.Count > 0)
			{
				buttonEliminaGer.IsEnabled = true;
				((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
			}
		}
	}
}
