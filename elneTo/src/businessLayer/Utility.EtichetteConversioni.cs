/*
 * Static helpers on the partial Utility class do three jobs: they read SQL Server Compact tables
 * through App.GB.connstr, build the Italian label text shown for species catches, and convert
 * objects and strings to and from decimals using the it-IT culture. Most query methods open their
 * own SqlCeConnection and fill a DataSet with a SqlCeDataAdapter. On an exception they show a
 * MessageBoxEx dialog and return a fallback such as "0", false, an empty string or a default date.
 * The four label builders call getNumSpecie and the DL_MV2J_ETI quantity lookups for each row,
 * then format weights with ConverteDaObjectToStringaDecimal and ConverteToDecimal. Each builder
 * adds an ETICHETTA column to the caller's first table, so a given DataSet can pass through only
 * one of them, and only once. The remaining members check WPF TextBox input and run a one-shot SQL
 * script.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using elneTo.dataLayer;
using elneTo.dataLayer.businessLayer;
using System.Diagnostics;
using elneTo.dataLayer.dataobject;
using System.Text.RegularExpressions;

namespace elneTo.businessLayer
{
    /// <summary>
    /// Classe di utility generice
    /// </summary>
    partial class Utility
    {
        /// <summary>
        /// Metodo che controlla se una dichiarazione è tonno rosso. è utile quando si invia al server perchè nell'invio va impostati l'IdDichiarazioneProv. SE è tonnorosso si deve impostare a 1
        /// </summary>
        /// <param name="tabella"></param>
        /// <param name="progr"></param>
        /// <returns></returns>
        public static bool isDichiarazioneTonnoRosso(String tabella, String progr)
        {
            // Reads FLAG_TONNOROSSO for the row whose PROGR matches in the named table and returns
            // true only when that row holds the string "1". No matching row, any other value, or
            // any exception gives false.
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

                conn.Open();

                // The table name is joined into the SQL text while PROGR goes through a parameter,
                // so tabella must name a real table that has both the PROGR and FLAG_TONNOROSSO
                // columns.
                SqlCeCommand cmd = new SqlCeCommand("SELECT FLAG_TONNOROSSO FROM " + tabella + " WHERE PROGR = @PROGR", conn);
                cmd.Parameters.AddWithValue("PROGR", progr);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds, "TONNO");
                DataTable dt = ds.Tables["TONNO"];

                // Only the first matching row is considered if several rows share the same PROGR.
                if (dt.Rows.Count != 0)
                {
                    // object.Equals compares the boxed cell with the string "1", so a match needs
                    // the column to come back as a string holding exactly "1". A numeric 1 or the
                    // text " 1" does not match.
                    if (dt.Rows[0]["FLAG_TONNOROSSO"].Equals("1"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is shown to the user and swallowed, and execution falls through to
                // return false.
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            return false;
        }






        /// <summary>
        /// metodo che dato il PROGR_SN e la tabella restituisce il NF
        /// </summary>
        /// <param name="progr_sn"></param>
        /// <param name="tabella"></param>
        public static String getNumSpecie(String progr_sn, String tabella)
        {
            // Returns the NF value of the first row whose PROGR_SN matches, as text. An empty or
            // DBNull cell (DBNull.ToString() is empty), no matching row, or an exception all yield
            // "0", so callers can compare with "0" without a null check.
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand cmd = new SqlCeCommand("SELECT  NF  FROM " + tabella + "  WHERE (PROGR_SN = @PROGR_SN)", conn);
                cmd.Parameters.AddWithValue("PROGR_SN", progr_sn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "NUMSPECIE");
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    conn.Close();
                    // The connection is closed here before the early return because the Close call
                    // after the if block is not reached on this path.
                    return (ds.Tables[0].Rows[0]["NF"].ToString().Equals("")) ? "0" : ds.Tables[0].Rows[0]["NF"].ToString();
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero getNumSpecie: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            return "0";
        }

        /// <summary>
        /// Metodo che restituisce il datatable in cui aggiunge la stringa composta della Specie. Viene ritornato il datatable nella colonna Etichetta
        /// </summary>
        /// <param name="tabella">Tabella da modificare</param>
        /// <param name="ds"> Tabella di sql compact</param>
        /// <returns></returns>
        public static DataSet listaSpeciePresentazione(DataSet ds, String tabella)
        {
            DataSet dataset = new DataSet();
            DataTable dt = new DataTable();
            // MV2JTSPE tables get an empty DESC_FAO column added because the loop writes DESC_FAO
            // back on every row. Adding a column that already exists throws
            // DuplicateNameException, so for MV2JTSPE the column must not already be present,
            // while other tables must already have it.
            if (tabella.Equals(Enumeratori.Tabelle.MV2JTSPE)) ds.Tables[0].Columns.Add("DESC_FAO");

            // Adding ETICHETTA throws DuplicateNameException if the table already has that column,
            // so the same DataSet cannot be labelled twice. The method changes the caller's table
            // in place and returns the same DataSet.
            ds.Tables[0].Columns.Add("ETICHETTA");
            string composizioneRiga = "";

            if (ds.Tables.Count != 0)
            {
                


                foreach (DataRow dr in ds.Tables[0].Rows)
                {


                    // getNumSpecie runs one query per row against the same table and returns "0"
                    // when NF is missing.
                    string NF = getNumSpecie(dr["PROGR_SN"].ToString(), tabella);
                    string Name = dr["NAME"].ToString();
                    // WT_PRO is turned into it-IT text with no trailing zeros. For example, 12.50
                    // becomes "12,5" and 3.000 becomes "3", while an empty or unparsable value
                    // becomes "".
                    string WT_PRO = Utility.ConverteDaObjectToStringaDecimal(dr["WT_PRO"].ToString());
                    composizioneRiga += Name;

                    string desc_fao = "";
                    string desc_attrezzo = "";
                    string desc_scarto = "";
                    String partita = "";


                    if (!tabella.Equals(Enumeratori.Tabelle.MV2JTSPE))
                    {
                        // The size flag text is appended straight after the name with no
                        // separator, giving for example "A(BMS - Sottotaglia)". Any value other
                        // than "1" is treated as legal size.
                        composizioneRiga += (dr["FLAG_SOTTOTAGLIA"].ToString().Equals("1")) ? "(BMS - Sottotaglia)" : "(LSC - Taglia legale)";
                        desc_fao = dr["DESC_FAO"].ToString();

                        // A new DL_UTILITY is created for each row to fetch the attrezzo
                        // description for GE.
                        desc_attrezzo = new DL_UTILITY().getDescrizioneAttrezzo(dr["GE"].ToString());
                        desc_scarto = (dr["SCARTO"].ToString().Equals("1")) ? "Prodotto non destinato a consumo umano" : "";

                        partita = dr["PARTITA"].ToString();
                    }


                    // The NF and weight parts are skipped when empty or "0". Example: NAME "A",
                    // flag "1", NF "3", WT_PRO 12.50, DESC_FAO "F", attrezzo "G", no discard and
                    // no PARTITA give "A(BMS - Sottotaglia) Numero di esemplari: 3, kg: 12,5 - F -
                    // G".
                    if (!NF.Equals("") && !NF.Equals("0")) composizioneRiga += " Numero di esemplari: " + NF;
                    if (!WT_PRO.Equals("") && !WT_PRO.Equals("0")) composizioneRiga += ", kg: " + WT_PRO;

                    if (!desc_fao.Equals("")) composizioneRiga += " - " + desc_fao;
                    if (!desc_attrezzo.Equals("")) composizioneRiga += " - " + desc_attrezzo;
                    if (!desc_scarto.Equals("")) composizioneRiga += " - " + desc_scarto;
                    if (!partita.Equals("")) composizioneRiga += " - " + partita;

                    // DESC_FAO is overwritten with the value used, which is empty for MV2JTSPE
                    // rows. composizioneRiga is declared outside the loop, so it is cleared after
                    // every row to keep the labels of different rows apart.
                    dr["DESC_FAO"] = desc_fao;
                    dr["ETICHETTA"] = composizioneRiga;
                    composizioneRiga = "";
                }
            }
            return ds;
        }
        /// <summary>
        /// Builds a new DataSet whose single table copies 16 source columns from each row plus its
        /// ETICHETTA, and also writes ETICHETTA into the caller's first table. With flagLista "0",
        /// it lists only rows whose weight differs from the selectQTAEtichettato quantity and shows
        /// the remainder. With any other flagLista value, it lists every row and shows that
        /// quantity in place of WT_PRO. Each source row must carry all the copied columns, or that
        /// row fails inside the per-row try.
        /// </summary>
        public static DataSet listaSpeciePresentazioneEtichette(DataSet ds, String tabella, String flagLista)
        {
            DataSet dataset = new DataSet();
            DataTable dt = new DataTable();

            dt.Columns.Add("NAME");
            dt.Columns.Add("WT_PRO");
            dt.Columns.Add("DENOM_PR");
            dt.Columns.Add("DENOM_TY");
            dt.Columns.Add("DENOM_PS");
            dt.Columns.Add("DENOM_FF");
            dt.Columns.Add("PR");
            dt.Columns.Add("TY");
            dt.Columns.Add("PS");
            dt.Columns.Add("FF");
            dt.Columns.Add("PROGR_SN");
            dt.Columns.Add("CF");
            dt.Columns.Add("NN");
            dt.Columns.Add("AW");
            dt.Columns.Add("COD_SPECIE");
            dt.Columns.Add("DESC_FAO");
            dt.Columns.Add("ETICHETTA");
            ds.Tables[0].Columns.Add("ETICHETTA");
            string composizioneRiga = "";

            if (ds.Tables.Count != 0)
            {
                

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    try
                    {
                        // NF is read from the same table that is passed in, unlike
                        // listaSpecieDaEtichettare, which always reads MV2JLSPE.
                        string NF = getNumSpecie(dr["PROGR_SN"].ToString(), tabella);
                        string Name = dr["NAME"].ToString();
                        String WT_PRO = ConverteDaObjectToStringaDecimal(dr["WT_PRO"].ToString());

                        decimal diff = 0;
                        // qta is an int, so a fractional weight is compared with a whole number.
                        // For example, WT_PRO "10,5" and qta 4 give a diff of 6.5.
                        int qta = new DL_MV2J_ETI().selectQTAEtichettato(dr["PROGR_SN"].ToString());

                        // Only flagLista "0" computes diff. In the other mode diff stays 0 and
                        // WT_PRO becomes qta's text, so every later check sees qta as the weight.
                        if (flagLista.Equals("0"))
                            diff = ConverteToDecimal(WT_PRO) - qta;
                        else
                            WT_PRO = qta.ToString();

                        // The label starts with the name and " - " and ends with DESC_FAO. For
                        // example, in mode "0" with qta 0, NF 3 and weight 12,5 the label is "A -
                        // Numero di esemplari: 3 -  kg: 12,5 F".
                        composizioneRiga += Name + " - ";
                        string desc_fao = dr["DESC_FAO"].ToString();

                        if (!NF.Equals("") && !NF.Equals("0")) composizioneRiga += " Numero di esemplari: " + NF + " - ";

                        if (!WT_PRO.Equals("") && !WT_PRO.Equals("0"))
                        {
                            // A remainder is shown only when 0 < diff < weight. Example: weight 10
                            // with qta 4 gives diff 6 and " 6 di 10 kg ". With qta 0 the diff is
                            // 10, which is not below 10, so the plain " kg: 10" form is used
                            // instead.
                            if (flagLista.Equals("0") && diff > 0 && diff < ConverteToDecimal(WT_PRO))
                                composizioneRiga += " " + ConverteToDecimal(diff) + " di " + WT_PRO + " kg ";
                            else
                                composizioneRiga += " kg: " + WT_PRO;
                        }

                        composizioneRiga += " " + desc_fao;

                        dr["DESC_FAO"] = desc_fao;
                        dr["ETICHETTA"] = composizioneRiga;

                        // In mode "0" a row is copied only if its weight is present, non-zero and
                        // different from qta, so rows whose weight equals qta drop out. The copied
                        // WT_PRO column always comes from the source cell, not from the label
                        // text.
                        if(flagLista.Equals("0")) {
                            if (!WT_PRO.Equals("") && !WT_PRO.Equals("0") && ConverteToDecimal(WT_PRO) != qta)
                            {
                                dt.Rows.Add(
                                    dr["NAME"].ToString(),
                                    ConverteDaObjectToStringaDecimal(dr["WT_PRO"]),
                                    dr["DENOM_PR"].ToString(),
                                    dr["DENOM_TY"].ToString(),
                                    dr["DENOM_PS"].ToString(),
                                    dr["DENOM_FF"].ToString(),
                                    dr["PR"].ToString(),
                                    dr["TY"].ToString(),
                                    dr["PS"].ToString(),
                                    dr["FF"].ToString(),
                                    dr["PROGR_SN"].ToString(),
                                    dr["CF"].ToString(),
                                    dr["NN"].ToString(),
                                    dr["AW"].ToString(),
                                    dr["COD_SPECIE"].ToString(),
                                    dr["DESC_FAO"].ToString(),
                                    dr["ETICHETTA"].ToString()
                                    );
                            }
                        } else {
                            dt.Rows.Add(
                                    dr["NAME"].ToString(),
                                    ConverteDaObjectToStringaDecimal(dr["WT_PRO"]),
                                    dr["DENOM_PR"].ToString(),
                                    dr["DENOM_TY"].ToString(),
                                    dr["DENOM_PS"].ToString(),
                                    dr["DENOM_FF"].ToString(),
                                    dr["PR"].ToString(),
                                    dr["TY"].ToString(),
                                    dr["PS"].ToString(),
                                    dr["FF"].ToString(),
                                    dr["PROGR_SN"].ToString(),
                                    dr["CF"].ToString(),
                                    dr["NN"].ToString(),
                                    dr["AW"].ToString(),
                                    dr["COD_SPECIE"].ToString(),
                                    dr["DESC_FAO"].ToString(),
                                    dr["ETICHETTA"].ToString()
                                    );
                        }
                            // composizioneRiga lives outside the loop, so it is reset here before
                            // the next row starts.
                            composizioneRiga = "";
                    } catch ( Exception ex ) {
                        // An exception on one row is shown to the user and the loop moves on, so
                        // the result can hold fewer rows than the source.
                        MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
                    }
                }

                dataset.Tables.Add(dt);
            }

            return dataset;
        }

        /// <summary>
        /// Metodo che restituisce una dataset con la stringa composta della lista delle specie da etichettare
        /// </summary>
        /// <param name="ds"> Tabella di sqlce</param>
        /// <returns></returns>
        public static DataSet listaSpecieDaEtichettare(DataSet ds)
        {
            // Returns a new DataSet with one table of rows whose weight differs from the quantity
            // already labelled. Each label gives the remaining weight and, when the remainder is
            // partial, the remaining specimens, followed by the size flag, the FAO code and
            // description, and the attrezzo description. GE and PARTITA are copied through, and NF
            // always comes from MV2JLSPE whatever table the rows came from.
            DataSet dataset = new DataSet();
            DataTable dt = new DataTable();

            dt.Columns.Add("NAME");
            dt.Columns.Add("WT_PRO");
            dt.Columns.Add("FLAG_SOTTOTAGLIA");
            dt.Columns.Add("PROGR_SN");
            dt.Columns.Add("COD_SPECIE");
            dt.Columns.Add("DESC_FAO");
            dt.Columns.Add("ETICHETTA");
            dt.Columns.Add("GE");
            dt.Columns.Add("PARTITA");

            ds.Tables[0].Columns.Add("ETICHETTA");
            string composizioneRiga = "";

            if (ds.Tables.Count != 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    string Name = dr["NAME"].ToString();
                    string WT_PRO = ConverteDaObjectToStringaDecimal(dr["WT_PRO"].ToString());
                    // FLAG_SOTTOTAGLIA is compared as an object with the string "1", so only a
                    // string cell holding "1" selects the undersize text.
                    string FLAG_SOTTOTAGLIA = (dr["FLAG_SOTTOTAGLIA"].Equals("1")) ? "(BMS - Sottotaglia)" : "(LSC - Taglia legale)";
                    string NF = getNumSpecie(dr["PROGR_SN"].ToString(), Enumeratori.Tabelle.MV2JLSPE);

                    decimal diff = 0;
                    int diffEsemplari = 0;
                    // Two DL_MV2J_ETI lookups per row return ints for this PROGR_SN:
                    // selectQTAEtichettato is subtracted from the weight and selectNUMEtichettato
                    // from NF.
                    int qta = new DL_MV2J_ETI().selectQTAEtichettato(dr["PROGR_SN"].ToString());

                    int qtaEsemplari = new DL_MV2J_ETI().selectNUMEtichettato(dr["PROGR_SN"].ToString());

                    string desc_fao = dr["CODICE_FAO"].ToString() + " - " + dr["DESC_FAO"].ToString();
  
                    diff = ConverteToDecimal(WT_PRO) - qta;
                    // Convert.ToInt32 throws if NF is not a whole-number string, and that
                    // exception is not caught in this method. getNumSpecie returns "0" rather than
                    // "" for an empty NF.
                    diffEsemplari = Convert.ToInt32(NF) - qtaEsemplari;
                    composizioneRiga = Name + " - ";

                    // Example: WT_PRO 10, qta 4, NF 5 and qtaEsemplari 2 give "A -  6 di 10 kg  e
                    // 3 di 5 esemplari ". With qta 0 the full 10 is shown as " 10 kg " and
                    // specimens are not mentioned. If qta exceeds the weight, diff is negative and
                    // the else branch prints that negative figure.
                    if (diff > 0 && diff < ConverteToDecimal(WT_PRO))
                    {
                        composizioneRiga += " " + ConverteToDecimal(diff) + " di " + WT_PRO + " kg " ;

                        if (diffEsemplari > 0 && diffEsemplari < Convert.ToInt32(NF))
                            composizioneRiga += " e " + diffEsemplari.ToString() + " di " + NF + " esemplari ";
                    }
                    else
                        composizioneRiga += " " + ConverteToDecimal(diff) + " kg " ;

                    composizioneRiga += " " + FLAG_SOTTOTAGLIA + " ";

                    composizioneRiga += " " + desc_fao + " - " + new DL_UTILITY().getDescrizioneAttrezzo(dr["GE"].ToString());

                    // A row is kept only when the weight is present, non-zero and different from
                    // qta, and CODICE_FAO is non-empty. A DBNull code turns into "" through
                    // ToString and so excludes the row.
                    if (!WT_PRO.Equals("") && !WT_PRO.Equals("0") && ConverteToDecimal(WT_PRO) != qta &&
                        dr["CODICE_FAO"].ToString() != null && !dr["CODICE_FAO"].ToString().Equals(""))
                    {
                        dt.Rows.Add(
                            dr["NAME"].ToString(), ConverteDaObjectToStringaDecimal(dr["WT_PRO"]), dr["FLAG_SOTTOTAGLIA"].ToString(),
                            dr["PROGR_SN"].ToString(), dr["COD_SPECIE"].ToString(), desc_fao, composizioneRiga,
                            dr["GE"].ToString(), dr["PARTITA"].ToString()
                            );
                    }
                }
                dataset.Tables.Add(dt);
            }

            return dataset;
        }

        /// <summary>
        /// Metodo che restituisce una dataset con la stringa composta della lista delle specie da etichettare
        /// </summary>
        /// <param name="ds"> Tabella di sqlce</param>
        /// <returns></returns>
        public static DataSet listaSpecieEtichettate(DataSet ds)
        {
            // Has the same output shape as listaSpecieDaEtichettare, but each label reports the
            // amounts already labelled: the weight and specimen count in the text are the
            // DL_MV2J_ETI quantities. The WT_PRO column of the new table keeps the source weight,
            // and every source row is copied even when nothing has been labelled.
            DataSet dataset = new DataSet();
            DataTable dt = new DataTable();

            dt.Columns.Add("NAME");
            dt.Columns.Add("WT_PRO");
            dt.Columns.Add("FLAG_SOTTOTAGLIA");
            dt.Columns.Add("PROGR_SN");
            dt.Columns.Add("COD_SPECIE");
            dt.Columns.Add("DESC_FAO");
            dt.Columns.Add("ETICHETTA");

            ds.Tables[0].Columns.Add("ETICHETTA");
            string composizioneRiga = "";

            if (ds.Tables.Count != 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    string Name = dr["NAME"].ToString();
                    string WT_PRO = ConverteDaObjectToStringaDecimal(dr["WT_PRO"]);
                    string FLAG_SOTTOTAGLIA = (dr["FLAG_SOTTOTAGLIA"].Equals("1")) ? "(BMS - Sottotaglia)" : "(LSC - Taglia legale)";
                    string NF = getNumSpecie(dr["PROGR_SN"].ToString(), Enumeratori.Tabelle.MV2JLSPE);

                    
                    int qta = new DL_MV2J_ETI().selectQTAEtichettato(dr["PROGR_SN"].ToString());

                    int qtaEsemplari = new DL_MV2J_ETI().selectNUMEtichettato(dr["PROGR_SN"].ToString());

                    string desc_fao = dr["CODICE_FAO"].ToString() + " - " + dr["DESC_FAO"].ToString();

                    // Example: qta 4, qtaEsemplari 2, a flag other than "1", CODICE_FAO "F" and
                    // DESC_FAO "D" give "A - 4 kg (LSC - Taglia legale)  e 2 esemplari -  F - D".
                    WT_PRO = qta.ToString();
                    NF = qtaEsemplari.ToString();


                    composizioneRiga = Name + " - ";

                    // With qta 0 the weight part is left out, and with qtaEsemplari 0 the specimen
                    // part is left out. The size flag and the FAO text are always present.
                    if (!WT_PRO.Equals("") && !WT_PRO.Equals("0"))
                    {
                       composizioneRiga += WT_PRO + " kg ";
                  
                    }

                    composizioneRiga += FLAG_SOTTOTAGLIA + " ";

                    if (!NF.Equals("") && !NF.Equals("0")) composizioneRiga +=  " e " + NF + " esemplari - ";

                    composizioneRiga += " " + desc_fao;

                    dt.Rows.Add(
                        dr["NAME"].ToString(), ConverteDaObjectToStringaDecimal(dr["WT_PRO"]), dr["FLAG_SOTTOTAGLIA"].ToString(),
                            dr["PROGR_SN"].ToString(), dr["COD_SPECIE"].ToString(), desc_fao, composizioneRiga);
                }
                dataset.Tables.Add(dt);
            }

            return dataset;
        }

        /// <summary>
        /// Metodo che restituisce l'ultima data della tabella
        /// </summary>
        /// <param name="tabella">tabella</param>
        public static DateTime getUltimaDaTi(String tabella)
        {
            // Returns MAX(DA_TI) of the table, or App.GB.gpsLocalData when the table has no dated
            // rows or the query fails. MAX over an empty table still returns one row holding NULL,
            // which is why the DBNull test comes before the cast.
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            DateTime UltimaData = App.GB.gpsLocalData;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                String query = "SELECT MAX(DA_TI) AS DA_TI FROM "+ tabella ;
                SqlCeCommand cmd = new SqlCeCommand( query , conn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "DA_TI");
                if (ds.Tables["DA_TI"].Rows.Count != 0 && !ds.Tables["DA_TI"].Rows[0]["DA_TI"].Equals(DBNull.Value) )
                {
                    // The cast needs DA_TI to come back as a DateTime. Any other type raises
                    // InvalidCastException, which the catch turns into a message, and the method
                    // returns the fallback date.
                    UltimaData = (DateTime)ds.Tables["DA_TI"].Rows[0]["DA_TI"];
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero della partenza.Impossibile proseguire.\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);

            }
            finally
            {
                conn.Close();
            }
            return UltimaData;

        }

        /// <summary>
        /// Metodo che restituisce la penultima data della tabella
        /// </summary>
        /// <param name="tabella">tabella</param>
        public static DateTime getPenultimaUltimaDaTi( String tabella, out string idTrip )
        {
            // Returns the second most recent DA_TI together with that row's ID_TRIP. With fewer
            // than two dated rows, or after an error, it returns App.GB.gpsLocalData and an empty
            // idTrip. idTrip is set first so the out parameter has a value on every path,
            // including when an exception is caught.
            idTrip = "";
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            DateTime UltimaData = App.GB.gpsLocalData;

            try
            {
                conn = new SqlCeConnection( App.GB.connstr );
                // Example: a later row for trip T2 and an earlier row for trip T1 come back in
                // that order, and the method returns the earlier DA_TI with idTrip "T1".
                String query = "SELECT TOP 2 DA_TI, ID_TRIP FROM " + tabella + " ORDER BY DA_TI DESC" ;

                SqlCeCommand cmd = new SqlCeCommand( query, conn );
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                da.Fill( ds, "DA_TI" );
                var dt = ds.Tables[ "DA_TI" ];
                if ( dt.Rows.Count > 0 && !dt.Rows[ 0 ][ "DA_TI" ].Equals( DBNull.Value ) )
                {
                    if ( dt.Rows.Count == 1 )
                    {
                        // ultima data = ultimo fuori, non ho altre da ripristinare
                        idTrip = "";
                    }
                    else
                    {
                        if ( !dt.Rows[ 1 ][ "DA_TI" ].Equals( DBNull.Value ) )
                        {
                            UltimaData = (DateTime)dt.Rows[ 1 ][ "DA_TI" ];
                            // A DBNull ID_TRIP turns into "" through ToString, and the
                            // null-conditional operators cover a null cell.
                            idTrip = dt.Rows[ 1 ][ "ID_TRIP" ]?.ToString() ?? "";
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                MessageBoxEx.Show( "Errore nel recupero della partenza.Impossibile proseguire.\n" + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center );
            }
            finally
            {
                // The connection is closed only if it was created and is not already closed, so a
                // failure in the constructor does not cause a second exception here.
                if ( conn != null && conn.State != ConnectionState.Closed )
                    conn.Close();
            }
            return UltimaData;
        }

        /// <summary>
        /// metodo che dato il PROGR_SN e la tabella restituisce la composizione di WT+NF
        /// </summary>
        /// <param name="progr_sn"></param>
        /// <param name="tabella"></param>
        public static String getEtichetta(String progr_sn, String nomeSpecie, String tabella)
        {
            // Starts from nomeSpecie and reads the first row matching PROGR_SN. It appends a
            // labelled part for each of NF, WT, NQ, NB, S6 and S8 whose text is neither empty nor
            // "0", and returns nomeSpecie alone when no row matches or an error occurs. Example:
            // nomeSpecie "A", NF 2, WT 5 and the rest empty give "A Numero di esemplari: 2 kg: 5".
            DataSet ds = new DataSet();
            SqlCeConnection conn = null;
            String descrizioneEtichetta = nomeSpecie;
            try
            {
                conn = new SqlCeConnection(App.GB.connstr);
                SqlCeCommand cmd = new SqlCeCommand("SELECT  WT, NF, WL, FL, NQ, NB, S6, S8  FROM " + tabella + "  WHERE (PROGR_SN = @PROGR_SN)", conn);
                cmd.Parameters.AddWithValue("PROGR_SN", progr_sn);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = cmd;
                da.Fill(ds, "NUMSPECIE");
                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    // Values are appended with plain ToString, so their format follows the current
                    // culture and the column type. A zero rendered as "0,000" or "0.000" is not
                    // equal to "0" and is still appended.
                    if (!ds.Tables[0].Rows[0]["NF"].ToString().Equals("") && !ds.Tables[0].Rows[0]["NF"].ToString().Equals("0")) descrizioneEtichetta += " Numero di esemplari: " + ds.Tables[0].Rows[0]["NF"].ToString();
                    if (!ds.Tables[0].Rows[0]["WT"].ToString().Equals("") && !ds.Tables[0].Rows[0]["WT"].ToString().Equals("0")) descrizioneEtichetta += " kg: " + ds.Tables[0].Rows[0]["WT"].ToString();

                    if (!ds.Tables[0].Rows[0]["NQ"].ToString().Equals("") && !ds.Tables[0].Rows[0]["NQ"].ToString().Equals("0")) descrizioneEtichetta += " Nelle reti (kg): " +  ds.Tables[0].Rows[0]["NQ"].ToString();
                    if (!ds.Tables[0].Rows[0]["NB"].ToString().Equals("") && !ds.Tables[0].Rows[0]["NB"].ToString().Equals("0")) descrizioneEtichetta += " Nelle reti: " +  ds.Tables[0].Rows[0]["NB"].ToString();
                    if (!ds.Tables[0].Rows[0]["S6"].ToString().Equals("") && !ds.Tables[0].Rows[0]["S6"].ToString().Equals("0")) descrizioneEtichetta += " Con peso 6.4-8 kg e lunghezza 70-75 cm: " +  ds.Tables[0].Rows[0]["S6"].ToString();
                    if (!ds.Tables[0].Rows[0]["S8"].ToString().Equals("") && !ds.Tables[0].Rows[0]["S8"].ToString().Equals("0")) descrizioneEtichetta += " Con peso 8-30 kg e lunghezza 75-115 cm: " +  ds.Tables[0].Rows[0]["S8"].ToString();


                }
                conn.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero getNumSpecie: " + ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }
            return descrizioneEtichetta;
        }

        /// <summary>
        /// Drops one trailing comma from the TextBox passed as sender: "12," becomes "12", while
        /// "12,," becomes "12,". If sender is not a TextBox, the cast throws InvalidCastException.
        /// </summary>
        public static void VerificaDecimaliVirgola( object sender )
        {
            TextBox txtPeso = (TextBox)sender;
            if ( txtPeso.Text.EndsWith( "," ) )
                txtPeso.Text = txtPeso.Text.Remove( txtPeso.Text.Length - 1 );
        }

        ///// <summary>
        ///// Converte un valore di tipo object in una stringa decimale.
        ///// </summary>
        ///// <param name="valore">Valore da convertire</param>
        ///// <returns>Restituisce il valore decimal convertito</returns>
        public static String ConverteDaObjectToStringaDecimal(object valore)
        {
            // null and DBNull return "", and so does a string that is empty or only whitespace.
            if (valore == null || valore == DBNull.Value)
            {
                return "";
            }
            string stringaValore = valore as string;

            if (stringaValore != null && string.IsNullOrWhiteSpace(stringaValore))
            {
                return "";
            }

            String tmp = valore.ToString();
            // Every '.' is turned into ',' because it-IT uses ',' as the decimal separator. A
            // value that already holds both, such as "1.234,5", becomes "1,234,5", fails to parse
            // and returns "".
            if (tmp.Contains("."))
            {
                tmp = tmp.Replace('.', ',');
            }
            decimal convertito;
            // Only FormatException is caught, so a number too large for decimal raises
            // OverflowException to the caller.
            try
            {
                convertito = Convert.ToDecimal(tmp, System.Globalization.CultureInfo.CreateSpecificCulture("it-IT"));
            }
            catch (FormatException)
            {
                return "";
            }

            // Whole values print with no decimals and others with at most three, with the rest
            // rounded off: 3.000 gives "3", 12.50 gives "12,5" and 1.23456 gives "1,235".
            bool isIntero = convertito == Math.Floor(convertito);

            string risultatoString;
            if (isIntero)
            {
                risultatoString = convertito.ToString("0", System.Globalization.CultureInfo.CreateSpecificCulture("it-IT"));
            }
            else
            {
                risultatoString = convertito.ToString("0.###", System.Globalization.CultureInfo.CreateSpecificCulture("it-IT"));
            }

            return risultatoString;
        }

        ///// <summary>
        ///// Converte un valore di tipo object in una stringa decimale.
        ///// </summary>
        ///// <param name="valore">Valore da convertire</param>
        ///// <returns>Restituisce il valore decimal convertito</returns>
        public static String ConverteDaObjectToStringaDecimalZero(object valore)
        {
            // Uses the same formatting as ConverteDaObjectToStringaDecimal, except that null,
            // DBNull and blank strings give "0". Text that fails to parse still gives "".
            if (valore == null || valore == DBNull.Value)
            {
                return "0";
            }

            string stringaValore = valore as string;

            if (stringaValore != null && string.IsNullOrWhiteSpace(stringaValore))
            {
                return "0";
            }

            String tmp = valore.ToString();
            if (tmp.Contains("."))
            {
                tmp = tmp.Replace('.', ',');
            }
            decimal convertito;
            try
            {
                convertito = Convert.ToDecimal(tmp, System.Globalization.CultureInfo.CreateSpecificCulture("it-IT"));
            }
            catch (FormatException)
            {
                return "";
            }

            bool isIntero = convertito == Math.Floor(convertito);

            string risultatoString;
            if (isIntero)
            {
                risultatoString = convertito.ToString("0", System.Globalization.CultureInfo.CreateSpecificCulture("it-IT"));
            }
            else
            {
                risultatoString = convertito.ToString("0.###", System.Globalization.CultureInfo.CreateSpecificCulture("it-IT"));
            }

            return risultatoString;
        }

        ///// <summary>
        ///// Converte un valore di tipo object in una stringa decimale.
        ///// </summary>
        ///// <param name="valore">Valore da convertire</param>
        ///// <returns>Restituisce il valore decimal convertito</returns>
        public static String ConverteDaObjectToStringaInteger(object valore)
        {
            // Parses the value the same way as ConverteDaObjectToStringaDecimal and keeps only its
            // whole part, returning "" for null, blank or unparsable input.
            if (valore == null || valore == DBNull.Value)
            {
                return "";
            }

            string stringaValore = valore as string;

            if (stringaValore != null && string.IsNullOrWhiteSpace(stringaValore))
            {
                return "";
            }

            String tmp = valore.ToString();
            if (tmp.Contains("."))
            {
                tmp = tmp.Replace('.', ',');
            }
            decimal convertito;
            try
            {
                convertito = Convert.ToDecimal(tmp, System.Globalization.CultureInfo.CreateSpecificCulture("it-IT"));
            }
            catch (FormatException)
            {
                return "";
            }

            // The cast truncates toward zero, so 7.9 gives "7" and -2.5 gives "-2". A value
            // outside the int range makes the cast throw OverflowException, which is not caught
            // here.
            int corrispondente = (int)convertito;
            string risultatoString = corrispondente.ToString();

            return risultatoString;
        }
        /// <summary>
        /// Unlike ConverteDaObjectToStringaInteger, Convert.ToInt32 rounds to the nearest integer,
        /// with halves going to the even number: 2.5 gives 2, 3.5 gives 4 and 7.9 gives 8. Null,
        /// DBNull, blank strings, unparsable text and values outside the int range all give 0.
        /// </summary>
        public static int ConverteToInteger(object valore)
        {
            if (valore == null || valore == DBNull.Value)
                return 0;

            string stringaValore = valore as string;

            if (stringaValore != null && string.IsNullOrWhiteSpace(stringaValore))
                return 0;

            String tmp = valore.ToString();
            if (tmp.Contains("."))
                tmp = tmp.Replace('.', ',');

            try
            {
                decimal convertitoZ = Convert.ToDecimal(tmp, System.Globalization.CultureInfo.CreateSpecificCulture("it-IT"));
                int convertito = Convert.ToInt32(convertitoZ);

                return convertito;

            }
            catch (FormatException)
            {
                return 0;
            }
            catch (OverflowException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Converte un valore da stringa a integer. Se null restituisce 0 
        /// </summary>
        /// <param name="valore">valore da convertire</param>
        public static int ConverteToInteger(string valore)
        {
            // Null or empty gives 0, and a whitespace-only string fails to parse and also gives 0.
            // Rounding and overflow work as in the object overload, so "3,5" and "3.5" both give
            // 4.
            if (string.IsNullOrEmpty(valore))
                return 0;

            valore = valore.Replace('.', ',');
            try
            {
                decimal convertitoZ = Convert.ToDecimal(valore, System.Globalization.CultureInfo.CreateSpecificCulture("it-IT"));
                int convertito = Convert.ToInt32(convertitoZ);

                return convertito;

            }
            catch (FormatException)
            {
                return 0;
            }
            catch (OverflowException)
            {
                return 0;
            }
        }
        ///// <summary>
        ///// Converte un valore object in decimal
        ///// </summary>
        ///// <param name="valore">oggetto da convertire in decimal</param>
        ///// <returns></returns>
        public static decimal ConverteToDecimal(object valore)
        {

            // Parses with the same '.'-to-',' rule and rounds the result to three decimals, away
            // from zero: "1.2345" gives 1.235 and "-1.2345" gives -1.235. Null, DBNull, blank or
            // unparsable input gives 0, while an OverflowException from a very large number is not
            // caught.
            if (valore == null || valore == DBNull.Value)
            {
                return 0;
            }

            string stringaValore = valore as string;

            if (stringaValore != null && string.IsNullOrWhiteSpace(stringaValore))
            {
                return 0;
            }

            String tmp = valore.ToString();
            if (tmp.Contains("."))
            {
                tmp = tmp.Replace('.', ',');
            }
            decimal convertito;
            try
            {
                convertito = Convert.ToDecimal(tmp, System.Globalization.CultureInfo.CreateSpecificCulture("it-IT"));
            }
            catch (FormatException)
            {
                return 0;
            }

            // Arrotondo a 3 decimali
            decimal convertitoArrotondato = Math.Round(convertito, 3, MidpointRounding.AwayFromZero);

            return convertitoArrotondato;
        }
        /// <summary>
        /// The compiler picks this overload over the object one whenever the argument is typed
        /// string, as with the WT_PRO text in the label builders. It has no try block, so empty
        /// input gives 0 but text that does not parse throws FormatException to the caller. The
        /// builders pass it text from ConverteDaObjectToStringaDecimal or from int.ToString, which
        /// is either empty or a valid it-IT number.
        /// </summary>
        public static decimal ConverteToDecimal(string valore)
        {
            if (string.IsNullOrEmpty(valore))
                return 0;

            string convertito = valore.Replace('.', ',');

            decimal conversione = Convert.ToDecimal( convertito, System.Globalization.CultureInfo.CreateSpecificCulture( "it-IT" ) );
            decimal convertitoArrotondato = Math.Round( conversione, 3, MidpointRounding.AwayFromZero );
            return convertitoArrotondato;
        }

        /// <summary>
        /// Returns text, not a number: the value is rounded to three decimals away from zero,
        /// printed with ToString, and any '.' becomes ','. Example: a diff of 6.5 gives "6,5". The
        /// decimal keeps its scale, so 2.500 stays "2,500".
        /// </summary>
        public static String ConverteToDecimal(decimal valore)
        {
            decimal convertito = Convert.ToDecimal(valore, System.Globalization.CultureInfo.CreateSpecificCulture("it-IT"));
            decimal convertitoArrotondato = Math.Round(convertito, 3, MidpointRounding.AwayFromZero);

            String convertitoArrotondatoString = convertitoArrotondato.ToString();
            convertitoArrotondatoString = convertitoArrotondatoString.Replace('.', ',');
            return convertitoArrotondatoString;

        }
        /// <summary>
        /// Con questa funzione si verifica che non vengano inseriti più decimali rispetto l'input.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="notificaErrore"></param>
        /// <returns></returns>
        public static bool VerificaDecimali( object sender, TextCompositionEventArgs e, bool notificaErrore = false )
        {
            // Returns true when the keystroke is to be rejected, the reverse of okDaInserire. With
            // an empty box, only the typed text is checked against PatternDecimaliTonnoRosso. The
            // first comma typed is accepted without the pattern. Otherwise the typed text is
            // appended to the end of the current text and the whole string is matched, whatever
            // the caret position or selection.
            Boolean okDaInserire = true;
            Regex DecimaliTonnoRosso;
            TextBox txtPeso = (TextBox)sender;

            // espressione regolare per accettare fino a 11 cifre intere e 3 cifre dopo la virgola
            DecimaliTonnoRosso = new Regex( PatternDecimaliTonnoRosso );

            if ( txtPeso.Text.Length == 0 )
                okDaInserire = DecimaliTonnoRosso.IsMatch( e.Text );
            else
            {
                if ( e.Text == "," && !txtPeso.Text.Contains( "," ) )
                {
                    okDaInserire = true;
                }
                else
                {
                    okDaInserire = DecimaliTonnoRosso.IsMatch( txtPeso.Text + e.Text );
                }
            }

            // With notificaErrore the border turns red on rejection and navy otherwise. Without it
            // the border is left unchanged.
            if ( notificaErrore )
            {
                if ( !okDaInserire )
                    txtPeso.BorderBrush = Brushes.Red;
                else
                    txtPeso.BorderBrush = Brushes.Navy;
            }
            return !okDaInserire;
        }

        /// <summary>
        /// Returns false when the text contains ';', '&lt;' or '&gt;', and true otherwise,
        /// including for an empty string. Null input throws NullReferenceException.
        /// </summary>
        public static bool caratteriValidi( string messaggio )
        {
            if ( messaggio.Contains( ';' ) || messaggio.Contains( '<' ) || messaggio.Contains( '>' ) )
                return false;
            return true;
        }

        /// <summary>
        /// Metodo restituisce la prima data di partenza del viaggio in corso.
        /// </summary>
        /// <param name="flagTonnoRosso"></param>
        /// <returns></returns>
        public static DateTime dataPrimaPescataDelViaggio(String flagTonnoRosso)
        {
            // Returns the earliest DA_TI in MV2J_FAR among rows with no COD_INVIO, limited when a
            // flag is given to rows whose FLAG_TONNOROSSO equals it. When no row qualifies, MIN
            // yields NULL and the method returns default(DateTime). The same value comes back
            // after an error, so callers can test for default(DateTime).
            DataSet ds = new DataSet();
            DateTime dt = default(DateTime);
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);
                conn.Open();
                string queryFinale = "";
                // The filter applies only when Utility_di_validazione.isEmpty reports the flag as
                // non-empty, and the parameter is added only in that case, so the unfiltered query
                // carries none.
                bool filtraTonnoRosso = !dataLayer.businessLayer.Utility_di_validazione.isEmpty(flagTonnoRosso);
                if (!filtraTonnoRosso)
                {
                    queryFinale = "SELECT MIN(DA_TI) AS DATA FROM MV2J_FAR WHERE (COD_INVIO IS NULL)";
                }
                else
                {
                    queryFinale = "SELECT MIN(DA_TI) AS DATA FROM MV2J_FAR WHERE (COD_INVIO IS NULL) and (FLAG_TONNOROSSO = @FLAG_TONNOROSSO )  ";
                }


                SqlCeCommand cmd = new SqlCeCommand(queryFinale, conn);
                if (filtraTonnoRosso)
                    cmd.Parameters.AddWithValue("FLAG_TONNOROSSO", flagTonnoRosso);
                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds, "DATA");
                DataTable dt1 = ds.Tables["DATA"];

                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {
                    if (dt1.Rows[0][0] != null && !dt1.Rows[0][0].Equals(DBNull.Value))
                    {
                        dt = (DateTime)dt1.Rows[0][0];
                    }
                }
            }
            catch (Exception Ex)
            {
                MessageBoxEx.Show(Ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Exclamation, TextAlignment.Center);
            }

            return dt;
        }

        /// <summary>
        /// Metodo che controlla l'esistenza della colonna COM. Viene usato per la versione 1.47 in cui è stata inserita la colonna COM 
        /// e quindi viene conrollata per gestirla se presente nelle query
        /// </summary>
        /// <returns></returns>
        public static bool esisteColonnaCOM()
        {
            // The result depends only on whether the query on PORTACOM in MV2JANAG runs. Any
            // exception, such as the column being absent, returns false without a message. Both
            // paths that finish the query return true, whether or not rows come back.
            DataSet ds = new DataSet();
            try
            {
                SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

                conn.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT PORTACOM FROM MV2JANAG ",conn);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds, "COLONNACOM");
                DataTable dt = ds.Tables["COLONNACOM"];

                if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
                {

                    return true;
                }
                
            }
            catch (Exception)
            {
               return false;
            }
            return true;
        }

        /// <summary>
        /// Metodo per l'aggiornamento del DB. Servirà nelle revisioni in cui si inserisce una specie. 
        /// dovrà essere modificato con verisone e testo di comando da eseguire
        /// </summary>
        public static void aggiornaSpecie()
        {
            // Reads sql\scriptUpdateDB\scriptAggiornaSpecie.txt from the folder of the running
            // executable and runs each non-empty line as one SQL command on a single connection,
            // so every statement must fit on one line. If the file is missing, ReadAllLines throws
            // before the connection opens.
            string executableLocation = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName); /* Gets the executable folder */
            executableLocation += "\\sql\\scriptUpdateDB\\scriptAggiornaSpecie.txt";
    
            //Read from a text file and set all of array to string, then parse to a list
            var parse = File.ReadAllLines(executableLocation);
            
             SqlCeConnection conn = new SqlCeConnection(App.GB.connstr);

             conn.Open();
             var query = conn.CreateCommand();


             // aggiorna query 
            foreach (var query_ in parse)
            {
                // Only lines that are exactly empty are skipped. A whitespace-only line is
                // executed and its error swallowed like any other, and a failing statement does
                // not stop the ones after it.
                if(!query_.Equals(""))
                {
                    try
                    {
                        query.CommandText = query_;
                        query.ExecuteNonQuery();
                    } catch ( Exception )
                    {

                    }
                }
    
            }

            // After the loop the script file is emptied, even if some statements failed, so later
            // calls read no lines and run nothing until the file is filled again.
            conn.Close();

             // per non aggiornarlo ogni volta e non entrarci più
                    File.WriteAllText( executableLocation, "" );

        }

    }
}
