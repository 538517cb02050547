// Stand-in for the PelteTix cloud, on loopback only. The identity server (a sign-in service) is a
// plain stand-in for the OAuth device flow; the payroll API is a small working replacement that
// serves subscriptions, companies, pay runs and their journal entries from a JSON data file.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelteTixCloudStandIn
{
    public class PelteTixCloudStandIn : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JObject data;
        private readonly ConcurrentDictionary<string, int> deviceCodes = new ConcurrentDictionary<string, int>();
        private readonly ConcurrentDictionary<string, bool> tokens = new ConcurrentDictionary<string, bool>();
        private int deviceAuthorizations;

        public PelteTixCloudStandIn(int port, string dataFile)
        {
            data = JObject.Parse(File.ReadAllText(dataFile));
            BaseAddress = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(BaseAddress);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string BaseAddress { get; }

        /// <summary>
        /// How many device codes were handed out, that is how many sign-ins began.
        /// </summary>
        public int DeviceAuthorizations => deviceAuthorizations;

        /// <summary>
        /// Forgets every token issued, so the next API call gets 401.
        /// </summary>
        public void RevokeTokens() => tokens.Clear();

        public static void Main(string[] args)
        {
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pelteTixCloud.json");
            using (var standIn = new PelteTixCloudStandIn(int.Parse(args[0]), dataFile))
            {
                Console.WriteLine("PelteTix cloud stand-in listening at " + standIn.BaseAddress);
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
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            try
            {
                if (context.Request.HttpMethod == "POST" && path == "/connect/deviceauthorization")
                    DeviceAuthorization(context);
                else if (context.Request.HttpMethod == "POST" && path == "/connect/token")
                    Token(context);
                else if (!tokens.ContainsKey((context.Request.Headers["Authorization"] ?? string.Empty).Replace("Bearer ", string.Empty)))
                    Reply(context, 401, new JObject());
                else
                    Api(context, path);
            }
            catch (Exception ex)
            {
                Reply(context, 500, new JObject { ["message"] = ex.Message });
            }
        }

        private void DeviceAuthorization(HttpListenerContext context)
        {
            Interlocked.Increment(ref deviceAuthorizations);
            var deviceCode = Guid.NewGuid().ToString("N");
            var userCode = deviceCode.Substring(0, 8).ToUpperInvariant();
            deviceCodes[deviceCode] = 0;
            Reply(context, 200, new JObject
            {
                ["device_code"] = deviceCode,
                ["user_code"] = userCode,
                ["verification_uri"] = BaseAddress + "device",
                ["verification_uri_complete"] = BaseAddress + "device?userCode=" + userCode,
                ["expires_in"] = 300,
                ["interval"] = 1
            });
        }

        /// <summary>
        /// A new device code is pending once, then gets a bearer token; an unknown one has expired.
        /// </summary>
        private void Token(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var deviceCode = HttpUtility.ParseQueryString(body)["device_code"] ?? string.Empty;

            if (!deviceCodes.TryGetValue(deviceCode, out var polls))
            {
                // Codes are refused as expired_token only when unknown. The reported expires_in of
                // 300 is never enforced, whereas in the OAuth device flow a server also refuses
                // codes older than that.
                Reply(context, 400, new JObject { ["error"] = "expired_token" });
            }
            else if (polls == 0)
            {
                // No user approval is needed here: the first poll gets authorization_pending and
                // the second gets a token. In the OAuth device flow, a server keeps answering
                // pending until someone confirms the user code at the verification page, and no
                // /device page is served here.
                deviceCodes[deviceCode] = 1;
                Reply(context, 400, new JObject { ["error"] = "authorization_pending" });
            }
            else
            {
                deviceCodes.TryRemove(deviceCode, out _);
                var token = Guid.NewGuid().ToString("N");
                // The 3600-second lifetime sent with the token is not enforced; a token stays
                // valid until RevokeTokens clears it.
                tokens[token] = true;
                Reply(context, 200, new JObject { ["access_token"] = token, ["expires_in"] = 3600, ["token_type"] = "Bearer" });
            }
        }

        private void Api(HttpListenerContext context, string path)
        {
            if (path == "/api/cmsSubscriptions/getSubscriptions")
            {
                Reply(context, 200, new JArray(data["subscriptions"].Select(s => new JObject(((JObject)s).Properties().Where(p => p.Name != "companies")))));
                return;
            }

            var match = Regex.Match(path, @"^/api/(?<account>[^/]+)/(?<alias>[^/]+)/(?<endpoint>.+)$");
            var subscription = data["subscriptions"].FirstOrDefault(s => match.Success && (string)s["accountKey"] == match.Groups["account"].Value && (string)s["subscriptionAlias"] == match.Groups["alias"].Value);
            if (subscription == null)
            {
                Reply(context, 404, new JObject());
                return;
            }

            var companies = (JArray)subscription["companies"];
            var endpoint = match.Groups["endpoint"].Value;
            Match m;
            if (endpoint == "corepatterns/companies")
            {
                Reply(context, 200, new JArray(companies.Select(c => new JObject(((JObject)c).Properties().Where(p => p.Name != "payments")))));
            }
            else if ((m = Regex.Match(endpoint, @"^payroll/payments/getPaymentsByPeriod/(?<company>[^/]+)/(?<year>\d+)/(?<month>\d+)$")).Success)
            {
                var company = companies.FirstOrDefault(c => (string)c["companyKey"] == m.Groups["company"].Value);
                if (company == null)
                {
                    Reply(context, 400, new JObject { ["message"] = $"A empresa {m.Groups["company"].Value} não existe." });
                    return;
                }
                Reply(context, 200, new JArray(company["payments"]
                    .Where(p => ((DateTime)p["period"]).Year == int.Parse(m.Groups["year"].Value) && ((DateTime)p["period"]).Month == int.Parse(m.Groups["month"].Value))
                    .Select(p => new JObject(((JObject)p).Properties().Where(q => q.Name != "document")))));
            }
            else if ((m = Regex.Match(endpoint, @"^payroll/payments/(?<id>[^/]+)/downloadIntegrationData$")).Success)
            {
                Document(context, companies.SelectMany(c => c["payments"]).FirstOrDefault(p => (string)p["id"] == m.Groups["id"].Value));
            }
            else if ((m = Regex.Match(endpoint, @"^payroll/payments/getIntegrationObject/(?<company>[^/]+)/(?<payment>[^/]+)$")).Success)
            {
                var company = companies.FirstOrDefault(c => (string)c["companyKey"] == m.Groups["company"].Value);
                Document(context, company?["payments"].FirstOrDefault(p => (string)p["paymentKey"] == m.Groups["payment"].Value));
            }
            else
            {
                Reply(context, 404, new JObject());
            }
        }

        private static void Document(HttpListenerContext context, JToken payment)
        {
            if (payment == null)
                Reply(context, 404, new JObject());
            else
                Reply(context, 200, payment["document"]);
        }

        private static void Reply(HttpListenerContext context, int status, JToken body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
