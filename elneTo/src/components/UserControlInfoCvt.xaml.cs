/*
 * Form for entering or editing the catching vessel of a bluefin tuna fishing declaration, keyed by
 * App.GB.ir and App.GB.progressivoPescata. The constructor subscribes MessageHandler to the main
 * view's NewMessage, so the host's Continue and Back buttons reach Conferma and Indietro. The
 * vessel is given in one of two modes: picked from a combo box filled by a data layer, which fills
 * and locks the radio ID, name and ICCAT fields, or typed by hand. Every edit or mode switch
 * reruns validaCampi silently, which turns the main view's Continue button on or off. Conferma
 * validates again with messages, rejects a vessel already recorded as participant, then updates or
 * inserts and navigates away.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.businessLayer;
using elneTo.Views;
using elneTo.dataLayer.businessLayer;

namespace elneTo.components
{
  /// <summary>
  /// Logica di interazione per UserControlInfoCvt.xaml
  /// </summary>
  public partial class UserControlInfoCvt : UserControl
  {
    public UserControlInfoCvt()
    {
      InitializeComponent();
      // Keeps the current view state as the back state before this control's handler is wired in.
      App.GB.BackViewState = App.GB.ViewState;
      ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
      Webpart.SetupPagina(true, false, false, true, false, false, "", "Dichiarazione di Pesca Tonno Rosso", "", "");
    }
    /// <summary>
    /// Routes the host's button messages; "Aux" and any unknown string do nothing.
    /// </summary>
    public void MessageHandler(string message)
    {
      if (message == "Continua")
      {
        Conferma();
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
        // A new delegate with the same target and method is equal to the one added, so -= removes
        // the existing subscription; it is skipped when paginaPadre is null.
        if (App.GB.paginaPadre != null)
          ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
      }
    }


    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Edit mode forces manual entry. VerificaModo clears the fields, so popolaCampi must run
      // after it or the loaded values would be wiped.
      if (App.GB.modoModifica)
      {
        CheckBoxManuale.IsChecked = true;
        VerificaModo();
        popolaCampi();
      }
      else
        validaCampi(true);
    }

    private void popolaCampi()
    {
      DL_MV2JFCVT DLCVT = new DL_MV2JFCVT();
      // Reads the stored record; with no table or no row the fields stay as they are.
      DataSet danavi1 = DLCVT.selectByProgr(App.GB.ir, App.GB.progressivoPescata);

      if (danavi1.Tables.Count != 0)
      {
        if (danavi1.Tables[0].Rows.Count != 0)
        {
          IdUETb.Text = danavi1.Tables[0].Rows[0]["IR_CVT"].ToString();
          IdRadioTb.Text = danavi1.Tables[0].Rows[0]["RC"].ToString();
          naTb.Text = danavi1.Tables[0].Rows[0]["NA"].ToString();
          icaatTb.Text = danavi1.Tables[0].Rows[0]["IN"].ToString();
        }
      }
    }

    private void Indietro()
    {
      MessageBoxResult result;
      // Both branches go to the CVT/CVO list on Yes and differ only in the prompt; No keeps the
      // form open.
      if (App.GB.modoModifica)
      {
        result = MessageBoxEx.Show("Tutte le eventuali modifiche apportate saranno perse, continuare?", "Annulla modifiche",
               MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center, "", "", "");
        if (result == MessageBoxResult.Yes)
          ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTACVTCVO, "GDB", "vs=", App.GB.pagina);
      }
      else
      {
        result = MessageBoxEx.Show("Annullare l'inserimento?", "Annulla",
                      MessageBoxButton.YesNo, MessageBoxImage.Question, TextAlignment.Center, "", "", "");
        if (result == MessageBoxResult.Yes)
          ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.LISTACVTCVO, "GDB", "vs=", App.GB.pagina);
      }
    }

    private void Conferma()
    {
      // Stays empty unless an insert succeeds.
      String contCVT = "";
      try
      {
        // Runs with messages shown; a failed check stops here with nothing saved.
        if (validaCampi(false)) 
        {
          // In list mode the ID text box is hidden, so the combo's displayed text is copied into
          // it and the checks and saves below read one field.
          if (IdUETb.Visibility == Visibility.Collapsed) IdUETb.Text = cbListaJFO.Text;

          if (App.GB.modoModifica)
          {
            DL_MV2JFCVO DataLayerCvo = new DL_MV2JFCVO();
            // The uppercased ID is checked against participant vessels of the same
            // progressivoPescata; a match blocks the save.
            if(DataLayerCvo.verificaCVOesistente(IdUETb.Text.ToUpper(), App.GB.progressivoPescata ) )
            {
              MessageBoxEx.Show("La nave con l'identificativo " + IdUETb.Text + " è già stata indicata come nave 'Partecipante'", "Dichiarazione di Pesca Tonno Rosso",
                     MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            else
            {
              DL_MV2JFCVT dalLayerCVT = new DL_MV2JFCVT();
              // Updates the existing record for this progressivoPescata rather than creating one.
              dalLayerCVT.update(IdRadioTb.Text, naTb.Text.ToUpperInvariant(), icaatTb.Text, IdUETb.Text.ToUpperInvariant(), App.GB.progressivoPescata);
              MessageBoxEx.Show("La barca 'Catturante' JFO è stata aggiornata.", "Modifica nave JFO", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center, "", "", "");
              ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.MODIFICATONNOROSSOCVT, "GDB", "vs=", App.GB.pagina);
            }

          }
          else
          {
            DL_MV2JFCVO DataLayerCvo = new DL_MV2JFCVO();
            if (DataLayerCvo.verificaCVOesistente(IdUETb.Text.ToUpper(), App.GB.progressivoPescata))
            {
              MessageBoxEx.Show("La nave con l'identificativo " + IdUETb.Text + " è già stata indicata come nave 'Partecipante'", "Dichiarazione di Pesca Tonno Rosso",
                     MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            else
            {
              DL_MV2JFCVT dalLayerCVT = new DL_MV2JFCVT();
              // The value returned by insert is stored in App.GB.contCVT only after a successful
              // insert.
              contCVT = dalLayerCVT.insert(App.GB.ir.ToUpper(), IdRadioTb.Text, naTb.Text, icaatTb.Text, App.GB.progressivoPescata, IdUETb.Text.ToUpper());
              MessageBoxEx.Show("La barca 'Catturante' JFO è stata aggiornata.", "Modifica nave JFO", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center, "", "", "");
              App.GB.contCVT = contCVT;
              ViewState.getInstance().getViewState_STATIC(elneTo.Resources.path.MODIFICATONNOROSSOCVT, "GDB", "vs=", App.GB.pagina);
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception from validation, the data layers or navigation lands here; the full
        // exception text is shown and the form stays open.
        MessageBoxEx.Show("Errore durante l'inserimento della barca che trasferisce il pesce. Impossibile proseguire.\n\nErr.:" + ex.ToString(),
          "Dichiarazione di Pesca Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
      }
    }

    /// <summary>
    /// muto suppresses message boxes only; lblErrore is still set. Continue is disabled first and
    /// re-enabled only at the end, so every early return leaves it disabled, and the first failing
    /// check wins.
    /// </summary>
    private bool validaCampi(bool muto)
    {
      ((MainView)App.GB.pagina).cmdContinua.IsEnabled = false;
      lblErrore.Content = "";

      if (cbListaJFO.Visibility == Visibility.Visible)
      {
        // List mode only requires a selection: an empty combo gets a red border but no label text
        // or message, even when muto is false.
        if (cbListaJFO.Text == "")
        {
          cbListaJFO.BorderBrush = Brushes.Red;
          return false;
        }
        else
        {
          cbListaJFO.BorderBrush = Brushes.Navy;
        }
      }
      else
      {
        // Manual mode checks the ID UE format first, then forbidden characters in all four fields,
        // then radio ID, then ICCAT. The name field is checked only for characters and may be
        // empty.
        if (!Utility_di_validazione.isIRValido(IdUETb.Text.Trim()))
        {
          if (!muto) MessageBoxEx.Show("Inserire un ID UE valido, nel seguente formato: primi 3 caratteri alfabetici e i restanti nove numerici (Es: ITA000000000).", "Dichiarazione di Pesca Tonno Rosso",
           MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
          lblErrore.Content = "Inserire un ID UE valido, nel seguente formato: primi 3 caratteri alfabetici e i restanti nove numerici (Es: ITA000000000) ";
          return false;
        }
        if ((!Utility.caratteriValidi(IdUETb.Text.Trim())) || (!Utility.caratteriValidi(naTb.Text.Trim())) || (!Utility.caratteriValidi(IdRadioTb.Text.Trim())) ||
            (!Utility.caratteriValidi(icaatTb.Text.Trim())))
        {
          if (!muto) MessageBoxEx.Show("Non inserire caratteri non validi ';' '<' '>'", "Dichiarazione di Pesca Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
          lblErrore.Content = "Non inserire caratteri non validi ';' '<' '>' ";
          return false;
        }
        // Empty radio ID gives the mandatory-field error; a non-empty one shorter than 4 gives the
        // length error.
        if (!Utility_di_validazione.isEmpty(IdRadioTb.Text))
        //lunghezza minima dell'ID Radio è 4
        {
          if (!Utility_di_validazione.LunghezzaTestoMin(IdRadioTb.Text, 4))
          {
            if (!muto) MessageBoxEx.Show("ID Radio deve avere minimo 4 caratteri.", "Dichiarazione di Pesca Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            lblErrore.Content = "ID Radio deve avere minimo 4 caratteri.";
            return false;
          }
        }
        else
        {
          if (!muto) MessageBoxEx.Show("L'ID Radio della barca è un campo obbligatorio.", "Dichiarazione di Pesca Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
          lblErrore.Content = "L'ID Radio della barca è un campo obbligatorio.";
          return false;
        }

        // ICCAT is required, with no length rule.
        if (Utility_di_validazione.isEmpty(icaatTb.Text))
        {
          if (!muto) MessageBoxEx.Show("Il campo ICCAT è obbligatorio.", "Dichiarazione di Pesca Tonno Rosso", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
          lblErrore.Content = "Il campo ICCAT è obbligatorio.";
          return false;
        }
      }
      ((MainView)App.GB.pagina).cmdContinua.IsEnabled = true;
      lblErrore.Content = "";
      return true;
    }

    private void IdUETb_TextChanged(object sender, TextChangedEventArgs e)
    {
      validaCampi(true);
    }

    private void IdRadioTb_TextChanged(object sender, TextChangedEventArgs e)
    {
      TextBox textBox = (TextBox)sender;
      string toCheck = textBox.Text;
      // Colours the border from length alone: empty or 3 characters turns red, 4 or more navy,
      // whatever validaCampi then decides.
      if (toCheck.Length < 4)
        ((TextBox)sender).BorderBrush = Brushes.Red;
      else
        ((TextBox)sender).BorderBrush = Brushes.Navy;

      validaCampi(true);
    }

    private void naTb_TextChanged(object sender, TextChangedEventArgs e)
    {
      validaCampi(true);
    }

    private void icaatTb_TextChanged(object sender, TextChangedEventArgs e)
    {
      validaCampi(true);
    }

    private void listaJFO_Loaded(object sender, RoutedEventArgs e)
    {
      DL_MV2J_JFO_TONNO_ROSSO DataLayer = new DL_MV2J_JFO_TONNO_ROSSO();
      // Fills the combo with num_UE as the displayed member and no preselection; with no table
      // returned the combo stays empty.
      DataSet ds = DataLayer.select();

      if (ds.Tables.Count != 0)
      {
        cbListaJFO.ItemsSource = ds.Tables[0].DefaultView;
        cbListaJFO.DisplayMemberPath = ds.Tables[0].Columns["num_UE"].ToString();
        cbListaJFO.SelectedIndex = -1;
      }
    }

    private void RicaricaJFO()
    {
      // SelectedItem is cast to DataRowView because the combo is bound to a table's DefaultView;
      // an empty combo text clears the three fields instead.
      if (cbListaJFO.Text != "")
      {
        DataRowView dataRow = (DataRowView)cbListaJFO.SelectedItem;

        IdRadioTb.Text = dataRow["id_radio"].ToString();
        naTb.Text = dataRow["nome"].ToString();
        icaatTb.Text = dataRow["iccat"].ToString();
      }
      else
      {
        IdRadioTb.Text = "";
        naTb.Text = "";
        icaatTb.Text = "";
      }
      // Revalidates after the fields change so Continue follows the new selection.
      validaCampi(true);
    }

    private void VerificaModo()
    {
      // Manual mode shows the ID text box and unlocks the fields; list mode hides it and locks
      // them so they come only from the chosen row.
      if (CheckBoxManuale.IsChecked == true)
      {
        IdUETb.Visibility = Visibility.Visible;
        cbListaJFO.Visibility = Visibility.Collapsed;
        IdRadioTb.IsEnabled = true;
        naTb.IsEnabled = true;
        icaatTb.IsEnabled = true;
      }
      else
      {
        IdUETb.Visibility = Visibility.Collapsed;
        cbListaJFO.Visibility = Visibility.Visible;
        IdRadioTb.IsEnabled = false;
        naTb.IsEnabled = false;
        icaatTb.IsEnabled = false;
        // Clears the selection so a row chosen earlier is not kept after switching back to list
        // mode.
        cbListaJFO.SelectedIndex = -1;
      }
      // Both modes clear radio ID, name and ICCAT, but not the ID UE text box.
      IdRadioTb.Text = "";
      naTb.Text = "";
      icaatTb.Text = "";
    }

    private void CheckBoxManuale_Click(object sender, RoutedEventArgs e)
    {
      VerificaModo();
      // Revalidates because the visible fields and their contents have just changed.
      validaCampi(true);
    }

    private void cbListaJFO_DropDownClosed(object sender, EventArgs e)
    {
      // Vessel details are refreshed when the drop-down closes.
      RicaricaJFO();
    }
  }
}
