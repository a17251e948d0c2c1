using System.Windows.Controls;

namespace elneTo.core
{
    /// <summary>
    /// Navigazione tra le schermate. La view state richiesta (un valore di Resources.path, es.
    /// "GDB.OPERAZIONI") va in App.GB.ViewState; il Loader messo nella pagina carica poi i
    /// controlli del file webpart di quella view state (Webpart.getWebPartbyViewState_STATIC).
    /// </summary>
    public class ViewState
    {
        private static ViewState istanza;

        private ViewState()
        {
        }

        public static ViewState getInstance()
        {
            if (istanza == null)
                istanza = new ViewState();
            return istanza;
        }

        /// <summary>
        /// sessionstate ("GDB") e param ("vs=") sono passati da tutte le schermate e non cambiano
        /// la schermata caricata.
        /// </summary>
        public void getViewState_STATIC(string page, string sessionstate, string param, Page control)
        {
            App.GB.ViewState = page;
            new Webpart().LoadLoader(control);
        }

        /// <summary>
        /// Come sopra, e conserva in App.GB.us il controllo passato.
        /// </summary>
        public void getViewState_STATIC(string page, string sessionstate, string param, Page control, UserControl us)
        {
            App.GB.us = us;
            getViewState_STATIC(page, sessionstate, param, control);
        }
    }
}
