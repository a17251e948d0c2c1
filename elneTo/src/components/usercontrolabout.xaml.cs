/*
 * Shows an information page with application, service and system versions, feature enablement
 * flags, the fishing-title expiry and the installation key. It also has links that open external
 * documents or the manual. The constructor records the page the user came from and subscribes to
 * the main view's message channel. MessageHandler reacts to that channel's commands, and Indietro
 * returns to the recorded page. The labels are filled on Loaded from values held in App.GB.
 */
using elneTo.browser;
using elneTo.core;
using elneTo.Resources;
using elneTo.Views;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Label = System.Windows.Controls.Label;
using UserControl = System.Windows.Controls.UserControl;

namespace elneTo.components
{
  public partial class UserControlAbout : UserControl
  {
    /// <summary>
    /// View state of the page shown before this one, captured in the constructor and used by
    /// Indietro to navigate back.
    /// </summary>
    string pagProvenienza = "";

    public UserControlAbout()
    {
      InitializeComponent();      
      // The old BackViewState must be read before the next line overwrites it; otherwise the
      // origin page would be lost and Indietro could not return to it.
      pagProvenienza = App.GB.BackViewState;
      App.GB.BackViewState = App.GB.ViewState;
      ((MainView)App.GB.pagina).AssegnaControllo().NewMessage += new Action<string>(MessageHandler);
      Webpart.SetupPagina(true, false, false, false, false, false, "", "Informazioni", "", "");
    }

    /// <summary>
    /// Reacts to command strings raised by the main view; only Indietro and Unload do anything,
    /// while Continua and Aux are accepted and ignored.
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
          break;

        case "Unload":
          if (App.GB.paginaPadre != null)
            ((MainView)App.GB.paginaPadre).AssegnaControllo().NewMessage -= new Action<string>(MessageHandler);
          break;
      }
    }

    void Indietro()
    {
      ViewState.getInstance().getViewState_STATIC(pagProvenienza, "GDB", "vs=", App.GB.pagina);
    }

    private void lblPrivacyLink_MouseDown(object sender, MouseButtonEventArgs e)
    {
      Process.Start(App.GB.privacyLink);
    }

    private void lblEulaLink_MouseDown(object sender, MouseButtonEventArgs e)
    {
      Process.Start(App.GB.eulaLink);
    }

    private void lblPortaleLink_MouseDown(object sender, MouseButtonEventArgs e)
    {
      Process.Start(App.GB.portaleLink);
    }

    private void lblRegolamentoLink_MouseDown(object sender, MouseButtonEventArgs e)
    {
      Process.Start(App.GB.regolamentoLink);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // Flags are compared with the exact string S; any other value, including null, shows the
        // not-updated text, and the same rule applies to the two enablement flags below.
        if(App.GB.versioneAggiornata == "S")
          versioneapp.Content = "Versione dell'applicazione: " + App.GB.versioneSoftware + " (Aggiornata) - Versione del Servizio di Windows: " + App.GB.versioneServizio;
        else
          versioneapp.Content = "Versione dell'applicazione: " + App.GB.versioneSoftware + " (Non aggiornata) - Versione del Servizio di Windows: " + App.GB.versioneServizio;

        versionwin.Content = "Specifiche del sistema : " + App.GB.versioneOS + " " + App.GB.hardwareSpecs;

        timestamp.Content = $"Data e Ora sistema: {DateTime.Now} GPS: {App.GB.gpsLocalTimeCompleta}";

        if (App.GB.abilitazioneTonnoRosso == "S")
          tonnorosso.Content = "Abilitazione al Tonno Rosso: SI";
        else
          tonnorosso.Content = "Abilitazione al Tonno Rosso: NO";

        if (App.GB.abilitazioneTrapLine == "S")
          trapline.Content = "Abilitazione al Trap Line: SI";
        else
          trapline.Content = "Abilitazione al Trap Line: NO";

        scadenza.Content = "Scadenza del titolo abilitatito alla pesca: " + App.GB.residuoTitoloDataScadenza;

        hk.Content = "Chiave univoca installazione: " + App.GB.chiaveHd;
      }
      catch (Exception ex)
      {
        // An exception stops the remaining assignments, so the labels after the failing one keep
        // their XAML content.
        MessageBoxEx.Show("Errore nel recupero dei dati dagli Archivi.\n\nErr. :  " + ex.Message.ToString(), "Apertura Archivi", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center, "", "", "");
      }
    }

    private void hk_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // When the sender is not a Label, nothing is copied and no message is shown.
      Label l = sender as Label;
      if (l != null)
      {
        // The whole label text is copied, including its descriptive prefix, not just the key
        // value.
        Clipboard.SetText(l.Content.ToString());        
        MessageBoxEx.Show("Contenuto copiato in memoria", "Chiave Hardware", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center, "", "", "");
      }
    }

    private void lblManualeLocaleLink_MouseDown(object sender, MouseButtonEventArgs e)
    {
      try
      {
        Process.Start(App.GB.manualeLink);
      }
      catch (Exception ex)
      {
        MessageBoxEx.Show("Errore nell'apertura del manuale.\n\nErr. :  " + ex.Message.ToString(), "Apertura manuale", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center, "", "", "");
      }      
    }

    private void lblManualeOnlineLink_MouseDown(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // With the embedded reader, the path gets a file: prefix for UserWindowPdf; otherwise the
        // plain path is passed to Process.Start so the system opens it.
        if (App.GB.usaLettorePDFEmbedded)
        {
          Log.LogWrite("file:" + App.GB.pathManuale + App.GB.manualeFile, Log.logType.debug, "", "");
          UserWindowPdf pdf = new UserWindowPdf("file:" + App.GB.pathManuale + App.GB.manualeFile, false);
          pdf.Show();
        }
        else
        {
          Process.Start(App.GB.pathManuale + App.GB.manualeFile);
        }
      }
      catch (Exception ex)
      {
        MessageBoxEx.Show("Errore nell'apertura del manuale.\n\nErr. :  " + ex.Message.ToString(), "Apertura manuale", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center, "", "", "");
      }
    }

  }
}
