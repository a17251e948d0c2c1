using System.ServiceProcess;

namespace GiornaleBordoWinServ
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new GestGioBordoClass()
            };
            // This blocks until the service stops. It only works when the Service Control Manager
            // starts the process, not when it is run from a console.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
