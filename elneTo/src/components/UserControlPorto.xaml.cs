/*
 * Lets the user pick a port from a list searched with the text in App.GB.portoInserito, and hands
 * the chosen CODE and NOME back through App.GB. The constructor picks the Italian or foreign list
 * from App.GB.portoItalianoEstero and keeps it in listBox. The loaded handler binds the search
 * result, and Associa or an "Indietro" message restores the stored back view state.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.Views;


namespace elneTo.components
{
	/// <summary>
	/// Logica di interazione per UserControlPorto.xaml
	/// </summary>
	public partial class UserControlPorto : UserControl
	{
		/// <summary>
		/// Holds the list box the constructor made visible; buttonAssocia_Click reads the selection
		/// only from this one.
		/// </summary>
		private ListBox listBox = null;

		public UserControlPorto ()
		{
			InitializeComponent ();
			
			( ( MainView ) App.GB.pagina ).AssegnaControllo ().NewMessage += new Action<string>(MessageHandler);
			
			Webpart.SetupPagina ( true, false, false, false, false, false, "", "Cerca Porto", "", "" );

			// inizializzo le variabili per ogni listbox, italiano o estero
			this.lbPortiItaliani.Visibility = Visibility.Collapsed;
			this.lbPortiEsteri.Visibility = Visibility.Collapsed;

			// Only the exact text "Porto estero" shows the foreign list and its country label; any
			// other value, null included, shows the Italian list.
			if ( "Porto estero".Equals ( App.GB.portoItalianoEstero ) )
			{
				this.lbPortiEsteri.Visibility = Visibility.Visible;
				this.labelNazione.Visibility = Visibility.Visible;
				
				this.listBox = this.lbPortiEsteri;
			}
			else
			{
				this.lbPortiItaliani.Visibility = Visibility.Visible;
				this.labelNazione.Visibility = Visibility.Collapsed;

				this.listBox = this.lbPortiItaliani;
			}
		}

		public void MessageHandler ( string message )
		{

			switch ( message )
			{
				case "Continua":

					break;
				case "Indietro":
					// torno indietro
					Indietro ();
					break;
				case "Aux":
					return;
				case "Unload":

					// The new delegate wraps the same instance and method, so it equals the one
					// added in the constructor; when paginaPadre is null the handler stays
					// attached.
					if ( App.GB.paginaPadre != null ) ( ( MainView ) App.GB.paginaPadre ).AssegnaControllo ().NewMessage -= new Action<string> ( MessageHandler );
					break;
			}
		}

		private void lbPorti_Loaded ( object sender, RoutedEventArgs e )
		{
			// carico la listbox con l'elenco dei porti
			DataSet dsPorti = Utility.listaPorti ( App.GB.portoInserito );

			// Only when the search returns at least one table does the code clear the chosen code,
			// take the typed text as the provisional name and bind the data.
			if ( dsPorti.Tables.Count != 0 )
			{
				App.GB.nomePorto = App.GB.portoInserito;
				App.GB.codicePorto = "";

				if ( "Porto estero".Equals ( App.GB.portoItalianoEstero ) )
					this.lbPortiEsteri.DataContext = dsPorti;
				else
					this.lbPortiItaliani.DataContext = dsPorti;
			}
		}

		private void buttonAssocia_Click ( object sender, RoutedEventArgs e )
		{
			// prendo la riga da cui ho premuto "Associa" e vado a ritornarla alla chiamante
			DataRowView selectedRow = ( DataRowView ) this.listBox.SelectedItem;

			// With no selection the user gets a warning and App.GB keeps its values.
			if ( selectedRow == null )
				MessageBoxEx.Show ( "Scegliere un porto nella lista", "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center );
			else
			{
				// eseguo il return dell'associazione
				App.GB.codicePorto = selectedRow [ "CODE" ].ToString ();
				App.GB.nomePorto = selectedRow [ "NOME" ].ToString ();

				ViewState.getInstance ().getViewState_STATIC ( App.GB.BackViewState, "GDB", "vs=", App.GB.pagina );
			}
		}

		private void Indietro ()
		{
			// Going back clears paginaPrecedente, and the code and name keep what lbPorti_Loaded
			// set.
			App.GB.paginaPrecedente = "";

			ViewState.getInstance ().getViewState_STATIC ( App.GB.BackViewState, "GDB", "vs=", App.GB.pagina );
		}

		private void UserControl_Loaded ( object sender, RoutedEventArgs e )
		{
		}

		private void lbPortiItaliani_GotFocus ( object sender, RoutedEventArgs e )
		{
			// abilito il button "Associa"
			if ( this.lbPortiItaliani.Items.Count > 0 )
			{
				this.buttonAssocia.IsEnabled = true;
			}
		}

		private void lbPortiEsteri_GotFocus ( object sender, RoutedEventArgs e )
		{
			// abilito il button "Associa"
			if ( this.lbPortiEsteri.Items.Count > 0 )
			{
				this.buttonAssocia.IsEnabled = true;
			}
		}
	}
}
