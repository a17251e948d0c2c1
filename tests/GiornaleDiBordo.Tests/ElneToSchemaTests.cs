using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static GiornaleDiBordo.Tests.ElneToDatabaseTests;

namespace GiornaleDiBordo.Tests
{
    /// <summary>
    /// Column types and queries of elneTo's data layer on the databases built from the schema
    /// scripts: the landing's live weight, the vertex order of an area, the declaration tables
    /// of the logbook PDF, the gear on board and the lost gear, the species on board, the catch
    /// exported by position, the edit of a sensitive species, the columns the message builders
    /// and the PDF's catch list read, the archives' update flags, the country rows' column order,
    /// and the fixed lists the screens offer. The DL methods read App.GB, so their SQL (resources,
    /// or the literal compiled in the method) is run here with their parameters.
    /// </summary>
    public class ElneToSchemaTests : IClassFixture<ElneToDatabasi>
    {
        private static readonly Assembly elneTo = typeof(elneTo.core.Request).Assembly;
        private const string IR = "ITA000012345";
        private readonly ElneToDatabasi db;

        public ElneToSchemaTests(ElneToDatabasi db)
        {
            this.db = db;
        }

        [Fact]
        public void Sbarco_PesoVivoDelCsv()
        {
            CultureInfo prima = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
            try
            {
                Esegui("INSERT INTO MV2JSPEC (CODE, NAME) VALUES ('HKE', 'Nasello')");
                // DL_MV2JLSPE_PRO.inserisciPresentazioneSbarco: conversion factor 1.13 (float), 10 kg.
                Esegui(Sql("T_MV2JLSPE_PRO_INSERISCI.sql"), ("@IR", IR), ("@PROGR", 1), ("@PROGR_SN", "1"), ("@FF", "A"), ("@PS", "FRE"), ("@PR", "WHL"),
                    ("@TY", "BOX"), ("@NN", 1), ("@AW", 10m), ("@CF", 1.13f), ("@SN", "HKE"), ("@WT_PRO", 10m), ("@PARTITA", "L1/14.03/2030"));
                // UtilityPdf.csvPresentazioneSbarco reads DL_MV2JLSPE_PRO.selectSpecie(progr, sn, progrSn).
                DataRow pro = Leggi(Letterale("DL_MV2JLSPE_PRO", "selectSpecie", 3, "SELECT"), ("@SN", "HKE"), ("@PROGR", "1"), ("@PROGR_SN", "1")).Rows[0];
                double pesoVivo = Convert.ToDouble(pro["CF"].ToString()) * Convert.ToDouble(pro["AW"].ToString());
                Assert.Equal("11,3", pesoVivo.ToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = prima;
            }
        }

        [Fact]
        public void AreaDaCoordinate_PoligonoDiDodiciVertici()
        {
            int[,] vertici = { { 44, 4, 12, 18 }, { 43, 42, 12, 2 }, { 43, 18, 12, 2 }, { 42, 56, 12, 18 }, { 42, 44, 12, 44 }, { 42, 44, 13, 16 },
                { 42, 56, 13, 42 }, { 43, 18, 13, 58 }, { 43, 42, 13, 58 }, { 44, 4, 13, 42 }, { 44, 16, 13, 16 }, { 44, 16, 12, 44 } };
            for (int i = 0; i < vertici.GetLength(0); i++)
                Esegui("INSERT INTO MV2JPUNTI_FAO (CODICE_FAO, PN_ORD, PN_LAT_G, PN_LAT_P, PN_LAT_S, PN_LAT_C, PN_LON_G, PN_LON_P, PN_LON_S, PN_LON_C) VALUES ('DODICI', @ORD, @LATG, @LATP, 0, 'N', @LONG, @LONP, 0, 'E')",
                    ("@ORD", i + 1), ("@LATG", vertici[i, 0]), ("@LATP", vertici[i, 1]), ("@LONG", vertici[i, 2]), ("@LONP", vertici[i, 3]));

            // DL_PUNTI.getPoligono: the vertices in the query's order, as PuntoBean.
            Assert.Equal("DODICI", AreaDelPunto(new[] { "DODICI" }, Letterale("DL_PUNTI", "getPoligono", 2, "SELECT"), "440000N", "0133000E"));
        }

        [Fact]
        public void ZoneDaCoordinate_DalloSchema()
        {
            // DL_PUNTI.getFAOFromCoordinates / getGSAFromCoordinates: every outline the schema ships
            // (getAree, getAreeGSA), in code order, the first that holds the point.
            string[] fao = Leggi(Letterale("DL_PUNTI", "getAree", 0, "SELECT")).Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
            string[] gsa = Leggi(Letterale("DL_PUNTI", "getAreeGSA", 0, "SELECT")).Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
            foreach (var (lt, lg, zona, area) in new[] { ("433000N", "0140000E", "37.2.1", "GSA17"), ("403000N", "0133000E", "37.1.3", "GSA10"), ("363000N", "0140000E", "37.2.2", "GSA16"), ("400000N", "0200000W", "27", null) })
            {
                Assert.Equal(zona, AreaDelPunto(fao, Letterale("DL_PUNTI", "getPoligono", 2, "SELECT"), lt, lg));
                Assert.Equal(area, AreaDelPunto(gsa, Letterale("DL_PUNTI", "getPoligonoGSA", 2, "SELECT"), lt, lg));
            }

            // A zone typed by hand (DL_MV2J_GSA.VerificaZonaFAO), and the statistical rectangle of
            // 41°45'N 12°45'E, which getAreaGFCM looks up as 41.5 and 12.5.
            Assert.NotEqual(0, Convert.ToInt32(Leggi(Letterale("DL_MV2J_GSA", "VerificaZonaFAO", 1, "SELECT"), ("@CODICE_FAO", "37.2.1")).Rows[0][0]));
            Assert.Equal("M23D7", Leggi(Letterale("DL_PUNTI", "getAreaGFCM", 4, "SELECT"), ("@GRADILAT", 41.5), ("@GRADILON", 12.5)).Rows.Cast<DataRow>().Single()["CELLCODE"]);
        }

        /// <summary>DL_PUNTI.getAreaWhereIsPunto on one Poligono per code, built from the vertex query's rows as PuntoBean.</summary>
        private string AreaDelPunto(string[] codici, string vertici, string lt, string lg)
        {
            Type puntoBean = elneTo.GetType("elneTo.dataLayer.PuntoBean", true);
            Type figura = elneTo.GetType("elneTo.dataLayer.Figura", true);
            IList aree = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(figura));
            foreach (string codice in codici)
            {
                IList punti = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(puntoBean));
                foreach (DataRow r in Leggi(vertici, (Regex.Match(vertici, @"@\w+").Value, codice)).Rows)
                {
                    object p = Activator.CreateInstance(puntoBean, true);
                    foreach (var (campo, colonna) in new[] { ("codice", r.Table.Columns[0].ColumnName), ("latG", "PN_LAT_G"), ("latP", "PN_LAT_P"), ("latS", "PN_LAT_S"), ("latQ", "PN_LAT_C"),
                        ("longG", "PN_LON_G"), ("longP", "PN_LON_P"), ("longS", "PN_LON_S"), ("longQ", "PN_LON_C") })
                        puntoBean.GetField(campo).SetValue(p, r[colonna]);
                    punti.Add(p);
                }
                aree.Add(Activator.CreateInstance(elneTo.GetType("elneTo.dataLayer.Poligono", true), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { punti }, null));
            }
            Type dlPunti = elneTo.GetType("elneTo.dataLayer.DL_PUNTI", true);
            return (string)dlPunti.GetMethod("getAreaWhereIsPunto").Invoke(Activator.CreateInstance(dlPunti, true), new object[] { aree, lt, lg });
        }

        [Fact]
        public void PdfGiornale_PartenzaInviata()
        {
            // DL_MV2J_DEP.insert, then DL_FLUSSI_OUT.aggiornaCodInvio marks it sent with its code.
            int progr = Esegui(Sql("T_MV2J_DEP_INSERT.sql"), ("@IR", IR), ("@DA_TI", new DateTime(2030, 3, 12, 6, 30, 0)), ("@PO", "ITANC"), ("@FLAG_TONNOROSSO", "0"), ("@PREGRESSO_ENABLE", "N"), ("@GMT", 3600));
            Esegui("UPDATE [MV2J_DEP] SET [COD_INVIO]=@COD_INVIO WHERE ([COD_INVIO] IS NULL)", ("@COD_INVIO", "7"));

            // DL_CONSULTAZIONE.selectDichPdf: the declaration tables of DL_UTILITY.selectListaDichiarazioni,
            // each queried for the send code; UtilityPdf.generatePdf adds one section per row.
            DataTable tabelle = Leggi(Letterale("DL_UTILITY", "selectListaDichiarazioni", 0, "SELECT"));
            Assert.Equal(10, tabelle.Rows.Count);
            var pdf = new List<(string, object)>();
            foreach (DataRow r in tabelle.Rows)
            {
                string tabella = r["TABELLA"].ToString();
                Assert.NotEqual("", r["DESCRIZIONE"].ToString());
                foreach (DataRow d in Leggi("SELECT PROGR, COD_INVIO, '[" + tabella + "]' as TABELLA FROM " + tabella + " WHERE [COD_INVIO]=@COD_INVIO", ("@COD_INVIO", "7")).Rows)
                    pdf.Add((d["TABELLA"].ToString(), d["PROGR"]));
            }
            Assert.Equal(new[] { ("[MV2J_DEP]", (object)progr) }, pdf);
            Assert.Equal("Partenza", tabelle.Select("TABELLA = 'MV2J_DEP'").Single()["DESCRIZIONE"]);

            // A later sent departure of each flag and an unsent one: DL_MV2J_DEP.selectPenultimoProgrInvi
            // gives the sent departure before the last one of the same flag.
            foreach (var (flag, codice) in new[] { ("0", "8"), ("1", "9"), ("0", (string)null) })
            {
                int altra = Esegui(Sql("T_MV2J_DEP_INSERT.sql"), ("@IR", IR), ("@DA_TI", new DateTime(2030, 3, 20, 6, 30, 0)), ("@PO", "ITANC"), ("@FLAG_TONNOROSSO", flag), ("@PREGRESSO_ENABLE", "N"), ("@GMT", 3600));
                if (codice != null) Esegui("UPDATE [MV2J_DEP] SET [COD_INVIO]=@COD_INVIO WHERE PROGR=@PROGR", ("@COD_INVIO", codice), ("@PROGR", altra));
            }
            DataTable precedenti = Leggi(Letterale("DL_MV2J_DEP", "selectPenultimoProgrInvi", 2, "SELECT"), ("@FLAG_TONNOROSSO", "0"));
            Assert.Equal(progr, Convert.ToInt32(precedenti.Rows[1]["PROGR"]));
        }

        [Fact]
        public void PerditaAttrezzi_AttrezziABordo()
        {
            // An unsent fishing operation with a longline on board (DL_MV2J_FAR, DL_MV2JATT2, DL_MV2JFGEA.insert).
            int progr = Esegui(Sql("T_MV2J_FAR_NEW_INSERT.sql"), ("@IR", IR), ("@DA_TI", new DateTime(2030, 3, 12, 10, 0, 0)), ("@FLAG_TONNOROSSO", "0"), ("@FLAG_PARTNER", "0"));
            Esegui(Sql("T_MV2JATT2_INSERT.sql"), ("@CODE1", "LL"), ("@CODE2", "LLS"), ("@DENOM", "Palangari fissi"));
            Esegui(Sql("T_MV2JFGEA_INSERT.sql"), ("@IR", IR), ("@PROGR", Convert.ToInt16(progr)), ("@GE", "LLS"), ("@QG", "200"), ("@TRAP_LINE", "S"),
                ("@LUN_BRACCIO_TRAP_LINE", "10"), ("@NUM_TRAP_LINE", "2"), ("@LARGH_AMI", "3"), ("@LUNGH_AMI", "5"));

            // UserControlListaPerditaAttrezzi: Utility.listaAttrezziABordo(new DL_MV2JFGEA().listaAttrezziABordo()).
            DataSet bordo = Leggi(Letterale("DL_MV2JFGEA", "listaAttrezziABordo", 0, "SELECT"), ("@TONNOROSSO", "0")).DataSet;
            var lista = (DataSet)elneTo.GetType("elneTo.businessLayer.Utility", true).GetMethod("listaAttrezziABordo").Invoke(null, new object[] { bordo });
            DataRow attrezzo = lista.Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal("Palangari fissi - LLS", attrezzo["DENOM"]);
            Assert.Equal(" Num. ami/Nasse/Aste: 200 Trap Line : SI Lungh braccio (mt): 10 Numero : 2 Largh ami (mm): 3 Lungh ami (mm): 5", attrezzo["VALORI"]);

            // A second gear on the same catch, and the longline declared lost (DL_MV2JFGLS.insert): the
            // lists of lost gear and the loss being edited show the lost gear alone, with its own mesh.
            Esegui(Sql("T_MV2JFGEA_INSERT.sql"), ("@IR", IR), ("@PROGR", progr), ("@GE", "GNS"), ("@ME", "40"));
            int perso = Esegui(Sql("T_MV2JFGLS_INSERT.sql"), ("@IR", IR), ("@PROGR", progr), ("@GE", "LLS"), ("@DA_TI", new DateTime(2030, 3, 12, 11, 0, 0)));
            Assert.Equal("LLS", Leggi(Letterale("DL_MV2JFGLS", "selectAttrezziPerduti", 0, "SELECT"), ("@TONNOROSSO", "0")).Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["PROGR"]) == progr)["GE"]);
            Assert.Equal(DBNull.Value, Leggi(Letterale("DL_MV2JFGLS", "selectByProgrGea", 1, "SELECT"), ("@PROGR_GEA", perso)).Rows.Cast<DataRow>().Single()["ME"]);
        }

        [Fact]
        public void SpecieABordo_MovimentiUgualiContanoTutti()
        {
            // Two departure rows and two discards of the same species and weight, summed by
            // Utility.specieDisponibiliAltreSpecieNoTonnoRosso for the prior notice's species on board.
            Esegui("INSERT INTO MV2JSPEC (CODE, NAME) VALUES ('SBR', 'Pagello')");
            foreach (string ge in new[] { "OTB", "GNS" })
                Esegui("INSERT INTO MV2JDSPE (IR, PROGR, SN, WT, GE, FLAG_SOTTOTAGLIA) VALUES (@IR, 901, 'SBR', 50, @GE, '0')", ("@IR", IR), ("@GE", ge));
            foreach (int giorno in new[] { 2, 3 })
            {
                int rigetto = Esegui(Sql("T_MV2J_DIS_INSERT.sql"), ("@IR", IR), ("@DA_TI", new DateTime(2031, 1, giorno)), ("@FLAG_TONNOROSSO", "0"));
                Esegui(Sql("T_MV2SSPE_INSERT.sql"), ("@IR", IR), ("@PROGR", rigetto), ("@SN", "SBR"), ("@WT", 10m), ("@GE", "OTB"), ("@FLAG_SOTTOTAGLIA", "0"));
            }
            DataRow r = Leggi(Letterale("businessLayer.Utility", "specieDisponibiliAltreSpecieNoTonnoRosso", 0, "SELECT"), ("@progr", "901"), ("@dataProgr", "01/01/2031"), ("@ir", IR))
                .Rows.Cast<DataRow>().Single(x => x["SN"].Equals("SBR"));
            Assert.Equal(80m, Convert.ToDecimal(r["TOTALE"]));
        }

        [Fact]
        public void EsportaSpeciePosizione_PescatoDelPeriodo()
        {
            // A catch in May 2032, exported by species and position (Utility.speciePescateGeoLocalizzate).
            Esegui("INSERT INTO MV2JSPEC (CODE, NAME) VALUES ('MUT', 'Triglia di fango')");
            int progr = Esegui(Sql("T_MV2J_FAR_NEW_INSERT.sql"), ("@IR", IR), ("@DA_TI", new DateTime(2032, 5, 3, 10, 0, 0)), ("@LT", "4330000N"), ("@LG", "0140600E"), ("@FLAG_TONNOROSSO", "0"));
            Esegui(Sql("T_MV2JFSPE_INSERT.sql"), ("@IR", IR), ("@PROGR", progr), ("@SN", "MUT"), ("@WT", 7.5m), ("@NF", 0), ("@GE", "OTB"), ("@FLAG_SOTTOTAGLIA", "0"));
            DataRow r = Leggi(Letterale("businessLayer.Utility", "speciePescateGeoLocalizzate", 4, "SELECT"), ("@data1", "01/05/2032"), ("@data2", "31/05/2032"), ("@ir", IR)).Rows.Cast<DataRow>().Single();
            Assert.Equal("MUT;4330000N", r["CODICESPECIE"] + ";" + r["LATITUDINE"]);
        }

        [Fact]
        public void SpecieSensibili_ModificaCambiaLaSpecie()
        {
            // A sensitive-species record edited with another species (DL_MV2JFSPE.updateSensibile).
            int id = Esegui("INSERT INTO MV2JFSPESENS (IR, PROGR, SN, STATO) VALUES (@IR, 12, 'DPS', 'V')", ("@IR", IR));
            Esegui(Letterale("DL_MV2JFSPE", "updateSensibile", 13, "\n                UPDATE"), ("@ID", id), ("@PROGR", 12), ("@SN", "ARA"), ("@STATO", "V"));
            Assert.Equal("ARA", Leggi("SELECT SN FROM MV2JFSPESENS WHERE ID = @ID", ("@ID", id)).Rows[0]["SN"]);
        }

        [Fact]
        public void MessaggiDaInviare_TonnoRossoENotificaDiRientro()
        {
            // A bluefin catch of a joint fishing operation, of a catching vessel and of a transferring vessel.
            Esegui(Sql("T_MV2JFJCI_SPE_INSERT.sql"), ("@IR", IR), ("@PROGR", "9"), ("@CONT_JCI", "1"), ("@SN", "BFT"), ("@WT", 300.5), ("@NF", 4));
            Esegui(Sql("T_MV2JFCVO_SPE_INSERT.sql"), ("@IR", IR), ("@PROGR", "9"), ("@CONT_CVO", "1"), ("@SN", "BFT"), ("@WT", 200m), ("@NF", 2));
            Esegui(Sql("T_MV2JFCVT_SPE_INSERT.sql"), ("@IR", IR), ("@PROGR", "9"), ("@CONT_CVT", "1"), ("@SN", "BFT"), ("@WT", 100m), ("@NF", 1));
            Esegui(Sql("T_MV2JFCVT_SPE_INSERT.sql"), ("@IR", IR), ("@PROGR", "9"), ("@CONT_CVT", "2"), ("@SN", "BFT"), ("@WT", 80m), ("@NF", 1));

            // The message builders (restituisceMessaggio) read every row's WL and FL after WT and NF,
            // each vessel's block its own rows.
            foreach (var (classe, parametri) in new[] { ("DL_MV2JFJCI_SPE", 2), ("DL_MV2JFCVO_SPE", 2), ("DL_MV2JFCVT_SPE", 2) })
            {
                string sql = Letterale(classe, "restituisceMessaggio", parametri, "SELECT");
                DataRow r = Leggi(sql, new[] { ("@PROGR", (object)"9"), ("@CONT_CVO", "1"), ("@CONT_CVT", "1") }.Where(v => sql.Contains(v.Item1)).ToArray()).Rows.Cast<DataRow>().Single();
                Assert.Equal("BFT", r["SN"]);
                Assert.Equal(";;", r["WL"].ToString() + ";" + r["FL"].ToString() + ";");
            }

            // A prior notice of return (DL_MV2J_PNO.insert): DL_MV2J_PNO.restituisceMessaggio reads the
            // unsent rows of Utility.selectMessaggio, ten fields each, LT and LG among them.
            Esegui(Sql("T_MV2J_PNO_INSERT.sql"), ("@IR", IR), ("@PD_PT", "14/03/2030 18:00:00"), ("@DA_TI", "14/03/2030 12:00:00"), ("@PO", "ITANC"), ("@DS", "14/03/2030"), ("@ID_TRIP", "ITA-TRP-1"));
            DataRow pno = Leggi("SELECT * FROM MV2J_PNO WHERE COD_INVIO is null").Rows.Cast<DataRow>().Single();
            Assert.Equal("ITANC;;;", pno["PO"] + ";" + pno["LT"] + ";" + pno["LG"] + ";");
        }

        [Fact]
        public void OperazioneDiPesca_ListaPescatoConSottotaglia()
        {
            // DL_MV2JFSPE.insert, then selectSpeciePesca as UtilityPdf.aggiungiListaPescato reads it.
            Esegui(Sql("T_MV2JFSPE_INSERT.sql"), ("@IR", IR), ("@PROGR", 11), ("@SN", "HKE"), ("@WT", 12.5m), ("@NF", 0), ("@GE", "OTB"), ("@FLAG_SOTTOTAGLIA", "1"));
            DataRow r = Leggi(Sql("T_MV2JFSPE_SELECT.sql"), ("@PROGR", "11")).Rows.Cast<DataRow>().Single();
            Assert.Equal("BMS - SOTTOTAGLIA", r["DESC_SOTTOTAGLIA"].ToString());
        }

        [Fact]
        public void VersioniArchivi_AggiornamentoPerNome()
        {
            // Api: DL_MV2J_DB_VERSIONI.insert("PORTI_" + code, version, "False"), then updateAggiornare when the server has a newer one.
            Esegui(Letterale("DL_MV2J_DB_VERSIONI", "insert", 3, "INSERT"), ("@IDDB", "PORTI_ITA"), ("@VERSIONE", 3), ("@AGGIORNAMENTO", false.ToString()));
            Esegui(Letterale("DL_MV2J_DB_VERSIONI", "updateAggiornare", 2, "UPDATE"), ("@IDDB", "PORTI_ITA"), ("@AGGIORNAMENTO", "True"));

            // The ports screen (selectAggiornamento) and the updates check (select()).
            Assert.Equal("True", Leggi(Letterale("DL_MV2J_DB_VERSIONI", "selectAggiornamento", 1, "SELECT"), ("@ID", "PORTI_ITA")).Rows[0]["AGGIORNAMENTO"].ToString());
            DataRow r = Leggi(Letterale("DL_MV2J_DB_VERSIONI", "select", 0, "SELECT")).Rows.Cast<DataRow>().Single(x => x["IDDB"].ToString() == "PORTI_ITA");
            Assert.Equal(3, Convert.ToInt32(r["VERSIONE"]));
            Assert.Equal("True", r["AGGIORNAMENTO"].ToString());
        }

        [Fact]
        public void Paesi_NomeECodiceAllePosizioniLette()
        {
            // The country update (DL_MV2J_PAES.insert), then DL_MV2J_PAES.select as the transshipment
            // vessel screens and the partner's edit screen read its selected row: [1] name, [2] code.
            Esegui(Sql("T_MV2JPAES_INSERT.sql"), ("@CODE", "191"), ("@NOME", "CROAZIA"), ("@SIGLA", "HRV"), ("@FLAG_PORTI", "1"), ("@FLAG_SOLO_SOVRANITA", "0"));
            DataRowView paese = Leggi(Sql("T_MV2JPAES_SELECT.sql")).DefaultView.Cast<DataRowView>().Single(r => r["SIGLA"].ToString() == "HRV");
            Assert.Equal(("CROAZIA", "HRV"), (paese[1].ToString(), paese[2].ToString()));
        }

        [Fact]
        public void ListeFisse_DalloSchemaAlleSchermate()
        {
            // Utility.getElementFromDb: the return reasons (notice of return, return), the bluefin
            // transfer means and the gear-loss reasons; each DENOM is what Utility gives its code.
            Type utility = elneTo.GetType("elneTo.businessLayer.Utility", true);
            string tutti = Letterale("businessLayer.Utility", "getElementFromDb", 1, "SELECT");
            foreach (var (tabella, descrizione) in new[] { ("MV2JSCAL", "GetMotivoRientroScalo"), ("MV2J_RT_", "GetDescTrasferimento"), ("MV2J_MG_", "GetMotivoPerdita") })
            {
                DataTable lista = Leggi(tutti + tabella);
                Assert.Equal(4, lista.Rows.Count);
                foreach (DataRow r in lista.Rows)
                    Assert.Equal(utility.GetMethod(descrizione).Invoke(null, new object[] { r["CODE"].ToString() }), r["DENOM"]);
            }
            Assert.Equal("Sbarco", Leggi(tutti + "MV2JSCAL").Select("CODE = 'LAN'").Single()["DENOM"]);
            // DL_MV2JFGLS.RitornaMotivoPerdita looks the stored reason up by COMBO.
            Assert.Equal("Altro", Leggi(Letterale("DL_MV2JFGLS", "RitornaMotivoPerdita", 1, "SELECT"), ("@COMBO", "15")).Rows[0]["DENOM"]);

            // The gear update stores a longline under its category ("55", as DL_MV2J_FAR reads it);
            // the departure's gear search (DL_MV2JATT2.selectAttrezzo) joins the category's name.
            Esegui(Sql("T_MV2JATT2_INSERT.sql"), ("@CODE1", "55"), ("@CODE2", "LLD"), ("@DENOM", "Palangari derivanti"), ("@FLAG_ABIL_ITA", "1"), ("@FLAG_LICENZA", "1"));
            Assert.Equal("Palangari derivanti - Palangari - LLD", Leggi(Sql("T_MV2JATT2_SELECT.sql"), ("@NAME", "%LLD%")).Rows.Cast<DataRow>().Single()["DENOM"]);

            // The landing's presentation screen (popolaCombo): preservation set to "Fresco", the
            // presentations reordered by their 1st, 4th and 17th rows, the third packaging selected.
            Assert.NotEmpty(Leggi(Sql("T_MV2J_FF_SELECT.sql")).Rows);
            Assert.Contains("Fresco", Leggi(Letterale("DL_MV2J_PS", "select", 0, "SELECT"), ("@dataRif", DateTime.Now)).Rows.Cast<DataRow>().Select(r => r["DENOM"]));
            Assert.True(Leggi(Sql("T_MV2J_PR_SELECT.sql")).Rows.Count >= 17);
            Assert.True(Leggi(Sql("T_MV2J_TY_SELECT.sql")).Rows.Count >= 3);

            // The departure gear's mesh shapes, a sensitive-species specimen's state and the action taken.
            foreach (var (classe, metodo) in new[] { ("DL_MV2JATT2", "selectShape"), ("DL_MV2JSPECSENS", "selectStato"), ("DL_MV2JSPECSENS", "selectAzione") })
                Assert.NotEmpty(Leggi(Letterale(classe, metodo, 0, "SELECT")).Rows);
        }

        /// <summary>The SQL literal that a DL method compiles (ldstr), for methods that reach App.GB.</summary>
        internal static string Letterale(string classe, string metodo, int parametri, string inizio)
        {
            MethodInfo m = elneTo.GetType(classe.Contains(".") ? "elneTo." + classe : "elneTo.dataLayer." + classe, true).GetMethods().Single(x => x.Name == metodo && x.GetParameters().Length == parametri);
            byte[] il = m.GetMethodBody().GetILAsByteArray();
            for (int i = 0; i + 4 < il.Length; i++)
                if (il[i] == 0x72 && il[i + 4] == 0x70 && m.Module.ResolveString(BitConverter.ToInt32(il, i + 1)) is string s && s.StartsWith(inizio, StringComparison.Ordinal))
                    return s;
            throw new InvalidOperationException("no SQL in " + classe + "." + metodo);
        }

        /// <summary>Runs a statement with the given values, the other parameters NULL; returns @@IDENTITY.</summary>
        private int Esegui(string sql, params (string, object)[] valori)
        {
            using (var conn = new SqlCeConnection(db.Connstr))
            {
                conn.Open();
                var cmd = new SqlCeCommand(sql, conn);
                foreach (string nome in Regex.Matches(sql, @"(?<!@)@\w+").Cast<Match>().Select(x => x.Value).Distinct())
                    cmd.Parameters.AddWithValue(nome, valori.Where(v => v.Item1 == nome).Select(v => v.Item2).DefaultIfEmpty(DBNull.Value).First());
                Assert.Equal(1, cmd.ExecuteNonQuery());
                object id = new SqlCeCommand("SELECT @@IDENTITY", conn).ExecuteScalar();
                return id is DBNull ? 0 : Convert.ToInt32(id);
            }
        }

        private DataTable Leggi(string sql, params (string, object)[] parametri)
        {
            var ds = new DataSet();
            using (var conn = new SqlCeConnection(db.Connstr))
            {
                var cmd = new SqlCeCommand(sql, conn);
                foreach (var (nome, valore) in parametri) cmd.Parameters.AddWithValue(nome, valore);
                new SqlCeDataAdapter { SelectCommand = cmd }.Fill(ds);
            }
            return ds.Tables[0];
        }
    }
}
