// Stands in for CefSharp's Cef (process-wide start of the Chromium engine, not served) and
// CefSharp.Wpf.CefSettings: the members elneTo's browser windows call.
namespace CefSharp
{
    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static string Locale { get; private set; }

        /// <summary>Starts the engine once per process with the given settings.</summary>
        public static bool Initialize(CefSharp.Wpf.CefSettings settings)
        {
            if (IsInitialized) return false;
            Locale = settings.Locale;
            IsInitialized = true;
            return true;
        }
    }
}

namespace CefSharp.Wpf
{
    public class CefSettings
    {
        public string Locale { get; set; } = "en-US";
    }
}
