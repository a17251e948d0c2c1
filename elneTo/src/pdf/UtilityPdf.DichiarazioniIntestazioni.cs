/*
 * Builds parts of a PDF declaration report with iTextSharp. One group of methods reads DataSets
 * from data-layer classes using record keys, and another group writes tables into a Document
 * passed by reference. Each extractor creates a new data-layer object per call; on failure it
 * throws a new Exception whose text names the failed read, followed by the original message.
 * aggiungiDichiarazioni sends a bracketed tag to the matching declaration writer and shows any
 * exception in a warning box instead of passing it on. The header, separator, spacer and barcode
 * helpers each add one table per call, so the order of calls is the order on the page.
 */
using elneTo.dataLayer;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Data;
using System.IO;
using System.Windows;

namespace elneTo.pdf
{
    partial class UtilityPdf : PdfPageEventHelper // internal non è visibile al di fuori dell'assembly in cui è definito.
    {
        #region METODI DI RECUPERO INFORMAZIONI 
        /// <summary>
        /// Returns whatever the data layer gives for progr without checking it, so an empty DataSet
        /// or one with no rows reaches the caller unchanged; aggiungiSezione can then decide
        /// whether there is anything to print.
        /// </summary>
        DataSet estraiSpecieSbarco(string progr)
        {
            // This empty DataSet is replaced by the data-layer result on success; on failure the
            // method throws, so a caller never receives this initial value.
            DataSet array = new DataSet();

            try
            {
                DL_MV2JLSPE dl = new DL_MV2JLSPE();
                array = dl.selectSpecieSbarco(progr);
            }
            catch (Exception ex)
            {
                // The caller sees one combined message: a description of the failed read, then the
                // Message text of the original exception.
                throw new Exception("Errore durante il recupero delle specie sbarcate  Errore:" + ex.Message);
            }

            return array;
        }
        /// <summary>
        /// All three keys go unchanged to selectSpecie, in the same order they are received.
        /// </summary>
        DataSet estraiPresentazioneSbarco(string progr, string codiSpecie, string progrSn)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2JLSPE_PRO dl = new DL_MV2JLSPE_PRO();
                array = dl.selectSpecie(progr, codiSpecie, progrSn);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero della presentazione per le specie sbarcate  Errore:" + ex.Message);
            }

            return array;
        }
        /// <summary>
        /// estraiRientro, estraiNotificaPreventivaRientro and estraiPartenza all call a query named
        /// selectConditionProgr, but each on its own data-layer class, so the three results are
        /// read independently.
        /// </summary>
        DataSet estraiRientro(string progr)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2J_RTP dl = new DL_MV2J_RTP();
                array = dl.selectConditionProgr(progr);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero del rientro  Errore:" + ex.Message);
            }

            return array;
        }
        DataSet estraiNotificaPreventivaRientro(string progr)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2J_PNO dl = new DL_MV2J_PNO();
                array = dl.selectConditionProgr(progr);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero della notifica preventiva di rientro  Errore:" + ex.Message);
            }

            return array;
        }
        DataSet estraiSpecieNotificaPreventivaRientro(string progr)
        {
            DataSet array = new DataSet();
            try
            {
                DL_MV2JPSPE dl = new DL_MV2JPSPE();
                array = dl.selectSpecieNotifica(progr);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero delle specie per la notifica preventiva di rientro  Errore:" + ex.Message);
            }

            return array;
        }
        /// <summary>
        /// Uses DL_MV2J_FAR, the same class that isAttrezzoGesGer and isAttrezzoGil query, but
        /// through its select method, and with the usual wrapping of errors.
        /// </summary>
        DataSet estraiPesca(string progr)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2J_FAR dl = new DL_MV2J_FAR();
                array = dl.select(progr);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero dell'Operazione di Pesca  Errore:" + ex.Message);
            }

            return array;
        }
        DataSet estraiListaNaviPartnerPescata(string progr)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2JFPFP dl = new DL_MV2JFPFP();
                array = dl.selectListaNaviPartner(progr);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero della lista delle navi partner impiegate nell'Operazione di Pesca  Errore:" + ex.Message);
            }

            return array;
        }
        /// <summary>
        /// estraiListaPescatoNoTR, estraiListaSensibili and estraiListaPescatoNoTRGroup share
        /// DL_MV2JFSPE and differ only in the query they call and the keys they pass.
        /// </summary>
        DataSet estraiListaPescatoNoTR(string progr)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2JFSPE dl = new DL_MV2JFSPE();
                array = dl.selectSpeciePesca(progr);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero della lista del pescato  Errore:" + ex.Message);
            }

            return array;
        }

        DataSet estraiListaSensibili(string progr)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2JFSPE dl = new DL_MV2JFSPE();
                array = dl.selectSpecieSensibili(progr);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero della lista delle specie sensibili  Errore:" + ex.Message);
            }

            return array;
        }
        /// <summary>
        /// gsa and fao are forwarded as given together with progr; how they shape the result is
        /// decided inside selectSpeciePescaGroup, not here.
        /// </summary>
        DataSet estraiListaPescatoNoTRGroup(string progr, string gsa, string fao)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2JFSPE dl = new DL_MV2JFSPE();
                array = dl.selectSpeciePescaGroup(progr, gsa, fao);
            }
            catch (Exception ex)
            {
                // Uses the same error text as estraiListaPescatoNoTR, so the message alone does
                // not tell which of the two reads failed.
                throw new Exception("Errore durante il recupero della lista del pescato  Errore:" + ex.Message);
            }

            return array;
        }
        DataSet estraiAttrezzoPescata(string progr)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2JFGEA dl = new DL_MV2JFGEA();
                array = dl.infoAttrezzoPescata(progr);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero dell' attrezzo utilizzato durante l'Operazione di Pesca.  Errore:" + ex.Message);
            }

            return array;
        }
        /// <summary>
        /// Takes ir first and progr second, like estraiRecupero; both are strings, so a swapped
        /// call still compiles and silently queries with the keys reversed.
        /// </summary>
        DataSet estraiCalata(string ir, string progr)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2JFGEA_GES dl = new DL_MV2JFGEA_GES();
                array = dl.select(ir, progr);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero della calata dell'attrezzo.  Errore:" + ex.Message);
            }

            return array;
        }
        /// <summary>
        /// Mirrors estraiCalata on DL_MV2JFGEA_GER, with the same (ir, progr) argument order.
        /// </summary>
        DataSet estraiRecupero(string ir, string progr)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2JFGEA_GER dl = new DL_MV2JFGEA_GER();
                array = dl.select(ir, progr);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero del recupero dell'attrezzo.  Errore:" + ex.Message);
            }

            return array;
        }
        /// <summary>
        /// Keyed by cont_ger alone rather than by progr, unlike most extractors in this group.
        /// </summary>
        DataSet estraiGil(string cont_ger)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2JFGEA_GIL dl = new DL_MV2JFGEA_GIL();
                array = dl.selectInfoGil(cont_ger);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero di gil.  Errore:" + ex.Message);
            }

            return array;
        }
        /// <summary>
        /// Unlike the extractors, this has no try/catch, so a data-layer exception reaches the
        /// caller with its original type and message. A new DL_MV2J_FAR is created for each check.
        /// </summary>
        bool isAttrezzoGesGer(string progr)
        {
            DL_MV2J_FAR dl = new DL_MV2J_FAR();
            return dl.isPescataConAttrezzoGesGer(progr);
        }
        bool isAttrezzoGil(string progr)
        {
            DL_MV2J_FAR dl = new DL_MV2J_FAR();
            return dl.isPescataConOggettoGil(progr);
        }
        /// <summary>
        /// Reads with progr only through DL_MV2JFGLS.select, whereas the calata and recupero reads
        /// also need ir.
        /// </summary>
        DataSet estraiAttrezzoPerduto(string progr)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2JFGLS dl = new DL_MV2JFGLS();
                array = dl.select(progr);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero dell'attrezzo perso durante l'Operazione di Pesca.  Errore:" + ex.Message);
            }

            return array;
        }
        /// <summary>
        /// estraiCvt and estraiCvo take (ir, progr), while their per-species companions
        /// estraiCvtSpe and estraiCvoSpe take (progr, cont_...), so the argument order differs
        /// between the pairs.
        /// </summary>
        DataSet estraiCvt(string ir, string progr)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2JFCVT dl = new DL_MV2JFCVT();
                array = dl.selectByProgr(ir, progr);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero della barca catturante il Tonno Rosso.  Errore:" + ex.Message);
            }

            return array;
        }
        DataSet estraiCvtSpe(string progr, string cont_cvt)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2JFCVT_SPE dl = new DL_MV2JFCVT_SPE();
                array = dl.select(progr, cont_cvt);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero della barca catturante il Tonno Rosso.  Errore:" + ex.Message);
            }

            return array;
        }
        DataSet estraiCvo(string ir, string progr)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2JFCVO dl = new DL_MV2JFCVO();
                array = dl.selectByProgr(ir, progr);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero della barca partecipante.  Errore:" + ex.Message);
            }

            return array;
        }
        DataSet estraiCvoSpe(string progr, string cont_cvo)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2JFCVO_SPE dl = new DL_MV2JFCVO_SPE();
                array = dl.select(progr, cont_cvo);
            }
            catch (Exception ex)
            {
                // The same message text is raised by estraiCvt and estraiCvtSpe, so it does not by
                // itself identify which of the three reads failed.
                throw new Exception("Errore durante il recupero della barca catturante il Tonno Rosso.  Errore:" + ex.Message);
            }

            return array;
        }
        DataSet estraiJci(string progr)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2JFJCI_SPE dl = new DL_MV2JFJCI_SPE();
                array = dl.select(progr);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero del riepilogo del Tonno Rosso pescato.  Errore:" + ex.Message);
            }

            return array;
        }
        /// <summary>
        /// estraiPartenza, estraiAttrezziPartenza and estraiSpeciePartenza each read with progr
        /// alone, through three separate data-layer classes.
        /// </summary>
        DataSet estraiPartenza(string progr)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2J_DEP dl = new DL_MV2J_DEP();
                array = dl.selectConditionProgr(progr);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero della partenza  Errore:" + ex.Message);
            }

            return array;
        }
        DataSet estraiAttrezziPartenza(string progr)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2JDGEA dl = new DL_MV2JDGEA();
                array = dl.selectAttrezziPartenza(progr);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero degli attrezzi partenza  Errore:" + ex.Message);
            }

            return array;
        }
        DataSet estraiSpeciePartenza(string progr)
        {
            DataSet array = new DataSet();

            try
            {
                DL_MV2JDSPE dl = new DL_MV2JDSPE();
                array = dl.selectSpeciePartenza(progr);
            }
            catch (Exception ex)
            {
                throw new Exception("Errore durante il recupero delle specie partenza  Errore:" + ex.Message);
            }

            return array;
        }
        #endregion METODI DI RECUPERO INFORMAZIONI 


        #region METODI DI SUPPORTO 

        /// <summary>
        /// Returns true only when the DataSet has at least one table and its first table has one or
        /// more rows; tables after the first are ignored, and a null argument throws
        /// NullReferenceException. For example, an empty first table followed by a filled second
        /// table gives false.
        /// </summary>
        public Boolean aggiungiSezione(DataSet sezione)
        {
            // Checking Tables.Count first avoids the IndexOutOfRangeException that Tables[0] would
            // throw on a DataSet with no tables.
            if (sezione.Tables.Count != 0)
            {
                if (sezione.Tables[0].Rows.Count != 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Draws a horizontal rule: one empty cell spanning all six columns with only a 1-point top
        /// border, so the line runs across the table's 90% width.
        /// </summary>
        public void separaDich(ref Document pdf)
        {
            PdfPTable table = new PdfPTable(6);
            table.WidthPercentage = 90;

            PdfPCell cell;
            Chunk chunk = new Chunk("", TIMES_ROMAN);

            chunk = new Chunk("", TIMES_ROMAN);
            cell = new PdfPCell(new Phrase(chunk));
            cell.BorderWidth = 0;
            cell.HorizontalAlignment = 0;
            cell.BorderWidthTop = 1;
            cell.BorderWidthLeft = 0;
            cell.BorderWidthBottom = 0;
            cell.BorderWidthRight = 0;
            cell.MinimumHeight = 0;
            // A span of 6 fills the whole row; iTextSharp does not render an incomplete row, so a
            // smaller span would leave the rule out.
            cell.Colspan = 6;
            table.AddCell(cell);

            pdf.Add(table);
        }
        /// <summary>
        /// Adds one row with the barcode image over two of the four columns, an empty cell, and the
        /// QR image. The spans 2 + 1 + 1 fill the four columns exactly, so the row is rendered.
        /// </summary>
        public void aggiungiCodiciABarre(ref Document pdf)
        {
            string pathTableBarre = App.GB.pathPDF;
            PdfPTable table_bar_qr_uuid = new PdfPTable(4);

            PdfPCell cell_bar;
            PdfPCell cell_uuid;
            PdfPCell cell_qr;

            // inserimento codice a barre nella tabella
            Image image;
            // The path joins the label folder, the bar_ prefix, the shared field specie and the
            // global ir; with specie "ABC" and ir "7", the file sought is bar_ABC_7.png inside
            // pathEtichette.
            string img = App.GB.pathEtichette + "bar_" + specie + "_" + App.GB.ir + ".png";
            // A missing file is not an error: the else branch adds an empty cell with the same
            // span and minimum height, so the row keeps its layout.
            if (System.IO.File.Exists(img))
            {
                image = Image.GetInstance(img);
                cell_bar = new PdfPCell(image);
                cell_bar.BorderWidth = 0;
                cell_bar.HorizontalAlignment = 0;
                cell_bar.BorderWidthTop = 0;
                cell_bar.BorderWidthLeft = 0;
                cell_bar.BorderWidthBottom = 0;
                cell_bar.BorderWidthRight = 0;
                // All three cells use LAST_CELL_HEIGHT as their minimum, so the row is at least
                // that tall whether or not the images exist.
                cell_bar.MinimumHeight = LAST_CELL_HEIGHT;
                cell_bar.Colspan = 2;
            }
            else
            {
                cell_bar = new PdfPCell();
                cell_bar.BorderWidth = 0;
                cell_bar.HorizontalAlignment = 0;
                cell_bar.BorderWidthTop = 0;
                cell_bar.BorderWidthLeft = 0;
                cell_bar.BorderWidthBottom = 0;
                cell_bar.BorderWidthRight = 0;
                cell_bar.MinimumHeight = LAST_CELL_HEIGHT;
                cell_bar.Colspan = 2;
            }

            // The middle cell holds only an empty chunk, leaving a one-column gap between the
            // barcode and the QR image.
            Chunk chunk = new Chunk("", TIMES_ROMAN);
            cell_uuid = new PdfPCell(new Phrase(chunk));
            cell_uuid.BorderWidth = 0;
            cell_uuid.HorizontalAlignment = 0;
            cell_uuid.Colspan = 1;
            cell_uuid.BorderWidthTop = 0;
            cell_uuid.BorderWidthLeft = 0;
            cell_uuid.BorderWidthBottom = 0;
            cell_uuid.BorderWidthRight = 0;
            cell_uuid.MinimumHeight = LAST_CELL_HEIGHT;

            // Built the same way as the barcode path but with the qr_ prefix, so both images
            // depend on the same specie and ir values.
            string img_qr = App.GB.pathEtichette + "qr_" + specie + "_" + App.GB.ir + ".png";
            if (System.IO.File.Exists(img_qr))
            {
                image = Image.GetInstance(img_qr);
                cell_qr = new PdfPCell(image);
                cell_qr.BorderWidth = 0;
                // Alignment 1 centres the QR image in its column, while the barcode cell uses 0
                // for left alignment.
                cell_qr.HorizontalAlignment = 1;
                cell_qr.BorderWidthTop = 0;
                cell_qr.BorderWidthLeft = 0;
                cell_qr.BorderWidthBottom = 0;
                cell_qr.BorderWidthRight = 0;
                cell_qr.MinimumHeight = LAST_CELL_HEIGHT;
                cell_qr.Colspan = 1;
            }
            else
            {
                cell_qr = new PdfPCell();
                cell_qr.BorderWidth = 0;
                cell_qr.HorizontalAlignment = 1;
                cell_qr.BorderWidthTop = 0;
                cell_qr.BorderWidthLeft = 0;
                cell_qr.BorderWidthBottom = 0;
                cell_qr.BorderWidthRight = 0;
                cell_qr.MinimumHeight = LAST_CELL_HEIGHT;
                cell_qr.Colspan = 1;
            }

            // Cells fill the row left to right in this order, so reordering these calls moves the
            // images between columns.
            table_bar_qr_uuid.AddCell(cell_bar);
            table_bar_qr_uuid.AddCell(cell_uuid);
            table_bar_qr_uuid.AddCell(cell_qr);
            pdf.Add(table_bar_qr_uuid);
        }
        /// <summary>
        /// Adds a 20-point vertical gap by placing one borderless cell of fixed height in a
        /// single-column table; FixedHeight keeps the gap exactly that size whatever the cell
        /// holds.
        /// </summary>
        void aggiungiRigaBianca20(ref Document pdf)
        {
            PdfPCell cell = new PdfPCell();
            cell.Border = 0;
            cell.FixedHeight = 20;

            PdfPTable table = new PdfPTable(1);
            table.AddCell(cell);

            pdf.Add(table);
        }

        /// <summary>
        /// Same as aggiungiRigaBianca20, with a 10-point gap.
        /// </summary>
        void aggiungiRigaBianca10(ref Document pdf)
        {
            PdfPCell cell = new PdfPCell();
            cell.Border = 0;
            cell.FixedHeight = 10;

            PdfPTable table = new PdfPTable(1);
            table.AddCell(cell);

            pdf.Add(table);
        }

        /// <summary>
        /// Same as aggiungiRigaBianca20, with a 30-point gap.
        /// </summary>
        void aggiungiRigaBianca30(ref Document pdf)
        {
            PdfPCell cell = new PdfPCell();
            cell.Border = 0;
            cell.FixedHeight = 30;

            PdfPTable table = new PdfPTable(1);
            table.AddCell(cell);

            pdf.Add(table);
        }

        /// <summary>
        /// Every tag is checked with its own if rather than else-if, and each tag matches one
        /// branch. Matching is exact and case-sensitive, and the square brackets are part of each
        /// tag. An unknown tag adds nothing to the document.
        /// </summary>
        public void aggiungiDichiarazioni(ref Document pdf, string progr, string dichiarazione)
        {
            // The try covers every branch, so an exception from any declaration writer ends up in
            // the catch. A null dichiarazione also ends up there, as a NullReferenceException from
            // Equals. Anything a writer added before failing stays in the document.
            try
            {
                if (dichiarazione.Equals("[MV2J_DEP]"))
                {
                    aggiungiDichiarazionePartenza(ref pdf, progr);
                }
                if (dichiarazione.Equals("[MV2J_FAR]"))
                {
                    aggiungiDichiarazionePescata(ref pdf, progr);
                }
                if (dichiarazione.Equals("[MV2J_RTP]"))
                {
                    aggiungiDichiarazioneRientro(ref pdf, progr);
                }
                if (dichiarazione.Equals("[MV2J_PNO]"))
                {
                    aggiungiDichiarazioneNotificaPreventivaRientro(ref pdf, progr);
                }
                if (dichiarazione.Equals("[MV2J_LAN]"))
                {
                    aggiungiDichiarazioneSbarco(ref pdf, progr);
                }
                if (dichiarazione.Equals("[MV2J_PNT]"))
                {
                    aggiungiDichiarazioneNotificaPreventivaTrasferimento(ref pdf, progr);
                }
                if (dichiarazione.Equals("[MV2J_RLC]"))
                {
                    aggiungiDichiarazioneTrasferimento(ref pdf, progr);
                }
                if (dichiarazione.Equals("[MV2J_TRA]"))
                {
                    aggiungiDichiarazioneTrasbordo(ref pdf, progr);
                }
                if (dichiarazione.Equals("[MV2J_DIS]"))
                {
                    aggiungiDichiarazioneRigetto(ref pdf, progr);
                }

                // These two writers receive an empty string as their second argument instead of
                // progr; only the in-out writer also gets progr, as its third argument.
                if (dichiarazione.Equals("[MV2J_ZONE_DI_SFORZO_TRACCIATURA]"))
                {
                    aggiungiDichiarazioneZonaDiSforzo(ref pdf, "");
                }
                if (dichiarazione.Equals("[MV2J_IN_OUT]"))
                {
                    aggiungiDichiarazioneInOut(ref pdf, "", progr);
                }
            }
            catch (Exception ex)
            {
                // The error is shown to the user and not rethrown, so the caller carries on with
                // the next step of building the document.
                MessageBoxEx.Show("dichiarazione in errore" + dichiarazione + " Errore:" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }
        }

        #endregion METODI DI SUPPORTO



        #region METODI DI SUPPORTO DICHIARAZIONi COMUNi

        /// <summary>
        /// Writes a one-row header of seven borderless, left-aligned cells: the title, then label
        /// and value pairs for date-time, latitude and longitude. The title is upper-cased and
        /// given a trailing period, so "partenza" prints as "PARTENZA."; a null title throws.
        /// </summary>
        public void aggiungiIntestazioneDichiarazioneCoordinate(ref Document pdf, string title, string daTi, string lt, string  lg)
        {
            PdfPCell cell_title = new PdfPCell(new Phrase(title.ToUpper() + ".", TIMES_ROMAN_BOLD_12));
            cell_title.Border = 0;
            cell_title.HorizontalAlignment = 0;

            PdfPCell cell_label_daTi = new PdfPCell(new Phrase("DATA E ORA: ", TIMES_ROMAN_BOLD_12));
            cell_label_daTi.Border = 0;
            cell_label_daTi.HorizontalAlignment = 0;
            PdfPCell cell_daTi = new PdfPCell(new Phrase(daTi, TIMES_ROMAN));
            cell_daTi.Border = 0;
            cell_daTi.HorizontalAlignment = 0;

            PdfPCell cell_label_lt = new PdfPCell(new Phrase("Latitudine: ", TIMES_ROMAN_BOLD_12));
            cell_label_lt.Border = 0;
            cell_label_lt.HorizontalAlignment = 0;
            PdfPCell cell_lt = new PdfPCell(new Phrase(lt, TIMES_ROMAN));
            cell_lt.Border = 0;
            cell_lt.HorizontalAlignment = 0;

            PdfPCell cell_label_lg = new PdfPCell(new Phrase("Longitudine: ", TIMES_ROMAN_BOLD_12));
            cell_label_lg.Border = 0;
            cell_label_lg.HorizontalAlignment = 0;
            PdfPCell cell_lg = new PdfPCell(new Phrase(lg, TIMES_ROMAN));
            cell_lg.Border = 0;
            cell_lg.HorizontalAlignment = 0;

            PdfPTable table = new PdfPTable(7);
            // The seven widths add up to 107 and act as proportions inside the 90% table width, so
            // the title column gets 18/107, about 17%, the date label 14/107, about 13%, and every
            // other column 15/107, about 14%.
            float[] widths = new float[] { 18f, 14f, 15f, 15f, 15f, 15f, 15f };
            table.SetTotalWidth(widths);
            table.WidthPercentage = 90;

            table.AddCell(cell_title);
            table.AddCell(cell_label_daTi);
            table.AddCell(cell_daTi);
            table.AddCell(cell_label_lt);
            table.AddCell(cell_lt);
            table.AddCell(cell_label_lg);
            table.AddCell(cell_lg);

            pdf.Add(table);
        }

        /// <summary>
        /// Adds a two-column row with a bold label and the trip identifier; no widths are set, so
        /// each column takes half of the table's 90% width.
        /// </summary>
        public void aggiungiIdTrip(ref Document pdf, string idTrip)
        {
            PdfPCell id_trip = new PdfPCell(new Phrase("Identificativo unico del viaggio: ", TIMES_ROMAN_BOLD_12));
            id_trip.Border = 0;
            id_trip.HorizontalAlignment = 0;

            PdfPCell id_trip_data = new PdfPCell(new Phrase(idTrip, TIMES_ROMAN));
            id_trip_data.Border = 0;
            id_trip_data.HorizontalAlignment = 0;

            PdfPTable table = new PdfPTable(2);
            table.WidthPercentage = 90;

            table.AddCell(id_trip);
            table.AddCell(id_trip_data);

            pdf.Add(table);
        }

        /// <summary>
        /// Port version of the coordinate header: five borderless cells holding the upper-cased
        /// title with its period, the date-time pair and the port pair. No widths are set, so each
        /// column gets a fifth of the 90% width.
        /// </summary>
        public void aggiungiIntestazioneDichiarazionePorto(ref Document pdf, string title, string daTi, string nomePorto)
        {
            PdfPCell cell_title = new PdfPCell(new Phrase(title.ToUpper() + ".", TIMES_ROMAN_BOLD_12));
            cell_title.Border = 0;
            cell_title.HorizontalAlignment = 0;

            PdfPCell cell_label_daTi = new PdfPCell(new Phrase("DATA E ORA: ", TIMES_ROMAN_BOLD_12));
            cell_label_daTi.Border = 0;
            cell_label_daTi.HorizontalAlignment = 0;
            PdfPCell cell_daTi = new PdfPCell(new Phrase(daTi, TIMES_ROMAN));
            cell_daTi.Border = 0;
            cell_daTi.HorizontalAlignment = 0;

            PdfPCell cell_label_porto = new PdfPCell(new Phrase("PORTO : ", TIMES_ROMAN_BOLD_12));
            cell_label_porto.Border = 0;
            cell_label_porto.HorizontalAlignment = 0;
            PdfPCell cell_porto = new PdfPCell(new Phrase(nomePorto, TIMES_ROMAN));
            cell_porto.Border = 0;
            cell_porto.HorizontalAlignment = 0;

            PdfPTable table = new PdfPTable(5);
            table.WidthPercentage = 90;

            table.AddCell(cell_title);
            table.AddCell(cell_label_daTi);
            table.AddCell(cell_daTi);
            table.AddCell(cell_label_porto);
            table.AddCell(cell_porto);

            pdf.Add(table);
        }

        #endregion  METODI DI SUPPORTO DICHIARAZIONi COMUNi

    }

}
