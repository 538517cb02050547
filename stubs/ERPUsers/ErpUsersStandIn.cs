// Stand-in for the vendor's ERPUsers SOAP service (ERPUsers.asmx), a sign-in and licence server
// that cannot be had here. It answers SOAP 1.1 on loopback only: AutoLogin echoes the request it
// got, SendErpInfo acknowledges it, and GetNewLicense always refuses with a SOAP fault.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ERPUsersStandIn
{
    public class ErpUsersStandIn : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Service = "http://tempuri.org/UserServices/ERPUsers";
        private readonly HttpListener listener = new HttpListener();

        public ErpUsersStandIn(int port)
        {
            Url = $"http://127.0.0.1:{port}/UserServices/ERPUsers.asmx";
            listener.Prefixes.Add($"http://127.0.0.1:{port}/UserServices/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; }

        public static void Main(string[] args)
        {
            using (var standIn = new ErpUsersStandIn(int.Parse(args[0])))
            {
                Console.WriteLine("ERPUsers stand-in listening at " + standIn.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose() => listener.Close();

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                Answer(context);
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            // The operation is taken from the first element in Body, and the SOAPAction header is
            // ignored; an ASMX service by default picks the operation from SOAPAction.
            var operation = XDocument.Parse(body).Root.Element(Soap + "Body").Elements().First();
            var request = (string)operation.Element(Service + "RequestXML") ?? string.Empty;
            var name = operation.Name.LocalName;
            XElement content;

            switch (name)
            {
                case "AutoLogin":
                    content = Result(name, "AutoLogin:" + request);
                    break;
                case "SendErpInfo":
                    content = Result(name, $"Received {request.Length} characters");
                    break;
                default:
                    context.Response.StatusCode = 500;
                    content = new XElement(Soap + "Fault",
                        new XElement("faultcode", "soap:Server"),
                        new XElement("faultstring", name == "GetNewLicense" ? "License request refused." : "Unknown operation " + name),
                        new XElement("detail"));
                    break;
            }

            var envelope = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", content)));
            var bytes = Encoding.UTF8.GetBytes(envelope.ToString());
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static XElement Result(string operation, string value)
        {
            return new XElement(Service + (operation + "Response"), new XElement(Service + (operation + "Result"), value));
        }
    }
}
