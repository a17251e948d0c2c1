/*
 * Static helpers for three jobs: port lookups, code-to-description maps, and species availability
 * queries against a SQL Server Compact database. Port lookups ask the DL_MV2JPITA wrapper first
 * and fall back to DL_MV2JPTUT. GetPorto writes the matching side into App.GB.portoItalianoEstero,
 * and listaPorti later reads that value to choose its table. The four species methods share a
 * pattern: find the latest departure progressive through DL_MV2J_DEP, read that departure's date,
 * then run one UNION ALL query that adds incoming and subtracts outgoing species quantities,
 * keeping only positive totals. Most of them use the departure date as the lower time bound. Query
 * errors are shown in a MessageBoxEx instead of being thrown, so callers receive an empty or
 * partly filled DataSet.
 */
namespace elneTo.businessLayer
{
  using System;
  using System.Data;
  using System.Data.SqlServerCe;
  using System.Windows;
  using elneTo.dataLayer;
  using elneTo.dataLayer.businessLayer;

  internal partial class Utility
    {
    /// <summary>
    /// Accepts 1 to 11 digits, optionally followed by a comma and up to three decimal digits. For
    /// example "12345,678" and "12," match, while "12,3456" (four decimals) and "12.5" (dot
    /// separator) do not.
    /// </summary>
    private const string PatternDecimaliTonnoRosso = @"^[0-9]{1,11}(?:\,([0-9]{1,3})?)?$";

      /// <summary>
      /// Win32 shell call that returns a string associated with a file type. pcchOut carries the
      /// StringBuilder capacity in and the needed or written length out, so the buffer must be
      /// sized before the call.
      /// </summary>
      [System.Runtime.InteropServices.DllImport("Shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
      static extern uint AssocQueryString(AssocF flags, uint str, string pszAssoc, string pszExtra, [System.Runtime.InteropServices.Out] System.Text.StringBuilder pszOut, ref uint pcchOut);

      /// <summary>
      /// Returns true when the name resolves to a code in either port table. Unlike
      /// CercaPortoSelezionato, the name is passed on without doubling single quotes.
      /// </summary>
      public static bool CercaPorto(string nomePorto)
    {
        // controllo per il porto italiano (tabella MV2JPITA )
        var dlMV2Jpita = new DL_MV2JPITA();
        var codicePorto = dlMV2Jpita.getCodicePorto(nomePorto);
        // An empty code means "not found" in the first table, which is the only case that triggers
        // the second lookup. A hit in DL_MV2JPITA never reaches DL_MV2JPTUT.
        if (codicePorto.Equals(""))
        {
          // in caso non abbia trovato il porto in MV2JPITA provo a cercarlo anche in MV2JPTUT
          var dlMV2Jptut = new DL_MV2JPTUT();
          codicePorto = dlMV2Jptut.getCodicePorto(nomePorto);
        }

        // se il codice è valorizzato e quindi il porto esiste in una delle tabelle
        return (!codicePorto.Equals(""));
    }

    /// <summary>
    /// Returns the DataSet produced by selectPorti of whichever table App.GB.portoItalianoEstero
    /// points at. The choice therefore follows the last value stored in that global, for example by
    /// GetPorto.
    /// </summary>
    public static DataSet listaPorti(string porto)
    {
      var dsListaPorti = new DataSet();
      // Doubling single quotes keeps names containing an apostrophe usable inside a quoted SQL
      // literal. For example "d'X" becomes "d''X".
      porto = porto.Replace("'", "''");
      // Only the exact string "Porto italiano" selects DL_MV2JPITA. Any other value, including
      // null or "Porto estero", falls through to DL_MV2JPTUT.
      if ("Porto italiano".Equals(App.GB.portoItalianoEstero))
      {
        var dlMV2Jpita = new DL_MV2JPITA();
        dsListaPorti = dlMV2Jpita.selectPorti(porto);
      }
      else
      {
        var dlMV2Jptut = new DL_MV2JPTUT();
        dsListaPorti = dlMV2Jptut.selectPorti(porto);
      }

      return dsListaPorti;
    }

    /// <summary>
    /// Unlike CercaPorto, the caller picks the table through tipoPorto, so no fallback happens. A
    /// name that exists only in the other table returns false.
    /// </summary>
    public static bool CercaPortoSelezionato(string nomePorto, string tipoPorto)
    {
        string codicePorto;
        // Quotes are doubled here before the lookup, so a name with an apostrophe is matched as a
        // literal.
        nomePorto = nomePorto.Replace("'", "''");
        // controllo per il porto italiano (tabella MV2JPITA )
        if (tipoPorto.Equals("Porto italiano"))
        {
          var dlMV2Jpita = new DL_MV2JPITA();
          codicePorto = dlMV2Jpita.getCodicePorto(nomePorto);
        }
        else
        {
          var dlMV2Jptut = new DL_MV2JPTUT();
          codicePorto = dlMV2Jptut.getCodicePorto(nomePorto);
        }
        // se il codice è valorizzato e quindi il porto esiste in una delle tabelle
        return (!codicePorto.Equals(""));
    }

    /// <summary>
    /// Resolves a port code to its name, trying DL_MV2JPITA before DL_MV2JPTUT. As a side effect it
    /// sets App.GB.portoItalianoEstero, which listaPorti reads later.
    /// </summary>
    public static string GetPorto(string codicePorto)
    {
        string nomePorto;

        var dlMV2Jpita = new DL_MV2JPITA();
        nomePorto =dlMV2Jpita.getNomePorto(codicePorto);
        // controllo per il porto italiano (tabella MV2JPITA )
        if (nomePorto.Equals(""))
        {
          // in caso non abbia trovato il porto in MV2JPITA provo a cercarlo anche in MV2JPTUT
          var dlMV2Jptut = new DL_MV2JPTUT();
          nomePorto = dlMV2Jptut.getNomePorto(codicePorto);
          // The flag becomes "Porto estero" as soon as the first table misses, even when the
          // second lookup also returns an empty name.
          App.GB.portoItalianoEstero = "Porto estero";
        }
        else
        {
          App.GB.portoItalianoEstero = "Porto italiano";
        }
        return nomePorto;
    }



    /// <summary>
    /// Loads the rows of either the departure table (MV2J_DEP) or the MV2J_RTP table, takes the PO
    /// code from the last row, and returns its port name via GetPorto. That call also updates
    /// App.GB.portoItalianoEstero. The method returns an empty string when no row is found.
    /// </summary>
    public static string GetUltimoPorto(string tabella)
    {
        DataSet dsPartenza = null;
        // The case labels "MV2J_DEP" and "MV2J_RTP" are the two table names that load data.
        switch (tabella)
        {
          case "MV2J_DEP":
            {
              var dLMV2JDep = new DL_MV2J_DEP();
              dsPartenza = dLMV2JDep.select();
              break;
            }
          case "MV2J_RTP":
            {
              var dl_mV2J_RTP = new DL_MV2J_RTP();
              dsPartenza = dl_mV2J_RTP.select();
              // When MV2J_RTP's plain select has a table but no rows, selectProgrMax is tried as a
              // second source before concluding there is no port.
              if (dsPartenza.Tables.Count != 0 && dsPartenza.Tables[0].Rows.Count == 0)
              {
                dsPartenza = dl_mV2J_RTP.selectProgrMax();
              }

              break;
            }
        }
        string resNomePorto;
        // Both a DataSet with no tables and a first table with no rows lead to the empty result,
        // and App.GB.codicePorto is then left unchanged.
        if (dsPartenza.Tables.Count != 0 && dsPartenza.Tables[0].Rows.Count != 0)
        {
          var dtPartenza = dsPartenza.Tables[0];
          // The last row is used as the most recent one, which relies on the select returning rows
          // in chronological or progressive order. The code is stored globally before being
          // resolved, so other code can read it afterwards.
          App.GB.codicePorto = dtPartenza.Rows[dtPartenza.Rows.Count - 1]["PO"].ToString();
          resNomePorto = GetPorto(App.GB.codicePorto);
        }
        else
        {
          resNomePorto = "";
        }

        return resNomePorto;
    }

    /// <summary>
    /// Returns true only when DL_MV2J_PNO finds at least one row for the trip. Any exception,
    /// including a DataSet without tables, is swallowed and yields false.
    /// </summary>
    public static bool CheckNotificaPreventivaRientro(string id_trip)
    {
        try
        {
          var ds = new DataSet();

          ds = new DL_MV2J_PNO().getNotificaPreventiva(id_trip);

          // Only the first table is inspected. Extra tables in the DataSet do not affect the
          // answer.
          if (ds.Tables[0].Rows.Count > 0)
          {
            return true;
          }
        }
        catch (Exception)
        {
        }
        // Reached both when the table is empty and when the lookup threw.
        return false;
    }

    /// <summary>
    /// Maps the four codes LAN, TRA, ACS and OTH to Italian labels. Codes are case sensitive, and
    /// any other code, or null, returns an empty string.
    /// </summary>
    public static string GetMotivoRientroScalo(string codice)
    {
        var motivo = "";
        switch (codice)
        {
          case "LAN":
            motivo = "Sbarco";
            break;
          case "TRA":
            motivo = "Trasbordo";
            break;
          case "ACS":
            motivo = "Accesso servizi";
            break;
          case "OTH":
            motivo = "Altro";
            break;
        }
        return motivo;
    }

    /// <summary>
    /// Maps KNE, CGE, BRG and HUL to Italian labels. Unrecognised codes return an empty string
    /// rather than the code itself.
    /// </summary>
    public static string GetDescTrasferimento(string codice)
    {
        var desc = "";
        switch (codice)
        {
          case "KNE":
            desc = "Rete";
            break;
          case "CGE":
            desc = "Gabbia";
            break;
          case "BRG":
            desc = "Chiatta";
            break;
          case "HUL":
            desc = "Scafo";
            break;
        }
        return desc;
    }

    /// <summary>
    /// Maps the two-digit string codes "01", "05", "10" and "15". "1" or "5" without the leading
    /// zero does not match and returns an empty string.
    /// </summary>
    public static string GetMotivoPerdita(string codice)
    {
        var desc = "";
        switch (codice)
        {
          case "01":
            desc = "Smarrito-Cercato";
            break;
          case "05":
            desc = "Incagliato-Tentato recupero";
            break;
          case "10":
            desc = "Incidente in mare-Impossibile recupero";
            break;
          case "15":
            desc = "Altro";
            break;
        }
        return desc;
    }

    /// <summary>
    /// Reads every row of the named table into a DataSet under the table name "LISTA". On failure
    /// the error text is shown in a warning box and the DataSet is returned without that table, so
    /// callers should check Tables.Count.
    /// </summary>
    public static DataSet getElementFromDb(string table)
    {
        DataSet ds = new DataSet();
        try
        {
          var cn = new SqlCeConnection(App.GB.connstr);
          cn.Open();

          // The table name is joined into the SQL text as given, so it must be a literal table
          // name known to the schema. No parameter binding applies to it.
          var cmdSelect = new SqlCeCommand("SELECT * FROM " + table, cn);
          var da = new SqlCeDataAdapter();
          da.SelectCommand = cmdSelect;
          da.Fill(ds, "LISTA");
          cn.Close();
        }
        catch (Exception ex)
        {
          // The message box replaces the exception. Execution continues and the possibly empty
          // DataSet is returned.
          MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
        }
        return ds;
    }

    /// <summary>
    /// Computes per species and GE the net WT balance from the latest departure onwards and returns
    /// it in table "SPECIEDISPONIBILI". If no departure progressive is found, no query runs and the
    /// DataSet has no tables.
    /// </summary>
    private static DataSet specieDisponibiliPri(string data, string tonnoRosso)
    {
        var ds = new DataSet();
        var maxProgr = "";
        var data1 = "";
        SqlCeConnection cn = null;
        try
        {
          var dlMV2Jdep = new DL_MV2J_DEP();
          // A progressive not yet sent is preferred. The sent one is only a fallback when the
          // first lookup yields nothing.
          maxProgr = dlMV2Jdep.selectMaxProgrNotInvi(tonnoRosso);
          cn = new SqlCeConnection(App.GB.connstr);

          // isEmpty covers whatever the validation helper treats as blank, while the later check
          // tests only for the exact empty string.
          if (Utility_di_validazione.isEmpty(maxProgr))
          {
            maxProgr = dlMV2Jdep.selectMaxProgrInvi(tonnoRosso);
          }
          // Without a progressive, the DEP branch of the query would have no value to compare
          // with, so the whole query is skipped.
          if (!maxProgr.Equals(""))
          {
            var dtMaxProgr = new DataTable();
            // The table is picked by the name in App.GB.tabellaPartenza. Its last row's first
            // column is taken as the departure date and formatted for the query's CONVERT calls.
            dtMaxProgr = dlMV2Jdep.selectConditionProgr(maxProgr, tonnoRosso).Tables[App.GB.tabellaPartenza];
            if (dtMaxProgr.Rows.Count != 0)
            {
              // If the progressive has no row, data1 stays empty and the date comparisons are made
              // against that empty value.
              var dr = dtMaxProgr.Rows[dtMaxProgr.Rows.Count - 1].ItemArray;
              data1 = getDataFormattata(dr[0].ToString());
            }
            // Each branch tags its rows with a DENOM label. DEP, FAR, TRA_P and TRAS_P contribute
            // positive WT; TRA_N, TRAS_N, DIS and LAN are negated. The middle level sums per
            // label, the outer level sums across labels, and only totals above zero survive. For
            // example DEP 100 + FAR 50 + LAN -30 gives 120 and is kept, while DEP 20 + DIS -20
            // gives 0 and is dropped. Transfers and relocations count only when App.GB.ir matches
            // IRT/REC (incoming) or RF/DON (outgoing).
            var cmdSelect = new SqlCeCommand("SELECT DEF.SN AS SN, DEF.NAME AS NAME , DEF.TOT  AS TOTALE,DEF.GE AS GE FROM " +
                                             "( SELECT A.SN, A.NAME, SUM(A.TOTALE) AS TOT,A.GE " +
                                             "FROM ( SELECT TOT.SN, SUM(TOT.WT ) as TOTALE, TOT.DENOM, MV2JSPEC.NAME, TOT.GE " +
                                             "FROM ( SELECT SN, WT, 'DEP' AS DENOM,GE" +
                                             "     FROM MV2JDSPE " +
                                             "     WHERE (PROGR = " + maxProgr + ") " +
                                             "     UNION ALL SELECT SN, SUM(WT) AS WT, 'FAR' AS DENOM,GE" +
                                             "           FROM MV2JFSPE" +
                                             "           WHERE (PROGR IN (SELECT PROGR " +
                                             "                           FROM MV2J_FAR" +
                                             "                           WHERE (DA_TI >= CONVERT(DATETIME, @data1" +
                                             ", 103)) )) " +
                                             "           GROUP BY SN,GE    " +
                                             "     UNION ALL SELECT SN, WT, 'TRA_P' AS DENOM,GE" +
                                             "           FROM MV2JTSPE " +
                                             "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA " +
                                             "                            WHERE (DA_TI >= CONVERT(DATETIME, @data1" +
                                             ", 103)) AND IRT = @ir)) " +
                                             "     UNION ALL SELECT SN, - SUM(WT) AS WT, 'TRA_N' AS DENOM,GE" +
                                             "           FROM MV2JTSPE" +
                                             "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA" +
                                             "                            WHERE (DA_TI >= CONVERT(DATETIME, @data1, 103)) AND (RF = @ir))) " +
                                             "           GROUP BY SN,GE" +
                                             "     UNION ALL SELECT SN, WT, 'TRAS_P' AS DENOM,GE" +
                                             "           FROM MV2JRSPE" +
                                             "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC" +
                                             "                            WHERE (DA_TI >= CONVERT(DATETIME, @data1, 103)) AND REC = @ir)) " +
                                             "     UNION ALL SELECT SN, - WT AS WT, 'TRAS_N' AS DENOM,GE" +
                                             "           FROM MV2JRSPE" +
                                             "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC" +
                                             "                            WHERE (DA_TI >= CONVERT(DATETIME, @data1, 103)) AND (DON = @ir))) " +
                                             "     UNION ALL SELECT SN, - WT AS WT, 'DIS' AS DENOM,GE" +
                                             "           FROM MV2JSSPE " +
                                             "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_DIS" +
                                             "                            WHERE (DA_TI >= CONVERT(DATETIME, @data1, 103)))) " +
                                             "UNION ALL SELECT SN, - SUM(WT) AS WT, 'LAN' AS DENOM ,GE" +
                                             "           FROM MV2JLSPE" +
                                             "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_LAN" +
                                             "                            WHERE (DA_TI >= CONVERT(DATETIME, @data1" +
                                             ", 103)))) " +
                                             "           GROUP BY SN,GE" +
                                             "      ) AS TOT, MV2JSPEC WHERE TOT.SN=MV2JSPEC.CODE " +
                                             "      GROUP BY TOT.SN, TOT.DENOM, MV2JSPEC.NAME,TOT.GE" +
                                             ")  AS A GROUP BY A.SN, A.NAME,A.GE" +
                                             ") AS DEF WHERE DEF.TOT > 0 ", cn);
            // @data1 is used in every dated branch. CONVERT style 103 reads it as day/month/year,
            // so getDataFormattata must produce that layout.
            cmdSelect.Parameters.AddWithValue("@data1", data1);
            cmdSelect.Parameters.AddWithValue("@ir", App.GB.ir);

            var da = new SqlCeDataAdapter();
            // The connection is opened only here, just before Fill, so the early paths above never
            // open it. The finally block closes it either way.
            cn.Open();
            da.SelectCommand = cmdSelect;

            da.Fill(ds, "SPECIEDISPONIBILI");
          }

        }
        catch (Exception ex)
        {
          MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
        }
      finally
        {
          // cn is null only if an exception was thrown before it was assigned.
          if (cn != null) cn.Close();
        }

      return ds;
    }
    /// <summary>
    /// Same balance as specieDisponibiliPri, with an extra FLAG_SOTTOTAGLIA column that splits
    /// every species/GE total. Only DEP, FAR and LAN carry the stored flag; the transfer,
    /// relocation and discard branches are forced to 0.
    /// </summary>
    private static DataSet specieDisponibiliPriSottoTaglia(string tonnoRosso)
    {
      var ds = new DataSet();
      var maxProgr = "";
      var data1 = "";
      SqlCeConnection cn = null;
      try
      {
        var dlMV2Jdep = new DL_MV2J_DEP();
        maxProgr = dlMV2Jdep.selectMaxProgrNotInvi(tonnoRosso);
        cn = new SqlCeConnection(App.GB.connstr);

        if (Utility_di_validazione.isEmpty(maxProgr))
        {
          maxProgr = dlMV2Jdep.selectMaxProgrInvi(tonnoRosso);
        }
        if (!maxProgr.Equals(""))
        {
          var dtMaxProgr = new DataTable();
          dtMaxProgr = dlMV2Jdep.selectConditionProgr(maxProgr, tonnoRosso).Tables[App.GB.tabellaPartenza];
          if (dtMaxProgr.Rows.Count != 0)
          {
            var dr = dtMaxProgr.Rows[dtMaxProgr.Rows.Count - 1].ItemArray;
            data1 = getDataFormattata(dr[0].ToString());
          }
          // Because the flag is part of every GROUP BY, amounts with different flags are never
          // netted against each other. For example DEP WT 40 with flag 1 and TRA_N WT -10 with
          // flag 0 give two rows, (flag 1, 40) kept and (flag 0, -10) dropped, instead of one net
          // 30.
          var cmdSelect = new SqlCeCommand("SELECT DEF.SN AS SN, DEF.NAME AS NAME , DEF.TOT  AS TOTALE,DEF.GE AS GE, DEF.FLAG_SOTTOTAGLIA AS FLAG_SOTTOTAGLIA FROM " +
                                           "( SELECT A.SN, A.NAME, SUM(A.TOTALE) AS TOT,A.GE, A.FLAG_SOTTOTAGLIA " +
                                           "FROM ( SELECT TOT.SN, SUM(TOT.WT ) as TOTALE, TOT.DENOM, MV2JSPEC.NAME, TOT.GE, TOT.FLAG_SOTTOTAGLIA " +
                                           "FROM ( SELECT SN, WT, 'DEP' AS DENOM,GE,FLAG_SOTTOTAGLIA " +
                                           "     FROM MV2JDSPE " +
                                           "     WHERE (PROGR = " + maxProgr + ") " +
                                           "     UNION ALL SELECT SN, SUM(WT) AS WT, 'FAR' AS DENOM,GE, FLAG_SOTTOTAGLIA" +
                                           "           FROM MV2JFSPE" +
                                           "           WHERE (PROGR IN (SELECT PROGR " +
                                           "                           FROM MV2J_FAR" +
                                           "                           WHERE (DA_TI >= CONVERT(DATETIME, @data1" +
                                           ", 103)) )) " +
                                           "           GROUP BY SN,GE, FLAG_SOTTOTAGLIA    " +
                                           "     UNION ALL SELECT SN, WT, 'TRA_P' AS DENOM ,GE,0 AS FLAG_SOTTOTAGLIA" +
                                           "           FROM MV2JTSPE " +
                                           "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA " +
                                           "                            WHERE (DA_TI >= CONVERT(DATETIME, @data1" +
                                           ", 103)) AND IRT = @ir)) " +
                                           "     UNION ALL SELECT SN, - SUM(WT) AS WT, 'TRA_N' AS DENOM ,GE, 0 AS FLAG_SOTTOTAGLIA" +
                                           "           FROM MV2JTSPE" +
                                           "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA" +
                                           "                            WHERE (DA_TI >= CONVERT(DATETIME, @data1, 103)) AND (RF = @ir))) " +
                                           "           GROUP BY SN,GE" +
                                           "     UNION ALL SELECT SN, WT, 'TRAS_P' AS DENOM,GE, 0 AS FLAG_SOTTOTAGLIA" +
                                           "           FROM MV2JRSPE" +
                                           "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC" +
                                           "                            WHERE (DA_TI >= CONVERT(DATETIME, @data1, 103)) AND REC = @ir)) " +
                                           "     UNION ALL SELECT SN, - WT AS WT, 'TRAS_N' AS DENOM,GE, 0 AS FLAG_SOTTOTAGLIA" +
                                           "           FROM MV2JRSPE" +
                                           "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC" +
                                           "                            WHERE (DA_TI >= CONVERT(DATETIME, @data1, 103)) AND (DON = @ir))) " +
                                           "     UNION ALL SELECT SN, - WT AS WT, 'DIS' AS DENOM,GE, 0 AS FLAG_SOTTOTAGLIA" +
                                           "           FROM MV2JSSPE " +
                                           "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_DIS" +
                                           "                            WHERE (DA_TI >= CONVERT(DATETIME, @data1, 103)))) " +
                                           "UNION ALL SELECT SN, - SUM(WT) AS WT, 'LAN' AS DENOM ,GE, FLAG_SOTTOTAGLIA" +
                                           "           FROM MV2JLSPE" +
                                           "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_LAN" +
                                           "                            WHERE (DA_TI >= CONVERT(DATETIME, @data1" +
                                           ", 103)))) " +
                                           "           GROUP BY SN,GE,FLAG_SOTTOTAGLIA" +
                                           "      ) AS TOT, MV2JSPEC WHERE TOT.SN=MV2JSPEC.CODE " +
                                           "      GROUP BY TOT.SN, TOT.DENOM, MV2JSPEC.NAME,TOT.GE, TOT.FLAG_SOTTOTAGLIA" +
                                           ")  AS A GROUP BY A.SN, A.NAME,A.GE, A.FLAG_SOTTOTAGLIA" +
                                           ") AS DEF WHERE DEF.TOT > 0 ", cn);
          // Both parameters are bound by name, so the repeated @data1 occurrences in the query all
          // receive the same departure date.
          cmdSelect.Parameters.AddWithValue("@data1", data1);
          cmdSelect.Parameters.AddWithValue("@ir", App.GB.ir);

          var da = new SqlCeDataAdapter();
          cn.Open();
          da.SelectCommand = cmdSelect;

          da.Fill(ds, "SPECIEDISPONIBILI");
        }

      }
      catch (Exception ex)
      {
        MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
      }
      finally
      {
        if (cn != null) cn.Close();
      }

      return ds;
    }

    /// <summary>
    /// Overload restricted to a date window. Every dated branch requires DA_TI between data1 and
    /// data2 inclusive, and the result has no GE column, so totals are summed per species only.
    /// </summary>
    private static DataSet specieDisponibiliPri(string data1, string data2, string tonnoRosso)
    {
      var ds = new DataSet();
      var maxProgr = "";
      var data1Max = "";
      SqlCeConnection cn = null;
      try
      {
        var dlMV2Jdep = new DL_MV2J_DEP();
        maxProgr = dlMV2Jdep.selectMaxProgrNotInvi(tonnoRosso);
        cn = new SqlCeConnection(App.GB.connstr);

        if (Utility_di_validazione.isEmpty(maxProgr))
        {
          maxProgr = dlMV2Jdep.selectMaxProgrInvi(tonnoRosso);
        }
        // The departure progressive still gates the query and fixes the DEP rows, even though the
        // time window comes from the parameters.
        if (!maxProgr.Equals(""))
        {
          var dtMaxProgr = new DataTable();
          dtMaxProgr = dlMV2Jdep.selectConditionProgr(maxProgr, tonnoRosso).Tables[App.GB.tabellaPartenza];
          if (dtMaxProgr.Rows.Count != 0)
          {
            var dr = dtMaxProgr.Rows[dtMaxProgr.Rows.Count - 1].ItemArray;
            data1Max = getDataFormattata(dr[0].ToString());
          }
          // The DEP branch always adds the stock of the selected departure regardless of the
          // window. Only the FAR, TRA, RLC, DIS and LAN rows are filtered by data1 and data2.
          // Totals at or below zero are dropped.
          var cmdSelect = new SqlCeCommand("SELECT DEF.SN AS SN, DEF.NAME AS NAME , DEF.TOT  AS TOTALE FROM " +
                                           "( SELECT A.SN, A.NAME, SUM(A.TOTALE) AS TOT " +
                                           "FROM ( SELECT TOT.SN, SUM(TOT.WT ) as TOTALE, TOT.DENOM, MV2JSPEC.NAME " +
                                           "FROM ( SELECT SN, WT, 'DEP' AS DENOM " +
                                           "     FROM MV2JDSPE " +
                                           "     WHERE (PROGR = " + maxProgr + ") " +
                                           "     UNION ALL SELECT SN, SUM(WT) AS WT, 'FAR' AS DENOM " +
                                           "           FROM MV2JFSPE" +
                                           "           WHERE (PROGR IN (SELECT PROGR " +
                                           "                           FROM MV2J_FAR" +
                                           "                           WHERE ((DA_TI >= CONVERT(DATETIME, @data1" +
                                           ", 103)) AND (DA_TI <= CONVERT(DATETIME, @data2, 103)) ))) " +
                                           "           GROUP BY SN    " +
                                           "     UNION ALL SELECT SN, WT, 'TRA_P' AS DENOM " +
                                           "           FROM MV2JTSPE " +
                                           "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA " +
                                           "                            WHERE ((DA_TI >= CONVERT(DATETIME, @data1" +
                                           ", 103)) AND (DA_TI <= CONVERT(DATETIME, @data2, 103)) AND IRT = @ir))) " +
                                           "     UNION ALL SELECT SN, - SUM(WT) AS WT, 'TRA_N' AS DENOM " +
                                           "           FROM MV2JTSPE" +
                                           "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA" +
                                           "                            WHERE ((DA_TI >= CONVERT(DATETIME, @data1" +
                                           ", 103)) AND (DA_TI <= CONVERT(DATETIME, @data2, 103)) AND (RF = @ir)))) " +
                                           "           GROUP BY SN" +
                                           "     UNION ALL SELECT SN, WT, 'TRAS_P' AS DENOM" +
                                           "           FROM MV2JRSPE" +
                                           "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC" +
                                           "                            WHERE ((DA_TI >= CONVERT(DATETIME, @data1" +
                                           ", 103)) AND (DA_TI <= CONVERT(DATETIME, @data2, 103)) AND REC = @ir))) " +
                                           "     UNION ALL SELECT SN, - WT AS WT, 'TRAS_N' AS DENOM" +
                                           "           FROM MV2JRSPE" +
                                           "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC" +
                                           "                            WHERE ((DA_TI >= CONVERT(DATETIME, @data1" +
                                           ", 103)) AND (DA_TI <= CONVERT(DATETIME, @data2, 103)) AND (DON = @ir)))) " +
                                           "     UNION ALL SELECT SN, - WT AS WT, 'DIS' AS DENOM" +
                                           "           FROM MV2JSSPE " +
                                           "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_DIS" +
                                           "                            WHERE ((DA_TI >= CONVERT(DATETIME, @data1" +
                                           ", 103)) AND (DA_TI <= CONVERT(DATETIME, @data2, 103))))) " +
                                           "UNION ALL SELECT SN, - SUM(WT) AS WT, 'LAN' AS DENOM" +
                                           "           FROM MV2JLSPE" +
                                           "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_LAN" +
                                           "                            WHERE ((DA_TI >= CONVERT(DATETIME, @data1" +
                                           ", 103)) AND (DA_TI <= CONVERT(DATETIME, @data2, 103))))) " +
                                           "           GROUP BY SN" +
                                           "      ) AS TOT, MV2JSPEC WHERE TOT.SN=MV2JSPEC.CODE " +
                                           "      GROUP BY TOT.SN, TOT.DENOM, MV2JSPEC.NAME" +
                                           ")  AS A GROUP BY A.SN, A.NAME" +
                                           ") AS DEF WHERE DEF.TOT > 0 ", cn);
          // data1 and data2 come straight from the caller and must already be in the
          // day/month/year text that CONVERT style 103 expects.
          cmdSelect.Parameters.AddWithValue("@data1", data1);
          cmdSelect.Parameters.AddWithValue("@data2", data2);
          cmdSelect.Parameters.AddWithValue("@ir", App.GB.ir);

          var da = new SqlCeDataAdapter();
          cn.Open();
          da.SelectCommand = cmdSelect;

          // The result table is named "SPECIEDISPONIBILISTIVA", not "SPECIEDISPONIBILI", so
          // callers must read it under that name.
          da.Fill(ds, "SPECIEDISPONIBILISTIVA");
        }

      }
      catch (Exception ex)
      {
        MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
      }
      finally {
        if (cn != null) cn.Close();
      }

      return ds;
    }

    /// <summary>
    /// Builds the balance for species 'BFT' only, per GE, ZONA_FAO and AREA_GSA, counting the NF,
    /// NQ, NB, S6 and S8 columns as well as WT. The DataSet is passed through
    /// formattaDisponibiliTonnoRosso, even after an error or when no query ran.
    /// </summary>
    private static DataSet specieDisponibiliTonnoRosso(string data1, string data2, string tonnoRosso)
    {
      var ds = new DataSet();
      var maxProgr = "";
      var data1Max = "";
      SqlCeConnection cn = null;
      try
      {
        var dlMV2Jdep = new DL_MV2J_DEP();
        maxProgr = dlMV2Jdep.selectMaxProgrNotInvi(tonnoRosso);
        cn = new SqlCeConnection(App.GB.connstr);

        if (Utility_di_validazione.isEmpty(maxProgr))
        {
          maxProgr = dlMV2Jdep.selectMaxProgrInvi(tonnoRosso);
        }

        if (!maxProgr.Equals(""))
        {
          var dtMaxProgr = new DataTable();
          // The departure date found here becomes @data1Max, the lower bound for every dated
          // branch of the query.
          dtMaxProgr = dlMV2Jdep.selectConditionProgr(maxProgr, tonnoRosso).Tables[App.GB.tabellaPartenza];
          if (dtMaxProgr.Rows.Count != 0)
          {
            var dr = dtMaxProgr.Rows[dtMaxProgr.Rows.Count - 1].ItemArray;
            data1Max = getDataFormattata(dr[0].ToString());
          }

          // FAR rows come from MV2JFJCI_SPE and count only catches whose MV2JFCVT row has IR_CVT
          // equal to App.GB.ir. TRAS_N subtracts MV2JRBTI_SPE rows for any relocation since the
          // date, with no App.GB.ir condition. A null AREA_GSA is turned into '' before the outer
          // grouping, so null and empty areas end up in one row. A row is kept if any of its six
          // totals is positive, so it can still carry a zero or negative WT.
          var cmdSelect = new SqlCeCommand("SELECT DEF.SN AS SN, DEF.NAME AS NAME , DEF.TOT  AS TOTALE, DEF.TOTNF AS TOTALENF , DEF.TOTNQ AS TOTALENQ, DEF.TOTNB AS TOTALENB, DEF.TOTS6 AS TOTALES6, DEF.TOTS8 AS TOTALES8,DEF.GE AS GE,DEF.ZONA_FAO AS ZONA_FAO,COALESCE(DEF.AREA_GSA, '') AS AREA_GSA   FROM " +
                                           "( SELECT A.SN, A.NAME, SUM(A.TOTALE) AS TOT, SUM(A.TOTALENF) AS TOTNF, SUM(A.TOTALENQ) AS TOTNQ, SUM(A.TOTALENB) AS TOTNB, SUM(A.TOTALES6) AS TOTS6, SUM(A.TOTALES8) AS TOTS8,A.GE,A.ZONA_FAO AS ZONA_FAO,COALESCE(A.AREA_GSA, '') AS AREA_GSA " +
                                           "FROM ( SELECT TOT.SN, SUM(TOT.WT ) as TOTALE, SUM(TOT.NF ) as TOTALENF, SUM(TOT.NQ ) as TOTALENQ, SUM(TOT.NB ) as TOTALENB, SUM(TOT.S6 ) as TOTALES6, SUM(TOT.S8 ) as TOTALES8, TOT.DENOM, MV2JSPEC.NAME,TOT.GE,TOT.ZONA_FAO AS ZONA_FAO,COALESCE(TOT.AREA_GSA, '') AS AREA_GSA FROM " +
                                           "( SELECT SN, WT,NF,NQ,NB,S6,S8, 'DEP' AS DENOM,GE,ZONA_FAO,AREA_GSA" +
                                           "     FROM MV2JDSPE " +
                                           "     WHERE (PROGR = " + maxProgr + ") " +
                                           "     UNION ALL SELECT SN, SUM(WT) AS WT, SUM(NF) AS NF, SUM(NQ) AS NQ, SUM(NB) AS NB, SUM(S6) AS S6, SUM(S8) AS S8, 'FAR' AS DENOM,GE,ZONA_FAO,AREA_GSA" +
                                           "           FROM MV2JFJCI_SPE" +
                                           "           WHERE (PROGR IN (SELECT FAR.PROGR " +
                                           "                           FROM MV2J_FAR AS FAR INNER JOIN MV2JFCVT AS CVT ON FAR.PROGR = CVT.PROGR" +
                                           "                           WHERE (FAR.DA_TI >= CONVERT(DATETIME, @data1Max, 103)) AND (CVT.IR_CVT = @ir) )) " +
                                           "           GROUP BY SN, NF, NQ, NB, S6, S8,GE,ZONA_FAO,AREA_GSA    " +
                                           "     UNION ALL SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRA_P' AS DENOM,GE,ZONA_FAO,AREA_GSA" +
                                           "           FROM MV2JTSPE " +
                                           "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA " +
                                           "                            WHERE (DA_TI >= CONVERT(DATETIME, @data1Max, 103)) AND IRT = @ir)) " +
                                           "     UNION ALL SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'TRA_N' AS DENOM,GE,ZONA_FAO,AREA_GSA" +
                                           "           FROM MV2JTSPE" +
                                           "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_TRA" +
                                           "                            WHERE DA_TI >= CONVERT(DATETIME, @data1Max, 103) AND RF = @ir)) " +
                                           "           GROUP BY SN, NF, NQ, NB, S6, S8,GE,ZONA_FAO,AREA_GSA" +
                                           "     UNION ALL SELECT SN, WT,NF,NQ,NB,S6,S8, 'TRAS_P' AS DENOM,GE,ZONA_FAO,AREA_GSA" +
                                           "           FROM MV2JRSPE" +
                                           "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC" +
                                           "                            WHERE (DA_TI >= CONVERT(DATETIME, @data1Max, 103)) AND REC = @ir)) " +
                                           "     UNION ALL SELECT SN, - SUM(WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'TRAS_N' AS DENOM,GE,ZONA_FAO,AREA_GSA" +
                                           "           FROM MV2JRBTI_SPE" +
                                           "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_RLC" +
                                           "                            WHERE (DA_TI >= CONVERT(DATETIME, @data1Max, 103)))) " +
                                           "           GROUP BY SN,GE,ZONA_FAO,AREA_GSA " +
                                           "     UNION ALL SELECT SN, - WT AS WT,-NF AS NF,-NQ AS NQ,-NB AS NB,-S6 AS S6,-S8 AS S8, 'DIS' AS DENOM,GE,ZONA_FAO,AREA_GSA" +
                                           "           FROM MV2JSSPE" +
                                           "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_DIS" +
                                           "                            WHERE (DA_TI >= CONVERT(DATETIME, @data1Max, 103)))) " +
                                           "UNION ALL SELECT SN, - SUM( WT) AS WT,-SUM(NF) AS NF,-SUM(NQ) AS NQ,-SUM(NB) AS NB,-SUM(S6) AS S6,-SUM(S8) AS S8, 'LAN' AS DENOM,GE,ZONA_FAO,AREA_GSA" +
                                           "           FROM MV2JLSPE" +
                                           "           WHERE (PROGR IN (SELECT PROGR FROM MV2J_LAN" +
                                           "                            WHERE DA_TI >= CONVERT(DATETIME, @data1Max, 103))) " +
                                           "           GROUP BY SN,GE,ZONA_FAO,AREA_GSA" +
                                           "      ) AS TOT, MV2JSPEC WHERE TOT.SN=MV2JSPEC.CODE " +
                                           "      GROUP BY TOT.SN, TOT.DENOM, MV2JSPEC.NAME,TOT.GE,TOT.AREA_GSA,TOT.ZONA_FAO" +
                                           ")  AS A GROUP BY A.SN, A.NAME,A.GE,A.AREA_GSA,A.ZONA_FAO" +
                                           ") AS DEF WHERE DEF.SN = 'BFT' AND (DEF.TOT > 0 OR DEF.TOTNF >0 OR DEF.TOTNQ > 0 OR DEF.TOTNB > 0 OR DEF.TOTS6 > 0 OR DEF.TOTS8 > 0 )", cn);
          // @data1Max is bound once and reused by every dated branch. App.GB.ir filters the FAR,
          // TRA_P, TRA_N and TRAS_P branches.
          cmdSelect.Parameters.AddWithValue("@data1Max", data1Max);
          cmdSelect.Parameters.AddWithValue("@ir", App.GB.ir);

          var da = new SqlCeDataAdapter();
          cn.Open();
          da.SelectCommand = cmdSelect;

          da.Fill(ds, "SPECIEDISPONIBILI");
        }
      }
      catch (Exception ex)
      {
        MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center, "", "", "");
      }
      finally {
        if (cn != null) cn.Close();
      }

      // Post-processing runs on every path, so formattaDisponibiliTonnoRosso receives a DataSet
      // that may have no "SPECIEDISPONIBILI" table.
      return formattaDisponibiliTonnoRosso(ds);
    }
  }
}
