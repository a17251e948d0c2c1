namespace elneTo.businessLayer
{
    partial class Utility
    {
        /// <summary>
        /// Events recorded by Log.LogEvent. Each value is the tipo_evento code stored in
        /// MV2J_LOG_ACCENSIONI (SPEGNIMENTO = 0, ACCENSIONE = 1, GPS_OFF = 2, GPS_ON = 3).
        /// </summary>
        public enum logType
        {
            CHIUSURA = 0
        }
    }
}
