/*
 * Shows a diagnostics and settings window that reads the shared GB settings into its controls when
 * it is built, reports file counts and archive versions, and picks a starting tab. A one-second
 * dispatcher timer copies GB.gpsRaw into a label until the window closes. Click handlers write
 * changed choices straight back into GB, open system settings pages and folders through the shell,
 * check firewall rules, test the server and export or mail the CSV file. The position source is
 * switched by two helper methods shared by the constructor and the radio buttons; they can also
 * redirect the start tab to the GNSS tab when the chosen source cannot be used. Network adapters
 * are listed when the list box loads and again on refresh.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using static elneTo.App;
using static elneTo.App.GlobalData;
using elneTo.core;
using elneTo.businessLayer;
using elneTo.dataLayer;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using elneTo.pdf;
using System.Diagnostics;
using System.IO;

namespace elneTo.components
{
    /// <summary>
    /// Logica di interazione per UserViewDiagnostica.xaml
    /// </summary>
    public partial class UserViewDiagnostica : Window
    {
        /// <summary>
        /// Created by StartGpsUpdateTimer during construction and stopped in Window_Closed, so
        /// Window_Closed can assume it is set.
        /// </summary>
        private DispatcherTimer gpsUpdateTimer;

        [DllImport("Shell32.dll")]
        public static extern int SHShowManageLibraryUI(IntPtr hwnd, [MarshalAs(UnmanagedType.LPWStr)] string lpszPath, [MarshalAs(UnmanagedType.LPWStr)] string lpszTitle, int cchTitle);

        /// <summary>
        /// A nonclient left-button-down message; sent with HT_CAPTION as the hit-test code, it
        /// makes Windows treat the press as a grab on the title bar and start its own move loop.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;
        /// <summary>
        /// These two user32 imports are used together by move_window.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        /// <summary>
        /// The constructor does not assign this property; it works from its tab argument instead.
        /// </summary>
        public tabDiagnostica SomeParameter { get; set; }


        /// <summary>
        /// Lets the window be dragged from any element wired to this handler. Capture is released
        /// first so the system can take over the mouse press; the faked caption click then moves
        /// the window as if its title bar had been dragged.
        /// </summary>
        public void move_window(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ReleaseCapture();
            SendMessage(new WindowInteropHelper(this).Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
        }

        /// <summary>
        /// One Start instance per window, used to check the GNSS connector and to bring the GNSS
        /// window to the front.
        /// </summary>
        Start start = new Start();
        /// <summary>
        /// Backing list for listBoxInternet. The same instance is cleared and refilled on each
        /// refresh, so the ItemsSource reference never changes and Items.Refresh is what makes new
        /// rows appear.
        /// </summary>
        List<ListOfInterface> listOfInterface = new List<ListOfInterface>();


        /// <summary>
        /// Row model for the network list; every value is already a string, ready for display.
        /// niInterface and niType both hold the same adapter type text.
        /// </summary>
        class ListOfInterface
        {
            public string niName { get; set; }
            public string niInterface { get; set; }
            public string niDescription { get; set; }
            public string niGetPhysicalAddress { get; set; }
            public string niType { get; set; }
            public string niOperationalStatus { get; set; }
        }



        /// <summary>
        /// Diagnostica informazioni di sistema e configurazioni locali
        /// </summary>
        /// <param name="tab"></param>
        public UserViewDiagnostica(tabDiagnostica tab)
        {
            InitializeComponent();
            // Owning the window to the main window lets CenterOwner place it over that window.
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // File counts and archive versions are read once, at construction; they are not
            // refreshed while the window is open.
            AggiornaNumeroFile();
            Versioni();
            // Every checkbox and radio button starts from its GB value, and each click handler
            // below writes the new value straight back to GB.
            lettoreEmbedded.IsChecked = GB.usaLettorePDFEmbedded;

            autostart.IsChecked = GB.autostart;
            // The Enable methods do more than update the display: they rewrite GB.gnssSource and
            // call LocalData.SetAutoStart, so opening the window reapplies the stored source.
            if (GB.gnssSource == gnssTypeSource.GNSSConnector)
            {
                radGnss.IsChecked = true;
                // The out parameter replaces tab, so the tab picked below can become the
                // GNSS tab when the source cannot be used. The incoming value is passed back
                // through unchanged when the check passes.
                EnableGNSSConnector(out tab, tab);
            }
            else
            {
                radWindowsLocation.IsChecked = true;
                EnableWindowsLocation(out tab, tab);
            }

            if (GB.mapSource == mapTypeSource.OpenStreetMap)
            {
                radOpenstreet.IsChecked = true;
            }
            else
            {
                //Google Maps
                radGooglemap.IsChecked = true;
            }

            soundStartOn.IsChecked = GB.suonoStart ;



            // The GNSS path has already written lblGPS once; from here on the timer rewrites it
            // every second.
            StartGpsUpdateTimer();

            // By this point tab may have been replaced by gnss. For example, if it is asked for
            // archivi while Windows location is denied, the warning appears and tabGNSS is
            // selected. Values not listed leave the selection set in the XAML.
            switch (tab)
            {
                case tabDiagnostica.generale:
                    tabControl.SelectedItem = tabGenerale;
                    break;
                case tabDiagnostica.connessioni:
                    tabControl.SelectedItem = tabConnessioni;
                    break;
                case tabDiagnostica.gnss:
                    tabControl.SelectedItem = tabGNSS;
                    break;
                case tabDiagnostica.archivi:
                    tabControl.SelectedItem = tabArchivi;
                    break;
                case tabDiagnostica.documenti:
                    tabControl.SelectedItem = tabDocumenti;
                    break;
                case tabDiagnostica.log:
                    tabControl.SelectedItem = tabLog;
                    break;

                default:
                   
                    break;
            }

            lblCartellaCSV.Content = "Cartella di salvataggio per i file CSV: " + GB.CSVUserFolder;
        }

        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so the handler can set the label
        /// directly without marshalling.
        /// </summary>
        private void StartGpsUpdateTimer()
        {
            gpsUpdateTimer = new DispatcherTimer();
            gpsUpdateTimer.Interval = TimeSpan.FromSeconds(1); // Aggiorna ogni secondo
            gpsUpdateTimer.Tick += GpsUpdateTimer_Tick;
            gpsUpdateTimer.Start();
        }

        /// <summary>
        /// Shows the raw string exactly as the rest of the program last stored it, without parsing,
        /// so the label can lag by up to one interval.
        /// </summary>
        private void GpsUpdateTimer_Tick(object sender, EventArgs e)
        {
            lblGPS.Content = GB.gpsRaw;
        }

        /// <summary>
        /// Also shows which external program handles .pdf files; a null or empty result is shown as
        /// no reader.
        /// </summary>
        private void AggiornaNumeroFile()
        {
            lblPDF.Content = "Numero di dichiarazioni presenti: " + CountFiles(GB.pathPDF, "*.pdf");
            lblLOG.Content = "Numero di file LOG presenti: " + CountFiles(GB.pathLOG, "*.log");
            string p = Utility.GetDefaultApp(".pdf");
            
            if (string.IsNullOrEmpty(p))
                lblPDFdefault.Content = "Lettore PDF esterno di default: nessuno";
            else
                lblPDFdefault.Content = "Lettore PDF esterno di default: "+ p;
        }

        /// <summary>
        /// Counts only files directly inside the folder that match the pattern. Any failure, such
        /// as a missing folder or denied access, shows a warning and returns 0, so the label reads
        /// 0 and the constructor still finishes.
        /// </summary>
        private int CountFiles(string folderPath, string estensione)
        {
            try
            {
                string[] files = System.IO.Directory.GetFiles(folderPath, estensione);
                return files.Length;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero del numero di file.\n\nErr. :  " + ex.Message, "Diagnostica", MessageBoxButton.OK, MessageBoxImage.Warning);
                return 0;
            }
        }

        private void InterfacceRete()
        {
            try
            {
                // Cleared first so that repeated calls from Loaded and Refresh do not add
                // duplicate rows.
                listOfInterface.Clear();
                NetworkInterface[] nic = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var n in nic)
                {
                    // Only Ethernet and Wi-Fi adapters are listed; loopback, tunnel and other
                    // adapter types are skipped.
                    if (n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    {
                        listOfInterface.Add(new ListOfInterface
                        {
                            niName = n.Name,
                            niDescription = n.Description,
                            niInterface = n.NetworkInterfaceType.ToString(),
                            niType = n.NetworkInterfaceType.ToString(),
                            niGetPhysicalAddress = n.GetPhysicalAddress().ToString(),
                            niOperationalStatus = n.OperationalStatus.ToString()
                        });
                    }
                }
                // Assigning the same list instance again does not make the control re-read it;
                // Items.Refresh forces it to.
                listBoxInternet.ItemsSource = listOfInterface;
                listBoxInternet.Items.Refresh();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero delle interfacce di rete.\n\nErr. :  " + ex.Message, "Diagnostica", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Works in two phases on rules that match this executable's path. The first call passes
        /// false and only reads the rules; only after the user confirms does a second call pass
        /// true to remove them. err carries the rule text on success and the error text on failure.
        /// A successful read with an empty err means no rule was found.
        /// </summary>
        private void VerificaFirewall()
        {
            try
            {
                // The override is global for the whole application, so every branch below,
                // including the catch, puts the arrow back; otherwise the wait cursor would stay.
                Mouse.OverrideCursor = Cursors.Wait;
                Firewall fw = new Firewall();
                string err = "";
                if (fw.VerificaFirewallRules(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName, false, out err))
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    if (err == "")
                    {
                        MessageBoxEx.Show("Nessuna regola presente per Giornale di Bordo.", "Firewall", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBoxEx.Show("Regole presenti per Giornale di Bordo:\n" + err, "Firewall", MessageBoxButton.OK, MessageBoxImage.Information);
                        if (MessageBoxEx.Show("Si desidera provare ad eliminare la regola presente?", "FIrewall", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            // Same executable path as the first call, now with removal enabled;
                            // err is reused for the outcome.
                            if (fw.VerificaFirewallRules(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName, true, out err))
                            {
                                Mouse.OverrideCursor = Cursors.Arrow;
                                MessageBoxEx.Show("Operazione completata.", "Firewall", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            else
                            {
                                Mouse.OverrideCursor = Cursors.Arrow;
                                MessageBoxEx.Show("Errore nella modifica:\n" + err, "Firewall", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                }
                else
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    MessageBoxEx.Show("Errore nella rilevazione:\n" + err, "Firewall", MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                MessageBoxEx.Show(string.Format("Errore:\n{0}", ex), "Firewall", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The adapters are read each time the list box raises Loaded, not in the constructor.
        /// </summary>
        private void listBoxInternet_Loaded(object sender, RoutedEventArgs e)
        {
            InterfacceRete();
        }

        /// <summary>
        /// Reads the stored version of each reference archive by key. A null or empty value becomes
        /// "n.d." so that no label is left blank.
        /// </summary>
        private void Versioni()
        {
            DL_MV2J_DB_VERSIONI dbVersione = new DL_MV2J_DB_VERSIONI();
             string vAttrezzi = dbVersione.selectVersione("ATTREZZI");
             string vPaesi = dbVersione.selectVersione("PAESI");
             string vSpecie = dbVersione.selectVersione("SPECIE");
            string vSpecieSens = dbVersione.selectVersione("SPECIESENS");
            string vConv = dbVersione.selectVersione("FATTORI_CONVERSIONE_PESO_VIVO");
            string vCampagnaTR = dbVersione.selectVersione("CAMPAGNA_TR");
            if (string.IsNullOrEmpty(vAttrezzi)) vAttrezzi = "n.d.";
            if (string.IsNullOrEmpty(vPaesi)) vPaesi = "n.d.";
            if (string.IsNullOrEmpty(vSpecie)) vSpecie = "n.d.";
            if (string.IsNullOrEmpty(vSpecieSens)) vSpecieSens = "n.d.";
            if (string.IsNullOrEmpty(vConv)) vConv = "n.d.";
            if (string.IsNullOrEmpty(vCampagnaTR)) vCampagnaTR = "n.d.";

            lblArchiviAttrezzi.Content = "Attrezzi: ver. " + vAttrezzi;
            lblArchiviFattore.Content = "Fattore di conversione: ver. " + vConv;
            lblArchiviPaesi.Content = "Paesi: ver. "+ vPaesi;
            lblArchiviSpecie.Content = "Specie: ver. " + vSpecie;
            lblArchiviSpecie.Content = "Specie Sensibili: ver. " + vSpecieSens;
            lblArchiviAree.Content = "Aree: ver. " + vPaesi;
            lblArchiviCampagna.Content = "Campagna: ver. " + vCampagnaTR;
        }


        /// <summary>
        /// The icon acts as a close button; closing raises Window_Closed, which stops the timer.
        /// </summary>
        private void iconImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void btnFirewall_Click(object sender, RoutedEventArgs e)
        {
            VerificaFirewall();
        }

        private void btnGestioneDispositiviusb_Click(object sender, RoutedEventArgs e)
        {
            // The shell opens the Device Manager snap-in through its file association.
            Process.Start("devmgmt.msc");
        }

        private void btnGestioneDispositiviblue_Click(object sender, RoutedEventArgs e)
        {
            // GB.windows7Or8Or81 chooses between a Settings-app URI for newer Windows and the
            // matching Control Panel entry for older releases.
            if (!GB.windows7Or8Or81)
            {
                Process.Start("ms-settings:connecteddevices");
            }
            else
            {
                try
                {
                    Process.Start("control", "/name Microsoft.DevicesAndPrinters");
                }
                catch (Exception ex)
                {
                    MessageBoxEx.Show("Si è verificato un errore nell'apertura delle impostazioni dei dispositivi connessi: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

        }

        private void btnLocalizzazione_Click(object sender, RoutedEventArgs e)
        {
            if (!GB.windows7Or8Or81)
            {
                // The ms-settings URI opens the location privacy page of the Settings app.
                Process.Start("ms-settings:privacy-location");
            }
            else
            {
                try
                {
                    // Opens the Region Control Panel applet at a specific page through
                    // control.exe.
                    Process.Start("control", "intl.cpl,,5");
                }
                catch (Exception ex)
                {
                    MessageBoxEx.Show("Si è verificato un errore nell'apertura delle impostazioni sulla privacy per la posizione: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }


        }

        private void btnPDF_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starting a folder path through the shell opens it in Explorer; a missing or
                // invalid path lands in the catch.
                Process.Start(GB.pathPDF);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "PDF", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnlOG_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(GB.pathLOG);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "LOG", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnImpostazioniInternet_Click(object sender, RoutedEventArgs e)
        {
            if (!GB.windows7Or8Or81)
            {
                Process.Start("ms-settings:network");
            }
            else
            {
                try
                {
                    Process.Start("control", "ncpa.cpl");
                }
                catch (Exception ex)
                {
                    MessageBoxEx.Show("Si è verificato un errore nell'apertura delle impostazioni di rete: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            InterfacceRete();

        }

        /// <summary>
        /// An async void event handler. The await keeps the UI responsive while the request runs,
        /// and the cursor is reset only after the result has been shown.
        /// </summary>
        private async void btnTestServer_Click(object sender, RoutedEventArgs e)
        {
            Api update = new Api();
            Mouse.OverrideCursor = Cursors.Wait;
            // Any call that reaches the server serves as the connectivity test. testServer gives
            // the connection-test wording to a network error.
            Request.RequestResult u = await update.SendClos(testServer: true);
            if (u.Error)
            {
                // On error the server's own result text is shown to the user.
                MessageBoxEx.Show(u.ResultString, "Test connessione Server", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                MessageBoxEx.Show("Test completato correttamente", "Test connessione Server", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void btnLOG_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(GB.pathLOG);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "LOG", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnApriLOG_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the main log file is opened, in Notepad; if it does not exist, nothing
                // happens and no message is shown.
                if (File.Exists(GB.pathLOG + "GiornaleDiBordo.log"))
                {
                    Process.Start("notepad.exe", GB.pathLOG + "GiornaleDiBordo.log");
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "LOG", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnInviaLOG_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // The log folder is zipped into GB.pathZIP. Only when that succeeds is the mail
                // link opened and then the ZIP folder, so that the user can attach the file by
                // hand.
                if (Utility.ZippaFileLogInCartella(GB.pathLOG, GB.pathZIP))
                {
                    MessageBoxEx.Show("Una volta preparata la email (in lavorazione), ricordarsi di allegare il file 'logs.zip' della cartella che si aprirà automaticamente al termine del processo.", "LOG", MessageBoxButton.OK, MessageBoxImage.Information);
                    // The mail URI is just GB.emailLink followed by GB.emailTestoLog.
                    Process.Start(GB.emailLink + GB.emailTestoLog);
                    Process.Start(GB.pathZIP);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "LOG", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        private void lettoreEmbedded_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool. The cast assumes the box is never left in the
            // indeterminate state.
            GB.usaLettorePDFEmbedded = (bool)lettoreEmbedded.IsChecked;
        }

        private void btnInstallaLettore_Click(object sender, RoutedEventArgs e)
        {
            // A relative path, so it is resolved against the process's current working directory.
            Process.Start(".\\installer\\SumatraPDF\\SumatraPDF-1.6-install.exe");
        }

        private void autostart_Click(object sender, RoutedEventArgs e)
        {
            GB.autostart = (bool)autostart.IsChecked;
        }

        private void radGnss_Click(object sender, RoutedEventArgs e)
        {
            // The redirected tab is thrown away here because the window is already showing; only
            // the side effects on GB and the label are wanted.
            tabDiagnostica tab;
            EnableGNSSConnector(out tab);
            // A fixed-width font keeps the columns of the raw position text lined up.
            lblGPS.FontFamily = new System.Windows.Media.FontFamily("Courier New");
        }

        private void radWindowsLocation_Click(object sender, RoutedEventArgs e)
        {
            tabDiagnostica tab;
            EnableWindowsLocation(out tab);
            lblGPS.FontFamily = new System.Windows.Media.FontFamily("Courier New");
        }

        /// <summary>
        /// Sets the GNSS Connector as the global position source and refreshes the autostart
        /// setting. The tab to show is tabRichiesto, or the GNSS tab when the connector check
        /// fails. The click handler throws the redirected tab away because the window is already
        /// open.
        /// </summary>
        private void EnableGNSSConnector(out tabDiagnostica tabDaMostrare, tabDiagnostica tabRichiesto = tabDiagnostica.generale)
        {
            // An out parameter must be assigned on every path, so the requested tab is set first
            // and overridden only when the check fails.
            tabDaMostrare = tabRichiesto;
            GB.gnssSource = gnssTypeSource.GNSSConnector;
            LocalData.SetAutoStart();
            // If the connector check fails, the caller is told to show the GNSS tab so the user
            // sees the problem.
            if (!start.VerificaGNSS())
            {
                tabDaMostrare = tabDiagnostica.gnss;
            }
            // Writes the label at once rather than waiting for the first timer tick.
            lblGPS.Content = GB.gpsRaw;
        }

        /// <summary>
        /// The same contract as EnableGNSSConnector, but for Windows location. Here the unusable
        /// case is GB.windowsLocationDeny, which also shows a warning; the label is left to the
        /// timer.
        /// </summary>
        private void EnableWindowsLocation(out tabDiagnostica tabDaMostrare, tabDiagnostica tabRichiesto = tabDiagnostica.generale)
        {
            tabDaMostrare = tabRichiesto;
            GB.gnssSource = gnssTypeSource.WindowsLocation;
            LocalData.SetAutoStart();
            if (GB.windowsLocationDeny)
            {
                MessageBoxEx.Show("'Windows Location' non abilitata.\nSelezionare [Impostazioni Localizzazione] per verificare la configurazione di Windows.", "Windows Location", MessageBoxButton.OK, MessageBoxImage.Warning);
                tabDaMostrare = tabDiagnostica.gnss;
            }

        }

        private void soundStartOn_Click(object sender, RoutedEventArgs e)
        {
            GB.suonoStart = (bool)soundStartOn.IsChecked;

        }

        private void radGooglemap_Click(object sender, RoutedEventArgs e)
        {
            GB.mapSource = mapTypeSource.GoogleMap;

        }

        private void radOpenstreet_Click(object sender, RoutedEventArgs e)
        {
            GB.mapSource = mapTypeSource.OpenStreetMap;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // A running DispatcherTimer is held by the dispatcher and keeps raising Tick, so it
            // has to be stopped here or it would go on writing to the closed window's label.
            gpsUpdateTimer.Stop();
        }

        private void cmdApriGNSS_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Brings the GNSS window to the front, then records this in GB.GNSSSetFront.
            start.PrimopianoGNSS();
            GB.GNSSSetFront = true;
        }

        private void cmdApriMappe_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The map is opened through the shared status bar control, not by this window.
            GB.statusBarControl.OpenLocation();

        }

        private void btnSelezionaPathCSV_Click(object sender, RoutedEventArgs e)

        {
            // A Windows Forms folder picker, disposed by the using block. The stored folder is
            // used as the starting point only if it still exists; on Cancel both GB and the label
            // stay unchanged.
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // Imposta lla cartella iniziale per il dialogo (se esiste)
                if (!string.IsNullOrEmpty(GB.CSVUserFolder) && System.IO.Directory.Exists(GB.CSVUserFolder))
                {
                    dialog.SelectedPath = GB.CSVUserFolder;
                }

                dialog.Description = "Seleziona cartella";

                System.Windows.Forms.DialogResult result = dialog.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    string selectedPath = dialog.SelectedPath;

                    lblCartellaCSV.Content = "Cartella di destinazione per i file CSV: " + selectedPath;

                    // The choice takes effect at once for the open and mail buttons, which both
                    // read GB.CSVUserFolder.
                    GB.CSVUserFolder = selectedPath;

                }
            }

        }

        private void btnEsportaCSV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The export works from the global GB.ir and GB.cf values; any exception during
                // the export is reported as an error.
                UtilityPdf utilityPdf = new UtilityPdf(GB.ir, GB.cf, null);
                utilityPdf.csvDichiarazioneSbarco();
            }catch (Exception ex)
            {
                MessageBoxEx.Show("Errore durante il processo: "+ex.Message,"Errore",MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnOpenCSV_Click(object sender, RoutedEventArgs e)
        {
            // Looks for the fixed file name in the chosen folder.
            if (Directory.Exists(GB.CSVUserFolder))
            {
                try
                {
                    // Costruisci il percorso completo del file
                    string percorsoCompleto = Path.Combine(GB.CSVUserFolder, "GiornaleDiBordo.csv");

                    // Controlla se il file esiste e selezionalo in Esplora risorse
                    if (File.Exists(percorsoCompleto))
                    {
                        // Via alternativa che seleziona il file
                        Process.Start("explorer.exe", $"/select,\"{percorsoCompleto}\"");
                    }
                    else
                    {
                        // Se il file non esiste, apri solo la cartella
                        Process.Start(GB.CSVUserFolder);
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxEx.Show(ex.Message, "CSV", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBoxEx.Show("La cartella non esiste.", "CSV", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }


        /// <summary>
        /// Looks for the same fixed file and, if it exists, builds a mailto URI. Each part is
        /// escaped with Uri.EscapeDataString, so "a b" becomes "a%20b", and the URI is launched
        /// through the shell so the default mail client handles it.
        /// </summary>
        private void btnInviaEmailCSV_Click(object sender, RoutedEventArgs e)
        {

            // Percorso completo del file CSV
            string filePath = Path.Combine(GB.CSVUserFolder, "GiornaleDiBordo.csv");

            if (File.Exists(filePath))
            {
                // Prepara i dati per l'e-mail
                string to = "Inserire il destinatario"; // Destinatario fisso
                string subject = "Giornale di Bordo: invio file CSV dello sbarco"; // Oggetto
                string body = "Allegare manualmente alla e-mail il seguente file:" + filePath; // Corpo (opzionale)

                // Costruisci il link mailto:
                string mailto = $"mailto:{to}?subject={Uri.EscapeDataString(subject)}&body={Uri.EscapeDataString(body)}&attachment={Uri.EscapeDataString(filePath)}";

                try
                {
                    // Apri il client e-mail
                    Process.Start(new ProcessStartInfo(mailto) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    // Launch failures are only written to the console; the user sees no message.
                    Console.WriteLine($"Error: {ex.Message}");
                }
            }
            else
            {
                // Shown when the file has not been exported into the current folder yet.
                MessageBoxEx.Show("Il file CSV non esiste, prima occorre esportarlo.", "CSV", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

           

        }
    }
}
