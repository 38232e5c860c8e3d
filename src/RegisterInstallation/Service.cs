namespace ZenreVik.RegisterInstallation {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ServiceSoap", Namespace="https://services.registration.example/RegistrationService/")]
    public class Service : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback RegisterInstallationOperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterInstallation2OperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterIOSInstallationOperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterInAppInstallationOperationCompleted;
        
        private System.Threading.SendOrPostCallback TransferLicenseOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetCountryOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDateOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetValidDateOperationCompleted;
        
        private System.Threading.SendOrPostCallback getIOSEndDateOperationCompleted;
        
        private System.Threading.SendOrPostCallback getAndroidEndDateOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCurrentDateOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetGeocodesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetExportGeocodesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetMaxGeocodesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetMaxExportGeocodesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRoutingOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetPlotsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetServiceOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRegistrationOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLicenseIDOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetMessageOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetMessageForAppInstallerOperationCompleted;
        
        private System.Threading.SendOrPostCallback setErrorOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetUpdateAppOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTrialOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTokenOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetToken2OperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public Service() {
            this.Url = global::ZenreVik.Properties.Settings.Default.ZenreVik_RegisterInstallation_Service;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event RegisterInstallationCompletedEventHandler RegisterInstallationCompleted;
        
        public event RegisterInstallation2CompletedEventHandler RegisterInstallation2Completed;
        
        public event RegisterIOSInstallationCompletedEventHandler RegisterIOSInstallationCompleted;
        
        public event RegisterInAppInstallationCompletedEventHandler RegisterInAppInstallationCompleted;
        
        public event TransferLicenseCompletedEventHandler TransferLicenseCompleted;
        
        public event SetCountryCompletedEventHandler SetCountryCompleted;
        
        public event GetDateCompletedEventHandler GetDateCompleted;
        
        public event GetValidDateCompletedEventHandler GetValidDateCompleted;
        
        public event getIOSEndDateCompletedEventHandler getIOSEndDateCompleted;
        
        public event getAndroidEndDateCompletedEventHandler getAndroidEndDateCompleted;
        
        public event GetCurrentDateCompletedEventHandler GetCurrentDateCompleted;
        
        public event GetGeocodesCompletedEventHandler GetGeocodesCompleted;
        
        public event GetExportGeocodesCompletedEventHandler GetExportGeocodesCompleted;
        
        public event GetMaxGeocodesCompletedEventHandler GetMaxGeocodesCompleted;
        
        public event GetMaxExportGeocodesCompletedEventHandler GetMaxExportGeocodesCompleted;
        
        public event GetRoutingCompletedEventHandler GetRoutingCompleted;
        
        public event GetPlotsCompletedEventHandler GetPlotsCompleted;
        
        public event GetServiceCompletedEventHandler GetServiceCompleted;
        
        public event GetRegistrationCompletedEventHandler GetRegistrationCompleted;
        
        public event GetLicenseIDCompletedEventHandler GetLicenseIDCompleted;
        
        public event GetMessageCompletedEventHandler GetMessageCompleted;
        
        public event GetMessageForAppInstallerCompletedEventHandler GetMessageForAppInstallerCompleted;
        
        public event setErrorCompletedEventHandler setErrorCompleted;
        
        public event GetUpdateCompletedEventHandler GetUpdateCompleted;
        
        public event GetUpdateAppCompletedEventHandler GetUpdateAppCompleted;
        
        public event GetTrialCompletedEventHandler GetTrialCompleted;
        
        public event GetTokenCompletedEventHandler GetTokenCompleted;
        
        public event GetToken2CompletedEventHandler GetToken2Completed;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/RegisterInstallation", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RegisterInstallation(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP) {
            object[] results = this.Invoke("RegisterInstallation", new object[] {
                        strDomainAndUser,
                        strComputerName,
                        strApplication,
                        strUsername,
                        strVersion,
                        strAppID,
                        HID,
                        IP});
            return ((string)(results[0]));
        }
        
        public void RegisterInstallationAsync(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP) {
            this.RegisterInstallationAsync(strDomainAndUser, strComputerName, strApplication, strUsername, strVersion, strAppID, HID, IP, null);
        }
        
        public void RegisterInstallationAsync(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, object userState) {
            if ((this.RegisterInstallationOperationCompleted == null)) {
                this.RegisterInstallationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterInstallationOperationCompleted);
            }
            this.InvokeAsync("RegisterInstallation", new object[] {
                        strDomainAndUser,
                        strComputerName,
                        strApplication,
                        strUsername,
                        strVersion,
                        strAppID,
                        HID,
                        IP}, this.RegisterInstallationOperationCompleted, userState);
        }
        
        private void OnRegisterInstallationOperationCompleted(object arg) {
            if ((this.RegisterInstallationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegisterInstallationCompleted(this, new RegisterInstallationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/RegisterInstallation2", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RegisterInstallation2(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string curKey) {
            object[] results = this.Invoke("RegisterInstallation2", new object[] {
                        strDomainAndUser,
                        strComputerName,
                        strApplication,
                        strUsername,
                        strVersion,
                        strAppID,
                        HID,
                        IP,
                        curKey});
            return ((string)(results[0]));
        }
        
        public void RegisterInstallation2Async(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string curKey) {
            this.RegisterInstallation2Async(strDomainAndUser, strComputerName, strApplication, strUsername, strVersion, strAppID, HID, IP, curKey, null);
        }
        
        public void RegisterInstallation2Async(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string curKey, object userState) {
            if ((this.RegisterInstallation2OperationCompleted == null)) {
                this.RegisterInstallation2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterInstallation2OperationCompleted);
            }
            this.InvokeAsync("RegisterInstallation2", new object[] {
                        strDomainAndUser,
                        strComputerName,
                        strApplication,
                        strUsername,
                        strVersion,
                        strAppID,
                        HID,
                        IP,
                        curKey}, this.RegisterInstallation2OperationCompleted, userState);
        }
        
        private void OnRegisterInstallation2OperationCompleted(object arg) {
            if ((this.RegisterInstallation2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegisterInstallation2Completed(this, new RegisterInstallation2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/RegisterIOSInstallation", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RegisterIOSInstallation(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string receipt) {
            object[] results = this.Invoke("RegisterIOSInstallation", new object[] {
                        strDomainAndUser,
                        strComputerName,
                        strApplication,
                        strUsername,
                        strVersion,
                        strAppID,
                        HID,
                        IP,
                        receipt});
            return ((string)(results[0]));
        }
        
        public void RegisterIOSInstallationAsync(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string receipt) {
            this.RegisterIOSInstallationAsync(strDomainAndUser, strComputerName, strApplication, strUsername, strVersion, strAppID, HID, IP, receipt, null);
        }
        
        public void RegisterIOSInstallationAsync(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string receipt, object userState) {
            if ((this.RegisterIOSInstallationOperationCompleted == null)) {
                this.RegisterIOSInstallationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterIOSInstallationOperationCompleted);
            }
            this.InvokeAsync("RegisterIOSInstallation", new object[] {
                        strDomainAndUser,
                        strComputerName,
                        strApplication,
                        strUsername,
                        strVersion,
                        strAppID,
                        HID,
                        IP,
                        receipt}, this.RegisterIOSInstallationOperationCompleted, userState);
        }
        
        private void OnRegisterIOSInstallationOperationCompleted(object arg) {
            if ((this.RegisterIOSInstallationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegisterIOSInstallationCompleted(this, new RegisterIOSInstallationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/RegisterInAppInstallation", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RegisterInAppInstallation(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string receipt, string productID) {
            object[] results = this.Invoke("RegisterInAppInstallation", new object[] {
                        strDomainAndUser,
                        strComputerName,
                        strApplication,
                        strUsername,
                        strVersion,
                        strAppID,
                        HID,
                        IP,
                        receipt,
                        productID});
            return ((string)(results[0]));
        }
        
        public void RegisterInAppInstallationAsync(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string receipt, string productID) {
            this.RegisterInAppInstallationAsync(strDomainAndUser, strComputerName, strApplication, strUsername, strVersion, strAppID, HID, IP, receipt, productID, null);
        }
        
        public void RegisterInAppInstallationAsync(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string receipt, string productID, object userState) {
            if ((this.RegisterInAppInstallationOperationCompleted == null)) {
                this.RegisterInAppInstallationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterInAppInstallationOperationCompleted);
            }
            this.InvokeAsync("RegisterInAppInstallation", new object[] {
                        strDomainAndUser,
                        strComputerName,
                        strApplication,
                        strUsername,
                        strVersion,
                        strAppID,
                        HID,
                        IP,
                        receipt,
                        productID}, this.RegisterInAppInstallationOperationCompleted, userState);
        }
        
        private void OnRegisterInAppInstallationOperationCompleted(object arg) {
            if ((this.RegisterInAppInstallationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegisterInAppInstallationCompleted(this, new RegisterInAppInstallationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/TransferLicense", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string TransferLicense(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string key) {
            object[] results = this.Invoke("TransferLicense", new object[] {
                        strDomainAndUser,
                        strComputerName,
                        strApplication,
                        strUsername,
                        strVersion,
                        strAppID,
                        HID,
                        IP,
                        key});
            return ((string)(results[0]));
        }
        
        public void TransferLicenseAsync(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string key) {
            this.TransferLicenseAsync(strDomainAndUser, strComputerName, strApplication, strUsername, strVersion, strAppID, HID, IP, key, null);
        }
        
        public void TransferLicenseAsync(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string key, object userState) {
            if ((this.TransferLicenseOperationCompleted == null)) {
                this.TransferLicenseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTransferLicenseOperationCompleted);
            }
            this.InvokeAsync("TransferLicense", new object[] {
                        strDomainAndUser,
                        strComputerName,
                        strApplication,
                        strUsername,
                        strVersion,
                        strAppID,
                        HID,
                        IP,
                        key}, this.TransferLicenseOperationCompleted, userState);
        }
        
        private void OnTransferLicenseOperationCompleted(object arg) {
            if ((this.TransferLicenseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TransferLicenseCompleted(this, new TransferLicenseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/SetCountry", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SetCountry(string key, string type) {
            object[] results = this.Invoke("SetCountry", new object[] {
                        key,
                        type});
            return ((bool)(results[0]));
        }
        
        public void SetCountryAsync(string key, string type) {
            this.SetCountryAsync(key, type, null);
        }
        
        public void SetCountryAsync(string key, string type, object userState) {
            if ((this.SetCountryOperationCompleted == null)) {
                this.SetCountryOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetCountryOperationCompleted);
            }
            this.InvokeAsync("SetCountry", new object[] {
                        key,
                        type}, this.SetCountryOperationCompleted, userState);
        }
        
        private void OnSetCountryOperationCompleted(object arg) {
            if ((this.SetCountryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SetCountryCompleted(this, new SetCountryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetDate", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.DateTime GetDate(string key, string version) {
            object[] results = this.Invoke("GetDate", new object[] {
                        key,
                        version});
            return ((System.DateTime)(results[0]));
        }
        
        public void GetDateAsync(string key, string version) {
            this.GetDateAsync(key, version, null);
        }
        
        public void GetDateAsync(string key, string version, object userState) {
            if ((this.GetDateOperationCompleted == null)) {
                this.GetDateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDateOperationCompleted);
            }
            this.InvokeAsync("GetDate", new object[] {
                        key,
                        version}, this.GetDateOperationCompleted, userState);
        }
        
        private void OnGetDateOperationCompleted(object arg) {
            if ((this.GetDateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDateCompleted(this, new GetDateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetValidDate", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.DateTime GetValidDate(string key, string version, bool logUse) {
            object[] results = this.Invoke("GetValidDate", new object[] {
                        key,
                        version,
                        logUse});
            return ((System.DateTime)(results[0]));
        }
        
        public void GetValidDateAsync(string key, string version, bool logUse) {
            this.GetValidDateAsync(key, version, logUse, null);
        }
        
        public void GetValidDateAsync(string key, string version, bool logUse, object userState) {
            if ((this.GetValidDateOperationCompleted == null)) {
                this.GetValidDateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetValidDateOperationCompleted);
            }
            this.InvokeAsync("GetValidDate", new object[] {
                        key,
                        version,
                        logUse}, this.GetValidDateOperationCompleted, userState);
        }
        
        private void OnGetValidDateOperationCompleted(object arg) {
            if ((this.GetValidDateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetValidDateCompleted(this, new GetValidDateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/getIOSEndDate", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.DateTime getIOSEndDate(string key, string version, bool logUse, string receipt) {
            object[] results = this.Invoke("getIOSEndDate", new object[] {
                        key,
                        version,
                        logUse,
                        receipt});
            return ((System.DateTime)(results[0]));
        }
        
        public void getIOSEndDateAsync(string key, string version, bool logUse, string receipt) {
            this.getIOSEndDateAsync(key, version, logUse, receipt, null);
        }
        
        public void getIOSEndDateAsync(string key, string version, bool logUse, string receipt, object userState) {
            if ((this.getIOSEndDateOperationCompleted == null)) {
                this.getIOSEndDateOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetIOSEndDateOperationCompleted);
            }
            this.InvokeAsync("getIOSEndDate", new object[] {
                        key,
                        version,
                        logUse,
                        receipt}, this.getIOSEndDateOperationCompleted, userState);
        }
        
        private void OngetIOSEndDateOperationCompleted(object arg) {
            if ((this.getIOSEndDateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getIOSEndDateCompleted(this, new getIOSEndDateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/getAndroidEndDate", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.DateTime getAndroidEndDate(string key, string version, bool logUse, string receipt, string productID) {
            object[] results = this.Invoke("getAndroidEndDate", new object[] {
                        key,
                        version,
                        logUse,
                        receipt,
                        productID});
            return ((System.DateTime)(results[0]));
        }
        
        public void getAndroidEndDateAsync(string key, string version, bool logUse, string receipt, string productID) {
            this.getAndroidEndDateAsync(key, version, logUse, receipt, productID, null);
        }
        
        public void getAndroidEndDateAsync(string key, string version, bool logUse, string receipt, string productID, object userState) {
            if ((this.getAndroidEndDateOperationCompleted == null)) {
                this.getAndroidEndDateOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAndroidEndDateOperationCompleted);
            }
            this.InvokeAsync("getAndroidEndDate", new object[] {
                        key,
                        version,
                        logUse,
                        receipt,
                        productID}, this.getAndroidEndDateOperationCompleted, userState);
        }
        
        private void OngetAndroidEndDateOperationCompleted(object arg) {
            if ((this.getAndroidEndDateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getAndroidEndDateCompleted(this, new getAndroidEndDateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetCurrentDate", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.DateTime GetCurrentDate() {
            object[] results = this.Invoke("GetCurrentDate", new object[0]);
            return ((System.DateTime)(results[0]));
        }
        
        public void GetCurrentDateAsync() {
            this.GetCurrentDateAsync(null);
        }
        
        public void GetCurrentDateAsync(object userState) {
            if ((this.GetCurrentDateOperationCompleted == null)) {
                this.GetCurrentDateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetCurrentDateOperationCompleted);
            }
            this.InvokeAsync("GetCurrentDate", new object[0], this.GetCurrentDateOperationCompleted, userState);
        }
        
        private void OnGetCurrentDateOperationCompleted(object arg) {
            if ((this.GetCurrentDateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetCurrentDateCompleted(this, new GetCurrentDateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetGeocodes", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetGeocodes(string key, string version, int geo) {
            object[] results = this.Invoke("GetGeocodes", new object[] {
                        key,
                        version,
                        geo});
            return ((int)(results[0]));
        }
        
        public void GetGeocodesAsync(string key, string version, int geo) {
            this.GetGeocodesAsync(key, version, geo, null);
        }
        
        public void GetGeocodesAsync(string key, string version, int geo, object userState) {
            if ((this.GetGeocodesOperationCompleted == null)) {
                this.GetGeocodesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetGeocodesOperationCompleted);
            }
            this.InvokeAsync("GetGeocodes", new object[] {
                        key,
                        version,
                        geo}, this.GetGeocodesOperationCompleted, userState);
        }
        
        private void OnGetGeocodesOperationCompleted(object arg) {
            if ((this.GetGeocodesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetGeocodesCompleted(this, new GetGeocodesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetExportGeocodes", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetExportGeocodes(string key, string version, int geo) {
            object[] results = this.Invoke("GetExportGeocodes", new object[] {
                        key,
                        version,
                        geo});
            return ((int)(results[0]));
        }
        
        public void GetExportGeocodesAsync(string key, string version, int geo) {
            this.GetExportGeocodesAsync(key, version, geo, null);
        }
        
        public void GetExportGeocodesAsync(string key, string version, int geo, object userState) {
            if ((this.GetExportGeocodesOperationCompleted == null)) {
                this.GetExportGeocodesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetExportGeocodesOperationCompleted);
            }
            this.InvokeAsync("GetExportGeocodes", new object[] {
                        key,
                        version,
                        geo}, this.GetExportGeocodesOperationCompleted, userState);
        }
        
        private void OnGetExportGeocodesOperationCompleted(object arg) {
            if ((this.GetExportGeocodesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetExportGeocodesCompleted(this, new GetExportGeocodesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetMaxGeocodes", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetMaxGeocodes(string key, string version) {
            object[] results = this.Invoke("GetMaxGeocodes", new object[] {
                        key,
                        version});
            return ((int)(results[0]));
        }
        
        public void GetMaxGeocodesAsync(string key, string version) {
            this.GetMaxGeocodesAsync(key, version, null);
        }
        
        public void GetMaxGeocodesAsync(string key, string version, object userState) {
            if ((this.GetMaxGeocodesOperationCompleted == null)) {
                this.GetMaxGeocodesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMaxGeocodesOperationCompleted);
            }
            this.InvokeAsync("GetMaxGeocodes", new object[] {
                        key,
                        version}, this.GetMaxGeocodesOperationCompleted, userState);
        }
        
        private void OnGetMaxGeocodesOperationCompleted(object arg) {
            if ((this.GetMaxGeocodesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMaxGeocodesCompleted(this, new GetMaxGeocodesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetMaxExportGeocodes", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetMaxExportGeocodes(string key, string version) {
            object[] results = this.Invoke("GetMaxExportGeocodes", new object[] {
                        key,
                        version});
            return ((int)(results[0]));
        }
        
        public void GetMaxExportGeocodesAsync(string key, string version) {
            this.GetMaxExportGeocodesAsync(key, version, null);
        }
        
        public void GetMaxExportGeocodesAsync(string key, string version, object userState) {
            if ((this.GetMaxExportGeocodesOperationCompleted == null)) {
                this.GetMaxExportGeocodesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMaxExportGeocodesOperationCompleted);
            }
            this.InvokeAsync("GetMaxExportGeocodes", new object[] {
                        key,
                        version}, this.GetMaxExportGeocodesOperationCompleted, userState);
        }
        
        private void OnGetMaxExportGeocodesOperationCompleted(object arg) {
            if ((this.GetMaxExportGeocodesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMaxExportGeocodesCompleted(this, new GetMaxExportGeocodesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetRouting", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetRouting(string key, string version, int route) {
            object[] results = this.Invoke("GetRouting", new object[] {
                        key,
                        version,
                        route});
            return ((int)(results[0]));
        }
        
        public void GetRoutingAsync(string key, string version, int route) {
            this.GetRoutingAsync(key, version, route, null);
        }
        
        public void GetRoutingAsync(string key, string version, int route, object userState) {
            if ((this.GetRoutingOperationCompleted == null)) {
                this.GetRoutingOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetRoutingOperationCompleted);
            }
            this.InvokeAsync("GetRouting", new object[] {
                        key,
                        version,
                        route}, this.GetRoutingOperationCompleted, userState);
        }
        
        private void OnGetRoutingOperationCompleted(object arg) {
            if ((this.GetRoutingCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetRoutingCompleted(this, new GetRoutingCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetPlots", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetPlots(string key, string version, int plot) {
            object[] results = this.Invoke("GetPlots", new object[] {
                        key,
                        version,
                        plot});
            return ((int)(results[0]));
        }
        
        public void GetPlotsAsync(string key, string version, int plot) {
            this.GetPlotsAsync(key, version, plot, null);
        }
        
        public void GetPlotsAsync(string key, string version, int plot, object userState) {
            if ((this.GetPlotsOperationCompleted == null)) {
                this.GetPlotsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetPlotsOperationCompleted);
            }
            this.InvokeAsync("GetPlots", new object[] {
                        key,
                        version,
                        plot}, this.GetPlotsOperationCompleted, userState);
        }
        
        private void OnGetPlotsOperationCompleted(object arg) {
            if ((this.GetPlotsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetPlotsCompleted(this, new GetPlotsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetService", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetService(string key) {
            object[] results = this.Invoke("GetService", new object[] {
                        key});
            return ((int)(results[0]));
        }
        
        public void GetServiceAsync(string key) {
            this.GetServiceAsync(key, null);
        }
        
        public void GetServiceAsync(string key, object userState) {
            if ((this.GetServiceOperationCompleted == null)) {
                this.GetServiceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetServiceOperationCompleted);
            }
            this.InvokeAsync("GetService", new object[] {
                        key}, this.GetServiceOperationCompleted, userState);
        }
        
        private void OnGetServiceOperationCompleted(object arg) {
            if ((this.GetServiceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetServiceCompleted(this, new GetServiceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetRegistration", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetRegistration(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string curKey) {
            object[] results = this.Invoke("GetRegistration", new object[] {
                        strDomainAndUser,
                        strComputerName,
                        strApplication,
                        strUsername,
                        strVersion,
                        strAppID,
                        HID,
                        IP,
                        curKey});
            return ((string)(results[0]));
        }
        
        public void GetRegistrationAsync(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string curKey) {
            this.GetRegistrationAsync(strDomainAndUser, strComputerName, strApplication, strUsername, strVersion, strAppID, HID, IP, curKey, null);
        }
        
        public void GetRegistrationAsync(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string curKey, object userState) {
            if ((this.GetRegistrationOperationCompleted == null)) {
                this.GetRegistrationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetRegistrationOperationCompleted);
            }
            this.InvokeAsync("GetRegistration", new object[] {
                        strDomainAndUser,
                        strComputerName,
                        strApplication,
                        strUsername,
                        strVersion,
                        strAppID,
                        HID,
                        IP,
                        curKey}, this.GetRegistrationOperationCompleted, userState);
        }
        
        private void OnGetRegistrationOperationCompleted(object arg) {
            if ((this.GetRegistrationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetRegistrationCompleted(this, new GetRegistrationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetLicenseID", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int GetLicenseID(string key) {
            object[] results = this.Invoke("GetLicenseID", new object[] {
                        key});
            return ((int)(results[0]));
        }
        
        public void GetLicenseIDAsync(string key) {
            this.GetLicenseIDAsync(key, null);
        }
        
        public void GetLicenseIDAsync(string key, object userState) {
            if ((this.GetLicenseIDOperationCompleted == null)) {
                this.GetLicenseIDOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLicenseIDOperationCompleted);
            }
            this.InvokeAsync("GetLicenseID", new object[] {
                        key}, this.GetLicenseIDOperationCompleted, userState);
        }
        
        private void OnGetLicenseIDOperationCompleted(object arg) {
            if ((this.GetLicenseIDCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLicenseIDCompleted(this, new GetLicenseIDCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetMessage", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetMessage(string key, string version) {
            object[] results = this.Invoke("GetMessage", new object[] {
                        key,
                        version});
            return ((string)(results[0]));
        }
        
        public void GetMessageAsync(string key, string version) {
            this.GetMessageAsync(key, version, null);
        }
        
        public void GetMessageAsync(string key, string version, object userState) {
            if ((this.GetMessageOperationCompleted == null)) {
                this.GetMessageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMessageOperationCompleted);
            }
            this.InvokeAsync("GetMessage", new object[] {
                        key,
                        version}, this.GetMessageOperationCompleted, userState);
        }
        
        private void OnGetMessageOperationCompleted(object arg) {
            if ((this.GetMessageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMessageCompleted(this, new GetMessageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetMessageForAppInstaller", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetMessageForAppInstaller(string appInstallerId, string version) {
            object[] results = this.Invoke("GetMessageForAppInstaller", new object[] {
                        appInstallerId,
                        version});
            return ((string)(results[0]));
        }
        
        public void GetMessageForAppInstallerAsync(string appInstallerId, string version) {
            this.GetMessageForAppInstallerAsync(appInstallerId, version, null);
        }
        
        public void GetMessageForAppInstallerAsync(string appInstallerId, string version, object userState) {
            if ((this.GetMessageForAppInstallerOperationCompleted == null)) {
                this.GetMessageForAppInstallerOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMessageForAppInstallerOperationCompleted);
            }
            this.InvokeAsync("GetMessageForAppInstaller", new object[] {
                        appInstallerId,
                        version}, this.GetMessageForAppInstallerOperationCompleted, userState);
        }
        
        private void OnGetMessageForAppInstallerOperationCompleted(object arg) {
            if ((this.GetMessageForAppInstallerCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMessageForAppInstallerCompleted(this, new GetMessageForAppInstallerCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/setError", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void setError(string key, string version, string title, string message) {
            this.Invoke("setError", new object[] {
                        key,
                        version,
                        title,
                        message});
        }
        
        public void setErrorAsync(string key, string version, string title, string message) {
            this.setErrorAsync(key, version, title, message, null);
        }
        
        public void setErrorAsync(string key, string version, string title, string message, object userState) {
            if ((this.setErrorOperationCompleted == null)) {
                this.setErrorOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetErrorOperationCompleted);
            }
            this.InvokeAsync("setError", new object[] {
                        key,
                        version,
                        title,
                        message}, this.setErrorOperationCompleted, userState);
        }
        
        private void OnsetErrorOperationCompleted(object arg) {
            if ((this.setErrorCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setErrorCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetUpdate", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetUpdate() {
            object[] results = this.Invoke("GetUpdate", new object[0]);
            return ((string)(results[0]));
        }
        
        public void GetUpdateAsync() {
            this.GetUpdateAsync(null);
        }
        
        public void GetUpdateAsync(object userState) {
            if ((this.GetUpdateOperationCompleted == null)) {
                this.GetUpdateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUpdateOperationCompleted);
            }
            this.InvokeAsync("GetUpdate", new object[0], this.GetUpdateOperationCompleted, userState);
        }
        
        private void OnGetUpdateOperationCompleted(object arg) {
            if ((this.GetUpdateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUpdateCompleted(this, new GetUpdateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetUpdateApp", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetUpdateApp(string strApplication) {
            object[] results = this.Invoke("GetUpdateApp", new object[] {
                        strApplication});
            return ((string)(results[0]));
        }
        
        public void GetUpdateAppAsync(string strApplication) {
            this.GetUpdateAppAsync(strApplication, null);
        }
        
        public void GetUpdateAppAsync(string strApplication, object userState) {
            if ((this.GetUpdateAppOperationCompleted == null)) {
                this.GetUpdateAppOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetUpdateAppOperationCompleted);
            }
            this.InvokeAsync("GetUpdateApp", new object[] {
                        strApplication}, this.GetUpdateAppOperationCompleted, userState);
        }
        
        private void OnGetUpdateAppOperationCompleted(object arg) {
            if ((this.GetUpdateAppCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetUpdateAppCompleted(this, new GetUpdateAppCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetTrial", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetTrial(string strDomainAndUser, string strComputerName, string strApplication, string HID) {
            object[] results = this.Invoke("GetTrial", new object[] {
                        strDomainAndUser,
                        strComputerName,
                        strApplication,
                        HID});
            return ((string)(results[0]));
        }
        
        public void GetTrialAsync(string strDomainAndUser, string strComputerName, string strApplication, string HID) {
            this.GetTrialAsync(strDomainAndUser, strComputerName, strApplication, HID, null);
        }
        
        public void GetTrialAsync(string strDomainAndUser, string strComputerName, string strApplication, string HID, object userState) {
            if ((this.GetTrialOperationCompleted == null)) {
                this.GetTrialOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetTrialOperationCompleted);
            }
            this.InvokeAsync("GetTrial", new object[] {
                        strDomainAndUser,
                        strComputerName,
                        strApplication,
                        HID}, this.GetTrialOperationCompleted, userState);
        }
        
        private void OnGetTrialOperationCompleted(object arg) {
            if ((this.GetTrialCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetTrialCompleted(this, new GetTrialCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetToken", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetToken(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string curKey) {
            object[] results = this.Invoke("GetToken", new object[] {
                        strDomainAndUser,
                        strComputerName,
                        strApplication,
                        strUsername,
                        strVersion,
                        strAppID,
                        HID,
                        IP,
                        curKey});
            return ((string)(results[0]));
        }
        
        public void GetTokenAsync(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string curKey) {
            this.GetTokenAsync(strDomainAndUser, strComputerName, strApplication, strUsername, strVersion, strAppID, HID, IP, curKey, null);
        }
        
        public void GetTokenAsync(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string curKey, object userState) {
            if ((this.GetTokenOperationCompleted == null)) {
                this.GetTokenOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetTokenOperationCompleted);
            }
            this.InvokeAsync("GetToken", new object[] {
                        strDomainAndUser,
                        strComputerName,
                        strApplication,
                        strUsername,
                        strVersion,
                        strAppID,
                        HID,
                        IP,
                        curKey}, this.GetTokenOperationCompleted, userState);
        }
        
        private void OnGetTokenOperationCompleted(object arg) {
            if ((this.GetTokenCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetTokenCompleted(this, new GetTokenCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://services.registration.example/RegistrationService/GetToken2", RequestNamespace="https://services.registration.example/RegistrationService/", ResponseNamespace="https://services.registration.example/RegistrationService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetToken2(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string curKey) {
            object[] results = this.Invoke("GetToken2", new object[] {
                        strDomainAndUser,
                        strComputerName,
                        strApplication,
                        strUsername,
                        strVersion,
                        strAppID,
                        HID,
                        IP,
                        curKey});
            return ((string)(results[0]));
        }
        
        public void GetToken2Async(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string curKey) {
            this.GetToken2Async(strDomainAndUser, strComputerName, strApplication, strUsername, strVersion, strAppID, HID, IP, curKey, null);
        }
        
        public void GetToken2Async(string strDomainAndUser, string strComputerName, string strApplication, string strUsername, string strVersion, string strAppID, string HID, string IP, string curKey, object userState) {
            if ((this.GetToken2OperationCompleted == null)) {
                this.GetToken2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetToken2OperationCompleted);
            }
            this.InvokeAsync("GetToken2", new object[] {
                        strDomainAndUser,
                        strComputerName,
                        strApplication,
                        strUsername,
                        strVersion,
                        strAppID,
                        HID,
                        IP,
                        curKey}, this.GetToken2OperationCompleted, userState);
        }
        
        private void OnGetToken2OperationCompleted(object arg) {
            if ((this.GetToken2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetToken2Completed(this, new GetToken2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void RegisterInstallationCompletedEventHandler(object sender, RegisterInstallationCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class RegisterInstallationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal RegisterInstallationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void RegisterInstallation2CompletedEventHandler(object sender, RegisterInstallation2CompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class RegisterInstallation2CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal RegisterInstallation2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void RegisterIOSInstallationCompletedEventHandler(object sender, RegisterIOSInstallationCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class RegisterIOSInstallationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal RegisterIOSInstallationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void RegisterInAppInstallationCompletedEventHandler(object sender, RegisterInAppInstallationCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class RegisterInAppInstallationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal RegisterInAppInstallationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void TransferLicenseCompletedEventHandler(object sender, TransferLicenseCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TransferLicenseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal TransferLicenseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void SetCountryCompletedEventHandler(object sender, SetCountryCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SetCountryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SetCountryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetDateCompletedEventHandler(object sender, GetDateCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetDateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetDateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public System.DateTime Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.DateTime)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetValidDateCompletedEventHandler(object sender, GetValidDateCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetValidDateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetValidDateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public System.DateTime Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.DateTime)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void getIOSEndDateCompletedEventHandler(object sender, getIOSEndDateCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class getIOSEndDateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getIOSEndDateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public System.DateTime Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.DateTime)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void getAndroidEndDateCompletedEventHandler(object sender, getAndroidEndDateCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class getAndroidEndDateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getAndroidEndDateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public System.DateTime Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.DateTime)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetCurrentDateCompletedEventHandler(object sender, GetCurrentDateCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetCurrentDateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetCurrentDateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public System.DateTime Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.DateTime)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetGeocodesCompletedEventHandler(object sender, GetGeocodesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetGeocodesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetGeocodesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetExportGeocodesCompletedEventHandler(object sender, GetExportGeocodesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetExportGeocodesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetExportGeocodesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetMaxGeocodesCompletedEventHandler(object sender, GetMaxGeocodesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetMaxGeocodesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetMaxGeocodesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetMaxExportGeocodesCompletedEventHandler(object sender, GetMaxExportGeocodesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetMaxExportGeocodesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetMaxExportGeocodesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetRoutingCompletedEventHandler(object sender, GetRoutingCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetRoutingCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetRoutingCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetPlotsCompletedEventHandler(object sender, GetPlotsCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetPlotsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetPlotsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetServiceCompletedEventHandler(object sender, GetServiceCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetServiceCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetServiceCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetRegistrationCompletedEventHandler(object sender, GetRegistrationCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetRegistrationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetRegistrationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetLicenseIDCompletedEventHandler(object sender, GetLicenseIDCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetLicenseIDCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetLicenseIDCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetMessageCompletedEventHandler(object sender, GetMessageCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetMessageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetMessageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetMessageForAppInstallerCompletedEventHandler(object sender, GetMessageForAppInstallerCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetMessageForAppInstallerCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetMessageForAppInstallerCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void setErrorCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetUpdateCompletedEventHandler(object sender, GetUpdateCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetUpdateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetUpdateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetUpdateAppCompletedEventHandler(object sender, GetUpdateAppCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetUpdateAppCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetUpdateAppCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetTrialCompletedEventHandler(object sender, GetTrialCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetTrialCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetTrialCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetTokenCompletedEventHandler(object sender, GetTokenCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetTokenCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetTokenCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    public delegate void GetToken2CompletedEventHandler(object sender, GetToken2CompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4161.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetToken2CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetToken2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
