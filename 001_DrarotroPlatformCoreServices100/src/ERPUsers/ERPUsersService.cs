using Drarotro.Platform.CoreServices100.Exceptions;
using Drarotro.Platform.CoreServices100.Properties;
using System.CodeDom.Compiler;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Drarotro.Platform.CoreServices100.ERPUsers
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
    public delegate void AutoLoginCompletedEventHandler(object sender, AutoLoginCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
    public delegate void GetNewLicenseCompletedEventHandler(object sender, GetNewLicenseCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
    public delegate void SendErpInfoCompletedEventHandler(object sender, SendErpInfoCompletedEventArgs e);
}
