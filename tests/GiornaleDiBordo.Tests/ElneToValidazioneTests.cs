/*
 * Unit checks of the static validators behind V, grouped by kind of input: numbers, text lengths
 * and XML escaping, dates and times, ship, radio and postal codes, coordinates, the fiscal code
 * against name and surname, and the port. Each validator is called directly on literal strings and
 * needs no setup. Most return a bool, while the date, interval and port checks return an Italian
 * message that is empty when the input passes. The tests built on DateTime.Now depend on the
 * machine's clock.
 */
using System;
using System.Globalization;
using Xunit;
using V = elneTo.dataLayer.businessLayer.Utility_di_validazione;

namespace GiornaleDiBordo.Tests
{
    /// <summary>
    /// The checks that elneTo's screens run on typed values before a declaration is stored, one
    /// test per family of rules.
    /// </summary>
    public class ElneToValidazioneTests
    {
        /// <summary>
        /// Time-relative inputs are written as dd/MM/yyyy HH:mm in Italian form, the shape the date
        /// validators read.
        /// </summary>
        private static readonly CultureInfo italiano = new CultureInfo("it-IT");

        [Fact]
        public void Numeri()
        {
            // Comma and point both work as the decimal separator and outer spaces are tolerated;
            // each input is also the failure message.
            foreach (string s in new[] { "12", " 12 ", "2,5", "2.5", "-3", "0" }) Assert.True(V.ValoreNumerico(s), s);
            foreach (string s in new[] { "", null, "abc", "1,2,3", "12kg" }) Assert.False(V.ValoreNumerico(s), s ?? "null");
            Assert.True(V.ValoreNumericoPositivo("0,5"));
            Assert.False(V.ValoreNumericoPositivo("-0,5"));
            // The maximum is inclusive: 100 against 100 passes, 100,1 fails.
            Assert.True(V.ValoreNumericoMax("100", 100));
            Assert.False(V.ValoreNumericoMax("100,1", 100));
            Assert.True(V.ValoreFloatPositivo("12.345"));
            Assert.False(V.ValoreFloatPositivo("-1"));

            // Integers must fit Int32, so 99999999999 (above 2147483647) fails, as does any
            // decimal part.
            Assert.True(V.ValoreIntero("-7"));
            Assert.False(V.ValoreIntero("7,5"));
            Assert.False(V.ValoreIntero("99999999999"));
            // Zero counts as positive here; only the MaggioreDiZero variant rejects it.
            Assert.True(V.ValoreInteroPositivo("0"));
            Assert.False(V.ValoreInteroPositivo("-1"));
            Assert.True(V.ValoreInteroPositivoMaggioreDiZero("1"));
            Assert.False(V.ValoreInteroPositivoMaggioreDiZero("0"));

            // getInteroPositivo truncates rather than rounds (12,9 gives 12) and turns negatives
            // into 0.
            Assert.Equal("12", V.getInteroPositivo("12,9"));
            Assert.Equal("0", V.getInteroPositivo("-4"));
            // getInteroPositivoFloat reads a point, writes a comma, keeps three decimals (0,1254
            // gives 0,125) and gives 0 for non-numbers.
            Assert.Equal("12,5", V.getInteroPositivoFloat("12.5"));
            Assert.Equal("0,125", V.getInteroPositivoFloat("0,1254"));
            Assert.Equal("0", V.getInteroPositivoFloat("x"));
        }

        [Fact]
        public void TestiLunghezzeEXml()
        {
            // Null and whitespace-only text count as empty; a letter among spaces does not.
            Assert.True(V.isEmpty(null));
            Assert.True(V.isEmpty("  "));
            Assert.False(V.isEmpty(" a "));
            Assert.True(V.LunghezzaTestoMax("abcde", 5));
            Assert.False(V.LunghezzaTestoMax("abcdef", 5));
            Assert.True(V.LunghezzaTestoMax(null, 0));
            // LunghezzaTestoMin counts trailing spaces, so "ab " reaches 3.
            Assert.True(V.LunghezzaTestoMin("ab ", 3));
            Assert.False(V.LunghezzaTestoMin("ab", 3));
            Assert.True(V.LunghezzaTestoOK("12345", 5));
            Assert.False(V.LunghezzaTestoOK("1234", 5));
            // All five XML special characters become entities; null becomes an empty string.
            Assert.Equal("Pesce &amp; &lt;cozze&gt; &quot;d&apos;Italia&quot;", V.SostituisciCaratteriNonPermessiXml("Pesce & <cozze> \"d'Italia\""));
            Assert.Equal("", V.SostituisciCaratteriNonPermessiXml(null));
        }

        [Fact]
        public void DateEOre()
        {
            // DataValida knows leap years and also accepts a date followed by a time;
            // DataValidaFormato further demands two-digit day and month.
            Assert.True(V.DataValida("29/02/2024"));
            Assert.True(V.DataValida("01/03/2024 14:30"));
            Assert.False(V.DataValida("29/02/2023"));
            Assert.False(V.DataValida("32/01/2024"));
            Assert.True(V.DataValidaFormato("01/03/2024"));
            Assert.False(V.DataValidaFormato("1/3/2024"));

            // The time is checked on its own and may have single-digit parts (0:5); hours run
            // 0–23, minutes 0–59, and 31 April is refused.
            Assert.Equal("", V.checkCorrettezzaDataOra("01/03/2024 14:30", "14:30"));
            Assert.Equal("", V.checkCorrettezzaDataOra("01/03/2024", "0:5"));
            Assert.StartsWith("Inserire una data valida", V.checkCorrettezzaDataOra("31/04/2024", "10:00"));
            Assert.StartsWith("Inserire un'ora valida", V.checkCorrettezzaDataOra("01/03/2024", "24:00"));
            Assert.StartsWith("Inserire un'ora valida", V.checkCorrettezzaDataOra("01/03/2024", "12:60"));

            DateTime adesso = DateTime.Now;
            // A moment within 24 hours of now, past or future, passes; 25 hours either way fails,
            // the margin covering the seconds lost in formatting.
            Assert.Equal("", V.isMaggioreMinore24hDataOraOdierna(adesso.AddHours(-23).ToString("dd/MM/yyyy HH:mm", italiano)));
            Assert.NotEqual("", V.isMaggioreMinore24hDataOraOdierna(adesso.AddHours(-25).ToString("dd/MM/yyyy HH:mm", italiano)));
            Assert.NotEqual("", V.isMaggioreMinore24hDataOraOdierna(adesso.AddHours(25).ToString("dd/MM/yyyy HH:mm", italiano)));
            // Only times more than an hour ahead fail: 50 minutes ahead and ten days back pass.
            Assert.Equal("", V.isMaggiore1hDataOdierna(adesso.AddMinutes(50).ToString("dd/MM/yyyy HH:mm", italiano)));
            Assert.Equal("", V.isMaggiore1hDataOdierna(adesso.AddDays(-10).ToString("dd/MM/yyyy HH:mm", italiano)));
            Assert.NotEqual("", V.isMaggiore1hDataOdierna(adesso.AddMinutes(70).ToString("dd/MM/yyyy HH:mm", italiano)));

            Assert.Equal("", V.isIntervalloDate("01/03/2024", "01/03/2024"));
            Assert.Equal("La Data Inizio non può essere successiva alla Data Fine", V.isIntervalloDate("02/03/2024", "01/03/2024"));
            Assert.Equal("Inserire una Data Fine valida", V.isIntervalloDate("01/03/2024", ""));
            // calcolaGiorniIntervallo counts calendar days: two minutes across midnight give 1,
            // and 1 March back to 28 February 2024 gives -2 because of 29 February.
            Assert.Equal(1, V.calcolaGiorniIntervallo(new DateTime(2024, 2, 28, 23, 59, 0), new DateTime(2024, 2, 29, 0, 1, 0)));
            Assert.Equal(-2, V.calcolaGiorniIntervallo(new DateTime(2024, 3, 1), new DateTime(2024, 2, 28)));
        }

        [Fact]
        public void CodiciNaveRadioECap()
        {
            // ITA plus exactly nine digits, twelve characters in all.
            Assert.True(V.isIRValido("ITA000012345"));
            Assert.False(V.isIRValido("IT0000012345"));
            Assert.False(V.isIRValido("ITA00001234"));
            Assert.False(V.isIRValido("ITA0000123456"));
            // Four letters pass with or without a trailing digit; a digit in fourth place or six
            // letters fail.
            Assert.True(V.isRadioValido("IABC"));
            Assert.True(V.isRadioValido("IABC2"));
            Assert.False(V.isRadioValido("IAB2"));
            Assert.False(V.isRadioValido("IABCDE"));
            Assert.True(V.Cap("00197"));
            Assert.False(V.Cap("00 197"));
            Assert.False(V.Cap(""));
        }

        [Fact]
        public void Coordinate()
        {
            // Hemisphere letters are case-insensitive and the limits inclusive: 90°00'00" and
            // 180°00'00" pass, one second more fails.
            Assert.True(V.checkCorrettezzaCoordinateValue("43", "30", "00", "N", "014", "06", "00", "E"));
            Assert.True(V.checkCorrettezzaCoordinateValue("90", "00", "00", "s", "180", "00", "00", "w"));
            Assert.False(V.checkCorrettezzaCoordinateValue("90", "00", "01", "N", "013", "30", "00", "E"));
            Assert.False(V.checkCorrettezzaCoordinateValue("91", "00", "00", "N", "013", "30", "00", "E"));
            Assert.False(V.checkCorrettezzaCoordinateValue("43", "60", "00", "N", "013", "30", "00", "E"));
            Assert.False(V.checkCorrettezzaCoordinateValue("43", "07", "", "N", "013", "30", "00", "E"));
            // A longitude letter on the latitude, or the reverse, fails.
            Assert.False(V.checkCorrettezzaCoordinateValue("43", "07", "00", "E", "013", "30", "00", "E"));
            Assert.False(V.checkCorrettezzaCoordinateValue("43", "07", "00", "N", "180", "00", "01", "E"));
            Assert.False(V.checkCorrettezzaCoordinateValue("43", "07", "00", "N", "013", "-1", "00", "E"));
            Assert.False(V.checkCorrettezzaCoordinateValue("43", "07", "00", "N", "013", "30", "00", "N"));
            Assert.False(V.checkCorrettezzaCoordinateValue("4,", "07", "00", "N", "013", "30", "00", "E"));
            // Each part at the width DL_PUNTI reads: DDMMSS + N/S, DDDMMSS + E/W.
            Assert.False(V.checkCorrettezzaCoordinateValue("43", "30", "00", "N", "14", "06", "00", "E"));
            Assert.False(V.checkCorrettezzaCoordinateValue("43", "5", "00", "N", "014", "06", "00", "E"));
            Assert.False(V.checkCorrettezzaCoordinateValue("43", "30", "0", "N", "014", "06", "00", "E"));
            Assert.False(V.checkCorrettezzaCoordinateValue(" 43", "30", "00", "N", "014", "06", "00", "E"));
        }

        [Fact]
        public void CodiceFiscale_NomeECognome()
        {
            Assert.True(V.ControlloNomeCognomeCF("RSSMRA80A01H501U", "Mario", "Rossi"));
            Assert.True(V.ControlloNomeCognomeCF("rssmra80a01h501u", "mario", "rossi"));
            // By the fiscal code rules a short surname is padded with X (FOX) and a name with four
            // or more consonants takes the first, third and fourth (GFR).
            Assert.True(V.ControlloNomeCognomeCF("FOXGFR70B02F205X", "Gianfranco", "Fo"));
            // Accents and apostrophes are ignored; a code too short for six letters returns false
            // rather than throwing.
            Assert.True(V.ControlloNomeCognomeCF("DLCNCL75C03L219Y", "Nicolò", "D'Alicò"));
            Assert.False(V.ControlloNomeCognomeCF("RSSMRA80A01H501U", "Luca", "Rossi"));
            Assert.False(V.ControlloNomeCognomeCF("RSSMRA80A01H501U", "Mario", "Bianchi"));
            Assert.False(V.ControlloNomeCognomeCF("RSSM", "Mario", "Rossi"));
        }

        [Fact]
        public void Porto()
        {
            Assert.Equal("", V.checkCorrettezzaPorto("Ancona", "PITA", false));
            Assert.Equal("Inserire il porto.", V.checkCorrettezzaPorto(" ", "PITA", false));
            Assert.Equal("Selezionare il tipo di porto.", V.checkCorrettezzaPorto("Ancona", "", false));
            // With the third argument true a change warning is returned even when port and type
            // are filled.
            Assert.StartsWith("Il porto è stato modificato", V.checkCorrettezzaPorto("Ancona", "PITA", true));
        }
    }
}
