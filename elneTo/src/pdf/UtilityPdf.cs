/*
 * Builds catch-lot sticker PDFs, one page per row of a label DataSet, and hands the finished file
 * to an embedded viewer or to the Windows "print" verb, then records that the labels were printed.
 * The class registers itself as the writer's page-event handler, so layout happens in two phases:
 * creaEtichetta flows the header and info tables for each row, and OnEndPage draws the barcode,
 * optional QR code, reprint banner and logo at fixed positions. OnEndPage reads the current
 * label's values from instance fields that creaEtichetta refreshes for every row, so the order in
 * which those fields are written matters. generatePreview separately builds a preview PDF of the
 * declarations waiting to be sent.
 */
using System;
using System.Data;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows;
using elneTo.businessLayer;
using elneTo.dataLayer;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Zen.Barcode;
using System.Diagnostics;
using elneTo.browser;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using Log = elneTo.core.Log;
using elneTo.components;
using System.Windows.Controls;

namespace elneTo.pdf
{
    partial class UtilityPdf : PdfPageEventHelper
    {
        /// <summary>
        /// Shared state. ir and cf come from the constructors and name the preview file. Most of
        /// the other fields are overwritten by creaEtichetta for each label row and then read by
        /// OnEndPage and aggiungiQRBarCode while that row's page is closed.
        /// </summary>
        private string ir;
        private string cf;
        private string dataRichiesta;
        private string dataRichiesta2;
        private string specie;
        private string descSpecie;
        private string codZona;
        private string zona;
        private string pre;//Prezzo della specie
        private string qta;
        private string partita;
        /// <summary>
        /// When true, OnEndPage adds a QR code next to the barcode. Copied from the FLAG_QR_CODE
        /// configuration value for every row.
        /// </summary>
        private bool qr;
        /// <summary>
        /// True when the label row has already been printed at least once. It adds the "RISTAMPA"
        /// banner under the codes.
        /// </summary>
        private bool ristampa;
        private string id;
        private string periodo;
        private string prodotto;
        private string conservazione;
        private string flagSottotaglia;
        private float LAST_CELL_HEIGHT = 50;

        /// <summary>
        /// Every font is Times-Roman. The ones coloured (5,63,109) use the same blue as the cell
        /// borders and the blu field, and are used for labels and headers.
        /// </summary>
        private Font TIMES_ROMAN = FontFactory.GetFont("Times-Roman", 10, Font.NORMAL, new BaseColor(0, 0, 0));
        private Font TIMES_ROMAN_BOLD = FontFactory.GetFont("Times-Roman", 10, Font.BOLD, new BaseColor(0, 0, 0));
        private Font TIMES_ROMAN_BOLD_12 = FontFactory.GetFont("Times-Roman", 12, Font.BOLD, new BaseColor(0, 0, 0));
        private Font timesRomanBold18 = FontFactory.GetFont("Times-Roman", 18, Font.BOLD, new BaseColor(0, 0, 0));
        private Font timesRoman22 = FontFactory.GetFont("Times-Roman", 22, Font.NORMAL, new BaseColor(5, 63, 109));
        private Font timesRoman24 = FontFactory.GetFont("Times-Roman", 24, Font.NORMAL, new BaseColor(5, 63, 109));
        private Font timesRomanBold22 = FontFactory.GetFont("Times-Roman", 22, Font.BOLD, new BaseColor(0, 0, 0));
        private Font timesRomanBold24 = FontFactory.GetFont("Times-Roman", 24, Font.BOLD, new BaseColor(0, 0, 0));
        private Font timesRomanBoldItalic22 = FontFactory.GetFont("Times-Roman", 22, Font.BOLDITALIC, new BaseColor(0, 0, 0));
        private Font timesRomanBoldItalic24 = FontFactory.GetFont("Times-Roman", 24, Font.BOLDITALIC, new BaseColor(0, 0, 0));
        private Font timesRomanBoldItalic18 = FontFactory.GetFont("Times-Roman", 18, Font.BOLDITALIC, new BaseColor(0, 0, 0));
        private Font TIMES_ROMAN_BOLD_26 = FontFactory.GetFont("Times-Roman", 26, Font.BOLD, new BaseColor(0, 0, 0));
        private Font header26 = FontFactory.GetFont("Times-Roman", 26, Font.BOLD, new BaseColor(5, 63, 109));
        private Font timesRomanBoldItalic26 = FontFactory.GetFont("Times-Roman", 26, Font.BOLDITALIC, new BaseColor(0, 0, 0));
        private BaseColor blu = new BaseColor(5, 63, 109);

        private bool usaTrapLine = false;

        public string CF
        {
            get { return cf; }
            set { cf = value; }
        }
        public string IR
        {
            get { return ir; }
            set { ir = value; }
        }
        public string DATA_RICHIESTA
        {
            get { return dataRichiesta; }
            set { dataRichiesta = value; }
        }
        public string DATA_RICHIESTA2
        {
            get { return dataRichiesta2; }
            set { dataRichiesta2 = value; }
        }
        public string SPECIE
        {
            get { return specie; }
            set { specie = value; }
        }
        public string DESCSPECIE
        {
            get { return descSpecie; }
            set { descSpecie = value; }
        }
        public string CODZONA
        {
            get { return codZona; }
            set { codZona = value; }
        }
        public string ZONA
        {
            get { return zona; }
            set { zona = value; }
        }
        public string PRE
        {
            get { return pre; }
            set { pre = value; }
        }
        public string QTA
        {
            get { return qta; }
            set { qta = value; }
        }
        public string PERIODO
        {
            get { return periodo; }
            set { periodo = value; }
        }
        public string PRODOTTO
        {
            get { return prodotto; }
            set { prodotto = value; }
        }
        public string CONSERVAZIONE
        {
            get { return conservazione; }
            set { conservazione = value; }
        }
        public string FLAGSOTTOTAGLIA
        {
            get { return flagSottotaglia; }
            set { flagSottotaglia = value; }
        }
        /// <summary>
        /// Preview constructor. generatePreview uses the ir and cf set here to build its file name.
        /// </summary>
        public UtilityPdf(string irNave, string cfComandante, string dataRichiesta)
        {
            this.IR = irNave;
            this.CF = cfComandante;
            this.DATA_RICHIESTA = dataRichiesta;
        }
        public UtilityPdf(string irNave, string cfComandante, string specie, string descSpecie, string zona, string qta, string pre)
        {
            this.IR = irNave;
            this.CF = cfComandante;
            this.SPECIE = specie;
            this.DESCSPECIE = descSpecie;
            this.CODZONA = codZona;
            this.ZONA = zona;
            this.QTA = qta;
            this.PRE = pre;
            this.PERIODO = periodo;
            this.PRODOTTO = prodotto;
            this.CONSERVAZIONE = conservazione;
        }

        private DataSet etichette;

        /// <summary>
        /// Label constructor. creaEtichetta iterates etichette and the print methods pass it to
        /// aggiungiNumeroStampe, so only an instance built here can produce stickers. With any
        /// other constructor etichette stays null and creaEtichetta returns the exception message.
        /// </summary>
        public UtilityPdf(DataSet dsEtichette)
        {
            etichette = dsEtichette;
        }

        public UtilityPdf(string irNave, string cfComandante, string dataRichiesta, string dataRichiesta2)
        {
            this.IR = irNave;
            this.CF = cfComandante;
            this.DATA_RICHIESTA = dataRichiesta;
            this.DATA_RICHIESTA2 = dataRichiesta2;
        }

        /// <summary>
        /// Returns "Pdf generato correttamente" on success, or an exception message or failure text
        /// otherwise. It writes the PDF, opens or prints it, and the print step updates the print
        /// counters.
        /// </summary>
        public string creaEtichetta()
        {
            Process cmdPdf = new Process();
            bool orizzontale = true;
            bool qrBarCodeAttivo = false;
            string result = "";

            Rectangle pagesize = new Rectangle(PageSize.A4);
            // Only the first configuration row is read. These reads sit outside the try, so an
            // empty table or a missing column throws to the caller instead of becoming a returned
            // message.
            DataSet cmdDsConfig = new DL_MV2J_CONFIG().select();
            // Exactly "S" enables the QR code. Any other value disables it.
            qrBarCodeAttivo = cmdDsConfig.Tables[0].Rows[0]["FLAG_QR_CODE"].ToString().Equals("S") ? true : false;
            // Exactly "V" gives a portrait A4 page. Any other value, including empty, gives
            // landscape.
            orizzontale = cmdDsConfig.Tables[0].Rows[0]["ALLINEAMENTO"].ToString().Equals("V") ? false : true;
            //=================Reperimento Impostazioni==========

            if (orizzontale) { pagesize = new Rectangle(PageSize.A4.Rotate()); }

            // Left and right margins are zero. The 20pt bottom margin also anchors the barcode
            // band drawn in OnEndPage.
            Document doc = new Document(pagesize, 0f, 0f, 20f, 20f);

            try
            {
                var path = App.GB.pathPDF;

                // Name built from global cf (upper-cased), ir, the GPS date as dd-MM-yyyy in it-IT
                // culture, and the short time in the current culture with ':' turned into '_'. '/'
                // and ':' are not valid in Windows file names. Two runs in the same minute produce
                // the same name, and FileMode.Create overwrites the earlier file.
                var file = path + "Sticker_" + App.GB.cf.ToUpper() + "-" + App.GB.ir + "-" + App.GB.gpsLocalTime.ToString("dd/MM/yyyy", new CultureInfo("it-IT")).Replace('/', '-') + "-" +
                           App.GB.gpsLocalTime.ToShortTimeString().Replace(':', '_') + ".pdf";
                var writer = PdfWriter.GetInstance(doc, new FileStream(file, FileMode.Create));

                //ricava dati peschereccio
                DataSet dsPeschereccio = estraiPeschereccio(App.GB.ir);
                // Vessel name and plate appear on every label. Only the first returned row is
                // used, and an empty result throws into the catch below.
                String nomePeschereccio = dsPeschereccio.Tables[0].Rows[0]["NA"].ToString();
                String targa = dsPeschereccio.Tables[0].Rows[0]["XR"].ToString();
                String matricola = dsPeschereccio.Tables[0].Rows[0]["RC"].ToString();
                String codiceIccat = dsPeschereccio.Tables[0].Rows[0]["IN"].ToString();
                String numeroImo = dsPeschereccio.Tables[0].Rows[0]["IM"].ToString();
                // Empty registration, ICCAT and IMO values are shown as "N.P." rather than left
                // blank.
                if (matricola.Equals(""))
                    matricola = "N.P.";
                if (codiceIccat.Equals(""))
                    codiceIccat = "N.P.";
                if (numeroImo.Equals(""))
                    numeroImo = "N.P.";
                //====================================================
                writer.PageEvent = this;

                doc.Open();
                foreach (DataRow etiRow in etichette.Tables[0].Rows)
                {

                    // Starts the page before the fields below are overwritten. Ending the previous
                    // page here fires OnEndPage while the fields still hold the previous row's
                    // values, so that row's codes land on its own page. Moving the field
                    // assignments above this call would draw each page with the next row's codes.
                    doc.NewPage();

                    PdfPTable tableContenitore = new PdfPTable(1);
                    tableContenitore.WidthPercentage = 100f;
                    PdfPTable tableInfo = new PdfPTable(1);
                    tableInfo.WidthPercentage = 100f;
                    PdfPTable tableHeader = new PdfPTable(1);
                    tableHeader.WidthPercentage = 100f;
                    // Two columns of relative width 25:65 hold label/value pairs.
                    // aggiungiInfoEtichetta fills this table, not tableInfo.
                    PdfPTable tableConservazione = new PdfPTable(2);
                    float[] headerwidthsConservazione = { 25f, 65f };
                    tableConservazione.SetTotalWidth(headerwidthsConservazione);
                    tableConservazione.WidthPercentage = 100f;

                    // Holds the conservation/expiry row with relative widths 34:56. It is created
                    // for every row but added only when one of the cases below applies.
                    PdfPTable tableDataScadenza = new PdfPTable(2);
                    float[] headerwidthsDataScadenza = { 34f, 56f };
                    tableDataScadenza.SetTotalWidth(headerwidthsDataScadenza);
                    tableDataScadenza.WidthPercentage = 100f;

                    string progressivo = etiRow["PROGR_SN"].ToString();
                    DL_MV2JLSPE_PRO ws_pc = new DL_MV2JLSPE_PRO();
                    // The lot ("partita") comes from the progressive number, not from the label
                    // row itself. It feeds the header, the QR text and the partner extraction.
                    string partita = ws_pc.recuperaPartitaDb(progressivo);

                    string SN = etiRow["SN"].ToString();
                    // Keeps the first ten characters of each boundary value, e.g. "dal " + start +
                    // " al " + end. A value shorter than ten characters throws and aborts the
                    // whole document. Also stored in the field because the QR text reads it.
                    periodo = "dal " + etiRow["INIZIO_PERIODO"].ToString().Substring(0, 10) + " al " + etiRow["FINE_PERIODO"].ToString().Substring(0, 10);
                    string fornitore = etiRow["NOME_FORNITORE"].ToString() + " " + etiRow["INDIRIZZO_FORNITORE"].ToString();
                    string attrezzo = !etiRow["DENOMINAZIONE_ATTREZZO"].ToString().Equals("") ? etiRow["DENOMINAZIONE_ATTREZZO"].ToString() : "";
                    codZona = etiRow["ZONA_FAO"].ToString();
                    // Local zona shadows the field. It combines the higher FAO area description
                    // with the row's FAO description, while codZona keeps only the raw FAO code
                    // for the QR text.
                    string zona = new DL_MV2J_FAO().descrizioneFaoSuperiore(etiRow["ZONA_FAO"].ToString()) + " - " + etiRow["DESC_FAO"].ToString();
                    conservazione = etiRow["DESC_CONSERV"].ToString();
                    // A null expiry becomes "", which selects one of the three layouts below.
                    string dataScadenza = etiRow["DATA_SCADENZA"] != DBNull.Value ? etiRow["DATA_SCADENZA"].ToString().Substring(0, 10) : "";
                    specie = etiRow["SN"].ToString();
                    descSpecie = etiRow["DESCR_SN_ITA"].ToString().ToUpper();
                    qta = etiRow["QTA"].ToString();
                    id = etiRow["ID"].ToString();
                    this.partita = partita;
                    qr = qrBarCodeAttivo;
                    prodotto = etiRow["DESC_MET_PROD"].ToString();
                    flagSottotaglia = etiRow["FLAG_SOTTOTAGLIA"].ToString();

                    string ma = "-";
                    string irPartner = "";
                    // Partner extraction. For a lot such as "A12-B34/7", the '-' is at index 3,
                    // the rest is "B34/7" and split[0] gives "B34". With no '-', or a '-' at index
                    // 0, irPartner stays empty and no partner is printed.
                    int tra = partita.IndexOf(ma);
                    if (tra > 0)
                    {
                        var result2 = partita.Substring(tra + 1);
                        var split = result2.Split('/');

                        irPartner = split[0];
                    }
                    // Any print count above zero marks a reprint. A non-numeric or empty N_STAMPE
                    // throws and aborts the document through the catch.
                    ristampa = Convert.ToInt32(etiRow["N_STAMPE"].ToString()) > 0 ? true : false;
                    aggiungiHeader(tableHeader, partita);
                    // Wraps the header table: vertical 4 is top, horizontal 1 is center, 20pt side
                    // padding and 10pt bottom padding.
                    PdfPCell cellaHeader = cellaContenitore(tableHeader, 4, 1, 20, 20, 0, 10);
                    aggiungiInfoEtichetta(tableConservazione, nomePeschereccio: nomePeschereccio, targa: targa, specie: SN, descSpecie: descSpecie, descSpecieScie: etiRow["DESCR_SN_SCIE"].ToString(), prodotto: prodotto, dataCattura: periodo, qta: etiRow["QTA"].ToString(), fornitore: fornitore, zona: zona, conservazione: conservazione, numEsemplari: etiRow["NUM_ESEMPLARI"].ToString(), attrezzo: attrezzo, dataScadenza: dataScadenza, ir_partner: irPartner);
                    PdfPCell cellaInfo = cellaContenitore(tableConservazione, 1, 1, 20, 20, 0, 0);
                    tableContenitore.AddCell(cellaHeader);
                    tableContenitore.AddCell(cellaInfo);

                    // Both conservation and expiry present: prints the conservation mode in upper
                    // case and the best-before text.
                    if (!conservazione.Equals("") && !dataScadenza.Equals(""))
                    {
                        tableDataScadenza.AddCell(cellavalore2((conservazione.Equals("") ? "" : conservazione.ToUpper())));
                        tableDataScadenza.AddCell(cellavalore2((dataScadenza.Equals("") ? "" : "Da consumarsi preferibilmente entro: " + dataScadenza)));
                        PdfPCell a = cellaContenitore(tableDataScadenza, 1, 1, 20, 20, 0, 0);
                        tableContenitore.AddCell(a);
                    }

                    // Expiry without a conservation mode: the product is labelled "PRODOTTO
                    // FRESCO".
                    if (conservazione.Equals("") && !dataScadenza.Equals(""))
                    {
                        tableDataScadenza.AddCell(cellavalore2("PRODOTTO FRESCO"));
                        tableDataScadenza.AddCell(cellavalore2((dataScadenza.Equals("") ? "" : "Da consumarsi preferibilmente entro: " + dataScadenza)));
                        PdfPCell a = cellaContenitore(tableDataScadenza, 1, 1, 20, 20, 0, 0);
                        tableContenitore.AddCell(a);
                    }

                    // Conservation without expiry: the second cell is empty. When both are empty
                    // no conservation row is added at all.
                    if (!conservazione.Equals("") && dataScadenza.Equals(""))
                    {
                        tableDataScadenza.AddCell(cellavalore2((conservazione.Equals("") ? "" : conservazione.ToUpper())));
                        tableDataScadenza.AddCell(cellavalore2((dataScadenza.Equals("") ? "" : dataScadenza)));
                        PdfPCell a = cellaContenitore(tableDataScadenza, 1, 1, 20, 20, 0, 0);
                        tableContenitore.AddCell(a);
                    }


                    // Only the flowing content is added here. The codes and logo are drawn when
                    // this page ends.
                    doc.Add(tableContenitore);

                }

                // Closing ends the last page, which fires its OnEndPage, and finishes the file
                // before it is opened or printed.
                doc.Close();
                // apro il pdf

                if(App.GB.usaLettorePDFEmbedded)
                {
                    // The flag is global, so an earlier failure of the embedded viewer sends every
                    // later run straight to the external path.
                    result = StampaPDFInterno(file);
                }
                else
                {
                    result = StampaPDFEsterno(file);
                }

                return result;
            }
            catch (Exception de)
            {
                // Any failing row aborts the whole run. The caller receives the exception text
                // instead of the success message, and the print counters are not updated.
                result = de.Message;
                doc.Close();
                return result;
            }
        }


        /// <summary>
        /// Funzione per la stampa del pdf usando il lettore interno.
        /// </summary>
        /// <param name="pdfFile"></param>
        /// <returns>Pdf OK/KO</returns>
        private string StampaPDFInterno(string pdfFile)
        {
            try
            {
                // Blocks until the user closes the viewer window. Print counts for all rows in
                // etichette are updated only after that, and only if no exception occurred.
                Log.LogWrite("file:" + pdfFile, Log.logType.debug, "", "");
                UserWindowPdf uw = new UserWindowPdf("file:"+ pdfFile, true);
                uw.ShowDialog();
                //Aggiornamento del numero stampe
                new DL_MV2J_ETI().aggiornaNumeroStampe(etichette);

                return "Pdf generato correttamente";
            }
            catch(Exception de)
            {
                // Fallback path. The embedded viewer is switched off application-wide, then the
                // external print route is tried if Windows reports a default application for
                // ".pdf".
                MessageBoxEx.Show("Errore nella visualizzazione del file con il lettore interno.\n\n" +
                    "Err. :  "+de.Message.ToString(), "Invio");

                // Verifico se esiste un lettore di default per PDF
                String defApp = Utility.GetDefaultApp(".pdf");

                //disabilito l'uso di lettorePDF Embedded
                App.GB.usaLettorePDFEmbedded = false;

                //passo a stampa PDF esterna
                if (!String.IsNullOrEmpty(defApp))
                {
                    MessageBoxEx.Show("Il lettore interno è stato disattivato, si proverà ad aprire il documento " +
                    "con il lettore PDF di default di Windows " +
                    defApp, "Lettura documento", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return StampaPDFEsterno(pdfFile);
                }
                else
                {

                    MessageBoxEx.Show("Il lettore interno è stato disattivato, impossibile " +
                        "trovare un lettore PDF di default di Windows.\n" +
                        "Installare il lettore esterno dalla sezione 'Documenti' nelle impostazioni di" +
                        " Diagnostica di Giornale di Bordo.",
                        "Lettura documento", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    // With no default PDF application, the diagnostics window opens on its
                    // documents tab so a reader can be installed.
                    UserViewDiagnostica uv = new UserViewDiagnostica(App.GlobalData.tabDiagnostica.documenti);
                    uv.ShowDialog();

                    return "Pdf non generato correttamente";
                }
            }
        }

        /// <summary>
        /// Funzione per la stampa del pdf usando il lettore esterno di Windows.
        /// </summary>
        /// <param name="pdfFile"></param>
        /// <returns>Pdf OK/KO</returns>
        private string StampaPDFEsterno(string pdfFile)
        {
            string result;
            try
            {
                // Starts the PDF through its shell "print" verb, which uses whatever application
                // Windows has registered. Then it waits for that process to exit before updating
                // the print counters.
                Process cmdPdfStampa = new Process();
                cmdPdfStampa.StartInfo.FileName = pdfFile;
                cmdPdfStampa.StartInfo.Verb = "print";
                cmdPdfStampa.Start();
                cmdPdfStampa.WaitForExit();
                //Aggiornamento del numero stampe
                new DL_MV2J_ETI().aggiornaNumeroStampe(etichette);
                result = "Pdf generato correttamente";
            }
            catch (Exception ne)
            {
                // Any failure to start or wait skips the counter update, so the labels are not
                // counted as printed.
                MessageBoxEx.Show("Errore nella visualizzazione del file con il lettore esterno.\n\n" +
                    "Err. :  " + ne.Message.ToString(), "Invio");
                UserViewDiagnostica uv = new UserViewDiagnostica(App.GlobalData.tabDiagnostica.documenti);
                uv.ShowDialog();
                result = "Pdf non generato correttamente";
            }
            return result;
        }


        /// <summary>
        /// Centered, borderless header label in 26pt bold blue, upper-cased.
        /// </summary>
        private PdfPCell cellaHeader(string label)
        {
            PdfPCell cella = new PdfPCell(new Phrase(label.ToUpper(), header26));
            cella.Border = 0;
            cella.HorizontalAlignment = 1;
            return cella;
        }

        /// <summary>
        /// Centered, borderless header value in 26pt bold black, upper-cased, used for the lot
        /// number.
        /// </summary>
        private PdfPCell cellaValoreHeader(string valore)
        {
            PdfPCell cella = new PdfPCell(new Phrase(valore.ToUpper(), TIMES_ROMAN_BOLD_26));
            cella.Border = 0;
            cella.HorizontalAlignment = 1;
            return cella;
        }

        /// <summary>
        /// Left-aligned label cell with 1pt blue rules only at top and bottom. Together with
        /// cellaValore this draws horizontal lines between the info rows.
        /// </summary>
        private PdfPCell cellaLabel(string label)
        {
            PdfPCell cella = new PdfPCell(new Phrase(label, timesRoman22));
            cella.BorderColor = new BaseColor(5, 63, 109);
            cella.BorderWidth = 1;
            cella.BorderWidthLeft = 0;
            cella.BorderWidthRight = 0;
            cella.HorizontalAlignment = 0;
            cella.PaddingBottom = 7;
            return cella;
        }

        /// <summary>
        /// Value counterpart of cellaLabel: same blue top/bottom rules and padding, but in bold
        /// 22pt.
        /// </summary>
        private PdfPCell cellaValore(string valore)
        {
            PdfPCell cella = new PdfPCell(new Phrase(valore, timesRomanBold22));
            cella.BorderColor = new BaseColor(5, 63, 109);
            cella.BorderWidth = 1;
            cella.BorderWidthRight = 0;
            cella.BorderWidthLeft = 0;
            cella.HorizontalAlignment = 0;
            cella.PaddingBottom = 7;
            return cella;
        }

        /// <summary>
        /// Borderless bold-italic cell used in the conservation/expiry row. Border = 0 removes all
        /// sides, so the colour and width settings after it have no visible effect.
        /// </summary>
        private PdfPCell cellavalore2(string valore)
        {
            PdfPCell cella = new PdfPCell(new Phrase(valore, timesRomanBoldItalic22));
            cella.Border = 0;
            cella.BorderColor = new BaseColor(5, 63, 109);
            cella.BorderWidthRight = 0;
            cella.BorderWidthLeft = 0;
            cella.HorizontalAlignment = 0;
            cella.PaddingTop = 4;
            cella.PaddingBottom = 2;
            return cella;
        }

        /// <summary>
        /// Mixes fonts in one cell. For "BFT", "TONNO ROSSO" and "Thunnus thynnus" it renders
        /// "TONNO ROSSO (BFT - THUNNUS THYNNUS) ", with only the scientific name in bold italic.
        /// </summary>
        private PdfPCell cellaSpecie(string specie, string descSpecie, string descSpecieScie)
        {
            Chunk c1 = new Chunk(descSpecie.ToUpper() + " (" + specie.ToUpper() + " - ", timesRomanBold22);
            Chunk c1bis = new Chunk(descSpecieScie.ToUpper(), timesRomanBoldItalic22);
            Chunk c2 = new Chunk(") ", timesRomanBold22);
            Phrase p = new Phrase(c1);
            p.Add(c1bis);
            p.Add(c2);
            PdfPCell cella = new PdfPCell(new Phrase(p));
            cella.BorderColor = new BaseColor(5, 63, 109);
            cella.BorderWidth = 1;
            cella.BorderWidthRight = 0;
            cella.BorderWidthLeft = 0;
            cella.HorizontalAlignment = 0;
            cella.PaddingBottom = 7;
            return cella;
        }

        /// <summary>
        /// The image is placed in the cell. Vertical alignment 6 is bottom in iText's Element
        /// constants, and horizontalAlignment 0 puts it left and 2 puts it right.
        /// </summary>
        private PdfPCell cellaQRBarCode(iTextSharp.text.Image qrBarCode, int horizontalAlignment)
        {
            PdfPCell cella = new PdfPCell(qrBarCode);
            cella.HorizontalAlignment = horizontalAlignment;
            cella.VerticalAlignment = 6;
            cella.Border = 0;
            cella.PaddingLeft = 20;
            cella.PaddingRight = 20;
            return cella;
        }

        /// <summary>
        /// Borderless empty cell that keeps the two-column code table complete when a code is not
        /// drawn.
        /// </summary>
        private PdfPCell cellaQRBarCodeVuota()
        {
            PdfPCell cella = new PdfPCell();
            cella.Border = 0;
            return cella;
        }

        /// <summary>
        /// Fills the two-column table with label/value pairs, so each pair forms one row. The size
        /// note reads the flagSottotaglia field, so that field must be set for the current row
        /// before this call.
        /// </summary>
        private void aggiungiInfoEtichetta(PdfPTable tableInfo, string nomePeschereccio, string targa, string specie, string descSpecie, string descSpecieScie, string prodotto,
            string dataCattura, string qta, string fornitore, string zona, string conservazione, string numEsemplari, string attrezzo, string dataScadenza, string ir_partner)
        {


            tableInfo.AddCell(cellaLabel("Peschereccio: "));
            // The partner vessel is appended only when a partner was extracted from the lot.
            if (ir_partner != null && !ir_partner.Equals(""))
            {
                tableInfo.AddCell(cellaValore(nomePeschereccio + " - " + targa + "    Partner : " + ir_partner));
            }
            else
                tableInfo.AddCell(cellaValore(nomePeschereccio + " - " + targa));            
           
            tableInfo.AddCell(cellaLabel("Fornitore: "));
            tableInfo.AddCell(cellaValore(fornitore));
            tableInfo.AddCell(cellaLabel("Specie: "));
            tableInfo.AddCell(cellaSpecie(specie, descSpecie, descSpecieScie));
            tableInfo.AddCell(cellaLabel("Attrezzo: "));
            tableInfo.AddCell(cellaValore(attrezzo));
            // Bluefin tuna ("BFT") with a non-zero specimen count also shows the count. For
            // example qta "120", count "3" and flag other than "1" give "120 kg e 3 esemplari LSC
            // – Taglia legale". A count of 1 uses the singular "esemplare". A non-numeric count
            // throws.
            if (specie.Equals("BFT") && (!numEsemplari.Equals("") && !numEsemplari.Equals("0")))
            {
                int numEsemplariInt = Convert.ToInt32(numEsemplari);
                string esemplare = numEsemplariInt > 1 ? "esemplari" : "esemplare";
                tableInfo.AddCell(cellaLabel("Peso ed esemplari: "));
                tableInfo.AddCell(cellaValore(qta + " kg e " + numEsemplari + " " + esemplare + " " + (flagSottotaglia.Equals("1") ? "BMS – sottotaglia" : "LSC – Taglia legale")));
            }
            else
            {
                tableInfo.AddCell(cellaLabel("Peso: "));
                // Every other case shows only the weight, followed by the undersize or legal-size
                // note.
                tableInfo.AddCell(cellaValore(qta + " kg      " + (flagSottotaglia.Equals("1") ? "BMS – sottotaglia" : "LSC – Taglia legale")));
            }
            tableInfo.AddCell(cellaLabel("Catturato: "));
            tableInfo.AddCell(cellaValore(dataCattura));
            tableInfo.AddCell(cellaLabel("Zona pesca: "));
            tableInfo.AddCell(cellaValore(zona));
            tableInfo.AddCell(cellaLabel("Metodo produzione: "));
            tableInfo.AddCell(cellaValore(prodotto.ToUpper()));
        }
        private void aggiungiHeader(PdfPTable tableHeader, string partita)
        {
            tableHeader.AddCell(cellaHeader("Partita"));
            tableHeader.AddCell(cellaValoreHeader(partita));
        }

        /// <summary>
        /// Writes the best-before text as a single borderless bold-italic 18pt cell.
        /// </summary>
        private void aggiungiDataScadenza(PdfPTable table, string dataScadenza)
        {
            PdfPCell dataCell = new PdfPCell(new Phrase("Da consumarsi preferibilmente entro: " + dataScadenza, timesRomanBoldItalic18));
            dataCell.Border = 0;
            dataCell.HorizontalAlignment = 0;
            table.AddCell(dataCell);
        }

        /// <summary>
        /// Adds one row of two cells, barcode on the left and QR code or an empty cell on the
        /// right, plus a full-width reprint banner when ristampa is set. It is called once per page
        /// from OnEndPage.
        /// </summary>
        private void aggiungiQRBarCode(PdfPTable tableImage,
            string specie, string descSpecie, string partita, string peso, bool isQR)
        {
            try
            {
                Code128BarcodeDraw barcode = BarcodeDrawFactory.Code128WithChecksum;
                // The image file name depends only on species and vessel, so it is overwritten on
                // every page with that species.
                string barPath = App.GB.pathEtichette + "bar_" + specie + "_" + App.GB.ir + ".png";
                // The barcode encodes the label id field joined by "_" to the value
                // Utility.numeroUE returns for the vessel. It reads the id field rather than the
                // partita parameter.
                string barIdPartita = id + "_" + Utility.numeroUE(App.GB.ir);
                System.Drawing.Image drawingBarCodeImg = barcode.Draw(barIdPartita, 135, 3);
                drawingBarCodeImg.Save(barPath, ImageFormat.Png);

                PdfPCell cellaBarCode;
                // If the PNG is missing, an empty cell takes the barcode's place so the row keeps
                // two cells.
                if (File.Exists(barPath))
                {
                    iTextSharp.text.Image barCodeImg = iTextSharp.text.Image.GetInstance(barPath);
                    cellaBarCode = cellaQRBarCode(barCodeImg, 0);
                }
                else cellaBarCode = cellaQRBarCodeVuota();

                PdfPCell cellaQrCode;
                if (isQR)
                {
                    CodeQrBarcodeDraw barCodeQr = BarcodeDrawFactory.CodeQr;
                    string qrPath = App.GB.pathEtichette + "qr_" + specie + "_" + App.GB.ir + ".png";
                    // The species description is cut to 16 characters to keep the QR payload
                    // short. The text then chains lot, species code, description, weight,
                    // production method, period and FAO code, e.g. "L1 BFT-TONNO ROSSO kg:120
                    // ...".
                    descSpecie = (descSpecie.Length > 16 ? descSpecie.Substring(0, 16) : descSpecie);
                    string barIdPartitaQr = partita + " " + specie + "-" + descSpecie + " kg:" + peso + " " + prodotto + " " + periodo + " Zona:" + codZona;

                    System.Drawing.Image drawingQrCodeImg = barCodeQr.Draw(barIdPartitaQr, 3, 3);
                    drawingQrCodeImg.Save(qrPath, ImageFormat.Png);
                    iTextSharp.text.Image qrCodeImg = iTextSharp.text.Image.GetInstance(qrPath);
                    cellaQrCode = cellaQRBarCode(qrCodeImg, 2);
                }
                else cellaQrCode = cellaQRBarCodeVuota();

                tableImage.AddCell(cellaBarCode);
                tableImage.AddCell(cellaQrCode);

                if (ristampa)
                {
                    PdfPCell ristampaLabel = new PdfPCell(new Phrase("RISTAMPA---RISTAMPA---RISTAMPA---RISTAMPA---RISTAMPA---RISTAMPA---RISTAMPA", timesRomanBold18));
                    ristampaLabel.Border = 0;
                    // Spans both columns so the banner sits on its own row under the codes.
                    ristampaLabel.Colspan = 2;
                    ristampaLabel.HorizontalAlignment = 1;
                    tableImage.AddCell(ristampaLabel);
                }
            }
            catch (Exception ne)
            {
                MessageBox.Show(ne.ToString(), "Giornale di Bordo", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Wraps a whole table as a borderless cell of the outer single-column container. Alignment
        /// values follow iText's Element constants, e.g. 4 is top and 1 is center.
        /// </summary>
        private PdfPCell cellaContenitore(PdfPTable table, int verticalAlignment, int horizontalAlignment, int paddingLeft, int paddingRight, int paddingTop, int paddingBottom)
        {
            PdfPCell cella = new PdfPCell(table);
            cella.Border = 0;
            cella.VerticalAlignment = verticalAlignment;
            cella.HorizontalAlignment = horizontalAlignment;
            cella.PaddingTop = paddingTop;
            cella.PaddingLeft = paddingLeft;
            cella.PaddingRight = paddingRight;
            cella.PaddingBottom = paddingBottom;
            return cella;
        }
        /// <summary>
        /// Fired by iText each time a page ends, including through doc.NewPage and doc.Close. It
        /// draws the code band and logo at absolute positions over the flowing content, using the
        /// field values of the label whose page is closing.
        /// </summary>
        public override void OnEndPage(PdfWriter writer, Document document)
        {
            PdfPTable tableImage = new PdfPTable(2);
            tableImage.WidthPercentage = 100f;
            // An absolute position needs an explicit total width. The page width is used so the
            // two cells split the full page.
            tableImage.TotalWidth = document.PageSize.Width;
            aggiungiQRBarCode(tableImage, specie, descSpecie, partita, qta, qr);
            // Writes all rows with the table top at bottom margin + 140 from the page bottom,
            // which is 160pt with the 20pt margin set in creaEtichetta.
            tableImage.WriteSelectedRows(0, -1, 0, document.BottomMargin + 140, writer.DirectContent);

            aggiungiLogo(writer, document);
        }

        private void aggiungiLogo(PdfWriter writer, Document document)
        {
            PdfPTable tableLogo = new PdfPTable(1);
            tableLogo.WidthPercentage = 100f;
            tableLogo.TotalWidth = document.PageSize.Width;
            // The relative path is resolved against the process working directory, not the file's
            // location.
            iTextSharp.text.Image logoImg = iTextSharp.text.Image.GetInstance(".\\logo.png");
            PdfPCell cellaLogo = new PdfPCell(logoImg);
            cellaLogo.HorizontalAlignment = 0;
            cellaLogo.Border = 0;
            cellaLogo.PaddingLeft = 20;
            tableLogo.TotalWidth = document.PageSize.Width;
            tableLogo.AddCell(cellaLogo);
            // Writes the logo row with its top 10pt below the upper page edge.
            tableLogo.WriteSelectedRows(0, -1, 0, document.PageSize.Height - 10, writer.DirectContent);
        }

        public override void OnStartPage(PdfWriter writer, Document document)
        {
        }

        /// <summary>
        /// Returns "Pdf generato correttamente" and the file path through pdfFile on success. When
        /// aggiungiSezione returns false, it returns an empty string and an empty path without
        /// creating any file.
        /// </summary>
        public string generatePreview(out string pdfFile)
        {
            pdfFile = "";
            string result = "";
            var doc = new Document(PageSize.A4.Rotate());
            try
            {
                DataSet sezioni = Utility.listaDichiarazioneDaInviare();

                if (aggiungiSezione(sezioni))
                {

                    var path = App.GB.pathPDF;
                    // Uses the current-culture default date/time text with '/' turned into '-' and
                    // ':' into '.', so the name stays valid on Windows. FileMode.Create overwrites
                    // a preview made in the same second.
                    var dt = App.GB.gpsLocalTime.ToString().Replace('/', '-');
                    dt = dt.Replace(":", ".");
                    var file = path + "ANTEPRIMA_GiornaleDiBordo_" + cf.ToUpper() + "-" + ir + "-" + dt + ".pdf";
                    PdfWriter writer = PdfWriter.GetInstance(doc, new FileStream(file, FileMode.Create));

                    doc.Open();
                    aggiungiTitoloAnteprima(ref doc);
                    aggiungiRigaBianca20(ref doc);
                    separaDich(ref doc);
                    string progrTmp = "";
                    // Each row names the table to render and its progressive number. progrTmp is
                    // left holding the last row's value.
                    for (int i = 0; i < sezioni.Tables[0].Rows.Count; i++)
                    {
                        string nomeTable = sezioni.Tables[0].Rows[i]["TABELLA"].ToString();
                        progrTmp = sezioni.Tables[0].Rows[i]["PROGR"].ToString();
                        aggiungiDichiarazioni(ref doc, progrTmp, nomeTable);
                    }
                    // After the loop, the effort-zones tracking section is added once, using the
                    // last row's progressive number, and only when that value is non-empty.
                    if (!string.IsNullOrEmpty(progrTmp))
                    {
                        aggiungiDichiarazioni(ref doc, progrTmp, "[MV2J_ZONE_DI_SFORZO_TRACCIATURA]");
                    }

                    doc.Close();
                    pdfFile = file;
                    result = "Pdf generato correttamente";
                }
            }

            catch (Exception ne)
            {
                // Failures are logged and the message is returned. pdfFile stays empty because it
                // is set only after a successful Close.
                Log.LogWrite(ne.Message, Log.logType.error, "", "");
                result = ne.Message;
                doc.Close();
                return result;
            }
            return result;
        }
    }
}
