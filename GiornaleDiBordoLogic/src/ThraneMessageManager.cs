/*
 * Holds the Thrane console command lines as UTF-8 bytes, ready to be written to the port.
 */
using System.Text;

namespace GiornaleBordoWinServ
{
    /// <summary>
    /// Comandi della console dell'antenna Thrane.
    /// </summary>
    public class ThraneMessageManager
    {
        /// <summary>
        /// Each command ends with CR LF so the console takes it as a complete line; this one sends
        /// the line end alone.
        /// </summary>
        public byte[] enter_command = Encoding.UTF8.GetBytes("\r\n");
        public byte[] st_c_command = Encoding.UTF8.GetBytes("st -c\r\n");
        public byte[] st_s_command = Encoding.UTF8.GetBytes("st -s\r\n");
        public byte[] st_n_command = Encoding.UTF8.GetBytes("st -n\r\n");
        public byte[] st_t_command = Encoding.UTF8.GetBytes("st -t\r\n");
        public byte[] se_fd_1_command = Encoding.UTF8.GetBytes("se -fd 1\r\n");
        public byte[] de_command = Encoding.UTF8.GetBytes("de GDBMSG.TXT\r\n");
    }
}
