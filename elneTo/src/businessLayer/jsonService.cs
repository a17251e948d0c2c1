using elneTo.core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace elneTo.businessLayer
{
    public class JsonService
    {
        private readonly string _percorsoBase;

        public JsonService()
        {
            // Files are always saved under pathAPP, which is created at construction if missing.
            _percorsoBase = App.GB.pathAPP;
            // Crea la cartella se non esiste
            if (!Directory.Exists(_percorsoBase))
                Directory.CreateDirectory(_percorsoBase);
        }

        /// <summary>
        /// Salva una lista di oggetti DatoSbarco in formato JSON
        /// </summary>
        public bool SalvaComeJson(List<DatoSbarco> dati, string nomeFile = null)
        {
            // A null or empty nomeFile gets a timestamped name, for example
            // Sbarco_20240131_154500.json; two saves within the same second share that name and
            // the second replaces the first.
            try
            {
                // Genera nome file se non specificato
                if (string.IsNullOrEmpty(nomeFile))
                    nomeFile = $"Sbarco_{DateTime.Now:yyyyMMdd_HHmmss}.json";

                var percorsoCompleto = Path.Combine(_percorsoBase, nomeFile);

                // Any existing file with the same name is replaced.
                if (File.Exists(percorsoCompleto)) File.Delete(percorsoCompleto);
                // Serializza in JSON con formattazione indentata
                string jsonContent = JsonConvert.SerializeObject(dati, Formatting.Indented);

                // Salva su file
                File.WriteAllText(percorsoCompleto, jsonContent, Encoding.UTF8);

                return true;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"Errore salvataggio JSON: {ex.Message}{ex.Message}", "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return false;
            }
        }

        /// <summary>
        /// Carica dati da un file JSON in oggetti DatoSbarco
        /// </summary>
        public List<DatoSbarco> CaricaDaJson(string percorsoFile)
        {
            try
            {
                // Reads from percorsoFile as given, not from _percorsoBase, so any path can be
                // loaded.
                string jsonContent = File.ReadAllText(percorsoFile, Encoding.UTF8);
                // Callers cannot tell an empty list from a failed read: errors also return an
                // empty list, and a file that holds JSON null deserializes to null.
                return JsonConvert.DeserializeObject<List<DatoSbarco>>(jsonContent);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"Errore caricamento JSON: {ex.Message}{ex.Message}", "Errore", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return new List<DatoSbarco>();
            }
        }
    }
}
