/*
 * Reads SQL text shipped with the application and returns it as a string or a line array. The text
 * can come from a fixed WPF pack resource, from a file under a relative "sql" folder, or from an
 * embedded manifest resource named "elneTo.sql." plus the given file name.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace elneTo.core;

public class sqlString
{
    /// <summary>
    /// param1 is not used. The same fixed pack URI is always read.
    /// </summary>
    public string getSqlStringFromPackResource(string param1)
    {
        Stream stream = Application.GetResourceStream(new Uri("gdb;component/sql/sqlString.sql", UriKind.RelativeOrAbsolute)).Stream;
        TextReader tr = new StreamReader(stream);
        return tr.ReadToEnd();
    }

    public string getSqlStringFromFile(string param1)
    {
        string tmp;
        // The path is relative to the current working directory, not the executable's folder. A
        // missing file throws from StreamReader.
        using (StreamReader sr = new StreamReader("sql\\" + param1))
        {
            tmp = sr.ReadToEnd();
        }

        return tmp;
    }

    public string getSqlString(string param1)
    {
        // Resource name is "elneTo.sql." plus the file name, e.g. "select.sql" gives
        // "elneTo.sql.select.sql". A missing resource is logged and shown, and an empty string is
        // returned.
        string rName = "elneTo.sql." + param1;
        Assembly assembly = Assembly.GetExecutingAssembly();
        using (Stream stream = assembly.GetManifestResourceStream(rName))
        {
            if (stream == null)
            {
                Log.LogWrite("La risorsa non è stata trovata " + param1, Log.logType.error, "", "");
                MessageBoxEx.Show("La risorsa non è stata trovata " + param1, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                return string.Empty;
            }

            using (StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// Same lookup as getSqlString. A missing resource gives an empty array instead of an empty
    /// string.
    /// </summary>
    public string[] getSqlStringLines(string param1)
    {
        string rName = "elneTo.sql." + param1;
        Assembly assembly = Assembly.GetExecutingAssembly();
        using (Stream stream = assembly.GetManifestResourceStream(rName))
        {
            if (stream == null)
            {
                Log.LogWrite("La risorsa non è stata trovata " + param1, Log.logType.error, "", "");
                MessageBoxEx.Show("La risorsa non è stata trovata " + param1, "Errore", MessageBoxButton.OK, MessageBoxImage.Warning, TextAlignment.Center);
                return new string[0];
            }

            using (StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8))
            {
                // Splits only on '\n', so CRLF text keeps a trailing '\r' on each line. A final
                // newline adds an empty last element: "a\r\nb\n" gives "a\r", "b" and "".
                return sr.ReadToEnd().Split('\n');
            }
        }
    }
}
