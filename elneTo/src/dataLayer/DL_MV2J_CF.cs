/*
 * Reads, clears and fills the local MV2J_CF_ table of conversion factors keyed by state, species
 * and presentation. Each method opens its own connection from App.GB.connstr, runs one command and
 * then closes that connection. Errors are shown in a message box instead of being thrown. select
 * fetches its SQL through sqlString and returns a factor, or 0. insert stores one row with the
 * factor narrowed to single precision, and delete removes all rows.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using elneTo.core;

namespace elneTo.dataLayer
{
    class DL_MV2J_CF
    {
        /// <summary>
        /// Returns the first column of the first row the query yields, converted to decimal. An
        /// empty result and any exception both leave the starting value 0.
        /// </summary>
        public decimal select(String codSpecie, String codPres, String codCons) {

            DataSet dsConv = new DataSet();
            decimal conversione;
            conversione = 0;

            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);
                sqlString sqs = new sqlString();

                String sqlSelect = sqs.getSqlString(Resources.T_MV2J_CF.SELECT);

                SqlCeCommand com = new SqlCeCommand(sqlSelect, con);
                SqlCeDataAdapter adapt = new SqlCeDataAdapter();

                //  apre la connessione locale
                con.Open();

                //  usa i primi tre caratteri della presentazione, se presente
                String pr = codPres;
                // Only a non-empty code is cut down, so "ABCDE" becomes "ABC". A code of one or
                // two characters makes Substring throw, which lands in the catch, so the method
                // returns 0.
                if (!pr.Equals("")) {
                   pr = codPres.Substring(0, 3);
                }

                com.Parameters.AddWithValue("@SPECIE", codSpecie);
                com.Parameters.AddWithValue("@PR", pr);
                com.Parameters.AddWithValue("@PS", codCons);

                adapt.SelectCommand = com;
                adapt.Fill(dsConv, "MV2JCF");

                if (dsConv.Tables.Count != 0)
                {
                    if (dsConv.Tables[0].Rows.Count != 0)
                    {
                        // The value goes through its string form, and Convert.ToDecimal then
                        // parses it with the current culture's rules.
                        conversione = Convert.ToDecimal(dsConv.Tables["MV2JCF"].Rows[0][0].ToString());
                    }
                }

                con.Close();
            }
            catch (Exception ex)
            {
                // The exception is shown to the user and not rethrown, so execution reaches the
                // return with conversione unchanged.
                MessageBoxEx.Show(ex.Message, "Select MV2JCF", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.TextAlignment.Center, "", "", "");
            }
            return conversione;
        }
        /// <summary>
        /// Returns true only when the delete threw, and false when it completed.
        /// </summary>
        public bool delete() {

            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);

                String sqlDelete = "DELETE FROM MV2J_CF_";

                SqlCeCommand com = new SqlCeCommand(sqlDelete, con);
                SqlCeDataAdapter adapt = new SqlCeDataAdapter();

                //  apre la connessione locale
                con.Open();

                // The statement has no WHERE clause, so every row of MV2J_CF_ is removed.
                com.ExecuteNonQuery();


                con.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Delete MV2J_CF_", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.TextAlignment.Center, "", "", "");
                return true;
            }
            return false;
        }

        /// <summary>
        /// popolamento della tabella MV2J_CF_
        /// </summary>
        public void insert(String stato,
                           String specie,
                           String presentazione,
                           String fattore_conversione) {
            try
            {
                SqlCeConnection con = new SqlCeConnection(App.GB.connstr);
                sqlString sqs = new sqlString();

                //  apre la connessione locale
                con.Open();

                SqlCeCommand comInsert = new SqlCeCommand("INSERT INTO[MV2J_CF_] ([PS],[SPECIE],[PR],[CONVERSIONE])" +
                                                                  " VALUES (@PS, @SPECIE, @PR, @CONVERSIONE);", con);
                comInsert.Parameters.AddWithValue("@PS", stato);
                comInsert.Parameters.AddWithValue("@SPECIE", specie);
                comInsert.Parameters.AddWithValue("@PR", presentazione);
                fattore_conversione = fattore_conversione.Replace(".", ",");
                comInsert.Parameters.AddWithValue("@CONVERSIONE", (Single) Convert.ToDouble(fattore_conversione));

                comInsert.ExecuteNonQuery();

                con.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Inserisci MV2J_CF_", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.TextAlignment.Center, "", "", "");
            }
        }
    }
}
