/*
 * Turns a list of landing records into a semicolon-separated UTF-8 CSV with a fixed header row.
 * The CSV is first written to GiornaleDiBordo.csv in the configured CSV folder and then copied to
 * the caller's path. Each record supplies its own ordered column values through ToCSVValues;
 * CostruisciRigaCSV joins them, and FormattaValoreCSV quotes any field that would break the row.
 * The single-record method wraps its argument in a one-item list and reuses the list export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using elneTo.core;

namespace elneTo.businessLayer
{
    // Classe di servizio per l'esportazione CSV
    public class EsportazioneCSV
    {
        /// <summary>
        /// Quotes a field only when it holds the separator, a double quote or a line break, and
        /// doubles any inner quotes. For example, ab"c;d becomes "ab""c;d", while plain text passes
        /// through unchanged.
        /// </summary>
        private string FormattaValoreCSV(string valore)
        {
            // Null and empty both become an empty field, so a missing value still keeps its column
            // position.
            if (string.IsNullOrEmpty(valore))
                return "";

            // Se il valore contiene caratteri speciali, racchiudilo tra virgolette
            if (valore.Contains(";") || valore.Contains("\"") || valore.Contains("\n") || valore.Contains("\r"))
            {
                // Doppi apici nel testo vanno raddoppiati
                valore = valore.Replace("\"", "\"\"");
                return $"\"{valore}\"";
            }

            return valore;
        }

        private string CostruisciRigaCSV(List<string> valori)
        {
            // Values keep their list order; for example, ["a", "b;c", null] yields a;"b;c"; with
            // the null as a trailing empty field.
            return string.Join(";", valori.Select(v => FormattaValoreCSV(v)));
        }

        public bool EsportaDatiSbarco(List<DatoSbarco> dati, string percorsoFile)
        {
            // The data is always built in this fixed file and copied to percorsoFile only
            // afterwards, so a working copy stays in the CSV folder.
            string percorsoCSV = Path.Combine(App.GB.pathCSV, "GiornaleDiBordo.csv");

            if (!Directory.Exists(App.GB.pathCSV))
                Directory.CreateDirectory(App.GB.pathCSV);

            try
            {
                // Intestazioni colonne CSV
                string intestazioni = "Numero registro;Targa;Nome peschereccio;Data sbarco;Codice porto;Nome porto;Identificativo viaggio;Codice specie;" +
                                      "Descrizione specie;Nome scientifico specie;Peso;Fattore conversione;Peso vivo;Numero esemplari;Sottotaglia;" +
                                      "Codice attrezzo;Descrizione attrezzo;Zona FAO;Area GSA;Codice categoria freschezza;" +
                                      "Descrizione categoria freschezza;Codice stato conservazione;Descrizione stato conservazione;" +
                                      "Codice presentazione;Descrizione presentazione;Codice tipo imballaggio;Descrizione tipo imballaggio;" +
                                      "Numero confezioni;Peso medio;Metodo di produzione;Non Destinato a consumo umano;Partita;";

                // Delete the output file name if it already exists.
                if (File.Exists(percorsoCSV)) File.Delete(percorsoCSV);
                // Create the file and write the text content to it.
                using (StreamWriter writer = new StreamWriter(percorsoCSV, false, Encoding.UTF8))
                {
                    // Scrivi intestazioni
                    writer.WriteLine(intestazioni);

                    // Scrivi dati
                    foreach (var dato in dati)
                    {
                        // Column order comes from ToCSVValues and has to match the header above,
                        // since nothing here compares the counts.
                        var valori = dato.ToCSVValues();
                        var riga = CostruisciRigaCSV(valori);
                        writer.WriteLine(riga);
                    }
                }

                // The destination is removed first because File.Copy without the overwrite flag
                // throws when the target already exists.
                if (File.Exists(percorsoCSV))
                {
                    File.Delete(percorsoFile);
                    File.Copy(percorsoCSV, percorsoFile);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any I/O failure inside the try, including the final copy, is shown to the user
                // and reported as false instead of being thrown.
                MessageBoxEx.Show($"Errore esportazione CSV: {ex.Message}{ex.Message}", "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return false;
            }
        }

        public bool EsportaDatoSbarco(DatoSbarco dato, string percorsoFile)
        {
            return EsportaDatiSbarco(new List<DatoSbarco> { dato }, percorsoFile);
        }
    }
}
