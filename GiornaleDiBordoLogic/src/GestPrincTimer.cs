/*
 * Drives a periodic polling signal. Start builds a System.Timers.Timer with the interval from
 * DllSettings.IntervallPolling and leaves it disabled. EnableTimer and DisableTimer switch it on
 * and off, and each tick calls Set on GlobalVariables.mrEvt to wake whatever waits on that event.
 * Start must run before the other methods, because they all use mTimer.
 */
using System;
using System.Threading;
using System.Timers;


namespace GiornaleBordoWinServ
{
    public class GestPrincTimer
    {



        #region Private variables

        /// <summary>
        /// Shared by all static methods; it is null until Start runs.
        /// </summary>
        private static System.Timers.Timer mTimer;

        #endregion

        #region Public methods

        /// <summary>
        /// Initializes class
        /// </summary>
        public static void Start()
        {
            try
            {

                mTimer = new System.Timers.Timer();
                mTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                mTimer.Interval = DllSettings.IntervallPolling;
                mTimer.Enabled = false;

            }

            catch (Exception exc)
            {
                GlobalVariables.LastException = exc;
            }

        }
        public static void EnableTimer()
        {
            mTimer.Enabled = true;
        }
        public static void DisableTimer()
        {
            mTimer.Enabled = false;
        }
        /// <summary>
        /// Signals the polling event when the timeout occurs
        /// </summary>
        private static void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            GlobalVariables.mrEvt.Set();
        }
        /// <summary>
        /// Closes class
        /// </summary>
        public static void Stop()
        {
            try
            {
                mTimer.Enabled = false; // Stop Timer.
                // A new delegate for the same static method compares equal to the one added in
                // Start, so this removes that handler.
                mTimer.Elapsed -= new ElapsedEventHandler(OnTimedEvent);

            }
            catch (Exception exc)
            {
                GlobalVariables.LastException = exc;
            }

        }  

        #endregion

    }
}
