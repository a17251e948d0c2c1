/*
 * Drives a SuperNetManager's periodic work: Start wires a repeating timer to its TimerRoutine2
 * every TimerIntervall milliseconds, and Stop halts and disposes it.
 */
using System;
using System.Data.SqlServerCe;

namespace GiornaleBordoWinServ
{
    public class SupernetTimer
    {
        public System.Timers.Timer mTimer;
        public bool InElab;

        /// <summary>
        /// Each call replaces mTimer without stopping the old one, so Stop reaches only the latest
        /// timer.
        /// </summary>
        public void Start(SuperNetManager snm)
        {
            try
            {
                mTimer = new System.Timers.Timer();
                mTimer.AutoReset = true;
                mTimer.Elapsed += new System.Timers.ElapsedEventHandler(snm.TimerRoutine2);
                mTimer.Interval = snm.TimerIntervall;
                mTimer.Enabled = true;
            }
            catch (Exception)
            {
                mTimer.Enabled = false;
            }
        }

        public void Stop()
        {
            try
            {
                mTimer.Stop();
                mTimer.Dispose();
            }
            catch (Exception)
            {
                mTimer.Enabled = false;
            }
        }
    }
}
