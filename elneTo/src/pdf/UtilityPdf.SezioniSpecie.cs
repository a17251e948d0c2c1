/*
 * Appends sections of a fishing-operation PDF using iTextSharp: an operation or sea-position
 * header, uppercase titles at three indent widths, and per-species blocks showing weight, gear,
 * undersize label, specimen counts and zones. Every method builds PdfPCell objects, places them
 * into PdfPTable grids and adds those tables straight to the Document it is given, so the order of
 * calls is the order of sections on the page. Nothing is returned. The methods share the class
 * fonts TIMES_ROMAN, TIMES_ROMAN_BOLD and TIMES_ROMAN_BOLD_12, and the species-block method also
 * reads the instance flag usaTrapLine.
 */
using elneTo.dataLayer;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.IO.Compression;
using Zen.Barcode;

namespace elneTo.pdf
{
    partial class UtilityPdf : PdfPageEventHelper
    {
        /// <summary>
        /// Writes the header of one catch event as three stacked tables: a one-cell heading, a
        /// label/value row, and a zone row. It ends with aggiungiRigaBianca10 in both branches.
        /// When attrezzo is true, the heading is "OPERAZIONE DI PESCA" and the row also shows
        /// lrPescata, flagPartner and flagIspezione. When it is false, the heading is "POSIZIONE IN
        /// MARE", and those three arguments are not printed.
        /// </summary>
        private void aggiungiIntestazioneDichiarazionePesca(ref Document pdf, string daTiPescata, string lt, string lg, string lrPescata, string flagPartner, string flagIspezione, string areaGsa, string areaGFCM, string codiceFao, Boolean attrezzo) {
           
            // The cell variable names are offset from their content and should not be read
            // literally. For example, valoreDataPesca holds the "LATITUDINE:" label and cellGrdLat
            // holds the latitude value, so check the Phrase text before moving a cell.
            PdfPCell cellPesca, cellPescaDatiPesca, cellDataPesca, valoreDataPesca, cellGrdLat, valoreLatitudine, cellGrdLong, valoreLongitudine, cellGrdUP, valoreGrdUP, cellGrdPartner, valoreFlagPartner, cellIspezione, valoreIspezione, cellGrdZonFao, valoreGrdZonaFao, valoreGrdZonaFao_zfao, cellGsa, cellGFCM_gfcm, cellPosizione, cellPosizioneDatiPesca, cellDataPosizione;

            // Both branches build the same zone row (FAO, GSA, RETTANGOLO STATISTICO). They differ
            // only in the heading text and in how wide the first data row is.
            if (attrezzo)
            {
                cellPesca = new PdfPCell(new Phrase("OPERAZIONE DI PESCA. ", TIMES_ROMAN_BOLD_12)); cellPesca.Border = 0; cellPesca.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellPescaDatiPesca = new PdfPCell(new Phrase("DATA E ORA: ", TIMES_ROMAN_BOLD_12)); cellPescaDatiPesca.Border = 0; cellPescaDatiPesca.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellDataPesca = new PdfPCell(new Phrase(daTiPescata, TIMES_ROMAN)); cellDataPesca.Border = 0; cellDataPesca.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                valoreDataPesca = new PdfPCell(new Phrase("LATITUDINE: ", TIMES_ROMAN_BOLD_12)); valoreDataPesca.Border = 0; valoreDataPesca.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellGrdLat = new PdfPCell(new Phrase(lt, TIMES_ROMAN)); cellGrdLat.Border = 0; cellGrdLat.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                valoreLatitudine = new PdfPCell(new Phrase("LONGITUDINE: ", TIMES_ROMAN_BOLD_12)); valoreLatitudine.Border = 0; valoreLatitudine.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellGrdLong = new PdfPCell(new Phrase(lg, TIMES_ROMAN)); cellGrdLong.Border = 0; cellGrdLong.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                valoreLongitudine = new PdfPCell(new Phrase("ULTIMA PESCATA: ", TIMES_ROMAN_BOLD_12)); valoreLongitudine.Border = 0; valoreLongitudine.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                // This value cell and the two flag value cells below keep the default border and
                // are centred. They show as small boxed cells, unlike the borderless label and
                // text cells around them.
                cellGrdUP = new PdfPCell(new Phrase(lrPescata, TIMES_ROMAN)); cellGrdUP.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                valoreGrdUP = new PdfPCell(new Phrase("NAVI PARTNER: ", TIMES_ROMAN_BOLD_12)); valoreGrdUP.Border = 0; valoreGrdUP.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellGrdPartner = new PdfPCell(new Phrase(flagPartner, TIMES_ROMAN)); cellGrdPartner.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                valoreFlagPartner = new PdfPCell(new Phrase("ISPEZIONE: ", TIMES_ROMAN_BOLD_12)); valoreFlagPartner.Border = 0; valoreFlagPartner.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellIspezione = new PdfPCell(new Phrase(flagIspezione, TIMES_ROMAN)); cellIspezione.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                valoreIspezione = new PdfPCell(new Phrase("ZONA FAO: ", TIMES_ROMAN_BOLD_12)); valoreIspezione.Border = 0; valoreIspezione.HorizontalAlignment = PdfPCell.ALIGN_LEFT; valoreIspezione.VerticalAlignment = PdfPCell.ALIGN_BOTTOM;
                cellGrdZonFao = new PdfPCell(new Phrase(codiceFao, TIMES_ROMAN)); cellGrdZonFao.Border = 0; cellGrdZonFao.HorizontalAlignment = PdfPCell.ALIGN_LEFT; cellGrdZonFao.VerticalAlignment = PdfPCell.ALIGN_BOTTOM;
                valoreGrdZonaFao = new PdfPCell(new Phrase("GSA: ", TIMES_ROMAN_BOLD_12)); valoreGrdZonaFao.Border = 0; valoreGrdZonaFao.HorizontalAlignment = PdfPCell.ALIGN_LEFT; valoreGrdZonaFao.VerticalAlignment = PdfPCell.ALIGN_BOTTOM;
                valoreGrdZonaFao_zfao = new PdfPCell(new Phrase(areaGsa, TIMES_ROMAN)); valoreGrdZonaFao_zfao.Border = 0; valoreGrdZonaFao_zfao.HorizontalAlignment = PdfPCell.ALIGN_LEFT; valoreGrdZonaFao_zfao.VerticalAlignment = PdfPCell.ALIGN_BOTTOM;
                cellGsa = new PdfPCell(new Phrase("RETTANGOLO STATISTICO: ", TIMES_ROMAN_BOLD_12)); cellGsa.Border = 0; cellGsa.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellGFCM_gfcm = new PdfPCell(new Phrase(areaGFCM, TIMES_ROMAN)); cellGFCM_gfcm.Border = 0; cellGFCM_gfcm.HorizontalAlignment = PdfPCell.ALIGN_LEFT; cellGFCM_gfcm.VerticalAlignment = PdfPCell.ALIGN_BOTTOM;

                // The 12-column table receives exactly 12 cells, so it renders as a single row. A
                // PdfPTable only draws complete rows, so adding or removing one cell here without
                // changing the column count would drop the whole row.
                PdfPTable tableCellPesca = new PdfPTable(12), tableCellDatiPesca = new PdfPTable(1), tableCellDati2 = new PdfPTable(6);
                // Column widths act as proportions of the 90% table width, because the table width
                // is not locked. The widths sum to 94, so each 2f column holding a flag value gets
                // 2/94, about 2% of the available width. The zone table's widths sum to 65, spread
                // over 70% of the width.
                float[] columnWidthsDatiCellPesca = new float[] { 15f }, columnWidths = new float[] { 9f, 9f, 11f, 8f, 13f, 7f, 10f, 2f, 10f, 2f, 11f, 2f }, columnWidths1 = new float[] { 9f, 9f, 10f, 9f, 21f, 7f };
                tableCellDatiPesca.SetTotalWidth(columnWidthsDatiCellPesca); tableCellDatiPesca.WidthPercentage = 90f;
                tableCellPesca.SetTotalWidth(columnWidths); tableCellPesca.WidthPercentage = 90f;
                tableCellDati2.SetTotalWidth(columnWidths1); tableCellDati2.WidthPercentage = 70f;

                // The cells alternate label, value, label, value. Partner and inspection flags
                // land in the narrow 2f columns at positions 10 and 12.
                tableCellDatiPesca.AddCell(cellPesca);
                tableCellPesca.AddCell(cellPescaDatiPesca);
                tableCellPesca.AddCell(cellDataPesca);
                tableCellPesca.AddCell(valoreDataPesca);
                tableCellPesca.AddCell(cellGrdLat);
                tableCellPesca.AddCell(valoreLatitudine);
                tableCellPesca.AddCell(cellGrdLong);
                tableCellPesca.AddCell(valoreLongitudine);
                tableCellPesca.AddCell(cellGrdUP);
                tableCellPesca.AddCell(valoreGrdUP);
                tableCellPesca.AddCell(cellGrdPartner);
                tableCellPesca.AddCell(valoreFlagPartner);
                tableCellPesca.AddCell(cellIspezione);
                // The zone row pairs each label with the argument after it. Note that areaGFCM is
                // printed under the "RETTANGOLO STATISTICO" label, not under a GFCM label.
                tableCellDati2.AddCell(valoreIspezione);
                tableCellDati2.AddCell(cellGrdZonFao);
                tableCellDati2.AddCell(valoreGrdZonaFao);
                tableCellDati2.AddCell(valoreGrdZonaFao_zfao);
                tableCellDati2.AddCell(cellGsa);
                tableCellDati2.AddCell(cellGFCM_gfcm);
                // The tables are appended in this order: heading, data row, then zones. Swapping
                // these calls changes their vertical order in the document.
                pdf.Add(tableCellDatiPesca);
                pdf.Add(tableCellPesca);
                pdf.Add(tableCellDati2);
                aggiungiRigaBianca10(ref pdf);
            } else
            {
                cellPosizione = new PdfPCell(new Phrase("POSIZIONE IN MARE. ", TIMES_ROMAN_BOLD_12)); cellPosizione.Border = 0; cellPosizione.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellPosizioneDatiPesca = new PdfPCell(new Phrase("DATA E ORA: ", TIMES_ROMAN_BOLD_12)); cellPosizioneDatiPesca.Border = 0; cellPosizioneDatiPesca.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellDataPosizione = new PdfPCell(new Phrase(daTiPescata, TIMES_ROMAN)); cellDataPosizione.Border = 0; cellDataPosizione.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                valoreDataPesca = new PdfPCell(new Phrase("LATITUDINE: ", TIMES_ROMAN_BOLD_12)); valoreDataPesca.Border = 0; valoreDataPesca.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellGrdLat = new PdfPCell(new Phrase(lt, TIMES_ROMAN)); cellGrdLat.Border = 0; cellGrdLat.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                valoreLatitudine = new PdfPCell(new Phrase("LONGITUDINE: ", TIMES_ROMAN_BOLD_12)); valoreLatitudine.Border = 0; valoreLatitudine.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellGrdLong = new PdfPCell(new Phrase(lg, TIMES_ROMAN)); cellGrdLong.Border = 0; cellGrdLong.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                valoreIspezione = new PdfPCell(new Phrase("ZONA FAO: ", TIMES_ROMAN_BOLD_12)); valoreIspezione.Border = 0; valoreIspezione.HorizontalAlignment = PdfPCell.ALIGN_LEFT; valoreIspezione.VerticalAlignment = PdfPCell.ALIGN_BOTTOM;
                cellGrdZonFao = new PdfPCell(new Phrase(codiceFao, TIMES_ROMAN)); cellGrdZonFao.Border = 0; cellGrdZonFao.HorizontalAlignment = PdfPCell.ALIGN_LEFT; cellGrdZonFao.VerticalAlignment = PdfPCell.ALIGN_BOTTOM;
                valoreGrdZonaFao = new PdfPCell(new Phrase("GSA: ", TIMES_ROMAN_BOLD_12)); valoreGrdZonaFao.Border = 0; valoreGrdZonaFao.HorizontalAlignment = PdfPCell.ALIGN_LEFT; valoreGrdZonaFao.VerticalAlignment = PdfPCell.ALIGN_BOTTOM;
                valoreGrdZonaFao_zfao = new PdfPCell(new Phrase(areaGsa, TIMES_ROMAN)); valoreGrdZonaFao_zfao.Border = 0; valoreGrdZonaFao_zfao.HorizontalAlignment = PdfPCell.ALIGN_LEFT; valoreGrdZonaFao_zfao.VerticalAlignment = PdfPCell.ALIGN_BOTTOM;
                cellGsa = new PdfPCell(new Phrase("RETTANGOLO STATISTICO: ", TIMES_ROMAN_BOLD_12)); cellGsa.Border = 0; cellGsa.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellGFCM_gfcm = new PdfPCell(new Phrase(areaGFCM, TIMES_ROMAN)); cellGFCM_gfcm.Border = 0; cellGFCM_gfcm.HorizontalAlignment = PdfPCell.ALIGN_LEFT; cellGFCM_gfcm.VerticalAlignment = PdfPCell.ALIGN_BOTTOM;

                // In the position variant, the data table has 6 columns and receives 6 cells
                // (date, latitude, longitude, each as a label/value pair), so it still fills
                // exactly one row. Its widths sum to 47 at 90% width.
                PdfPTable tableCellPesca = new PdfPTable(6), tableCellPosizioneDatiPesca = new PdfPTable(1), tableCellDati2 = new PdfPTable(6);
                float[] columnWidthsDatiCellPesca = new float[] { 15f }, columnWidths = new float[] { 9f, 9f, 6f, 7f, 9f, 7f }, columnWidths1 = new float[] { 9f, 9f, 10f, 9f, 21f, 7f };
                tableCellPosizioneDatiPesca.SetTotalWidth(columnWidthsDatiCellPesca); tableCellPosizioneDatiPesca.WidthPercentage = 90f;
                tableCellPesca.SetTotalWidth(columnWidths); tableCellPesca.WidthPercentage = 90f;
                tableCellDati2.SetTotalWidth(columnWidths1); tableCellDati2.WidthPercentage = 70f;

                tableCellPosizioneDatiPesca.AddCell(cellPosizione);
                tableCellPesca.AddCell(cellPosizioneDatiPesca);
                tableCellPesca.AddCell(cellDataPosizione);
                tableCellPesca.AddCell(valoreDataPesca);
                tableCellPesca.AddCell(cellGrdLat);
                tableCellPesca.AddCell(valoreLatitudine);
                tableCellPesca.AddCell(cellGrdLong);
                tableCellDati2.AddCell(valoreIspezione);
                tableCellDati2.AddCell(cellGrdZonFao);
                tableCellDati2.AddCell(valoreGrdZonaFao);
                tableCellDati2.AddCell(valoreGrdZonaFao_zfao);
                tableCellDati2.AddCell(cellGsa);
                tableCellDati2.AddCell(cellGFCM_gfcm);
                pdf.Add(tableCellPosizioneDatiPesca);
                pdf.Add(tableCellPesca);
                pdf.Add(tableCellDati2);
                aggiungiRigaBianca10(ref pdf);
            }            
        }
        /// <summary>
        /// Adds a borderless, single-cell title in TIMES_ROMAN_BOLD at 85% width. The text is
        /// uppercased and followed by ": ". A null title throws on ToUpper. ToUpper uses the
        /// current culture, so accented letters are uppercased according to the thread's culture.
        /// </summary>
        public void aggiungiTitoloSottodichiarazione(ref Document pdf, string title)
        {   
            PdfPCell cellTitolo = new PdfPCell(new Phrase(title.ToUpper()+ ": ", TIMES_ROMAN_BOLD)); cellTitolo.Border = 0; cellTitolo.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

            PdfPTable tableCellTitolo = new PdfPTable(1);
            tableCellTitolo.WidthPercentage = 85f;

            tableCellTitolo.AddCell(cellTitolo);

            pdf.Add(tableCellTitolo);            
        }
        /// <summary>
        /// Same as aggiungiTitoloSottodichiarazione at the same 85% width, but with no ": " suffix.
        /// Use it for headings that are not followed by a value.
        /// </summary>
        public void aggiungiTitolo(ref Document pdf, string title)
        {
            PdfPCell cellTitolo = new PdfPCell(new Phrase(title.ToUpper(), TIMES_ROMAN_BOLD)); cellTitolo.Border = 0; cellTitolo.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            

            PdfPTable tableCellTitolo = new PdfPTable(1);
            tableCellTitolo.WidthPercentage = 85f;

            tableCellTitolo.AddCell(cellTitolo);

            pdf.Add(tableCellTitolo);
        }
        /// <summary>
        /// Adds a title with the ": " suffix like aggiungiTitoloSottodichiarazione, but the table
        /// is 80% wide instead of 85%. Because tables are centred by default, the narrower width
        /// draws it further in from both margins.
        /// </summary>
        public void aggiungiTitoloSottoSottodichiarazione(ref Document pdf, string title)
        {
            PdfPCell cellTitolo = new PdfPCell(new Phrase(title.ToUpper()+": ", TIMES_ROMAN_BOLD)); cellTitolo.Border = 0; cellTitolo.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            

            PdfPTable tableCellTitolo = new PdfPTable(1);
            tableCellTitolo.WidthPercentage = 80f;

            tableCellTitolo.AddCell(cellTitolo);

            pdf.Add(tableCellTitolo);
        }
        /// <summary>
        /// Writes a bordered species block as two tables. The first holds species and weight in kg;
        /// the second holds the gear. Both tables are 85% wide so their edges line up. The weight
        /// string is printed as given, with no formatting.
        /// </summary>
        public void aggiungiSezioneSpecieNoTonnoRosso(ref Document pdf, string denominazioneSpecie, string peso, string ge)
        {
            PdfPCell cellLabelSpecie, cellValoreSpecie, cellLabelPesata, cellValorePeso, cellLabelAttrezzo, cellValoreAttrezzo;

            PdfPTable table = new PdfPTable(4);
            // The proportions 6:50:10:10 (sum 76) give the species name most of the row. The
            // "Specie:" label gets about 8% and each weight cell about 13% of the table width.
            float[] columnWidths = new float[] { 6f, 50f, 10f, 10f };
            table.SetTotalWidth(columnWidths);
            table.WidthPercentage = 85f;

            cellLabelSpecie = new PdfPCell(new Phrase("Specie: ", TIMES_ROMAN_BOLD)); cellLabelSpecie.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            cellValoreSpecie = new PdfPCell(new Phrase(denominazioneSpecie, TIMES_ROMAN)); cellValoreSpecie.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            cellLabelPesata = new PdfPCell(new Phrase("Peso (kg): ", TIMES_ROMAN_BOLD)); cellLabelPesata.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            cellValorePeso = new PdfPCell(new Phrase(peso, TIMES_ROMAN)); cellValorePeso.HorizontalAlignment = PdfPCell.ALIGN_LEFT;            
            
            table.AddCell(cellLabelSpecie);
            table.AddCell(cellValoreSpecie);
            table.AddCell(cellLabelPesata);
            table.AddCell(cellValorePeso);          
            
            pdf.Add(table);

            // The table variable is reused for the second table. The first table was already added
            // to the document, so replacing the reference does not affect what was drawn.
            table = new PdfPTable(2);
            float[] columnWidths2 = new float[] { 6f, 50f};
            table.SetTotalWidth(columnWidths2);
            table.WidthPercentage = 85f;
            cellLabelAttrezzo = new PdfPCell(new Phrase("Attrezzo: ", TIMES_ROMAN_BOLD)); cellLabelSpecie.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            // The gear cell shows the looked-up description followed by " - " and the raw code ge.
            // A new DL_UTILITY is created on every call to do the lookup.
            cellValoreAttrezzo = new PdfPCell(new Phrase(new DL_UTILITY().getDescrizioneAttrezzo(ge) + " - " + ge, TIMES_ROMAN)); cellValoreAttrezzo.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

            table.AddCell(cellLabelAttrezzo);
            table.AddCell(cellValoreAttrezzo);

            pdf.Add(table);
        }

        /// <summary>
        /// Like aggiungiSezioneSpecieNoTonnoRosso, but for a discarded catch. The second table
        /// carries four cells in two columns, so it renders two rows: gear on the first, and the
        /// undersize description descSottotaglia under "Taglia:" on the second.
        /// </summary>
        public void aggiungiSezioneSpecieRigettoNoTonnoRosso(ref Document pdf, string denominazioneSpecie, string peso, string ge, string descSottotaglia)
        {
            PdfPCell cellLabelSpecie, cellValoreSpecie, cellLabelPesata, cellValorePeso, cellLabelTaglia, cellValoreTaglia, cellLabelAttrezzo, cellValoreAttrezzo;

            PdfPTable table = new PdfPTable(4);
            float[] columnWidths = new float[] { 6f, 50f, 10f, 10f };
            table.SetTotalWidth(columnWidths);
            table.WidthPercentage = 85f;
            cellLabelSpecie = new PdfPCell(new Phrase("Specie: ", TIMES_ROMAN_BOLD)); cellLabelSpecie.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            cellValoreSpecie = new PdfPCell(new Phrase(denominazioneSpecie, TIMES_ROMAN)); cellValoreSpecie.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            cellLabelPesata = new PdfPCell(new Phrase("Peso (kg): ", TIMES_ROMAN_BOLD)); cellLabelPesata.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            cellValorePeso = new PdfPCell(new Phrase(peso, TIMES_ROMAN)); cellValorePeso.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

            table.AddCell(cellLabelSpecie);
            table.AddCell(cellValoreSpecie);
            table.AddCell(cellLabelPesata);
            table.AddCell(cellValorePeso);

            pdf.Add(table);

            // The 2-column table gets exactly 4 cells, which completes two rows. An odd number of
            // cells would leave the last row incomplete and undrawn.
            table = new PdfPTable(2);
            float[] columnWidths2 = new float[] { 6f, 50f };
            table.SetTotalWidth(columnWidths2);
            table.WidthPercentage = 85f;
            cellLabelAttrezzo = new PdfPCell(new Phrase("Attrezzo: ", TIMES_ROMAN_BOLD)); cellLabelSpecie.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            cellValoreAttrezzo = new PdfPCell(new Phrase(new DL_UTILITY().getDescrizioneAttrezzo(ge) + " - " + ge, TIMES_ROMAN)); cellValoreAttrezzo.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            cellLabelTaglia = new PdfPCell(new Phrase("Taglia: ", TIMES_ROMAN_BOLD)); cellLabelPesata.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            cellValoreTaglia = new PdfPCell(new Phrase(descSottotaglia, TIMES_ROMAN)); cellValorePeso.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

            table.AddCell(cellLabelAttrezzo);
            table.AddCell(cellValoreAttrezzo);
            table.AddCell(cellLabelTaglia);
            table.AddCell(cellValoreTaglia);

            pdf.Add(table);
        }

        /// <summary>
        /// Writes one species block as a sequence of tables, each 85% wide. The sequence is:
        /// species name with undersize suffix, weight (optionally with trap-line weight), specimen
        /// count if nf is given, gear, and the FAO/GSA zones if zonaFao is given. The argument
        /// idTrip is not read here. The argument descSottoTaglia must not be null, because Equals
        /// is called on it.
        /// </summary>
        public void aggiungiSezioneSpecieNoTonnoRossoSottotaglia(ref Document pdf, string denominazioneSpecie, string peso, string ge, string nf, string wt_tl, string nf_tl, string descSottoTaglia, string zonaFao = "", string zonaGsa = "", string idTrip = "")
        {
            PdfPCell cellLabelSpecie, cellValoreSpecie, cellLabelPesata, cellValorePeso, cellLabelAttrezzo, cellValoreAttrezzo, cellZFAO, cellGRD_ZFAO;
            PdfPCell cellZGSA, cellGRD_ZGSA, cellTLPesata, cellTLPeso, cellEspecimen, cellValoreEspecimen, cellEspTL, cellValoreTLEspecimen;

            // A single table reference is rebuilt and added for each row group. Each group is
            // added to the document before the variable is reassigned.
            PdfPTable table = null;
            float[] columnWidths = null;

            table = new PdfPTable(2);
            columnWidths = new float[] { 6f, 50f };
            table.SetTotalWidth(columnWidths);
            table.WidthPercentage = 85f;
            // Only a single space means "no undersize label". For example, "sotto" becomes "
            // (sotto)" and is appended to the name. An empty string is not treated like a space,
            // so it produces " ()".
            descSottoTaglia = descSottoTaglia.Equals(" ") ? "" : " (" + descSottoTaglia + ")";
            // A top border width of 2 on both species cells draws a heavier line above each block,
            // separating one species from the previous one.
            cellLabelSpecie = new PdfPCell(new Phrase("Specie: ", TIMES_ROMAN_BOLD)); cellLabelSpecie.BorderWidthTop = 2; cellLabelSpecie.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            cellValoreSpecie = new PdfPCell(new Phrase($"{denominazioneSpecie}{descSottoTaglia}", TIMES_ROMAN)); cellValoreSpecie.BorderWidthTop = 2; cellValoreSpecie.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            
            table.AddCell(cellLabelSpecie);
            table.AddCell(cellValoreSpecie);
            pdf.Add(table);
            
            // The plain weight row is used when there is no trap-line weight or when trap line is
            // off for this instance. Only when both wt_tl is non-empty and usaTrapLine is true
            // does the row grow to four cells with "Di cui con Trap Line (kg)".
            if (string.IsNullOrEmpty(wt_tl) || !usaTrapLine)
            {
                table = new PdfPTable(2);
                float[] columnWidths1 = new float[] { 50f, 10f };
                table.SetTotalWidth(columnWidths1);
                table.WidthPercentage = 85f;
                cellLabelPesata = new PdfPCell(new Phrase("Peso (kg): ", TIMES_ROMAN_BOLD)); cellLabelPesata.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellValorePeso = new PdfPCell(new Phrase(peso, TIMES_ROMAN)); cellValorePeso.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                
                table.AddCell(cellLabelPesata);
                table.AddCell(cellValorePeso);                
                pdf.Add(table);
            }
            else
            {
                // The proportions 50:10:60:10 (sum 130) give each label much more room than its
                // value. Each numeric value gets about 8% of the table width.
                table = new PdfPTable(4);
                float[] columnWidths1 = new float[] { 50f, 10f, 60f, 10f };
                table.SetTotalWidth(columnWidths1);
                table.WidthPercentage = 85f;
                cellLabelPesata = new PdfPCell(new Phrase("Peso (kg): ", TIMES_ROMAN_BOLD)); cellLabelPesata.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellValorePeso = new PdfPCell(new Phrase(peso, TIMES_ROMAN)); cellValorePeso.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellTLPesata = new PdfPCell(new Phrase("Di cui con Trap Line (kg): ", TIMES_ROMAN_BOLD)); cellLabelPesata.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellTLPeso = new PdfPCell(new Phrase(wt_tl, TIMES_ROMAN)); cellValorePeso.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

                table.AddCell(cellLabelPesata);
                table.AddCell(cellValorePeso);
                table.AddCell(cellTLPesata);
                table.AddCell(cellTLPeso);
                pdf.Add(table);
                
            }
            // The specimen row appears only when nf is non-empty. Which layout is used depends
            // only on usaTrapLine. Unlike the weight row, nf_tl is not checked, so with trap line
            // on an empty nf_tl prints as an empty bordered cell.
            if (!string.IsNullOrEmpty(nf) && !usaTrapLine)
            {
                table = new PdfPTable(2);
                float[] columnWidths1 = new float[] { 50f, 10f };
                table.SetTotalWidth(columnWidths1);
                table.WidthPercentage = 85f;
                cellEspecimen = new PdfPCell(new Phrase("Esemplari: ", TIMES_ROMAN_BOLD)); cellEspecimen.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellValoreEspecimen = new PdfPCell(new Phrase(nf, TIMES_ROMAN)); cellValoreEspecimen.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                table.AddCell(cellEspecimen);
                table.AddCell(cellValoreEspecimen);
                pdf.Add(table);
            }
            else if (!string.IsNullOrEmpty(nf) && usaTrapLine)
            {
                // The trap-line specimen layout mirrors the trap-line weight row above, using the
                // same 4 cells and width proportions, so the two rows line up column for column.
                table = new PdfPTable(4);
                float[] columnWidths1 = new float[] { 50f, 10f, 60f, 10f };
                table.SetTotalWidth(columnWidths1);
                table.WidthPercentage = 85f;
                cellEspecimen = new PdfPCell(new Phrase("Esemplari: ", TIMES_ROMAN_BOLD)); cellEspecimen.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellValoreEspecimen = new PdfPCell(new Phrase(nf, TIMES_ROMAN)); cellValoreEspecimen.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellEspTL = new PdfPCell(new Phrase("Di cui con Trap Line: ", TIMES_ROMAN_BOLD)); cellEspecimen.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                cellValoreTLEspecimen = new PdfPCell(new Phrase(nf_tl, TIMES_ROMAN)); cellValoreEspecimen.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
                table.AddCell(cellEspecimen);
                table.AddCell(cellValoreEspecimen);
                table.AddCell(cellEspTL);
                table.AddCell(cellValoreTLEspecimen);
                pdf.Add(table);
            }
            // The gear row is always written, whatever the weight, specimen and zone arguments
            // are. It uses the same 6:50 proportions as the species row, so the labels line up
            // vertically.
            table = new PdfPTable(2);
            columnWidths = new float[] { 6f, 50f };
            table.SetTotalWidth(columnWidths);
            table.WidthPercentage = 85f;
            cellLabelAttrezzo = new PdfPCell(new Phrase("Attrezzo: ", TIMES_ROMAN_BOLD)); cellLabelSpecie.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            // The gear cell text has the same shape as in the other species methods: the
            // description from DL_UTILITY, then " - ", then the code ge.
            cellValoreAttrezzo = new PdfPCell(new Phrase(new DL_UTILITY().getDescrizioneAttrezzo(ge) + " - " + ge, TIMES_ROMAN)); cellValoreAttrezzo.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            cellLabelSpecie = new PdfPCell(new Phrase("Area GSA: ", TIMES_ROMAN_BOLD)); cellLabelSpecie.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

            table.AddCell(cellLabelAttrezzo);
            table.AddCell(cellValoreAttrezzo);
            pdf.Add(table);

            // The optional arguments default to "", so callers that omit zonaFao stop here without
            // a zone row. A zonaGsa passed without a zonaFao is never printed.
            if (zonaFao == "") return;

            // The four equal proportions split the row into label, FAO value, label, GSA value,
            // each a quarter of the width. If zonaGsa is left at its default, its cell is drawn
            // empty.
            table = new PdfPTable(4);
            float[] columnWidths3 = new float[] { 10f, 10f, 10f, 10f };
            table.SetTotalWidth(columnWidths3);
            table.WidthPercentage = 85f;
            cellZFAO = new PdfPCell(new Phrase("Zona FAO: ", TIMES_ROMAN_BOLD)); cellZFAO.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            cellGRD_ZFAO = new PdfPCell(new Phrase(zonaFao, TIMES_ROMAN)); cellGRD_ZFAO.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            cellZGSA = new PdfPCell(new Phrase("Zona GSA: ", TIMES_ROMAN_BOLD)); cellZGSA.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            cellGRD_ZGSA = new PdfPCell(new Phrase(zonaGsa, TIMES_ROMAN)); cellGRD_ZGSA.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            table.AddCell(cellZFAO);
            table.AddCell(cellGRD_ZFAO); 
            table.AddCell(cellZGSA);
            table.AddCell(cellGRD_ZGSA);
            pdf.Add(table);
        }
    }
}
