using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace gdbLib
{
    /// <summary>
    /// Fingerprint of this computer, stored as App.GB.chiaveHd and sent with every request and
    /// message: a hash of the processor id, the motherboard serial and the BIOS serial (read
    /// through WMI), with the machine name when none of them can be read. The same computer
    /// always gives the same value, as XXXX-XXXX-XXXX-XXXX-XXXX-XXXX-XXXX-XXXX.
    /// </summary>
    public static class FingerPrint
    {
        private static string valore;

        public static string Value()
        {
            if (valore == null)
            {
                string identificativi = LeggiWmi("Win32_Processor", "ProcessorId")
                                      + LeggiWmi("Win32_BaseBoard", "SerialNumber")
                                      + LeggiWmi("Win32_BIOS", "SerialNumber");
                if (identificativi.Trim().Length == 0)
                    identificativi = Environment.MachineName;

                byte[] hash;
                using (SHA256 sha = SHA256.Create())
                    hash = sha.ComputeHash(Encoding.UTF8.GetBytes(identificativi));

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < 16; i++)
                {
                    if (i > 0 && i % 2 == 0) sb.Append('-');
                    sb.Append(hash[i].ToString("X2"));
                }
                valore = sb.ToString();
            }
            return valore;
        }

        /// <summary>
        /// First non-empty value of the property in the WMI class, "" when WMI cannot give it.
        /// </summary>
        private static string LeggiWmi(string classe, string proprieta)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + proprieta + " FROM " + classe))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        string testo = Convert.ToString(obj[proprieta]);
                        if (!string.IsNullOrWhiteSpace(testo)) return testo.Trim();
                    }
                }
            }
            catch (Exception)
            {
            }
            return "";
        }
    }
}
