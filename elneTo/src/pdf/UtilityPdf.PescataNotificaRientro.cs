/*
 * Writes two kinds of declaration into an iTextSharp Document: a catch declaration and a
 * preventive return notification. Both entry points read data sets keyed by `progr`, and some
 * queries also use the class field `ir`. For each row they add header cells, then call the nested
 * section writers in a fixed order, each of which runs its own query and writes tables for the
 * rows it finds. Output order matters: every writer appends to the same Document, so the order of
 * calls is the order on the page. Besides the Document, the methods share the class field
 * `usaTrapLine`, the font fields and the global `App.GB.abilitazioneTrapLine` setting. The two
 * entry points catch any exception and throw a new one with a fixed Italian prefix.
 */
using System;
using iTextSharp.text;
using System.Data;
using elneTo.dataLayer;
using iTextSharp.text.pdf;
using elneTo.businessLayer;


namespace elneTo.pdf
{
    partial class UtilityPdf : PdfPageEventHelper
    {
        /// <summary>
        /// Adds the bluefin tuna detail for a departure: it loads species through
        /// DL_MV2JDSPE.selectSpeciePartenza and, if aggiungiSezione accepts the data set, writes
        /// the title and then one tuna section per matching row. The title is written before any
        /// row is checked, so it can appear even when no row has code "BFT".
        /// </summary>
        private void aggiungiSpeciePartenzaTonnoRosso(ref Document pdf, string progr)
        {
            DL_MV2JDSPE dl = new DL_MV2JDSPE();

            DataSet ds = dl.selectSpeciePartenza(progr);
            if (aggiungiSezione(ds))
            {
                aggiungiTitoloSottodichiarazione(ref pdf, "Dettaglio Tonno Rosso");
                if (ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            // The match is an exact, case-sensitive string comparison on SN, so
                            // rows with any other value, or an empty one, are skipped without
                            // output.
                            if (ds.Tables[0].Rows[i]["SN"].ToString() == "BFT")
                            {
                                // WT and NQ are formatted through
                                // ConverteDaObjectToStringaDecimal, but NF is passed as its raw
                                // ToString text.
                                string Peso = Utility.ConverteDaObjectToStringaDecimal( ds.Tables[0].Rows[i]["WT"]);
                                string NrScSN = ds.Tables[0].Rows[i]["NF"].ToString();
                                string Conteggio = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["NQ"]);

                                string NomeCom = ds.Tables[0].Rows[i]["NB"].ToString();
                                string NomeSc = ds.Tables[0].Rows[i]["S6"].ToString();
                                string CodeSc = ds.Tables[0].Rows[i]["S8"].ToString();

                                String ge = ds.Tables[0].Rows[i]["GE"].ToString();
                                String zona_fao = ds.Tables[0].Rows[i]["ZONA_FAO"].ToString();
                                String area_gsa = ds.Tables[0].Rows[i]["AREA_GSA"].ToString();

                                // Argument order matters for aggiungiSezioneSpecieTonnoRosso:
                                // after the gear code come two trap-line values, left empty here,
                                // and then FAO zone and GSA area. The CVT and JCI writers fill the
                                // trap-line slots and leave the zones empty.
                                aggiungiSezioneSpecieTonnoRosso(ref pdf, Conteggio, NomeCom, NomeSc, CodeSc, Peso, NrScSN, ge, "","", zona_fao, area_gsa);

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one catch declaration block per row returned by estraiPesca. Each block starts
        /// with a header built from that row's date, position, zones and X-marked flags. When gear
        /// rows exist, it then adds the partner list, the bluefin tuna sections, the gear, the
        /// catch and the sensitive species, in that order. A single separaDich call follows the
        /// whole loop.
        /// </summary>
        private void aggiungiDichiarazionePescata(ref Document pdf, string progr)
        {
            try
            {
                // Tables[0] is read without a check, so a data set with no table throws here, and
                // the catch below wraps the error.
                DataSet ds = estraiPesca(progr);
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    bool isBarcaPartner = false;
                    // The date is printed exactly as ToString returns it; no formatting is applied
                    // here.
                    string dataOraEvento = ds.Tables[0].Rows[i]["DA_TI"].ToString();
                    string lrPescata = ds.Tables[0].Rows[i]["LR"].ToString();
                    string flagIspezione = ds.Tables[0].Rows[i]["IS"].ToString();
                    string flagTonnoRosso = ds.Tables[0].Rows[i]["FLAG_TONNOROSSO"].ToString();

                    string lat = ds.Tables[0].Rows[i]["LT"].ToString();
                    string lon = ds.Tables[0].Rows[i]["LG"].ToString();
                    string zona_gsa = ds.Tables[0].Rows[i]["AREA_GSA"].ToString();
                    string zona_gfcm = ds.Tables[0].Rows[i]["AREA_GFCM"].ToString();
                    string zona_fao = ds.Tables[0].Rows[i]["ZONA_FAO"].ToString();
                    bool attrezzoUsato = false;

                    // The gear query depends only on progr, not on row i, so every row in the loop
                    // gets the same gear result and the same attrezzoUsato value.
                    DataSet attrezzoPescata = estraiAttrezzoPescata(progr);
                    if (attrezzoPescata.Tables[0].Rows.Count > 0)
                        attrezzoUsato = true;

                    // Each flag is shown as "X" when the column holds exactly "1" and as an empty
                    // cell for any other value, including an empty one.
                    if (lrPescata.Equals("1"))
                    {
                        lrPescata = "X";
                    }
                    else
                    {
                        lrPescata = "";
                    }

                    string flagPartner = ds.Tables[0].Rows[i]["FLAG_PARTNER"].ToString();
                    if (flagPartner.Equals("1"))
                    {
                        flagPartner = "X";
                        isBarcaPartner = true;
                    }

                    else
                    {
                        flagPartner = "";
                    }

                    if (flagIspezione.Equals("1"))
                    {
                        flagIspezione = "X";
                    }
                    else
                    {
                        flagIspezione = "";
                    }

                    //nella stampa presente non viene utilizzato il flag per l utilizzo o meno delle coordinate, quindi
                    //vengono mostrate sempre le coordinate

                    string lonGrad = "";
                    string latGrad = "";
                    // The raw LG/LT strings are converted into the two out strings. Longitude goes
                    // in first, but the header call below takes latitude before longitude, so the
                    // argument order must be kept in step.
                    core.GPS.ConvertiCoordinate(lon, lat,out lonGrad, out latGrad);

                    // The header is written for every row, even when no gear is recorded and none
                    // of the detail sections follow.
                    aggiungiIntestazioneDichiarazionePesca(ref pdf, dataOraEvento, latGrad, lonGrad
                        , lrPescata, flagPartner, flagIspezione, zona_gsa, zona_gfcm,zona_fao, attrezzoUsato);

                    if (attrezzoUsato)
                    {
                        // The partner vessel list, with its own title, appears only when
                        // FLAG_PARTNER was "1".
                        if (isBarcaPartner)
                        {
                            aggiungiTitoloSottodichiarazione(ref pdf, "lista navi partner");
                            aggiungiListaNaviPartner(ref pdf, progr);
                        }
                        // usaTrapLine is a field of the class, not a local, so it is reset for
                        // each declaration row before being recomputed. Otherwise a value from an
                        // earlier row would remain.
                        usaTrapLine = false;
                        foreach (DataRow rigaAttrezzo in attrezzoPescata.Tables[0].Rows)
                        {
                            // The boxed column value is compared with "LLD" through object.Equals,
                            // so only a cell holding exactly that string matches; a DBNull cell
                            // never does. One matching gear row, together with a global setting of
                            // "S", is enough to set the field.
                            if (rigaAttrezzo["GE"].Equals("LLD") && App.GB.abilitazioneTrapLine =="S")
                            {
                                usaTrapLine = true;
                            }
                        }

                        // For a bluefin declaration the page order is: catching-vessel blocks, a
                        // blank line, participating-vessel blocks, then the title and the JCI
                        // summary, then another blank line.
                        if (flagTonnoRosso.Equals("1"))
                        {
                            aggiungiCvtPescataTonnoRosso(ref pdf, progr);
                            aggiungiRigaBianca10(ref pdf);
                            aggiungiCvoPescataTonnoRosso(ref pdf, progr);

                            aggiungiTitoloSottodichiarazione(ref pdf, "riepilogo Tonno Rosso pescato");
                            aggiungiSpecieJCI(ref pdf, progr);
                            aggiungiRigaBianca10(ref pdf);

                        }
                        // Gear, catch list and sensitive species follow for every declaration that
                        // has gear, whether or not it is bluefin.
                        aggiungiAttrezzoPescata(ref pdf, progr);
                        aggiungiRigaBianca10(ref pdf);


                        aggiungiListaPescato(ref pdf, progr);
                        aggiungiRigaBianca10(ref pdf);
                        aggiungiListaSensibili(ref pdf, progr);
                        aggiungiRigaBianca10(ref pdf);
                    }
                }
                // The separator is added once after all declaration rows, not between them.
                separaDich(ref pdf);
            }
            catch (Exception exc)
            {
                // Only the message text of the caught exception is kept. It is appended straight
                // after the fixed prefix, with no separating space.
                throw new Exception("Dichiarazione di pescata in errore" + exc.Message);
            }
        }
        /// <summary>
        /// Lists the catching vessels for the bluefin catch. Rows come from estraiCvt using the
        /// class field ir and progr. For each vessel it writes the vessel block and then that
        /// vessel's species, selected by the row's CONT_CVT counter.
        /// </summary>
        private void aggiungiCvtPescataTonnoRosso(ref Document pdf, string progr)
        {
            DataSet ds = estraiCvt(ir, progr);
            if (aggiungiSezione(ds))
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string ir_cvt = ds.Tables[0].Rows[i]["IR_CVT"].ToString();
                    string rc = ds.Tables[0].Rows[i]["RC"].ToString();
                    string na = ds.Tables[0].Rows[i]["NA"].ToString();
                    string ircs = ds.Tables[0].Rows[i]["IN"].ToString();
                    string cont_cvt = ds.Tables[0].Rows[i]["CONT_CVT"].ToString();
                    // The last argument is the caption shown for this vessel block; the CVO writer
                    // reuses aggiungiCVTCVO with a different caption.
                    aggiungiCVTCVO(ref pdf, na, rc, ir_cvt, ircs, "BARCA CATTURANTE IL TONNO ROSSO");
                    aggiungiSpecieCVT(ref pdf, progr, cont_cvt);
                }
            }
        }
        /// <summary>
        /// Writes the species caught by one CVT vessel, selected by progr and the vessel's counter.
        /// There is no aggiungiSezione check here, so an empty table simply adds nothing.
        /// </summary>
        private void aggiungiSpecieCVT(ref Document pdf, string progr, string cont_cvt)
        {
            DataSet ds = estraiCvtSpe(progr, cont_cvt);
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                string conteggioCvt = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["NQ"]);
                string nome_comune = ds.Tables[0].Rows[i]["NB"].ToString();
                string nomeScien = ds.Tables[0].Rows[i]["S6"].ToString();
                string codeScien = ds.Tables[0].Rows[i]["S8"].ToString();
                string Peso_cvt = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["WT"]);
                string NrScSN_cvt = ds.Tables[0].Rows[i]["NF"].ToString();
                string ge_cvt = ds.Tables[0].Rows[i]["GE"].ToString();
                // The trap-line weight is decimal-formatted like WT and NQ, but the trap-line fish
                // count NF_TL is passed as raw text.
                string cont_tl = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["WT_TL"]);
                string nfishsc_tl = ds.Tables[0].Rows[i]["NF_TL"].ToString();

                // The trap-line values fill the two slots after the gear code; the FAO and GSA
                // slots are left empty.
                aggiungiSezioneSpecieTonnoRosso(ref pdf, conteggioCvt, nome_comune, nomeScien, codeScien, Peso_cvt, NrScSN_cvt, ge_cvt, cont_tl, nfishsc_tl, "", "");
            }
        }
        /// <summary>
        /// Mirrors the CVT writer for participating vessels: it reads estraiCvo with ir and progr
        /// and keys each vessel's species by CONT_CVO. It also adds a blank line after every
        /// vessel, which the CVT writer does not.
        /// </summary>
        private void aggiungiCvoPescataTonnoRosso(ref Document pdf, string progr)
        {
            DataSet ds = estraiCvo(ir, progr);
            if (aggiungiSezione(ds))
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string ir_cvo = ds.Tables[0].Rows[i]["IR_CVO"].ToString();
                    string rc = ds.Tables[0].Rows[i]["RC"].ToString();
                    string na = ds.Tables[0].Rows[i]["NA"].ToString();
                    string ircs = ds.Tables[0].Rows[i]["IN"].ToString();
                    string cont_cvo = ds.Tables[0].Rows[i]["CONT_CVO"].ToString();
                    aggiungiCVTCVO(ref pdf, na, rc, ir_cvo, ircs, "BARCA PARTECIPANTE");
                    aggiungiSpecieCVO(ref pdf, progr, cont_cvo);
                    aggiungiRigaBianca10(ref pdf);
                }
            }
        }
        /// <summary>
        /// Writes the species of one CVO vessel. Unlike the CVT version, it reads no trap-line
        /// columns, so all four trailing slots of the tuna section are empty.
        /// </summary>
        private void aggiungiSpecieCVO(ref Document pdf, string progr, string cont_cvo)
        {
            DataSet ds = estraiCvoSpe(progr, cont_cvo);
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                string conteggioCvo = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["NQ"]);
                string nome_comune = ds.Tables[0].Rows[i]["NB"].ToString();
                string nomeScien = ds.Tables[0].Rows[i]["S6"].ToString();
                string codeScien = ds.Tables[0].Rows[i]["S8"].ToString();
                string Peso_cvt = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["WT"]);
                string NrScSN_cvt = ds.Tables[0].Rows[i]["NF"].ToString();
                string ge_cvt = ds.Tables[0].Rows[i]["GE"].ToString();

                aggiungiSezioneSpecieTonnoRosso(ref pdf, conteggioCvo, nome_comune, nomeScien, codeScien, Peso_cvt, NrScSN_cvt, ge_cvt,"","","","");
            }
        }
        /// <summary>
        /// Writes the bluefin summary rows from estraiJci, including trap-line weight and count,
        /// under the title set by the caller. Rows appear only when aggiungiSezione accepts the
        /// data set.
        /// </summary>
        private void aggiungiSpecieJCI(ref Document pdf, String progr)
        {
            DataSet ds = estraiJci(progr);
            if (aggiungiSezione(ds))
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string conteggioJci = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["NQ"]);
                    string nome_comune = ds.Tables[0].Rows[i]["NB"].ToString();
                    string nomeScien = ds.Tables[0].Rows[i]["S6"].ToString();
                    string codeScien = ds.Tables[0].Rows[i]["S8"].ToString();
                    string Peso_cvt = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["WT"]);
                    string NrScSN_cvt = ds.Tables[0].Rows[i]["NF"].ToString();
                    string ge_cvt = ds.Tables[0].Rows[i]["GE"].ToString();
                    string cont_tl = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["WT_TL"]);
                    string nfishsc_tl = ds.Tables[0].Rows[i]["NF_TL"].ToString();
                    aggiungiSezioneSpecieTonnoRosso(ref pdf,conteggioJci,nome_comune,nomeScien,codeScien,Peso_cvt,NrScSN_cvt,ge_cvt,
                        cont_tl,nfishsc_tl,"", "");
                }
            }
        }
        /// <summary>
        /// Writes one detail block per partner vessel. There is no aggiungiSezione check, so with
        /// zero rows the caller's "lista navi partner" title stands alone.
        /// </summary>
        private void aggiungiListaNaviPartner(ref Document pdf, string progr)
        {
            DataSet ds = estraiListaNaviPartnerPescata(progr);
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                string rc = ds.Tables[0].Rows[i]["RC"].ToString();
                string ncs = ds.Tables[0].Rows[i]["XR"].ToString();
                string nazCComp = ds.Tables[0].Rows[i]["FS"].ToString();
                string matr = ds.Tables[0].Rows[i]["MA"].ToString();
                string nazNave = ds.Tables[0].Rows[i]["NA"].ToString();
                string IrCs = ds.Tables[0].Rows[i]["IR_PARTNER"].ToString();
                string nomeCom = ds.Tables[0].Rows[i]["NOME_COM"].ToString();
                string cognomeCom = ds.Tables[0].Rows[i]["COGNOME_COM"].ToString();
                string indirizzoCom = ds.Tables[0].Rows[i]["INDIRIZZO_COM"].ToString();
                string numeroCom = ds.Tables[0].Rows[i]["NUMERO_COM"].ToString();
                string capCom = ds.Tables[0].Rows[i]["CAP_COM"].ToString();
                string comuneCom = ds.Tables[0].Rows[i]["COMUNE_COM"].ToString();
                string statoCom = ds.Tables[0].Rows[i]["STATO_COM"].ToString();

                // A new DL_MV2J_PAES is created for each row. The FS and STATO_COM codes are each
                // turned into a name through selectNomeBySigla before printing.
                DL_MV2J_PAES dlPaesi = new DL_MV2J_PAES();

                string nomePaeze = dlPaesi.selectNomeBySigla(nazCComp);
                string Nomestato = dlPaesi.selectNomeBySigla(statoCom);

                // The final argument is the caption of the block, shared with other callers of
                // aggiungiDettagliNave.
                aggiungiDettagliNave(ref pdf, matr, nazNave, rc, IrCs, ncs, nomePaeze
                    , nomeCom, cognomeCom, indirizzoCom, numeroCom, capCom, comuneCom, Nomestato, "Info Nave partner");
            }

        }
        /// <summary>
        /// Writes the catch list from estraiListaPescatoNoTR under the title "Lista specie
        /// pescate", if aggiungiSezione accepts the data.
        /// </summary>
        private void aggiungiListaPescato(ref Document pdf, string progr)
        {
            DataSet ds = estraiListaPescatoNoTR(progr);
            if (aggiungiSezione(ds))
            {
                aggiungiTitoloSottodichiarazione(ref pdf, "Lista specie pescate");
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string dsc_sp = ds.Tables[0].Rows[i]["NAME"].ToString();
                    string Peso = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["WT"]);
                    // Here NF and NF_TL are decimal-formatted, unlike the bluefin sections, which
                    // pass NF as raw text.
                    string NrScSN = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["NF"]);
                    string ge = ds.Tables[0].Rows[i]["GE"].ToString();
                    string desc_sottotaglia = ds.Tables[0].Rows[i]["DESC_SOTTOTAGLIA"].ToString();
                    string cont_tl = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["WT_TL"]);
                    string nfishsc_tl = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["NF_TL"]);
                    string flagTR = "";
                    string color = "";
                    // flagTR, color and the last argument are always empty from this caller.
                    aggiungiSezioneSpecieNoTonnoRossoSottotaglia(ref pdf, dsc_sp, Peso, ge, NrScSN, cont_tl, nfishsc_tl, desc_sottotaglia,flagTR,color,"");
                }

            }
        }
        /// <summary>
        /// Writes the sensitive-species list from estraiListaSensibili. Each row gives name,
        /// weight, state, tag code, length, trap-line value and action. Rows appear only when
        /// aggiungiSezione accepts the data.
        /// </summary>
        private void aggiungiListaSensibili(ref Document pdf, String progr)
        {
            DataSet ds = estraiListaSensibili(progr);
            if (aggiungiSezione(ds))
            {
                aggiungiTitoloSottodichiarazione(ref pdf, "Lista specie sensibili");
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string desNomC = ds.Tables[0].Rows[i]["NAME"].ToString();
                    string Peso = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["PESO"]);
                    string stato = ds.Tables[0].Rows[i]["STATO_DESC"].ToString();
                    string targhettaCode = ds.Tables[0].Rows[i]["TARGHETTA_CODE"].ToString();
                    string lunghezza = ds.Tables[0].Rows[i]["LUNGHEZZA"].ToString();
                    string trapline = ds.Tables[0].Rows[i]["TRAPLINE"].ToString();
                    string azione = ds.Tables[0].Rows[i]["AZIONE_DESC"].ToString();
                    string flagTR = "";
                    string color = "";

                    // Argument order differs from the column order above: state comes before
                    // weight, and length before tag code.
                    aggiungiSezioneSpecieSensibili(ref pdf,desNomC,stato,Peso,lunghezza,targhettaCode,trapline,flagTR,color,azione);

                }
            }

        }

        /// <summary>
        /// A variant of the catch list that is filtered by GSA and FAO area through
        /// estraiListaPescatoNoTRGroup. It has no fish count or trap-line values, so those slots
        /// are passed as empty strings.
        /// </summary>
        private void aggiungiListaPescatoGroup(ref Document pdf, string progr, string gsa, string fao)
        {
            DataSet ds = estraiListaPescatoNoTRGroup(progr, gsa, fao);
            if (aggiungiSezione(ds))
            {
                aggiungiTitoloSottodichiarazione(ref pdf, "Lista specie pescate");
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string dsc_sp = ds.Tables[0].Rows[i]["NAME"].ToString();
                    string Peso = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["WT"]);
                    string ge = ds.Tables[0].Rows[i]["GE"].ToString();
                    string desc_sottotaglia = ds.Tables[0].Rows[i]["DESC_SOTTOTAGLIA"].ToString();
                    string cont_tl = "";
                    string nfishsc_tl = "";
                    string flagTR = "";
                    string color = "";
                    aggiungiSezioneSpecieNoTonnoRossoSottotaglia(ref pdf, dsc_sp, Peso, ge, "", cont_tl, nfishsc_tl, desc_sottotaglia,flagTR,color,"");
                }

            }
        }
        /// <summary>
        /// Writes the gear section. For each gear row it writes the gear line, then either the
        /// set/retrieval lists or a fishing-time table, and then the gear-loss block if one exists.
        /// The gear query and the loss query are both run once before the loop.
        /// </summary>
        private void aggiungiAttrezzoPescata(ref Document pdf, String progr)
        {
            DataSet ds = estraiAttrezzoPescata(progr);
            DataSet ds1 = estraiAttrezzoPerduto(progr);
            if (aggiungiSezione(ds))
            {
                aggiungiTitoloSottodichiarazione(ref pdf, "Attrezzo");
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string desAt = ds.Tables[0].Rows[i]["DENOM"].ToString();
                    string NrScSN = ds.Tables[0].Rows[i]["QG"].ToString();
                    string desNomC = ds.Tables[0].Rows[i]["TL"].ToString();
                    string Peso = ds.Tables[0].Rows[i]["ME"].ToString();
                    string nrc = ds.Tables[0].Rows[i]["GE"].ToString();
                    string numero_targhetta = ds.Tables[0].Rows[i]["DU"].ToString();
                    string trapline = ds.Tables[0].Rows[i]["FO"].ToString();
                    string usoTrapline = "N";
                    // The trap-line marker is "S" only for gear code "LLD" while the global
                    // setting is "S"; otherwise it is "N".
                    if (ds.Tables[0].Rows[i]["GE"].Equals("LLD") && App.GB.abilitazioneTrapLine == "S")
                    {
                        usoTrapline = "S";
                    }
                    aggiungiSezioneAttrezzo(ref pdf, desAt, Peso, NrScSN, desNomC, nrc, usoTrapline, "", "", "", "", "");
                    // isAttrezzoGesGer is called with progr alone, so every gear row of the
                    // declaration takes the same branch.
                    if (isAttrezzoGesGer(progr))
                    {
                        aggiungiRigaBianca10(ref pdf);
                        aggiungiInformazioniCalataErecupero(ref pdf, progr, nrc);
                    }
                    else
                    {
                        // With four columns and exactly four cells, the table forms a single row:
                        // label, value, label, value. It uses 85% of the page width.
                        PdfPTable table = new PdfPTable(4);
                        table.WidthPercentage = 85;

                        PdfPCell cell1 = new PdfPCell(new Phrase("Tempo di pesca (ore): ", TIMES_ROMAN_BOLD));
                        cell1.HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT;
                        // The DU column, held in numero_targhetta, is printed under the
                        // fishing-time label.
                        PdfPCell cell2 = new PdfPCell(new Phrase(numero_targhetta, TIMES_ROMAN));
                        cell2.HorizontalAlignment = Element.ALIGN_LEFT;

                        PdfPCell cell3 = new PdfPCell(new Phrase("Numero operazioni di pesca: ", TIMES_ROMAN_BOLD));
                        cell3.HorizontalAlignment = Element.ALIGN_LEFT;

                        // The FO column, held in trapline, is printed under the operations-count
                        // label.
                        PdfPCell cell4 = new PdfPCell(new Phrase(trapline, TIMES_ROMAN));
                        cell4.HorizontalAlignment = Element.ALIGN_LEFT;

                        table.AddCell(cell1);
                        table.AddCell(cell2);

                        table.AddCell(cell3);
                        table.AddCell(cell4);
                        pdf.Add(table);

                    }


                    // ds1 does not depend on i, so when it passes the check, the same loss block
                    // is written under every gear row.
                    if (aggiungiSezione(ds1))
                    {
                        aggiungiRigaBianca10(ref pdf);
                        // Only the first loss row is read; any further rows are not printed.
                        string daTi = ds1.Tables[0].Rows[0]["DA_TI"].ToString();
                        string lat = ds1.Tables[0].Rows[0]["LT"].ToString();
                        string lon = ds1.Tables[0].Rows[0]["LG"].ToString();
                        string flagAttrezzoSetting = ds1.Tables[0].Rows[0]["FLAG_ATTREZZOPARZ"].ToString();
                        // Only "1" gives the "(parziale)" title. An empty flag and any other value
                        // both give the plain title, so the two branches are equivalent apart from
                        // "1".
                        if (!flagAttrezzoSetting.Equals(""))
                        {
                            if (flagAttrezzoSetting.Equals("1"))
                                aggiungiTitoloSottoSottodichiarazione(ref pdf, "perdita attrezzo (parziale)");
                            else
                                aggiungiTitoloSottoSottodichiarazione(ref pdf, "perdita attrezzo");
                        }
                        else
                        {
                            aggiungiTitoloSottoSottodichiarazione(ref pdf, "perdita attrezzo");
                        }
                        DL_MV2JFGLS dlFgls = new DL_MV2JFGLS();
                        // The loss reason is looked up from the NN code through
                        // DL_MV2JFGLS.RitornaMotivoPerdita.
                        string motivo = dlFgls.RitornaMotivoPerdita(ds1.Tables[0].Rows[0]["NN"].ToString());

                        aggiungiSottoDichiarazioneCoordinatePerdita(ref pdf, daTi, lat, lon, motivo);
                    }
                }
            }
        }
        /// <summary>
        /// Writes the set and retrieval lists for gear. The sets come from estraiCalata and the
        /// retrievals from estraiRecupero, both using ir and progr. Each list has its own title and
        /// is written only when aggiungiSezione accepts it.
        /// </summary>
        private void aggiungiInformazioniCalataErecupero(ref Document pdf, String progr,string ge)
        {
            DataSet ds = estraiCalata(ir, progr);
            DataSet ds1 = new DataSet();
            DL_MV2J_FAR dlFar = new DL_MV2J_FAR();
            if (aggiungiSezione(ds))
            {
                aggiungiTitoloSottoSottodichiarazione(ref pdf, "lista calate");
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    // The time shown for a set is taken from the PD_PT column.
                    string daTi = ds.Tables[0].Rows[i]["PD_PT"].ToString();
                    string lat = ds.Tables[0].Rows[i]["LT"].ToString();
                    string lon = ds.Tables[0].Rows[i]["LG"].ToString();


                    aggiungiSottoDichiarazioneCoordinate(ref pdf, daTi, lat, lon);
                }
                aggiungiRigaBianca10(ref pdf);
            }
            
            // The retrieval query runs even when the set list was skipped, so the two lists are
            // independent.
            DataSet dsRecupero = estraiRecupero(ir, progr);
            if (aggiungiSezione(dsRecupero))
            {
                aggiungiTitoloSottoSottodichiarazione(ref pdf, "lista recuperi");
                for (int i = 0; i < dsRecupero.Tables[0].Rows.Count; i++)
                {
                    string daTi = dsRecupero.Tables[0].Rows[i]["PD_PT"].ToString();
                    string lat = dsRecupero.Tables[0].Rows[i]["LT"].ToString();
                    string lon = dsRecupero.Tables[0].Rows[i]["LG"].ToString();
                    string cont_ger = dsRecupero.Tables[0].Rows[i]["CONT_GER"].ToString();
                    aggiungiSottoDichiarazioneCoordinate(ref pdf, daTi, lat, lon);
                    // The nets for each retrieval come from estraiGil, keyed by that retrieval's
                    // CONT_GER. They are printed directly under that retrieval's coordinates, with
                    // a blank line after each net.
                    ds1 = estraiGil(cont_ger);
                    if (aggiungiSezione(ds1))
                    {
                        aggiungiRigaBianca10(ref pdf);
                        for (int j = 0; j < ds1.Tables[0].Rows.Count; j++)
                        {
                            string fl = ds1.Tables[0].Rows[j]["FL"].ToString();
                            string fd = ds1.Tables[0].Rows[j]["FD"].ToString();
                            string st = ds1.Tables[0].Rows[j]["ST"].ToString();
                            aggiungiSezioneRetiImprocco(ref pdf, fl, fd, st);
                            aggiungiRigaBianca10(ref pdf);
                        }
                    }
                }
                aggiungiRigaBianca10(ref pdf);
            }

        }
        /// <summary>
        /// Writes one preventive return notification per row. Each row gives five label/value
        /// lines, followed by the notification species and blank lines around them. separaDich is
        /// called once after all rows, and any error is rethrown with the same kind of prefix as
        /// the catch declaration.
        /// </summary>
        private void aggiungiDichiarazioneNotificaPreventivaRientro(ref Document pdf, string progr)
        {
            try
            {
                DataSet ds = estraiNotificaPreventivaRientro(progr);
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string dataArrivo = ds.Tables[0].Rows[i]["DA_TI"].ToString();
                    string dataSbarcoPrevista = ds.Tables[0].Rows[i]["PD_PT"].ToString();
                    string scaloDesc = ds.Tables[0].Rows[i]["PO"].ToString();
                    string dataSez = ds.Tables[0].Rows[i]["data_sez"].ToString();
                    // The PO value is passed through Utility.GetPorto and the result is what the
                    // PORTO line prints. The PC code is likewise passed through
                    // GetMotivoRientroScalo for the reason line.
                    string scalo = Utility.GetPorto(scaloDesc);
                    string cod_motivo_rientro = ds.Tables[0].Rows[i]["PC"].ToString();                  
                    string motivo_rientro = Utility.GetMotivoRientroScalo(cod_motivo_rientro);

                    bool isTonnoRosso = ds.Tables[0].Rows[0]["FLAG_TONNOROSSO"].ToString().Equals("1") ? true : false;

                    // Each line is its own borderless three-cell table. The column widths 40/40/20
                    // set the proportions within 90% of the page width, so the label column lines
                    // up from one table to the next.
                    PdfPTable table = new PdfPTable(3);
                    float[] widths = new float[] { 40f, 40f, 20f };
                    table.SetTotalWidth(widths);
                    table.WidthPercentage = 90;

                    // Only the first table puts the notification title in the first column; the
                    // following tables leave that cell empty so their labels align under "DATA E
                    // ORA".
                    PdfPCell cell = new PdfPCell(new Phrase("NOTIFICA PREV. RIENTRO.", TIMES_ROMAN_BOLD_12));
                    cell.Border = 0;
                    cell.HorizontalAlignment = Element.ALIGN_LEFT;

                    PdfPCell cell1 = new PdfPCell(new Phrase("DATA E ORA: ", TIMES_ROMAN_BOLD_12));
                    cell1.Border = 0;
                    cell1.HorizontalAlignment = Element.ALIGN_LEFT;

                    // data_sez is printed as the notification time. The arrival time (DA_TI) and
                    // the landing time (PD_PT) have their own lines below.
                    PdfPCell cell2 = new PdfPCell(new Phrase(dataSez, TIMES_ROMAN));
                    cell2.Border = 0;
                    cell2.HorizontalAlignment = Element.ALIGN_LEFT;



                    table.AddCell(cell);
                    table.AddCell(cell1);
                    table.AddCell(cell2);

                    pdf.Add(table);

                    // The variables are reused for a fresh table, because the previous one has
                    // already been added to the Document.
                    table = new PdfPTable(3);
                    widths = new float[] { 40f, 40f, 20f };
                    table.SetTotalWidth(widths);
                    table.WidthPercentage = 90;

                    cell = new PdfPCell(new Phrase("", TIMES_ROMAN_BOLD_12));
                    cell.Border = 0;
                    cell.HorizontalAlignment = Element.ALIGN_LEFT;

                    cell1 = new PdfPCell(new Phrase("DATA E ORA PREVISTA ARRIVO IN PORTO: ", TIMES_ROMAN_BOLD_12));
                    cell1.Border = 0;
                    cell1.HorizontalAlignment = Element.ALIGN_LEFT;

                    cell2 = new PdfPCell(new Phrase(dataArrivo, TIMES_ROMAN));
                    cell2.Border = 0;
                    cell2.HorizontalAlignment = Element.ALIGN_LEFT;

                    

                    table.AddCell(cell);
                    table.AddCell(cell1);
                    table.AddCell(cell2);
                    pdf.Add(table);
                    table = new PdfPTable(3);
                    widths = new float[] { 40f, 40f, 20f };
                    table.SetTotalWidth(widths);
                    table.WidthPercentage = 90;

                    cell = new PdfPCell(new Phrase("", TIMES_ROMAN_BOLD_12));
                    cell.Border = 0;
                    cell.HorizontalAlignment = Element.ALIGN_LEFT;

                    cell1 = new PdfPCell(new Phrase("DATA E ORA PREVISTA SBARCO: ", TIMES_ROMAN_BOLD_12));
                    cell1.Border = 0;
                    cell1.HorizontalAlignment = Element.ALIGN_LEFT;

                    cell2 = new PdfPCell(new Phrase(dataSbarcoPrevista, TIMES_ROMAN));
                    cell2.Border = 0;
                    cell2.HorizontalAlignment = Element.ALIGN_LEFT;

                 

                    table.AddCell(cell);
                    table.AddCell(cell1);
                    table.AddCell(cell2);
                    pdf.Add(table);
                    
                    table = new PdfPTable(3);
                    widths = new float[] { 40f, 40f, 20f };
                    table.SetTotalWidth(widths);
                    table.WidthPercentage = 90;

                    cell = new PdfPCell(new Phrase("", TIMES_ROMAN_BOLD_12));
                    cell.Border = 0;
                    cell.HorizontalAlignment = Element.ALIGN_LEFT;

                    cell1 = new PdfPCell(new Phrase("PORTO: ", TIMES_ROMAN_BOLD_12));
                    cell1.Border = 0;
                    cell1.HorizontalAlignment = Element.ALIGN_LEFT;

                    cell2 = new PdfPCell(new Phrase(scalo, TIMES_ROMAN));
                    cell2.Border = 0;
                    cell2.HorizontalAlignment = Element.ALIGN_LEFT;

                 

                    table.AddCell(cell);
                    table.AddCell(cell1);
                    table.AddCell(cell2);
                    pdf.Add(table);

                    table = new PdfPTable(3);
                    widths = new float[] { 40f, 40f, 20f };
                    table.SetTotalWidth(widths);
                    table.WidthPercentage = 90;

                    cell = new PdfPCell(new Phrase("", TIMES_ROMAN_BOLD_12));
                    cell.Border = 0;
                    cell.HorizontalAlignment = Element.ALIGN_LEFT;

                    cell1 = new PdfPCell(new Phrase("MOTIVO RIENTRO: ", TIMES_ROMAN_BOLD_12));
                    cell1.Border = 0;
                    cell1.HorizontalAlignment = Element.ALIGN_LEFT;

                    cell2 = new PdfPCell(new Phrase(motivo_rientro, TIMES_ROMAN));
                    cell2.Border = 0;
                    cell2.HorizontalAlignment = Element.ALIGN_LEFT;

                    table.AddCell(cell);
                    table.AddCell(cell1);
                    table.AddCell(cell2);
                    pdf.Add(table);
                    aggiungiRigaBianca10(ref pdf);
                    // The species are queried again with the same progr for every notification
                    // row, so each row's block repeats the same species list.
                    aggiungiSpecieNotificaPrevRientro(ref pdf, progr);
                    aggiungiRigaBianca10(ref pdf);

                }
                separaDich(ref pdf);
            }
            catch (Exception exc)
            {
                throw new Exception("Dichiarazione preventiva di rientro in errore" + exc.Message);
            }
        }
        /// <summary>
        /// Writes the notification species under the title "Specie Notifica Prev. Rientro". Every
        /// row gets a generic line with name, weight and gear; rows coded "BFT" also get a full
        /// tuna detail line with count, names and fish number.
        /// </summary>
        private void aggiungiSpecieNotificaPrevRientro(ref Document pdf, string progr)
        {
            DataSet ds = estraiSpecieNotificaPreventivaRientro(progr);
            if (aggiungiSezione(ds))
            {
                aggiungiTitoloSottodichiarazione(ref pdf, "Specie Notifica Prev. Rientro");
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string spec = ds.Tables[0].Rows[i]["SN"].ToString();
                    string desc_sp = ds.Tables[0].Rows[i]["NAME"].ToString();
                    string ge = ds.Tables[0].Rows[i]["GE"].ToString();
                    // The comparison is exact and case-sensitive. For example, a row with SN "BFT"
                    // and WT 12.5 produces two lines, while a row with SN "SWO" produces only the
                    // generic one.
                    if (spec.Equals("BFT"))
                    {
                        string Peso = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["WT"]);
                        string NrScSN = ds.Tables[0].Rows[i]["NF"].ToString();
                        string conteggio = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["NQ"]);
                        string nome_comune = ds.Tables[0].Rows[i]["NB"].ToString();
                        string nomeScien = ds.Tables[0].Rows[i]["S6"].ToString();
                        string codeScien = ds.Tables[0].Rows[i]["S8"].ToString();
                        aggiungiSezioneSpecieNoTonnoRosso(ref pdf, desc_sp, Peso, ge);
                        aggiungiSezioneSpecieTonnoRosso(ref pdf, conteggio, nome_comune, nomeScien, codeScien, Peso, NrScSN, ge,"","","","");
                    }
                    else
                    {
                        string Peso = Utility.ConverteDaObjectToStringaDecimal(ds.Tables[0].Rows[i]["WT"]);
                        aggiungiSezioneSpecieNoTonnoRosso(ref pdf, desc_sp, Peso, ge);
                    }


                }
            }



        }
        /// <summary>
        /// Loads the notification species through DL_MV2JPSPE.selectSpecieNotifica and writes the
        /// section title when aggiungiSezione accepts the data set.
        /// </summary>
        private void aggiungiSpecieNotificaPrevRientroTonnoRosso(ref Document pdf, string progr)
        {
            DL_MV2JPSPE dl = new DL_MV2JPSPE();

            DataSet ds = dl.selectSpecieNotifica(progr);
            if (aggiungiSezione(ds))
            {
                aggiungiTitoloSottodichiarazione(ref pdf, "Specie Notifica Prev. Rientro");
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                }


            }
        }
    }
}
