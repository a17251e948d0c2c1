/*
 * Finds which FAO area, GSA area or statistical grid cell contains a coordinate, using SQL Server
 * Compact tables. getAree and getAreeGSA open one connection and list the distinct area codes. For
 * each code they load its vertex rows through getPoligono or getPoligonoGSA on that same open
 * connection and wrap the rows in a Poligono. getAreaWhereIsPunto parses fixed-width coordinate
 * strings into a PuntoBean and asks each figure in turn whether it holds the point. Grid cells are
 * found apart from this, by getAreaGFCM with a range query on half-degree values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;
using System.Linq;
using elneTo.core;

namespace elneTo.dataLayer
{
    class DL_PUNTI
    {
        /// <summary>
        /// Expects conn to be open already, as getAree leaves it. Rows are ordered by PN_ORD so the
        /// vertices come in outline order, which the edge walk in Poligono.inArea relies on.
        /// </summary>
        public List<PuntoBean> getPoligono(string codice_fao, SqlCeConnection conn)
        {

            DataSet ds = new DataSet();
            List<PuntoBean> arrayList = new List<PuntoBean>();

            try
            {
                sqlString query = new sqlString();
                System.Data.SqlServerCe.SqlCeCommand command = new SqlCeCommand("SELECT * FROM MV2JPUNTI_FAO WHERE CODICE_FAO=@CODICE_FAO order by PN_ORD", conn);
                command.Parameters.AddWithValue("@CODICE_FAO", codice_fao);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = command;
                // The DataSet is new, so Tables[0] below is the table just filled, whatever name
                // App.GB.tabellaSbarco holds.
                da.Fill(ds, App.GB.tabellaSbarco);

                var queryresult = from r in ds.Tables[0].AsEnumerable()
                                  select new PuntoBean
                                  {
                                      // Field<int> on a DBNull value throws InvalidCastException.
                                      // That lands in the catch below, so one NULL coordinate
                                      // column yields an empty list for the whole area.
                                      codice = r.Field<string>("CODICE_FAO"),
                                      latG = r.Field<int>("PN_LAT_G"),
                                      latP = r.Field<int>("PN_LAT_P"),
                                      latS = r.Field<int>("PN_LAT_S"),
                                      latQ = r.Field<string>("PN_LAT_C"),
                                      longG = r.Field<int>("PN_LON_G"),
                                      longP = r.Field<int>("PN_LON_P"),
                                      longS = r.Field<int>("PN_LON_S"),
                                      longQ = r.Field<string>("PN_LON_C")
                                  };

                arrayList = queryresult.ToList();

            }
            catch (Exception ex)
            {
                // The error is shown and then swallowed, so the caller gets an empty list rather
                // than an exception.
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }

            return arrayList;
        }

        /// <summary>
        /// Same as getPoligono but reads the GSA vertex table, so each point's codice, and later
        /// the polygon's name, is the AG_AREA value.
        /// </summary>
        public List<PuntoBean> getPoligonoGSA(string ag_area, SqlCeConnection conn)
        {
            DataSet ds = new DataSet();
            List<PuntoBean> arrayList = new List<PuntoBean>();

            try
            {
                sqlString query = new sqlString();
                SqlCeCommand command = new SqlCeCommand("SELECT * FROM MV2J_GSA_CORD WHERE AG_AREA=@AG_AREA order by PN_ORD", conn);
                command.Parameters.AddWithValue("@AG_AREA", ag_area);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                da.SelectCommand = command;
                da.Fill(ds, App.GB.tabellaSbarco);

                var queryresult = from r in ds.Tables[0].AsEnumerable()
                                  select new PuntoBean
                                  {
                                      codice = r.Field<string>("AG_AREA"),
                                      latG = r.Field<int>("PN_LAT_G"),
                                      latP = r.Field<int>("PN_LAT_P"),
                                      latS = r.Field<int>("PN_LAT_S"),
                                      latQ = r.Field<string>("PN_LAT_C"),
                                      longG = r.Field<int>("PN_LON_G"),
                                      longP = r.Field<int>("PN_LON_P"),
                                      longS = r.Field<int>("PN_LON_S"),
                                      longQ = r.Field<string>("PN_LON_C")
                                  };

                arrayList = queryresult.ToList();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }

            return arrayList;
        }

        /// <summary>
        /// Expects lt as "DDMMSSH" and lg as "DDDMMSSH", for example "413015N" and "0123045E",
        /// which give 41°30'15" and 12°30'45". Shorter strings make Substring throw
        /// ArgumentOutOfRangeException and non-digits make Convert throw FormatException; neither
        /// is caught here. Returns null for blank input or when no figure contains the point.
        /// </summary>
        public string getAreaWhereIsPunto(List<Figura> listaAree, string lt, string lg)
        {
            if (lt != null && !lt.Trim().Equals("") && lg != null && !lg.Trim().Equals("")){
                PuntoBean punto = new PuntoBean();
                punto.latG = Convert.ToInt32(lt.Substring(0, 2));
                punto.latP = Convert.ToInt32(lt.Substring(2, 2));
                punto.latS = Convert.ToInt32(lt.Substring(4, 2));
                punto.latQ = lt.Substring(6, 1);

                punto.longG = Convert.ToInt32(lg.Substring(0, 3));
                punto.longP = Convert.ToInt32(lg.Substring(3, 2));
                punto.longS = Convert.ToInt32(lg.Substring(5, 2));
                punto.longQ = lg.Substring(7, 1);

                // The first figure that accepts the point wins. getAree and getAreeGSA return
                // figures in ascending code order, so where areas overlap the lowest code is
                // returned.
                foreach (Figura f in listaAree)
                {
                    if (f.inArea(punto))
                    {
                        return f.getNome();
                    }
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds every FAO polygon from the database on each call, then passes the found area
        /// name to inMediterraneo.
        /// </summary>
        public bool puntoValido(string lat, string lg) {
            DL_PUNTI dlpunti = new DL_PUNTI();
            string faoarea = dlpunti.getAreaWhereIsPunto(dlpunti.getAree(), lat, lg);
            return inMediterraneo(faoarea);
        }

        public bool inMediterraneo(string zonaFao) {
            // Length must exceed 2, so "37" alone is rejected while "37.1.1" passes. "27.7" and
            // null give false.
            return zonaFao!= null && zonaFao.Length>2 && zonaFao.Substring(0,2).Equals("37");
        }

        /// <summary>
        /// Like puntoValido, this reloads all FAO polygons per call; it returns null for blank
        /// input or a point outside every area.
        /// </summary>
        public string getFAOFromCoordinates(string lat, string lg)
        {
            DL_PUNTI dlpunti = new DL_PUNTI();
            return dlpunti.getAreaWhereIsPunto(dlpunti.getAree(), lat, lg);
        }

        /// <summary>
        /// Same as getFAOFromCoordinates but searches the GSA polygons.
        /// </summary>
        public string getGSAFromCoordinates(string lat, string lg)
        {
            DL_PUNTI dlpunti = new DL_PUNTI();
            return dlpunti.getAreaWhereIsPunto(dlpunti.getAreeGSA(), lat, lg);
        }

        /// <summary>
        /// Seconds are ignored here; only degrees and minutes reach the grid lookup. Hemisphere
        /// letters "S" and "W" negate both the degrees and the minutes.
        /// </summary>
        public string getGFCMFromCoordinates(string lat, string lg)
        {
            // Uses the same fixed-width layout as getAreaWhereIsPunto, reading positions 0-3 and 6
            // of lat and 0-4 and 7 of lg.
            if (lat != null && !lat.Trim().Equals("") && lg != null && !lg.Trim().Equals(""))
            {

                double latG = Convert.ToDouble(lat.Substring(0, 2));
                double latP = Convert.ToDouble(lat.Substring(2, 2));
                string latQ = lat.Substring(6, 1);

                double longG = Convert.ToDouble(lg.Substring(0, 3));
                double longP = Convert.ToDouble(lg.Substring(3, 2));
                string longQ = lg.Substring(7, 1);

                // The comparison is exact and case-sensitive, so a lowercase "s" or "w" leaves the
                // values positive.
                if (latQ == "S")
                {
                    latG = -latG;
                    latP = -latP;
                }

                if (longQ == "W")
                {
                    longG = -longG;
                    longP = -longP;
                }
                return getAreaGFCM(latG, latP, longG, longP);
            }
            return null;
        }

        /// <summary>
        /// Builds one Poligono per distinct AG_AREA. If an error stops the loop, the message is
        /// shown and the areas built so far are returned.
        /// </summary>
        public List<Figura> getAreeGSA()
        {
            DataSet ds = new DataSet();
            List<Figura> arrayList = new List<Figura>();

            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(App.GB.connstr))
                {
                sqlString query = new sqlString();
                SqlCeCommand command = new SqlCeCommand("SELECT DISTINCT AG_AREA FROM MV2J_GSA_CORD order by AG_AREA", conn);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                // Opening the connection here keeps it open across every nested Fill.
                // DataAdapter.Fill leaves a connection in the state it found it, so getPoligonoGSA
                // does not reopen it per area.
                conn.Open();
                da.SelectCommand = command;
                da.Fill(ds, App.GB.tabellaSbarco);
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    Poligono f = new Poligono(getPoligonoGSA(ds.Tables[0].Rows[i]["AG_AREA"].ToString(), conn));
                    arrayList.Add(f);
                }
                }
            }

            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }

            return arrayList;
        }

        /// <summary>
        /// Degrees and minutes, signed alike, are taken down to the half degree at or below, so the
        /// lookup uses half-degree steps. Example: 41°45' gives 41.5, 41°20' stays 41, 4°45'W
        /// gives -5.
        /// </summary>
        public string getAreaGFCM(double latG, double latP, double longG, double longP)
        {
            try
            {
                DataSet ds = new DataSet();
                // Math.Floor rounds toward negative infinity, so southern and western values move
                // away from zero to the cell's lower edge. For example, -41 and -45 give -41.75,
                // then -83.5, floored to -84, which halves to -42.
                latG = Math.Floor((latG + latP / 60) * 2) / 2;
                longG = Math.Floor((longG + longP / 60) * 2) / 2;
                using (SqlCeConnection conn = new SqlCeConnection(App.GB.connstr))
                {
                sqlString query = new sqlString();
                // Bounds are half-open (SOUTH <= lat < NORTH, WEST <= lon < EAST). A value exactly
                // on a shared edge therefore matches only the cell to its north or east.
                string strSQL = "SELECT CELLCODE FROM MV2J_AREE_STAT WHERE SOUTH <= @GRADILAT AND NORTH > @GRADILAT AND WEST <=@GRADILON AND EAST>@GRADILON";
                SqlCeCommand command = new SqlCeCommand(strSQL, conn);
                command.Parameters.AddWithValue("@GRADILAT",latG);
                command.Parameters.AddWithValue("@GRADILON",longG);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = command;
                da.Fill(ds, App.GB.tabellaSbarco);

                // Takes the first matching row. With no match, Rows[0] throws, and the catch turns
                // that into null, as it does for any database error.
                return ds.Tables[0].Rows[0]["CELLCODE"].ToString();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same as getAreeGSA over the FAO vertex table. Its ascending CODICE_FAO order fixes the
        /// search order in getAreaWhereIsPunto.
        /// </summary>
        public List<Figura> getAree()
        {
            DataSet ds = new DataSet();
            List<Figura> arrayList = new List<Figura>();

            try
            {
                using (SqlCeConnection conn = new SqlCeConnection(App.GB.connstr))
                {
                sqlString query = new sqlString();
                SqlCeCommand command = new SqlCeCommand("SELECT DISTINCT CODICE_FAO FROM MV2JPUNTI_FAO order by CODICE_FAO", conn);

                SqlCeDataAdapter da = new SqlCeDataAdapter();
                conn.Open();
                da.SelectCommand = command;
                da.Fill(ds, App.GB.tabellaSbarco);
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    Poligono f = new Poligono(getPoligono(ds.Tables[0].Rows[i]["CODICE_FAO"].ToString(), conn));
                    arrayList.Add(f);
                }
                }
            }

            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
            }

            return arrayList;
        }
    }
}
