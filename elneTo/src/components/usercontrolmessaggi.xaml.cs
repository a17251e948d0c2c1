/*
 * Lists stored messages, shows the body of the selected one and tracks how many have been read.
 * CaricaListaMessaggi rebuilds listaMsg from the data layer when the list loads and after each
 * refresh. Selecting an item marks it read both locally and in storage, then recounts the unread
 * messages into App.GB.messaggiNonLetti. The refresh button asks ShortMessageService for new
 * messages, optionally limited by a chosen date, while AggiornamentoGrafica dims the refresh and
 * back controls. Their Opacity doubles as the busy flag that btnAggiorna_Click and Indietro check.
 */
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.Resources;
using elneTo.Views;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;
using UserControl = System.Windows.Controls.UserControl;

namespace elneTo.components
{
  public partial class UserControlMessaggi : UserControl
  {
    /// <summary>
    /// Backs lstMessaggi; its positions match the list's item indexes, which is what SettaLetto
    /// relies on.
    /// </summary>
    List<ListaMessaggi> listaMsg = new List<ListaMessaggi>();
    /// <summary>
    /// Count of read entries shown in txtReport; reset on each reload and incremented by
    /// SettaLetto.
    /// </summary>
    private int msgletti = 0;

    private enum mode
    {
      start,
      stop,
      text
    };

    public UserControlMessaggi()
    {
      InitializeComponent();
      alertBorder.Visibility = Visibility.Collapsed;
      ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
      Webpart.SetupPagina(true, true, false, false, false, false, "", "Messaggi", "", "");
      App.GB.BackViewState = App.GB.ViewState;
      dataMsg.SelectedDate = DateTime.Today;
    }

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
          break;

        case "Unload":
          if (App.GB.paginaPadre != null)
            ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
          break;
      }
    }

    void Indietro()
    {
      // Back navigation is ignored while a refresh is running, because AggiornamentoGrafica holds
      // this Opacity at 0.5 until it finishes.
      if (((MainView)App.GB.pagina).cmdIndietro.Opacity == 1)
        ViewState.getInstance().getViewState_STATIC(path.OPERAZIONI, "GDB", "vs=", App.GB.pagina);
    }

    private void CaricaListaMessaggi()
    {
      try
      {
        listaMsg.Clear();
        msgletti = 0;

        DL_MV2J_MESSAGGI dl_messaggi = new DL_MV2J_MESSAGGI();

        DataSet ds = dl_messaggi.select();

        foreach (DataRow row in ds.Tables[0].Rows)
        {
          listaMsg.Add(new ListaMessaggi { id_messaggio = row["id_messaggio"].ToString(), data_messaggio = row["data_messaggio"].ToString(), titolo = row["titolo"].ToString(), corpo = row["corpo"].ToString(), letto = row["letto"].ToString() });
          // Read state is matched as the string True; for example, five rows with two read give
          // the report 2 di 5 messaggi letti.
          if(row["letto"].ToString() == "True")
            msgletti++;
        }

        lstMessaggi.ItemsSource = listaMsg;
        // The same List instance is assigned again and raises no change notifications, so Refresh
        // is what makes the ListBox show the rebuilt contents.
        lstMessaggi.Items.Refresh();
        txtReport.Text = $"{msgletti} di {lstMessaggi.Items.Count} messaggi letti";
      }
      catch (Exception ex)
      {
        MessageBoxEx.Show("Errore nel caricamento dei messaggi, riprovare successivamente. /n/n Errore:" + ex.Message, "Caricamento Messaggi", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
      }
    }

    /// <summary>
    /// The id argument is a list position in text form, not id_messaggio; the database key is taken
    /// from that entry.
    /// </summary>
    private void SettaLetto(string id)
    {
      // Already-read items return early, so msgletti is not counted twice and no update is written
      // again.
      if (listaMsg[int.Parse(id)].letto == "True")
        return;

      try
      {
        msgletti++;
        listaMsg[int.Parse(id)].letto = "True";
        lstMessaggi.Items.Refresh();
        txtReport.Text = $"{msgletti} di {lstMessaggi.Items.Count} messaggi letti";

        DataSet ds;

        DL_MV2J_MESSAGGI dl_messaggi = new DL_MV2J_MESSAGGI();
        dl_messaggi.updateLetto(listaMsg[int.Parse(id)].id_messaggio, App.GB.gpsLocalTimeCompleta, "True");

        // After the update, the unread total comes from a fresh query of rows with letto False
        // rather than from a local adjustment.
        ds = dl_messaggi.selectLetti("False");
        App.GB.messaggiNonLetti = ds.Tables[0].Rows.Count;
      }
      catch (Exception ex)
      {
        MessageBoxEx.Show("Errore nell'aggiornamento di stato dei messaggi, riprovare successivamente. /n/n Errore:" + ex.Message, "Aggiornamento Messaggi", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
      }
    }

    private string CaricaCorpoMessaggio(string id)
    {
      try
      {
        SettaLetto(id);
        return listaMsg[int.Parse(id)].corpo;
      }
      catch (Exception ex)
      {
        MessageBoxEx.Show("Errore nel caricamento dei messaggi, riprovare successivamente. /n/n Errore:" + ex.Message, "Caricamento Messaggi", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
        return "";
      }
    }

    private async void btnAggiorna_Click(object sender, RoutedEventArgs e)
    {
      // An Opacity other than 1 means a refresh is already in progress, so repeated clicks are
      // dropped.
      if (btnAggiorna.Opacity != 1)
        return;

      string giorni = "";

      AggiornamentoGrafica(mode.start, "Verifica presenza nuovi messaggi, attendere...");

      // giorni stays empty unless the checkbox is ticked and a date is chosen; in that case it is
      // computed from that date and the GPS time.
      if (chkMsg.IsChecked == true && dataMsg.SelectedDate.HasValue)
        giorni = ShortMessageService.CalcolaGiorni((DateTime)dataMsg.SelectedDate, App.GB.gpsLocalTime);

      ShortMessageService sms = new ShortMessageService();

      var smsResult = await sms.VerificaMessaggi(giorni, false);

      // A failed check is reported, but the list is still reloaded and the controls are restored
      // below.
      if (smsResult.Error)
      {
        MessageBoxEx.Show(smsResult.ResultString, "Controllo Messaggi", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
      }

      CaricaListaMessaggi();

      AggiornamentoGrafica(mode.stop, "");

      // Reads App.GB.messaggiNonLetti as it stands after the check and reload: 1 gives the
      // singular text, above 1 the count, and 0 or less the none message.
      if (App.GB.messaggiNonLetti == 1)
      {
        MessageBoxEx.Show("C'è 1 messaggio da leggere.", "Controllo Messaggi", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center, "", "", "");
      }
      else if (App.GB.messaggiNonLetti > 1)
      {
        MessageBoxEx.Show($"Sono presenti {App.GB.messaggiNonLetti} messaggi da leggere.", "Controllo Messaggi", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center, "", "", "");
      }
      else
      {
        MessageBoxEx.Show("Nessun messaggio da leggere.", "Controllo Messaggi", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center, "", "", "");
      }

    }

    private void lstMessaggi_Loaded(object sender, RoutedEventArgs e)
    {
      CaricaListaMessaggi();
    }

    /// <summary>
    /// start and stop switch the busy look on and off, while text only replaces the alert text.
    /// </summary>
    void AggiornamentoGrafica(mode modo, string testo)
    {
      if (modo == mode.start)
      {
        this.Dispatcher.Invoke((Action)(() =>
        {
          ((MainView)App.GB.pagina).cmdIndietro.Opacity = 0.5;
          alertBorder.Visibility = Visibility.Visible;
          btnAggiorna.Opacity = 0.5;
          alert.Text = testo;
        }));
      }
      else if (modo == mode.stop)
      {
        this.Dispatcher.Invoke((Action)(() =>
        {
          ((MainView)App.GB.pagina).cmdIndietro.Opacity = 1;
          alertBorder.Visibility = Visibility.Collapsed;
          btnAggiorna.Opacity = 1;
          alert.Text = testo;
        }));
      }
      else if (modo == mode.text)
      {
        alert.Text = testo;
      }

      // Invoking an empty action at Background priority makes the dispatcher first process
      // higher-priority pending work such as layout and rendering, so the changes above appear
      // before the caller continues.
      Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { }));
    }

    private void lstMessaggi_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // SelectedIndex is -1 when the selection is cleared, and the shown body is then left
      // unchanged.
      if (lstMessaggi.SelectedIndex <= -1)
        return;

      txtMessaggio.Text = CaricaCorpoMessaggio(lstMessaggi.SelectedIndex.ToString());
    }

    private void chkMsg_Checked(object sender, RoutedEventArgs e)
    {
      dataMsg.IsEnabled = true;
    }

    private void chkMsg_Unchecked(object sender, RoutedEventArgs e)
    {
      dataMsg.IsEnabled = false;
    }

    /// <summary>
    /// Row snapshot bound to the list; every field holds the ToString of its data column.
    /// </summary>
    private class ListaMessaggi
    {
      public string id_messaggio { get; set; }
      public string data_messaggio { get; set; }
      public string titolo { get; set; }
      public string corpo { get; set; }
      public string letto { get; set; }
    }
  }
}
