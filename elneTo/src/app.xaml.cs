/*
 * Sets up and tears down the shared state of a WPF desktop application. The constructor creates
 * the single GlobalData instance exposed as GB and derives folder paths and connection strings
 * from well-known folders. It then creates missing folders and databases, logs the start, loads
 * stored settings and picks the service endpoint. OnStartup then applies the Italian culture and
 * lets only one process continue, using a system-wide named mutex. OnExit releases and disposes
 * both mutexes before the base shutdown runs.
 */
using elneTo.businessLayer;
using elneTo.core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace elneTo
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    /// <summary>
    /// One mutable object of application-wide state; App builds a single instance in its
    /// constructor and publishes it through the static GB, so every reader of GB sees and changes
    /// the same fields.
    /// </summary>
    public class GlobalData
    {
      /// <summary>
      /// Exit modes; modoDiUscita starts at nonPuoiUscire and OnStartup switches it to esciSubito
      /// when another instance already holds the named mutex.
      /// </summary>
      public enum modiDiUscita { esciSubito, esciMaChiedi, nonPuoiUscire};
      public enum tabDiagnostica { generale, connessioni, gnss, archivi, documenti, log };
      public enum gnssTypeSource { GNSSConnector, WindowsLocation };
      public enum mapTypeSource { OpenStreetMap, GoogleMap };
      /// <summary>
      /// A value type of six strings: assigning it copies every column, and its default value has
      /// all fields null rather than "", unlike the string fields of GlobalData, which start as "".
      /// </summary>
      public struct zonaSforzo
      {
        public string id;
        public string codice;
        public string descrizione;
        public string zonaFao;
        public string areaGFCM;
        public string areaGSA;
      };
      /// <summary>
      /// Static initialisers run the first time GlobalData is used, which is the constructor's new
      /// App.GlobalData(). The name is system-wide, so a second process opens the same mutex, and
      /// OnStartup's WaitOne tells the two cases apart.
      /// </summary>
      public static System.Threading.Mutex mutexIstanza = new System.Threading.Mutex(true, "Giornale di Bordo");
      /// <summary>
      /// Unnamed, created without initial ownership and visible only inside this process; OnExit
      /// attempts a release and disposes it.
      /// </summary>
      public static System.Threading.Mutex mutex = new System.Threading.Mutex();

      /// <summary>
      /// These navigation fields have no initialiser, so they are null until assigned, while most
      /// other string fields start as "".
      /// </summary>
      public string ViewState, BackViewState, LoaderPage, ViewStateProvenienza, ViewStateDestinazione;
      public string ATTREZZO_SOLO_CODICE = "attrezzo";
      public string paginaPrecedente = "";
      public string flagAttrezzi = "";
      public string paginaItemAttuale = "";
      public System.Windows.Controls.Page pagina, paginaPadre;

      /// <summary>
      /// Built together with GlobalData inside the App constructor, so this WPF control belongs to
      /// the dispatcher of the thread that constructs App.
      /// </summary>
      public components.userControlStatusBar statusBarControl = new components.userControlStatusBar();
      public modiDiUscita modoDiUscita = modiDiUscita.nonPuoiUscire;
      public System.Windows.Controls.UserControl controlloCaricato;
      
      public string dataConsultazione, dataConsultazione1, dataConsultazione2;
      public decimal lunghezza;
      public System.Windows.Controls.UserControl us;

      public string numEsemplariSpecieSensibile, lunghezzaSpecieSensibile, targhettaSpecieSensibile, trapLineSpecieSensibile;

      public bool primoRigetto = false;
      public string progressivoRigettoMultiplo = "";
      public bool caricaAggiornaRigetto = false;

      public bool isDichiarazioneNotificaRientro;
      /// <summary>
      /// Null until assigned, so readers must handle a missing array.
      /// </summary>
      public string[] caratteristicheAttrezzoPerduto;
      public bool isComboBoxVisibile;

      public string gpsLocalTimeOra, gpsLocalTimeMinuti;
      /// <summary>
      /// DateTime fields without an initialiser hold DateTime.MinValue until set.
      /// </summary>
      public DateTime gpsLocalData, gpsLocalDataGNSSWIN, gpsLocalTimeDate, gpsLocalTime;
      public string gpsLocalTimeCompleta;
      public string gpsRaw;

      /// <summary>
      /// Enum fields default to their value 0, the first declared member of each enum, until
      /// something assigns them.
      /// </summary>
      public gnssTypeSource gnssSource;
      public mapTypeSource mapSource;

      /// <summary>
      /// Left empty here; the constructor builds both from pathPermanentDb once the paths are
      /// known.
      /// </summary>
      public string connstr = "", connstrFlussi = "";
      
      public string ir = "", ir_nome_xr = "";
      public string codicePorto = "", nomePorto = "", portoItalianoEstero = "";

      public bool primoCaricamentoPagina = true;
      public string portoInserito = "", nomeNave = "", targa = "", numeroInstallazione = "00000";
      public bool aggiornaAttrezzi = false, aggiornaSpecie = false;
      
      public string dataPartenzaConsultazione = "";
      /// <summary>
      /// Quantities, durations and codes are kept as strings, so a caller must parse them before
      /// doing arithmetic; each starts as "".
      /// </summary>
      public string codicePescata = "", progrAttrezzo = "", codiceAttrezzo = "", attrezzoConTrapline = "", nomeAttrezzo = "", nOperazioni = "", durataPesca = "", codiceSpecie = "", nomeSpecie = "", pesoSpecie = "", pesoSpecieTL = "", numeroSpecieTL = "", statoSpecie="", azioneSpecie="", flagImballaggioSpecie="";
      public string specieRicerca="", dimMaglie = "", qtaReti = "", lungReti = "", zonaFAOSpeciePartenza = "", zonaGSASpeciePartenza = "", IdTripSpeciePartenza = "", nqPartenza = "", nbPartenza = "", s6Partenza = "", s8Partenza = "";
      /// <summary>
      /// usoTrapLine starts at "N", while the other trap-line fields start empty.
      /// </summary>
      public string lungBraccioTrapLine = "", usoTrapLine = "N", numTrapLine = "";
      public string largAmi = "", lungAmi = "", tipoMaglia = "", attrezzoRicerca = "";
      public bool cercaAttrezzoPartenza = false, cercaAttrezzoSpeciePartenza = false, cercaAttrezzi = false, specieRicercaFAO = false;
      public bool sottoTaglia = false;
      public string zonaFAOSpeciePescata = "", areaGSASpeciePescata = "";
      /// <summary>
      /// Starts as an empty, non-null list of string lists, so callers can add to it without a null
      /// check.
      /// </summary>
      public List<List<string>> zonaFAOAreaGSASbarcoTrasbordo = new List<List<string>>();
      public bool faoGsaLibere = false;

      public int dimMaxMaglie = 301;

      /// <summary>
      /// Null until a caller loads a DataSet into it.
      /// </summary>
      public DataSet dsLista;

      public string codiceTarghettaSpecieSensibile = "";
      public string idSpecieSensibile = "";

      /// <summary>
      /// The constructor fills this with ten keys of the form "[table]" mapped to Italian labels;
      /// OrderedDictionary keeps that insertion order for enumeration and also allows lookup by
      /// key.
      /// </summary>
      public System.Collections.Specialized.OrderedDictionary tabelleDichiarazioni = new System.Collections.Specialized.OrderedDictionary();
      public bool comandanteStraniero = false;
      public bool trasferimentoTonnoRosso = false;
      public string codiceNotificaTrasferimento = "";
      public bool notificaTrasferimentoInserita = false;
      public string codiceTrasferimentoTonnoRosso="", codiceTrasferimentoTonnoRossoTrasferimento = "", nomeSpec="", codiceSpec="", quantitaSpecie="", tonnoRosso="", consultazioneTonnoRosso="0", cf="",CSVUserFolder="";
      public string codiceNotificaPreventiva = "", datetimeRientroNotifica = "", datetimeSbarcoNotifica = "", motivoScalo = "";
      public bool notificaInserita = false;

      public string datetimeInizioBordata = "";
      public bool isDichiarazioneNotificaTrasferimento = false;
      public string codiceRientro = "", datetimeRientro = "", motivoRientro = "";
      public bool rientroInserito = false, rientroInviato = false, deveInviareLOG = false;

      public string codicePartenza = "", datetimePartenza = "", portoPartenza = "";
      public bool partenzaInserita = false;
      public string dataPartenza = "", timePartenza = "";
      public string codiceUnivocoPartenza = "";
      public bool partenzaInDeroga = false;

      public string datetimeTrasferimento = "", nomeSpecieTrasferimento = "", codiceSpecieTrasferimento = "";
      public string quantitaTrasferimento = "";
      public string codiceTrasferimento = "";
      public bool trasferimento = false;
      public string tipoNaveTrasferimento = "";

      public string codicePescataPerdita = "";
      public string codiceAttrezzoPerdita = "";
      public string nomeAttrezzoPerdita = "";
      public bool attrezzoPerditaInserito = false;
      public string progrAttrezzoPerdita = "";
      public string attrezzoParz = "";

      public string progressivoTrasbordo = "";
      public string codicePortoTrasbordo = "", portoTrasbordo = "";
      public bool isTrasbordoModificato = false, isPortoTrasbordoModificato = false;
      public bool flagPosizioneGPSTrasbordo = false, flagPosizioneTrasbordo = false;
      public string cbTipoPortoTrasbordo = "";
      public string luogoTrasbordo = "", dataTrasbordo = "", oraTrasbordo = "";
      public string cbTipoNaveTrasbordo = "";
      public string codicePaeseRicTrasbordo = "", nomePaeseRicTrasbordo = "", IdUERicTrasbordo = "", IdIMORicTrasbordo = "", IdRadioRicTrasbordo = "";
      public string codicePaeseCedTrasbordo = "", nomePaeseCedTrasbordo = "", IdUECedTrasbordo = "", IdRadioCedTrasbordo = "", IdIMOCedTrasbordo = "";
      public string latitudineTrasbordo = "", longitudineTrasbordo = "";
      public string nomeSpecieTrasbordo = "", codiceSpecieTrasbordo = "";
      public string quantitaTrasbordo = "";
      public string codiceTrasbordo = "";
      public string numeroSpecieTrasbordo = "";
      /// <summary>
      /// These two are explicitly null rather than "", so code that tests for an empty string does
      /// not catch their unset state.
      /// </summary>
      public string zonaFAOTrasbordo = null;
      public string zonaGSATrasbordo = null;

      public string codicePresentazione = "";
      public string codiceFreschezza = "";
      public string codiceConservazione = "";
      public string codiceImballaggio = "";
      public int indiceRecordLista = 0;
      public string dataSbarco = "", codiceSbarco = "", datetimeSbarco = "", numeroSpecieSbarco = "";
      public bool sbarcoInserito = false;
      public string progr_presentazione = "", modifica_Etichetta = "";

      public DatoSbarco recordCSV;
      /// <summary>
      /// listaSbarco and recordCSV stay null until assigned, unlike listaImbarcazioni, which is
      /// created empty.
      /// </summary>
      public List<DatoSbarco> listaSbarco;
      public string zonaFAO = "";

      public bool isNuovoRigetto = true;
      public bool isRigettoModificato = false;
      public bool flagPosizioneGPSRigetto = false, flagPosizioneRigetto = false;

      public string dataRigetto = "", oraRigetto = "";
      public string latitudineRigetto = "", longitudineRigetto = "";
      public string progressivoRigetto = "";
      public string codiceSpecieRigetto = "", nomeSpecieRigetto = "";
      public string quantitaDispRigetto = "";
      public string codiceRigetto = "";
      public bool aggiungiSpecie = false;

      public string progressivoPescata = "";
      public string codiceNavePartner = "", progressivoNavePartner = "";
      public string nomeAttrezzoPescata = "", dataPrimaPescata = "";
      public string contGer = "";
      public bool isNavePartner = false, isModificaPescata = false, isAttrezzoGesGer = false;

      public string numeroSpecie = "";

      public string codiceInOut = "", contCVO = "", contCVT = "";

      /// <summary>
      /// Each coordinate is held as separate degree, minute and second strings plus an orientation
      /// field, alongside the combined and double forms declared further down.
      /// </summary>
      public string ez = "", gradiLat = "", minutiLat = "", secondiLat = "", orientLat = "";
      public string gradiLong = "", minutiLong = "", secondiLong = "", orientLong = "";

      public string gpsTime = "";
      /// <summary>
      /// All location-readiness flags start false and stay false until some code records that a
      /// position source is available.
      /// </summary>
      public bool gpsON = false, GnssDCLocationReady = false, windowsLocationReady = false, windowsLocationDeny = false;
      public string gpsLocation = "";
      public string dataGPS = "", latitudineGradiMinSec = "", longitudineGradiMinSec = "";
      public double latitudineGradiMinSecDouble = 0, longitudineGradiMinSecDouble = 0;
      /// <summary>
      /// The constructor sets this from the current network state and keeps it updated through a
      /// NetworkAvailabilityChanged handler.
      /// </summary>
      public bool internetDisponibile = false;
      public string livelloBatteria = "";
      public float livelloBatteriaPerc = 0;

      /// <summary>
      /// Table names without brackets; tabelleDichiarazioni uses the bracketed form as key, so a
      /// label lookup needs "[" + tabellaPartenza + "]", i.e. "[MV2J_DEP]", which yields
      /// "Partenza".
      /// </summary>
      public string tabellaPartenza = "MV2J_DEP";
      public string tabellaPesca = "MV2J_FAR";
      public string tabellaNotificaTraferimento = "MV2J_PNT";
      public string tabellaTrasferimento = "MV2J_RLC";
      public string tabellaTrasbordo = "MV2J_TRA";
      public string tabellaRigetto = "MV2J_DIS";
      public string tabellaNotificaRientro = "MV2J_PNO";
      public string tabellaRientro = "MV2J_RTP";
      public string tabellaSbarco = "MV2J_LAN";

      public bool presentazioneMultipla = true;
      public bool presentazioneMultiplaTonnoRosso = true;

      public string codiceAttrezzoPescata = "";
      public string tabellaConsultazioneAltraSpecie = "";
      public string codiceAltraSpecie = "";

      public bool aggiornaAnagrafica = false;

      /// <summary>
      /// Filled by the constructor from the executing assembly's version.
      /// </summary>
      public string versioneSoftware = "";
      public string versioneAggiornata = "S";

      public bool correzione = false, scarto = false, cancellaRigetto = false;
      
      public string IR_partner = "";
      public string nomeComandante="", cognomeComandante="", indirizzoComandante="", comuneComandante="", capComandante="", statoComandante="", statoComandantePartner="", numeroComandante="";

      public string metodoProduzione = "";
      public string conservazione = "";
      public bool etichettaMultipla = false;
      public string zonaPesca = "";
      public string qtaEtichettabile = "";
      public string partita = "";

      public string numEsemplari = "";
      public string qtaEtichettaMultipla = "";
      public string numeroEtichette = "";
      public string sottoPartita = "";
      public string specieEtiMultipla = "";

      public List<Imbarcazione> listaImbarcazioni = new List<Imbarcazione>();

      public string chiaveSw = "", chiaveSwDebug = "<DEMO_PASSWORD>";
      public bool usaLettorePDFEmbedded = true;
      /// <summary>
      /// The constructor compares this with the exact string "Pre-Esercizio"; any other value,
      /// including this default, selects the production endpoint.
      /// </summary>
      public string ambiente = "Esercizio";
      /// <summary>
      /// Starts empty; the constructor calls LocalData.salvaDefault if it is still empty after the
      /// registry load.
      /// </summary>
      public string chiaveHd = "";
      public bool init = false;
      public bool autostart = true;

      /// <summary>
      /// Each source has a text label and a seconds value; all three pairs start at a zero offset
      /// and are not kept in step automatically.
      /// </summary>
      public string GMT_GNSS = "GMT+0";
      public int GMT_SEC_GNSS = 0;

      public int GMT_SEC_WIN = 0;
      public string GMT_WIN = "GMT+0";

      public int GMT_SEC_DEP = 0;
      public string GMT_DEP = "GMT+0";

      /// <summary>
      /// url and the SOAP credentials are empty until the constructor assigns them according to
      /// ambiente.
      /// </summary>
      public string url = "", soapUsername = "", soapPassword = "";
      public string irDemo = "ITA123456789", pswDemo = "<DEMO_PASSWORD>";
      public string versioneOS = "", hardwareSpecs = "";

      //aggiornamento dati da Web
      public bool aggiornaDBpaesi = false;
      /// <summary>
      /// Update flags for data downloaded from the web; all start false.
      /// </summary>
      public bool aggiornaDBporti = false;
        public string portiDaAggiornare = "";
        public bool aggiornaDBspecie = false;
        public bool aggiornaDBspecieSens = false;
        /// <summary>
        /// A version held as the string "0", not as a number.
        /// </summary>
        public string versioneDBspecie = "0";
        public bool aggiornaDBfattore = false;
        public bool aggiornaDBattrezzi = false;
        public bool aggiornaDBareegeo = false;
        public bool aggiornaDBinizioCampagna = false;
        public bool aggiornRimorchiatori = false;
      public bool aggiornaAziendeTonnoRosso = false;
      public bool aggiornaJFOTonnoRosso = false;
      public bool aggiornaTracciaturaZonaSforzoTonnoRosso = false;

        public zonaSforzo zonaDiSforzo;
      public int messaggiNonLetti = 0;
      public bool uscitaInibita = false;
      public int numeroUsciteAncoraConcesse = -1;

      /// <summary>
      /// Enablement flags are "N" strings rather than booleans, so a comparison must use the exact
      /// text.
      /// </summary>
      public string abilitazioneTonnoRosso = "N", abilitazioneEntrataUscita = "N", abilitazioneTracciaturaZSTonnoRosso = "N", abilitazioneInWhiteList = "N", abilitazioneTrapLine = "N";
      public int intervalloCampionamentoZonaSforzo = 10;
      public bool deveAggiornare = false, deveAggiornareMandatory = false;

      public bool stampaMsgAvvio = true;

      public string residuoTitoloDataScadenza = "", residuoTitoloGGResidui = "", residuoTitoloAlert = "";
      
      public string pregressoAbilitato = "", pregressoDataInizio = "", pregressoDataFine = "";
      public bool pregressoViaggioAbilitato = false, pregressoArrivaDa = false;
      public string pregressoSovrapposizione = "", dataPartenzaPerPregresso = "";

      /// <summary>
      /// The constructor fills these paths, and each folder path ends in a backslash so a file name
      /// can be appended directly, e.g. pathPermanentDb + "GiornaleDiBordo.sdf".
      /// </summary>
      public string pathCommon = "", pathSettings = "", pathPDF = "", pathEtichette = "", pathPermanentDb = "", pathLOG="", pathZIP="", nomeZIP="", pathAPP = "";
      public string pathServizio = "", pathServizioExe = "", pathManuale = "", pathGNSS = "", GNSS = "";
      public bool GNSSSetFront = false;

      public bool primaInstallazione = false;

      public bool suonoStart = true;

      public string pathCSV = "";
      public bool lettoreEsternoInstallato = false;

      public string manualeFile = "Giornale di Bordo (Windows) - Manuale Operativo.pdf";


      public string nomeFileServizio = "GiornaleBordoWinServ";
      public string versioneServizio = "n.d.";
      public bool uninstallVecchiaVersione = true;
        public bool modoModifica = false;
        public int requestTimeout = 20000;
        public bool threadIsRunning = true;
        /// <summary>
        /// A shared list and a shared flag; threads that read threadIsRunning see the same value
        /// through GB.
        /// </summary>
        public List<Thread> threadList = new List<Thread>();

        public string serviceName = "GestGioBordo";

      public bool windows7Or8Or81 = false;

        public string privacyLink = "https://fishing-portal.example/pages/158";
        public string eulaLink = "https://fishing-portal.example/pages/159";
        public string portaleLink = "https://fishing-portal.example";
        public string regolamentoLink = "https://fishing-portal.example/pages/1";
        public string manualeLink = "https://fishing-portal.example/attachments/manual.pdf";
        public string emailLink = "mailto:support@helpdesk.example?subject=Giornale di Bordo - Invio LOG diagnostici&body=";
        public string emailTestoLog = "Buongiorno, invio il log in allegato.";
        public string downloadLink = "https://fishing-portal.example/pages/11";
        public string NETWORK_ERROR = "Impossibile risolvere il nome remoto";
        public string API_AUTENTICA_ARMATORE = "authArma";
        public string API_ASSOCIA_BARCA = "associazioneBarca";
        public string API_CONTROLLO_AVVIO = "controlliAvvioApp";
        public string API_CONTROLLO_VERSIONI_DB = "controlloVersioniDb";
        public string API_VERIFICA_ABILITAZIONE_TONNO_ROSSO = "verificaAbilitazioneTonnoRosso";
        public string API_VERIFICA_ABILITAZIONE_ENTRATA_USCITA = "verificaAbilitazioneSeychelles";
        public string API_AGGIORNA_MESSAGGI = "caricamentoMessaggi";
        public string API_REGISTRA_MESSAGGI = "registrazioneRicezioneMessaggi";
        public string API_AGGIORNA_INT_CAMP_SFORZO = "getIntervalloRilevazionePosizioneZonaSforzo";
        public string API_AGGIORNA_WHITELIST = "verificaPresenzaInWhiteList";
        public string API_VERIFICA_RESIDUO_TITOLO = "verificaResiduoTitoloAbilitativo";
        public string API_PARTENZA_DEROGA = "registrazionePartenzaInDeroga";
        public string API_AGGIORNA_ATTREZZI = "caricamentoAttrezzi";
        public string API_AGGIORNA_PAESI = "caricamentoPaesi";
        public string API_AGGIORNA_ZONE_FAO = "caricamentoZoneFao";
        public string API_AGGIORNA_ZONE_FAO_PAESI = "caricamentoZoneFAOPaesi";
        public string API_AGGIORNA_GSA = "caricamentoGsa";
        public string API_AGGIORNA_ZONE_FAO_GSA = "caricamentoZoneFaoGsa";
        public string API_AGGIORNA_ZONE_SFORZO = "caricamentoZoneSforzo";
        public string API_AGGIORNA_ZONE_SFORZO_GSA = "caricamentoZoneSforzoGsa";
        public string API_AGGIORNA_PORTI = "caricamentoPorti";
        public string API_AGGIORNA_SPECIE = "caricamentoSpecie";
        public string API_AGGIORNA_SPECIE_SENSIBILI = "caricamentoSpecieSensibili";
        public string API_AGGIORNA_FATTORI_CONV = "caricamentoFattoriConversionePesoVivo";
        public string API_AGGIORNA_RIMORCHIATORI = "caricamentoRimorchiatori";
        public string API_AGGIORNA_AZIENDE = "caricamentoAziendeTr";
        public string API_AGGIORNA_JFO = "caricamentoJfo";
        public string API_AGGIORNA_ZONESFORZOTR = "verificaTracciaturaZoneSforzoTR";
        public string API_VERIFICA_PREGRESSO = "verificaAbilitazioneInsGdbPregressi";
        public string API_VERIFICA_SOVRAPPOSIZIONE_VIAGGI = "verificaSovrapposizioneViaggio";
        public string API_VERIFICA_ABILITAZIONE_TRAPLINE = "verificaAbilitazioneTrapLine";
    }

    /// <summary>
    /// Null until the App constructor runs; its first statement assigns it, so later steps, even if
    /// they fail, leave GB set.
    /// </summary>
    public static GlobalData GB;
    /// <summary>
    /// Records whether OnStartup obtained mutexIstanza, so OnExit releases it only in that case.
    /// </summary>
    private static bool mutexIstanzaAcquisita = false;

    /// <summary>
    /// The order of steps matters: GB must exist before anything writes to it, paths come before
    /// the connection strings that use them, and folders come before the database files created in
    /// them. Any exception shows a message box and returns normally, so startup continues with
    /// whatever GB fields were set up to that point.
    /// </summary>
    public App() {
      try {
        GB = new App.GlobalData();
        // OrderedDictionary.Add throws ArgumentException on a duplicate key; the ten keys here are
        // distinct, and a duplicate would end up in the catch below.
        GB.tabelleDichiarazioni.Add("[MV2J_DEP]", "Partenza");
        GB.tabelleDichiarazioni.Add("[MV2J_FAR]", "Operazione di Pesca");
        GB.tabelleDichiarazioni.Add("[MV2J_PNT]", "Notifica Preventiva di Trasferimento");
        GB.tabelleDichiarazioni.Add("[MV2J_RLC]", "Trasferimento");
        GB.tabelleDichiarazioni.Add("[MV2J_TRA]", "Trasbordo");
        GB.tabelleDichiarazioni.Add("[MV2J_DIS]", "Rigetto");
        GB.tabelleDichiarazioni.Add("[MV2J_PNO]", "Notifica Preventiva di Rientro");
        GB.tabelleDichiarazioni.Add("[MV2J_RTP]", "Rientro");
        GB.tabelleDichiarazioni.Add("[MV2J_LAN]", "Sbarco");
        // The only key with no matching tabella field in GlobalData.
        GB.tabelleDichiarazioni.Add("[MV2J_IN_OUT]", "Entrata/Uscita Acque Paesi Terzi");

        GB.versioneSoftware = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        GB.versioneOS = businessLayer.Utility.OS_Name();
        GB.windows7Or8Or81 = new businessLayer.Utility().IsWindows7Or8Or81();
        GB.hardwareSpecs = businessLayer.Utility.Hardware_Specs();

        // GetFolderPath returns no trailing separator, hence the leading "\\"; the settings, LOG,
        // ZIP, PDF, ETICHETTE, DB and CSV paths all nest under this root.
        GB.pathCommon = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\CALVANOR\\";
        GB.pathSettings = GB.pathCommon + "GiornaleDiBordo\\";
        GB.pathLOG = GB.pathSettings + "LOG\\";
        GB.pathZIP = GB.pathSettings + "ZIP\\";
        GB.nomeZIP = GB.pathZIP + "logs.zip";
        GB.pathPDF = GB.pathSettings + "PDF\\";
        GB.pathEtichette = GB.pathSettings + "ETICHETTE\\";
        GB.pathPermanentDb = GB.pathSettings + "DB\\";
        // Unlike the settings folders, the service and location-connector paths are fixed absolute
        // paths on drive C.
        GB.pathServizio = "C:\\CALVANOR\\GiornaleDiBordo\\winservice\\";
        GB.pathServizioExe = GB.pathServizio + "GiornaleBordoWinServ.exe";
        // BaseDirectory already ends with a separator, so "manual\\" is appended directly.
        GB.pathAPP = AppDomain.CurrentDomain.BaseDirectory;
        GB.pathManuale = AppDomain.CurrentDomain.BaseDirectory + "manual\\";
        GB.pathGNSS = "C:\\CALVANOR\\GNSSConnector\\";
        GB.GNSS = "GNSSConnector.exe";
        GB.GNSSSetFront = false;
        GB.pathCSV = GB.pathSettings + "CSV\\";

        // Two separate .sdf files in the DB folder, each with its own connection string.
        GB.connstr = "Data Source=" + GB.pathPermanentDb + "GiornaleDiBordo.sdf";
        GB.connstrFlussi = "Data Source=" + GB.pathPermanentDb + "GiornaleDiBordoFlussi.sdf";
        // La disponibilità della rete, che la partenza verifica prima dei controlli sul server.
        GB.internetDisponibile = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        // The handler stays subscribed for the life of the process and only overwrites the flag
        // with the event's IsAvailable value.
        System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += (s, e) => GB.internetDisponibile = e.IsAvailable;
        // At first installation the databases are created from the schema scripts; the PDF and
        // label folders are created beside the DB folder.
        System.IO.Directory.CreateDirectory(GB.pathPermanentDb);
        // CreateDirectory does nothing for a folder that already exists and creates any missing
        // parent folders.
        System.IO.Directory.CreateDirectory(GB.pathPDF);
        System.IO.Directory.CreateDirectory(GB.pathEtichette);
        // Each file is checked separately, so if only one .sdf is missing, only that file is
        // created; the second call passes connstrFlussi so its script targets the flussi database.
        if (!System.IO.File.Exists(GB.pathPermanentDb + "GiornaleDiBordo.sdf")) businessLayer.Utility.aggiornaDB("schemaGiornaleDiBordo.sql");
        if (!System.IO.File.Exists(GB.pathPermanentDb + "GiornaleDiBordoFlussi.sdf")) businessLayer.Utility.aggiornaDB("schemaGiornaleDiBordoFlussi.sql", GB.connstrFlussi);

        // The log lines are written after the folders exist and before the registry load, so they
        // use the culture in force before OnStartup.
        Log.LogWrite("===============================", Log.logType.info, "", "");
        Log.LogWrite("Avvio applicazione, ver. " + GB.versioneSoftware+" OS:"+GB.versioneOS+" - "+GB.hardwareSpecs, Log.logType.info, "", "");
        Log.LogWrite("===============================", Log.logType.info, "", "");
        Log.LogWrite("loadRegistry...", Log.logType.debug, "", "");

        // primaInstallazione is set only here, when LoadRegistry returns false, after the defaults
        // have been saved.
        if (!LocalData.LoadRegistry())
        {
            LocalData.salvaDefault();
            GB.primaInstallazione = true;
        }

        // This check comes after the registry load, so it runs on whatever chiaveHd value that
        // load left.
        if (String.IsNullOrEmpty(GB.chiaveHd))
        {
            LocalData.salvaDefault();
        }
        
        // The endpoint and credentials are chosen once, from the value of ambiente after the
        // registry load.
        if (GB.ambiente == "Pre-Esercizio")
        {
            GB.url = "https://soap-test.example/wsTOAST/services/calvanorWSservice";
            GB.soapUsername = "<SOAP_TEST_USERNAME>";
            GB.soapPassword = "<SOAP_TEST_PASSWORD>";
        }
        else
        {
            GB.url = "https://soap.example/wsTOAST/services/calvanorWSservice";
            GB.soapUsername = "<SOAP_USERNAME>";
            GB.soapPassword = "<SOAP_PASSWORD>";
        }
      } catch (Exception ex)
      {
        // The constructor swallows the error after this message, so the application keeps starting
        // with partial state.
        MessageBox.Show(ex.ToString(), "Giornale di Bordo", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Runs after the constructor, so culture settings here do not affect the work done there.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
      // With it-IT, 1234.5 is formatted as "1.234,5" and decimal.Parse("3,5") gives 3.5. The
      // default-culture properties cover threads created later, and the two Thread.CurrentThread
      // assignments cover the UI thread already running.
      var culture = new CultureInfo("it-IT");
      CultureInfo.DefaultThreadCurrentCulture = culture;
      CultureInfo.DefaultThreadCurrentUICulture = culture;
      Thread.CurrentThread.CurrentCulture = culture;
      Thread.CurrentThread.CurrentUICulture = culture;

      // A zero timeout makes this a non-blocking test: it succeeds when this thread can own the
      // named mutex and fails at once if another process holds it.
      if (GlobalData.mutexIstanza.WaitOne(TimeSpan.Zero, true))
      {
        mutexIstanzaAcquisita = true;
        // base.OnStartup, which raises the Startup event, is reached only by the instance that
        // acquired the mutex.
        base.OnStartup(e);
      }
      else
      {
        MessageBox.Show("L'applicazione Giornale di Bordo è già in esecuzione.", "Giornale di Bordo", MessageBoxButton.OK, MessageBoxImage.Information);
        // Set before Shutdown, so exit handling can leave at once; mutexIstanzaAcquisita stays
        // false, so OnExit will not release mutexIstanza.
        GB.modoDiUscita = GlobalData.modiDiUscita.esciSubito;
        Application.Current.Shutdown();
      }
    }

    /// <summary>
    /// mutexIstanza is released only when OnStartup acquired it, and a release of the shared mutex
    /// that this thread does not hold is ignored, so base.OnExit is reached.
    /// </summary>
    protected override void OnExit(ExitEventArgs e)
    {
      Log.LogWrite("OnExit", Log.logType.debug,"","");
      try
      {
        if (GlobalData.mutexIstanza != null)
        {
          if (mutexIstanzaAcquisita)
            GlobalData.mutexIstanza.ReleaseMutex();
          // Disposed whether or not it was released, which closes this process's handle to the
          // named mutex.
          GlobalData.mutexIstanza.Dispose();
        }

        if (GlobalData.mutex != null)
        {
          try { GlobalData.mutex.ReleaseMutex(); } catch (ApplicationException) { }
          GlobalData.mutex.Dispose();
        }
      }
      catch (Exception)
      {
        throw;
      }

      // Runs after both mutexes have been disposed, so Exit event handlers must not use either of
      // them.
      base.OnExit(e);
    }
  }
}
