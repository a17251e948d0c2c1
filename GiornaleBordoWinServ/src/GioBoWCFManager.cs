/*
 * Static lifecycle for the WCF host: Start opens a ServiceHost for GioBoWCF, with endpoints taken
 * from the application configuration, and Stop closes it only if it was started and is not already
 * closed.
 */
using System.ServiceModel;
using System.ServiceModel.Description;

namespace GiornaleBordoWinServ
{
    public class GioBoWCFManager
    {
        static ServiceHost GioBoWCFServiceHost = null;
        public GioBoWCFManager()
        {

        }
        public static void Start()
        {
            GioBoWCFServiceHost = new ServiceHost(typeof(GioBoWCF));
            GioBoWCFServiceHost.Open();
        }
        public static void Stop()
        {
            if (GioBoWCFServiceHost!=null && GioBoWCFServiceHost.State != CommunicationState.Closed)
            {
                GioBoWCFServiceHost.Close();
            }
        }
    }

}
