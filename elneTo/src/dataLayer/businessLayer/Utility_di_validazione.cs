using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace elneTo.dataLayer.businessLayer
{
    /// <summary>
    /// Checks on the values typed in the screens, and escaping of the text put into the outgoing
    /// message. The bool checks answer "valid"; the string checks return the message to show, or
    /// "" when the value is valid. Numbers are read as the app writes them (it-IT, "." taken as
    /// ","), dates as dd/MM/yyyy [HH:mm], and "system time" is the computer's clock.
    /// </summary>
    public static class Utility_di_validazione
    {
        private static readonly CultureInfo italiano = new CultureInfo("it-IT");

        /// <summary>
        /// Escapes the characters that XML does not allow in text (&amp; &lt; &gt; " '); null
        /// gives "".
        /// </summary>
        public static string SostituisciCaratteriNonPermessiXml(string testo)
        {
            if (testo == null) return "";
            return testo.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }

        /// <summary>
        /// True for null, "" and blanks only.
        /// </summary>
        public static bool isEmpty(string testo)
        {
            return string.IsNullOrWhiteSpace(testo);
        }

        // ---- text length (blanks count; null is "") ----

        public static bool LunghezzaTestoMax(string testo, int lunghezzaMassima)
        {
            return (testo ?? "").Length <= lunghezzaMassima;
        }

        public static bool LunghezzaTestoMin(string testo, int lunghezzaMinima)
        {
            return (testo ?? "").Length >= lunghezzaMinima;
        }

        public static bool LunghezzaTestoOK(string testo, int lunghezza)
        {
            return (testo ?? "").Length == lunghezza;
        }

        // ---- numbers ----

        /// <summary>
        /// Any number, sign and decimals allowed ("-3", "2,5", "2.5").
        /// </summary>
        public static bool ValoreNumerico(string testo)
        {
            return leggiNumero(testo, out _);
        }

        /// <summary>
        /// A number not below zero, decimals allowed.
        /// </summary>
        public static bool ValoreNumericoPositivo(string testo)
        {
            return leggiNumero(testo, out decimal valore) && valore >= 0;
        }

        /// <summary>
        /// A number, decimals allowed, not above the maximum.
        /// </summary>
        public static bool ValoreNumericoMax(string testo, int massimo)
        {
            return leggiNumero(testo, out decimal valore) && valore <= massimo;
        }

        /// <summary>
        /// A decimal number not below zero.
        /// </summary>
        public static bool ValoreFloatPositivo(string testo)
        {
            return leggiNumero(testo, out decimal valore) && valore >= 0;
        }

        /// <summary>
        /// A whole number, sign allowed, within the Int32 range.
        /// </summary>
        public static bool ValoreIntero(string testo)
        {
            return leggiIntero(testo, out _);
        }

        /// <summary>
        /// A whole number not below zero.
        /// </summary>
        public static bool ValoreInteroPositivo(string testo)
        {
            return leggiIntero(testo, out int valore) && valore >= 0;
        }

        /// <summary>
        /// A whole number above zero.
        /// </summary>
        public static bool ValoreInteroPositivoMaggioreDiZero(string testo)
        {
            return leggiIntero(testo, out int valore) && valore > 0;
        }

        /// <summary>
        /// The whole part of a quantity for display: "0" when it is negative, empty or not a
        /// number.
        /// </summary>
        public static string getInteroPositivo(string testo)
        {
            return leggiNumero(testo, out decimal valore) && valore > 0 ? decimal.Truncate(valore).ToString("0", italiano) : "0";
        }

        /// <summary>
        /// A quantity with up to three decimals for display (it-IT, "12,5"): "0" when it is
        /// negative, empty or not a number.
        /// </summary>
        public static string getInteroPositivoFloat(string testo)
        {
            return leggiNumero(testo, out decimal valore) && valore > 0 ? valore.ToString("0.###", italiano) : "0";
        }

        private static bool leggiNumero(string testo, out decimal valore)
        {
            valore = 0;
            return !isEmpty(testo)
                && decimal.TryParse(testo.Trim().Replace('.', ','), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, italiano, out valore);
        }

        private static bool leggiIntero(string testo, out int valore)
        {
            valore = 0;
            return !isEmpty(testo) && int.TryParse(testo.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out valore);
        }

        // ---- dates ----

        /// <summary>
        /// A date, with or without time (dd/MM/yyyy [HH:mm]).
        /// </summary>
        public static bool DataValida(string data)
        {
            return leggiData(data, out _);
        }

        /// <summary>
        /// A date written exactly as dd/MM/yyyy.
        /// </summary>
        public static bool DataValidaFormato(string data)
        {
            return DateTime.TryParseExact((data ?? "").Trim(), "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
        }

        /// <summary>
        /// Checks the date (its first word, so "dd/MM/yyyy HH:mm" is accepted too) and the time
        /// "hh:mm" (hours 0-23, minutes 0-59).
        /// </summary>
        public static string checkCorrettezzaDataOra(string data, string ora)
        {
            string soloData = (data ?? "").Trim().Split(' ')[0];
            if (!DataValidaFormato(soloData) && !leggiData(soloData, out _))
                return "Inserire una data valida nel formato 'gg/mm/aaaa'.";
            if (!Regex.IsMatch((ora ?? "").Trim(), "^([01]?[0-9]|2[0-3]):[0-5]?[0-9]$"))
                return "Inserire un'ora valida nel formato 'hh:mm' (ore da 0 a 23, minuti da 0 a 59).";
            return "";
        }

        /// <summary>
        /// Message when the date/time differs from the system time by more than 24 hours either
        /// way.
        /// </summary>
        public static string isMaggioreMinore24hDataOraOdierna(string dataOra)
        {
            if (!leggiData(dataOra, out DateTime valore)) return "Data o ora non valida.";
            if (Math.Abs((valore - DateTime.Now).TotalHours) > 24)
                return "La data impostata ha un valore che differisce di più di 24 ore da quella di sistema.";
            return "";
        }

        /// <summary>
        /// Message when the date/time is more than one hour after the system time.
        /// </summary>
        public static string isMaggiore1hDataOdierna(string dataOra)
        {
            if (!leggiData(dataOra, out DateTime valore)) return "Data o ora non valida.";
            DateTime adesso = DateTime.Now;
            if (valore > adesso.AddHours(1))
                return "La data impostata è successiva di oltre un'ora a quella di sistema: " + adesso.ToString("dd/MM/yyyy HH:mm", italiano);
            return "";
        }

        /// <summary>
        /// Message when the start date comes after the end date; the same day is allowed.
        /// </summary>
        public static string isIntervalloDate(string dataInizio, string dataFine)
        {
            if (!leggiData(dataInizio, out DateTime inizio)) return "Inserire una Data Inizio valida";
            if (!leggiData(dataFine, out DateTime fine)) return "Inserire una Data Fine valida";
            if (inizio > fine) return "La Data Inizio non può essere successiva alla Data Fine";
            return "";
        }

        /// <summary>
        /// Whole days from the first date to the second (times ignored): 1 for consecutive days,
        /// negative when the second comes first.
        /// </summary>
        public static int calcolaGiorniIntervallo(DateTime dataInizio, DateTime dataFine)
        {
            return (dataFine.Date - dataInizio.Date).Days;
        }

        private static bool leggiData(string testo, out DateTime valore)
        {
            valore = DateTime.MinValue;
            return !isEmpty(testo) && DateTime.TryParse(testo.Trim(), italiano, DateTimeStyles.AllowWhiteSpaces, out valore);
        }

        // ---- identifiers ----

        /// <summary>
        /// EU fleet register number: 3 letters then 9 digits (ITA000000000).
        /// </summary>
        public static bool isIRValido(string ir)
        {
            return Regex.IsMatch(ir ?? "", "^[A-Za-z]{3}[0-9]{9}$");
        }

        /// <summary>
        /// Radio call sign: 4 letters, then an optional fifth letter or digit (ABCD1).
        /// </summary>
        public static bool isRadioValido(string idRadio)
        {
            return Regex.IsMatch(idRadio ?? "", "^[A-Za-z]{4}[A-Za-z0-9]?$");
        }

        /// <summary>
        /// Postal code: digits only (the length is checked apart).
        /// </summary>
        public static bool Cap(string cap)
        {
            return Regex.IsMatch(cap ?? "", "^[0-9]+$");
        }

        /// <summary>
        /// The first six characters of the Italian fiscal code must be the codes of the surname
        /// and of the name: consonants, then vowels, then X up to three letters; a name with four
        /// or more consonants takes the 1st, 3rd and 4th. Accents, blanks and apostrophes are
        /// ignored.
        /// </summary>
        public static bool ControlloNomeCognomeCF(string cf, string nome, string cognome)
        {
            string codice = (cf ?? "").Trim().ToUpperInvariant();
            if (codice.Length < 6) return false;
            return codice.Substring(0, 6) == codiceCF(cognome, false) + codiceCF(nome, true);
        }

        private static string codiceCF(string testo, bool isNome)
        {
            string lettere = new string((testo ?? "").ToUpperInvariant().Normalize(NormalizationForm.FormD).Where(c => c >= 'A' && c <= 'Z').ToArray());
            string consonanti = new string(lettere.Where(c => "AEIOU".IndexOf(c) < 0).ToArray());
            string vocali = new string(lettere.Where(c => "AEIOU".IndexOf(c) >= 0).ToArray());
            if (isNome && consonanti.Length >= 4)
                return "" + consonanti[0] + consonanti[2] + consonanti[3];
            return (consonanti + vocali + "XXX").Substring(0, 3);
        }

        /// <summary>
        /// Port of a prior notice: the name and the port type are needed, and a name changed by
        /// hand must be searched and picked from the list again.
        /// </summary>
        public static string checkCorrettezzaPorto(string porto, string tipoPorto, bool isPortoModificato)
        {
            if (isEmpty(porto)) return "Inserire il porto.";
            if (isEmpty(tipoPorto)) return "Selezionare il tipo di porto.";
            if (isPortoModificato) return "Il porto è stato modificato: effettuare la ricerca e selezionarlo dall'elenco.";
            return "";
        }

        // ---- coordinates (degrees, minutes, seconds, hemisphere) ----

        /// <summary>
        /// Latitude 0-90 N/S and longitude 0-180 E/W, minutes and seconds 0-59, nothing beyond
        /// 90°00'00" or 180°00'00". Each part has the width at which the callers join it into
        /// DDMMSS + N/S and DDDMMSS + E/W: three digits for the longitude degrees, two for the rest.
        /// </summary>
        public static bool checkCorrettezzaCoordinateValue(string gradiLat, string minutiLat, string secondiLat, string orientLat,
                                                           string gradiLong, string minutiLong, string secondiLong, string orientLong)
        {
            return erroreCoordinate(gradiLat, minutiLat, secondiLat, orientLat, gradiLong, minutiLong, secondiLong, orientLong) == "";
        }

        /// <summary>
        /// The checks of checkCorrettezzaCoordinateValue on the screen's fields, with the message
        /// of the first wrong field.
        /// </summary>
        public static string checkCorrettezzaCoordinateNew(TextBox gradiLat, TextBox minutiLat, TextBox secondiLat, ComboBox orientLat,
                                                           TextBox gradiLong, TextBox minutiLong, TextBox secondiLong, ComboBox orientLong)
        {
            return erroreCoordinate(gradiLat.Text, minutiLat.Text, secondiLat.Text, orientLat.Text, gradiLong.Text, minutiLong.Text, secondiLong.Text, orientLong.Text);
        }

        /// <summary>
        /// As checkCorrettezzaCoordinateNew, and the position must also fall in a FAO area.
        /// </summary>
        public static string verificaCoordinateAree(TextBox gradiLat, TextBox minutiLat, TextBox secondiLat, ComboBox orientLat,
                                                    TextBox gradiLong, TextBox minutiLong, TextBox secondiLong, ComboBox orientLong)
        {
            string errore = checkCorrettezzaCoordinateNew(gradiLat, minutiLat, secondiLat, orientLat, gradiLong, minutiLong, secondiLong, orientLong);
            if (errore != "") return errore;

            // The parts already have the widths DL_PUNTI reads: DDMMSS + N/S and DDDMMSS + E/W.
            string lat = gradiLat.Text + minutiLat.Text + secondiLat.Text + orientLat.Text.Trim().ToUpperInvariant();
            string lg = gradiLong.Text + minutiLong.Text + secondiLong.Text + orientLong.Text.Trim().ToUpperInvariant();
            try
            {
                if (new DL_PUNTI().getFAOFromCoordinates(lat, lg) == null)
                    return "Le coordinate inserite non ricadono in nessuna zona FAO.";
            }
            catch (Exception ex)
            {
                return "Impossibile verificare la zona FAO delle coordinate: " + ex.Message;
            }
            return "";
        }

        private static string erroreCoordinate(string gradiLat, string minutiLat, string secondiLat, string orientLat,
                                               string gradiLong, string minutiLong, string secondiLong, string orientLong)
        {
            if (!parteCoordinata(gradiLat, 2, 90, out int gLat)) return "Inserire i gradi della latitudine con due cifre (da 00 a 90).";
            if (!parteCoordinata(minutiLat, 2, 59, out int mLat)) return "Inserire i minuti della latitudine con due cifre (da 00 a 59).";
            if (!parteCoordinata(secondiLat, 2, 59, out int sLat)) return "Inserire i secondi della latitudine con due cifre (da 00 a 59).";
            string oLat = (orientLat ?? "").Trim().ToUpperInvariant();
            if (oLat != "N" && oLat != "S") return "Selezionare l'orientamento della latitudine (N o S).";
            if (gLat == 90 && (mLat > 0 || sLat > 0)) return "La latitudine non può superare 90° 00' 00\".";

            if (!parteCoordinata(gradiLong, 3, 180, out int gLong)) return "Inserire i gradi della longitudine con tre cifre (da 000 a 180).";
            if (!parteCoordinata(minutiLong, 2, 59, out int mLong)) return "Inserire i minuti della longitudine con due cifre (da 00 a 59).";
            if (!parteCoordinata(secondiLong, 2, 59, out int sLong)) return "Inserire i secondi della longitudine con due cifre (da 00 a 59).";
            string oLong = (orientLong ?? "").Trim().ToUpperInvariant();
            if (oLong != "E" && oLong != "W") return "Selezionare l'orientamento della longitudine (E o W).";
            if (gLong == 180 && (mLong > 0 || sLong > 0)) return "La longitudine non può superare 180° 00' 00\".";
            return "";
        }

        private static bool parteCoordinata(string testo, int cifre, int massimo, out int valore)
        {
            valore = 0;
            return testo != null && testo.Length == cifre
                && int.TryParse(testo, NumberStyles.None, CultureInfo.InvariantCulture, out valore) && valore <= massimo;
        }
    }
}
