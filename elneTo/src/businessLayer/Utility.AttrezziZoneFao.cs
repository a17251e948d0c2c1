/*
 * Turns data-layer query results into display-ready DataSets and reads and updates the local SQL
 * Server Compact database. The gear-list methods copy each source row into a new table. They
 * compose a readable "VALORI" text from whichever measurement columns are non-empty and non-zero.
 * The catch-summary formatters clamp negative totals to zero and look up a gear description for
 * each row. The remaining helpers share the connection string in App.GB.connstr. They read message
 * dates, FAO zone lists and rows not yet sent (COD_INVIO null), and mark a message's COR fields.
 * Most of them show a warning box on error and return a default value; selectMessaggio and both
 * dichiarazioniNonInviate methods log and rethrow instead.
 */
using elneTo.core;
using elneTo.dataLayer;
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Windows;
using Action = System.Action;
using Point = System.Drawing.Point;

namespace elneTo.businessLayer {
    partial class Utility {
        #region GEARGB
        /// <summary>
        /// Builds a 13-column table from the rows returned by
        /// DL_MV2JDGEA.selectAttrezziPartenzaPescata. When the source DataSet has no tables, the
        /// result is an empty DataSet with no tables at all, so callers must check Tables.Count
        /// before indexing Tables[0].
        /// </summary>
        public static DataSet listaAttrezziPartenzaPescata() {
            ArrayList maglie = new ArrayList();
            DataSet ds = new DataSet();

            DataTable dt = new DataTable();

            // DataTable.Rows.Add fills columns by position, so this column order must match the
            // argument order of the Rows.Add call below.
            dt.Columns.Add("PROGR_GEA");
            dt.Columns.Add("PROGR");
            dt.Columns.Add("DENOM");
            dt.Columns.Add("GE");
            dt.Columns.Add("VALORI");
            dt.Columns.Add("GES_GER");
            dt.Columns.Add("CODE1");
            dt.Columns.Add("DESCRIZIONE");
            dt.Columns.Add("ME");
            dt.Columns.Add("TRAP_LINE");
            dt.Columns.Add("largh_ami");
            dt.Columns.Add("lungh_ami");
            dt.Columns.Add("tipo_maglia");

            DataSet dsAttrezzi = new DL_MV2JDGEA().selectAttrezziPartenzaPescata();

            // valori collects the description for one row and is reset after each Rows.Add.
            // Example: ME "50", QG "0", TL "200" gives " Dim maglie (mm): 50 Lungh totale (mt):
            // 200". QG is skipped because "0" counts as absent, and the text keeps its leading
            // space.
            string valori = "";
            if (dsAttrezzi.Tables.Count != 0) {
                foreach (DataRow dr in dsAttrezzi.Tables[0].Rows) {
                    string dimFilo = dr["ME"].ToString();
                    string numHam = dr["QG"].ToString();
                    string totLength = dr["TL"].ToString();
                    if (!(dimFilo.Equals("")) && !dimFilo.Equals("0")) valori = valori + " Dim maglie (mm): " + dimFilo;
                    if (!(numHam.Equals("")) && !numHam.Equals("0")) valori = valori + " Num. ami/Nasse/Aste: " + numHam;
                    if (!(totLength.Equals("")) && !totLength.Equals("0")) valori = valori + " Lungh totale (mt): " + totLength;
                    // Equals on the cell object is true only when the cell holds the string "S";
                    // DBNull or any other value adds nothing. DataRow column lookup ignores case
                    // here, so "trap_line" and "TRAP_LINE" refer to the same column.
                    if (dr["trap_line"].Equals("S") ){
                        valori += " Trap Line : " + "SI";
                    }
                    string largAmi = dr["largh_ami"].ToString();
                    if (!string.IsNullOrEmpty(largAmi) && largAmi != "0") {
                        valori += " Largh. Ami : " + largAmi;
                    }
                    // largAmi is reused to hold the hook length, with the same empty and "0" rule
                    // as the width above.
                    largAmi = dr["lungh_ami"].ToString();
                    if (!string.IsNullOrEmpty(largAmi) && largAmi != "0") {
                        valori += " Lungh. Ami : " + largAmi;
                    }
                    // Here only an empty string suppresses the mesh type, so a value of "0" is
                    // appended, unlike the measurement fields above.
                    if (!(dr["tipo_maglia"].Equals(""))) {
                        valori += " Tipo maglia : " + dr["tipo_maglia"].ToString();
                    }

                    // DESCRIZIONE is DENOM immediately followed by valori, whose leading space
                    // separates the two. ME is written as an empty string rather than copied from
                    // the source.
                    dt.Rows.Add(dr["PROGR_GEA"].ToString(), dr["PROGR"].ToString(), dr["DENOM"].ToString(), dr["GE"].ToString(), valori, dr["GES_GER"].ToString(),
                        dr["CODE1"].ToString(), dr["DENOM"].ToString() + valori, "", dr["TRAP_LINE"].ToString(), dr["largh_ami"].ToString(), dr["lungh_ami"].ToString(), dr["tipo_maglia"].ToString());

                    valori = "";
                }
                ds.Tables.Add(dt);
            }
            return ds;
        }

        /// <summary>
        /// Lists gear entries from DL_MV2JATT2 with a combined label. For example, DENOM "A" and
        /// CODE2 "B" give VALORI "A (B)". As in the other list builders, no table is added when the
        /// source has none.
        /// </summary>
        public static DataSet listaAttrezziNoStivaSbarco() {
            DataSet ds = new DataSet();

            DataTable dt = new DataTable();

            dt.Columns.Add("VALORI");
            dt.Columns.Add("DENOM");
            dt.Columns.Add("CODE2");

            string valori = "";

            DL_MV2JATT2 dlAtt = new DL_MV2JATT2();
            DataSet dsAtt = dlAtt.selectAtt2AllItaliani("1"); //ISCANALE = 1 Solo bandiera italiana
            if (dsAtt.Tables.Count != 0) {
                foreach (DataRow dr in dsAtt.Tables[0].Rows) {
                    valori = dr["DENOM"].ToString() + " (" + dr["CODE2"].ToString() + ")";
                    dt.Rows.Add(valori, dr["DENOM"].ToString(), dr["CODE2"].ToString());
                }
                ds.Tables.Add(dt);
            }

            return ds;
        }

        /// <summary>
        /// Passes perdita = false, so every PROGR_GEA cell in the result is an empty string.
        /// </summary>
        public static DataSet listaAttrezziABordo(DataSet lista) {
            return listaAttrezzi(lista, false);
        }
        /// <summary>
        /// Passes perdita = true, so PROGR_GEA is copied from each source row.
        /// </summary>
        public static DataSet listaAttrezzi(DataSet lista) {
            return listaAttrezzi(lista, true);
        }

        /// <summary>
        /// Delegates entirely to DL_MV2JFGEA; the result carries no extra logic here.
        /// </summary>
        public static bool AbilitaPerditaAttrezzi() {
            DL_MV2JFGEA dlmv2JFGEA = new DL_MV2JFGEA();
            return dlmv2JFGEA.AbilitaPerditaAttrezzi();
        }

        /// <summary>
        /// Reformats a caller-supplied gear list; the first table of lista must contain every
        /// column read below. A missing column makes the DataRow indexer throw, and that exception
        /// is not caught here.
        /// </summary>
        public static DataSet listaAttrezzi(DataSet lista, bool perdita) {
            ArrayList maglie = new ArrayList();
            DataSet ds = new DataSet();

            DataTable dt = new DataTable();

            dt.Columns.Add("DENOM");
            dt.Columns.Add("GE");
            dt.Columns.Add("VALORI");
            dt.Columns.Add("PROGR");
            dt.Columns.Add("ME");
            dt.Columns.Add("QG");
            dt.Columns.Add("TL");
            dt.Columns.Add("PROGR_GEA");
            dt.Columns.Add("trap_line");
            dt.Columns.Add("lun_braccio_trap_line");
            dt.Columns.Add("num_trap_line");
            dt.Columns.Add("largh_ami");
            dt.Columns.Add("lungh_ami");
            dt.Columns.Add("tipo_maglia");

            string valori = "";
            if (lista.Tables.Count != 0) {
                foreach (DataRow dr in lista.Tables[0].Rows) {
                    string dimFilo = dr["ME"].ToString();
                    string numHam = dr["QG"].ToString();
                    string totLength = dr["TL"].ToString();
                    string largAmi = dr["largh_ami"].ToString();
                    string lungAmi = dr["lungh_ami"].ToString();
                    string tipoMaglia = dr["tipo_maglia"].ToString();

                    string progrGEA = "";
                    if (!(dimFilo.Equals("")) && !dimFilo.Equals("0")) valori = valori + " Dim maglie (mm): " + dimFilo;
                    if (!(numHam.Equals("")) && !numHam.Equals("0")) valori = valori + " Num. ami/Nasse/Aste: " + numHam;
                    if (!(totLength.Equals("")) && !totLength.Equals("0")) valori = valori + " Lungh totale (mt): " + totLength;
                    // For trap lines, the arm length and count are appended whenever trap_line is
                    // "S", even when they are empty or zero, unlike the other measurements.
                    if (dr["trap_line"].Equals("S")) {
                        valori += " Trap Line : " + "SI";
                        valori += " Lungh braccio (mt): " + dr["lun_braccio_trap_line"].ToString();
                        valori += " Numero : " + dr["num_trap_line"].ToString();
                    }
                    if (!(largAmi.Equals("")) && !largAmi.Equals("0")) valori = valori + " Largh ami (mm): " + largAmi;
                    if (!(lungAmi.Equals("")) && !lungAmi.Equals("0")) valori = valori + " Lungh ami (mm): " + lungAmi;
                    // Here the mesh type is skipped for both "" and "0", which differs from
                    // listaAttrezziPartenzaPescata.
                    if (!(tipoMaglia.Equals("")) && !tipoMaglia.Equals("0")) valori = valori + " Tipo maglia: " + tipoMaglia;

                    // progrGEA stays an empty string unless perdita is true; that is the only
                    // difference between the two public wrappers.
                    if (perdita) progrGEA = dr["PROGR_GEA"].ToString();
                    dt.Rows.Add(dr["DENOM"].ToString(), dr["GE"].ToString(), valori, dr["PROGR"].ToString(), dr["ME"].ToString(), dr["QG"].ToString(), dr["TL"].ToString(),
                        progrGEA, dr["trap_line"].ToString(), dr["lun_braccio_trap_line"].ToString(), dr["num_trap_line"].ToString(), dr["largh_ami"].ToString(), dr["lungh_ami"].ToString(), dr["tipo_maglia"].ToString());

                    valori = "";
                }

                ds.Tables.Add(dt);
            }

            return ds;
        }

        /// <summary>
        /// Like listaAttrezzi, but VALORI is built only from ME, QG and TL. PROGR_GEA is always
        /// copied, and FLAG_ATTREZZOPARZ is passed through unchanged as text.
        /// </summary>
        public static DataSet listaAttrezziPerduti(DataSet lista) {
            ArrayList maglie = new ArrayList();
            DataSet ds = new DataSet();

            DataTable dt = new DataTable();

            dt.Columns.Add("DENOM");
            dt.Columns.Add("GE");
            dt.Columns.Add("VALORI");
            dt.Columns.Add("PROGR");
            dt.Columns.Add("ME");
            dt.Columns.Add("QG");
            dt.Columns.Add("TL");
            dt.Columns.Add("PROGR_GEA");
            dt.Columns.Add("FLAG_ATTREZZOPARZ");

            string valori = "";
            if (lista.Tables.Count != 0) {
                foreach (DataRow dr in lista.Tables[0].Rows) {
                    string dimFilo = dr["ME"].ToString();
                    string numHam = dr["QG"].ToString();
                    string totLength = dr["TL"].ToString();
                    string progrGEA = "";
                    string flaAttrezzoParz = dr["FLAG_ATTREZZOPARZ"].ToString();

                    if (!(dimFilo.Equals("")) && !dimFilo.Equals("0")) valori = valori + " Dim maglie (mm): " + dimFilo;
                    if (!(numHam.Equals("")) && !numHam.Equals("0")) valori = valori + " Num. ami/Nasse/Aste: " + numHam;
                    if (!(totLength.Equals("")) && !totLength.Equals("0")) valori = valori + " Lungh totale (mt): " + totLength;

                    progrGEA = dr["PROGR_GEA"].ToString();
                    dt.Rows.Add(dr["DENOM"].ToString(), dr["GE"].ToString(), valori, dr["PROGR"].ToString(), dr["ME"].ToString(), dr["QG"].ToString(), dr["TL"].ToString(),
                        progrGEA, flaAttrezzoParz);

                    valori = "";
                }

                ds.Tables.Add(dt);
            }

            return ds;
        }

        /// <summary>
        /// Copies catch totals into a 12-column table, replacing negative totals with zero and
        /// adding a gear description looked up from GE. There is no try/catch, so a conversion or
        /// lookup failure propagates to the caller.
        /// </summary>
        public static DataSet formattaDisponibiliTonnoRosso(DataSet listaTonno) {

            DataSet ds = new DataSet();
            DataTable dt = new DataTable();

            dt.Columns.Add("SN");
            dt.Columns.Add("NAME");
            dt.Columns.Add("TOTALE");
            dt.Columns.Add("TOTALENF");
            dt.Columns.Add("TOTALENQ");
            dt.Columns.Add("TOTALENB");
            dt.Columns.Add("TOTALES6");
            dt.Columns.Add("TOTALES8");
            dt.Columns.Add("GE");
            dt.Columns.Add("ATTREZZO");
            dt.Columns.Add("ZONA_FAO");
            dt.Columns.Add("AREA_GSA");

            if (listaTonno.Tables.Count != 0) {
                foreach (DataRow dr in listaTonno.Tables[0].Rows) {
                    string name = dr["NAME"].ToString();
                    string sn = dr["SN"].ToString();
                    // Each total is read and converted twice: once for the sign test and once for
                    // the value. For example, -3 becomes 0 and 5 stays 5. Convert.ToInt32 throws
                    // for DBNull or non-numeric text, so the integer columns must hold numbers.
                    decimal totale = ConverteToDecimal(dr["TOTALE"]) < 0 ? 0 : ConverteToDecimal(dr["TOTALE"]);
                    int totalenf = Convert.ToInt32(dr["TOTALENF"]) < 0 ? 0 : Convert.ToInt32(dr["TOTALENF"]);
                    decimal totalenq = ConverteToDecimal(dr["TOTALENQ"]) < 0 ? 0 : ConverteToDecimal(dr["TOTALENQ"]);
                    int totalenb = Convert.ToInt32(dr["TOTALENB"]) < 0 ? 0 : Convert.ToInt32(dr["TOTALENB"]);
                    int totales6 = Convert.ToInt32(dr["TOTALES6"]) < 0 ? 0 : Convert.ToInt32(dr["TOTALES6"]);
                    int totales8 = Convert.ToInt32(dr["TOTALES8"]) < 0 ? 0 : Convert.ToInt32(dr["TOTALES8"]);

                    string ge = Convert.ToString(dr["GE"]);
                    // A new DL_UTILITY is created and one description lookup is made for every
                    // row, so the cost grows with the row count.
                    string attrezzo = new DL_UTILITY().getDescrizioneAttrezzo(ge);

                    string zonaFao = dr["ZONA_FAO"].ToString(); 
                    string areaGSA = dr["AREA_GSA"].ToString();

                    dt.Rows.Add(sn, name, totale, totalenf, totalenq, totalenb, totales6, totales8, ge, attrezzo, zonaFao, areaGSA);
                }
                ds.Tables.Add(dt);
            }
            return ds;
        }


        /// <summary>
        /// Same clamping and gear lookup as formattaDisponibiliTonnoRosso, but without the FAO zone
        /// and GSA area columns; FLAG_SOTTOTAGLIA is carried as text instead.
        /// </summary>
        public static DataSet formattaDisponibiliTonnoRossoSottoTaglia(DataSet listaTonno) {

            DataSet ds = new DataSet();
            DataTable dt = new DataTable();

            dt.Columns.Add("SN");
            dt.Columns.Add("NAME");
            dt.Columns.Add("TOTALE");
            dt.Columns.Add("TOTALENF");
            dt.Columns.Add("TOTALENQ");
            dt.Columns.Add("TOTALENB");
            dt.Columns.Add("TOTALES6");
            dt.Columns.Add("TOTALES8");
            dt.Columns.Add("GE");
            dt.Columns.Add("ATTREZZO");
            dt.Columns.Add("FLAG_SOTTOTAGLIA");
           

            if (listaTonno.Tables.Count != 0) {
                foreach (DataRow dr in listaTonno.Tables[0].Rows) {
                    string name = dr["NAME"].ToString();
                    string sn = dr["SN"].ToString();
                    decimal totale = ConverteToDecimal(dr["TOTALE"]) < 0 ? 0 : ConverteToDecimal(dr["TOTALE"]);
                    int totalenf = Convert.ToInt32(dr["TOTALENF"]) < 0 ? 0 : Convert.ToInt32(dr["TOTALENF"]);
                    decimal totalenq = ConverteToDecimal(dr["TOTALENQ"]) < 0 ? 0 : ConverteToDecimal(dr["TOTALENQ"]);
                    int totalenb = Convert.ToInt32(dr["TOTALENB"]) < 0 ? 0 : Convert.ToInt32(dr["TOTALENB"]);
                    int totales6 = Convert.ToInt32(dr["TOTALES6"]) < 0 ? 0 : Convert.ToInt32(dr["TOTALES6"]);
                    int totales8 = Convert.ToInt32(dr["TOTALES8"]) < 0 ? 0 : Convert.ToInt32(dr["TOTALES8"]);

                    string ge = Convert.ToString(dr["GE"]);
                    string attrezzo = new DL_UTILITY().getDescrizioneAttrezzo(ge);

                    string flagSottoTaglia = Convert.ToString(dr["FLAG_SOTTOTAGLIA"]);
                  
                    dt.Rows.Add(sn, name, totale, totalenf, totalenq, totalenb, totales6, totales8, ge, attrezzo, flagSottoTaglia);
                }
                ds.Tables.Add(dt);
            }
            return ds;
        }

        #endregion GEARGB
        #region COMUNI

        public static void resetVariabiliGlobaliGPS() {
        }

        /// <summary>
        /// Clears COD_INVIO to NULL, sets DATA_COR to the message's own date from getDA_TI, and
        /// sets PROGR_COR to the row's own PROGR. tabella is concatenated into the SQL text, so it
        /// must be an existing table name.
        /// </summary>
        public static void updateCOR(string PROGR, string tabella) {

            //modifica le COR del messaggio fornito con la data del messaggio
            try {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                // The date is embedded as text and parsed by CONVERT with style 103, which reads
                // day/month/year. This relies on DateTime.ToString() in the current culture
                // producing that order. If getDA_TI fails, it returns the default DateTime after
                // showing its own warning.
                string sqlUpdate = "UPDATE " + tabella + " SET [COD_INVIO] = @COD_INVIO, [DATA_COR] = CONVERT(DATETIME, '" + getDA_TI(PROGR, tabella).ToString() + "', 103), [PROGR_COR] = @PROGR_COR WHERE [PROGR] = @PROGR;";

                SqlCeCommand cmd = new SqlCeCommand(sqlUpdate, cn);
                // A NULL COD_INVIO is what selectMessaggio and the dichiarazioni queries treat as
                // not yet sent, so this update puts the row back in the unsent set.
                cmd.Parameters.Add("@COD_INVIO", SqlDbType.Int).Value = DBNull.Value;
                // AddWithValue is passed SqlDbType.Int as its value, but .Value is overwritten
                // straight away, so the parameter ends up holding the Int32. Convert.ToInt32
                // throws for non-numeric text or values outside the Int32 range, and the catch
                // turns that into a message box.
                cmd.Parameters.AddWithValue("@PROGR_COR", SqlDbType.Int).Value = System.Convert.ToInt32(PROGR);
                // As for @PROGR_COR, the assigned Int32 replaces the value given to AddWithValue.
                cmd.Parameters.AddWithValue("@PROGR", SqlDbType.Int).Value = System.Convert.ToInt32(PROGR);
                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            } catch (Exception e) {
                // Failures are only shown to the user, so the caller cannot tell whether the row
                // was updated.
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Reads the date of one message: DATA_SEZ for MV2J_PNO and DA_TI for any other table,
        /// taken as the first column of the result. It returns default(DateTime) when no row
        /// matches, when the value is NULL, or when an error occurs.
        /// </summary>
        public static DateTime getDA_TI(string progr, string tabella) {
            DataSet ds = new DataSet();
            DateTime data = new DateTime();

            try {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();

                string sql = "SELECT ";
                if (tabella.Equals("MV2J_PNO"))
                    sql += " DATA_SEZ ";
                else
                    sql += " DA_TI ";
                sql += "FROM " + tabella + " AS TABELLA WHERE PROGR=@PROGR";

                SqlCeCommand cmd = new SqlCeCommand(sql, cn);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds, "TABELLA");
                DataTable dt = ds.Tables["TABELLA"];
                if (dt.Rows.Count != 0) {
                    if (dt.Rows[0][0] != DBNull.Value) {
                        // A value already typed as DateTime is returned unchanged; a string is
                        // parsed with Italian day/month/year rules.
                        data = Convert.ToDateTime(dt.Rows[0][0], new CultureInfo("it-IT"));
                    }
                }
            } catch (Exception e) {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return data;
        }

        /// <summary>
        /// Returns true only when FLAG_TONNOROSSO of the matching row parses to an integer greater
        /// than zero. A missing row, a NULL, "0", or a parse or query error (shown in a warning
        /// box) all return false.
        /// </summary>
        public static bool isTonnoRosso(string progr, string tabella)
        {
            DataSet ds = new DataSet();
            int isTonnoRosso = 0;
            try
            {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();

                String sql = "SELECT FLAG_TONNOROSSO FROM " + tabella + " WHERE (PROGR = @PROGR )  ";
                
                SqlCeCommand cmd = new SqlCeCommand(sql, cn);
                cmd.Parameters.AddWithValue("@PROGR", progr);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds, "TABELLA");
                DataTable dt = ds.Tables["TABELLA"];
                if (dt.Rows.Count != 0)
                {
                    if (dt.Rows[0]["FLAG_TONNOROSSO"] != DBNull.Value)
                    {
                        isTonnoRosso = Convert.ToInt32(dt.Rows[0]["FLAG_TONNOROSSO"].ToString());
                    }
                }
                if (isTonnoRosso > 0)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return false;// se non è tonno rosso
        }

        /// <summary>
        /// Returns FAO zones in two groups. First come the rows of area 37 except sub-area 4, from
        /// selectZoneFAO37. The rows for areas 27, 51, 57, 34 and 47 are merged in after them.
        /// </summary>
        public static DataSet selectZoneFAO() {

            DataSet ds = new DataSet();
            DataSet ds1 = new DataSet();


            try {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                String sql =
                    "SELECT FA,SA,SD,UI,ID, " +
                "CODICE + ' - ' + DESCRIZIONE AS DESCRIZIONE,CODICE " +
                "FROM MV2J_FAO " +
                "WHERE FA IN (27,51,57,34,47)";

                SqlCeCommand cmd = new SqlCeCommand(sql, cn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2J_FAO");
                cn.Close();
            } catch (Exception e) {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Both DataSets use the table name MV2J_FAO, so Merge adds the second set's rows to
            // the same table. If the first query failed, ds has no tables and nothing is added.
            ds1 = selectZoneFAO37();
            ds1.Merge(ds);

            return ds1;
        }

        /// <summary>
        /// range is placed between single quotes inside IN (...). To match several codes, the
        /// caller must pass them already separated by "','". For example, "A','B" becomes IN
        /// ('A','B'), while "A,B" would match only a code equal to that whole text.
        /// </summary>
        public static DataSet selectRangeZoneFAO(string range) {

            DataSet ds = new DataSet();
            try {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                String sql =
                    "SELECT FA,SA,SD,UI,ID, " +
                  "CODICE + ' - ' + DESCRIZIONE AS DESCRIZIONE,CODICE " +
                  "FROM MV2J_FAO " +
                  "WHERE CODICE IN ('" + range + "')" ;

                SqlCeCommand cmd = new SqlCeCommand(sql, cn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2J_FAO");
                cn.Close();
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return ds;
        }

        /// <summary>
        /// Loads only area 37 zones whose SA is not 4; selectZoneFAO uses the result as the base
        /// that the other areas are merged into.
        /// </summary>
        private static DataSet selectZoneFAO37() {

            DataSet ds = new DataSet();
            try {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                String sql =
                    "SELECT FA,SA,SD,UI,ID, " +
                 "CODICE + ' - ' + DESCRIZIONE AS DESCRIZIONE,CODICE " +
                 "FROM MV2J_FAO " +
                    "WHERE (FA=37 AND SA!=4)";

                SqlCeCommand cmd = new SqlCeCommand(sql, cn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "MV2J_FAO");
                cn.Close();
            } catch (Exception e) {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return ds;
        }

        /// <summary>
        /// Deletes the label rows that match all four keys together; when no row matches, the
        /// delete has no effect. Errors are reported with a warning box and not rethrown.
        /// </summary>
        public static void cancellaSpecieEtichette(string ir, int progr, string codiceSpecie, string PROGR_SN) {
            try {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM MV2J_ETI WHERE IR = @IR AND PROGR = @PROGR AND SN = @SN AND PROGR_SN = @PROGR_SN", cn);
                cmd.Parameters.AddWithValue("IR", ir);
                cmd.Parameters.AddWithValue("PROGR", progr);
                cmd.Parameters.AddWithValue("SN", codiceSpecie);
                cmd.Parameters.AddWithValue("PROGR_SN", PROGR_SN);
                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            } catch (Exception e) {
                MessageBoxEx.Show("Errore durante la cancellazione della specie sbarcata: " + e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Recursively empties a folder but keeps the folder itself. The read-only flag is cleared
        /// first because FileInfo.Delete cannot remove a read-only file. Each subfolder is emptied
        /// before DirectoryInfo.Delete(), which without the recursive flag only removes an empty
        /// directory. Exceptions propagate to the caller.
        /// </summary>
        private static void clearFolder(string FolderName) {
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(FolderName);

            foreach (System.IO.FileInfo fi in dir.GetFiles()) {
                fi.IsReadOnly = false;
                fi.Delete();
            }

            foreach (System.IO.DirectoryInfo di in dir.GetDirectories()) {
                clearFolder(di.FullName);
                di.Delete();
            }
        }

        public static string getDataFormattata(object data) {
            string dataRet = "";

            try {
                // The quoted separators force "/" and ":" whatever the culture, giving a
                // dd/MM/yyyy HH:mm:ss string. Convert.ToDateTime throws for DBNull or unparseable
                // text, and the catch then returns the empty string.
                dataRet = Convert.ToDateTime(data).ToString("dd'/'MM'/'yyyy' 'HH':'mm':'ss", new CultureInfo("it-IT"));
            } catch (Exception) {
                return dataRet;
            }
            return dataRet;
        }

        /// <summary>
        /// Returns a two-element [start, end] pair from the latest dates of MV2J_DEP, MV2J_RTP and
        /// MV2J_FAR. If the FAR date lies strictly between the DEP and RTP dates, both ends are the
        /// FAR date; otherwise the pair is DEP to RTP. For example, DEP 10:00, FAR 12:00 and RTP
        /// 15:00 give [12:00, 12:00], while FAR 09:00 gives [10:00, 15:00]. After an error, any
        /// unset element keeps the default DateTime.
        /// </summary>
        public static DateTime[] periodoCattura(string progrLAN)
        {
            DataSet ds = new DataSet();
            DateTime[] date = new DateTime[2];
            DateTime DA_TI_DEP = new DateTime();
            DateTime DA_TI_RTP = new DateTime();
            DateTime DA_TI_FAR = new DateTime();
            try
            {
                DA_TI_DEP = getUltimaDaTi("MV2J_DEP");
                DA_TI_RTP = getUltimaDaTi("MV2J_RTP");
                DA_TI_FAR = getUltimaDaTi("MV2J_FAR");
                if ((DA_TI_DEP < DA_TI_FAR) && (DA_TI_RTP > DA_TI_FAR))
                {
                    date[0] = DA_TI_FAR;
                    date[1] = DA_TI_FAR;
                }
                else
                {
                    date[0] = DA_TI_DEP;
                    date[1] = DA_TI_RTP;
                }
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return date;
        }

        /// <summary>
        /// Takes the 9 characters starting at index 3 and drops everything before the first digit 1
        /// to 9. For example, "ABC000012345" gives "000012345" and then "12345". Substring throws
        /// when ir is shorter than 12 characters, or when those 9 characters contain no digit 1 to
        /// 9 (IndexOfAny returns -1).
        /// </summary>
        public static string numeroUE(string ir) {
            string numeroUE = ir.Substring(3, 9);
            char[] delimiterChars = { '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            int index = numeroUE.IndexOfAny(delimiterChars);
            numeroUE = numeroUE.Substring(index);
            return numeroUE;
        }

        /// <summary>
        /// Loads every row of tabella whose COD_INVIO is NULL into a DataTable named after tabella.
        /// Unlike most helpers here, it logs the error and rethrows it to the caller.
        /// </summary>
        public static DataSet selectMessaggio(string tabella) {
            DataSet ds = new DataSet();
            SqlCeConnection cnSqlCEMAR = null;
            try {
                cnSqlCEMAR = new SqlCeConnection(App.GB.connstr);
                String sql = "SELECT * FROM " + tabella + " WHERE COD_INVIO is null";
                SqlCeCommand cmd = new SqlCeCommand(sql, cnSqlCEMAR);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                cnSqlCEMAR.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, tabella);
            } catch (Exception e) {
                Log.LogWrite(e.Message, Log.logType.error);
                throw e;
            } finally {
                cnSqlCEMAR.Close();
            }

            return ds;
        }

        /// <summary>
        /// Checks each table key in App.GB.tabelleDichiarazioni and returns true at the first table
        /// with an unsent row whose cf differs from the given one. A null cf is compared as an
        /// empty string. Rows whose cf is NULL never match, because SQL comparison with NULL is not
        /// true.
        /// </summary>
        public static bool dichiarazioniNonInviate(string cf) {
            foreach (DictionaryEntry de in App.GB.tabelleDichiarazioni) {
                DataSet ds = new DataSet();
                SqlCeConnection cnSqlCEMAR = null;
                try {
                    cnSqlCEMAR = new SqlCeConnection(App.GB.connstr);
                    String sql = "SELECT * FROM " + de.Key + " WHERE COD_INVIO is null and cf<>@CF";
                    SqlCeCommand cmd = new SqlCeCommand(sql, cnSqlCEMAR);
                    cmd.Parameters.AddWithValue("@CF", cf ?? "");
                    SqlCeDataAdapter da = new SqlCeDataAdapter();
                    cnSqlCEMAR.Open();
                    da.SelectCommand = cmd;
                    da.Fill(ds, de.Key.ToString());
                    // Returning from inside try still runs finally, so the connection is closed
                    // before true reaches the caller.
                    if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0) {
                        return true;
                    }
                } catch (Exception e) {
                    Log.LogWrite(e.Message, Log.logType.error);
                    throw e;
                } finally {
                    cnSqlCEMAR.Close();
                }
            }
            return false;
        }

        public static bool dichiarazioniNonInviateStessoCF(string cf) {
            foreach (DictionaryEntry de in App.GB.tabelleDichiarazioni) {
                DataSet ds = new DataSet();
                SqlCeConnection cnSqlCEMAR = null;
                try {
                    cnSqlCEMAR = new SqlCeConnection(App.GB.connstr);
                    String sql = "SELECT * FROM " + de.Key + " WHERE COD_INVIO is null and cf=@CF";
                    SqlCeCommand cmd = new SqlCeCommand(sql, cnSqlCEMAR);
                    cmd.Parameters.AddWithValue("@CF", cf ?? "");
                    SqlCeDataAdapter da = new SqlCeDataAdapter();
                    cnSqlCEMAR.Open();
                    da.SelectCommand = cmd;
                    da.Fill(ds, de.Key.ToString());
                    if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0) {
                        return true;
                    }
                } catch (Exception e) {
                    Log.LogWrite(e.Message, Log.logType.error);
                    throw e;
                } finally {
                    cnSqlCEMAR.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the latest DA_TI among unsent rows with the given flag. MAX over no rows yields
        /// one row holding NULL, which leaves the default DateTime. The direct cast requires DA_TI
        /// to come back as a DateTime value.
        /// </summary>
        public static DateTime selectDataMaxNonInviate(string flagTonnoRosso, string tabella) {
            DataSet ds = new DataSet();
            DateTime data = new DateTime();

            try {
                SqlCeConnection cn = new SqlCeConnection(App.GB.connstr);
                cn.Open();

                String sql = "SELECT MAX(DA_TI) AS DATA FROM " + tabella + " WHERE FLAG_TONNOROSSO = @FLAG_TONNOROSSO" + " AND COD_INVIO IS NULL " + " ";

                SqlCeCommand cmd = new SqlCeCommand(sql, cn);
                cmd.Parameters.AddWithValue("@FLAG_TONNOROSSO", flagTonnoRosso);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds, "DATA");
                DataTable dt = ds.Tables["DATA"];
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0) {
                    if (dt.Rows[0][0] != null && dt.Rows[0][0] != DBNull.Value) {
                        data = (DateTime)dt.Rows[0][0];
                    }
                }
            } catch (Exception e) {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return data;
        }

        /// <summary>
        /// True when the given date is strictly later than the latest unsent date. With no unsent
        /// rows, the maximum is the default DateTime, so any later date returns true. The date
        /// string is parsed with the current culture outside the try block, so a bad string throws
        /// to the caller.
        /// </summary>
        public static bool isDataMaggioreNonInviata(string flagTonnoRosso, string data, string tabella) {
            DataSet ds = new DataSet();

            DateTime dataMax = selectDataMaxNonInviate( flagTonnoRosso, tabella);
            DateTime dataComo = Convert.ToDateTime(data);

            try {
                if (dataComo.CompareTo(dataMax) > 0) {
                    return true;
                }
            } catch (Exception e) {
                MessageBoxEx.Show(e.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return false;
        }


        /// <summary>
        /// Converts degrees, minutes and seconds to decimal degrees, negated for "S" or "W". For
        /// example, 41, 54, 36 gives 41 + 0.9 + 0.01 = 41.91, or -41.91 with "W". The direction
        /// match is case-sensitive, so "s" or "w" leaves the value positive, and a null dir throws.
        /// </summary>
        public static double convertiDaGradi(int gradi, int primi, int secondi, string dir) {
            double num = (Convert.ToDouble(gradi) + (Convert.ToDouble(primi) / 60) + (Convert.ToDouble(secondi) / 3600));
            if (dir.Equals("S") || dir.Equals("W"))
                num = -num;

            return num;
        }

        #endregion COMUNI
    }
}
