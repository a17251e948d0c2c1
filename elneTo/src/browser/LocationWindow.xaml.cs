/*
 * Shows the current position on a map inside an embedded Chromium browser. The map is rebuilt
 * every five seconds and whenever the zoom slider moves. The constructor prepares the browser
 * engine and the timer, Window_Loaded starts the timer, and each tick calls UpdateLocation.
 * UpdateLocation builds a whole HTML page, either for Google Maps or for a Leaflet map on
 * OpenStreetMap tiles, and loads it into a browser that is created on first use. Coordinates come
 * from the global App.GB data, and the zoom level is shared between the slider handler and the
 * page builder. Closing the window stops the timer and reports back to the status bar given to the
 * constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CefSharp.Wpf;
using elneTo.components;
using CefSharp;
using elneTo.core;
using static elneTo.App;
using elneTo.dataLayer;
using System.Security.Cryptography;

namespace elneTo.browser
{
    public partial class LocationWindow : Window
    {
        private userControlStatusBar statusBar;
        private DispatcherTimer updateTimer;
        /// <summary>
        /// Stays false until the constructor ends, so slider events raised while the window is
        /// still being built do not rebuild the map.
        /// </summary>
        private bool init = false;
        private ChromiumWebBrowser browser;
        /// <summary>
        /// Zoom value passed to both kinds of map. The constructor and every slider change replace
        /// it with the rounded slider value, so 12.6 becomes 13.
        /// </summary>
        private int zoomLevel = 10;

        public LocationWindow(userControlStatusBar sb)
        {
            this.InitializeComponent();
            this.InitializeCefSharp();
            this.statusBar = sb;
            this.updateTimer = new DispatcherTimer();
            this.updateTimer.Interval = TimeSpan.FromSeconds(5);
            this.updateTimer.Tick += UpdateTimer_Tick;
            zoomLevel = (int)Math.Round(ZoomSlider.Value);
            init = true;
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            UpdateLocation();
        }

        public void UpdateLocation()
        {
            // Recupera latitudine e longitudine
            var latitude = App.GB.latitudineGradiMinSecDouble.ToString();
            // ToString follows the current culture, which may use a comma as the decimal
            // separator. The URL and the JavaScript need a dot, so 12,5 becomes 12.5.
            latitude = latitude.Replace(",", ".");


            var longitude = App.GB.longitudineGradiMinSecDouble.ToString();
            longitude = longitude.Replace(",", ".");

            try
            {
                string html;
                
                // Any map source other than GoogleMap gets the Leaflet page.
                if(App.GB.mapSource == GlobalData.mapTypeSource.GoogleMap)
                {
                    // The Google page is a single full-window iframe whose query carries the
                    // coordinates and the zoom. Doubled braces are literal braces in the
                    // interpolated string.
                    html = $@"
                    <html>
                        <head>
                            <meta charset='UTF-8'>
                            <style>
                                body {{ margin: 0; }}
                                iframe {{
                                    position: absolute;
                                    width: 100%;
                                    height: 100%;
                                    border: none;
                                }}
                            </style>
                        </head>
                        <body>
                            <iframe src='https://www.google.com/maps?q={latitude},{longitude}&z={zoomLevel}&output=embed'></iframe>
                        </body>
                    </html>";
                }
                else
                {
                    // The Leaflet page waits for DOMContentLoaded before it creates the map. It
                    // then sets the view at the current zoom, with tile zoom limited to 1 through
                    // 19, and places a marker on the position.
                    html = $@"
                    <html>
                        <head>
                            <meta charset='UTF-8'>
                            <style>
                                body {{ margin: 0; }}
                                #map {{
                                    position: absolute;
                                    top: 0;
                                    bottom: 0;
                                    width: 100%;
                                }}
                            </style>
                            <link rel='stylesheet' href='https://unpkg.com/leaflet@1.7.1/dist/leaflet.css' />
                            <script src='https://unpkg.com/leaflet@1.7.1/dist/leaflet.js'></script>
                        </head>
                        <body>
                            <div id='map'></div>
                            <script>
                                document.addEventListener('DOMContentLoaded', function () {{
                                    var map = L.map('map').setView([{latitude}, {longitude}], 15);
                                    L.tileLayer('https://{{s}}.tile.openstreetmap.org/{{z}}/{{x}}/{{y}}.png', {{
                                        minZoom: 1,
                                        maxZoom: 19,
                                    }}).addTo(map);
                                    map.setView([{latitude}, {longitude}], {zoomLevel});
                                    L.marker([{latitude}, {longitude}]).addTo(map);
                                }});
                            </script>
                        </body>
                    </html>";
                }

                
                
                if (browser == null)
                {
                    this.browser = new ChromiumWebBrowser();
                    //BrowserBorder è il bordo della browser che è stato aggiunto nel file xaml al momento della
                    //progettazione
                    BrowserBorder.Child = browser;
                }  
                
                // Ricarica il contenuto HTML nel browser    
                
                this.browser.LoadHtml(html, "http://rendering/");
            }
            catch (Exception er)
            {
                // Any failure is shown to the user. The timer keeps running, so the next tick
                // tries again.
                MessageBox.Show("Errore durante il caricamento della mappa: " + er.Message);
            }
        }

        private void InitializeCefSharp()
        {
            // The engine can be initialized only once per process. This check lets both this
            // window and the PDF window call it, and whichever window opens first fixes the
            // Italian locale.
            if (!Cef.IsInitialized)
            {
                //InitializeCefSharp memorizza nei "Locale resources" la lingua impostata in CefSetting
                var settings = new CefSharp.Wpf.CefSettings();
                settings.Locale = "it";
                Cef.Initialize(settings);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The first map appears on the first tick, five seconds after loading, unless the
            // slider moves earlier.
            updateTimer.Start();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The timer is stopped first so that no tick rebuilds the page while the window
            // closes.
            updateTimer.Stop();
            statusBar.LocationWindowClosed();
        }

        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Skipped during InitializeComponent, when setting the slider's initial value raises
            // this event before the window is ready.
            if (init)
            {
                zoomLevel = (int)Math.Round(ZoomSlider.Value);
                UpdateLocation();
            }
        }
    }
}
