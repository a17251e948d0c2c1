// Stands in for CefSharp.Wpf.ChromiumWebBrowser (the Chromium browser control, not served): a WPF
// control with Load, LoadHtml, Print and LoadingStateChanged, as elneTo's LocationWindow and
// UserWindowPdf use them. The page is shown by the WPF WebBrowser control it holds.
using System;
using System.Windows.Controls;

namespace CefSharp
{
    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }

        public bool IsLoading { get; private set; }
    }

    public static class WebBrowserExtensions
    {
        /// <summary>Shows html as the page of url.</summary>
        public static void LoadHtml(this CefSharp.Wpf.ChromiumWebBrowser browser, string html, string url)
        {
            browser.ShowHtml(html, url);
        }
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl
    {
        private WebBrowser view;

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        public string Address { get; private set; }

        public bool IsLoading { get; private set; }

        private WebBrowser View
        {
            get
            {
                if (view == null)
                {
                    view = new WebBrowser();
                    view.Navigating += (s, e) => SetLoading(true);
                    view.LoadCompleted += (s, e) => SetLoading(false);
                    Content = view;
                }
                return view;
            }
        }

        public void Load(string url)
        {
            Address = url;
            View.Navigate(new Uri(url, UriKind.RelativeOrAbsolute));
        }

        internal void ShowHtml(string html, string url)
        {
            Address = url;
            View.NavigateToString(html);
        }

        /// <summary>Opens the print dialog for the page shown.</summary>
        public void Print()
        {
            dynamic document = View.Document;
            if (document != null) document.execCommand("Print", true, null);
        }

        private void SetLoading(bool loading)
        {
            IsLoading = loading;
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(loading));
        }
    }
}
