/*
 * Writes the net section of the PDF report: a borderless title table, then a one-row table that
 * pairs three bold labels with the caller's strings for set count, depth and immersion time. Both
 * tables take 75% of the page width and are added to the document in that order, at its current
 * position.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Settings = elneTo.Properties.Settings;
using System.Windows;
using Newtonsoft.Json;
using System.Drawing.Imaging;

namespace elneTo.pdf
{
    partial class UtilityPdf : PdfPageEventHelper
    {
        /// <summary>
        /// Aggiunge la sezione dalla tabella Rete di imbrocco
        /// </summary>
        private void aggiungiSezioneRetiImprocco(ref Document pdf, string fl, string fd, string st)
        {
            //intestazione
            PdfPCell cTitoloRete = new PdfPCell(new Phrase("INFORMAZIONI RETE DA IMBROCCO: " , TIMES_ROMAN_BOLD));
            // Only the title cell drops its border; the label and value cells below keep the
            // default cell border.
            cTitoloRete.Border = PdfPCell.NO_BORDER;
            cTitoloRete.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            PdfPTable tTitoloRete = new PdfPTable(1);
            tTitoloRete.WidthPercentage = 75;
            tTitoloRete.AddCell(cTitoloRete);
            pdf.Add(tTitoloRete);

            //FloorsNumber
            PdfPCell cFloorsNumber = new PdfPCell(new Phrase("Numero di insiemi: ", TIMES_ROMAN_BOLD));
            cFloorsNumber.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            // fl, fd and st are printed as given, with no parsing or unit formatting.
            PdfPCell cFloorsNumberValue = new PdfPCell(new Phrase(fl, TIMES_ROMAN));
            cFloorsNumberValue.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            //FloorDepth
            PdfPCell cFloorDepth = new PdfPCell(new Phrase("Profondità (m): ", TIMES_ROMAN_BOLD));
            cFloorDepth.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            PdfPCell cFloorDepthValue = new PdfPCell(new Phrase(fd, TIMES_ROMAN));
            cFloorDepthValue.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            //StayTime
            PdfPCell cStayTime = new PdfPCell(new Phrase("Tempo immersione (ore): ", TIMES_ROMAN_BOLD));
            cStayTime.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            PdfPCell cStayTimeValue = new PdfPCell(new Phrase(st, TIMES_ROMAN));
            cStayTimeValue.HorizontalAlignment = PdfPCell.ALIGN_LEFT;

            PdfPTable tInformazioniRete = new PdfPTable(6);
            // The width is not locked, so these numbers work as proportions of 70 units: label
            // columns get 15 or 25 and value columns 5 each, so each value column takes 1/14 of
            // the table.
            float[] iWidths = new float[] { 15, 5, 15, 5, 25, 5 };
            tInformazioniRete.SetTotalWidth(iWidths);
            tInformazioniRete.WidthPercentage = 75;
            // Cells fill left to right, so these six make exactly one row of label and value
            // pairs.
            tInformazioniRete.AddCell(cFloorsNumber);
            tInformazioniRete.AddCell(cFloorsNumberValue);
            tInformazioniRete.AddCell(cFloorDepth);
            tInformazioniRete.AddCell(cFloorDepthValue);
            tInformazioniRete.AddCell(cStayTime);
            tInformazioniRete.AddCell(cStayTimeValue);
            
            pdf.Add(tInformazioniRete);
        }
    }
}
