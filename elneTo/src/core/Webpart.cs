/*
 * Swaps screens inside the main page and configures its shared header.
 * getWebPartbyViewState_STATIC takes a dotted view state, reads the embedded XML "webpart.<second
 * part>.xml", and for each "dati" entry calls loadControl. loadControl creates the named control
 * by reflection and places it in the ContentControl named by PlaceHolder. Creating the control
 * runs its constructor, which in this program subscribes to the main view's commands and calls
 * SetupPagina to set buttons, margins and title. After each load, loadControl records the control
 * in App.GB.controlloCaricato, retitles the window and forces it-IT culture.
 * webparts_list_viewstate separately fills an XML request template with a view state and an
 * application name.
 */
namespace elneTo.core
{
    using elneTo.components;
    using elneTo.dataLayer;
    using elneTo.Resources;
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Xml.Linq;

    /// <summary>
    /// Summary description for Webpart
    /// </summary>
    public class Webpart
    {
        public string xmlOutput;
        /// <summary>
        /// The page searched by FindName for placeholders. getWebPartbyViewState_STATIC and
        /// LoadLoader set it, and loadControl needs it set before it runs.
        /// </summary>
        public Page myPageInstance = null;


        /// <summary>
        /// Loads the template from inputMessages.xmlDIR and fills parametri/viewstate and
        /// parametri/applicazione. It returns the document as text with an ISO-8859-1 declaration.
        /// The template must contain both elements, or Element returns null and the assignment
        /// throws.
        /// </summary>
        public string webparts_list_viewstate(string viewstate, string applicazione)
        {
            string strOutput = "";
            string xmlDirPath = inputMessages.xmlDIR;
            XDocument strXML = XDocument.Load(xmlDirPath + "/" + inputMessages.im_webpart_list_viewstate);

            // The root namespace is captured first, because RemoveNamespace moves every element
            // into no namespace. Removing it lets the unqualified Element lookups below match.
            string uri = strXML.Root.Name.Namespace.NamespaceName;
            // Remove namespace from strXML
            RemoveNamespace(strXML);

            // Imposta i parametri passati alla pagina
            strXML.Root.Element("parametri").Element("viewstate").Value = viewstate;
            strXML.Root.Element("parametri").Element("applicazione").Value = applicazione;

            // Aggiunge il namespace al documento
            XNamespace ns = uri;
            // XDocument.Descendants includes the root, so every element, root included, goes back
            // into the captured namespace. It is then written as the default namespace.
            foreach (XElement e in strXML.Descendants())
            {
                e.Name = ns + e.Name.LocalName;
            }
            // The declaration is added by hand because XDocument.ToString omits it. The encoding
            // named there is only text; the returned string itself is not encoded.
            strOutput = "<?xml version='1.0' encoding='iso-8859-1'?>";
            strOutput += strXML.ToString();

            return strOutput;
        }
        /// <summary>
        /// Works in place and returns the same document. Element names lose their namespace. Among
        /// attributes, xmlns declarations are dropped (ReplaceAttributes ignores the nulls),
        /// prefixed attributes are renamed to their local name with the same value, and plain ones
        /// are kept. If two attributes end up with the same local name, ReplaceAttributes throws.
        /// </summary>
        public static XDocument RemoveNamespace(XDocument xDocument)
        {
            foreach (XElement e in xDocument.Root.DescendantsAndSelf())
            {
                if (e.Name.Namespace != XNamespace.None)
                    e.Name = XNamespace.None.GetName(e.Name.LocalName);

                if (e.Attributes().Where(a => a.IsNamespaceDeclaration || a.Name.Namespace != XNamespace.None).Any())
                    e.ReplaceAttributes(from a in e.Attributes()
                                        select a.IsNamespaceDeclaration ? null :
                                        a.Name.Namespace != XNamespace.None ? new XAttribute(XNamespace.None.GetName(a.Name.LocalName), a.Value) :
                                        a);
            }
            return xDocument;
        }

        /// <summary>
        /// One "dati" entry of a webpart configuration file. component holds the full type name
        /// read from the "page" element.
        /// </summary>
        public class NewsItem
        {
            public string PlaceHolder { get; set; }
            public string webPart { get; set; }
            public string component { get; set; }
        }

        /// <summary>
        /// Every failure is only logged, and the method always returns an empty string. Controls
        /// placed before a failure stay on the page.
        /// </summary>
        public string getWebPartbyViewState_STATIC(string viewstate, string applicazione, Page pageInstance)
        {
            /* Carica le pagine e le web part associate tramite file di configurazione webpart.nome_pagina.xml

          * */

            try
            {

                Log.LogWrite("Carica view: " + viewstate, Log.logType.info);
                myPageInstance = pageInstance;

                // The view state needs at least one dot. For "X.Y" the file "webpart.Y.xml" is
                // loaded, and a string without a dot throws into the catch.
                string[] vs = viewstate.Split('.');
                XDocument strXML = LoadXmlResource("webpart." + vs[1] + ".xml");


                if (strXML != null)
                {
                    // Parsing the text gives an independent copy, so RemoveNamespace does not
                    // change the document LoadXmlResource returned.
                    XDocument doc = XDocument.Parse(strXML.ToString());
                    RemoveNamespace(doc);

                    // The query is lazy. Each "dati" element is read inside the foreach, and a
                    // missing PlaceHolder, webPart or page child throws there.
                    var responses = from x in doc.Descendants("dati")
                                    select new NewsItem()
                                    {
                                        PlaceHolder = x.Element("PlaceHolder").Value,
                                        webPart = x.Element("webPart").Value,
                                        component = x.Element("page").Value
                                    };


                    // Entries load in file order. Two entries for the same placeholder leave only
                    // the last control in it.
                    foreach (var response in responses)
                    {

                        loadControl(response.component, response.PlaceHolder);
                    }

                }
                else
                {
                    Log.LogWrite("Errore: page null " + vs[1] + " ", Log.logType.info);
                    MessageBoxEx.Show("Errore apertura pagina " + vs[1], "Errore", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center);
                }

            }
            catch (Exception ex)
            {
                Log.LogWrite(ex.Message + viewstate, Log.logType.error);
            }

            // Return the XML
            return "";

        }

        /// <summary>
        /// Placeholders named ContentCanvasStatusBar are skipped. Any other name must resolve
        /// through FindName to a ContentControl on myPageInstance, or the code below throws.
        /// </summary>
        public void loadControl(string nomeControllo, string placeHolder)
        {
            Log.LogWrite("Carica controllo: " + nomeControllo, Log.logType.info);
            if (placeHolder == "ContentCanvasStatusBar")
            {
                // Webpart statusbar non gestito
            }
            else
            {
                var ph = ((ContentControl)myPageInstance.FindName(placeHolder));


                // LiberaControlloEventi is called on the main view before the old content is
                // cleared. This happens only when the placeholder already holds something.
                if (ph.Content != null)
                {
                    ((Views.MainView)App.GB.pagina).LiberaControlloEventi();
                    ph.Content = null;
                }

                // The name must be a full type name in this assembly. An unknown name gives null,
                // and CreateInstance then throws.
                Type NwType = Assembly.GetExecutingAssembly().GetType(nomeControllo);

                // The control's constructor runs here, before it is placed. The saved reference
                // below casts it to UserControl, so the type must derive from it.
                UIElement control = (UIElement)Activator.CreateInstance(NwType);
                ph.Content = control;

                // Salvo il riferimento al controllo caricato di recente per gestirne anche dopo gli eventi
                App.GB.controlloCaricato = (UserControl)control;

                string ambiente = "";
                // Only the exact text "Pre-Esercizio" shows PRE-ESERCIZIO. Any other value,
                // including empty, shows ESERCIZIO.
                if (App.GB.ambiente == "Pre-Esercizio")
                {
                    ambiente +=   " | (PRE-ESERCIZIO)" ;
                }
                else
                {
                    ambiente += " | (ESERCIZIO)";
                }
                Application.Current.MainWindow.Title = "Giornale di Bordo | ver. " + App.GB.versioneSoftware + " " + ambiente;


                // This runs after every load, so later culture-dependent formatting, such as
                // ToShortDateString in the loaded controls, uses Italian formats.
                ImpostaCulturaItaliana();

            }

        }

        /// <summary>
        /// Sets both the current thread and the defaults that new threads in the application domain
        /// start with.
        /// </summary>
        private static void ImpostaCulturaItaliana()
        {
            // Imposta il tutto su Italiano
            var culture = new CultureInfo("it-IT");
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

        }

        /// <summary>
        /// Shows the elneTo.components.Loader control in ContentCanvasMain. Unlike loadControl, it
        /// does not update App.GB.controlloCaricato or the window title.
        /// </summary>
        public void LoadLoader(Page pageInstance)
        {
            Log.LogWrite("Carica il loader in ContentCanvasMain", Log.logType.info);
            myPageInstance = pageInstance;
            // The fixed placeholder ContentCanvasMain must exist on the given page.
            var ph = ((ContentControl)myPageInstance.FindName("ContentCanvasMain"));


            if (ph.Content != null)
            {
                ((Views.MainView)App.GB.pagina).LiberaControlloEventi();
                ph.Content = null;
            }

            Type NwType = Assembly.GetExecutingAssembly().GetType("elneTo.components.Loader");

            UIElement control = (UIElement)Activator.CreateInstance(NwType);
            ph.Content = control;
        }

        // For listing UI elements, use VisualTreeHelper instead of the
        // LogicalTreeHelper, which also traverses e.g. XAML triggers
        private Panel TrovaGenitore(UIElement controllo)
        {
            // Tries the visual parent first and falls back to the logical Parent. It returns null
            // when neither is a Panel.
            Panel panel = VisualTreeHelper.GetParent(controllo) as Panel;
            if (panel == null)
            {
                FrameworkElement elem = controllo as FrameworkElement;
                if (elem != null)
                {
                    panel = elem.Parent as Panel;
                }
            }
            return panel;
        }

        /// <summary>
        /// Changes only opacity, 1 or 0.5. Visibility and the command itself are left as they are.
        /// </summary>
        public static void AbilitaIndietro(bool abilita)
        {
            if (abilita)
                ((Views.MainView)App.GB.pagina).cmdIndietro.Opacity = 1;
            else
                ((Views.MainView)App.GB.pagina).cmdIndietro.Opacity = 0.5;
        }

        /// <summary>
        /// Works on the main view held in App.GB.pagina, so that page must be assigned first. Each
        /// call resets the back button to full opacity and makes the status bar visible. Controls
        /// call it from their constructors, so every screen sets the whole header again.
        /// </summary>
        public static void SetupPagina(bool Indietro, bool Armatore, bool Info, bool Continua, bool Aux, bool GPS,
                                          string Bottom, string Titolo, string TestoContinua = "", string TestoAux = "")
        
        {


            /* Titolo */
            ((Views.MainView)App.GB.pagina).txtTitolo.Text = Titolo;


            /* Pulsante Indietro */
            AbilitaIndietro(true);
            // Hiding the back button moves the logo and header texts to a different set of fixed
            // margins. The ship-data text gets the same margin in both branches.
            if (Indietro == false)
            {
                ((Views.MainView)App.GB.pagina).cmdIndietro.Visibility = Visibility.Collapsed;
                ((Views.MainView)App.GB.pagina).logo.Margin = new Thickness(11, 16, 894, -53);
                ((Views.MainView)App.GB.pagina).txtGdb.Margin = new Thickness(119, 34, -119, -34);
                ((Views.MainView)App.GB.pagina).txtTitolo.Margin = new Thickness(119, 52, -119, -52);
                ((Views.MainView)App.GB.pagina).txtDatiNave.Margin = new Thickness(40, -66, 0, 0);

            }
            else
            {
                ((Views.MainView)App.GB.pagina).cmdIndietro.Visibility = Visibility.Visible;
                ((Views.MainView)App.GB.pagina).logo.Margin = new Thickness(35, 16, 836, -53);
                ((Views.MainView)App.GB.pagina).txtGdb.Margin = new Thickness(162, 34, -177, -34);
                ((Views.MainView)App.GB.pagina).txtTitolo.Margin = new Thickness(162, 52, -177, -52);
                ((Views.MainView)App.GB.pagina).txtDatiNave.Margin = new Thickness(40, -66, 0, 0);

            }


            /* Pulsante Info */
            if (Info == false)
            {
                ((Views.MainView)App.GB.pagina).cmdInfo.Visibility = Visibility.Collapsed;
                ((Views.MainView)App.GB.pagina).cmdArmatore.Margin = new Thickness(490, 31, 0, -55);
            }
            else
            {
                ((Views.MainView)App.GB.pagina).cmdInfo.Visibility = Visibility.Visible;
                ((Views.MainView)App.GB.pagina).cmdArmatore.Margin = new Thickness(409, 31, 0, -55);
            }
                

            /* Pulsante Armatore */
            if (Armatore == false)
                ((Views.MainView)App.GB.pagina).cmdArmatore.Visibility = Visibility.Collapsed;
            else
            {
                ((Views.MainView)App.GB.pagina).cmdArmatore.Visibility = Visibility.Visible;
                // The Info block has already set the Armatore margin. When Armatore is shown and
                // neither Info nor Continua is, this overrides that margin, so the two blocks must
                // stay in this order.
                if (Info == false && Continua == false)
                {
                    ((Views.MainView)App.GB.pagina).cmdArmatore.Margin = new Thickness(810, 31, 0, -55);
                }
                
            }






            /* Pulsante Continua */
            if (Continua == false)
                ((Views.MainView)App.GB.pagina).cmdContinua.Visibility = Visibility.Collapsed;
            else
                ((Views.MainView)App.GB.pagina).cmdContinua.Visibility = Visibility.Visible;


            // A null or empty text shows "CONFERMA". Any other text replaces the caption.
            if (string.IsNullOrEmpty(TestoContinua) == false) 
                ((Views.MainView)App.GB.pagina).cmdContinua.Content = TestoContinua;
            else
                ((Views.MainView)App.GB.pagina).cmdContinua.Content = "CONFERMA";
                



            /* Pulsante Aux */
            if (Aux == false)
                ((Views.MainView)App.GB.pagina).cmdAux.Visibility = Visibility.Collapsed;
            else
                ((Views.MainView)App.GB.pagina).cmdAux.Visibility = Visibility.Visible;

            // An empty TestoAux leaves the Aux caption unchanged, so the text from an earlier
            // screen stays.
            if (string.IsNullOrEmpty(TestoAux) == false)
                ((Views.MainView)App.GB.pagina).cmdAux.Content = TestoAux;

            ((Views.MainView)App.GB.pagina).ContentCanvasStatusBar.Visibility = Visibility.Visible;         

        }

        /// <summary>
        /// Resources are looked up as "elneTo.xml." plus the given name. A missing resource is
        /// logged and returns null, and the caller checks for null.
        /// </summary>
        private XDocument LoadXmlResource(string resourceName)
        {
            string resourceFullName = "elneTo.xml." + resourceName;
            var assembly = Assembly.GetExecutingAssembly();

            // The using block disposes the stream after XDocument.Load has read it completely.
            using (var stream = assembly.GetManifestResourceStream(resourceFullName))
            {
                if (stream == null)
                {
                    Log.LogWrite("La risorsa non è stata trovata " + resourceName, Log.logType.error);
                    return null;
                }
                else
                    return XDocument.Load(stream);
            }
        }
    } // End of class Webpart
}
