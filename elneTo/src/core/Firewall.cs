using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace elneTo.core
{
    /// <summary>
    /// Windows Firewall rules bound to a program, through netsh advfirewall.
    /// </summary>
    public class Firewall
    {
        /// <summary>
        /// With fix false, err receives the names of the rules whose program is exe, one a line
        /// ("" when there is none). With fix true those rules are deleted and err receives netsh's
        /// answer. Returns false when netsh fails; err then holds its message.
        /// </summary>
        public bool VerificaFirewallRules(string exe, bool fix, out string err)
        {
            err = "";
            try
            {
                string output;
                if (fix)
                {
                    if (Netsh("advfirewall firewall delete rule name=all program=\"" + exe + "\"", out output) != 0)
                    {
                        err = output.Trim();
                        return false;
                    }
                    err = output.Trim();
                    return true;
                }

                if (Netsh("advfirewall firewall show rule name=all verbose", out output) != 0)
                {
                    err = output.Trim();
                    return false;
                }

                // The output is one block per rule, separated by blank lines: the first line holds
                // the rule name ("Rule Name:" / "Nome regola:"), another the program's full path.
                List<string> regole = new List<string>();
                string[] blocchi = output.Replace("\r\n", "\n").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string blocco in blocchi)
                {
                    if (blocco.IndexOf(exe, StringComparison.OrdinalIgnoreCase) < 0)
                        continue;
                    string primaRiga = blocco.Trim().Split('\n')[0];
                    int dp = primaRiga.IndexOf(':');
                    string nome = (dp >= 0 ? primaRiga.Substring(dp + 1) : primaRiga).Trim();
                    if (!regole.Contains(nome))
                        regole.Add(nome);
                }
                err = string.Join("\n", regole);
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        private static int Netsh(string arguments, out string output)
        {
            ProcessStartInfo psi = new ProcessStartInfo("netsh", arguments);
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            // netsh writes in the console (OEM) code page.
            psi.StandardOutputEncoding = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
            using (Process p = Process.Start(psi))
            {
                string stdout = p.StandardOutput.ReadToEnd();
                string stderr = p.StandardError.ReadToEnd();
                p.WaitForExit();
                output = stdout + stderr;
                return p.ExitCode;
            }
        }
    }
}
