/*
 * WCF contract exposing two remote calls: one returns service information, the other takes a
 * command string and returns a string.
 */
using System.ServiceModel;


namespace GiornaleBordoWinServ
{
[ServiceContract]
    public interface IGioBoWCF 
    {

    [OperationContract]
    InfoServicesData GetServiceInfo();

    [OperationContract]
    string ExecuteCommand(string CommandString);




}
}
