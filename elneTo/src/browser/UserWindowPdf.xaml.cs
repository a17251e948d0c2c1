/*
 * Opens a file in an embedded Chromium browser and shows its name in the status bar. When asked,
 * it also prints the file once loading has finished. Printing waits 700 milliseconds after each
 * completed load and then runs on the window's dispatcher. Print can also be called directly.
 */
using CefSharp;
using CefSharp.Wpf;
using elneTo.components;
using elneTo.core;
using System.Windows;

namespace elneTo.browser
{
    public partial class UserWindowPdf : Window
    {
        private ChromiumWebBrowser browser;

        public UserWindowPdf(string fileName, bool print = false)
        {
            this.InitializeComponent();
            this.InitializeCefSharp();

            browser = new ChromiumWebBrowser();
            browser.Load(fileName);

            browser.LoadingStateChanged += (sender, args) =>
            {
                if (!args.IsLoading)
                {
                    // The delay continuation runs on a pool thread, so the print call is
                    // marshalled back to the UI thread through Dispatcher.Invoke.
                    System.Threading.Tasks.Task.Delay(700).ContinueWith(_ =>
                    {
                        Dispatcher.Invoke(() =>
                        {
                            if(print) browser.Print();
                        });
                    });
                }
            };

            BrowserBorder.Child = browser;

            statusBar1.Text = fileName;
        }

        private void InitializeCefSharp()
        {
            if (!Cef.IsInitialized)
            {
                //InitializeCefSharp memorizza nei "Locale resources" la lingua impostata in CefSetting
                var settings = new CefSharp.Wpf.CefSettings();
                settings.Locale = "it";
                Cef.Initialize(settings);
            }
        }

        public void Print()
        {
            browser.Print();
        }
    }
}
