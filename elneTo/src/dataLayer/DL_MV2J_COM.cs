/*
 * Reads, adds, removes and changes rows of the MV2J_COM table in a SQL Server Compact database,
 * each keyed by the CF value. Each method opens its own connection from App.GB.connstr, binds
 * named parameters and runs one command. Most of the SQL text comes from sqlString.getSqlString
 * for a T_MV2J_COM entry; restituisciMessaggioComandante carries its SELECT inline. Every method
 * catches its own exceptions and shows them in a message box, so callers never see an error and
 * get only the default or partly built result. insert, delete and update upper-case CF, while the
 * two reads pass it exactly as given.
 */
using elneTo.core;
using elneTo.Resources;
using System;
using System.Data;
using System.Data.SqlServerCe;

namespace elneTo.dataLayer
{
    internal class DL_MV2J_COM
    {
        /// <summary>
        /// Fills a DataSet with a table named "MV2J_COM" for the given CF. On failure the user is
        /// warned and the DataSet is returned as far as it was filled, so callers must check Tables
        /// and Rows before reading.
        /// </summary>
        public DataSet select(string cf)
        {
            DataSet result = new DataSet();

            try
            {

                // The using block disposes the connection on every exit, including when Fill
                // throws.
                using (SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr))
                {
                    myConnection.Open();

                    sqlString sString = new sqlString();
                    String SQLstring = sString.getSqlString(T_MV2J_COM.SELECT);
                    SqlCeCommand myCommand = new SqlCeCommand(SQLstring, myConnection);

                    myCommand.Parameters.AddWithValue("@CF", cf);

                    SqlCeDataAdapter adap = new SqlCeDataAdapter();
                    adap.SelectCommand = myCommand;
                    adap.Fill(result, "MV2J_COM");


                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero del comandante." +
                    "Impossibile proseguire." +  ex.Message, "Errore", 
                    System.Windows.MessageBoxButton.OK
                    , System.Windows.MessageBoxImage.Exclamation, 
                    System.Windows.TextAlignment.Center);
            }
           

            return result;
        }

        /// <summary>
        /// Both dates are parsed by Convert.ToDateTime with the current culture. A string that
        /// cannot be parsed throws before the connection is opened, so nothing is inserted and only
        /// the message box appears.
        /// </summary>
        public void insert(string cf, string data_inizio, string data_fine, string nome, string cognome,string indirizzo, string stato, string comune,string cap, string numero )
        {
            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);

                sqlString sString = new sqlString();
                String SQLstring = sString.getSqlString(T_MV2J_COM.INSERT);
                SqlCeCommand myCommand = new SqlCeCommand(SQLstring, myConnection);

                myCommand.Parameters.AddWithValue("@CF", cf.ToUpper());
                myCommand.Parameters.AddWithValue("@DA_INIZIO",Convert.ToDateTime( data_inizio));
                
                // The literal text "NULL" marks a missing end date. DBNull is bound with an
                // explicit DateTime type because AddWithValue cannot infer a column type from
                // DBNull. A null data_fine throws here and ends in the catch block.
                if (data_fine.Equals( "NULL"))
                    myCommand.Parameters.Add("@DA_FINE", System.Data.SqlDbType.DateTime).Value = System.DBNull.Value;
                else
                    myCommand.Parameters.AddWithValue("@DA_FINE", Convert.ToDateTime(data_fine));

                myCommand.Parameters.AddWithValue("@NOME", nome);
                myCommand.Parameters.AddWithValue("@COGNOME", cognome);
                myCommand.Parameters.AddWithValue("@INDIRIZZO", indirizzo);
                // The same "NULL" convention applies to stato, this time typed as NVarChar. Every
                // other text field is bound as given.
                if (stato.Equals("NULL"))
                    myCommand.Parameters.Add("@STATO", System.Data.SqlDbType.NVarChar).Value = System.DBNull.Value;
                else
                    myCommand.Parameters.AddWithValue("@STATO", stato);
                myCommand.Parameters.AddWithValue("@COMUNE", comune);
                myCommand.Parameters.AddWithValue("@CAP", cap);
                myCommand.Parameters.AddWithValue("@NUM", numero);


                // The connection is opened only after every parameter is bound, so conversion
                // errors never open it.
                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", 
                    System.Windows.MessageBoxButton.OK
                    , System.Windows.MessageBoxImage.Exclamation, 
                    System.Windows.TextAlignment.Center);
            }
        }

        /// <summary>
        /// Removes the rows that the DELETE text matches for the upper-cased CF.
        /// </summary>
        public void delete(string cf)
        {
            try
            {
                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);

                sqlString sString = new sqlString();
                String SQLstring = sString.getSqlString(T_MV2J_COM.DELETE);
                SqlCeCommand myCommand = new SqlCeCommand(SQLstring, myConnection);

                myCommand.Parameters.AddWithValue("@CF", cf.ToUpper());
                
                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", 
                    System.Windows.MessageBoxButton.OK
                    , System.Windows.MessageBoxImage.Exclamation, 
                    System.Windows.TextAlignment.Center);
            }
        }

        /// <summary>
        /// Returns the fields of the first matching row as
        /// "NOME;COGNOME;INDIRIZZO;COMUNE;CAP;STATO;NUM;", with each value followed by a semicolon.
        /// A null column gives an empty field, so a missing STATO reads "a;b;c;d;e;;f;". If no row
        /// matches, the result is "".
        /// </summary>
        public string restituisciMessaggioComandante(string cf)
        {

            string result = "";

            try
            {

                DataSet ds_STO = new DataSet();

                using (SqlCeConnection myConnection4 = new SqlCeConnection(App.GB.connstr))
                {

                    myConnection4.Open();


                    SqlCeCommand myCommand4 = new SqlCeCommand(
                      "SELECT NOME, COGNOME, INDIRIZZO, COMUNE,CAP,STATO, NUM "
                      + "FROM MV2J_COM WHERE CF=@CF", myConnection4);
                    // A null cf is bound as DBNull. CF = NULL matches no row in SQL, so the method
                    // then returns "".
                    myCommand4.Parameters.AddWithValue("@CF", (object)cf ?? DBNull.Value);



                    SqlCeDataAdapter dap4 = new SqlCeDataAdapter();
                    dap4.SelectCommand = myCommand4;
                    // The table is named "STATO", but it is read back by index as Tables[0].
                    dap4.Fill(ds_STO, "STATO");



                    // Both checks keep Rows[0] from throwing when nothing matched. If several rows
                    // share the CF, only the first one is used.
                    if (ds_STO.Tables.Count != 0)
                    {
                        if (ds_STO.Tables[0].Rows.Count != 0)
                        {

                            result += ds_STO.Tables[0].Rows[0]["NOME"].ToString() + ";";
                            result += ds_STO.Tables[0].Rows[0]["COGNOME"].ToString() + ";";
                            result += ds_STO.Tables[0].Rows[0]["INDIRIZZO"].ToString() + ";";
                            result += ds_STO.Tables[0].Rows[0]["COMUNE"].ToString() + ";";
                            result += ds_STO.Tables[0].Rows[0]["CAP"].ToString() + ";";
                            result += ds_STO.Tables[0].Rows[0]["STATO"].ToString() + ";";
                            result += ds_STO.Tables[0].Rows[0]["NUM"].ToString() + ";";

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Errore nel recupero dello stato del comandante." +
                    "Impossibile proseguire\n" + ex.Message, "Errore", 
                    System.Windows.MessageBoxButton.OK
                    , System.Windows.MessageBoxImage.Exclamation, 
                    System.Windows.TextAlignment.Center);

                // Returns the text appended before the failure, which is empty when the query
                // itself failed.
                return result;

            }


            return result;
        }

        /// <summary>
        /// result is never assigned after it is set to 0, so the method returns 0 whether the
        /// update succeeds or fails.
        /// </summary>
        public int update(string cf, string data_inizio, string data_fine)
        {
            int result = 0;

            try
            {

                SqlCeConnection myConnection = new SqlCeConnection(App.GB.connstr);

                sqlString sString = new sqlString();
                String SQLstring = sString.getSqlString(T_MV2J_COM.UPDATE);
                SqlCeCommand myCommand = new SqlCeCommand(SQLstring, myConnection);

                myCommand.Parameters.AddWithValue("@CF", cf.ToUpper());
                myCommand.Parameters.AddWithValue("@DA_INIZIO", Convert.ToDateTime(data_inizio));
                // Here there is no "NULL" convention: passing "NULL" as data_fine makes
                // Convert.ToDateTime throw, and the update is skipped.
                myCommand.Parameters.AddWithValue("@DA_FINE", Convert.ToDateTime(data_fine));

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", 
                    System.Windows.MessageBoxButton.OK
                    , System.Windows.MessageBoxImage.Exclamation, 
                    System.Windows.TextAlignment.Center);
            }

            return result;
        }
    }
}
