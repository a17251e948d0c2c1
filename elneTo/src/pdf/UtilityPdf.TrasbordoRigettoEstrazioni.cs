/*
 * Part of the UtilityPdf class that writes transshipment, discard, bluefin-tuna transfer,
 * effort-zone and third-country entry/exit sections into an iTextSharp Document, together with the
 * data-extraction helpers those sections read from. Each aggiungi method gets a DataSet from an
 * estrai helper or directly from a data-layer class. It reads columns from Tables[0] row by row
 * and passes formatted strings to shared writers such as aggiungiTitoloSottodichiarazione and
 * aggiungiRigaBianca10. The Document is passed by ref through every writer, so content lands in
 * the PDF strictly in call order. The instance field ir and the App.GB settings decide which rows
 * are fetched and whether some declarations are written at all. Most failures are rethrown as a
 * new Exception with a prefixed message, while the two list queries show a message box instead.
 */
using elneTo.businessLayer;
using elneTo.core;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using elneTo.pdf;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Data;
using System.Windows;

namespace elneTo.pdf
{
    partial class UtilityPdf : PdfPageEventHelper
    {
        /// <summary>
        /// Writes one bluefin-tuna detail block per transferred-tuna row for progr, each followed
        /// by a blank line. If aggiungiSezione rejects the data set, nothing is written, not even
        /// the title. Quantity (NQ) and weight (WT) go through ConverteDaObjectToStringaDecimal,
        /// while the other columns are copied as plain text. Empty strings fill the section
        /// writer's last four parameters.
        /// </summary>
        private void aggiungiSpecieTrasferimentoTR(ref Document pdf, string progr)
        {
            DataSet dsSpecie = this.estraiSpecieTrasferimentoTR(progr);
            if (this.aggiungiSezione(dsSpecie))
            {
                aggiungiTitoloSottodichiarazione(ref pdf, "Dettaglio tonni rossi trasferiti");
                for (int i = 0; i < dsSpecie.Tables[0].Rows.Count; i++)
                {
                    string bQuantita = Utility.ConverteDaObjectToStringaDecimal(dsSpecie.Tables[0].Rows[i]["NQ"]);
                    string nSpecie = dsSpecie.Tables[0].Rows[i]["NB"].ToString();
                    string sesso = dsSpecie.Tables[0].Rows[i]["S6"].ToString();
                    string L = dsSpecie.Tables[0].Rows[i]["S8"].ToString();
                    string kg = Utility.ConverteDaObjectToStringaDecimal(dsSpecie.Tables[0].Rows[i]["WT"]);
                    string tagliaFormattata = dsSpecie.Tables[0].Rows[i]["NF"].ToString();
                    string codGear = dsSpecie.Tables[0].Rows[i]["GE"].ToString();
                    aggiungiSezioneSpecieTonnoRosso(ref pdf, bQuantita, nSpecie, sesso, L, kg, tagliaFormattata, codGear, "", "", "", "");
                    aggiungiRigaBianca10(ref pdf);
                }
            }
        }
        /// <summary>
        /// Writes the transfer type, then the tug, the destination company and, if given, the cage,
        /// each under its own subtitle and separated by blank lines. The transfer type comes from
        /// the caller's rtTrasferimentoTR, turned into a description by
        /// Utility.GetDescTrasferimento. All other values come from the tug query for this.ir and
        /// progr.
        /// </summary>
        private void aggiungiInfoRimorchiatoreTrasferimento(ref Document pdf, string progr, string rtTrasferimentoTR, string gabbia)
        {
            //select nome rimorchiatore
            DataSet dsInfoRimorchiatore = this.estraiInfoRimorchiatoreTrasferimentoTR(this.ir, progr);
            // Only the first row of the query is read. Extra rows are ignored, and the whole block
            // is skipped when aggiungiSezione rejects the data set.
            if (this.aggiungiSezione(dsInfoRimorchiatore))
            {
                string nomeRimore = dsInfoRimorchiatore.Tables[0].Rows[0]["NA2"].ToString();
                string codIccatRimore = dsInfoRimorchiatore.Tables[0].Rows[0]["IN2"].ToString();
                string nomeImpDestinazione = dsInfoRimorchiatore.Tables[0].Rows[0]["FN"].ToString();
                string codIccatFImpDestinazione = dsInfoRimorchiatore.Tables[0].Rows[0]["FI"].ToString();
                string matricolaRimo = dsInfoRimorchiatore.Tables[0].Rows[0]["MT_RIMO"].ToString();

                PdfPCell cellaTipoTrasferimento = new PdfPCell(new Phrase("Trasferimento verso: ", TIMES_ROMAN_BOLD));
                cellaTipoTrasferimento.HorizontalAlignment = Element.ALIGN_LEFT;
                PdfPCell cellaValTipoTrasferimento = new PdfPCell(new Phrase(Utility.GetDescTrasferimento(rtTrasferimentoTR), TIMES_ROMAN));
                cellaValTipoTrasferimento.HorizontalAlignment = Element.ALIGN_LEFT;

                // SetTotalWidth with 50 and 10 fixes the column ratio at 5:1, so the label column
                // gets five sixths of the table. WidthPercentage then stretches the table to 85%
                // of the page width.
                PdfPTable tabella = new PdfPTable(2);
                float[] widths = new float[] { 50f, 10f };
                tabella.SetTotalWidth(widths);
                tabella.WidthPercentage = 85;

                tabella.AddCell(cellaTipoTrasferimento);
                tabella.AddCell(cellaValTipoTrasferimento);
                pdf.Add(tabella);
                aggiungiRigaBianca10(ref pdf);
                aggiungiTitoloSottodichiarazione(ref pdf, "Nave rimorchiatrice");
                PdfPCell cellaNomeRimore = new PdfPCell(new Phrase("Nome: ", TIMES_ROMAN_BOLD));
                cellaNomeRimore.HorizontalAlignment = Element.ALIGN_LEFT;
                PdfPCell cellaValNomeRimore = new PdfPCell(new Phrase(nomeRimore, TIMES_ROMAN));
                cellaValNomeRimore.HorizontalAlignment = Element.ALIGN_LEFT;

                PdfPCell cellaCodIccatRimore = new PdfPCell(new Phrase("Codice ICCAT: ", TIMES_ROMAN_BOLD));
                cellaCodIccatRimore.HorizontalAlignment = Element.ALIGN_LEFT;
                PdfPCell cellaValCodIccatRimore = new PdfPCell(new Phrase(codIccatRimore, TIMES_ROMAN));
                cellaValCodIccatRimore.HorizontalAlignment = Element.ALIGN_LEFT;

                PdfPCell cellaMatricolaRimore = new PdfPCell(new Phrase("Matricola: ", TIMES_ROMAN_BOLD));
                cellaMatricolaRimore.HorizontalAlignment = Element.ALIGN_LEFT;
                PdfPCell cellaValMatricolaRimore = new PdfPCell(new Phrase(matricolaRimo, TIMES_ROMAN));
                cellaValMatricolaRimore.HorizontalAlignment = Element.ALIGN_LEFT;

                // Six columns hold the three label/value pairs (name, ICCAT code, registration
                // number) on a single row. Each table in this method receives exactly as many
                // cells as it has columns, so every table renders as one complete row.
                PdfPTable tabellaRimorchiatore = new PdfPTable(6);
                tabellaRimorchiatore.WidthPercentage = 85;
                tabellaRimorchiatore.AddCell(cellaNomeRimore);
                tabellaRimorchiatore.AddCell(cellaValNomeRimore);
                tabellaRimorchiatore.AddCell(cellaCodIccatRimore);
                tabellaRimorchiatore.AddCell(cellaValCodIccatRimore);
                tabellaRimorchiatore.AddCell(cellaMatricolaRimore);
                tabellaRimorchiatore.AddCell(cellaValMatricolaRimore);
                pdf.Add(tabellaRimorchiatore);
                aggiungiRigaBianca10(ref pdf);
                aggiungiTitoloSottodichiarazione(ref pdf, "Azienda di destinazione");
                PdfPCell cellaNomeImpDestinazione = new PdfPCell(new Phrase("Nome: ", TIMES_ROMAN_BOLD));
                cellaNomeImpDestinazione.HorizontalAlignment = Element.ALIGN_LEFT;
                PdfPCell cellaValNomeImp = new PdfPCell(new Phrase(nomeImpDestinazione, TIMES_ROMAN));
                cellaValNomeImp.HorizontalAlignment = Element.ALIGN_LEFT;

                PdfPCell cellaCodIccatImpDestinazione = new PdfPCell(new Phrase("Codice ICCAT: ", TIMES_ROMAN_BOLD));
                cellaCodIccatImpDestinazione.HorizontalAlignment = Element.ALIGN_LEFT;
                PdfPCell cellaValCodIccatImp = new PdfPCell(new Phrase(codIccatFImpDestinazione, TIMES_ROMAN));
                cellaValCodIccatImp.HorizontalAlignment = Element.ALIGN_LEFT;


                // Four columns hold the two label/value pairs for the destination company's name
                // and ICCAT code.
                PdfPTable tabellaDestinazione = new PdfPTable(4);
                tabellaDestinazione.WidthPercentage = 85;
                tabellaDestinazione.AddCell(cellaNomeImpDestinazione);
                tabellaDestinazione.AddCell(cellaValNomeImp);
                tabellaDestinazione.AddCell(cellaCodIccatImpDestinazione);
                tabellaDestinazione.AddCell(cellaValCodIccatImp);
                pdf.Add(tabellaDestinazione);

                // The cage table is written only when the caller passes a non-empty gabbia. An
                // empty string skips both the subtitle and the blank line before it.
                if (gabbia != "")
                {
                    aggiungiRigaBianca10(ref pdf);
                    aggiungiTitoloSottodichiarazione(ref pdf, "Gabbia");
                    PdfPCell cellaMatricolaGabbia = new PdfPCell(new Phrase("Matricola: ", TIMES_ROMAN_BOLD));
                    cellaMatricolaGabbia.HorizontalAlignment = Element.ALIGN_LEFT;
                    PdfPCell cellaValGabbia = new PdfPCell(new Phrase(gabbia, TIMES_ROMAN));
                    cellaValGabbia.HorizontalAlignment = Element.ALIGN_LEFT;

                    PdfPTable tabellaGabbia = new PdfPTable(2);
                    tabellaGabbia.WidthPercentage = 85;
                    tabellaGabbia.AddCell(cellaMatricolaGabbia);
                    tabellaGabbia.AddCell(cellaValGabbia);
                    pdf.Add(tabellaGabbia);
                }
            }
        }
        /// <summary>
        /// Writes one header, one vessel-info section and the species list for each transshipment
        /// row that estraiTrasbordo returns for this.ir and progr. A single separator follows the
        /// last row.
        /// </summary>
        private void aggiungiDichiarazioneTrasbordo(ref Document pdf, string progr)
        {
            try
            {
                // Turns the two-letter country codes in TC and FC into names through
                // selectNomeBySigla for the vessel-info sections below.
                DL_MV2J_PAES dlpaes = new DL_MV2J_PAES();
                DataSet ds = this.estraiTrasbordo(this.ir, progr);
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string port = "";
                    string lat = "";
                    string lon = "";
                    string da_ti = ds.Tables[0].Rows[i]["DA_TI"].ToString();
                    string po = ds.Tables[0].Rows[i]["PO"].ToString();
                    string irTrasbordoCedente = ds.Tables[0].Rows[i]["IRT"].ToString();
                    string idRadioCedente = ds.Tables[0].Rows[i]["TT"].ToString();
                    string paeseCedente = ds.Tables[0].Rows[i]["TC"].ToString();
                    string irNaveRicevente = ds.Tables[0].Rows[i]["RF"].ToString();
                    string idRadioRicevente = ds.Tables[0].Rows[i]["TF"].ToString();
                    string paeseRicevente = ds.Tables[0].Rows[i]["FC"].ToString();
                    bool flag_tonnoRosso = (ds.Tables[0].Rows[i]["FLAG_TONNOROSSO"].ToString().Equals("1"));

                    // A transshipment in port gets a port header, with the port resolved from PO
                    // by Utility.GetPorto. When PO is empty, the header uses the LT/LG coordinates
                    // instead, converted by GPS.ConvertiCoordinate.
                    if (!Utility_di_validazione.isEmpty(po))
                    {
                        port = Utility.GetPorto(po);
                        aggiungiIntestazioneDichiarazionePorto(ref pdf,
                                                        "trasbordo", da_ti, port);
                        aggiungiRigaBianca10(ref pdf);
                    }
                    else
                    {
                        lat = ds.Tables[0].Rows[i]["LT"].ToString();
                        lon = ds.Tables[0].Rows[i]["LG"].ToString();
                        string latGMS, lonGMS;
                        // The converter takes longitude before latitude but outputs latitude
                        // before longitude. The header call then takes longitude first, so these
                        // three argument orders must stay matched.
                        GPS.ConvertiCoordinate(lon, lat, out latGMS, out lonGMS);
                        aggiungiIntestazioneDichiarazioneCoordinate(ref pdf,
                                                    "trasbordo", da_ti, lonGMS, latGMS);
                        aggiungiRigaBianca10(ref pdf);
                    }

                    // The comparison ignores case through ToUpper. When this.ir is the giving
                    // vessel (IRT), the section is filled with the counterpart's IR, radio id and
                    // country from RF/TF/FC. The next check does the reverse with IRT/TT/TC. If ir
                    // matches both, both sections are written.
                    if (this.ir.ToUpper().Equals(irTrasbordoCedente.ToUpper()))
                    {
                        aggiungiSezioneInfoNave(ref pdf, "info nave cedente", irNaveRicevente, idRadioRicevente, dlpaes.selectNomeBySigla(paeseRicevente));
                    }
                    if (this.ir.ToUpper().Equals(irNaveRicevente.ToUpper()))
                    {
                        aggiungiSezioneInfoNave(ref pdf, "info nave ricevente", irTrasbordoCedente, idRadioCedente, dlpaes.selectNomeBySigla(paeseCedente));
                    }

                    aggiungiRigaBianca10(ref pdf);
                    // The species list is queried by progr alone, so each transshipment row in the
                    // loop writes the species list for the same progr.
                    aggiungiSpecieTrasbordo(ref pdf, progr);
                    aggiungiRigaBianca10(ref pdf);
                }
                separaDich(ref pdf);
            }
            catch (Exception e)
            {
                // Only the inner exception's message is kept, appended directly after the prefix.
                // The original exception is not attached to the new one.
                throw new Exception("Dichiarazione trasbordo in errore" + e.Message);
            }
        }
        /// <summary>
        /// Lists transshipped species for progr under one subtitle. A row whose species code is
        /// exactly "BFT" writes a summary section labelled "Tonno Rosso" followed by the full
        /// bluefin detail. Any other code writes only the summary with the NAME column. Both
        /// branches then append the product presentation for that species, looked up by progr, SN
        /// and PROGR_SN.
        /// </summary>
        private void aggiungiSpecieTrasbordo(ref Document pdf, string progr)
        {
            DataSet ds = this.estraiSpecieTrasbordo(progr);
            if (this.aggiungiSezione(ds))
            {
                aggiungiTitoloSottodichiarazione(ref pdf, "Specie Trasbordate");
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string specieCode = ds.Tables[0].Rows[i]["SN"].ToString();
                    string gear = ds.Tables[0].Rows[i]["GE"].ToString();
                    if (specieCode.Equals("BFT"))
                    {
                        string mtFormattata = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["WT"]);
                        string tagliaFormattata = ds.Tables[0].Rows[i]["NF"].ToString();
                        string bQuantita = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["NQ"]);
                        string nSpecie = ds.Tables[0].Rows[i]["NB"].ToString();
                        string sesso = ds.Tables[0].Rows[i]["S6"].ToString();
                        string L = ds.Tables[0].Rows[i]["S8"].ToString();


                        string progrSn = ds.Tables[0].Rows[i]["PROGR_SN"].ToString();
                        // For bluefin rows the same formatted WT value is used twice: as the
                        // summary weight here and as the weight argument of the detail section on
                        // the next line.
                        aggiungiSezioneSpecieNoTonnoRosso(ref pdf, "Tonno Rosso", mtFormattata, gear);
                        aggiungiSezioneSpecieTonnoRosso(ref pdf, bQuantita, nSpecie, sesso, L, mtFormattata, tagliaFormattata, gear, "", "", "", "");
                        aggiungiRigaBianca10(ref pdf);
                        aggiungiPresentazioneTrasbordo(ref pdf, progr, specieCode, progrSn);
                        aggiungiRigaBianca10(ref pdf);
                    }
                    else
                    {
                        string nomeSpecie = ds.Tables[0].Rows[i]["NAME"].ToString();
                        string mtFormattata = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["WT"]);
                        string progrSn = ds.Tables[0].Rows[i]["PROGR_SN"].ToString();

                        aggiungiSezioneSpecieNoTonnoRosso(ref pdf, nomeSpecie, mtFormattata, gear);
                        aggiungiRigaBianca10(ref pdf);
                        aggiungiPresentazioneTrasbordo(ref pdf, progr, specieCode, progrSn);
                        aggiungiRigaBianca10(ref pdf);
                    }
                }
            }
        }
        /// <summary>
        /// Bluefin-only variant of the transshipment species list. Every row is written as a
        /// bluefin detail block plus its presentation, with no summary section. It calls
        /// DL_MV2JTSPE directly rather than estraiSpecieTrasbordo, so a query failure surfaces
        /// without the added message prefix.
        /// </summary>
        private void aggiungiSpecieTrasbordoTonnoRosso(ref Document pdf, string progr)
        {
            DL_MV2JTSPE dlmv2Tspe = new DL_MV2JTSPE();
            DataSet dsSpecie = dlmv2Tspe.selectSpecieTrasbordo(progr);

            if (this.aggiungiSezione(dsSpecie))
            {
                aggiungiTitoloSottodichiarazione(ref pdf, "Specie Trasbordate");
                for (int i = 0; i < dsSpecie.Tables[0].Rows.Count; i++)
                {
                    string specieCode = dsSpecie.Tables[0].Rows[i]["SN"].ToString();
                    string gear = dsSpecie.Tables[0].Rows[i]["GE"].ToString();
                    string mtFormattata = Utility.ConverteDaObjectToStringaDecimal(dsSpecie.Tables[0].Rows[i]["WT"]);
                    string tagliaFormattata = dsSpecie.Tables[0].Rows[i]["NF"].ToString();
                    string bQuantita = Utility.ConverteDaObjectToStringaDecimal(dsSpecie.Tables[0].Rows[i]["NQ"]);
                    string nSpecie = dsSpecie.Tables[0].Rows[i]["NB"].ToString();
                    string sesso = dsSpecie.Tables[0].Rows[i]["S6"].ToString();
                    string L = dsSpecie.Tables[0].Rows[i]["S8"].ToString();
                    string progrSn = dsSpecie.Tables[0].Rows[i]["PROGR_SN"].ToString();


                    aggiungiSezioneSpecieTonnoRosso(ref pdf, bQuantita, nSpecie, sesso, L, mtFormattata, tagliaFormattata, gear, "", "", "", "");
                    aggiungiRigaBianca10(ref pdf);

                    aggiungiPresentazioneTrasbordo(ref pdf, progr, specieCode, progrSn);
                    aggiungiRigaBianca10(ref pdf);
                }
            }
        }
        /// <summary>
        /// Writes the presentation subtitle before checking the data. The title therefore appears
        /// even when aggiungiSezione rejects the data set and no presentation rows follow.
        /// </summary>
        private void aggiungiPresentazioneTrasbordo(ref Document pdf, string progr, string codiSpecie, string progrSn)
        {
            DataSet dsSpecie = this.estraiPresentazioneTrasbordo(progr, codiSpecie, progrSn);
            aggiungiTitoloSottodichiarazione(ref pdf, "Presentazione Specie Trasbordo");
            if (this.aggiungiSezione(dsSpecie))
            {
                for (int i = 0; i < dsSpecie.Tables[0].Rows.Count; i++)
                {
                    // Freshness, preservation, packaging, presentation, CF, product name (NN),
                    // species code (AW) and product weight (WT_PRO) are passed in that order. Only
                    // WT_PRO is numerically formatted, and the final empty string fills the
                    // section's last parameter.
                    string freschezza = dsSpecie.Tables[0].Rows[i]["FRESCHEZZA"].ToString();
                    string conservazione = dsSpecie.Tables[0].Rows[i]["CONSERVAZIONE"].ToString();
                    string imballaggio = dsSpecie.Tables[0].Rows[i]["IMBALLAGGIO"].ToString();
                    string preparazione = dsSpecie.Tables[0].Rows[i]["PRESENTAZIONE"].ToString();
                    string cf = dsSpecie.Tables[0].Rows[i]["CF"].ToString();
                    string nomeProdotto = dsSpecie.Tables[0].Rows[i]["NN"].ToString();
                    string codiceSpecie = dsSpecie.Tables[0].Rows[i]["AW"].ToString();
                    string mtProd = Utility.ConverteDaObjectToStringaDecimal(dsSpecie.Tables[0].Rows[i]["WT_PRO"]);
                    aggiungiSezionePresentazione(ref pdf, freschezza, conservazione, imballaggio, preparazione, cf,
                                            nomeProdotto, codiceSpecie, mtProd, "");
                    aggiungiRigaBianca10(ref pdf);
                }
            }
        }
        /// <summary>
        /// Writes a coordinate header and the discarded-species list for each discard row for
        /// progr, then one separator after the loop. Unlike transshipment, discards have no port
        /// branch: LT/LG are always converted and shown.
        /// </summary>
        private void aggiungiDichiarazioneRigetto(ref Document pdf, string progr)
        {
            try
            {
                DataSet ds = this.estraiRigettoInMare(progr);
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string da_ti = ds.Tables[0].Rows[i]["DA_TI"].ToString();
                    string lat = ds.Tables[0].Rows[i]["LT"].ToString();
                    string lon = ds.Tables[0].Rows[i]["LG"].ToString();
                    string latGMS, lonGMS;
                    GPS.ConvertiCoordinate(lon, lat, out latGMS, out lonGMS);

                    aggiungiIntestazioneDichiarazioneCoordinate(ref pdf, "rigetto", da_ti, lonGMS, latGMS);
                    aggiungiRigaBianca10(ref pdf);
                    // The species list is queried by progr only, so several discard rows under one
                    // progr repeat the same species list.
                    aggiungiSpecieRigetto(ref pdf, progr);
                    aggiungiRigaBianca10(ref pdf);
                }
                separaDich(ref pdf);
            }
            catch (Exception e)
            {
                throw new Exception("Dichiarazione rigetto in errore" + e.Message);
            }
        }
        /// <summary>
        /// Writes one effort-zone block per zone row. Each block holds a header with date, event,
        /// converted coordinates and the zone id, then the catches sent for that date, then its own
        /// separator. An empty cod_invio selects all zones, while a non-empty one selects only the
        /// zones for that code. The early return fires only when tonnoRosso is "1" and the flag is
        /// exactly "N"; any other flag value lets the declaration be written.
        /// </summary>
        private void aggiungiDichiarazioneZonaDiSforzo(ref Document pdf, string cod_invio)
        {
            // SE LA SPECIE OGGETTO DI PESCA È IL TONNO ROSSO E NELLA TABELLA DEI PARAMETRI NON RISULTA ATTIVA 
            // L' ABILITAZIONE ALLA TRACCIATURA DELLE ZONE DI SFORZO SALTA IL PDF 
            if (App.GB.tonnoRosso == "1" && App.GB.abilitazioneTracciaturaZSTonnoRosso == "N") return;

            try
            {
                DL_MV2J_GSA dlmv2gsa = new DL_MV2J_GSA();
                DataSet ds;
                if (cod_invio == "")
                    ds = dlmv2gsa.RestituisceZoneDiSforzo();
                else
                    ds = dlmv2gsa.RestituisceZonaDiSforzoCodice(cod_invio);


                DL_MV2J_FAR dlmv2far = new DL_MV2J_FAR();
                DataSet ds2;

                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string da_ti = ds.Tables[0].Rows[i]["da_ti"].ToString();
                    string evento = ds.Tables[0].Rows[i]["evento"].ToString();
                    string idZonaSforzo = ds.Tables[0].Rows[i]["id_zona_sforzo"].ToString();
                    string lon = ds.Tables[0].Rows[i]["longitudine"].ToString();
                    string lat = ds.Tables[0].Rows[i]["latitudine"].ToString();
                    string gsa = ds.Tables[0].Rows[i]["codice_gsa"].ToString();
                    string fao = ds.Tables[0].Rows[i]["codice_fao"].ToString();
                    string strLat = "";
                    string strLon = "";

                    GPS.ConvertiCoordinate(lon, lat, out strLat, out strLon);
                    //intestazione
                    aggiungiZonaDiSforzo(ref pdf, da_ti, evento, strLat, strLon, "ZONA DI SFORZO", idZonaSforzo);
                    aggiungiRigaBianca10(ref pdf);

                    // Looks up the catches linked to the current departure code and to the row's
                    // da_ti, formatted by Utility.getDataFormattata. The first argument is the
                    // literal "0".
                    ds2 = dlmv2far.selectPescataInviata("0", App.GB.codiceUnivocoPartenza, Utility.getDataFormattata(ds.Tables[0].Rows[i]["da_ti"]));
                    // Checking Tables.Count first avoids indexing Tables[0] on a data set with no
                    // tables. With no tables or no rows, the catch list is skipped and only the
                    // header and separator remain.
                    if (ds2.Tables.Count != 0 && ds2.Tables[0].Rows.Count != 0)
                    {
                        String pescateInviate = "";
                        for (int j = 0; j < ds2.Tables[0].Rows.Count; j++)
                        {
                            // Each new PROGR is put in front of the list, so the ids end up in
                            // reverse row order. For example, rows 5, 7 and 9 build "5", then
                            // "7,5", then "9,7,5".
                            if (pescateInviate == "")
                                pescateInviate = ds2.Tables[0].Rows[j]["PROGR"].ToString();
                            else
                                pescateInviate = ds2.Tables[0].Rows[j]["PROGR"].ToString() + "," + pescateInviate;

                        }
                        // The comma-separated PROGR list is passed together with the row's GSA and
                        // FAO codes, so the catches are grouped under that zone's areas.
                        this.aggiungiListaPescatoGroup(ref pdf, pescateInviate, gsa, fao);
                        this.aggiungiRigaBianca10(ref pdf);

                    }
                    // The separator sits inside the loop, so every zone gets its own separator.
                    // Transshipment and discard declarations write just one separator after all
                    // their rows.
                    separaDich(ref pdf);

                }
            }
            catch (Exception e)
            {
                throw new Exception("Dichiarazione Zona di Sforzo in errore" + e.Message);
            }
        }
        /// <summary>
        /// Same layout as the effort-zone declaration, but for third-country entry/exit events. The
        /// header shows the sov_water_label value instead of a zone id, and the same bluefin early
        /// return applies.
        /// </summary>
        private void aggiungiDichiarazioneInOut(ref Document pdf, string cod_invio, string progr)
        {
            // SE LA SPECIE OGGETTO DI PESCA È IL TONNO ROSSO E NELLA TABELLA DEI PARAMETRI NON RISULTA ATTIVA 
            // L' ABILITAZIONE ALLA TRACCIATURA DELLE ZONE DI SFORZO SALTA IL PDF 
            if (App.GB.tonnoRosso == "1" && App.GB.abilitazioneTracciaturaZSTonnoRosso == "N") return;

            try
            {
                DL_MV2J_GSA dlmv2gsa = new DL_MV2J_GSA();
                DataSet ds = null;
                // A non-empty progr takes precedence over cod_invio. When both are empty, no query
                // runs and ds stays null, so callers must supply at least one of them.
                if (progr != "")
                    ds = dlmv2gsa.RestituisceInOutProgr(progr);
                else if (cod_invio != "")
                    ds = dlmv2gsa.RestituisceInOutCodice(cod_invio);
                DL_MV2J_FAR dlmv2far = new DL_MV2J_FAR();
                DataSet ds2;

                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string da_ti = ds.Tables[0].Rows[i]["da_ti"].ToString();
                    string evento = ds.Tables[0].Rows[i]["evento"].ToString();
                    string sov = ds.Tables[0].Rows[i]["sov_water_label"].ToString();
                    string lon = ds.Tables[0].Rows[i]["longitudine"].ToString();
                    string lat = ds.Tables[0].Rows[i]["latitudine"].ToString();
                    string gsa = ds.Tables[0].Rows[i]["codice_gsa"].ToString();
                    string fao = ds.Tables[0].Rows[i]["codice_fao"].ToString();
                    string strLat = "";
                    string strLon = "";

                    GPS.ConvertiCoordinate(lon, lat, out strLat, out strLon);
                    //intestazione
                    aggiungiIngessoUscita(ref pdf, da_ti, evento, strLat, strLon, "INGRESSO/USCITA PAESI TERZI", sov);
                    aggiungiRigaBianca10(ref pdf);

                    // Catches are matched by the event's date and the current departure code
                    // exactly as for effort zones. The PROGR list below is likewise built in
                    // reverse row order.
                    ds2 = dlmv2far.selectPescataInviata("0", App.GB.codiceUnivocoPartenza, Utility.getDataFormattata(ds.Tables[0].Rows[i]["da_ti"]));
                    if (ds2.Tables.Count != 0 && ds2.Tables[0].Rows.Count != 0)
                    {
                        String pescateInviate = "";
                        for (int j = 0; j < ds2.Tables[0].Rows.Count; j++)
                        {
                            if (pescateInviate == "")
                                pescateInviate = ds2.Tables[0].Rows[j]["PROGR"].ToString();
                            else
                                pescateInviate = ds2.Tables[0].Rows[j]["PROGR"].ToString() + "," + pescateInviate;

                        }
                        this.aggiungiListaPescatoGroup(ref pdf, pescateInviate, gsa, fao);
                        this.aggiungiRigaBianca10(ref pdf);

                    }
                    separaDich(ref pdf);

                }
            }
            catch (Exception e)
            {
                throw new Exception("Dichiarazione In/Out paesi terzi in errore" + e.Message);
            }
        }
        /// <summary>
        /// Writes one discard section per species row, passing name, formatted weight, gear and the
        /// DESC_SOTTOTAGLIA description. No blank line is added between species, unlike the other
        /// species lists in this file.
        /// </summary>
        private void aggiungiSpecieRigetto(ref Document pdf, string progr)
        {
            DataSet dsSpecie = this.estraiSpecieRigetto(progr);
            if (this.aggiungiSezione(dsSpecie))
            {
                aggiungiTitoloSottodichiarazione(ref pdf, "Specie rigettate");
                for (int i = 0; i < dsSpecie.Tables[0].Rows.Count; i++)
                {
                    string nomeSpecie = dsSpecie.Tables[0].Rows[i]["NAME"].ToString();
                    string mtFormattata = Utility.ConverteDaObjectToStringaDecimal(dsSpecie.Tables[0].Rows[i]["WT"]);
                    string gear = dsSpecie.Tables[0].Rows[i]["GE"].ToString();
                    string desc = dsSpecie.Tables[0].Rows[i]["DESC_SOTTOTAGLIA"].ToString();
                    aggiungiSezioneSpecieRigettoNoTonnoRosso(ref pdf, nomeSpecie, mtFormattata, gear, desc);
                }
            }
        }
        /// <summary>
        /// Returns the row set that DL_MV2J_COM.select gives for the code cf. Errors are not caught
        /// here.
        /// </summary>
        public DataSet estraiComandante(string cf)
        {
            DL_MV2J_COM dl = new DL_MV2J_COM();
            DataSet ds = dl.select(cf);
            return ds;
        }
        /// <summary>
        /// Returns the data set from DL_MV2JANAG.select. Errors are not caught here.
        /// </summary>
        public DataSet estraiPeschereccio(string ir)
        {
            DL_MV2JANAG dl = new DL_MV2JANAG();
            DataSet ds = dl.select();
            return ds;
        }

        #region PDF FUNCTION

        #region Preparazione pdf        
        /// <summary>
        /// Single-date overload: passes the same dataInvio as both arguments of selectListaDichPdf.
        /// A failure is shown in a warning message box, and an empty DataSet is returned, so
        /// callers get no exception.
        /// </summary>
        private DataSet selectListaDichPdf(string dataInvio)
        {
            DataSet ds = new DataSet();

            try
            {
                DL_CONSULTAZIONE dl = new DL_CONSULTAZIONE();
                ds = dl.selectListaDichPdf(dataInvio, dataInvio);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            return ds;

        }
        /// <summary>
        /// Two-date overload with the same error handling: a failure shows a message box and leaves
        /// ds as the empty DataSet created above.
        /// </summary>
        private DataSet selectListaDichPdf(string dataInvio, string dataInvio2)
        {
            DataSet ds = new DataSet();

            try
            {
                DL_CONSULTAZIONE dl = new DL_CONSULTAZIONE();
                ds = dl.selectListaDichPdf(dataInvio, dataInvio2);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
            }
            return ds;

        }
        #endregion        
        
        #endregion

        #region Metodi per estrazione dati
        /// <summary>
        /// Fetches the discard rows for this.ir and progr. Any failure is rethrown with a
        /// discard-specific prefix, and only the original message is kept.
        /// </summary>
        private DataSet estraiRigettoInMare(String progr)
        {
            DataSet ds = new DataSet();
            try
            {

                DL_MV2J_DIS dlmv2dis = new DL_MV2J_DIS();
                ds = dlmv2dis.selectRigetto(this.ir, progr);
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante il recupero del rigetto in mare  Errore:" + e.Message);
            }
            return ds;
        }
        /// <summary>
        /// Fetches the species of the discard declaration identified by progr. This is the source
        /// for aggiungiSpecieRigetto.
        /// </summary>
        private DataSet estraiSpecieRigetto(String progr)
        {
            DataSet ds = new DataSet();
            try
            {

                DL_MV2JSSPE dlmv2jspe = new DL_MV2JSSPE();
                //select per dichiarazione di rigetto
                ds = dlmv2jspe.selectListaSpecieRigetto(progr);
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante il recupero delle specie rigettate  Errore:" + e.Message);
            }
            return ds;
        }
        /// <summary>
        /// Unlike most helpers here, takes ir as a parameter; aggiungiDichiarazioneTrasbordo passes
        /// this.ir.
        /// </summary>
        private DataSet estraiTrasbordo(string ir, String progr)
        {
            DataSet ds = new DataSet();
            try
            {
                DL_MV2JTRA dlmv2tra = new DL_MV2JTRA();
                ds = dlmv2tra.selectTrasbordo(ir, progr);
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante il recupero del trasbordo Errore:" + e.Message);
            }
            return ds;
        }
        /// <summary>
        /// Source for aggiungiSpecieTrasbordo, queried by progr only.
        /// </summary>
        private DataSet estraiSpecieTrasbordo(string progr)
        {
            DataSet ds = new DataSet();
            try
            {

                DL_MV2JTSPE dlmv2jspe = new DL_MV2JTSPE();
                //select per dichiarazione di trasbordo
                ds = dlmv2jspe.selectSpecieTrasbordo(progr);
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante il recupero delle specie trasbordate  Errore:" + e.Message);
            }
            return ds;
        }
        /// <summary>
        /// Presentation rows are selected by declaration progr, species code and species
        /// progressive PROGR_SN, as passed by aggiungiPresentazioneTrasbordo.
        /// </summary>
        private DataSet estraiPresentazioneTrasbordo(string progr, string codiSpecie, string progrSn)
        {
            DataSet ds = new DataSet();
            try
            {

                DL_MV2JTSPE_PRO dlmv2jspe = new DL_MV2JTSPE_PRO();
                //select per dichiarazione di trasbordo
                ds = dlmv2jspe.selectSpecie(progr, codiSpecie, progrSn);
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante il recupero della presentazione per le specie trasbordate  Errore:" + e.Message);
            }
            return ds;
        }
        /// <summary>
        /// Queries the transfer by progr only through DL_MV2J_RLC.selectTrasferimento. The ir
        /// parameter is not passed to the query.
        /// </summary>
        private DataSet estraiTrasferimentoNoTR(string ir, String progr)
        {
            DataSet ds = new DataSet();
            try
            {

                DL_MV2J_RLC dlmv2rlc = new DL_MV2J_RLC();
                ds = dlmv2rlc.selectTrasferimento(progr);
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante il recupero del trasferimento  Errore:" + e.Message);
            }
            return ds;
        }
        /// <summary>
        /// Passes the global App.GB.tonnoRosso setting along with ir and progr, so the rows
        /// returned depend on that setting.
        /// </summary>
        private DataSet estraiTrasferimenti(string ir, String progr)
        {
            DataSet ds = new DataSet();
            try
            {

                DL_MV2J_RLC dlmv2rlc = new DL_MV2J_RLC();
                ds = dlmv2rlc.selectTrasferimentoStampa(App.GB.tonnoRosso, ir, progr);
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante il recupero del trasferimento  Errore:" + e.Message);
            }
            return ds;
        }
        /// <summary>
        /// Queries DL_MV2J_RLC.selectNave with ir, progr and the literal 1, and wraps failures with
        /// a bluefin-transfer prefix.
        /// </summary>
        private DataSet estraiTrasferimentoTR(string ir, String progr)
        {
            DataSet ds = new DataSet();
            try
            {

                DL_MV2J_RLC dlmv2rlc = new DL_MV2J_RLC();
                ds = dlmv2rlc.selectNave(ir, progr, 1);
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante il recupero del trasferimento di Tonno Rosso Errore:" + e.Message);
            }
            return ds;
        }
        /// <summary>
        /// A true flag reads from DL_MV2JRDON and a false flag from DL_MV2JRREC, both keyed by
        /// progr alone. Failures of either branch get the same combined message.
        /// </summary>
        private DataSet estraiNaveTrasferimento(String progr, bool flagCedenteRicevente)
        {
            DataSet ds = new DataSet();
            try
            {
                if (flagCedenteRicevente)
                {
                    //prendo i dati per la nave cedente
                    DL_MV2JRDON dlmv2rdon = new DL_MV2JRDON();
                    ds = dlmv2rdon.select(progr);
                }
                else
                {//prendo i dati per la nave ricevente 
                    DL_MV2JRREC dlmv2rrec = new DL_MV2JRREC();
                    ds = dlmv2rrec.select(progr);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante il recupero delle informazione della nave cedente/ricevente per l'operazione di trasferimento Errore:" + e.Message);
            }
            return ds;
        }
        /// <summary>
        /// Transfer species for ordinary transfers, read from DL_MV2JRSPE by progr.
        /// </summary>
        private DataSet estraiSpecieTrasferimentoNoTR(String progr)
        {
            DataSet ds = new DataSet();
            try
            {
                //select per dichiarazione di trasferimento
                DL_MV2JRSPE dlmv2rspe = new DL_MV2JRSPE();
                ds = dlmv2rspe.select(progr);
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante il recupero delle specie trasferite Errore:" + e.Message);
            }
            return ds;
        }
        /// <summary>
        /// Bluefin transfer species read from DL_MV2JRBTI_SPE by progr. This is the source for
        /// aggiungiSpecieTrasferimentoTR, which reads NQ, NB, S6, S8, WT, NF and GE from it.
        /// </summary>
        private DataSet estraiSpecieTrasferimentoTR(string progr)
        {
            DataSet ds = new DataSet();
            try
            {
                //select per dichiarazione di trasferimento di tonno rosso
                DL_MV2JRBTI_SPE dlmv2rbti_spe = new DL_MV2JRBTI_SPE();
                ds = dlmv2rbti_spe.select(progr);
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante il recupero dei tonni rossi trasferiti Errore:" + e.Message);
            }
            return ds;
        }
        /// <summary>
        /// Supplies the NA2, IN2, FN, FI and MT_RIMO columns read by
        /// aggiungiInfoRimorchiatoreTrasferimento. Its error message is the same as the one in
        /// estraiSpecieTrasferimentoTR.
        /// </summary>
        private DataSet estraiInfoRimorchiatoreTrasferimentoTR(string ir, string progr)
        {
            DataSet ds = new DataSet();
            try
            {
                //select per informazioni del rimorchiatore e dell'impresa di destinazione di tonno rosso
                DL_MV2JRBTI dlmv2jrbti = new DL_MV2JRBTI();
                ds = dlmv2jrbti.select(ir, progr);
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante il recupero dei tonni rossi trasferiti Errore:" + e.Message);
            }
            return ds;
        }
        /// <summary>
        /// Reads the prior-notification record through DL_MV2J_PNT.selectNotifica with ir and
        /// progr.
        /// </summary>
        private DataSet estraiDichiarazioneNotificaPrevTrasferimentoTR(String ir, String progr)
        {
            DataSet ds = new DataSet();
            try
            {

                DL_MV2J_PNT dlmv2pnt = new DL_MV2J_PNT();
                ds = dlmv2pnt.selectNotifica(ir, progr);
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante il recupero del trasferimento  Errore:" + e.Message);
            }
            return ds;
        }
        /// <summary>
        /// Species of the prior bluefin-transfer notification, read from DL_MV2JPNT_SPE by progr.
        /// </summary>
        private DataSet estraiSpecieNotificaPrevTrasferimentoTR(string progr)
        {
            DataSet ds = new DataSet();
            try
            {
                //select per dichiarazione di trasferimento di tonno rosso
                DL_MV2JPNT_SPE dl_mv2jpnt_spe = new DL_MV2JPNT_SPE();
                ds = dl_mv2jpnt_spe.select(progr);
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante il recupero dei tonni rossi per la notifica preventiva di trasferimento Errore:" + e.Message);
            }
            return ds;
        }
        /// <summary>
        /// Tries selectSbarcoPITA first and falls back to selectSbarcoPTUT only when that result
        /// holds no rows. When the fallback runs, its result replaces the first one entirely.
        /// </summary>
        private DataSet estraiSbarco(string progr)
        {
            DataSet ds = new DataSet();
            try
            {
                DL_MV2J_LAN dlmv2j_lan = new DL_MV2J_LAN();
                ds = dlmv2j_lan.selectSbarcoPITA(progr);
                // Indexing Tables by the name "MV2J_LAN" returns null when no table has that name.
                // The Rows access then throws, and that exception is rewrapped by the catch below.
                if (ds.Tables["MV2J_LAN"].Rows.Count == 0)
                {
                    ds = dlmv2j_lan.selectSbarcoPTUT(progr);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Errore durante il recupero dello sbarco  Errore:" + e.Message);
            }
            return ds;
        }
        #endregion

    }
}
