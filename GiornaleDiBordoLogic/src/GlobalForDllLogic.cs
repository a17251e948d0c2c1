using System;
using System.Collections;
using System.Text;

namespace GiornaleBordoWinServ
{
    /// <summary>
    /// Dati condivisi dalla logica: la tabella CODICE_LES -> CODICE_SAC letta da MV2JSTAZ, da
    /// impostare prima di creare il ThraneManager.
    /// </summary>
    public static class GlobalForDllLogic
    {
        public static Hashtable ThraneSacLesTable;
    }

    public static class GlobalRoutineForDlllogic
    {
        /// <summary>
        /// Divide la risposta dell'antenna in righe; le righe vuote in coda non sono restituite,
        /// così l'ultima riga è il prompt quando c'è.
        /// </summary>
        public static string[] GetRows(byte[] risposta)
        {
            if (risposta == null || risposta.Length == 0) return new string[0];
            string[] righe = Encoding.UTF8.GetString(risposta).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            int n = righe.Length;
            while (n > 0 && righe[n - 1].Trim().Length == 0) n--;
            string[] ret = new string[n];
            Array.Copy(righe, ret, n);
            return ret;
        }
    }
}
