/*
 * Runs one deferred load after the control appears. A 5 ms DispatcherTimer ticks on the UI thread
 * and passes App.GB.ViewState and App.GB.pagina to Webpart.getWebPartbyViewState_STATIC, then
 * stops itself. Unloading detaches the tick handler and stops the timer.
 */
using elneTo.core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace elneTo.components
{
    /// <summary>
    /// Interaction logic for Loader.xaml
    /// </summary>
    public partial class Loader : UserControl
    {
        DispatcherTimer dispatcherTimer = new DispatcherTimer();

        public Loader()
        {
            InitializeComponent();
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(5);
            dispatcherTimer.Start();

        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {

            Webpart gdbWebPart = new Webpart();
            gdbWebPart.getWebPartbyViewState_STATIC(App.GB.ViewState, "", App.GB.pagina);

            // Stopping after the first tick makes the load run once per Loaded event; without it
            // the call would repeat every 5 ms.
            dispatcherTimer.Stop();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            dispatcherTimer.Tick -= new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Stop();
        }
    }
}
