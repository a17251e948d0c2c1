/*
 * Shows a port search list, Italian or foreign according to App.GB.portoItalianoEstero, filled
 * from Utility.listaPorti with the typed text in App.GB.portoInserito. Pressing Associa copies the
 * selected row's CODE and NOME into App.GB and restores the back view state. The main view's
 * NewMessage event drives going back and detaching. The listBox field set in the constructor
 * decides which list the selection is read from.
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
	/// Logica di interazione per UserControlPortoTonnoRosso.xaml
	/// </summary>
	public partial class UserControlPortoTonnoRosso : UserControl
	{
		private ListBox listBox = null;

		public UserControlPortoTonnoRosso ()
		{
			InitializeComponent ();

			( ( MainView ) App.GB.pagina ).AssegnaControllo ().NewMessage += new Action<string> ( MessageHandler );

			Webpart.SetupPagina ( true, false, false, false, false, false, "", "Cerca Porto", "", "" );

			// inizializzo le variabili per ogni listbox, italiano o estero
			this.lbPortiItaliani.Visibility = Visibility.Collapsed;
			this.lbPortiEsteri.Visibility = Visibility.Collapsed;

			// Any value other than exactly "Porto estero" falls through to the Italian list and
			// hides the country label.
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

			// "Continua", "Aux" and any unknown message end up doing nothing; only "Indietro" and
			// "Unload" act.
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

					// The handler is removed from the parent page's control only if paginaPadre is
					// set.
					if ( App.GB.paginaPadre != null ) ( ( MainView ) App.GB.paginaPadre ).AssegnaControllo ().NewMessage -= new Action<string> ( MessageHandler );
					break;
			}
		}

		private void lbPorti_Loaded ( object sender, RoutedEventArgs e )
		{
			// carico la listbox con l'elenco dei porti
			DataSet dsPorti = Utility.listaPorti ( App.GB.portoInserito );

			// With no tables the list stays unbound and App.GB.nomePorto and codicePorto are left
			// as they were.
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

			// Both columns are read as strings, so a DBNull value becomes an empty string.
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
			// Going back passes App.GB.us as an extra argument and does not touch
			// paginaPrecedente.
			ViewState.getInstance().getViewState_STATIC(App.GB.BackViewState, "GDB", "vs=", App.GB.pagina, App.GB.us);
		}

		private void UserControl_Loaded ( object sender, RoutedEventArgs e )
		{
		}

		private void lbPortiItaliani_GotFocus ( object sender, RoutedEventArgs e )
		{
			// abilito il button "Associa"
			if ( this.lbPortiItaliani.Items.Count > 0 )
			{
				// Enabling needs at least one item in the focused list.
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
