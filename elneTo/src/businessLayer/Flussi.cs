/*
 * Assembles the outbound flow message as one tagged text string built by concatenation. Each
 * section asks a data-layer object for its text, and sections that come back empty add nothing.
 * `CreaXmlMessaggio` puts a commander/flow header and every declaration section inside `<MSG>`,
 * while `CreaXmlMessaggioEtichetta` wraps the header and the label section. Header values and some
 * switches come from the shared `App.GB` state, and `mexRientro` sets `App.GB.deveInviareLOG`,
 * which `mexLog` reads later in the same build. `getCodInvio` and `progr` read the next send code
 * and a pending progressive from the databases, and `FlussiDichiarazione` pairs a section's text
 * with its local progressive.
 */
using System;
using System.Data.SqlServerCe;
using System.Data;
using elneTo.dataLayer;
using elneTo.pdf;

namespace elneTo.businessLayer
{
    class Flussi
    {
        static SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

        /// <summary>
        /// Builds the full message with header type 1; if any section throws, the user sees the
        /// exception and the caller gets an empty string instead of a partial message.
        /// </summary>
        public static string CreaXmlMessaggio(string codInvio)
        {

            // dichiarazione di iniziale del messaggio
            string messaggio = "";

            try
            {
                // The concatenation order is the section order in the message, and it also matters
                // for state: `mexRientro` must run before `mexLog`, because it sets the flag
                // `mexLog` checks. Side effects such as the landing CSV in `mexSbarco` happen
                // while the string is built, even if a later section then throws.
                messaggio =
                      "<MSG>"
                    + mexComandante(codInvio, 1)
                    + mexPartenza()
                    + messaggiPesca()
                    + mexNotificaRientro()
                    + mexRientro()
                    + mexSbarco()
                    + mexNotificaTrasferimento()
                    + mexTrasferimento()
                    + mexTrasferimentoTonnoRosso()
                    + mexRigetto()
                    + mexTrasbordo()
                    + mexZonaDiSforzo(codInvio)
                    + mexDichiarazioneIngressouscita(codInvio)
                    + mexNotificaIngressouscita(codInvio)
                    + mexLog(codInvio)
                    + "</MSG>";

            }
            catch (Exception err)
            {
                // An empty result is how the caller can tell that building failed.
                messaggio = "";
                MessageBoxEx.Show("Si è verificato un errore nella creazione del messaggio da inviare. Errore:" + err, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }

            return messaggio;
        }

        /// <summary>
        /// Label-only message with header type 2; on failure it returns an empty string like
        /// `CreaXmlMessaggio`.
        /// </summary>
        public static string CreaXmlMessaggioEtichetta(string codInvio)
        {
            // dichiarazione di iniziale del messaggio
            string messaggio = "";

            try
            {
                messaggio =
                    "<MSG>"
                    + mexComandante(codInvio, 2)
                    + mexEtichetta()
                    + "</MSG>";

            }
            catch (Exception err)
            {
                messaggio = "";
                MessageBoxEx.Show("Si è verificato un errore nella creazione del messaggio da inviare. Errore:" + err, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }

            return messaggio;
        }

        /// <summary>
        /// Returns the `PROGR` of a row in the given table whose `COD_INVIO` is still NULL, meaning
        /// a row not yet tied to a send. It returns "" when no such row exists or the query fails,
        /// and an error is also shown to the user.
        /// </summary>
        public static string progr(string tabella)
        {
            //inizializzazione del risultato
            string valoreTrovato = "";

            //creazione di un nuovo dataset 
            DataSet ds = new DataSet();

            try
            {
                //creazione delle connessioni sqlServer
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);
                //apertura della connessione
                con.Open();

                // The table name is wrapped in brackets with any `]` doubled, so a name such as
                // `A]B` becomes `[A]]B]` and cannot close the identifier early.
                SqlCeCommand comSelect = new SqlCeCommand("SELECT PROGR FROM [" + tabella.Replace("]", "]]") + "] WHERE (COD_INVIO IS NULL)", con);
                SqlCeDataAdapter adoSelect = new SqlCeDataAdapter();

                adoSelect.SelectCommand = comSelect;
                adoSelect.Fill(ds, "CODICEPRESENTE");

                //chiusura della connessione
                con.Close();

                //se trova qualcosa restituisce il valore campo
                if (ds.Tables[0].Rows.Count == 0)
                {
                    return valoreTrovato;

                }
                // When several rows lack a send code, only the first row returned is used.
                valoreTrovato = ds.Tables[0].Rows[0][0].ToString();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }

            return valoreTrovato;
        }

        /// <summary>
        /// Builds the `&lt;DT&gt;` block (tax code plus the commander text from the data layer) and
        /// the `&lt;FL&gt;` block. `&lt;FL&gt;` holds semicolon-terminated fields: `ir`, GPS local
        /// time, send code, software version, message type, the literal `RTI`, hardware key, OS
        /// version and the GPS time again. Every field, including the last, ends with `;`, so for
        /// send code `57` and type `1` the block contains `57;A_W&lt;version&gt;;1;RTI;` and ends
        /// with `;&lt;/FL&gt;`.
        /// </summary>
        public static string mexComandante(string codInvio, int tipoMessaggio)
        {
            DL_MV2J_COM com = new DL_MV2J_COM();
            string messaggioCom = com.restituisciMessaggioComandante(App.GB.cf);

            //Comandante
            string commessaggio = "<DT>";
            commessaggio += App.GB.cf + ";";
            commessaggio += messaggioCom;
            commessaggio += "</DT>";

            //Flusso
            commessaggio += "<FL>";
            commessaggio += App.GB.ir + ";";
            commessaggio += App.GB.gpsLocalTimeCompleta + ";";
            commessaggio += codInvio + ";";
            commessaggio += "A_W" + App.GB.versioneSoftware + ";";
            commessaggio += tipoMessaggio + ";";
            commessaggio += "RTI;";
            commessaggio += App.GB.chiaveHd + ";";
            commessaggio += App.GB.versioneOS + ";";
            commessaggio += App.GB.gpsLocalTimeCompleta + ";";
            commessaggio += "</FL>";


            return commessaggio;
        }

        /// <summary>
        /// Returns the label text exactly as the data layer supplies it, with no wrapper tag, or ""
        /// when there is none.
        /// </summary>
        private static string mexEtichetta()
        {
            DL_MV2J_ETI com = new DL_MV2J_ETI();

            string mexPartenza = "";

            string messaggio = com.restituisceMessaggio();
            if (!"".Equals(messaggio))
            {
                mexPartenza += messaggio;
            }

            return mexPartenza;
        }

        /// <summary>
        /// Computes the next send code as `MAX(ID_INVIO) + 1` over `FLUSSI_OUT` in the flows
        /// database (`connstrFlussi`, not `connstr`). If the highest stored id is 41, this returns
        /// "42". On error it shows a message and returns "0".
        /// </summary>
        public static string getCodInvio()
        {
            string codice = "0";
            //creazione di un nuovo dataset 
            DataSet ds = new DataSet();

            SqlCeConnection con = null;
            try
            {
                //creazione delle connessioni sqlServer
                con = new SqlCeConnection(App.GB.connstrFlussi);
                //apertura della connessione
                con.Open();

                SqlCeCommand comSelect = new SqlCeCommand("SELECT MAX(ID_INVIO) + 1 AS ID_INVIO FROM FLUSSI_OUT", con);
                SqlCeDataAdapter adoSelect = new SqlCeDataAdapter();

                adoSelect.SelectCommand = comSelect;
                adoSelect.Fill(ds, "ID_INVIO");

                //se trova qualcosa restituisce il valore campo
                if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0 || ds.Tables[0].Rows[0]["ID_INVIO"] == DBNull.Value)
                {
                    return codice;
                }
                return ds.Tables[0].Rows[0]["ID_INVIO"].ToString();
            }
            catch (Exception err)
            {
                MessageBoxEx.Show("Errore nel recupero del codice invio.\n" + err.Message, "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
            finally
            {
                //chiusura della connessione
                con.Close();
            }

            return codice;
        }


        /// <summary>
        /// Departure section: the declaration text goes inside `&lt;A&gt;`, followed by its gear
        /// and species subsections, both looked up by the declaration's progressive. With no
        /// departure text, the subsections are not queried at all.
        /// </summary>
        private static string mexPartenza()
        {
            DL_MV2J_DEP com = new DL_MV2J_DEP();

            string mexPartenza = "";

            FlussiDichiarazione messaggio = com.restituisceMessaggio();
            string stringa = messaggio.getMessaggio();

            if (!"".Equals(stringa))
            {
                mexPartenza += "<A>";
                mexPartenza += stringa;

                DL_MV2JDGEA comDgea = new DL_MV2JDGEA();
                mexPartenza += comDgea.restituisceMessaggio(messaggio.getProgr());

                DL_MV2JDSPE comSpe = new DL_MV2JDSPE();
                mexPartenza += comSpe.restituisceMessaggio(messaggio.getProgr());

                mexPartenza += "</A>";
            }

            return mexPartenza;
        }


        /// <summary>
        /// Emits one `&lt;B&gt;` block for each row of the fishing table returned by
        /// `Utility.selectMessaggio`. Each row's `PROGR` and `ZONA_FAO` drive the subsections,
        /// which follow a fixed order. Unlike the other sections there is no emptiness check, so
        /// every row produces a `&lt;B&gt;` block even if all its parts are empty.
        /// </summary>
        public static string messaggiPesca()
        {
            string mexPartenza = "";

            DL_MV2J_FAR fp = new DL_MV2J_FAR();

            // seleziono tutti i messaggi di partenza in pesca presenti nella tabel FLUSSI_@_PESCA_A
            DataSet ds = Utility.selectMessaggio(App.GB.tabellaPesca);

            // Checking the table count first keeps `Tables[0]` from being read when the select
            // returned no table; zero rows give "".
            if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    string progr = ds.Tables[0].Rows[i]["PROGR"].ToString();
                    string zona = ds.Tables[0].Rows[i]["ZONA_FAO"].ToString();

                    mexPartenza += "<B>";

                    mexPartenza += fp.restituisceMessaggio(progr);

                    DL_MV2JFGEA comGea = new DL_MV2JFGEA();
                    mexPartenza += comGea.restituisceMessaggio(progr);

                    DL_MV2JFGLS comGlis = new DL_MV2JFGLS();
                    mexPartenza += comGlis.restituisceMessaggio(progr);

                    DL_MV2JFSPE comSpe = new DL_MV2JFSPE();
                    // The zone and the `BD` code are passed to the species lookup here, while the
                    // same object is called again at the end of the block with `BI`.
                    mexPartenza += comSpe.restituisceMessaggio(progr, zona, "BD");

                    DL_MV2JFPFP comFpfp = new DL_MV2JFPFP();
                    mexPartenza += comFpfp.restituisceMessaggio(progr);

                    DL_MV2JFCVT comCvt = new DL_MV2JFCVT();
                    mexPartenza += comCvt.restituisceMessaggio(progr);

                    DL_MV2JFCVO comCvo = new DL_MV2JFCVO();
                    mexPartenza += comCvo.restituisceMessaggio(progr);

                    DL_MV2JFJCI comSan = new DL_MV2JFJCI();
                    mexPartenza += comSan.restituisceMessaggio(progr, zona);

                    // Reuses the species object created above for the sensitive-species part, so
                    // this part always closes the `<B>` block after the other subsections.
                    mexPartenza += comSpe.restituisceMessaggioSensibili(progr, "BI");

                    mexPartenza += "</B>";


                }
            }

            return mexPartenza;
        }

        /// <summary>
        /// Return-notification section: the text goes inside `&lt;C&gt;`, followed by the species
        /// subsection for the same progressive.
        /// </summary>
        private static string mexNotificaRientro()
        {
            DL_MV2J_PNO com = new DL_MV2J_PNO();

            string mexPartenza = "";

            FlussiDichiarazione messaggio = new FlussiDichiarazione();
            messaggio = com.restituisceMessaggio();

            string stringa = messaggio.getMessaggio();
            if (!"".Equals(stringa))
            {
                mexPartenza += "<C>";
                mexPartenza += stringa;

                DL_MV2JPSPE comSpe = new DL_MV2JPSPE();
                mexPartenza += comSpe.restituisceMessaggio(messaggio.getProgr());

                mexPartenza += "</C>";

            }

            return mexPartenza;
        }

        /// <summary>
        /// Return section inside `&lt;D&gt;`; it has no subsections keyed by progressive.
        /// </summary>
        private static string mexRientro()
        {
            DL_MV2J_RTP com = new DL_MV2J_RTP();

            string mexPartenza = "";

            string messaggio = com.restituisceMessaggio();
            if (!"".Equals(messaggio))
            {
                mexPartenza += "<D>";
                mexPartenza += messaggio;
                mexPartenza += "</D>";

                // Raising this flag makes `mexLog`, which runs later in `CreaXmlMessaggio`,
                // include the `<N>` log block in the same message.
                App.GB.deveInviareLOG = true;
            }

            return mexPartenza;
        }

        /// <summary>
        /// Landing section inside `&lt;E&gt;` with its species subsection. When landing text
        /// exists, it also writes the landing-declaration CSV through `UtilityPdf`.
        /// </summary>
        private static string mexSbarco()
        {
            DL_MV2J_LAN com = new DL_MV2J_LAN();

            string mexPartenza = "";

            FlussiDichiarazione messaggio  = com.restituisceMessaggio();
            string stringa = messaggio.getMessaggio();
            if (!"".Equals(stringa))
            {
                mexPartenza += "<E>";
                mexPartenza += stringa;

                DL_MV2JLSPE comSpe = new DL_MV2JLSPE();
                mexPartenza += comSpe.restituisceMessaggio(messaggio.getProgr());

                mexPartenza += "</E>";
                
                //csv Dichiarazione di sbarco
                UtilityPdf pdf = new UtilityPdf(App.GB.ir, App.GB.cf, null);
                // The CSV is produced while the message is being built, so it exists even if the
                // message is later discarded because another section failed.
                pdf.csvDichiarazioneSbarco();
            }

            return mexPartenza;
        }

        /// <summary>
        /// Transfer-notification section inside `&lt;G&gt;`, followed by its species subsection.
        /// </summary>
        private static string mexNotificaTrasferimento()
        {
            DL_MV2J_PNT com = new DL_MV2J_PNT();

            string mexPartenza = "";

            FlussiDichiarazione messaggio = com.restituisceMessaggio();
            string stringa = messaggio.getMessaggio();
            if (!"".Equals(stringa))
            {
                mexPartenza += "<G>";
                mexPartenza += stringa;

                DL_MV2JPNT_SPE comSpe = new DL_MV2JPNT_SPE();
                mexPartenza += comSpe.restituisceMessaggio(messaggio.getProgr());

                mexPartenza += "</G>";
            }

            return mexPartenza;
        }

        /// <summary>
        /// Ordinary transfer: the `RLC` lookup with "0" goes inside `&lt;F&gt;`, followed by donor,
        /// receiver and species subsections.
        /// </summary>
        private static string mexTrasferimento()
        {
            DL_MV2J_RLC com = new DL_MV2J_RLC();

            string mexPartenza = "";

            FlussiDichiarazione messaggio = com.restituisceMessaggio("0");
            string stringa = messaggio.getMessaggio();
            if (!"".Equals(stringa))
            {
                mexPartenza += "<F>";
                mexPartenza += stringa;

                DL_MV2JRDON comRdon = new DL_MV2JRDON();
                mexPartenza += comRdon.restituisceMessaggio(messaggio.getProgr());

                DL_MV2JRREC comRec = new DL_MV2JRREC();
                mexPartenza += comRec.restituisceMessaggio(messaggio.getProgr());

                DL_MV2JRSPE comSpe = new DL_MV2JRSPE();
                mexPartenza += comSpe.restituisceMessaggio(messaggio.getProgr());

                mexPartenza += "</F>";
            }

            return mexPartenza;
        }

        /// <summary>
        /// Same `RLC` lookup but with "1", with three `BTI` subsections. It also uses `&lt;F&gt;`,
        /// so a message can carry two `&lt;F&gt;` blocks that differ only in content.
        /// </summary>
        private static string mexTrasferimentoTonnoRosso()
        {
            DL_MV2J_RLC com = new DL_MV2J_RLC();

            string mexPartenza = "";

            FlussiDichiarazione messaggio = com.restituisceMessaggio("1");
            string stringa = messaggio.getMessaggio();
            if (!"".Equals(stringa))
            {
                mexPartenza += "<F>";
                mexPartenza += stringa;

                DL_MV2JRBTI comT = new DL_MV2JRBTI();
                mexPartenza += comT.restituisceMessaggio(messaggio.getProgr());

                DL_MV2JRBTI_SPE comS = new DL_MV2JRBTI_SPE();
                mexPartenza += comS.restituisceMessaggio(messaggio.getProgr());

                DL_MV2JRBTI_CVT comC = new DL_MV2JRBTI_CVT();
                mexPartenza += comC.restituisceMessaggio(messaggio.getProgr());

                mexPartenza += "</F>";
            }

            return mexPartenza;
        }

        /// <summary>
        /// Discard section inside `&lt;L&gt;`, followed by its species subsection.
        /// </summary>
        private static string mexRigetto()
        {
            DL_MV2J_DIS com = new DL_MV2J_DIS();

            string mexPartenza = "";

            FlussiDichiarazione messaggio = com.restituisceMessaggio();
            string stringa = messaggio.getMessaggio();
            if (!"".Equals(stringa))
            {
                mexPartenza += "<L>";
                mexPartenza += stringa;

                DL_MV2JSSPE comSpe = new DL_MV2JSSPE();
                mexPartenza += comSpe.restituisceMessaggio(messaggio.getProgr());

                mexPartenza += "</L>";
            }

            return mexPartenza;
        }

        /// <summary>
        /// Transhipment text is appended as returned, with no wrapper tag added here.
        /// </summary>
        private static string mexTrasbordo()
        {
            DL_MV2JTRA com = new DL_MV2JTRA();

            string mexPartenza = "";

            FlussiDichiarazione messaggio = com.restituisceMessaggio();
            string stringa = messaggio.getMessaggio();
            if (!"".Equals(stringa))
            {
                mexPartenza += stringa;
             }

            return mexPartenza;
        }

        /// <summary>
        /// Effort-zone text is returned unwrapped. It is skipped only when `tonnoRosso` is "1" and
        /// the zone-tracking switch is "N"; every other combination queries the data layer.
        /// </summary>
        private static string mexZonaDiSforzo(string codInvio)
        {
            string messaggio = "";
            if (App.GB.tonnoRosso == "1" && App.GB.abilitazioneTracciaturaZSTonnoRosso == "N")
                return messaggio;
            DL_MV2J_GSA com = new DL_MV2J_GSA();
            FlussiDichiarazione mex = com.restituisceMessaggioZoneDiSforzo();
            messaggio = mex.getMessaggio();
            return messaggio;
        }

        /// <summary>
        /// Same data-layer method as the declaration variant, called with `true` to request the
        /// notification form of the entry/exit records.
        /// </summary>
        private static string mexNotificaIngressouscita(string codInvio)
        {
            string messaggio = "";

            DL_MV2J_GSA com = new DL_MV2J_GSA();
            FlussiDichiarazione mex = com.restituisceMessaggioIngressiUsciteAcque(true);
            messaggio = mex.getMessaggio();

            return messaggio;
        }
        /// <summary>
        /// Called with `false` for the declaration form; `CreaXmlMessaggio` places this before the
        /// notification form.
        /// </summary>
        private static string mexDichiarazioneIngressouscita(string codInvio)
        {
            string messaggio = "";

            DL_MV2J_GSA com = new DL_MV2J_GSA();
            FlussiDichiarazione mex = com.restituisceMessaggioIngressiUsciteAcque(false);
            messaggio = mex.getMessaggio();

            return messaggio;
        }

        /// <summary>
        /// Log block inside `&lt;N&gt;`, added only once a return section has set `deveInviareLOG`;
        /// without it, the data layer is not queried.
        /// </summary>
        private static string mexLog(string codInvio) {
            if (!App.GB.deveInviareLOG)
                return "";
            DL_MV2J_LOG_ACCENSIONI com = new DL_MV2J_LOG_ACCENSIONI();
            string mexPartenza = "";
            FlussiDichiarazione messaggio = com.restituisceMessaggio();
            string stringa = messaggio.getMessaggio();
            if (!"".Equals(stringa)) {
                mexPartenza += "<N>";
                mexPartenza += stringa;
                mexPartenza += "</N>";
            }
            return mexPartenza;
        }
    }

    /// <summary>
    /// classe di utilità per memorizzare
    /// il progressivo locale ed il messaggio
    /// </summary>
    class FlussiDichiarazione
    {
        /// <summary>
        /// Both fields start as empty strings, which callers compare against with `"".Equals` to
        /// decide whether a section has anything to send.
        /// </summary>
        private string messaggio = "";
        private string progr = "";

        public string getMessaggio()
        {
            return messaggio;
        }

        public void setMessaggio(string mex)
        {
            this.messaggio = mex;
        }

        public string getProgr()
        {
            return progr;
        }

        public void setProgr(string progr)
        {
            this.progr = progr;
        }
    }

}
