/*
 * Flattens a landing record of text fields into a list of strings, one per field, for CSV output.
 * DatoSbarco only carries the values. ToCSVValues fixes the column order and turns null into an
 * empty string. ToCSVValuesList applies it to each record in turn, giving one row per record.
 */
using System.Collections.Generic;

namespace elneTo.businessLayer
{
    /// <summary>
    /// Every field is a string, including weights, counts and factors, so neither this type nor its
    /// CSV conversion parses or formats numbers.
    /// </summary>
    public class DatoSbarco
    {
        public string NumeroRegistro { get; set; }
        public string Targa { get; set; }
        public string NomePeschereccio { get; set; }
        public string DataSbarco { get; set; }
        public string CodicePorto { get; set; }
        public string NomePorto { get; set; }
        public string IdentificativoViaggio { get; set; }
        public string CodiceSpecie { get; set; }
        public string DescrizioneSpecie { get; set; }
        public string NomeScientificoSpecie { get; set; }
        public string Peso { get; set; }
        public string NumeroEsemplari { get; set; }
        public string Sottotaglia { get; set; }
        public string CodiceAttrezzo { get; set; }
        public string DescrizioneAttrezzo { get; set; }
        public string ZonaFAO { get; set; }
        public string AreaGSA { get; set; }
        public string FattoreConversione { get; set; }
        public string PesoVivo { get; set; }
        public string CodiceCategoriaFreschezza { get; set; }
        public string DescrizioneCategoriaFreschezza { get; set; }
        public string CodiceStatoConservazione { get; set; }
        public string DescrizioneStatoConservazione { get; set; }
        public string CodicePresentazione { get; set; }
        public string DescrizionePresentazione { get; set; }
        public string CodiceTipoImballaggio { get; set; }
        public string DescrizioneTipoImballaggio { get; set; }
        public string NumeroConfezioni { get; set; }
        public string PesoMedio { get; set; }
        public string MetodoDiProduzione { get; set; }
        public string NonDestinatoConsumoUmano { get; set; }
        public string Partita { get; set; }
    }

    public static class DatoSbarcoExtensions
    {
        /// <summary>
        /// Returns the 32 properties in a fixed column order that differs from the declaration
        /// order: FattoreConversione and PesoVivo follow Peso directly and come before
        /// NumeroEsemplari. A header row used with these values must follow this list, not the
        /// property order.
        /// </summary>
        public static List<string> ToCSVValues(this DatoSbarco dato)
        {
            // A null record yields an empty list rather than 32 empty strings, so that row in
            // ToCSVValuesList is shorter than the others.
            if (dato == null)
                return new List<string>();

            // Because every property is a string, the ToString calls with InvariantCulture return
            // the stored text unchanged. Only the ?? fallback has an effect: it turns a null field
            // into "" so the column count stays at 32.
            return new List<string>()
            {
                dato.NumeroRegistro              ?? "",
                dato.Targa                       ?? "",
                dato.NomePeschereccio            ?? "",
                dato.DataSbarco                  ?? "",
                dato.CodicePorto                 ?? "",
                dato.NomePorto                   ?? "",
                dato.IdentificativoViaggio       ?? "",
                dato.CodiceSpecie                ?? "",
                dato.DescrizioneSpecie           ?? "",
                dato.NomeScientificoSpecie       ?? "",
                dato.Peso?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "",
                dato.FattoreConversione?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "",
                dato.PesoVivo?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "",
                dato.NumeroEsemplari?.ToString() ?? "",
                dato.Sottotaglia                 ?? "",
                dato.CodiceAttrezzo              ?? "",
                dato.DescrizioneAttrezzo         ?? "",
                dato.ZonaFAO                     ?? "",
                dato.AreaGSA                     ?? "",
                dato.CodiceCategoriaFreschezza   ?? "",
                dato.DescrizioneCategoriaFreschezza ?? "",
                dato.CodiceStatoConservazione    ?? "",
                dato.DescrizioneStatoConservazione ?? "",
                dato.CodicePresentazione         ?? "",
                dato.DescrizionePresentazione    ?? "",
                dato.CodiceTipoImballaggio       ?? "",
                dato.DescrizioneTipoImballaggio  ?? "",
                dato.NumeroConfezioni?.ToString() ?? "",
                dato.PesoMedio?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "",
                dato.MetodoDiProduzione?.ToString() ?? "",
                dato.NonDestinatoConsumoUmano?.ToString() ?? "",
                dato.Partita                     ?? ""
            };
        }

        /// <summary>
        /// Builds one value list per record, keeping the input order. A null list throws in the
        /// foreach, and a null element produces an empty row (see ToCSVValues).
        /// </summary>
        public static List<List<string>> ToCSVValuesList(this List<DatoSbarco> dati)
        {
            List<List<string>> result = new List<List<string>>();
            foreach (DatoSbarco dato in dati)
            {
                result.Add(dato.ToCSVValues());
            }
            return result;
        }
    }


}
