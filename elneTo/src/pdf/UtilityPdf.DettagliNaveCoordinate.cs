/*
 * Lays out sections of a PDF report as iTextSharp tables, and each method appends its rows to the
 * caller's Document in the order the calls are made. Each section pairs a label cell in
 * TIMES_ROMAN_BOLD with a value cell in TIMES_ROMAN, grouped into PdfPTables whose width arrays
 * act as proportions of 85% or 80% of the page width. The private section builders first add a
 * borderless title row and end by calling aggiungiRigaBianca10. The two public coordinate builders
 * add a single row with no title and no closing call. The document must be open before any of
 * these runs, as iTextSharp requires for Add.
 */
using System;
using elneTo.dataLayer.businessLayer;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace elneTo.pdf
{
    partial class UtilityPdf : PdfPageEventHelper
    {
        /// <summary>
        /// Writes the vessel block as a title row, a name and radio-id row, and an EU id,
        /// registration and flag row. A "Comandante:" heading follows, then three rows: name,
        /// surname and address; number, postal code and municipality; and country, taken from
        /// statoComandante.
        /// </summary>
        private void aggiungiDettagliNave(ref Document pdf, string nomeComandante, string nomeNave, string idRadio, string idUE, string numeImmatricolazione, string statoBandiera, string nome, string cognome,
                                                        string indirizzo, string numCom, string cap, string comune, string statoComandante, string titolo)
        {

            PdfPCell cell = new PdfPCell(new Phrase("", TIMES_ROMAN_BOLD));
            // Wrapping the title in a one-column table at 85% gives it the same width and position
            // as the data tables that follow. Border = 0 keeps it from being boxed like their
            // cells.
            cell = new PdfPCell(new Phrase(titolo, TIMES_ROMAN_BOLD)); ;
            cell.Border = 0;
            cell.HorizontalAlignment = Element.ALIGN_LEFT;
            var tableNave = new PdfPTable(1);
            tableNave.WidthPercentage = 85;
            tableNave.AddCell(cell);
            pdf.Add(tableNave);

            // Four columns in the ratio 10:50:10:30. At 85% of the page width the vessel name
            // column gets half of that, about 42.5% of the page, and the radio id column gets
            // 25.5%.
            PdfPTable nomeeRadio = new PdfPTable(4);
            var widthsnomeeRadio = new float[] { 10f, 50f, 10f, 30f };
            nomeeRadio.SetTotalWidth(widthsnomeeRadio);
            nomeeRadio.WidthPercentage = 85;

            // Labels carry a trailing colon and space and use the bold font, while value cells use
            // the regular font. Every section in this file follows this label/value pattern.
            PdfPCell nomeCell = new PdfPCell(new Phrase("Nome: ", TIMES_ROMAN_BOLD));
            nomeCell.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell nomeNaveCell = new PdfPCell(new Phrase(nomeNave, TIMES_ROMAN));
            nomeNaveCell.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell idRadioeCell = new PdfPCell(new Phrase("ID Radio: ", TIMES_ROMAN_BOLD));
            nomeCell.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell idRadiocalcolatoCell = new PdfPCell(new Phrase(idRadio, TIMES_ROMAN));
            nomeNaveCell.HorizontalAlignment = Element.ALIGN_LEFT;

            // Cells fill the row from left to right, so the order of AddCell decides the layout:
            // label, value, label, value. Four cells fill the four columns exactly and complete
            // the row.
            nomeeRadio.AddCell(nomeCell);
            nomeeRadio.AddCell(nomeNaveCell);
            nomeeRadio.AddCell(idRadioeCell);
            nomeeRadio.AddCell(idRadiocalcolatoCell);

            pdf.Add(nomeeRadio);



            // Six columns at 10:15:15:15:10:15 sum to 80, so the first label column takes one
            // eighth of the table. The widths array must have one entry per column, so adding a
            // pair means changing both.
            PdfPTable tableIdUeMiBandiera = new PdfPTable(6);
            var widthsIdUeMiBandiera = new float[] { 10f, 15f, 15f, 15f, 10f, 15f };
            tableIdUeMiBandiera.SetTotalWidth(widthsIdUeMiBandiera);
            tableIdUeMiBandiera.WidthPercentage = 85;

            PdfPCell idUECell = new PdfPCell(new Phrase("ID UE: ", TIMES_ROMAN_BOLD));
            nomeCell.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell idUEvalore = new PdfPCell(new Phrase(idUE, TIMES_ROMAN));
            nomeNaveCell.HorizontalAlignment = Element.ALIGN_LEFT;

            // The registration number and flag state follow as the next two pairs, and with them
            // the six cells complete one row.
            PdfPCell numeroMICell = new PdfPCell(new Phrase("Num. Immatricolazione: ", TIMES_ROMAN_BOLD));
            numeroMICell.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell numeroMIValore = new PdfPCell(new Phrase(numeImmatricolazione, TIMES_ROMAN));
            numeroMIValore.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell bandieraCell = new PdfPCell(new Phrase("StatoBandiera: ", TIMES_ROMAN_BOLD));
            bandieraCell.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell bandieraValore = new PdfPCell(new Phrase(statoBandiera, TIMES_ROMAN));
            bandieraValore.HorizontalAlignment = Element.ALIGN_LEFT;

            tableIdUeMiBandiera.AddCell(idUECell);
            tableIdUeMiBandiera.AddCell(idUEvalore);
            tableIdUeMiBandiera.AddCell(numeroMICell);
            tableIdUeMiBandiera.AddCell(numeroMIValore);
            tableIdUeMiBandiera.AddCell(bandieraCell);
            tableIdUeMiBandiera.AddCell(bandieraValore);
            pdf.Add(tableIdUeMiBandiera);

            // This borderless one-column heading is built like the title row and introduces the
            // master's data.
            PdfPCell cellComandante = new PdfPCell(new Phrase("Comandante:", TIMES_ROMAN_BOLD));
            cellComandante.Border = 0;
            cellComandante.HorizontalAlignment = Element.ALIGN_LEFT;
            var tableComandante = new PdfPTable(1);
            tableComandante.WidthPercentage = 85;
            tableComandante.AddCell(cellComandante);
            pdf.Add(tableComandante);

            // First of three rows for the master: the name, surname and address pairs fill six
            // columns. It uses the same 10:15:15:15:10:15 proportions as the identity row above,
            // so the columns line up vertically.
            PdfPTable datiComandante = new PdfPTable(6);
            var widthsdatiComandant = new float[] { 10f, 15f, 15f, 15f, 10f, 15f };
            datiComandante.SetTotalWidth(widthsdatiComandant);
            datiComandante.WidthPercentage = 85;

            PdfPCell nomeValore1 = new PdfPCell(new Phrase("Nome ", TIMES_ROMAN_BOLD));
            nomeValore1.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell nomeValore1Valore = new PdfPCell(new Phrase(nome, TIMES_ROMAN));
            nomeValore1Valore.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell cognomeValore1 = new PdfPCell(new Phrase("Cognome ", TIMES_ROMAN_BOLD));
            cognomeValore1.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell cognomeValore1Valore = new PdfPCell(new Phrase(cognome, TIMES_ROMAN));
            cognomeValore1Valore.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell indirizzo1 = new PdfPCell(new Phrase("Indirizzo ", TIMES_ROMAN_BOLD));
            indirizzo1.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell indirizzo1Valore = new PdfPCell(new Phrase(indirizzo, TIMES_ROMAN));
            indirizzo1Valore.HorizontalAlignment = Element.ALIGN_LEFT;

            datiComandante.AddCell(nomeValore1);
            datiComandante.AddCell(nomeValore1Valore);

            datiComandante.AddCell(cognomeValore1);
            datiComandante.AddCell(cognomeValore1Valore);

            datiComandante.AddCell(indirizzo1);
            datiComandante.AddCell(indirizzo1Valore);
            pdf.Add(datiComandante);


            // The variable now refers to a fresh six-column table with the same proportions; the
            // earlier table was already passed to pdf.Add.
            datiComandante = new PdfPTable(6);
            widthsdatiComandant = new float[] { 10f, 15f, 15f, 15f, 10f, 15f };
            datiComandante.SetTotalWidth(widthsdatiComandant);
            datiComandante.WidthPercentage = 85;

            // The "N° " label goes with numCom, followed by the postal code and municipality pairs
            // in the same order as the cells are added.
            PdfPCell codCivValore1 = new PdfPCell(new Phrase("N° ", TIMES_ROMAN_BOLD));
            codCivValore1.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell codCivValore1Valore = new PdfPCell(new Phrase(numCom, TIMES_ROMAN));
            codCivValore1Valore.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell codiceComune = new PdfPCell(new Phrase("Cap ", TIMES_ROMAN_BOLD));
            codiceComune.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell codiceComuneValore = new PdfPCell(new Phrase(cap, TIMES_ROMAN));
            codiceComuneValore.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell clomuneCap = new PdfPCell(new Phrase("Comune ", TIMES_ROMAN_BOLD));
            clomuneCap.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell clomuneCapCapValore = new PdfPCell(new Phrase(comune, TIMES_ROMAN));
            clomuneCapCapValore.HorizontalAlignment = Element.ALIGN_LEFT;

            datiComandante.AddCell(codCivValore1);
            datiComandante.AddCell(codCivValore1Valore);

            datiComandante.AddCell(codiceComune);
            datiComandante.AddCell(codiceComuneValore);

            datiComandante.AddCell(clomuneCap);
            datiComandante.AddCell(clomuneCapCapValore);

            pdf.Add(datiComandante);


            // The last row for the master has only two columns at 10:15. With WidthPercentage 85,
            // the label takes 34% of the page and the value 51%, so these cells are wider than the
            // ones above.
            datiComandante = new PdfPTable(2);
            var widthsComandQui = new float[] {  10f, 15f };
            datiComandante.SetTotalWidth(widthsComandQui);
            datiComandante.WidthPercentage = 85;

            PdfPCell statoValore1 = new PdfPCell(new Phrase("Stato ", TIMES_ROMAN_BOLD));
            statoValore1.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell statoValore1Valore = new PdfPCell(new Phrase(statoComandante, TIMES_ROMAN));
            statoValore1Valore.HorizontalAlignment = Element.ALIGN_LEFT;

            datiComandante.AddCell(statoValore1);
            datiComandante.AddCell(statoValore1Valore);
            pdf.Add(datiComandante);

            // Ends the section with aggiungiRigaBianca10 before any later section is added, as
            // every private section builder in this file does.
            aggiungiRigaBianca10(ref pdf);

        }

        /// <summary>
        /// Writes a titled section with a date and event row, then a longitude, latitude and
        /// effort-zone row. The coordinates arrive as ready-made strings and are printed as given,
        /// with no parsing or formatting here.
        /// </summary>
        private void aggiungiZonaDiSforzo(ref Document pdf, string da_ti, string evento, string longitudine, string latitudine, string titolo, string id_zona_sforzo )
        {

            PdfPCell cell = new PdfPCell(new Phrase("", TIMES_ROMAN_BOLD));
            cell = new PdfPCell(new Phrase(titolo, TIMES_ROMAN_BOLD)); ;
            cell.Border = 0;
            cell.HorizontalAlignment = Element.ALIGN_LEFT;
            var tableNave = new PdfPTable(1);
            tableNave.WidthPercentage = 85;
            tableNave.AddCell(cell);
            pdf.Add(tableNave);

            // Uses the same 10:50:10:30 layout as the vessel name row but holds the date and
            // event. The variable names are carried over from that row even though the content
            // differs.
            PdfPTable nomeeRadio = new PdfPTable(4);
            var widthsnomeeRadio = new float[] { 10f, 50f, 10f, 30f };
            nomeeRadio.SetTotalWidth(widthsnomeeRadio);
            nomeeRadio.WidthPercentage = 85;

            PdfPCell nomeCell = new PdfPCell(new Phrase("Data: ", TIMES_ROMAN_BOLD));
            nomeCell.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell nomeNaveCell = new PdfPCell(new Phrase(da_ti, TIMES_ROMAN));
            nomeNaveCell.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell idRadioeCell = new PdfPCell(new Phrase("Evento: ", TIMES_ROMAN_BOLD));
            nomeCell.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell idRadiocalcolatoCell = new PdfPCell(new Phrase(evento, TIMES_ROMAN));
            nomeNaveCell.HorizontalAlignment = Element.ALIGN_LEFT;

            nomeeRadio.AddCell(nomeCell);
            nomeeRadio.AddCell(nomeNaveCell);
            nomeeRadio.AddCell(idRadioeCell);
            nomeeRadio.AddCell(idRadiocalcolatoCell);

            pdf.Add(nomeeRadio);



            // Unlike the vessel identity row, the proportions here are 10:15:10:15:10:15. The
            // three label columns are therefore equal, each taking 10/75 of the table.
            PdfPTable tableIdUeMiBandiera = new PdfPTable(6);
            var widthsIdUeMiBandiera = new float[] { 10f, 15f, 10f, 15f, 10f, 15f };
            tableIdUeMiBandiera.SetTotalWidth(widthsIdUeMiBandiera);
            tableIdUeMiBandiera.WidthPercentage = 85;

            PdfPCell idUECell = new PdfPCell(new Phrase("Longitudine: ", TIMES_ROMAN_BOLD));
            nomeCell.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell idUEvalore = new PdfPCell(new Phrase(longitudine, TIMES_ROMAN));
            nomeNaveCell.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell numeroMICell = new PdfPCell(new Phrase("Latitudine: ", TIMES_ROMAN_BOLD));
            numeroMICell.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell numeroMIValore = new PdfPCell(new Phrase(latitudine, TIMES_ROMAN));
            numeroMIValore.HorizontalAlignment = Element.ALIGN_LEFT;

            // The last pair holds the effort-zone value passed in id_zona_sforzo.
            PdfPCell bandieraCell = new PdfPCell(new Phrase("Zona di Sforzo: ", TIMES_ROMAN_BOLD));
            bandieraCell.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell bandieraValore = new PdfPCell(new Phrase(id_zona_sforzo, TIMES_ROMAN));
            bandieraValore.HorizontalAlignment = Element.ALIGN_LEFT;

            tableIdUeMiBandiera.AddCell(idUECell);
            tableIdUeMiBandiera.AddCell(idUEvalore);
            tableIdUeMiBandiera.AddCell(numeroMICell);
            tableIdUeMiBandiera.AddCell(numeroMIValore);
            tableIdUeMiBandiera.AddCell(bandieraCell);
            tableIdUeMiBandiera.AddCell(bandieraValore);
            pdf.Add(tableIdUeMiBandiera);

            aggiungiRigaBianca10(ref pdf);

          }

        /// <summary>
        /// Produces the same layout as aggiungiZonaDiSforzo, and only the last label differs. A
        /// layout change to one of the two sections has to be repeated in the other for them to
        /// stay alike.
        /// </summary>
        private void aggiungiIngessoUscita(ref Document pdf, string da_ti, string evento, string longitudine, string latitudine, string titolo, string id_zona_sforzo)
        {

            PdfPCell cell = new PdfPCell(new Phrase("", TIMES_ROMAN_BOLD));
            cell = new PdfPCell(new Phrase(titolo, TIMES_ROMAN_BOLD)); ;
            cell.Border = 0;
            cell.HorizontalAlignment = Element.ALIGN_LEFT;
            var tableNave = new PdfPTable(1);
            tableNave.WidthPercentage = 85;
            tableNave.AddCell(cell);
            pdf.Add(tableNave);

            PdfPTable nomeeRadio = new PdfPTable(4);
            var widthsnomeeRadio = new float[] { 10f, 50f, 10f, 30f };
            nomeeRadio.SetTotalWidth(widthsnomeeRadio);
            nomeeRadio.WidthPercentage = 85;

            PdfPCell nomeCell = new PdfPCell(new Phrase("Data: ", TIMES_ROMAN_BOLD));
            nomeCell.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell nomeNaveCell = new PdfPCell(new Phrase(da_ti, TIMES_ROMAN));
            nomeNaveCell.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell idRadioeCell = new PdfPCell(new Phrase("Evento: ", TIMES_ROMAN_BOLD));
            nomeCell.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell idRadiocalcolatoCell = new PdfPCell(new Phrase(evento, TIMES_ROMAN));
            nomeNaveCell.HorizontalAlignment = Element.ALIGN_LEFT;

            nomeeRadio.AddCell(nomeCell);
            nomeeRadio.AddCell(nomeNaveCell);
            nomeeRadio.AddCell(idRadioeCell);
            nomeeRadio.AddCell(idRadiocalcolatoCell);

            pdf.Add(nomeeRadio);



            PdfPTable tableIdUeMiBandiera = new PdfPTable(6);
            var widthsIdUeMiBandiera = new float[] { 10f, 15f, 10f, 15f, 10f, 15f };
            tableIdUeMiBandiera.SetTotalWidth(widthsIdUeMiBandiera);
            tableIdUeMiBandiera.WidthPercentage = 85;

            PdfPCell idUECell = new PdfPCell(new Phrase("Longitudine: ", TIMES_ROMAN_BOLD));
            nomeCell.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell idUEvalore = new PdfPCell(new Phrase(longitudine, TIMES_ROMAN));
            nomeNaveCell.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell numeroMICell = new PdfPCell(new Phrase("Latitudine: ", TIMES_ROMAN_BOLD));
            numeroMICell.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell numeroMIValore = new PdfPCell(new Phrase(latitudine, TIMES_ROMAN));
            numeroMIValore.HorizontalAlignment = Element.ALIGN_LEFT;

            // The value printed under "Sovranità:" is whatever the caller passes as
            // id_zona_sforzo.
            PdfPCell bandieraCell = new PdfPCell(new Phrase("Sovranità: ", TIMES_ROMAN_BOLD));
            bandieraCell.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell bandieraValore = new PdfPCell(new Phrase(id_zona_sforzo, TIMES_ROMAN));
            bandieraValore.HorizontalAlignment = Element.ALIGN_LEFT;

            tableIdUeMiBandiera.AddCell(idUECell);
            tableIdUeMiBandiera.AddCell(idUEvalore);
            tableIdUeMiBandiera.AddCell(numeroMICell);
            tableIdUeMiBandiera.AddCell(numeroMIValore);
            tableIdUeMiBandiera.AddCell(bandieraCell);
            tableIdUeMiBandiera.AddCell(bandieraValore);
            pdf.Add(tableIdUeMiBandiera);

            aggiungiRigaBianca10(ref pdf);

        }

        /// <summary>
        /// Writes a shorter vessel block: a title, a name and radio-id row, then an EU id and ICCAT
        /// row, with no flag, registration or master data.
        /// </summary>
        private void aggiungiCVTCVO(ref Document pdf, string nomeNave, string idRadio, string idUE, string icaat, string titolo)
        {

            PdfPCell cell = new PdfPCell(new Phrase("", TIMES_ROMAN_BOLD));
            cell = new PdfPCell(new Phrase(titolo, TIMES_ROMAN_BOLD)); ;
            cell.Border = 0;
            cell.HorizontalAlignment = Element.ALIGN_LEFT;
            var tableNave = new PdfPTable(1);
            tableNave.WidthPercentage = 85;
            tableNave.AddCell(cell);
            pdf.Add(tableNave);

            PdfPTable nomeeRadio = new PdfPTable(4);
            var widthsnomeeRadio = new float[] { 10f, 50f, 10f, 30f };
            nomeeRadio.SetTotalWidth(widthsnomeeRadio);
            nomeeRadio.WidthPercentage = 85;

            PdfPCell nomeCell = new PdfPCell(new Phrase("Nome: ", TIMES_ROMAN_BOLD));
            nomeCell.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell nomeNaveCell = new PdfPCell(new Phrase(nomeNave, TIMES_ROMAN));
            nomeNaveCell.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell idRadioeCell = new PdfPCell(new Phrase("ID Radio: ", TIMES_ROMAN_BOLD));
            nomeCell.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell idRadiocalcolatoCell = new PdfPCell(new Phrase(idRadio, TIMES_ROMAN));
            nomeNaveCell.HorizontalAlignment = Element.ALIGN_LEFT;

            nomeeRadio.AddCell(nomeCell);
            nomeeRadio.AddCell(nomeNaveCell);
            nomeeRadio.AddCell(idRadioeCell);
            nomeeRadio.AddCell(idRadiocalcolatoCell);

            pdf.Add(nomeeRadio);



            // Four columns at 3:15:3:15 sum to 36. Each label column gets 3/36 of 85%, about 7% of
            // the page, and each value column about 35%.
            PdfPTable tableIdUeMiBandiera = new PdfPTable(4);
            var widthsIdUeMiBandiera = new float[] { 3f, 15f, 3f, 15f};
            tableIdUeMiBandiera.SetTotalWidth(widthsIdUeMiBandiera);
            tableIdUeMiBandiera.WidthPercentage = 85;

            PdfPCell idUECell = new PdfPCell(new Phrase("ID UE: ", TIMES_ROMAN_BOLD));
            nomeCell.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell idUEvalore = new PdfPCell(new Phrase(idUE, TIMES_ROMAN));
            nomeNaveCell.HorizontalAlignment = Element.ALIGN_LEFT;

            // The ICCAT label is paired with the icaat parameter.
            PdfPCell numeroMICell = new PdfPCell(new Phrase("ICCAT: ", TIMES_ROMAN_BOLD));
            numeroMICell.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell numeroMIValore = new PdfPCell(new Phrase(icaat, TIMES_ROMAN));
            numeroMIValore.HorizontalAlignment = Element.ALIGN_LEFT;

     
            tableIdUeMiBandiera.AddCell(idUECell);
            tableIdUeMiBandiera.AddCell(idUEvalore);
            tableIdUeMiBandiera.AddCell(numeroMICell);
            tableIdUeMiBandiera.AddCell(numeroMIValore);
        
            pdf.Add(tableIdUeMiBandiera);

            aggiungiRigaBianca10(ref pdf);

        }

        /// <summary>
        /// Builds a single "Attrezzo:" row whose value is one text line, assembled from whichever
        /// gear fields are filled in. String.Equals is called on denom and ge, so a null value
        /// in either of these throws NullReferenceException. The optional parameters default to "",
        /// which leaves their parts out.
        /// </summary>
        private void aggiungiSezioneAttrezzo(ref Document pdf, string denom, string me, string qg, string tl, string ge, string tlf, string tlb, string tln, string larghAmi = "",string lunghAmi = "",string tipoMaglia ="")
        {
            // nCol goes up by two for each optional part appended to testo below. The two
            // doublings before the checks leave it at zero, so at the end it is twice the number
            // of optional parts present.
            int nCol = 0;
            PdfPCell denCell = new PdfPCell(new Phrase("", TIMES_ROMAN_BOLD));
            PdfPCell geCell = new PdfPCell(new Phrase("", TIMES_ROMAN_BOLD));
            PdfPCell meCell = new PdfPCell(new Phrase("", TIMES_ROMAN_BOLD));
            PdfPCell qgCell = new PdfPCell(new Phrase("", TIMES_ROMAN_BOLD));
            PdfPCell tlCell = new PdfPCell(new Phrase("", TIMES_ROMAN_BOLD));
            PdfPCell tlfCell = new PdfPCell(new Phrase("", TIMES_ROMAN_BOLD));

            PdfPCell attrezzoCell = new PdfPCell(new Phrase("Attrezzo: ", TIMES_ROMAN_BOLD));
            attrezzoCell.HorizontalAlignment = Element.ALIGN_LEFT;
            PdfPCell denGeCell = new PdfPCell();
            // testo collects the whole value as one string. If denom is empty it stays empty, so
            // the text can begin with a part's separator, for example "  Dim. Maglie (mm): 40".
            string testo = "";
            nCol = nCol + nCol;
            // The name appears alone when denom is set and ge is empty. When ge is set too, the
            // next line replaces this with "denom- ge".
            if (!(denom.Equals("")) && (ge.Equals(""))) testo = denom;
            if (!(denom.Equals("")) && !(ge.Equals(""))) testo = denom + "- " + ge;
            denGeCell.HorizontalAlignment = Element.ALIGN_LEFT;
            nCol = nCol + nCol;
            // Each optional part is appended only when present, in a fixed order: mesh size,
            // count, total length, hook width, hook length, mesh type, then trap line. For
            // example, denom "Rete", ge "", me "40", qg "" and tl "100" give "Rete  Dim. Maglie
            // (mm): 40  Lunghezza totale (m): 100", with nCol 4.
            if (!Utility_di_validazione.isEmpty(me))
            {
                testo = testo + "  Dim. Maglie (mm): " + me;
                nCol = nCol + 2;
            }

            if (!Utility_di_validazione.isEmpty(qg))
            {
                testo = testo + "  Numero ami/Nasse/Aste: " + qg;
                nCol = nCol + 2;
            }

            if (!Utility_di_validazione.isEmpty(tl))
            {
                testo = testo + "  Lunghezza totale (m): " + tl;
                nCol = nCol + 2;
            }
            // Hook width and length are skipped when they are empty or exactly "0", but other
            // spellings such as "0.0" still print. These parts use " -  " as separator, not the
            // two spaces used by the earlier parts.
            if((larghAmi !="") && (larghAmi != "0"))
            {
                testo = testo + " -  Larghezza Ami: " + larghAmi;
                nCol = nCol + 2;
            }
            if ((lunghAmi != "") && (lunghAmi != "0"))
            {
                testo = testo + " -  Lunghezz Ami: " + lunghAmi;
                nCol = nCol + 2;
            }
            // Mesh type is skipped only when it is empty, so a value of "0" is still printed.
            if(tipoMaglia !="")
            {
                testo = testo + " -  Tipo Maglia: " + tipoMaglia;
                nCol = nCol + 2;
            }



            // Only the exact string "S" turns on the trap-line part, which then prints tln and
            // tlb. Any other value, including "s", leaves the part out.
            if (tlf == "S")
            {
                testo = testo + "  Utilizzo Trap Line: SI - Numero: " + tln + " Lunghezza:" + tlb;
                nCol = nCol + 2;
            }

            // The finished string becomes a single regular-font cell, so all parts wrap together
            // inside the value column rather than each getting its own cell.
            denGeCell = new PdfPCell(new Phrase(testo , TIMES_ROMAN));

            // The test is true when two or more optional parts were added. Both branches build the
            // same two-column table at 10:45, so the row looks the same either way: the label
            // takes about 15.5% of the page and the value about 69.5%.
            if (nCol > 2)
            {
                PdfPTable tableAttrezzo = new PdfPTable(2);
                var widthsAttrezzo = new float[] { 10f, 45f };
                tableAttrezzo.SetTotalWidth(widthsAttrezzo);
                tableAttrezzo.WidthPercentage = 85;
                tableAttrezzo.AddCell(attrezzoCell);
                tableAttrezzo.AddCell(denGeCell);
                pdf.Add(tableAttrezzo);

            }
            else
            {
                PdfPTable tableAttrezzo = new PdfPTable(2);
                var widthsAttrezzo = new float[] { 10f, 45f };
                tableAttrezzo.SetTotalWidth(widthsAttrezzo);
                tableAttrezzo.WidthPercentage = 85;
                tableAttrezzo.AddCell(attrezzoCell);
                tableAttrezzo.AddCell(denGeCell);
                pdf.Add(tableAttrezzo);

            }

        }

        /// <summary>
        /// Writes one untitled row with date and time, latitude and longitude pairs. It does not
        /// call aggiungiRigaBianca10, so any spacing after the row is left to the caller.
        /// </summary>
        public void aggiungiSottoDichiarazioneCoordinate(ref Document pdf, string daTi, string lt, string lg)
        {
            PdfPCell CellHEDData = new PdfPCell(new Phrase("DATA E ORA: ", TIMES_ROMAN_BOLD));
            CellHEDData.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell CellDATA = new PdfPCell(new Phrase(daTi, TIMES_ROMAN));
            CellDATA.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell CellHEDLatitudine = new PdfPCell(new Phrase("Latitudine: ", TIMES_ROMAN_BOLD));
            CellHEDLatitudine.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell CellLatitud = new PdfPCell(new Phrase(lt, TIMES_ROMAN));
            CellLatitud.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell CellHedLongitud = new PdfPCell(new Phrase("Longitudine: ", TIMES_ROMAN_BOLD));
            CellHedLongitud.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell Celllongitud = new PdfPCell(new Phrase(lg, TIMES_ROMAN));
            Celllongitud.HorizontalAlignment = Element.ALIGN_LEFT;


            // Six equal columns at 80% width give each cell about 13.3% of the page. PdfPTable is
            // centred by default, so this row sits slightly inset from the 85% section tables.
            PdfPTable datiLatitudine = new PdfPTable(6);
            var widthsLatitudine = new float[] { 15f, 15f, 15f, 15f, 15f, 15f };
            datiLatitudine.SetTotalWidth(widthsLatitudine);
            datiLatitudine.WidthPercentage = 80;
            datiLatitudine.AddCell(CellHEDData);
            datiLatitudine.AddCell(CellDATA);

            datiLatitudine.AddCell(CellHEDLatitudine);
            datiLatitudine.AddCell(CellLatitud);

            datiLatitudine.AddCell(CellHedLongitud);
            datiLatitudine.AddCell(Celllongitud);


            pdf.Add(datiLatitudine);

        }


        /// <summary>
        /// Builds the same row as aggiungiSottoDichiarazioneCoordinate plus a fourth pair holding
        /// motivo, so eight cells share a single line.
        /// </summary>
        public void aggiungiSottoDichiarazioneCoordinatePerdita(ref Document pdf, string daTi, string lt, string lg, string motivo)
        {
            PdfPCell CellHEDData = new PdfPCell(new Phrase("DATA E ORA: ", TIMES_ROMAN_BOLD));
            CellHEDData.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell CellDATA = new PdfPCell(new Phrase(daTi, TIMES_ROMAN));
            CellDATA.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell CellHEDLatitudine = new PdfPCell(new Phrase("Latitudine: ", TIMES_ROMAN_BOLD));
            CellHEDLatitudine.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell CellLatitud = new PdfPCell(new Phrase(lt, TIMES_ROMAN));
            CellLatitud.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell CellHedLongitud = new PdfPCell(new Phrase("Longitudine: ", TIMES_ROMAN_BOLD));
            CellHedLongitud.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell Celllongitud = new PdfPCell(new Phrase(lg, TIMES_ROMAN));
            Celllongitud.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell CellHEDMotivo = new PdfPCell(new Phrase("Motivo: ", TIMES_ROMAN_BOLD));
            CellHEDMotivo.HorizontalAlignment = Element.ALIGN_LEFT;

            PdfPCell CellMotivo = new PdfPCell(new Phrase(motivo, TIMES_ROMAN));
            CellMotivo.HorizontalAlignment = Element.ALIGN_LEFT;

            // Eight equal columns at 80% give each cell 10% of the page, narrower than the 13.3%
            // of the six-column row, so long dates or reasons wrap sooner.
            PdfPTable datiLatitudine = new PdfPTable(8);
            var widthsLatitudine = new float[] { 15f, 15f, 15f, 15f, 15f, 15f , 15f , 15f};
            datiLatitudine.SetTotalWidth(widthsLatitudine);
            datiLatitudine.WidthPercentage = 80;
            datiLatitudine.AddCell(CellHEDData);
            datiLatitudine.AddCell(CellDATA);

            datiLatitudine.AddCell(CellHEDLatitudine);
            datiLatitudine.AddCell(CellLatitud);

            datiLatitudine.AddCell(CellHedLongitud);
            datiLatitudine.AddCell(Celllongitud);

            datiLatitudine.AddCell(CellHEDMotivo);
            datiLatitudine.AddCell(CellMotivo);

            pdf.Add(datiLatitudine);

        }

    }
}
