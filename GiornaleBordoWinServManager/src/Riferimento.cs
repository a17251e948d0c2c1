namespace GiornaleBordoWinServManager.ServiceReference1 {
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference1.IGioBoWCF")]
    public interface IGioBoWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGioBoWCF/GetServiceInfo", ReplyAction="http://tempuri.org/IGioBoWCF/GetServiceInfoResponse")]
        GiornaleBordoWinServManager.ServiceReference1.InfoServicesData GetServiceInfo();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGioBoWCF/ExecuteCommand", ReplyAction="http://tempuri.org/IGioBoWCF/ExecuteCommandResponse")]
        string ExecuteCommand(string CommandString);
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GioBoWCFClient : System.ServiceModel.ClientBase<GiornaleBordoWinServManager.ServiceReference1.IGioBoWCF>, GiornaleBordoWinServManager.ServiceReference1.IGioBoWCF {
        
        /// <remarks/>
        public GioBoWCFClient() {
        }
        
        /// <remarks/>
        public GioBoWCFClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <remarks/>
        public GioBoWCFClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public GioBoWCFClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public GioBoWCFClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <remarks/>
        public GiornaleBordoWinServManager.ServiceReference1.InfoServicesData GetServiceInfo() {
            return base.Channel.GetServiceInfo();
        }
        
        /// <remarks/>
        public string ExecuteCommand(string CommandString) {
            return base.Channel.ExecuteCommand(CommandString);
        }
    }
}
