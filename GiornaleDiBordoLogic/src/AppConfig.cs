using System;

namespace GiornaleDiBordoLogic
{
    /// <summary>
    /// Indica il file di configurazione della logica come configurazione del dominio. Le
    /// impostazioni sono lette da DllSettings con OpenMappedExeConfiguration sullo stesso file.
    /// </summary>
    public static class AppConfig
    {
        public static string Change(string path)
        {
            string precedente = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", path);
            return precedente;
        }
    }
}
