// Stand-ins for .NET Framework types that the linked files of Telrirex.Services.Client,
// Telrirex.Services.Shared and Telrirex.PlatformIntegration name but .NET 10 lacks: WebHttpBinding (System.ServiceModel.Web), IContractBehaviorAttribute (System.ServiceModel),
// the WPF Dispatcher (WindowsBase) and WebRequestHandler (System.Net.Http.WebRequest). The token
// server reaches none of them: only the members named are here, and they throw when called.
#if NET
using System;
using System.ServiceModel.Channels;

namespace System.ServiceModel
{
    public enum WebHttpSecurityMode
    {
        None,
        Transport,
        TransportCredentialOnly
    }

    public class WebHttpSecurity
    {
        public WebHttpSecurityMode Mode { get; set; }

        public HttpTransportSecurity Transport { get; } = new HttpTransportSecurity();
    }

    public class WebHttpBinding : Binding
    {
        public WebHttpBinding()
        {
        }

        public WebHttpBinding(WebHttpSecurityMode mode)
        {
            Security.Mode = mode;
        }

        public System.Xml.XmlDictionaryReaderQuotas ReaderQuotas { get; set; } = new System.Xml.XmlDictionaryReaderQuotas();

        public long MaxReceivedMessageSize { get; set; }

        public int MaxBufferSize { get; set; }

        public long MaxBufferPoolSize { get; set; }

        public WebHttpSecurity Security { get; } = new WebHttpSecurity();

        public override string Scheme => "https";

        public override BindingElementCollection CreateBindingElements() => throw new PlatformNotSupportedException();
    }
}

namespace System.ServiceModel.Description
{
    public interface IContractBehaviorAttribute
    {
        Type TargetContract { get; }
    }
}

namespace System.Windows.Threading
{
    public enum DispatcherPriority
    {
        Background = 4
    }

    public sealed class DispatcherOperation
    {
    }

    public sealed class Dispatcher
    {
        public static Dispatcher CurrentDispatcher => throw new PlatformNotSupportedException();

        public static void Run() => throw new PlatformNotSupportedException();

        public DispatcherOperation InvokeAsync(Action callback) => throw new PlatformNotSupportedException();

        public void BeginInvokeShutdown(DispatcherPriority priority) => throw new PlatformNotSupportedException();
    }
}

namespace System.Net.Http
{
    public class WebRequestHandler : HttpClientHandler
    {
    }
}
#endif
