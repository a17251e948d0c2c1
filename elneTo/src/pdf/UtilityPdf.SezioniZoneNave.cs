/*
 * Appends labelled sections of a catch and vessel document to an iTextSharp Document: sensitive
 * species, FAO zone and sovereignty, tug data, bluefin tuna quantities, product presentation and
 * vessel identity. Each method builds one or more PdfPTable rows of alternating bold label cells
 * and plain value cells. Each table is added to the document as soon as it is filled, so the order
 * of calls sets the order of sections on the page. The methods share the TIMES_ROMAN and
 * TIMES_ROMAN_BOLD fonts and the usaTrapLine flag of the partial class, and that flag decides
 * whether trap line rows appear. Only aggiungiSezioneZonaFAO and aggiungiSezioneRimorchiatore read
 * data beyond their plain string arguments, one through a country lookup and one from a DataSet.
 */
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.pdf;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Data;
using System.Data.SqlClient;

namespace elneTo.pdf
{
    partial class UtilityPdf : PdfPageEventHelper
    {
        #region UTILITY COMUNI DI SCRITTURA DEL PDF
        /// <summary>
        /// Writes two tables: species, state and action on the first row, then weight, length, tag
        /// code and the trap line pair. The caller must already have opened the Document, since
        /// iTextSharp refuses to add content elements to a document that is not open.
        /// </summary>
        public void aggiungiSezioneSpecieSensibili(ref Document pdf, string denominazioneSpecie, string stato, string peso, string lunghezza, string targhetta_code, string tl, string zonaFao = "", string zonaGsa = "", string azione = "")
        {
            // With the widths unlocked, SetTotalWidth gives relative column weights and
            // WidthPercentage gives the table span. Of 96 units the species name column takes 50,
            // which is about 52% of the table and about 44% of the text width.
            PdfPTable tableSensibile = new PdfPTable(6);
            float[] widthsSensibile = new float[] { 6f, 50f, 10f, 10f, 10f, 10f };
            tableSensibile.SetTotalWidth(widthsSensibile);
            tableSensibile.WidthPercentage = 85;

            // HorizontalAlignment 0 is iText's left alignment, used for every cell in this file.
            PdfPCell cell11 = new PdfPCell(new Phrase("Specie: ", TIMES_ROMAN_BOLD));
            cell11.HorizontalAlignment = 0;

            PdfPCell cell12 = new PdfPCell(new Phrase(denominazioneSpecie, TIMES_ROMAN));
            cell12.HorizontalAlignment = 0;

            PdfPCell cell13 = new PdfPCell(new Phrase("Stato: ", TIMES_ROMAN_BOLD));
            cell11.HorizontalAlignment = 0;

            PdfPCell cell14 = new PdfPCell(new Phrase(stato, TIMES_ROMAN));
            cell14.HorizontalAlignment = 0;

            PdfPCell cell15 = new PdfPCell(new Phrase("Azione: ", TIMES_ROMAN_BOLD));
            cell11.HorizontalAlignment = 0;

            PdfPCell cell16 = new PdfPCell(new Phrase(azione, TIMES_ROMAN));
            cell16.HorizontalAlignment = 0;

            tableSensibile.AddCell(cell11);
            tableSensibile.AddCell(cell12);
            tableSensibile.AddCell(cell13);
            tableSensibile.AddCell(cell14);
            tableSensibile.AddCell(cell15);
            tableSensibile.AddCell(cell16);
            // The table is added right after its six cells because the next row needs different
            // column weights, and one PdfPTable keeps the same widths for all of its rows.
            pdf.Add(tableSensibile);

            // The variable is reassigned to a new table once the first is in the document. The
            // weights 20, 6, 15, 10, 15, 30 also sum to 96, so the weight value sits in the narrow
            // 6-unit column and the tag code in the widest 30-unit one.
            tableSensibile = new PdfPTable(6);
            float[] widthsSensibile1 = new float[] { 20f, 6f, 15f, 10f, 15f, 30f };
            tableSensibile.SetTotalWidth(widthsSensibile1);
            tableSensibile.WidthPercentage = 85;

            PdfPCell cell41 = new PdfPCell(new Phrase("Peso (kg): ", TIMES_ROMAN_BOLD));
            cell41.HorizontalAlignment = 0;

            PdfPCell cell42 = new PdfPCell(new Phrase(peso, TIMES_ROMAN));
            cell42.HorizontalAlignment = 0;

            PdfPCell cell43 = new PdfPCell(new Phrase("Lunghezza: ", TIMES_ROMAN_BOLD));
            cell43.HorizontalAlignment = 0;

            PdfPCell cell44 = new PdfPCell(new Phrase(lunghezza, TIMES_ROMAN));
            cell44.HorizontalAlignment = 0;

            PdfPCell cell45 = new PdfPCell(new Phrase("Targhetta: ", TIMES_ROMAN_BOLD));
            cell45.HorizontalAlignment = 0;

            PdfPCell cell46 = new PdfPCell(new Phrase(targhetta_code, TIMES_ROMAN));
            cell46.HorizontalAlignment = 0;

            // cell47 and cell48 are built in both branches so the same two AddCell calls can
            // follow; without trap line they hold empty phrases.
            PdfPCell cell47, cell48;
            if (usaTrapLine == true)
            {
                cell47 = new PdfPCell(new Phrase("Trap Line: ", TIMES_ROMAN_BOLD));
                cell45.HorizontalAlignment = 0;
                cell48 = new PdfPCell(new Phrase(tl, TIMES_ROMAN));
                cell46.HorizontalAlignment = 0;
            }
            else
            {
                cell47 = new PdfPCell(new Phrase("", TIMES_ROMAN_BOLD));
                cell45.HorizontalAlignment = 0;
                cell48 = new PdfPCell(new Phrase("", TIMES_ROMAN));
                cell46.HorizontalAlignment = 0;
            }


            tableSensibile.AddCell(cell41);
            tableSensibile.AddCell(cell42);
            tableSensibile.AddCell(cell43);
            tableSensibile.AddCell(cell44);
            tableSensibile.AddCell(cell45);
            tableSensibile.AddCell(cell46);

            // Six columns and eight cells leave a second row holding two cells. iText draws only
            // complete rows, so CompleteRow pads that row with default cells when usaTrapLine is
            // true; otherwise the two empty cells stay in an incomplete row that is not drawn.
            tableSensibile.AddCell(cell47);
            tableSensibile.AddCell(cell48);
            if (usaTrapLine == true)
                tableSensibile.CompleteRow();

            pdf.Add(tableSensibile);

        }
        /// <summary>
        /// Writes one six-column row with FAO zone, sovereignty and GSA area. The weights 6, 10, 6,
        /// 10, 6, 10 give each label 6 of 48 units and each value 10.
        /// </summary>
        public void aggiungiSezioneZonaFAO(ref Document pdf, String zonaFAO, String EZ, String areaGSA)
        {
            PdfPTable table = new PdfPTable(6);
            float[] widths = new float[] { 6f, 10f, 6f, 10f, 6f, 10f };
            table.SetTotalWidth(widths);
            table.WidthPercentage = 85;

            PdfPCell cell11 = new PdfPCell(new Phrase("Zona FAO: ", TIMES_ROMAN_BOLD));
            cell11.HorizontalAlignment = 0;

            PdfPCell cell12 = new PdfPCell(new Phrase(zonaFAO, TIMES_ROMAN));
            cell12.HorizontalAlignment = 0;

            PdfPCell cell13 = new PdfPCell(new Phrase("Sovranità: ", TIMES_ROMAN_BOLD));
            cell11.HorizontalAlignment = 0;

            // The sovereignty text joins the name that DL_MV2J_PAES().selectNomeBySigla returns
            // for the code EZ with the code itself. A code "XX" prints as the looked-up name, a
            // dash and XX. A null name counts as empty in string concatenation, leaving " - XX". A
            // new data-layer object is created and the lookup runs each time the section is
            // written.
            PdfPCell cell14 = new PdfPCell(new Phrase(new DL_MV2J_PAES().selectNomeBySigla(EZ) + " - " + EZ, TIMES_ROMAN));
            cell12.HorizontalAlignment = 0;

            PdfPCell cell42 = new PdfPCell(new Phrase("Area GSA: ", TIMES_ROMAN_BOLD));
            cell42.HorizontalAlignment = 0;

            PdfPCell cell43 = new PdfPCell(new Phrase(areaGSA, TIMES_ROMAN));
            cell43.HorizontalAlignment = 0;

            table.AddCell(cell11);
            table.AddCell(cell12);
            table.AddCell(cell13);
            table.AddCell(cell14);
            table.AddCell(cell42);
            table.AddCell(cell43);
            pdf.Add(table);

        }     
        /// <summary>
        /// Reads only the first row of the first table in the DataSet, from columns CT, NA_RIMO,
        /// MT_RIMO and IC_RIMO. A DataSet with no table or no row raises an index error before
        /// anything is added, and a missing column raises an ArgumentException. DBNull values print
        /// as empty text through ToString.
        /// </summary>
        public void aggiungiSezioneRimorchiatore(ref Document pdf, DataSet dichiarazioneNotificaPrevTrasferimentoTR)
        {
            // First row holds the cage count and the tug name. The weights 50, 10, 30, 30 sum to
            // 120, so the "Numero Gabbie" label gets 50 units and its value 10.
            PdfPTable table = new PdfPTable(4);
            float[] widths = new float[] { 50f, 10f, 30f, 30f };
            table.SetTotalWidth(widths);
            table.WidthPercentage = 85;

            PdfPCell cell11 = new PdfPCell(new Phrase("Numero Gabbie: ", TIMES_ROMAN_BOLD));
            cell11.HorizontalAlignment = 0;

            // Values are printed with ToString and no other formatting, so non-string columns
            // follow the current culture's default text form.
            PdfPCell cell12 = new PdfPCell(new Phrase(dichiarazioneNotificaPrevTrasferimentoTR.Tables[0].Rows[0]["CT"].ToString(), TIMES_ROMAN));
            cell12.HorizontalAlignment = 0;

            PdfPCell cell13 = new PdfPCell(new Phrase("Nome Rimorchiatore: ", TIMES_ROMAN_BOLD));
            cell13.HorizontalAlignment = 0;

            PdfPCell cell14 = new PdfPCell(new Phrase(dichiarazioneNotificaPrevTrasferimentoTR.Tables[0].Rows[0]["NA_RIMO"].ToString(), TIMES_ROMAN));
            cell14.HorizontalAlignment = 0;



            table.AddCell(cell11);
            table.AddCell(cell12);
            table.AddCell(cell13);
            table.AddCell(cell14);
            pdf.Add(table);

            // The second row holds the external registration and the ICCAT number in four equal
            // columns of 30 units each, a quarter of the table width apiece.
            table = new PdfPTable(4);
            float[] widths1 = new float[] { 30f, 30f, 30f, 30f };
            table.SetTotalWidth(widths1);
            table.WidthPercentage = 85;

            PdfPCell cell21 = new PdfPCell(new Phrase("Matricola Esterna: ", TIMES_ROMAN_BOLD));
            cell21.HorizontalAlignment = 0;

            PdfPCell cell22 = new PdfPCell(new Phrase(dichiarazioneNotificaPrevTrasferimentoTR.Tables[0].Rows[0]["MT_RIMO"].ToString(), TIMES_ROMAN));
            cell22.HorizontalAlignment = 0;


            PdfPCell cell32 = new PdfPCell(new Phrase("ICCAT: ", TIMES_ROMAN_BOLD));
            cell32.HorizontalAlignment = 0;

            PdfPCell cell33 = new PdfPCell(new Phrase(dichiarazioneNotificaPrevTrasferimentoTR.Tables[0].Rows[0]["IC_RIMO"].ToString(), TIMES_ROMAN));
            cell33.HorizontalAlignment = 0;

            table.AddCell(cell21);
            table.AddCell(cell22);
            table.AddCell(cell32);
            table.AddCell(cell33);
            pdf.Add(table);

            // aggiungiRigaBianca10 follows the last table of the section, the same closing call
            // used by aggiungiSezioneSpecieTonnoRosso.
            aggiungiRigaBianca10(ref pdf);

        }
        /// <summary>
        /// Writes the bluefin tuna section, with each group in its own table. wt and nf fill the
        /// totals, wt_tl and nf_tl the trap line shares, nq and nb the net row, s6 and s8 the two
        /// size classes, and zonaFao and zonaGsa the zone row.
        /// </summary>
        public void aggiungiSezioneSpecieTonnoRosso(ref Document pdf, String nq, String nb, String s6, String s8,
                                                    String wt, String nf, String ge, String wt_tl, String nf_tl, String zonaFao = "",
                                                    String zonaGsa = "")
        {

            PdfPTable tableTonnoRosso = null, tableTonnoRosso1 = null, tableTonnoRosso2 = null, tableTonnoRosso3 = null, tableTonnoRosso4 = null, tableTonnoRosso5 = null; ;
            float[] widthsTonnoRosso = null; ;
            // The weight row has two columns unless usaTrapLine is true and wt_tl has text; only
            // then is a second label/value pair added for the trap line share. For example,
            // usaTrapLine true, wt "1200" and wt_tl "300" give four cells, while a null or ""
            // wt_tl gives the two-cell form.
            if (String.IsNullOrEmpty(wt_tl) || usaTrapLine == false)
            {
                tableTonnoRosso = new PdfPTable(2);
                widthsTonnoRosso = new float[] { 50f, 10f };
                tableTonnoRosso.SetTotalWidth(widthsTonnoRosso);
                tableTonnoRosso.WidthPercentage = 85;

                PdfPCell cellqt1 = new PdfPCell(new Phrase("Quantità totale (kg): ", TIMES_ROMAN_BOLD));
                cellqt1.HorizontalAlignment = 0;

                PdfPCell cellqt2 = new PdfPCell(new Phrase(wt, TIMES_ROMAN));
                cellqt2.HorizontalAlignment = 0;

                tableTonnoRosso.AddCell(cellqt1);
                tableTonnoRosso.AddCell(cellqt2);
            }
            else
            {
                tableTonnoRosso = new PdfPTable(4);
                widthsTonnoRosso = new float[] { 50f, 10f, 50f, 10f };
                tableTonnoRosso.SetTotalWidth(widthsTonnoRosso);
                tableTonnoRosso.WidthPercentage = 85;

                PdfPCell cellqt1 = new PdfPCell(new Phrase("Quantità totale (kg): ", TIMES_ROMAN_BOLD));
                cellqt1.HorizontalAlignment = 0;

                PdfPCell cellqt2 = new PdfPCell(new Phrase(wt, TIMES_ROMAN));
                cellqt2.HorizontalAlignment = 0;

                PdfPCell cellqtTL1 = new PdfPCell(new Phrase("Di cui con Trap Line (kg): ", TIMES_ROMAN_BOLD));
                cellqtTL1.HorizontalAlignment = 0;

                PdfPCell cellqtTL2 = new PdfPCell(new Phrase(wt_tl, TIMES_ROMAN));
                cellqtTL2.HorizontalAlignment = 0;


                tableTonnoRosso.AddCell(cellqt1);
                tableTonnoRosso.AddCell(cellqt2);
                tableTonnoRosso.AddCell(cellqtTL1);
                tableTonnoRosso.AddCell(cellqtTL2);
            }


            // tableTonnoRosso is reused for the count row, so the weight table has to be added
            // here before the variable is replaced.
            pdf.Add(tableTonnoRosso);

            // The count row is decided on nf_tl alone. The weight row can therefore show a trap
            // line share while the count row does not, or the other way round.
            if (String.IsNullOrEmpty(nf_tl) || usaTrapLine == false)
            {
                tableTonnoRosso = new PdfPTable(2);
                widthsTonnoRosso = new float[] { 50f, 10f };
                tableTonnoRosso.SetTotalWidth(widthsTonnoRosso);
                tableTonnoRosso.WidthPercentage = 85;

                PdfPCell celen1 = new PdfPCell(new Phrase("Numero di esemplari: ", TIMES_ROMAN_BOLD));
                celen1.HorizontalAlignment = 0;

                PdfPCell celen2 = new PdfPCell(new Phrase(nf, TIMES_ROMAN));
                celen2.HorizontalAlignment = 0;

                tableTonnoRosso.AddCell(celen1);
                tableTonnoRosso.AddCell(celen2);
            }
            else
            {
                tableTonnoRosso = new PdfPTable(4);
                widthsTonnoRosso = new float[] { 50f, 10f, 50f, 10f };
                tableTonnoRosso.SetTotalWidth(widthsTonnoRosso);
                tableTonnoRosso.WidthPercentage = 85;

                PdfPCell celen1 = new PdfPCell(new Phrase("Numero di esemplari: ", TIMES_ROMAN_BOLD));
                celen1.HorizontalAlignment = 0;

                PdfPCell celen2 = new PdfPCell(new Phrase(nf, TIMES_ROMAN));
                celen2.HorizontalAlignment = 0;

                PdfPCell celenTL1 = new PdfPCell(new Phrase("Di cui con Trap Line: ", TIMES_ROMAN_BOLD));
                celenTL1.HorizontalAlignment = 0;

                PdfPCell cellenTL2 = new PdfPCell(new Phrase(nf_tl, TIMES_ROMAN));
                cellenTL2.HorizontalAlignment = 0;


                tableTonnoRosso.AddCell(celen1);
                tableTonnoRosso.AddCell(celen2);
                tableTonnoRosso.AddCell(celenTL1);
                tableTonnoRosso.AddCell(cellenTL2);
            }


            pdf.Add(tableTonnoRosso);

            // Net quantity row: the weights 50, 10, 50, 10 sum to 120, so each value column gets
            // 10 units, one twelfth of the table.
            tableTonnoRosso1 = new PdfPTable(4);
            float[] widthsTonnoRosso1 = new float[] { 50f, 10f, 50f, 10f };
            tableTonnoRosso1.SetTotalWidth(widthsTonnoRosso1);
            tableTonnoRosso1.WidthPercentage = 85;

            PdfPCell cell21 = new PdfPCell(new Phrase("Quantità totale nelle reti (kg): ", TIMES_ROMAN_BOLD));
            cell21.HorizontalAlignment = 0;

            PdfPCell cell22 = new PdfPCell(new Phrase(nq, TIMES_ROMAN));
            cell22.HorizontalAlignment = 0;


            PdfPCell cell32 = new PdfPCell(new Phrase("Esemplari trasportati nelle reti: ", TIMES_ROMAN_BOLD));
            cell32.HorizontalAlignment = 0;

            PdfPCell cell33 = new PdfPCell(new Phrase(nb, TIMES_ROMAN));
            cell33.HorizontalAlignment = 0;

            tableTonnoRosso1.AddCell(cell21);
            tableTonnoRosso1.AddCell(cell22);
            tableTonnoRosso1.AddCell(cell32);
            tableTonnoRosso1.AddCell(cell33);
            pdf.Add(tableTonnoRosso1);

            // In the size class row the last value column is 20 units instead of 10. Of the 130
            // units, the s8 value therefore gets about 15% of the table and the s6 value about 8%.
            tableTonnoRosso4 = new PdfPTable(4);
            float[] widthsTonnoRosso4 = new float[] { 50f, 10f, 50f, 20f };
            tableTonnoRosso4.SetTotalWidth(widthsTonnoRosso4);
            tableTonnoRosso4.WidthPercentage = 85;

            PdfPCell cell91 = new PdfPCell(new Phrase("Peso 6.4-8 kg lunghezza 70-75 cm: ", TIMES_ROMAN_BOLD));
            cell91.HorizontalAlignment = 0;

            PdfPCell cell92 = new PdfPCell(new Phrase(s6, TIMES_ROMAN));
            cell92.HorizontalAlignment = 0;


            PdfPCell cell92BIS = new PdfPCell(new Phrase("Peso 8-30 kg Lunghezza 75-115 cm: ", TIMES_ROMAN_BOLD));
            cell92BIS.HorizontalAlignment = 0;

            PdfPCell cell92BIS1 = new PdfPCell(new Phrase(s8, TIMES_ROMAN));
            cell92BIS1.HorizontalAlignment = 0;

            tableTonnoRosso4.AddCell(cell91);
            tableTonnoRosso4.AddCell(cell92);
            tableTonnoRosso4.AddCell(cell92BIS);
            tableTonnoRosso4.AddCell(cell92BIS1);
            pdf.Add(tableTonnoRosso4);


            tableTonnoRosso5 = new PdfPTable(2);
            float[] widthsTonnoRosso5 = new float[] { 10f, 50f };
            tableTonnoRosso5.SetTotalWidth(widthsTonnoRosso5);
            tableTonnoRosso5.WidthPercentage = 85;
            pdf.Add(tableTonnoRosso5);


            //ZONA FAO E GSA
            tableTonnoRosso2 = new PdfPTable(4);
            // In the zone row the weights 20, 20, 10, 10 give the FAO label and value 20 of 60
            // units each, and the GSA pair 10 each. zonaFao and zonaGsa default to empty, which
            // leaves the value cells blank but keeps the labels.
            float[] widthsTonnoRosso2 = new float[] { 20f, 20f, 10f, 10f };
            tableTonnoRosso2.SetTotalWidth(widthsTonnoRosso2);
            tableTonnoRosso2.WidthPercentage = 85;

            PdfPCell cell111 = new PdfPCell(new Phrase("Zona FAO: ", TIMES_ROMAN_BOLD));
            cell111.HorizontalAlignment = 0;

            PdfPCell cell112 = new PdfPCell(new Phrase(zonaFao, TIMES_ROMAN));
            cell112.HorizontalAlignment = 0;


            PdfPCell cell112bis = new PdfPCell(new Phrase("Zona GSA): ", TIMES_ROMAN_BOLD));
            cell112bis.HorizontalAlignment = 0;

            PdfPCell cell112bis1 = new PdfPCell(new Phrase(zonaGsa, TIMES_ROMAN));
            cell112bis1.HorizontalAlignment = 0;

            tableTonnoRosso2.AddCell(cell111);
            tableTonnoRosso2.AddCell(cell112);
            tableTonnoRosso2.AddCell(cell112bis);
            tableTonnoRosso2.AddCell(cell112bis1);
            pdf.Add(tableTonnoRosso2);

            // The same closing call as in the tug section, placed after the zone row.
            aggiungiRigaBianca10(ref pdf);

        }
        /// <summary>
        /// Writes the product presentation in two rows. The first row has ten equal columns for
        /// freshness, preservation, packaging, presentation and lot. The second has eight equal
        /// columns for conversion factor, package count, and average and total weight. Neither
        /// table calls SetTotalWidth, so iText splits 90% of the text width evenly: 9% per column
        /// in the first and 11.25% in the second.
        /// </summary>
        public void aggiungiSezionePresentazione(ref Document pdf, String freschezza, String conservazione, String imballaggio,
                                        String presentazione, String conversione, String numConfezioni, String pesoMedio, String pesoTotale, String partita)
        {
            // Four descriptive fields fall back to " --- " when Utility_di_validazione.isEmpty
            // reports them empty, so the page shows a visible placeholder. The numeric fields and
            // partita are printed as given.
            if (Utility_di_validazione.isEmpty(imballaggio))
            {
                imballaggio = " --- ";
            }
            if (Utility_di_validazione.isEmpty(presentazione))
            {
                presentazione = " --- ";
            }
            if (Utility_di_validazione.isEmpty(freschezza))
            {
                freschezza = " --- ";
            }
            if (Utility_di_validazione.isEmpty(conservazione))
            {
                conservazione = " --- ";
            }

            // The cell variables are declared once and reassigned for the second table after the
            // first one has been added to the document.
            PdfPCell cell1 = null;
            PdfPCell cell2 = null;
            PdfPCell cell3 = null;
            PdfPCell cell4 = null;
            PdfPCell cell5 = null;
            PdfPCell cell6 = null;
            PdfPCell cell7 = null;
            PdfPCell cell8 = null;
            PdfPCell cell9 = null;
            PdfPCell cell10 = null;

            PdfPTable table = new PdfPTable(10);
            table.WidthPercentage = 90;

            cell1 = new PdfPCell(new Phrase("Categoria freschezza: ", TIMES_ROMAN_BOLD));
            cell1.HorizontalAlignment = 0;
            cell1.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            cell2 = new PdfPCell(new Phrase(freschezza, TIMES_ROMAN));
            cell2.HorizontalAlignment = 0;
            cell2.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            cell3 = new PdfPCell(new Phrase("Stato di conservazione: ", TIMES_ROMAN_BOLD));
            cell3.HorizontalAlignment = 0;
            cell3.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            cell4 = new PdfPCell(new Phrase(conservazione, TIMES_ROMAN));
            cell4.HorizontalAlignment = 0;
            cell4.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            cell5 = new PdfPCell(new Phrase("Tipo di imballaggio: ", TIMES_ROMAN_BOLD));
            cell5.HorizontalAlignment = 0;
            cell5.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            cell6 = new PdfPCell(new Phrase(imballaggio, TIMES_ROMAN));
            cell6.HorizontalAlignment = 0;
            cell6.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            cell7 = new PdfPCell(new Phrase("Presentazione del pesce: ", TIMES_ROMAN_BOLD));
            cell7.HorizontalAlignment = 0;
            cell7.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            cell8 = new PdfPCell(new Phrase(presentazione, TIMES_ROMAN));
            cell8.HorizontalAlignment = 0;
            cell8.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            // When partita is "" the label is blank too, but both cells are still added, so the
            // first row keeps exactly ten cells and is drawn. partita must not be null, since
            // Equals is called on it.
            cell9 = new PdfPCell(new Phrase(partita.Equals("") ? "" : "Partita: ", TIMES_ROMAN_BOLD));
            cell9.HorizontalAlignment = 0;
            cell9.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            cell10 = new PdfPCell(new Phrase(partita, TIMES_ROMAN));
            cell10.HorizontalAlignment = 0;
            cell10.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            table.AddCell(cell1);
            table.AddCell(cell2);
            table.AddCell(cell3);
            table.AddCell(cell4);
            table.AddCell(cell5);
            table.AddCell(cell6);
            table.AddCell(cell7);
            table.AddCell(cell8);
            table.AddCell(cell9);
            table.AddCell(cell10);
            pdf.Add(table);
            // Eight cells fill the eight columns exactly, so no row is left incomplete.
            table = new PdfPTable(8);
            table.WidthPercentage = 90;
            cell1 = new PdfPCell(new Phrase("Fattore di conversione: ", TIMES_ROMAN_BOLD));
            cell1.HorizontalAlignment = 0;
            cell1.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            cell2 = new PdfPCell(new Phrase(conversione, TIMES_ROMAN));
            cell2.HorizontalAlignment = 0;
            cell2.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            cell3 = new PdfPCell(new Phrase("Numero confezioni: ", TIMES_ROMAN_BOLD));
            cell3.HorizontalAlignment = 0;
            cell3.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            cell4 = new PdfPCell(new Phrase(numConfezioni, TIMES_ROMAN));
            cell4.HorizontalAlignment = 0;
            cell4.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            cell5 = new PdfPCell(new Phrase("Peso medio per unità (kg): ", TIMES_ROMAN_BOLD));
            cell5.HorizontalAlignment = 0;
            cell5.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            cell6 = new PdfPCell(new Phrase(pesoMedio, TIMES_ROMAN));
            cell6.HorizontalAlignment = 0;
            cell6.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            cell7 = new PdfPCell(new Phrase("Peso totale (kg): ", TIMES_ROMAN_BOLD));
            cell7.HorizontalAlignment = 0;
            cell7.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            cell8 = new PdfPCell(new Phrase(pesoTotale, TIMES_ROMAN));
            cell8.HorizontalAlignment = 0;
            cell8.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            table.AddCell(cell1);
            table.AddCell(cell2);
            table.AddCell(cell3);
            table.AddCell(cell4);
            table.AddCell(cell5);
            table.AddCell(cell6);
            table.AddCell(cell7);
            table.AddCell(cell8);
            pdf.Add(table);
        }
        /// <summary>
        /// Writes a borderless one-cell heading, then a six-column row with CFR number, radio call
        /// sign and flag state. The heading is the title in upper case followed by a colon, so
        /// "nave" becomes "NAVE: ". ToUpper uses the current culture, and a null title throws
        /// before anything is added.
        /// </summary>
        private void aggiungiSezioneInfoNave(ref Document pdf, String title, String numeroCfr, String idRadio, String statoBandiera)
        {
            PdfPCell cellTitle = new PdfPCell(new Phrase(title.ToUpper() + ": ", TIMES_ROMAN_BOLD));
            // Border 0 removes the frame so the heading reads as plain text above the bordered
            // data row.
            cellTitle.Border = 0;
            cellTitle.HorizontalAlignment = 0;

            PdfPTable tableTitle = new PdfPTable(1);
            tableTitle.WidthPercentage = 85;
            tableTitle.AddCell(cellTitle);
            pdf.Add(tableTitle);

            // Without SetTotalWidth the six columns are equal, each one sixth of 85%, about 14% of
            // the text width, so the long radio call sign label may wrap onto several lines.
            PdfPTable table = new PdfPTable(6);
            table.WidthPercentage = 85;

            PdfPCell cell1 = new PdfPCell(new Phrase("Numero CFR: ", TIMES_ROMAN_BOLD));
            cell1.HorizontalAlignment = 0;
            cell1.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            PdfPCell cell2 = new PdfPCell(new Phrase(numeroCfr, TIMES_ROMAN));
            cell2.HorizontalAlignment = 0;
            cell2.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            PdfPCell cell5 = new PdfPCell(new Phrase("Identificativo chiamata radio: ", TIMES_ROMAN_BOLD));
            cell5.HorizontalAlignment = 0;
            cell5.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            PdfPCell cell6 = new PdfPCell(new Phrase(idRadio, TIMES_ROMAN));
            cell6.HorizontalAlignment = 0;
            cell6.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            PdfPCell cell7 = new PdfPCell(new Phrase("Stato bandiera: ", TIMES_ROMAN_BOLD));
            cell7.HorizontalAlignment = 0;
            cell7.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            PdfPCell cell8 = new PdfPCell(new Phrase(statoBandiera, TIMES_ROMAN));
            cell8.HorizontalAlignment = 0;
            cell8.VerticalAlignment = iTextSharp.text.pdf.PdfPCell.ALIGN_MIDDLE;

            table.AddCell(cell1);
            table.AddCell(cell2);

            table.AddCell(cell5);
            table.AddCell(cell6);

            table.AddCell(cell7);
            table.AddCell(cell8);

            pdf.Add(table);
        }
        #endregion
    }
}
