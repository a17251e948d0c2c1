/*
 * Manages the calata (listaGES) and recupero (listaGER) of a Tonno Rosso fishing operation, with
 * the same one-of-each rule and the same list loading as the other screen, but with its own entry
 * and back views. The gear name is read from the database by operation number. Like the other
 * screen, the control depends on App.GB global state and subscribes to the main view's messages in
 * its constructor. After each deletion the delete button is disabled until the list gains or loses
 * focus with rows in it. Conferma goes to the operations view when there is no recupero and to the
 * Tonno Rosso edit view otherwise, with no species check or cleanup.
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
	/// Logica di interazione per UserControlListaPescateGesGerTonnoRosso.xaml
	/// </summary>
	public partial class UserControlListaPescateGesGerTonnoRosso : UserControl
	{
		/// <summary>
		/// Created with the control and used only in the constructor to look up the gear name.
		/// </summary>
		DL_MV2J_FAR far = new DL_MV2J_FAR();

		public UserControlListaPescateGesGerTonnoRosso()
		{
			InitializeComponent();
			App.GB.BackViewState = App.GB.ViewState;
			// The gear name comes from the database for the current operation, not from
			// App.GB.nomeAttrezzoPescata.
			lbNome.Content = far.getAttrezzoByProgPescata(App.GB.progressivoPescata);
			((MainView)App.GB.pagina).AssegnaControllo().NewMessage += MessageHandler;
			Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Operazione Pesca Tonno Rosso", "", "");
		}

		/// <summary>
		/// Same command dispatch as the other screen: Continua confirms, Indietro goes back, Unload
		/// detaches from paginaPadre when it is set.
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
					if (App.GB.paginaPadre != null)
						((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= MessageHandler;
					break;
			}
		}

		private void Conferma()
		{
			// With no recupero, Continua goes straight to the operations view; no species are
			// checked or deleted here.
			if (!listaGER.HasItems)
			{
				ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
			}
			else
			{
				if (listaGES.HasItems || listaGER.HasItems)
				{
					// With a recupero present the flow goes on to the Tonno Rosso edit view for
					// this operation.
					ViewState.getInstance().getViewState_STATIC(path.MODIFICATONNOROSSOCVT, "GDB", "vs=", App.GB.pagina);
				}
				else
				{
					MessageBoxEx.Show("E' necessario inserire almeno una calata o un recupero per l'attrezzo selezionato per l'Operazione di Pesca.", "Dichiarazione di Operazione Pesca Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}
		}

		private void buttonEliminaGes_Click(object sender, RoutedEventArgs e)
		{
			// Rows bind as DataRowView items; column 0 is the id sent to deleteGes.
			DataRowView v = (DataRowView)listaGES.SelectedItem;
			if (v == null)
				MessageBoxEx.Show("Selezionare un elemento.", "Dichiarazione di Operazione Pesca Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			else
			{
				string id = v[0].ToString();
				DL_MV2JFGEA_GES dataLayer = new DL_MV2JFGEA_GES();
				dataLayer.deleteGes(id);
				loadListaGES();
				loadListaGER();
			}
			// The delete button is disabled even when nothing was selected; the focus handlers
			// enable it again when the list has rows.
			buttonEliminaGes.IsEnabled = false;
		}

		/// <summary>
		/// Sets the main view's Continua button; it is called on list load, on focus changes and
		/// after a recupero deletion.
		/// </summary>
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
			// Only one calata per operation: adding is refused while listaGES already has a row,
			// otherwise the Tonno Rosso calata view opens.
			if (listaGES.HasItems)
			{
				MessageBoxEx.Show("Impossibile inserire più di una calata per l'Operazione di Pesca.", "Dichiarazione di Operazione Pesca Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			else
			{
				ViewState.getInstance().getViewState_STATIC(path.INFOGESTONNOROSSO, "GDB", "vs=", App.GB.pagina);
			}
		}

		private void buttonEliminaGer_Click(object sender, RoutedEventArgs e)
		{
			DataRowView v = (DataRowView)listaGER.SelectedItem;
			if (v == null)
				MessageBoxEx.Show("Selezionare un elemento.", "Dichiarazione di Operazione Pesca Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			else
			{
				string id = v[0].ToString();
				DL_MV2JFGEA_GER dataLayer = new DL_MV2JFGEA_GER();
				dataLayer.deleteGer(id);
				loadListaGES();
				loadListaGER();
			}
			VerificaContinua();
			buttonEliminaGer.IsEnabled = false;
		}


		private void buttonAggiungiGer_Click(object sender, RoutedEventArgs e)
		{
			// Only one recupero per operation: adding is refused while listaGER already has a row,
			// otherwise the Tonno Rosso recupero view opens.
			if (listaGER.HasItems)
			{
				MessageBoxEx.Show("Impossibile inserire più di un recupero per l'Operazione di Pesca.", "Dichiarazione di Operazione Pesca Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			else
			{
				ViewState.getInstance().getViewState_STATIC(path.INFOGERTONNOROSSO, "GDB", "vs=", App.GB.pagina);
			}
		}




		/// <summary>
		/// Loading a list also updates Continua, because this constructor does not set the button.
		/// </summary>
		private void listaGES_Loaded(object sender, RoutedEventArgs e)
		{
			loadListaGES();
			VerificaContinua();
		}

		private void listaGER_Loaded(object sender, RoutedEventArgs e)
		{
			loadListaGER();
			VerificaContinua();
		}


		/// <summary>
		/// A DataSet with no tables goes through the same error box as a query failure, and
		/// listaGES keeps its previous DataContext.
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
					throw new Exception("Errore durante il recupero della lista delle calate effettuate.");
				}
			}
			catch (Exception exp)
			{
				MessageBoxEx.Show(exp.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}

		}


		/// <summary>
		/// Same as loadListaGES for the recupero rows, keyed by App.GB.ir and the operation number.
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
					throw new Exception("Errore durante il recupero della lista dei recuperi effettuati.");
				}
			}
			catch (Exception exp)
			{
				MessageBoxEx.Show(exp.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}

		}


		private void Indietro()
		{
			// Indietro returns to the Tonno Rosso operation edit view.
			ViewState.getInstance().getViewState_STATIC(path.MODIFICAPESCATATONNOROSSO, "GDB", "vs=", App.GB.pagina);
		}


		///Setto enable del tasto elimina a true quando perde il focus e la lista contiene elemento
		private void listaGES_LostFocus(object sender, RoutedEventArgs e)
		{
			// The delete button is enabled and Continua refreshed only when the list has rows;
			// with an empty list nothing changes.
			if (listaGES.Items.Count > 0)
			{
				buttonEliminaGes.IsEnabled = true;
				VerificaContinua();
			}
		}

		private void listaGER_LostFocus(object sender, RoutedEventArgs e)
		{
			if (listaGER.Items.Count > 0)
			{
				buttonEliminaGer.IsEnabled = true;
				VerificaContinua();
			}
		}

		///Setto enable del tasto elimina a true quando prende il focus e la lista contiene elemento
		private void listaGES_GotFocus(object sender, RoutedEventArgs e)
		{
			if (listaGES.Items.Count > 0)
			{
				buttonEliminaGes.IsEnabled = true;
				VerificaContinua();
			}
		}

		private void listaGER_GotFocus(object sender, RoutedEventArgs e)
		{
			if (listaGER.Items.Count > 0)
			{
				buttonEliminaGer.IsEnabled = true;
				VerificaContinua();
			}
		}
	}
}
