/*
 * Builds the logbook PDF for a requested date or date range, then opens it for viewing.
 * generatePdf queries the declaration rows and creates a landscape A4 document. It writes a title
 * and a two-part header with commander and vessel data, then walks the rows in order. It prints a
 * heading each time the submission code changes, and one effort-zone declaration after the last
 * row of each submission. The other methods append tables to the same iTextSharp Document passed
 * by ref, so the order in which they are called is the order in which content appears on the page.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Diagnostics;
using System.IO;
using System;
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer.businessLayer;
using System.Data;

using elneTo;
using elneTo.dataLayer;
using elneTo.browser;
using System.Windows;

using Zen.Barcode;
using System.Drawing;


namespace elneTo.pdf
{
    partial class UtilityPdf : PdfPageEventHelper
    {
        public string generatePdf()
        {
            // Data-layer object used once per row to look up the request and send times of that
            // row's submission code.
            DL_FLUSSI_OUT dlStorico = new DL_FLUSSI_OUT();
            DL_MV2J_GSA dlGsa = new dataLayer.DL_MV2J_GSA();
            // Holds what the caller receives: the exception text on failure, a fixed success text
            // otherwise.
            string returnString = "";
            // Rotate swaps the A4 width and height, giving a landscape page for the wide
            // multi-column tables. The Document is created before the try so the catch block can
            // still reach it.
            Document pdf = new Document(PageSize.A4.Rotate());
            // The GPS local time goes into the file name. Colons and slashes become dashes because
            // Windows file names cannot contain them; for example a time part 14:05:09 becomes
            // 14-05-09. This way a new run normally gets a new file name instead of overwriting
            // the previous one.
            string timeZone = App.GB.gpsLocalTime.ToString().Replace(':', '-');
            timeZone = timeZone.Replace('/', '-');
            try
            {
                DataSet ds;
                // A non-empty second date selects the range overload; otherwise only dataRichiesta
                // is queried. The loop below compares each row only with its neighbours, so rows
                // of one COD_INVIO must come back adjacent to each other.
                if(!Utility_di_validazione.isEmpty(dataRichiesta2))
                     ds = selectListaDichPdf(dataRichiesta,dataRichiesta2);
                else
                    ds = selectListaDichPdf(dataRichiesta);
                // No file is created, nothing is written and no viewer is opened unless
                // aggiungiSezione accepts the data set. In that case the method still falls
                // through to the success message at the end.
                if (aggiungiSezione(ds))
                {

                    string pdfPath = App.GB.pathPDF;
                    // The name is pathPDF, the prefix, cf upper-cased, ir, the request date with
                    // slashes turned into dashes, then the timestamp with no separator before it:
                    // GiornaleDiBordo_<CF>-<ir>-<date><time>.pdf. pathPDF is concatenated
                    // directly, so it must already end with a directory separator.
                    string pdfName = pdfPath + "GiornaleDiBordo_" + cf.ToUpper() + "-" + ir + "-" + dataRichiesta.Replace('/', '-') + timeZone + ".pdf";

                    // GetInstance binds the document to the file stream, so every later pdf.Add is
                    // written into that file; it has to run before pdf.Open. FileMode.Create
                    // overwrites a file that already has the same name.
                    PdfWriter pdfWriter = PdfWriter.GetInstance(pdf, new FileStream(pdfName, FileMode.Create));
                    // Open must come before any Add call; every helper below adds to this open
                    // document.
                    pdf.Open();
                    // Fixed order at the top of the document: title, spacer, separator,
                    // commander/vessel header, separator. Only then come the submissions.
                    aggiungiTitolo(ref pdf);

                    aggiungiRigaBianca20(ref pdf);
                    separaDich(ref pdf);
                    aggiungiIntestazione(ref pdf);
                    separaDich(ref pdf);
                    // Declared outside the loop, so they keep the values of the last lookup that
                    // found a row; they are overwritten only when infoInvio returns data.
                    string dataRich = "";
                    string ora = "";
                    string dataInvio = "";
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        // Each row carries a submission code, a source table name and a
                        // progressive number; tabella and progr select which declaration is
                        // printed for the row.
                        string cod_invio = ds.Tables[0].Rows[i]["COD_INVIO"].ToString();
                        string tabella = ds.Tables[0].Rows[i]["TABELLA"].ToString();
                        string progr = ds.Tables[0].Rows[i]["PROGR"].ToString();

                        // The lookup runs for every row, but only rows that start a new submission
                        // use the values, in their heading.
                        DataSet dsInfoInvio = dlStorico.infoInvio(cod_invio);
                        // Both checks guard the Rows[0] read; an empty result leaves the three
                        // strings unchanged.
                        if (dsInfoInvio.Tables.Count != 0)
                        {
                            if (dsInfoInvio.Tables[0].Rows.Count != 0)
                            {
                                // The cast expects DATA_RICHIESTA to hold a DateTime. A DBNull
                                // there throws InvalidCastException, which ends up in the catch
                                // below.
                                DateTime myDateTime = (DateTime)dsInfoInvio.Tables[0].Rows[0]["DATA_RICHIESTA"];
                                // The date uses the Italian culture, giving day/month/year with
                                // slashes whatever the machine settings. The time uses the 24-hour
                                // HH:mm pattern, for example 14:05.
                                dataRich = myDateTime.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT"));
                                ora = myDateTime.ToString("HH:mm");
                                // DATA_INVIO is printed through its default ToString, so its
                                // format follows the current culture.
                                dataInvio = dsInfoInvio.Tables[0].Rows[0]["DATA_INVIO"].ToString();
                            }
                        }
                        // A row starts a new submission block when it is the first row or when its
                        // COD_INVIO differs from the previous row's. Example: codes A, A, B, A
                        // give headings at rows 0, 2 and 3, because only adjacent rows are
                        // compared.
                        bool isNuovoLotto = true;
                        if (i != 0)
                        {
                            string cod_invio2 = ds.Tables[0].Rows[i - 1]["COD_INVIO"].ToString();
                            if (cod_invio.Equals(cod_invio2))
                            {
                                isNuovoLotto = false;

                            }
                        }

                        // Prints the submission heading when isNuovoLotto is true, then the
                        // declaration for this row in every case.
                        aggiungiNuovoLottoInvio(ref pdf, cod_invio, progr, tabella, isNuovoLotto, dataRich, ora, dataInvio);

                        // This runs only on the last row of a submission, so the effort-zone
                        // declaration is added once per submission.
                        if (i == ds.Tables[0].Rows.Count - 1 || !cod_invio.Equals(ds.Tables[0].Rows[i + 1]["COD_INVIO"].ToString()))
                            aggiungiDichiarazioneZonaDiSforzo(ref pdf,cod_invio);

                    }

                    // Closing completes and flushes the file, so the viewer below reads a finished
                    // PDF.
                    pdf.Close();
                    // The global setting chooses between an in-app viewer window and the
                    // application the system associates with PDF files.
                    if (App.GB.usaLettorePDFEmbedded)
                    {
                        Log.LogWrite("file:" + pdfName, Log.logType.debug, "", "");
                        // The path is handed to the viewer with a file: prefix as its address.
                        // ShowDialog blocks until the window is closed, so generatePdf returns
                        // only afterwards.
                        UserWindowPdf browserDialog = new UserWindowPdf("file:" + pdfName,false);
                        browserDialog.ShowDialog();

                    }
                    else 
                    {
                        // Opens the file through the shell association for its extension; this
                        // call does not wait for the viewer to close.
                        Process.Start(pdfName);
                    }

                }
            }
            catch (Exception e)
            {
                // Failures in the queries, in file creation or in any content helper land here.
                // The user sees a warning box and the caller gets the exception message instead of
                // the success text.
                returnString = e.Message;

                MessageBoxEx.Show("Errore nella generazione del documento: "+e.Message+" ", "Errore in generazione PDF", MessageBoxButton.OK, MessageBoxImage.Warning, System.Windows.TextAlignment.Center, "", "", "");
                pdf.Close();
                return returnString;

            }

            returnString = "Pdf generato correttamente";

            return returnString;
        }

        /// <summary>
        /// Adds a four-cell heading (submission code, request date, request time, actual send time)
        /// and a small spacer only when isNuovoLotto is true. The row's declaration is added in
        /// every case, so all rows of one submission share a single heading.
        /// </summary>
        private void aggiungiNuovoLottoInvio(ref Document pdf,string cod_invio, string progr, string tabella, bool isNuovoLotto,string giornoRichiesta, string oraRichiesta, string dataInvio)
        {
            if (isNuovoLotto)
            {
                PdfPTable tableHeader3 = new PdfPTable(4);
                // The widths act as proportions 15:20:20:35 of a table spanning 90% of the page
                // width. The first column therefore gets 15/90 of the table, about 17%.
                float[] widthsHeader3 = new float[] { 15f, 20f ,20f, 35f };
                tableHeader3.SetTotalWidth(widthsHeader3);
                tableHeader3.WidthPercentage = 90;
                // All four cells use bold Helvetica 15 in the same dark blue RGB(5, 63, 109) with
                // no border, so the heading reads as one line of text.
                PdfPCell headingOraRichiesta2_Cell = new PdfPCell(new Phrase("INVIO N. " + cod_invio, FontFactory.GetFont("Helvetica-Bold", 15, iTextSharp.text.Font.NORMAL, new BaseColor(5, 63, 109))));
                headingOraRichiesta2_Cell.Border = PdfPCell.NO_BORDER;
                headingOraRichiesta2_Cell.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                PdfPCell headingOraRichiesta_Cell = new PdfPCell(new Phrase("del " + giornoRichiesta, FontFactory.GetFont("Helvetica-Bold", 15, iTextSharp.text.Font.NORMAL, new BaseColor(5, 63, 109))));
                headingOraRichiesta_Cell.Border = PdfPCell.NO_BORDER;
                headingOraRichiesta_Cell.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                PdfPCell headingOraRichiesta3_Cell = new PdfPCell(new Phrase("ora richiesta: " + oraRichiesta, FontFactory.GetFont("Helvetica-Bold",15, iTextSharp.text.Font.NORMAL, new BaseColor(5, 63, 109))));
                headingOraRichiesta3_Cell.Border = PdfPCell.NO_BORDER;
                headingOraRichiesta3_Cell.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                PdfPCell headingOraRichiesta4_Cell = new PdfPCell(new Phrase("invio effettivo: " + dataInvio, FontFactory.GetFont("Helvetica-Bold", 15, iTextSharp.text.Font.NORMAL, new BaseColor(5, 63, 109))));
                headingOraRichiesta4_Cell.Border = PdfPCell.NO_BORDER;
                headingOraRichiesta4_Cell.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
               
                // Cells fill left to right; four cells complete the single row of the four-column
                // table.
                tableHeader3.AddCell(headingOraRichiesta2_Cell);
                tableHeader3.AddCell(headingOraRichiesta_Cell);
                tableHeader3.AddCell(headingOraRichiesta3_Cell);
                tableHeader3.AddCell(headingOraRichiesta4_Cell);

                pdf.Add(tableHeader3);
                aggiungiRigaBianca10(ref pdf);
            }
            aggiungiDichiarazioni(ref pdf,progr, tabella);

        }
        /// <summary>
        /// Adds the centred e-Logbook title in bold Helvetica 30, inside a one-column borderless
        /// table.
        /// </summary>
        private void aggiungiTitolo(ref Document pdf)
        {
            PdfPCell headingTitolo2_Cell = new PdfPCell(new Phrase("e-Logbook ", FontFactory.GetFont("Helvetica-Bold", 30, iTextSharp.text.Font.NORMAL, new BaseColor(5, 63, 109))));
            headingTitolo2_Cell.Border = PdfPCell.NO_BORDER;
            headingTitolo2_Cell.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
         
            PdfPTable tableTitolo2 = new PdfPTable(1);
         
            tableTitolo2.AddCell(headingTitolo2_Cell);
            
            pdf.Add(tableTitolo2);
        }
        /// <summary>
        /// Adds a centred title showing App.GB.ir in bold Helvetica 22. The value is read from the
        /// global settings, not from this class's own members.
        /// </summary>
        private void aggiungiTitoloSticker(ref Document pdf)
        {
            PdfPCell titolo = new PdfPCell(new Phrase(App.GB.ir+" ", FontFactory.GetFont("Helvetica-Bold", 22, iTextSharp.text.Font.NORMAL, new BaseColor(5, 63, 109))));
            titolo.Border = PdfPCell.NO_BORDER;
            titolo.HorizontalAlignment = PdfPCell.ALIGN_CENTER;

            PdfPTable tableTitolo = new PdfPTable(1);

            tableTitolo.AddCell(titolo);
            
            pdf.Add(tableTitolo);
        }
        /// <summary>
        /// Same layout and font as aggiungiTitolo, with a preview title text, so the two titles
        /// look alike.
        /// </summary>
        private void aggiungiTitoloAnteprima(ref Document pdf)
        {
          

            PdfPCell headingTitolo2_Cell = new PdfPCell(new Phrase("ANTEPRIMA INVIO e-Logbook ", FontFactory.GetFont("Helvetica-Bold", 30, iTextSharp.text.Font.NORMAL, new BaseColor(5, 63, 109))));
            headingTitolo2_Cell.Border = PdfPCell.NO_BORDER;
            headingTitolo2_Cell.HorizontalAlignment = PdfPCell.ALIGN_CENTER;

            PdfPTable tableTitolo2 = new PdfPTable(1);

            tableTitolo2.AddCell(headingTitolo2_Cell);

            pdf.Add(tableTitolo2);
        }

        /// <summary>
        /// Builds a three-column table with vessel details plus the SPECIE, QTA, ZONA and PRE
        /// values, then wraps it in a borderless cell. That cell goes through a one-column outer
        /// table into the document, followed by a spacer. Each line has a label in one column and
        /// its value, in the larger TIMES_ROMAN_BOLD_26 font, spanning the other two.
        /// </summary>
        private void aggiungiDettaglioSticker(ref iTextSharp.text.Document pdf)
        {
            DataSet dsPeschereccio = estraiPeschereccio(IR);
            
            PdfPTable table = new PdfPTable(3);
            PdfPCell header_Cell = new PdfPCell(table);
            header_Cell.Border = PdfPCell.NO_BORDER;
            header_Cell.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            // Rows[0] is read only after aggiungiSezione returns true. Otherwise the nested table
            // gets no cells, but the outer table and the spacer are still added.
            if (aggiungiSezione(dsPeschereccio))
            {
                string na = dsPeschereccio.Tables[0].Rows[0]["NA"].ToString();
                string xr = dsPeschereccio.Tables[0].Rows[0]["XR"].ToString();
                string rc = dsPeschereccio.Tables[0].Rows[0]["RC"].ToString();
                string codiceIccat = dsPeschereccio.Tables[0].Rows[0]["IN"].ToString();
                string numeroImo = dsPeschereccio.Tables[0].Rows[0]["IM"].ToString();

                // Empty RC, IN and IM values print as N.P., so those value cells are never blank;
                // NA and XR print as they are.
                if (rc.Equals(""))
                    rc = "N.P.";
                if (codiceIccat.Equals(""))
                    codiceIccat = "N.P.";
                if (numeroImo.Equals(""))
                    numeroImo = "N.P.";

                PdfPCell labelNa_ = new PdfPCell(new Phrase("Nome Peschereccio: ", TIMES_ROMAN_BOLD));
                labelNa_.Border = PdfPCell.NO_BORDER;
                labelNa_.Colspan = 1;
                labelNa_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell na_ = new PdfPCell(new Phrase(na,TIMES_ROMAN_BOLD_26));
                na_.Border = PdfPCell.NO_BORDER;
                na_.Colspan = 2;
                na_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell labelXr_ = new PdfPCell(new Phrase("Targa: ", TIMES_ROMAN_BOLD));
                labelXr_.Border = PdfPCell.NO_BORDER;
                labelXr_.Colspan = 1;
                labelXr_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell xr_ = new PdfPCell(new Phrase(xr, TIMES_ROMAN_BOLD_26));
                xr_.Border = PdfPCell.NO_BORDER;
                xr_.Colspan = 2;
                xr_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell labelRc_ = new PdfPCell(new Phrase("Ircs Radio: ", TIMES_ROMAN_BOLD));
                labelRc_.Border = PdfPCell.NO_BORDER;
                labelRc_.Colspan = 1;
                labelRc_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell rc_ = new PdfPCell(new Phrase(rc, TIMES_ROMAN_BOLD_26));
                rc_.Border = PdfPCell.NO_BORDER;
                rc_.Colspan = 2;
                rc_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
        
                PdfPCell labelIccat_ = new PdfPCell(new Phrase("Codice Iccat: ", TIMES_ROMAN_BOLD));
                labelIccat_.Border = PdfPCell.NO_BORDER;
                labelIccat_.Colspan = 1;
                labelIccat_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell iccat_ = new PdfPCell(new Phrase(codiceIccat, TIMES_ROMAN_BOLD_26));
                iccat_.Border = PdfPCell.NO_BORDER;
                iccat_.Colspan = 2;
                iccat_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell labelImo_ = new PdfPCell(new Phrase("Numero Imo: ", TIMES_ROMAN_BOLD));
                labelImo_.Border = PdfPCell.NO_BORDER;
                labelImo_.Colspan = 1;
                labelImo_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell imo_ = new PdfPCell(new Phrase(numeroImo, TIMES_ROMAN_BOLD_26));
                imo_.Border = PdfPCell.NO_BORDER;
                imo_.Colspan = 2;
                imo_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell labelSpecie_ = new PdfPCell(new Phrase("Specie: ", TIMES_ROMAN_BOLD));
                labelSpecie_.Border = PdfPCell.NO_BORDER;
                labelSpecie_.Colspan = 1;
                labelSpecie_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell specie_ = new PdfPCell(new Phrase( SPECIE, TIMES_ROMAN_BOLD_26));
                specie_.Border = PdfPCell.NO_BORDER;
                specie_.Colspan = 2;
                specie_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell labelQta_ = new PdfPCell(new Phrase("Quantita': ", TIMES_ROMAN_BOLD));
                labelQta_.Border = PdfPCell.NO_BORDER;
                labelQta_.Colspan = 1;
                labelQta_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell qta_ = new PdfPCell(new Phrase(QTA, TIMES_ROMAN_BOLD_26));
                qta_.Border = PdfPCell.NO_BORDER;
                qta_.Colspan = 2;
                qta_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell labelZona_ = new PdfPCell(new Phrase("Zona: ", TIMES_ROMAN_BOLD));
                labelZona_.Border = PdfPCell.NO_BORDER;
                labelZona_.Colspan = 1;
                labelZona_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell zona_ = new PdfPCell(new Phrase(ZONA, TIMES_ROMAN_BOLD_26));
                zona_.Border = PdfPCell.NO_BORDER;
                zona_.Colspan = 2;
                zona_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell labelPre_ = new PdfPCell(new Phrase("Presentazione: ", TIMES_ROMAN_BOLD));
                labelPre_.Border = PdfPCell.NO_BORDER;
                labelPre_.Colspan = 1;
                labelPre_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell pre_ = new PdfPCell(new Phrase(PRE, TIMES_ROMAN_BOLD_26));
                pre_.Border = PdfPCell.NO_BORDER;
                pre_.Colspan = 2;
                pre_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                // Label/value pairs are added in display order. Each pair spans 1 + 2 = 3 columns,
                // so every pair fills exactly one row.
                table.AddCell(labelNa_);
                table.AddCell(na_);
                table.AddCell(labelXr_);
                table.AddCell(xr_);
                table.AddCell(labelRc_);
                table.AddCell(rc_);
                table.AddCell(labelIccat_);
                table.AddCell(iccat_);
                table.AddCell(labelImo_);
                table.AddCell(imo_);
                table.AddCell(labelSpecie_);
                table.AddCell(specie_);
                table.AddCell(labelQta_);
                table.AddCell(qta_);
                table.AddCell(labelZona_);
                table.AddCell(zona_);
                table.AddCell(labelPre_);
                table.AddCell(pre_);

            }


            PdfPTable tableComandante = new PdfPTable(1);
            tableComandante.AddCell(header_Cell);
           
            pdf.Add(tableComandante);

            aggiungiRigaBianca20(ref pdf);
        }

        /// <summary>
        /// Builds the document header: commander data in the left cell and vessel data in the right
        /// cell of a two-column table. Both inner tables have five columns and are filled only when
        /// their query returns data; a section with no data stays as an empty cell.
        /// </summary>
        private void aggiungiIntestazione(ref Document pdf)
        {


            DataSet dsComandante = estraiComandante(CF);
            DataSet dsPeschereccio = estraiPeschereccio(IR);


            PdfPTable tableComandante = new PdfPTable(5);
            PdfPTable tablePeschereccio = new PdfPTable(5);

            PdfPCell headingComandante_Cell = new PdfPCell(tableComandante);
            headingComandante_Cell.Border = PdfPCell.NO_BORDER;
            headingComandante_Cell.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

            PdfPCell headingPeschereccio_Cell = new PdfPCell(tablePeschereccio);
            headingPeschereccio_Cell.Border = PdfPCell.NO_BORDER;
            headingPeschereccio_Cell.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

            if (aggiungiSezione(dsComandante))
            {
                string nome = dsComandante.Tables[0].Rows[0]["NOME"].ToString();
                string cognome = dsComandante.Tables[0].Rows[0]["COGNOME"].ToString();
                string indirizzo = dsComandante.Tables[0].Rows[0]["INDIRIZZO"].ToString();
                string cap = dsComandante.Tables[0].Rows[0]["CAP"].ToString();
                string num = dsComandante.Tables[0].Rows[0]["NUM"].ToString();
                string comune = dsComandante.Tables[0].Rows[0]["COMUNE"].ToString();

                string stato = dsComandante.Tables[0].Rows[0]["STATO"].ToString();

                // The STATO code is turned into a country name through the country data layer; the
                // name is printed, not the code.
                DL_MV2J_PAES dlPaese = new dataLayer.DL_MV2J_PAES();
                string nomePaese = dlPaese.selectNomeBySigla(stato);

                // Each commander line pairs a bold label in one column with a value spanning four,
                // so every row has 1 + 4 = 5 columns.
                PdfPCell cf_ = new PdfPCell(new Phrase("CF: ", TIMES_ROMAN_BOLD));
                cf_.Border = PdfPCell.NO_BORDER;
                cf_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                // This value comes from the CF member, not from the query row used for the other
                // fields.
                PdfPCell cf2_ = new PdfPCell(new Phrase(CF, TIMES_ROMAN));
                cf2_.Border = PdfPCell.NO_BORDER;
                cf2_.Colspan = 4;
                cf2_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell nome_ = new PdfPCell(new Phrase("Nome: ", TIMES_ROMAN_BOLD));
                nome_.Border = PdfPCell.NO_BORDER;
                nome_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell nome2_ = new PdfPCell(new Phrase(nome, TIMES_ROMAN));
                nome2_.Border = PdfPCell.NO_BORDER;
                nome2_.Colspan = 4;
                nome2_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell cognome_ = new PdfPCell(new Phrase("Cognome: ", TIMES_ROMAN_BOLD));
                cognome_.Border = PdfPCell.NO_BORDER;
                cognome_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell cognome2_ = new PdfPCell(new Phrase(cognome, TIMES_ROMAN));
                cognome2_.Border = PdfPCell.NO_BORDER;
                cognome2_.Colspan = 4;
                cognome2_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell indirizzo_ = new PdfPCell(new Phrase("Indirizzo: ", TIMES_ROMAN_BOLD));
                indirizzo_.Border = PdfPCell.NO_BORDER;
                indirizzo_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell indirizzo2_ = new PdfPCell(new Phrase(indirizzo, TIMES_ROMAN));
                indirizzo2_.Border = PdfPCell.NO_BORDER;
                indirizzo2_.Colspan = 4;
                indirizzo2_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell civico_ = new PdfPCell(new Phrase("N°: ", TIMES_ROMAN_BOLD));
                civico_.Border = PdfPCell.NO_BORDER;
                civico_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell civico2_ = new PdfPCell(new Phrase(num, TIMES_ROMAN));
                civico2_.Border = PdfPCell.NO_BORDER;
                civico2_.Colspan = 4;
                civico2_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell cap_ = new PdfPCell(new Phrase("Cap: ", TIMES_ROMAN_BOLD));
                cap_.Border = PdfPCell.NO_BORDER;
                cap_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell cap2_ = new PdfPCell(new Phrase(cap, TIMES_ROMAN));
                cap2_.Border = PdfPCell.NO_BORDER;
                cap2_.Colspan = 4;
                cap2_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell comune_ = new PdfPCell(new Phrase("Comune: ", TIMES_ROMAN_BOLD));
                comune_.Border = PdfPCell.NO_BORDER;
                comune_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell comune2_ = new PdfPCell(new Phrase(comune, TIMES_ROMAN));
                comune2_.Border = PdfPCell.NO_BORDER;
                comune2_.Colspan = 4;
                comune2_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell stato_ = new PdfPCell(new Phrase("Stato: ", TIMES_ROMAN_BOLD));
                stato_.Border = PdfPCell.NO_BORDER;
                stato_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell stato2_ = new PdfPCell(new Phrase(nomePaese, TIMES_ROMAN));
                stato2_.Border = PdfPCell.NO_BORDER;
                stato2_.Colspan = 4;
                stato2_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                tableComandante.AddCell(cf_);
                tableComandante.AddCell(cf2_);
                tableComandante.AddCell(nome_);
                tableComandante.AddCell(nome2_);
                tableComandante.AddCell(cognome_);
                tableComandante.AddCell(cognome2_);
                tableComandante.AddCell(indirizzo_);
                tableComandante.AddCell(indirizzo2_);
                tableComandante.AddCell(civico_);
                tableComandante.AddCell(civico2_);
                tableComandante.AddCell(cap_);
                tableComandante.AddCell(cap2_);
                tableComandante.AddCell(comune_);
                tableComandante.AddCell(comune2_);
                tableComandante.AddCell(stato_);
                tableComandante.AddCell(stato2_);



            }
            // The spacer goes into the document at once, while both inner tables are added only at
            // the end. It therefore appears above the whole header, not between the commander and
            // vessel parts.
            aggiungiRigaBianca20(ref pdf);
            if (aggiungiSezione(dsPeschereccio))
            {
                string na = dsPeschereccio.Tables[0].Rows[0]["NA"].ToString();
                // This local ir is read from the query row and hides the class member of the same
                // name inside this block.
                string ir = dsPeschereccio.Tables[0].Rows[0]["IR"].ToString();
                string xr = dsPeschereccio.Tables[0].Rows[0]["XR"].ToString();
                string rc = dsPeschereccio.Tables[0].Rows[0]["RC"].ToString();
                string codiceIccat = dsPeschereccio.Tables[0].Rows[0]["IN"].ToString();
                string numeroImo = dsPeschereccio.Tables[0].Rows[0]["IM"].ToString();

                if (rc.Equals(""))
                    rc = "N.P.";
                if (codiceIccat.Equals(""))
                    codiceIccat = "N.P.";
                if (numeroImo.Equals(""))
                    numeroImo = "N.P.";


                // Vessel lines use a two-column label and a three-column value, again 5 columns
                // per row, which gives the labels more room than in the commander table.
                PdfPCell ir_ = new PdfPCell(new Phrase("Numero di Registro: ", TIMES_ROMAN_BOLD));
                ir_.Border = PdfPCell.NO_BORDER;
                ir_.Colspan = 2;
                ir_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell ir2_ = new PdfPCell(new Phrase(ir , TIMES_ROMAN));
                ir2_.Border = PdfPCell.NO_BORDER;
                ir2_.Colspan = 3;
                ir2_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell na_ = new PdfPCell(new Phrase("Nome Peschereccio: ", TIMES_ROMAN_BOLD));
                na_.Border = PdfPCell.NO_BORDER;
                na_.Colspan = 2;
                na_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell na2_ = new PdfPCell(new Phrase(na, TIMES_ROMAN));
                na2_.Border = PdfPCell.NO_BORDER;
                na2_.Colspan = 3;
                na2_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell xr_ = new PdfPCell(new Phrase("Targa: ", TIMES_ROMAN_BOLD));
                xr_.Border = PdfPCell.NO_BORDER;
                xr_.Colspan = 2;
                xr_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell xr2_ = new PdfPCell(new Phrase(xr , TIMES_ROMAN));
                xr2_.Border = PdfPCell.NO_BORDER;
                xr2_.Colspan = 3;
                xr2_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell rc_ = new PdfPCell(new Phrase("Ircs Radio: ", TIMES_ROMAN_BOLD));
                rc_.Border = PdfPCell.NO_BORDER;
                rc_.Colspan = 2;
                rc_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell rc2_ = new PdfPCell(new Phrase(rc , TIMES_ROMAN));
                rc2_.Border = PdfPCell.NO_BORDER;
                rc2_.Colspan = 3;
                rc2_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                // im_ and im2_ hold the Codice Iccat line; im3_ and im4_ further down hold the
                // Numero Imo line.
                PdfPCell im_ = new PdfPCell(new Phrase("Codice Iccat: ", TIMES_ROMAN_BOLD));
                im_.Border = PdfPCell.NO_BORDER;
                im_.Colspan = 2;
                im_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell im2_ = new PdfPCell(new Phrase(codiceIccat  , TIMES_ROMAN));
                im2_.Border = PdfPCell.NO_BORDER;
                im2_.Colspan = 3;
                im2_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell im3_ = new PdfPCell(new Phrase("Numero Imo: ", TIMES_ROMAN_BOLD));
                im3_.Border = PdfPCell.NO_BORDER;
                im3_.Colspan = 2;
                im3_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                PdfPCell im4_ = new PdfPCell(new Phrase(numeroImo  , TIMES_ROMAN));
                im4_.Border = PdfPCell.NO_BORDER;
                im4_.Colspan = 3;
                im4_.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                // The printed order comes from this adding order, not from the creation order
                // above: the vessel name is printed first, then the register number.
                tablePeschereccio.AddCell(na_);
                tablePeschereccio.AddCell(na2_);
                tablePeschereccio.AddCell(ir_);
                tablePeschereccio.AddCell(ir2_);
                tablePeschereccio.AddCell(xr_);
                tablePeschereccio.AddCell(xr2_);
                tablePeschereccio.AddCell(rc_);
                tablePeschereccio.AddCell(rc2_);
                tablePeschereccio.AddCell(im_);
                tablePeschereccio.AddCell(im2_);
                tablePeschereccio.AddCell(im3_);
                tablePeschereccio.AddCell(im4_);
            }




            // add headerTable to top page
            PdfPTable tableIntestazione = new PdfPTable(2);
           
            // The commander part goes in the left cell and the vessel part in the right; these two
            // cells complete the outer table's only row.
            tableIntestazione.AddCell(headingComandante_Cell);
            tableIntestazione.AddCell(headingPeschereccio_Cell);
          
            pdf.Add(tableIntestazione);
            aggiungiRigaBianca20(ref pdf);
        }

        ///// <summary>
        ///// Una dichiarazione di Partenza
        ///// </summary>
        ///// <param name="pdf"></param>
        ///// <param name="progr"></param>
        private void aggiungiDichiarazionePartenza(ref Document pdf, string progr)
        {
            try
            {
                DataSet dsTesta = estraiPartenza(progr);
                for (int i = 0; i < dsTesta.Tables[0].Rows.Count; i++)
                {
                    string idTrip = dsTesta.Tables[0].Rows[i]["ID_TRIP"].ToString();
                    string dataDich = dsTesta.Tables[0].Rows[i]["DA_TI"].ToString();
                    string porto = dsTesta.Tables[0].Rows[i]["PO"].ToString();
                    // A FLAG_TONNOROSSO value equal to the text 1 adds a second species section,
                    // from aggiungiSpeciePartenzaTonnoRosso, after the ordinary one. Any other
                    // value, empty included, prints only the ordinary section.
                    bool isTonnoRosso = (dsTesta.Tables[0].Rows[0]["FLAG_TONNOROSSO"].ToString().Equals("1") ? true : false);
                    // The PO code is turned into a port name for the heading.
                    string nomePorto = Utility.GetPorto(porto);

                    aggiungiIdTrip(ref pdf, idTrip);
                    aggiungiIntestazioneDichiarazionePorto(ref pdf, "partenza", dataDich, nomePorto);
                    aggiungiRigaBianca10(ref pdf);
                    aggiungiAttrezziPartenza(ref pdf, progr);
                    aggiungiRigaBianca10(ref pdf);
                    if (isTonnoRosso)
                    {
                        aggiungiSpeciePartenza(ref pdf, progr);
                        aggiungiSpeciePartenzaTonnoRosso(ref pdf, progr);
                    }
                    else 
                    {                        
                        aggiungiSpeciePartenza(ref pdf, progr);                  
                    }
                    aggiungiRigaBianca10(ref pdf);


                }
                separaDich(ref pdf);
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a new Exception whose message is the fixed text
                // followed directly by the original message, with no space between them. The
                // original exception is not attached as its inner exception.
                throw new Exception("Dichiarazione di partenza in errore" + e.Message);
            }
        }
        ///// <summary>
        ///// Attrezzi in una Dichiarazione di partenza
        ///// </summary>
        ///// <param name="pdf"></param>
        ///// <param name="progr"></param>
        private void aggiungiAttrezziPartenza(ref Document pdf, string progr)
        {
            DataSet ds = estraiAttrezziPartenza(progr);
            if (aggiungiSezione(ds))
            {
                aggiungiTitoloSottodichiarazione(ref pdf, "attrezzi a bordo");
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string cd = ds.Tables[0].Rows[i]["DENOM"].ToString();
                    string qt = ds.Tables[0].Rows[i]["QG"].ToString();
                    string ml = ds.Tables[0].Rows[i]["TL"].ToString();
                    string mi = ds.Tables[0].Rows[i]["ME"].ToString();
                    string ln = ds.Tables[0].Rows[i]["GE"].ToString();
                    string cb = ds.Tables[0].Rows[i]["trap_line"].ToString();
                    string cbm = ds.Tables[0].Rows[i]["lun_braccio_trap_line"].ToString();
                    string cbn = ds.Tables[0].Rows[i]["num_trap_line"].ToString();
                    string cam = ds.Tables[0].Rows[i]["largh_ami"].ToString();
                    string can = ds.Tables[0].Rows[i]["lungh_ami"].ToString();
                    string cm = ds.Tables[0].Rows[i]["tipo_maglia"].ToString();
                    // The arguments follow aggiungiSezioneAttrezzo's parameter order, not the
                    // order of the reads above: mi, from ME, comes second, before qt, from QG.
                    aggiungiSezioneAttrezzo(ref pdf, cd, mi, qt, ml, ln, cb, cbm, cbn, cam, can, cm );
                }

            }
        }

        /// <summary>
        /// Adds the species-on-board section for a departure: a title, then one entry per row. The
        /// whole section, title included, is skipped when aggiungiSezione rejects the query result.
        /// </summary>
        private void aggiungiSpeciePartenza(ref Document pdf, string progr)
        {
            DataSet ds = estraiSpeciePartenza(progr);
            if (aggiungiSezione(ds))
            {
                aggiungiTitoloSottodichiarazione(ref pdf, "Specie a bordo");
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string na = ds.Tables[0].Rows[i]["NAME"].ToString();
                    // The weight goes through Utility.ConverteDaObjectToStringaDecimal, while
                    // every other column here uses a plain ToString.
                    string pt = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["WT"]);
                    string pp = ds.Tables[0].Rows[i]["GE"].ToString();
                    string du = ds.Tables[0].Rows[i]["DESC_SOTTOTAGLIA"].ToString();
                    string zf = ds.Tables[0].Rows[i]["ZONA_FAO"].ToString();
                    string ag = ds.Tables[0].Rows[i]["AREA_GSA"].ToString();
                    string idtrip = ds.Tables[0].Rows[i]["ID_TRIP"].ToString();
                    // The three empty strings fill three parameter positions with empty text; the
                    // remaining values are passed in the order the helper expects.
                    aggiungiSezioneSpecieNoTonnoRossoSottotaglia(ref pdf, na, pt, pp,"","","",du, zf, ag, idtrip);
                }

            }
        }
    }
}
