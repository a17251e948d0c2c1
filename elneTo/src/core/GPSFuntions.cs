/*
 * Converts raw position fixes, given as signed decimal degrees plus a time, into padded
 * degree-minute-second strings and local clock times, and publishes every result into the shared
 * App.GB object. The Windows-location path finds the time zone of the point through
 * TimeZoneService, which picks the nearest NodaTime tzdb zone location. Both fix paths then pass
 * the local time through ConvertToDepartureGMT, which shifts it to the offset stored with the
 * latest trip departure. The Get* parsers and ConvertiCoordinate read back the fixed-width strings
 * the converters produce. ConvertToGmtOffset and ConvertFromGmtOffset translate between offsets in
 * seconds and "GMT±HH:MM" text.
 */
using elneTo.dataLayer;
using NodaTime.TimeZones;
using NodaTime;
using System;
using System.Linq;
using static elneTo.App;
using elneTo.core;

namespace elneTo.core
{
    /// <summary>
    /// Holds no state of its own; each converter writes into App.GB, so any reader of those fields
    /// sees only the results of the last call.
    /// </summary>
    class GPS
    {
        /// <summary>
        /// Latitude is expected in the 7-character DDMMSSO form, so "453000N" gives "45". For any
        /// other length the first three characters are used, with a leading zero dropped. Null or
        /// empty input gives "".
        /// </summary>
        public static string GetGradiLat(string lat)
        {
            if (string.IsNullOrEmpty(lat))
            {
                return "";
            }
            else if (lat.Length == 7)
            {
                return lat.Substring(0, 2);
            }
            else
            {
                if (lat.Substring(0, 1) == "0") return lat.Substring(1, 2); else return lat.Substring(0, 3);
            }
        }
        /// <summary>
        /// Minutes sit at fixed positions 2-3 of the 7-character latitude form, so "453000N" gives
        /// "30". Substring throws ArgumentOutOfRangeException on strings shorter than four
        /// characters.
        /// </summary>
        public static string GetMinutiLat(string lat)
        {
            if (string.IsNullOrEmpty(lat))
            {
                return "";
            }
            else
                return lat.Substring(2, 2);
        }
        /// <summary>
        /// Seconds sit at positions 4-5 of the 7-character latitude form, so "453000N" gives "00".
        /// </summary>
        public static string GetSecondiLat(string lat)
        {
            if (string.IsNullOrEmpty(lat))
            {
                return "";
            }
            else
                return lat.Substring(4, 2);
        }
        /// <summary>
        /// The hemisphere letter is the seventh character, "N" or "S" as written by the converters.
        /// </summary>
        public static string GetOrientLat(string lat)
        {
            if (string.IsNullOrEmpty(lat))
            {
                return "";
            }
            else
                return lat.Substring(6, 1);
        }
        /// <summary>
        /// Longitude may be 7 characters (DDMMSSO) or 8 (DDDMMSSO). In the 8-character form a
        /// leading zero is dropped, so "0091500E" gives "09" and "1233000E" gives "123".
        /// </summary>
        public static string GetGradiLong(string lg)
        {
            if (string.IsNullOrEmpty(lg))
            {
                return "";
            }
            else if (lg.Length == 7)
            {
                return lg.Substring(0, 2);
            }
            else
            {
                if (lg.Substring(0, 1) == "0") return lg.Substring(1, 2); else return lg.Substring(0, 3);
            }
        }
        /// <summary>
        /// The minutes position depends on the degree width: it is 2 in the 7-character form and 3
        /// in the 8-character form, so "0091500E" gives "15".
        /// </summary>
        public static string GetMinutiLong(string lg)
        {
            if (string.IsNullOrEmpty(lg))
            {
                return "";
            }
            else if (lg.Length == 7)
            {
                return lg.Substring(2, 2);
            }
            else
                return lg.Substring(3, 2);
        }
        /// <summary>
        /// Seconds are at position 4 or 5 depending on length, so "0091500E" gives "00".
        /// </summary>
        public static string GetSecondiLong(string lg)
        {
            if (string.IsNullOrEmpty(lg))
            {
                return "";
            }
            else if (lg.Length == 7)
            {
                return lg.Substring(4, 2);
            }
            else
                return lg.Substring(5, 2);
        }
        /// <summary>
        /// The hemisphere letter is the last character, position 6 or 7, so "0091500E" gives "E".
        /// </summary>
        public static string GetOrientLong(string lg)
        {
            if (string.IsNullOrEmpty(lg))
            {
                return "";
            }
            else if (lg.Length == 7)
            {
                return lg.Substring(6, 1);
            }
            else
                return lg.Substring(7, 1);
        }

        /// <summary>
        /// Handles a fix from the Windows location source, with lt and lg in signed decimal degrees
        /// and ts the fix timestamp. It fills the DMS fields, resolves the offset of the zone
        /// nearest the point, and then shifts the local time to the departure offset. An exception
        /// is logged, and any App.GB fields already assigned keep their new values.
        /// </summary>
        public static void ConversioneWinLocLatLongDataOra(double lt, double lg, DateTimeOffset ts)
        {
            try
            {
                //converte latitudine e longitudine nelle coordinate in gradi minuti secondi
                App.GB.latitudineGradiMinSecDouble = lt; //salvo la latitudine decimale
                App.GB.longitudineGradiMinSecDouble = lg; //salvo la longitudine decimale
                // Index 0 is latitude and index 1 is longitude. The loop uses the index to choose
                // N/S or E/W and to choose the degree padding width.
                double[] geoCoordinate = { lt, lg };
                double val = 0;
                string gradi = "";
                string minuti = "";
                string secondi = "";
                string ortLatLong = "";
                string[] latLongGradi = { "", "" };
                for (int i = 0; i < geoCoordinate.Length; i++)
                {
                    // The sign becomes the hemisphere letter and the rest of the loop works on the
                    // magnitude, so a longitude of -9.25 gives "W" and is converted as 9.25.
                    if (geoCoordinate[i] < 0)
                    {
                        if (i == 0)
                            ortLatLong = "S";
                        else
                            ortLatLong = "W";
                        val = Math.Abs(geoCoordinate[i]);
                    }
                    else
                    {
                        val = geoCoordinate[i];
                        if (i == 0)
                            ortLatLong = "N";
                        else
                            ortLatLong = "E";
                    }
                    // Worked example for 45.5: degrees are 45, the remainder 0.5*60 gives 30
                    // minutes, and the seconds are floor(0*60) = 0. Flooring truncates, so a
                    // fraction just under a whole second falls to the lower second.
                    Int32 time1 = Convert.ToInt32(Math.Floor(val));
                    latLongGradi[i] = time1.ToString();
                    double time2 = Math.Abs(val - time1) * 60;
                    Int32 time3 = Convert.ToInt32(Math.Floor(time2)); //Minutes
                    Int32 time4 = Convert.ToInt32(Math.Floor((time2 - time3) * 60)); //Seconds
                    // Degrees are zero-padded to three digits for longitude and two for latitude,
                    // giving the fixed widths the Get* parsers expect: 9 becomes "009" as
                    // longitude and "09" as latitude.
                    if (time1.ToString().Length == 1 && i == 1)
                    {
                        gradi = "00" + time1.ToString();
                    }
                    else if (time1.ToString().Length == 1 && i == 0)
                    {
                        gradi = "0" + time1.ToString();
                    }
                    else if (time1.ToString().Length == 2 && i == 1)
                    {
                        gradi = "0" + time1.ToString();
                    }
                    else
                        gradi = time1.ToString();

                    // Minutes and seconds are padded to two digits. After flooring, both are
                    // always below 60.
                    if (time3.ToString().Length == 1)
                    {
                        minuti = "0" + time3.ToString();
                    }
                    else
                        minuti = time3.ToString();

                    if (time4.ToString().Length == 1)
                    {
                        secondi = "0" + time4.ToString();
                    }
                    else
                        secondi = time4.ToString();
                    // Latitude ends up as, for example, "453000N" (7 characters) and longitude as
                    // "0091500E" (8 characters).
                    if (i == 0)
                    {
                        App.GB.gradiLat = gradi;
                        App.GB.minutiLat = minuti;
                        App.GB.secondiLat = secondi;
                        App.GB.orientLat = ortLatLong;
                        App.GB.latitudineGradiMinSec = App.GB.gradiLat + App.GB.minutiLat + App.GB.secondiLat + App.GB.orientLat;
                    }
                    else
                    {
                        App.GB.gradiLong = gradi;
                        App.GB.minutiLong = minuti;
                        App.GB.secondiLong = secondi;
                        App.GB.orientLong = ortLatLong;
                        App.GB.longitudineGradiMinSec = App.GB.gradiLong + App.GB.minutiLong + App.GB.secondiLong + App.GB.orientLong;
                    }
                }
                // gpsTime keeps the timestamp's own clock time under the offset it carries, taken
                // before any zone lookup.
                App.GB.gpsTime = ts.ToString("dd/MM/yyyy HH:mm:ss", new System.Globalization.CultureInfo("it-IT"));
                DateTime LocalDateTime = ts.LocalDateTime;

                // The zone lookup needs UTC. The nearest tzdb zone then supplies both the local
                // clock time and its offset in seconds.
                DateTime utcDateTime = ts.UtcDateTime;
                LocalDateTime = TimeZoneService.ConvertUtcToTimeZone(lt, lg, utcDateTime, out bool Error, out int offset);
                // On error the machine's local time is used instead, and GMT_SEC_WIN and GMT_WIN
                // keep their previous values.
                if (Error)
                {
                    Log.LogWrite("Errore ConversioneWinLatLongDataOra", Log.logType.error, "", "");
                    LocalDateTime = ts.LocalDateTime;
                }
                else
                {
                    // GMT_SEC_WIN must be set before ConvertToDepartureGMT runs, because its
                    // WindowsLocation branch compares it with the departure offset. For example,
                    // 7200 becomes "GMT+02:00".
                    App.GB.GMT_SEC_WIN = offset;
                    App.GB.GMT_WIN=ConvertToGmtOffset(App.GB.GMT_SEC_WIN);
                }
                LocalDateTime = ConvertToDepartureGMT(LocalDateTime);
                // Formatting and then parsing back drops fractional seconds and yields a DateTime
                // of Unspecified kind.
                String LocalDateString = LocalDateTime.ToString("dd/MM/yyyy HH:mm:ss", new System.Globalization.CultureInfo("it-IT"));
                App.GB.gpsLocalTime = DateTime.ParseExact(LocalDateString, "dd/MM/yyyy HH:mm:ss", new System.Globalization.CultureInfo("it-IT")); //Orario locale in orario partenza viaggio
                App.GB.gpsLocalTimeCompleta = LocalDateTime.ToString("dd/MM/yyyy HH:mm:ss", new System.Globalization.CultureInfo("it-IT")); //Orario locale in orario partenza viaggio
                // Hour and minute are stored as two-digit strings, so 9:05 gives "09" and "05".
                App.GB.gpsLocalTimeOra = LocalDateTime.Hour.ToString();
                App.GB.gpsLocalTimeOra = App.GB.gpsLocalTimeOra.PadLeft(2, '0');
                App.GB.gpsLocalTimeMinuti = LocalDateTime.Minute.ToString();
                App.GB.gpsLocalTimeMinuti = App.GB.gpsLocalTimeMinuti.PadLeft(2, '0');
                App.GB.gpsLocalData = App.GB.gpsLocalTime;
                // The readable form uses the unpadded degrees, for example 45°30'00"N 9°15'00"E.
                App.GB.gpsLocation = latLongGradi[0] + "°" + App.GB.minutiLat + "'" + App.GB.secondiLat + "\"" + App.GB.orientLat + " " + latLongGradi[1] + "°" + App.GB.minutiLong + "'" + App.GB.secondiLong + "\"" + App.GB.orientLong;
            }
            catch (Exception)
            {
                Log.LogWrite("Errore ConversioneWinLatLongDataOra", Log.logType.error, "", "");
            }
        }
        /// <summary>
        /// Integer division drops leftover seconds. For -12600, totalMinutes is -210, hours is -3
        /// and minutes is 30, giving "GMT-03:30"; 3600 gives "GMT+01:00".
        /// </summary>
        public static string ConvertToGmtOffset(int offsetInSeconds)
        {
            string gmtOffset = "GMT+:00:00";
            try
            {
            // Converti i secondi in ore e minuti
            int totalMinutes = offsetInSeconds / 60;
            int hours = totalMinutes / 60;
            int minutes = Math.Abs(totalMinutes % 60);

            // Formattiamo l'offset in formato GMT
            string sign = hours >= 0 ? "+" : "-";
                gmtOffset = $"GMT{sign}{Math.Abs(hours):D2}:{minutes:D2}";
            }
            catch(Exception ex)
            {
                Log.LogWrite("Errore ConvertToGmtOffset " + ex.Message, Log.logType.error, "", "");
            }
            return gmtOffset;
        }
        /// <summary>
        /// Parses "GMT±HH:MM" into signed seconds: "GMT+01:00" gives 3600 and "GMT-03:30" gives
        /// -12600. Malformed input is logged and returns 0. This includes null, a missing "GMT"
        /// prefix, or anything other than two colon-separated parts.
        /// </summary>
        public static int ConvertFromGmtOffset(string gmtOffset)
        {
            int totalSeconds = 0;
            try
            {
                // Controlliamo che la stringa sia nel formato corretto
                if (!gmtOffset.StartsWith("GMT"))
                {
                    throw new ArgumentException("Invalid GMT offset format.");
                }

                // Estrarre la parte della stringa dopo "GMT"
                string offsetPart = gmtOffset.Substring(3); // Rimuove "GMT"

            // Separiamo il segno (+ o -) dalle ore e minuti
            char sign = offsetPart[0];
            // The first character after "GMT" is taken as the sign and always skipped; only '-'
            // makes the result negative.
            string[] timeParts = offsetPart.Substring(1).Split(':'); // Ignora il segno per lo split

            if (timeParts.Length != 2)
            {
                throw new ArgumentException("Invalid GMT offset format.");
            }

            int hours = int.Parse(timeParts[0]);
            int minutes = int.Parse(timeParts[1]);

            // Calcoliamo l'offset totale in secondi
            int offset = (hours * 60 + minutes) * 60;
            totalSeconds = offset;

            // Applichiamo il segno
            if (sign == '-')
            {
                    totalSeconds = -offset;
            }
            }
            catch (Exception ex)
            {
                Log.LogWrite("Errore ConvertFromGmtOffset " + ex.Message, Log.logType.error, "", "");
            }
            return totalSeconds;
        }

        /// <summary>
        /// Rewrites a local clock time into the clock of the trip's departure offset. It loads that
        /// offset from the latest departure record, when one exists, and compares it with the
        /// active source's offset; the difference in seconds is added to the time. For example, a
        /// departure offset of 3600 against a current offset of 7200 gives -3600, so 14:00 becomes
        /// 13:00. On an exception the input is returned unchanged.
        /// </summary>
        public static DateTime ConvertToDepartureGMT(DateTime LocalDateTime)
        {
            DateTime pLocalDateTime = LocalDateTime;
            DateTime result;
            try
            {
                DL_MV2J_DEP dL_MV2J_DEP = new DL_MV2J_DEP();
                // An empty progressive means there is no departure record, and GMT_SEC_DEP then
                // keeps whatever value it already held.
                string maxPrg = dL_MV2J_DEP.selectProgrMax();
                if (maxPrg != "")
                { 
                    App.GB.GMT_SEC_DEP=dL_MV2J_DEP.selectGMTPartenzaInViaggio(maxPrg);
                }
                // Stays 0 when the offsets match, when the departure offset is 0, and for any
                // gnssSource value other than the two handled here.
                int secondDiff = 0;
                switch (App.GB.gnssSource)
                {
                    case App.GlobalData.gnssTypeSource.GNSSConnector:
                        // GMT_DEP starts as the source's own offset string and is replaced by the
                        // departure offset only when a shift is applied.
                        App.GB.GMT_DEP = App.GB.GMT_GNSS;
                        //Salvo data time Locale GNSS
                        App.GB.gpsLocalDataGNSSWIN = LocalDateTime;
                        // A departure offset of 0 is treated as absent, so no shift happens; the
                        // comparison uses App.GB.GMT_SEC_GNSS as it stands at call time.
                        if ((App.GB.GMT_SEC_DEP!= 0 && App.GB.GMT_SEC_DEP != App.GB.GMT_SEC_GNSS))
                        {
                            if (App.GB.GMT_SEC_GNSS > App.GB.GMT_SEC_DEP)
                                secondDiff = App.GB.GMT_SEC_DEP - App.GB.GMT_SEC_GNSS;
                            else
                                secondDiff = App.GB.GMT_SEC_DEP - App.GB.GMT_SEC_GNSS;
                            App.GB.GMT_DEP = ConvertToGmtOffset(App.GB.GMT_SEC_DEP);
                        }
                        break;
                    case App.GlobalData.gnssTypeSource.WindowsLocation:
                        App.GB.GMT_DEP = App.GB.GMT_WIN;
                        //Salvo data time Locale GNSS su Windows
                        App.GB.gpsLocalDataGNSSWIN = LocalDateTime;
                        // Compares against GMT_SEC_WIN, which ConversioneWinLocLatLongDataOra sets
                        // just before calling here.
                        if ((App.GB.GMT_SEC_DEP != 0 && App.GB.GMT_SEC_DEP != App.GB.GMT_SEC_WIN))
                        {
                            if (App.GB.GMT_SEC_WIN > App.GB.GMT_SEC_DEP)
                                secondDiff =  App.GB.GMT_SEC_DEP - App.GB.GMT_SEC_WIN;
                            else
                                secondDiff = App.GB.GMT_SEC_DEP - App.GB.GMT_SEC_WIN;
                            App.GB.GMT_DEP = ConvertToGmtOffset(App.GB.GMT_SEC_DEP);
                        }
                        break;

                }
                // A negative difference moves the time backwards.
                result = pLocalDateTime.AddSeconds(secondDiff);

                return result;
            }
            catch (Exception ex)
            {
                Log.LogWrite("Errore ConvertToGMT " + ex.Message, Log.logType.error, "", "");
            }
            return pLocalDateTime;
        }

        /// <summary>
        /// Performs the same DMS conversion for a GNSS fix, but LocalDateTime already arrives as
        /// local time, so no zone lookup is made. The departure shift depends on the GNSS offset
        /// already stored in App.GB.
        /// </summary>
        public static void ConversioneGnnsLocLatLongDataOra(double lt, double lg, DateTime LocalDateTime)
        {
            try
            {
                //converte latitudine e longitudine nelle coordinate in gradi minuti secondi
                App.GB.latitudineGradiMinSecDouble = lt; //salvo la latitudine decimale
                App.GB.longitudineGradiMinSecDouble = lg; //salvo la longitudine decimale
                double[] geoCoordinate = { lt, lg };
                double val = 0;
                string gradi = "";
                string minuti = "";
                string secondi = "";
                string ortLatLong = "";
                string[] latLongGradi = { "", "" };
                for (int i = 0; i < geoCoordinate.Length; i++)
                {
                    if (geoCoordinate[i] < 0)
                    {
                        if (i == 0)
                            ortLatLong = "S";
                        else
                            ortLatLong = "W";
                        val = Math.Abs(geoCoordinate[i]);
                    }
                    else
                    {
                        val = geoCoordinate[i];
                        if (i == 0)
                            ortLatLong = "N";
                        else
                            ortLatLong = "E";
                    }
                    Int32 time1 = Convert.ToInt32(Math.Floor(val));
                    latLongGradi[i] = time1.ToString();
                    double time2 = Math.Abs(val - time1) * 60;
                    Int32 time3 = Convert.ToInt32(Math.Floor(time2)); //Minutes
                    Int32 time4 = Convert.ToInt32(Math.Floor((time2 - time3) * 60)); //Seconds
                    if (time1.ToString().Length == 1 && i == 1)
                    {
                        gradi = "00" + time1.ToString();
                    }
                    else if (time1.ToString().Length == 1 && i == 0)
                    {
                        gradi = "0" + time1.ToString();
                    }
                    else if (time1.ToString().Length == 2 && i == 1)
                    {
                        gradi = "0" + time1.ToString();
                    }
                    else
                        gradi = time1.ToString();

                    if (time3.ToString().Length == 1)
                    {
                        minuti = "0" + time3.ToString();
                    }
                    else
                        minuti = time3.ToString();

                    if (time4.ToString().Length == 1)
                    {
                        secondi = "0" + time4.ToString();
                    }
                    else
                        secondi = time4.ToString();
                    if (i == 0)
                    {
                        App.GB.gradiLat = gradi;
                        App.GB.minutiLat = minuti;
                        App.GB.secondiLat = secondi;
                        App.GB.orientLat = ortLatLong;
                        App.GB.latitudineGradiMinSec = App.GB.gradiLat + App.GB.minutiLat + App.GB.secondiLat + App.GB.orientLat;
                    }
                    else
                    {
                        App.GB.gradiLong = gradi;
                        App.GB.minutiLong = minuti;
                        App.GB.secondiLong = secondi;
                        App.GB.orientLong = ortLatLong;
                        App.GB.longitudineGradiMinSec = App.GB.gradiLong + App.GB.minutiLong + App.GB.secondiLong + App.GB.orientLong;
                    }
                }
                // Unlike the Windows variant, gpsTime here holds the time after the departure
                // shift.
                LocalDateTime = ConvertToDepartureGMT(LocalDateTime);
                App.GB.gpsTime = LocalDateTime.ToString("dd/MM/yyyy HH:mm:ss", new System.Globalization.CultureInfo("it-IT"));


            
                // As in the Windows variant, this round trip trims fractional seconds.
                String LocalDateString = LocalDateTime.ToString("dd/MM/yyyy HH:mm:ss", new System.Globalization.CultureInfo("it-IT"));
                App.GB.gpsLocalTime = DateTime.ParseExact(LocalDateString, "dd/MM/yyyy HH:mm:ss", new System.Globalization.CultureInfo("it-IT")); //Orario locale in orario partenza viaggio
                App.GB.gpsLocalTimeCompleta = LocalDateTime.ToString("dd/MM/yyyy HH:mm:ss", new System.Globalization.CultureInfo("it-IT")); //Orario locale in orario partenza viaggio
                App.GB.gpsLocalTimeOra = LocalDateTime.Hour.ToString();
                App.GB.gpsLocalTimeOra = App.GB.gpsLocalTimeOra.PadLeft(2, '0');
                App.GB.gpsLocalTimeMinuti = LocalDateTime.Minute.ToString();
                App.GB.gpsLocalTimeMinuti = App.GB.gpsLocalTimeMinuti.PadLeft(2, '0');
                App.GB.gpsLocalData = App.GB.gpsLocalTime;
                App.GB.gpsLocation = latLongGradi[0] + "°" + App.GB.minutiLat + "'" + App.GB.secondiLat + "\"" + App.GB.orientLat + " " + latLongGradi[1] + "°" + App.GB.minutiLong + "'" + App.GB.secondiLong + "\"" + App.GB.orientLong;
            }
            catch (Exception)
            {
                Log.LogWrite("Errore ConversioneGnssLongDataOra", Log.logType.error, "", "");
            }
        }

        /// <summary>
        /// Turns packed strings such as "0091500E" and "453000N" into "09°15'00E" and "45°30'00N".
        /// Longitude comes first among both the inputs and the outputs. A parser exception is
        /// logged and leaves both outputs as "".
        /// </summary>
        public static void ConvertiCoordinate(string longitudine, string latitudine, out string longitudineOUT, out string latitudineOUT)
        {
            longitudineOUT = "";
            latitudineOUT = "";
            try
            {
                string latOrientLat = GPS.GetOrientLat(latitudine);
                string latOrientLong = GPS.GetOrientLong(longitudine);
                string latGradiLong = GPS.GetGradiLong(longitudine);
                string latMinutiLong = GPS.GetMinutiLong(longitudine);
                string latSecondiLong = GPS.GetSecondiLong(longitudine);
                string latGradiLat = GPS.GetGradiLat(latitudine);
                string latMinutiLat = GPS.GetMinutiLat(latitudine);
                string latSecondiLat = GPS.GetSecondiLat(latitudine);

                longitudineOUT = latGradiLong + "°" + latMinutiLong + "'" + latSecondiLong + latOrientLong;
                latitudineOUT = latGradiLat + "°" + latMinutiLat + "'" + latSecondiLat + latOrientLat;
            }
            catch (Exception)
            {
                Log.LogWrite("Errore ConvertiCoordinate", Log.logType.error, "", "");
            }
        }
    }
    /// <summary>
    /// Finds the time zone for a coordinate by choosing the nearest tzdb zone location; nothing is
    /// kept between calls.
    /// </summary>
    public class TimeZoneService
    {
        /// <summary>
        /// Returns the Contry time (DateTime) based on latitude, longitude and UTC DateTime parameters
        /// </summary>
        /// <param name="latitude" typeof="double">Latitude</param>
        /// <param name="longitude" typeof="double">Longitude</param>
        /// <param name="utcDateTime" typeof="DateTime">UTC DateTime(time from Localize GPS)</param>
        public static DateTime ConvertUtcToTimeZone(double latitude, double longitude, DateTime utcDateTime, out bool error, out int offset)
        {
            // offset is overwritten by GetLocalTime, and the returned time has Unspecified kind.
            error = false;
            offset = 0;
            return GetLocalTime(latitude, longitude, utcDateTime, out offset);
        }
        /// <summary>
        /// Returns Italian time from UTC time
        /// </summary>
        /// <param name="utcDateTime" typeof="DateTime">UTC DateTime (time from Localize GPS)</param>
        public DateTime ConvertUtcToItalianTime(DateTime utcDateTime)
        {
            // Uses a Windows zone id. FindSystemTimeZoneById throws TimeZoneNotFoundException
            // where the id is unknown, and ConvertTimeFromUtc throws if utcDateTime has Local
            // kind.
            var italiaTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Central Europe Standard Time");

            // Converti l'ora UTC in ora italiana
            DateTime italianTime = TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, italiaTimeZone);

            // Restituisci l'ora italiana
            return italianTime;
        }

        /// <summary>
        /// Chooses the tzdb zone whose listed location is closest by great-circle distance, so near
        /// a border the result can be the neighbouring zone. Each call computes and sorts distances
        /// to every location, and First throws if the source has none. It returns the zone's local
        /// clock time together with the offset in seconds.
        /// </summary>
        public static DateTime GetLocalTime(double latitude, double longitude, DateTime utcTime, out int offset)
        {
            // Ottieni la sorgente del database e la cache dei fusi orari
            var source = NodaTime.TimeZones.TzdbDateTimeZoneSource.Default;
            // A fresh cache is built on each call, so nothing is reused between calls.
            var cache = new NodaTime.TimeZones.DateTimeZoneCache(source);

            // Trova la zona temporale più vicina in base alle coordinate
            var closestZone = source.ZoneLocations
                .Select(loc => new { loc.ZoneId, Distance = HaversineDistance(latitude, longitude, loc.Latitude, loc.Longitude) })
                .OrderBy(x => x.Distance)
                .First();
            var timeZoneId = closestZone.ZoneId;

            // Recupera il fuso orario dalla cache
            var timeZone = cache[timeZoneId];

            // Converti il tempo UTC nella zona temporale trovata
            var instant = Instant.FromDateTimeUtc(DateTime.SpecifyKind(utcTime, DateTimeKind.Utc));

            // Calcola l'offset del fuso orario rispetto all'UTC
            var localTimeInZone = instant.InZone(timeZone);
            // Gives the local wall-clock time with Unspecified kind.
            var localTimeOut= localTimeInZone.ToDateTimeUnspecified();
            var off = localTimeInZone.Offset.ToTimeSpan();
            // Seconds of the offset are ignored. +02:00 gives 7200 and -05:00 gives -18000,
            // because TimeSpan components carry the sign.
            offset = off.Days*24*3600+off.Hours * 3600 + off.Minutes * 60; // Offset in secondi

            return localTimeOut;
        }
        // Metodo per ottenere la descrizione del fuso orario e il paese in base a latitudine e longitudine
        public string GetTimeZoneDescription(double latitude, double longitude)
        {
            // Returns "Zone ID: ..., Paese: ..." for the nearest location. The country comes from
            // the first location entry that shares that zone id.
            var source = NodaTime.TimeZones.TzdbDateTimeZoneSource.Default;
            var cache = new NodaTime.TimeZones.DateTimeZoneCache(source);
            

            string timeZoneId = source.ZoneLocations
                .Select(loc => new { loc.ZoneId, Distance = HaversineDistance(latitude, longitude, loc.Latitude, loc.Longitude) })
                .OrderBy(x => x.Distance)
                .First()
                .ZoneId;

            // Trova il paese associato allo ZoneId
            var country = source.ZoneLocations
                .FirstOrDefault(loc => loc.ZoneId == timeZoneId);

            if (country != null)
            {
                return $"Zone ID: {country.ZoneId}, Paese: {country.CountryName}";
            }

            return "Non trovata";
        }
        // Funzione per calcolare la distanza tra due punti usando la formula di Haversine
        private static double HaversineDistance(double lat1, double lon1, double lat2, double lon2)
        {
            // Differences are converted from degrees to radians; the latitudes are converted
            // separately inside the cosines.
            double dLat = (lat2 - lat1) * Math.PI / 180;
            double dLon = (lon2 - lon1) * Math.PI / 180;

            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) *
                       Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // The Atan2 form gives the central angle, which is scaled by a 6371 km Earth radius.
            // The value is only used for ordering, so the unit does not change which zone is
            // chosen.
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            return 6371 * c; // Distanza in chilometri
        }

    }

 

}
