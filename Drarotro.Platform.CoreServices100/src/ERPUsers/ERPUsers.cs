namespace Drarotro.Platform.CoreServices100.ERPUsers
{
using System.Diagnostics;
using System.Web.Services;
using System.ComponentModel;
using System.Web.Services.Protocols;
using System;
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="ERPUsersSoap", Namespace="http://tempuri.org/UserServices/ERPUsers")]
public class ERPUsers : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    private System.Threading.SendOrPostCallback AutoLoginOperationCompleted;
    
    private System.Threading.SendOrPostCallback GetNewLicenseOperationCompleted;
    
    private System.Threading.SendOrPostCallback SendErpInfoOperationCompleted;
    
    private bool useDefaultCredentialsSetExplicitly;
    
    /// <remarks/>
    public ERPUsers() {
        this.Url = global::Drarotro.Platform.CoreServices100.Properties.Settings.Default.Drarotro_Platform_CoreServices100_ERPUsers_ERPUsers;
        if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
            this.UseDefaultCredentials = true;
            this.useDefaultCredentialsSetExplicitly = false;
        }
        else {
            this.useDefaultCredentialsSetExplicitly = true;
        }
    }
    
    /// <remarks/>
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
    
    /// <remarks/>
    public new bool UseDefaultCredentials {
        get {
            return base.UseDefaultCredentials;
        }
        set {
            base.UseDefaultCredentials = value;
            this.useDefaultCredentialsSetExplicitly = true;
        }
    }
    
    /// <remarks/>
    public event AutoLoginCompletedEventHandler AutoLoginCompleted;
    
    /// <remarks/>
    public event GetNewLicenseCompletedEventHandler GetNewLicenseCompleted;
    
    /// <remarks/>
    public event SendErpInfoCompletedEventHandler SendErpInfoCompleted;
    
    /// <remarks/>
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UserServices/ERPUsers/AutoLogin", RequestNamespace="http://tempuri.org/UserServices/ERPUsers", ResponseNamespace="http://tempuri.org/UserServices/ERPUsers", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public string AutoLogin(string RequestXML) {
        object[] results = this.Invoke("AutoLogin", new object[] {
                    RequestXML});
        return ((string)(results[0]));
    }
    
    /// <remarks/>
    public void AutoLoginAsync(string RequestXML) {
        this.AutoLoginAsync(RequestXML, null);
    }
    
    /// <remarks/>
    public void AutoLoginAsync(string RequestXML, object userState) {
        if ((this.AutoLoginOperationCompleted == null)) {
            this.AutoLoginOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAutoLoginOperationCompleted);
        }
        this.InvokeAsync("AutoLogin", new object[] {
                    RequestXML}, this.AutoLoginOperationCompleted, userState);
    }
    
    private void OnAutoLoginOperationCompleted(object arg) {
        if ((this.AutoLoginCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.AutoLoginCompleted(this, new AutoLoginCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    /// <remarks/>
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UserServices/ERPUsers/GetNewLicense", RequestNamespace="http://tempuri.org/UserServices/ERPUsers", ResponseNamespace="http://tempuri.org/UserServices/ERPUsers", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public string GetNewLicense(string RequestXML) {
        object[] results = this.Invoke("GetNewLicense", new object[] {
                    RequestXML});
        return ((string)(results[0]));
    }
    
    /// <remarks/>
    public void GetNewLicenseAsync(string RequestXML) {
        this.GetNewLicenseAsync(RequestXML, null);
    }
    
    /// <remarks/>
    public void GetNewLicenseAsync(string RequestXML, object userState) {
        if ((this.GetNewLicenseOperationCompleted == null)) {
            this.GetNewLicenseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetNewLicenseOperationCompleted);
        }
        this.InvokeAsync("GetNewLicense", new object[] {
                    RequestXML}, this.GetNewLicenseOperationCompleted, userState);
    }
    
    private void OnGetNewLicenseOperationCompleted(object arg) {
        if ((this.GetNewLicenseCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.GetNewLicenseCompleted(this, new GetNewLicenseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    /// <remarks/>
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UserServices/ERPUsers/SendErpInfo", RequestNamespace="http://tempuri.org/UserServices/ERPUsers", ResponseNamespace="http://tempuri.org/UserServices/ERPUsers", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public string SendErpInfo(string RequestXML) {
        object[] results = this.Invoke("SendErpInfo", new object[] {
                    RequestXML});
        return ((string)(results[0]));
    }
    
    /// <remarks/>
    public void SendErpInfoAsync(string RequestXML) {
        this.SendErpInfoAsync(RequestXML, null);
    }
    
    /// <remarks/>
    public void SendErpInfoAsync(string RequestXML, object userState) {
        if ((this.SendErpInfoOperationCompleted == null)) {
            this.SendErpInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendErpInfoOperationCompleted);
        }
        this.InvokeAsync("SendErpInfo", new object[] {
                    RequestXML}, this.SendErpInfoOperationCompleted, userState);
    }
    
    private void OnSendErpInfoOperationCompleted(object arg) {
        if ((this.SendErpInfoCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.SendErpInfoCompleted(this, new SendErpInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    /// <remarks/>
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
}
