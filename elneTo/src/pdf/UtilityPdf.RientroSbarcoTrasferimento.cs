/*
 * Builds the PDF sections for return, landing and transfer declarations, and exports the latest
 * landing to JSON and CSV. Each aggiungi* method fetches rows for a declaration number (progr)
 * through the estrai* queries, draws iTextSharp tables or helper sections into the Document passed
 * by ref, and usually ends with separaDich. The PDF builders walk declaration, then species, then
 * presentation. The CSV path follows the same nesting, but instead of drawing it fills one
 * DatoSbarco per presentation row into App.GB.listaSbarco. csvDichiarazioneSbarco resets that
 * list, saves it as csv.json and hands it to EsportazioneCSV. Failures in the declaration builders
 * are rethrown with an Italian prefix naming the declaration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Net.Http;
using iTextSharp.text.pdf;
using iTextSharp.text;
using elneTo.dataLayer;
using elneTo.businessLayer;
using elneTo.core;
using System.Data;
using System.Windows.Forms;
using System.Dynamic;
using Microsoft.Win32;
using System.ServiceProcess;

namespace elneTo.pdf
{
    internal partial class UtilityPdf : iTextSharp.text.pdf.PdfPageEventHelper
    {
        /// <summary>
        /// Writes one nine-cell table for each return row of progr, each followed by a blank
        /// spacer, then the declaration separator. The port and return-reason codes are turned into
        /// descriptions through Utility before drawing, while the trip id and date are printed as
        /// stored. Any failure, including one from the lookups, is rethrown with a prefix naming
        /// the return declaration, so the caller can tell which section broke.
        /// </summary>
        private void aggiungiDichiarazioneRientro(ref Document pdf, string progr)
        {
            try
            {
                // Only Tables[0] of the returned DataSet is read, here and in every other
                // extraction in this class.
                DataSet dichiarazioneRientro = estraiRientro(progr);

                // With no rows, no table is written, but separaDich still runs after the loop.
                for (int i = 0; i < dichiarazioneRientro.Tables[0].Rows.Count; i++)
                {
                    // DA_TI is printed through ToString, so the date text is whatever the column
                    // value renders as.
                    string dataRientro = dichiarazioneRientro.Tables[0].Rows[i]["DA_TI"].ToString();
                    string codiPorto = dichiarazioneRientro.Tables[0].Rows[i]["PO"].ToString();
                    string descPorto = Utility.GetPorto(codiPorto);
                    string codiMotivoRientro = dichiarazioneRientro.Tables[0].Rows[i]["RE"].ToString();
                    string motivoRientro = Utility.GetMotivoRientroScalo(codiMotivoRientro);
                    string idViaggio = dichiarazioneRientro.Tables[0].Rows[i]["ID_TRIP"].ToString();

                    // The nine cells added below fill exactly one row of this nine-column table.
                    // iTextSharp does not render a partly filled row, so adding or removing a cell
                    // means changing this column count as well.
                    PdfPTable tbl = new PdfPTable(9);
                    tbl.WidthPercentage = 90;

                    PdfPCell headerRientro = new PdfPCell(new Phrase("RIENTRO.", TIMES_ROMAN_BOLD_12));
                    // Borderless cells with left alignment (0) make the table read as a line of
                    // label and value text rather than a grid.
                    headerRientro.Border = Rectangle.NO_BORDER;
                    headerRientro.HorizontalAlignment = 0;

                    PdfPCell id = new PdfPCell(new Phrase("ID VIAGGIO: ", TIMES_ROMAN_BOLD_12));
                    id.Border = Rectangle.NO_BORDER;
                    id.HorizontalAlignment = 0;

                    PdfPCell txtIdViaggio = new PdfPCell(new Phrase(idViaggio, TIMES_ROMAN));
                    txtIdViaggio.Border = Rectangle.NO_BORDER;
                    txtIdViaggio.HorizontalAlignment = 0;

                    PdfPCell dataEOra = new PdfPCell(new Phrase("DATA E ORA: ", TIMES_ROMAN_BOLD_12));
                    dataEOra.Border = Rectangle.NO_BORDER;
                    dataEOra.HorizontalAlignment = 0;

                    PdfPCell txtData = new PdfPCell(new Phrase(dataRientro, TIMES_ROMAN));
                    txtData.Border = Rectangle.NO_BORDER;
                    txtData.HorizontalAlignment = 0;

                    PdfPCell porto = new PdfPCell(new Phrase("PORTO: ", TIMES_ROMAN_BOLD_12));
                    porto.Border = Rectangle.NO_BORDER;
                    porto.HorizontalAlignment = 0;

                    PdfPCell txtPorto = new PdfPCell(new Phrase(descPorto, TIMES_ROMAN));
                    txtPorto.Border = Rectangle.NO_BORDER;
                    txtPorto.HorizontalAlignment = 0;

                    PdfPCell motivoRientroScalo = new PdfPCell(new Phrase("MOTIVO RIENTRO: ", TIMES_ROMAN_BOLD_12));
                    motivoRientroScalo.Border = Rectangle.NO_BORDER;
                    motivoRientroScalo.HorizontalAlignment = 0;

                    PdfPCell txtRientroScalo = new PdfPCell(new Phrase(motivoRientro, TIMES_ROMAN));
                    txtRientroScalo.Border = Rectangle.NO_BORDER;
                    txtRientroScalo.HorizontalAlignment = 0;

                    // The AddCell order sets the left-to-right reading: the title first, then
                    // label/value pairs for trip id, date, port and reason.
                    tbl.AddCell(headerRientro);
                    tbl.AddCell(id);
                    tbl.AddCell(txtIdViaggio);
                    tbl.AddCell(dataEOra);
                    tbl.AddCell(txtData);
                    tbl.AddCell(porto);
                    tbl.AddCell(txtPorto);
                    tbl.AddCell(motivoRientroScalo);
                    tbl.AddCell(txtRientroScalo);

                    pdf.Add(tbl);
                    aggiungiRigaBianca10(ref pdf);
                }

                separaDich(ref pdf);
            }
            catch (Exception ex)
            {
                throw new Exception("Dichiarazione di rientro in errore" + ex.Message);
            }
        }
        /// <summary>
        /// Exports the most recent landing declaration. It takes the highest landing progr and
        /// stops with an exception if there is none. Otherwise it rebuilds listaSbarco through the
        /// species/presentation walk, saves the list as JSON, resolves the output folder, writes
        /// GiornaleDiBordo.csv and reports the result in a message box.
        /// </summary>
        public void csvDichiarazioneSbarco()
        {
            string progr = "";
            try
            {
                DL_MV2JLSPE dL_MV2JLSPE = new DL_MV2JLSPE();
                // The selected progr drives every query below. A null or empty value throws before
                // listaSbarco is reset, so the previous list contents stay as they were.
                progr = dL_MV2JLSPE.selectProgrMaxSbarco();

                if (String.IsNullOrEmpty(progr))
                {
                    throw new Exception(" nessuno sbarco da esportare");
                }

                DataSet dichiarazioneSbarco = estraiSbarco(progr);

                // The list must exist before the loop because csvPresentazioneSbarco appends to
                // it. Resetting it here keeps records from an earlier export out of this one.
                App.GB.listaSbarco = new List<DatoSbarco>();

                // Runs the species walk once per landing row. csvPresentazioneSbarco reads landing
                // fields only from the first landing row.
                for (int i = 0; i < dichiarazioneSbarco.Tables[0].Rows.Count; i++)
                {
                    csvSpecieSbarco(progr, dichiarazioneSbarco);
                }

                JsonService json = new JsonService();
                // The list is saved as csv.json before the CSV is written, so the JSON file exists
                // even when the CSV export later reports failure.
                json.SalvaComeJson(App.GB.listaSbarco, "csv.json");

                // Verifica che la cartella UserSettings esista
                if (String.IsNullOrEmpty(App.GB.CSVUserFolder) || !Directory.Exists(App.GB.CSVUserFolder))
                {
                    // The fallback to the application base directory applies only if this
                    // assignment throws UnauthorizedAccessException. Any other exception reaches
                    // the outer catch.
                    try
                    {
                        // Prova a usare il _pathSettings esistente
                        App.GB.CSVUserFolder = App.GB.pathSettings;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Se fallisce per permessi, usa la cartella dell'applicazione
                        App.GB.CSVUserFolder = AppDomain.CurrentDomain.BaseDirectory;
                    }
                }

                // Costruisci il percorso del file CSV in modo sicuro
                string csvFilePath = Path.Combine(App.GB.CSVUserFolder, "GiornaleDiBordo.csv");

                // Verifica che la directory specifica esista
                if (!Directory.Exists(App.GB.CSVUserFolder))
                {
                    // The folder taken from pathSettings may not exist yet, so it is created
                    // before the export writes into it.
                    Directory.CreateDirectory(App.GB.CSVUserFolder);
                }

                EsportazioneCSV esportaCSV = new EsportazioneCSV();
                // EsportaDatiSbarco reports success as a bool. The success message shows the list
                // size; for example, three presentation rows give "(3 record)".
                if (esportaCSV.EsportaDatiSbarco(App.GB.listaSbarco, Path.Combine(App.GB.CSVUserFolder, "GiornaleDiBordo.csv")))
                {
                    MessageBoxEx.Show($"Esportazione completata! ({App.GB.listaSbarco.Count} record)",
                    "Successo", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBoxEx.Show("Errore durante l'esportazione CSV",
                                    "Errore", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception holding the inner message text; the inner
                // exception's type and stack are not attached.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// For each species row of progr, passes the species code SN, its PROGR_SN and the row
        /// index to csvPresentazioneSbarco. The index lets the callee read that same species row
        /// back from specieSbarco. Nothing is added when aggiungiSezione does not accept the
        /// species DataSet.
        /// </summary>
        private void csvSpecieSbarco(string progr, DataSet dichiarazioneSbarco)
        {
            DataSet specieSbarco = estraiSpecieSbarco(progr);
            if (aggiungiSezione(specieSbarco))
            {
                for (int i = 0; i < specieSbarco.Tables[0].Rows.Count; i++)
                {

                    string codiSpecie = specieSbarco.Tables[0].Rows[i]["SN"].ToString();
                    string progrSn = specieSbarco.Tables[0].Rows[i]["PROGR_SN"].ToString();

                    csvPresentazioneSbarco(progr, codiSpecie, progrSn, dichiarazioneSbarco, specieSbarco, i);

                }
            }
        }

        /// <summary>
        /// Builds one DatoSbarco for each presentation row of the species identified by codiSpecie
        /// and progrSn, and appends it to listaSbarco. Each record combines four sources: vessel
        /// data from the first row of estraiPeschereccio, landing data always from the first
        /// landing row, species data from row itemSbarco, and presentation data from the current
        /// row.
        /// </summary>
        private void csvPresentazioneSbarco(string progr, string codiSpecie, string progrSn, DataSet dichiarazioneSbarco, DataSet specieSbarco, int itemSbarco)
        {
            DataSet presentazioneSbarco = estraiPresentazioneSbarco(progr, codiSpecie, progrSn);
            if (aggiungiSezione(presentazioneSbarco))
            {
                for (int i = 0; i < presentazioneSbarco.Tables[0].Rows.Count; i++)
                {
                    // Crea un record per il JSON e creazione csv

                    App.GB.recordCSV = new DatoSbarco();

                    // The vessel query runs once per presentation row and must return at least one
                    // row, otherwise Rows[0] throws.
                    DataSet reMareNome = estraiPeschereccio(App.GB.ir);

                    App.GB.recordCSV.NumeroRegistro = reMareNome.Tables[0].Rows[0]["IR"].ToString(); ;
                    App.GB.recordCSV.Targa = reMareNome.Tables[0].Rows[0]["XR"].ToString();
                    App.GB.recordCSV.NomePeschereccio = reMareNome.Tables[0].Rows[0]["NA"].ToString(); ;

                    // Dati dichiarazione di sbarco
                    App.GB.recordCSV.DataSbarco = dichiarazioneSbarco.Tables[0].Rows[0]["DA_TI"].ToString();
                    App.GB.recordCSV.CodicePorto = dichiarazioneSbarco.Tables[0].Rows[0]["PO"].ToString();
                    App.GB.recordCSV.NomePorto = dichiarazioneSbarco.Tables[0].Rows[0]["NOME"].ToString();
                    App.GB.recordCSV.IdentificativoViaggio = dichiarazioneSbarco.Tables[0].Rows[0]["ID_TRIP"].ToString();

                    // Dati dichiarazione specie
                    App.GB.recordCSV.CodiceSpecie = specieSbarco.Tables[0].Rows[itemSbarco]["SN"].ToString();
                    App.GB.recordCSV.DescrizioneSpecie = specieSbarco.Tables[0].Rows[itemSbarco]["NAME"].ToString();
                    App.GB.recordCSV.NomeScientificoSpecie = specieSbarco.Tables[0].Rows[itemSbarco]["NAME-SCIENT"].ToString();
                    // Every dot becomes a comma, so a weight rendered as "12.5" is stored as
                    // "12,5".
                    App.GB.recordCSV.Peso = specieSbarco.Tables[0].Rows[itemSbarco]["WT"].ToString().Replace(".", ",");
                    App.GB.recordCSV.NumeroEsemplari = specieSbarco.Tables[0].Rows[itemSbarco]["NF"].ToString();
                    App.GB.recordCSV.Sottotaglia = specieSbarco.Tables[0].Rows[itemSbarco]["DESC_SOTTOTAGLIA"].ToString();
                    App.GB.recordCSV.CodiceAttrezzo = specieSbarco.Tables[0].Rows[itemSbarco]["GE"].ToString();
                    // The gear description is looked up from the gear code through DL_UTILITY,
                    // which is one lookup per record.
                    App.GB.recordCSV.DescrizioneAttrezzo = new DL_UTILITY().getDescrizioneAttrezzo(App.GB.recordCSV.CodiceAttrezzo);
                    App.GB.recordCSV.ZonaFAO = specieSbarco.Tables[0].Rows[itemSbarco]["ZONA_FAO"].ToString();
                    App.GB.recordCSV.AreaGSA = specieSbarco.Tables[0].Rows[itemSbarco]["AREA_GSA"].ToString();

                    // Dati dichiarazione presentazione
                    if (presentazioneSbarco.Tables[0].Rows[i]["SCARTO"].ToString().Equals("1"))
                    {
                        App.GB.recordCSV.FattoreConversione = "";
                        App.GB.recordCSV.PesoVivo = "";
                        App.GB.recordCSV.CodiceCategoriaFreschezza = "";
                        App.GB.recordCSV.CodiceStatoConservazione = "";
                        App.GB.recordCSV.CodicePresentazione = "";
                        App.GB.recordCSV.CodiceTipoImballaggio = "";
                        App.GB.recordCSV.DescrizioneCategoriaFreschezza = "";
                        App.GB.recordCSV.DescrizionePresentazione = "";
                        App.GB.recordCSV.DescrizioneTipoImballaggio = "";
                        App.GB.recordCSV.DescrizioneStatoConservazione = "";
                        App.GB.recordCSV.NumeroConfezioni = "";
                        App.GB.recordCSV.PesoMedio = "";

                        App.GB.recordCSV.MetodoDiProduzione = "";
                        // The flag is "S" for discards and "N" otherwise. Partita is kept in both
                        // branches.
                        App.GB.recordCSV.NonDestinatoConsumoUmano = "S";
                        App.GB.recordCSV.Partita = presentazioneSbarco.Tables[0].Rows[i]["PARTITA"].ToString();

                        // Clearing the FAO zone and GSA area must stay after the species
                        // assignments above, which set them from the species row. Moving these
                        // lines earlier would let the species values through for discards.
                        App.GB.recordCSV.ZonaFAO = "";
                        App.GB.recordCSV.AreaGSA = "";
                    }
                    else
                    {

                        string AW = presentazioneSbarco.Tables[0].Rows[i]["AW"].ToString();


                        App.GB.recordCSV.FattoreConversione = presentazioneSbarco.Tables[0].Rows[i]["CF"].ToString();
                        double pesoVivo = Convert.ToDouble(App.GB.recordCSV.FattoreConversione) * Convert.ToDouble(AW);
                        App.GB.recordCSV.PesoVivo = pesoVivo.ToString();
                        App.GB.recordCSV.CodiceCategoriaFreschezza = presentazioneSbarco.Tables[0].Rows[i]["FF"].ToString();
                        App.GB.recordCSV.CodiceStatoConservazione = presentazioneSbarco.Tables[0].Rows[i]["PS"].ToString();
                        App.GB.recordCSV.CodicePresentazione = presentazioneSbarco.Tables[0].Rows[i]["PR"].ToString();
                        App.GB.recordCSV.CodiceTipoImballaggio = presentazioneSbarco.Tables[0].Rows[i]["TY"].ToString();
                        App.GB.recordCSV.DescrizioneCategoriaFreschezza = presentazioneSbarco.Tables[0].Rows[i]["FRESCHEZZA"].ToString();
                        App.GB.recordCSV.DescrizionePresentazione = presentazioneSbarco.Tables[0].Rows[i]["PRESENTAZIONE"].ToString();
                        App.GB.recordCSV.DescrizioneTipoImballaggio = presentazioneSbarco.Tables[0].Rows[i]["IMBALLAGGIO"].ToString();
                        App.GB.recordCSV.DescrizioneStatoConservazione = presentazioneSbarco.Tables[0].Rows[i]["CONSERVAZIONE"].ToString();
                        App.GB.recordCSV.NumeroConfezioni = presentazioneSbarco.Tables[0].Rows[i]["NN"].ToString();
                        // PesoMedio repeats the same AW value used for the live weight above.
                        App.GB.recordCSV.PesoMedio = presentazioneSbarco.Tables[0].Rows[i]["AW"].ToString();

                        App.GB.recordCSV.MetodoDiProduzione = "Pescato";
                        App.GB.recordCSV.NonDestinatoConsumoUmano = "N";
                        App.GB.recordCSV.Partita = presentazioneSbarco.Tables[0].Rows[i]["PARTITA"].ToString();
                    }
                    // Aggiungi il record alla lista
                    App.GB.listaSbarco.Add(App.GB.recordCSV);
                }
            }
        }

        /// <summary>
        /// For each landing row, writes a port header with the date and port name, then the species
        /// walk for progr with spacers around it, and finishes with the separator. Failures are
        /// rethrown with a prefix naming the landing declaration.
        /// </summary>
        private void aggiungiDichiarazioneSbarco(ref Document pdf, string progr)
        {
            string notificaSbarco = "";
            try
            {
                DataSet dichiarazioneSbarco = estraiSbarco(progr);

                for (int i = 0; i < dichiarazioneSbarco.Tables[0].Rows.Count; i++)
                {
                    string dataSbarco = dichiarazioneSbarco.Tables[0].Rows[i]["DA_TI"].ToString();
                    string nomePorto = dichiarazioneSbarco.Tables[0].Rows[i]["NOME"].ToString();
                    bool flaTonnoRosso = dichiarazioneSbarco.Tables[0].Rows[i]["FLAG_TONNOROSSO"].ToString().Equals("1");

                    // "sbarco" is passed as the declaration kind shown in the header.
                    aggiungiIntestazioneDichiarazionePorto(ref pdf, "sbarco", dataSbarco, nomePorto);
                    aggiungiRigaBianca10(ref pdf);
                    // The species walk receives the same progr on every landing row, so the
                    // species drawn depend only on progr, not on the row.
                    aggiungiSpecieSbarco(ref pdf, progr, dichiarazioneSbarco);
                    aggiungiRigaBianca10(ref pdf);
                }

                separaDich(ref pdf);
            }
            catch (Exception ex)
            {
                throw new Exception("Dichiarazione di sbarco in errore" + ex.Message);
            }
        }

        /// <summary>
        /// Draws the species landed under progr beneath a "Specie sbarcate" title. Rows with code
        /// BFT get the general species block labelled "Tonno Rosso", the FAO zone block and a
        /// bluefin block built from NQ, NB, S6, S8, WT and NF. Every other species gets a block
        /// that includes the undersize description. Both paths then draw that species'
        /// presentations, using the row index i so the callee can refer back to this species row.
        /// </summary>
        private void aggiungiSpecieSbarco(ref Document pdf, string progr, DataSet dichiarazioneSbarco)
        {
            DataSet specieSbarco = estraiSpecieSbarco(progr);
            if (aggiungiSezione(specieSbarco))
            {
                aggiungiTitoloSottodichiarazione(ref pdf, "Specie sbarcate");
                for (int i = 0; i < specieSbarco.Tables[0].Rows.Count; i++)
                {
                    string codiSpecie = specieSbarco.Tables[0].Rows[i]["SN"].ToString();
                    // The FAO zone code comes from column EZ here, while the zone text passed to
                    // aggiungiSezioneZonaFAO comes from ZONAFAO, and the CSV export reads
                    // ZONA_FAO.
                    string zonaFAO = specieSbarco.Tables[0].Rows[i]["EZ"].ToString();
                    string attrezzo = specieSbarco.Tables[0].Rows[i]["GE"].ToString();
                    string areaGSA = specieSbarco.Tables[0].Rows[i]["AREA_GSA"].ToString();

                    // The comparison is exact and case-sensitive, so "bft" would take the general
                    // path.
                    if (codiSpecie.Equals("BFT"))
                    {
                        // WT and NQ go through Utility.ConverteDaObjectToStringaDecimal rather
                        // than ToString, so they get that helper's decimal formatting.
                        string peso = Utility.ConverteDaObjectToStringaDecimal(specieSbarco.Tables[0].Rows[i]["WT"]);

                        string numeEs = specieSbarco.Tables[0].Rows[i]["NF"].ToString();
                        string pesoQuadri = Utility.ConverteDaObjectToStringaDecimal(specieSbarco.Tables[0].Rows[i]["NQ"]);
                        string blocNumber = specieSbarco.Tables[0].Rows[i]["NB"].ToString();
                        string madrBigOne = specieSbarco.Tables[0].Rows[i]["S6"].ToString();
                        string biggenBigOne = specieSbarco.Tables[0].Rows[i]["S8"].ToString();
                        string progrSpecie = specieSbarco.Tables[0].Rows[i]["PROGR_SN"].ToString();

                        string descrSpecie = specieSbarco.Tables[0].Rows[i]["NAME"].ToString();

                        aggiungiSezioneSpecieNoTonnoRosso(ref pdf, "Tonno Rosso", peso, attrezzo);

                        aggiungiSezioneZonaFAO(ref pdf, specieSbarco.Tables[0].Rows[i]["ZONAFAO"].ToString(), zonaFAO, areaGSA);

                        aggiungiSezioneSpecieTonnoRosso(ref pdf, pesoQuadri, blocNumber, madrBigOne, biggenBigOne, peso, numeEs, attrezzo, "", "", "", "");
                        aggiungiRigaBianca10(ref pdf);
                        aggiungiPresentazioneSbarco(ref pdf, progr, codiSpecie, progrSpecie, dichiarazioneSbarco, specieSbarco, i);
                        aggiungiRigaBianca10(ref pdf);
                    }
                    else
                    {
                        string descrSpecie = specieSbarco.Tables[0].Rows[i]["NAME"].ToString();
                        string peso = Utility.ConverteDaObjectToStringaDecimal(specieSbarco.Tables[0].Rows[i]["WT"]);
                        string progrSpecie = specieSbarco.Tables[0].Rows[i]["PROGR_SN"].ToString();
                        string sottotaglia = specieSbarco.Tables[0].Rows[i]["DESC_SOTTOTAGLIA"].ToString();

                        aggiungiSezioneSpecieNoTonnoRossoSottotaglia(ref pdf, descrSpecie, peso, attrezzo, "", "", "", sottotaglia, "", "", "");

                        aggiungiSezioneZonaFAO(ref pdf, specieSbarco.Tables[0].Rows[i]["ZONAFAO"].ToString(), zonaFAO, areaGSA);

                        aggiungiRigaBianca10(ref pdf);
                        aggiungiPresentazioneSbarco(ref pdf, progr, codiSpecie, progrSpecie, dichiarazioneSbarco, specieSbarco, i);
                        aggiungiRigaBianca10(ref pdf);
                    }
                }
            }
        }

        public void aggiungiSezioneZonaGSA(ref Document pdf, string areaGSA)
        {

        }

        /// <summary>
        /// Draws a "Presentazione Specie" title and one section for each presentation row of the
        /// species codiSpecie/progrSn. A discard row (SCARTO "1") shows only a "not for human
        /// consumption" title with no figures.
        /// </summary>
        private void aggiungiPresentazioneSbarco(ref Document pdf, string progr, string codiSpecie, string progrSn, DataSet dichiarazioneSbarco, DataSet specieSbarco, int itemSbarco)
        {
            DataSet presentazioneSbarco = estraiPresentazioneSbarco(progr, codiSpecie, progrSn);
            if (aggiungiSezione(presentazioneSbarco))
            {
                aggiungiTitoloSottodichiarazione(ref pdf, "Presentazione Specie");

                for (int i = 0; i < presentazioneSbarco.Tables[0].Rows.Count; i++)
                {
                    if (presentazioneSbarco.Tables[0].Rows[i]["SCARTO"].ToString().Equals("1"))
                    {
                        aggiungiTitolo(ref pdf, "Prodotto non destinato a consumo umano");
                    }
                    else
                    {
                        string freschezza = presentazioneSbarco.Tables[0].Rows[i]["FRESCHEZZA"].ToString();
                        string conservazione = presentazioneSbarco.Tables[0].Rows[i]["CONSERVAZIONE"].ToString();
                        string imballaggio = presentazioneSbarco.Tables[0].Rows[i]["IMBALLAGGIO"].ToString();
                        string presentazione = presentazioneSbarco.Tables[0].Rows[i]["PRESENTAZIONE"].ToString();
                        // CF and WT_PRO go through the decimal helper, while NN and AW are printed
                        // as stored.
                        string cf = Utility.ConverteDaObjectToStringaDecimal(presentazioneSbarco.Tables[0].Rows[i]["CF"]);
                        string nn = presentazioneSbarco.Tables[0].Rows[i]["NN"].ToString();
                        string aw = presentazioneSbarco.Tables[0].Rows[i]["AW"].ToString();
                        string pro = Utility.ConverteDaObjectToStringaDecimal(presentazioneSbarco.Tables[0].Rows[i]["WT_PRO"]);
                        string partita = presentazioneSbarco.Tables[0].Rows[i]["PARTITA"].ToString();

                        aggiungiSezionePresentazione(ref pdf, freschezza, conservazione, imballaggio, presentazione, cf, nn, aw, pro, partita);

                        aggiungiRigaBianca10(ref pdf);
                    }
                }
            }
        }


        /// <summary>
        /// For each row of the pre-transfer notification, queried with ir and progr, converts the
        /// stored coordinates and writes a header with them. It then adds the bluefin detail and
        /// the tug section, and finishes with the separator. The species query depends only on
        /// progr, so every row gets the same species list. Failures are rethrown with a prefix
        /// naming the notification.
        /// </summary>
        private void aggiungiDichiarazioneNotificaPreventivaTrasferimento(ref Document pdf, string progr)
        {
            try
            {
                DataSet dichiarazioneNotificaPrevTrasferimentoTR = estraiDichiarazioneNotificaPrevTrasferimentoTR(ir, progr);

                for (int i = 0; i < dichiarazioneNotificaPrevTrasferimentoTR.Tables[0].Rows.Count; i++)
                {
                    string dataSbarco = dichiarazioneNotificaPrevTrasferimentoTR.Tables[0].Rows[i]["DA_TI"].ToString();
                    string lat = dichiarazioneNotificaPrevTrasferimentoTR.Tables[0].Rows[i]["LT"].ToString();
                    string lon = dichiarazioneNotificaPrevTrasferimentoTR.Tables[0].Rows[i]["LG"].ToString();
                    string latGMS;
                    string lonGMS;
                    // Longitude goes in first and latitude second, but the outputs come back
                    // latitude first. The header call below takes longitude before latitude, so
                    // the argument order of both calls must be kept in step.
                    GPS.ConvertiCoordinate(lon, lat, out latGMS, out lonGMS);

                    aggiungiIntestazioneDichiarazioneCoordinate(ref pdf, "notifica preventiva trasferimento", dataSbarco, lonGMS, latGMS);
                    aggiungiRigaBianca10(ref pdf);
                    aggiungiSpecieNotificaPreventivaTrasferimento(ref pdf, progr);
                    // The tug section receives the whole notification DataSet, not just row i.
                    aggiungiRimorchiatoreNotificaPreventivaTrasferimento(ref pdf, dichiarazioneNotificaPrevTrasferimentoTR);
                }

                separaDich(ref pdf);
            }
            catch (Exception ex)
            {
                throw new Exception("Dichiarazione preventiva di trasferimento in errore" + ex.Message);
            }
        }

        /// <summary>
        /// Writes the "RIMORCHIATORE" title, the tug section built from the notification DataSet,
        /// and a spacer, in that order.
        /// </summary>
        private void aggiungiRimorchiatoreNotificaPreventivaTrasferimento(ref Document pdf, DataSet dichiarazioneNotificaPrevTrasferimentoTR)
        {
            aggiungiTitoloSottodichiarazione(ref pdf, "RIMORCHIATORE");
            aggiungiSezioneRimorchiatore(ref pdf, dichiarazioneNotificaPrevTrasferimentoTR);
            aggiungiRigaBianca10(ref pdf);
        }
        /// <summary>
        /// Draws a "Dettaglio tonni rossi" title and one bluefin block for each species row. NQ and
        /// WT go through the decimal helper, while NB, S6, S8, NF and GE are passed as stored.
        /// Nothing is drawn when aggiungiSezione does not accept the DataSet.
        /// </summary>
        private void aggiungiSpecieNotificaPreventivaTrasferimento(ref Document pdf, string progr)
        {
            DataSet specieNotificaPrevTrasferimentoTR = estraiSpecieNotificaPrevTrasferimentoTR(progr);
            if (aggiungiSezione(specieNotificaPrevTrasferimentoTR))
            {
                aggiungiTitoloSottodichiarazione(ref pdf, "Dettaglio tonni rossi ");
                for (int i = 0; i < specieNotificaPrevTrasferimentoTR.Tables[0].Rows.Count; i++)
                {
                    string pesoQ = Utility.ConverteDaObjectToStringaDecimal(specieNotificaPrevTrasferimentoTR.Tables[0].Rows[i]["NQ"]);
                    string nb = specieNotificaPrevTrasferimentoTR.Tables[0].Rows[i]["NB"].ToString();
                    string s6 = specieNotificaPrevTrasferimentoTR.Tables[0].Rows[i]["S6"].ToString();
                    string s8 = specieNotificaPrevTrasferimentoTR.Tables[0].Rows[i]["S8"].ToString();
                    string pesoS = Utility.ConverteDaObjectToStringaDecimal(specieNotificaPrevTrasferimentoTR.Tables[0].Rows[i]["WT"]);
                    string numS = specieNotificaPrevTrasferimentoTR.Tables[0].Rows[i]["NF"].ToString();
                    string attr = specieNotificaPrevTrasferimentoTR.Tables[0].Rows[i]["GE"].ToString();

                    aggiungiSezioneSpecieTonnoRosso(ref pdf, pesoQ, nb, s6, s8, pesoS, numS, attr, "", "", "", "");
                    aggiungiRigaBianca10(ref pdf);
                }
            }
        }

        /// <summary>
        /// Writes the transfer rows of ir and progr. FLAG_TONNOROSSO "0" gives an ordinary
        /// transfer: a header, the donor and/or receiving vessel block depending on which side ir
        /// matches, then the species. Any other flag value gives a bluefin transfer: a header, the
        /// bluefin species, then tug and cage info from RT and MT_GABBIA. Failures are rethrown
        /// with a prefix naming the transfer.
        /// </summary>
        private void aggiungiDichiarazioneTrasferimento(ref Document pdf, string progr)
        {
            try
            {
                DataSet dichiarazioneTrasferimenti = estraiTrasferimenti(ir, progr);

                if (aggiungiSezione(dichiarazioneTrasferimenti))
                {
                    for (int i = 0; i < dichiarazioneTrasferimenti.Tables[0].Rows.Count; i++)
                    {
                        string dataSbarco = dichiarazioneTrasferimenti.Tables[0].Rows[i]["DA_TI"].ToString();
                        string lat = dichiarazioneTrasferimenti.Tables[0].Rows[i]["LT"].ToString();
                        string lon = dichiarazioneTrasferimenti.Tables[0].Rows[i]["LG"].ToString();
                        string naveCedente = dichiarazioneTrasferimenti.Tables[0].Rows[i]["REC"].ToString();
                        string naveRicevente = dichiarazioneTrasferimenti.Tables[0].Rows[i]["DON"].ToString();
                        string mtGabbia = dichiarazioneTrasferimenti.Tables[0].Rows[i]["MT_GABBIA"].ToString();
                        string IRRimorchiatore = dichiarazioneTrasferimenti.Tables[0].Rows[i]["RT"].ToString(); ;
                        string latGMS = "";
                        string lonGMS = "";
                        // Same conversion and argument order as in the notification: longitude
                        // goes in first, latitude comes out first.
                        GPS.ConvertiCoordinate(lon, lat, out latGMS, out lonGMS);

                        string txtFlgTonnoRosso = dichiarazioneTrasferimenti.Tables[0].Rows[i]["FLAG_TONNOROSSO"].ToString();


                        if (txtFlgTonnoRosso.Equals("0"))
                        {
                            aggiungiIntestazioneDichiarazioneCoordinate(ref pdf, "trasferimento", dataSbarco, lonGMS, latGMS);
                            aggiungiRigaBianca10(ref pdf);
                            // A case-insensitive match of ir with REC draws the donor block (flag
                            // true), and a match with DON draws the receiving block (flag false).
                            // If ir matches both, both blocks appear; if it matches neither, no
                            // vessel block is drawn.
                            if (ir.ToUpper().Equals(naveCedente.ToUpper()))
                            {
                                aggiungiNaveTrasferimento(ref pdf, true, progr);
                            }
                            if (ir.ToUpper().Equals(naveRicevente.ToUpper()))
                            {
                                aggiungiNaveTrasferimento(ref pdf, false, progr);
                            }

                            aggiungiRigaBianca10(ref pdf);

                            aggiungiSpecieTrasferimentoNoTR(ref pdf, progr);
                        }
                        else
                        {
                            // This is the same RT column read into IRRimorchiatore above, passed
                            // here as the vessel description for the tug section.
                            string descrizionePeschereccio = dichiarazioneTrasferimenti.Tables[0].Rows[i]["RT"].ToString();
                            aggiungiIntestazioneDichiarazioneCoordinate(ref pdf, "trasferimento Tonno Rosso", dataSbarco, lonGMS, latGMS);
                            aggiungiRigaBianca10(ref pdf);

                            aggiungiSpecieTrasferimentoTR(ref pdf, progr);

                            aggiungiInfoRimorchiatoreTrasferimento(ref pdf, progr, descrizionePeschereccio, mtGabbia);
                            aggiungiRigaBianca10(ref pdf);
                        }
                    }
                }

                // The separator is written even when aggiungiSezione does not accept the transfer
                // DataSet.
                separaDich(ref pdf);

            }
            catch (Exception ex)
            {
                throw new Exception("Dichiarazione trasferimento in errore" + ex.Message);
            }
        }

        /// <summary>
        /// Draws the details of one side of a transfer from the first row of
        /// estraiNaveTrasferimento(progr, flag). A true flag selects the title "Nave cedente:" and
        /// false selects "Nave ricevente". Nothing is drawn when aggiungiSezione does not accept
        /// the result.
        /// </summary>
        private void aggiungiNaveTrasferimento(ref Document pdf, bool flagCedenteRicevente, string progr)
        {

            DataSet naveTrasf = estraiNaveTrasferimento(progr, flagCedenteRicevente);
            PdfPCell blanckRowTable = new PdfPCell(new Phrase("", TIMES_ROMAN_BOLD));
            if (aggiungiSezione(naveTrasf))
            {
                string nomePeschereccio = naveTrasf.Tables[0].Rows[0]["NA"].ToString();
                string targaPeschereccio = naveTrasf.Tables[0].Rows[0]["XR"].ToString();
                string nomeComandante = naveTrasf.Tables[0].Rows[0]["NOME"].ToString();
                string idRadio = naveTrasf.Tables[0].Rows[0]["RC"].ToString();
                string numeroImmatricolazione = naveTrasf.Tables[0].Rows[0]["IRP"].ToString();
                string statoBandiera = naveTrasf.Tables[0].Rows[0]["MA"].ToString();
                // MA must hold at least two characters, because indexing [0] and [1] throws
                // IndexOutOfRangeException on a shorter value, which the transfer builder rewraps.
                // The full MA string is what gets printed as the flag state.
                string flagStatoBandiera = statoBandiera[0].ToString();
                string flagStatoBandieraImmatricolazione = statoBandiera[1].ToString();

                string titoloSezioneTrasferimento = "";

                if (flagCedenteRicevente)
                {
                    titoloSezioneTrasferimento = "Nave cedente:";
                }
                else
                {
                    titoloSezioneTrasferimento = "Nave ricevente";
                }


                // Arguments map by position: IRP fills the "ID UE" cell and XR fills the "Num.
                // Immatricolazione" cell.
                aggiungiDettagliNaveTrasf(ref pdf,
                                    nomeComandante,
                                    nomePeschereccio,
                                    idRadio,
                                    numeroImmatricolazione,
                                    targaPeschereccio,
                                    statoBandiera,
                                    titoloSezioneTrasferimento
                                    );

            }
        }

        /// <summary>
        /// Draws a vessel block as stacked tables at 85% width. The block has a borderless title, a
        /// bordered row with name and radio id, and a bordered row with EU id, registration number
        /// and flag state. It ends with a "Comandante:" caption, a two-column row with the master's
        /// name, and a spacer.
        /// </summary>
        private void aggiungiDettagliNaveTrasf(ref Document pdf,
                                                string nomeComandante,
                                                string nomeNave,
                                                string idRadio,
                                                string idUE,
                                                string numeImmatricolazione,
                                                string statoBandiera,
                                                string titolo)
        {
            PdfPCell blanckRowTable = new PdfPCell(new Phrase("", TIMES_ROMAN_BOLD));
            // Only this second cell, which carries the title, is added to the table.
            blanckRowTable = new PdfPCell(new Phrase(titolo, TIMES_ROMAN_BOLD));
            blanckRowTable.Border = Rectangle.NO_BORDER;
            blanckRowTable.HorizontalAlignment = 0; //0=Left, 1=Centre, 2=Right

            PdfPTable tblTitolo = new PdfPTable(1);
            tblTitolo.WidthPercentage = 85;
            tblTitolo.AddCell(blanckRowTable);
            pdf.Add(tblTitolo);

            PdfPTable tblNomeNaveTrasf = new PdfPTable(4);
            // The relative widths 10:50:10:30 give the ship name half of the row.
            float[] widthsBNomeNaveTrasf = new float[] { 10f, 50f, 10f, 30f };
            tblNomeNaveTrasf.SetTotalWidth(widthsBNomeNaveTrasf);
            tblNomeNaveTrasf.WidthPercentage = 85;

            PdfPCell nomeDiNave = new PdfPCell(new Phrase("Nome: ", TIMES_ROMAN_BOLD));
            nomeDiNave.HorizontalAlignment = 0;

            PdfPCell txtNome = new PdfPCell(new Phrase(nomeNave, TIMES_ROMAN));
            txtNome.HorizontalAlignment = 0;

            PdfPCell idRadioLbl = new PdfPCell(new Phrase("ID Radio: ", TIMES_ROMAN_BOLD));
            nomeDiNave.HorizontalAlignment = 0;

            PdfPCell idRadioTxt = new PdfPCell(new Phrase(idRadio, TIMES_ROMAN));
            txtNome.HorizontalAlignment = 0;

            tblNomeNaveTrasf.AddCell(nomeDiNave);
            tblNomeNaveTrasf.AddCell(txtNome);
            tblNomeNaveTrasf.AddCell(idRadioLbl);
            tblNomeNaveTrasf.AddCell(idRadioTxt);
            pdf.Add(tblNomeNaveTrasf);

            tblNomeNaveTrasf = new PdfPTable(6);
            // Six columns at 10:15:15:15:10:15 hold three label/value pairs.
            float[] widthsNomeNaveTrasf = new float[] { 10f, 15f, 15f, 15f, 10f, 15f };
            tblNomeNaveTrasf.SetTotalWidth(widthsNomeNaveTrasf);
            tblNomeNaveTrasf.WidthPercentage = 85;

            PdfPCell idUNave = new PdfPCell(new Phrase("ID UE: ", TIMES_ROMAN_BOLD));
            nomeDiNave.HorizontalAlignment = 0;

            PdfPCell txtIDUE = new PdfPCell(new Phrase(idUE, TIMES_ROMAN));
            txtNome.HorizontalAlignment = 0;

            PdfPCell lblNumImm = new PdfPCell(new Phrase("Num. Immatricolazione: ", TIMES_ROMAN_BOLD));
            lblNumImm.HorizontalAlignment = 0;

            PdfPCell txtNumImm = new PdfPCell(new Phrase(numeImmatricolazione, TIMES_ROMAN));
            txtNumImm.HorizontalAlignment = 0;

            PdfPCell lblStatBandiera = new PdfPCell(new Phrase("StatoBandiera: ", TIMES_ROMAN_BOLD));
            lblStatBandiera.HorizontalAlignment = 0;

            PdfPCell txtStatBandiera = new PdfPCell(new Phrase(statoBandiera, TIMES_ROMAN));
            txtStatBandiera.HorizontalAlignment = 0;

            tblNomeNaveTrasf.AddCell(idUNave);
            tblNomeNaveTrasf.AddCell(txtIDUE);
            tblNomeNaveTrasf.AddCell(lblNumImm);
            tblNomeNaveTrasf.AddCell(txtNumImm);
            tblNomeNaveTrasf.AddCell(lblStatBandiera);
            tblNomeNaveTrasf.AddCell(txtStatBandiera);
            pdf.Add(tblNomeNaveTrasf);

            PdfPCell comandanteLabel = new PdfPCell(new Phrase("Comandante:", TIMES_ROMAN_BOLD));
            comandanteLabel.Border = Rectangle.NO_BORDER;
            comandanteLabel.HorizontalAlignment = 0; //0=Left, 1=Centre, 2=Right

            PdfPTable tblComandanteLabel = new PdfPTable(1);
            tblComandanteLabel.WidthPercentage = 85;
            tblComandanteLabel.AddCell(comandanteLabel);
            pdf.Add(tblComandanteLabel);

            // Two equal columns hold the label and the master's name.
            PdfPTable tblComandante = new PdfPTable(2);
            tblComandante.WidthPercentage = 85;

            PdfPCell comandante = new PdfPCell(new Phrase("Nome e Cognome: ", TIMES_ROMAN_BOLD));
            comandante.HorizontalAlignment = 0;

            PdfPCell txtComandante = new PdfPCell(new Phrase(nomeComandante, TIMES_ROMAN));
            txtComandante.HorizontalAlignment = 0;

            tblComandante.AddCell(comandante);
            tblComandante.AddCell(txtComandante);
            pdf.Add(tblComandante);
            aggiungiRigaBianca10(ref pdf);
        }

        /// <summary>
        /// Draws a "Specie trasferite" title and, for each species row, the general species block
        /// with name, weight (through the decimal helper) and gear code, followed by a spacer. The
        /// transfer builder uses this only when FLAG_TONNOROSSO is "0".
        /// </summary>
        private void aggiungiSpecieTrasferimentoNoTR(ref Document pdf, string progr)
        {
            DataSet specieTrasferimento = estraiSpecieTrasferimentoNoTR(progr);
            if (aggiungiSezione(specieTrasferimento))
            {

                aggiungiTitoloSottodichiarazione(ref pdf, "Specie trasferite");
                for (int i = 0; i < specieTrasferimento.Tables[0].Rows.Count; i++)
                {
                    string specie = specieTrasferimento.Tables[0].Rows[i]["NAME"].ToString();
                    string peso = Utility.ConverteDaObjectToStringaDecimal(specieTrasferimento.Tables[0].Rows[i]["WT"]);
                    string attrezzo = specieTrasferimento.Tables[0].Rows[i]["GE"].ToString();

                    aggiungiSezioneSpecieNoTonnoRosso(ref pdf, specie, peso, attrezzo);

                    aggiungiRigaBianca10(ref pdf);
                }
            }
        }


    }
}
