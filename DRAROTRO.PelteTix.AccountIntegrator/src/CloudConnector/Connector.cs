/*
 * Connects to a cloud API through the OAuth device authorization flow and issues authenticated GET
 * requests whose JSON replies are deserialized into the caller's type. A token stored in
 * application settings is reused while it has more than five minutes left. Otherwise a login
 * requests a device code and opens the verification page. It then shows a modal dialog on the
 * owner form's UI thread while the token endpoint is polled in the background. The login's
 * outcome, a token or null, is saved back to settings. Each GET sends the bearer token, repeats
 * through a new login when a stored token gets 401, and turns other failure statuses into
 * HttpRequestException with a user-facing message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DRAROTRO.PelteTix.AccountIntegrator.CloudConnector.Entities;
using DRAROTRO.PelteTix.AccountIntegrator.Properties;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace DRAROTRO.PelteTix.AccountIntegrator.CloudConnector
{
    internal class Connector : IDisposable
    {
        /// <summary>
        /// Sent as client_id on both the device authorization request and every token poll, so both
        /// steps refer to the same client.
        /// </summary>
        private const string ClientID = "PPL-ACCOUNTING-CLIENT";
        internal string IdentityServerBaseAddress { get; }
        internal string ProductBaseAddress { get; }
        /// <summary>
        /// One client serves the login requests and the API calls for the whole lifetime of the
        /// object, until Dispose releases it.
        /// </summary>
        private HttpClient Client { get; set; } = new HttpClient();
        /// <summary>
        /// Null means no usable token; it is loaded from settings, replaced by a login, and cleared
        /// when the API answers 401.
        /// </summary>
        private TokenResponse AuthToken { get; set; }
        /// <summary>
        /// Must be a Form at runtime, because DoAuthenticateAsync casts it to Form to marshal onto
        /// its UI thread and to own the login dialog.
        /// </summary>
        public IWin32Window ParentWindow { get; }

        public Connector(IWin32Window parentWindow, string identityServerBaseAddress, string productBaseAddress)
        {
            ParentWindow = parentWindow;

            IdentityServerBaseAddress = identityServerBaseAddress;
            ProductBaseAddress = productBaseAddress;

            if (Settings.Default.Token != null)
            {
                AuthToken = Settings.Default.Token;
                // Uses the same five-minute margin as IsAuthenticatedAsync: a saved token valid
                // for only three more minutes is dropped at construction, so the first call starts
                // a login.
                if (AuthToken.ValidUntil < DateTime.Now.AddMinutes(5))
                {
                    AuthToken = null;
                }
            }
        }

        public async Task<bool> IsAuthenticatedAsync(bool attemptToAuthenticate = false)
        {
            // A token is accepted only if it stays valid for more than five minutes from now, so
            // it does not expire in the middle of a request.
            if (AuthToken != null && AuthToken.ValidUntil > DateTime.Now.AddMinutes(5))
            {
                return true;
            }

            // Without the flag this is a pure check, with no network traffic and no dialog.
            if (attemptToAuthenticate)
            {
                AuthToken = await DoAuthenticateAsync();

                // Saved even when null, so a failed or cancelled login also erases the persisted
                // token.
                Settings.Default.Token = AuthToken;
                Settings.Default.Save();

                return (AuthToken != null);
            }
            
            return false;
        }

        /// <summary>
        /// Throws when the login yields no token, which includes the user closing the dialog and a
        /// terminal token error.
        /// </summary>
        public async Task AuthenticationRequiredAsync()
        {
            if (!await IsAuthenticatedAsync(true))
            {
                throw new AccessException();
            }
        }

        public async Task<TokenResponse> DoAuthenticateAsync()
        {
            // Runs on the calling thread before any UI appears; a failing status throws
            // HttpRequestException here and no dialog is shown.
            DeviceAuthorizationResponse deviceAuthorizationResponse = await RequestDeviceAuthorizationAsync(Client);

            TokenResponse result = null;

            // Invoke runs the delegate on the form's UI thread and blocks the calling thread until
            // the dialog closes, so callers off the UI thread still get a modal dialog.
            result = (TokenResponse)((Form)ParentWindow).Invoke(new Func<TokenResponse>(() =>
            {
                AuthenticateProgress authForm = new AuthenticateProgress(deviceAuthorizationResponse.UserCode);
                try
                {
                    var cancellationTokenSource = new CancellationTokenSource();
                    // Polling starts only once the dialog is visible. The async handler resumes on
                    // the UI thread, so setting DialogResult there closes the modal dialog safely.
                    authForm.Shown += (async (sender, e) =>
                    {
                        try
                        {
                            result = await RequestAccessTokenAsync(Client, deviceAuthorizationResponse, cancellationTokenSource.Token);
                            authForm.DialogResult = (result != null) ? DialogResult.OK : DialogResult.Abort;
                        }
                        catch (AccessException ex)
                        {
                            // A terminal token error gives No, and any other failure gives Abort;
                            // either way the dialog closes with result null, so the login returns
                            // null.
                            authForm.DialogResult = DialogResult.No;
                            Trace.TraceError(ex.ToString());
                        }
                        catch (Exception ex)
                        {
                            authForm.DialogResult = DialogResult.Abort;
                            Trace.TraceError(ex.ToString());
                        }
                    });

                    // When the dialog closes without a token, for example because the user shut
                    // it, cancelling stops the polling loop at its next check instead of letting
                    // it run on.
                    if (authForm.ShowDialog(ParentWindow) != DialogResult.OK)
                    {
                        cancellationTokenSource.Cancel();
                    }
                }
                finally
                {
                    if (authForm != null)
                        authForm.Dispose();
                }

                // Holds the token only if polling succeeded before the dialog closed; otherwise
                // null.
                return result;
            }));

            return result;
        }

        private async Task<DeviceAuthorizationResponse> RequestDeviceAuthorizationAsync(HttpClient client)
        {
            Console.WriteLine("Requesting authorization...");
            // The path starts with "/", so it resolves from the host root and any path inside
            // IdentityServerBaseAddress is ignored.
            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(IdentityServerBaseAddress), "/connect/deviceauthorization"))
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "client_id", ClientID },
                })
            };

            var response = await client.SendAsync(request);
            response.EnsureSuccessStatusCode();
            var deviceAuthorizationResponse = JsonConvert.DeserializeObject<DeviceAuthorizationResponse>(await response.Content.ReadAsStringAsync());
            // Opens the verification page with the code prefilled in the default browser; the user
            // code is also shown in the dialog, so sign-in goes on when no browser can be opened.
            try
            {
                Process.Start(new ProcessStartInfo { FileName = deviceAuthorizationResponse.VerificationUriComplete, UseShellExecute = true });
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                Trace.TraceWarning(ex.ToString());
            }

            return deviceAuthorizationResponse;
        }

        private async Task<TokenResponse> RequestAccessTokenAsync(HttpClient client, DeviceAuthorizationResponse authResponse, CancellationToken cancellationToken)
        {
            Console.WriteLine("Requesting access token...");
            var tokenEndpointUri = new Uri(new Uri(IdentityServerBaseAddress), "/connect/token");
            // The server's interval is used for every wait; each slow_down reply lengthens it by
            // five seconds, as the device flow requires.
            var pollingDelay = authResponse.Interval;

            // Cancellation is checked only before each request, so a cancelled login ends after
            // the current wait, with null from the return below.
            while (!cancellationToken.IsCancellationRequested)
            {
                // request token
                var request = new HttpRequestMessage(HttpMethod.Post, tokenEndpointUri)
                {
                    Content = new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        { "grant_type", "urn:ietf:params:oauth:grant-type:device_code" },
                        { "device_code", authResponse.DeviceCode },
                        { "client_id", ClientID }
                    })
                };

                // No EnsureSuccessStatusCode here: the error body is needed to tell a pending
                // login from a terminal failure.
                var response = await client.SendAsync(request);
                var jsonResult = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    //  returns access token
                    return JsonConvert.DeserializeObject<TokenResponse>(jsonResult);
                }
                else
                {
                    var tokenError = JsonConvert.DeserializeObject<TokenErrorResponse>(jsonResult);
                    // The comparisons are case-sensitive ordinal matches on the error code.
                    if (tokenError.Error.Equals("authorization_pending") || tokenError.Error.Equals("slow_down"))
                    {
                        // continue polling
                        if (tokenError.Error.Equals("slow_down"))
                        {
                            pollingDelay += 5;
                        }
                        Console.WriteLine("{0}. Waiting...", tokenError.Error);
                        // With an interval of 5, a pending reply waits 5 s; a slow_down raises the
                        // wait to 10 s; later pending replies keep waiting 10 s, because the
                        // increase is never undone.
                        await Task.Delay(TimeSpan.FromSeconds(pollingDelay));
                    }
                    else
                    {
                        // Any other error code ends polling; DoAuthenticateAsync maps this
                        // exception to DialogResult.No.
                        throw new AccessException(string.Format("Não foi possível obter autorização  ({0}).", tokenError.Error));
                    }
                }
            }

            // Reached only after cancellation.
            return null;
        }

        #region IDisposable implementation
        /// <summary>
        /// The null-conditional call makes a second Dispose harmless.
        /// </summary>
        public void Dispose()
        {
            Client?.Dispose();
            Client = null;
        }
        #endregion

        #region Message
        /// <summary>
        /// Shape of a 400 reply body; HandleUnsucessfullRequestAsync reads its message text.
        /// </summary>
        internal class Message
        {
            public string message { get; set; }
        }
        #endregion

        #region AccessException
        [Serializable]
        internal class AccessException : Exception
        {
            public AccessException()
            {
            }

            public AccessException(string message) : base(message)
            {
            }

            public AccessException(string message, Exception innerException) : base(message, innerException)
            {
            }

            protected AccessException(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
        }
        #endregion

        #region REST
        public async Task<T> GetAsync<T>(string endpoint)
        {
            // A token obtained by this call is not replaced again on 401, so the call repeats at
            // most once.
            bool hadToken = await IsAuthenticatedAsync();
            // May show the login dialog; throws AccessException when no token results.
            await AuthenticationRequiredAsync();

            Console.WriteLine("Invoking the API...");
            // The path has no leading slash, so it resolves relative to the base: a base ending in
            // x/y/ gives x/y/api/..., while one ending in x/y gives x/api/....
            var uri = new Uri(new Uri(ProductBaseAddress), "api/" + endpoint);
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            // The header is set on each request rather than on the shared client, so a token
            // replaced by a login is used by the very next request.
            request.Headers.TryAddWithoutValidation("Authorization", string.Format("Bearer {0}", AuthToken.AccessToken));
            // After ConfigureAwait(false) the method may continue off the UI thread; a repeated
            // login still works because DoAuthenticateAsync marshals through Invoke.
            var httpResponse = await Client.SendAsync(request).ConfigureAwait(false);

            if (!httpResponse.IsSuccessStatusCode)
            {
                if (httpResponse.StatusCode == HttpStatusCode.Unauthorized && hadToken)
                {
                    // On 401 a stored token is dropped and the call repeats, which triggers a
                    // fresh device login; a 401 with that new token is reported below.
                    AuthToken = null;
                    return await GetAsync<T>(endpoint);
                }

                // Throws for every status except 402, 407 and 505, which fall through and are
                // read as the body.
                await HandleUnsucessfullRequestAsync(httpResponse);
            }

            // Reached on success, or after the handler returns without throwing.
            string data = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

            Console.WriteLine("Success!");
            return JsonConvert.DeserializeObject<T>(data);
        }

        /// <summary>
        /// Same flow as the other overload, but scopes the endpoint to a subscription; with a null
        /// subscription the endpoint is resolved as given, without the "api/" prefix.
        /// </summary>
        public async Task<T> GetAsync<T>(string endpoint, Subscription subscription)
        {
            bool hadToken = await IsAuthenticatedAsync();
            await AuthenticationRequiredAsync();

            Console.WriteLine("Invoking the API...");
            var baseAddress = new Uri(ProductBaseAddress);
            var path = endpoint;
            if (subscription != null)
            {
                // The leading "/" resolves from the host root, so any path in ProductBaseAddress
                // is dropped here, unlike in the overload above.
                path = "/api/" + subscription.ToUrl() + "/" + endpoint;
            }
            var uri = new Uri(baseAddress, path);
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            request.Headers.TryAddWithoutValidation("Authorization", string.Format("Bearer {0}", AuthToken.AccessToken));
            var httpResponse = await Client.SendAsync(request).ConfigureAwait(false);

            if (!httpResponse.IsSuccessStatusCode)
            {
                if (httpResponse.StatusCode == HttpStatusCode.Unauthorized && hadToken)
                {
                    AuthToken = null;
                    // Same single repeat as the other overload: the inner call sees no token, logs
                    // in, and a second 401 goes to the handler.
                    return await GetAsync<T>(endpoint, subscription);
                }

                await HandleUnsucessfullRequestAsync(httpResponse);
            }

            string data = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

            Console.WriteLine("Success!");
            return JsonConvert.DeserializeObject<T>(data);
        }

        /// <summary>
        /// Called only with a non-success status. Case order in a switch does not matter, so the
        /// default covers every code not listed, including other 4xx and 5xx.
        /// </summary>
        private async Task HandleUnsucessfullRequestAsync(HttpResponseMessage httpResponse)
        {
            switch (httpResponse.StatusCode)
            {
                // A JSON body with a message gives that text. A body that fails to parse, or
                // parses to null, gives the raw body. A blank body gives the fixed message. The
                // first catch rethrows, so the message is not replaced by the generic handler.
                case HttpStatusCode.BadRequest:  // 400 - Bad Request
                    string info = string.Empty;
                    try
                    {
                        info = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                        throw new HttpRequestException(JsonConvert.DeserializeObject<Message>(info).message);
                    }
                    catch (HttpRequestException)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        if (!string.IsNullOrWhiteSpace(info))
                        {
                            throw new HttpRequestException(info);
                        }

                        throw new HttpRequestException("Pedido inválido.");
                    }

                case HttpStatusCode.Unauthorized:  // 401 - Unauthorized: the caller is not authenticated properly (e.g. expired token)
                    // Reached only for a 401 with no token carried over from before the call;
                    // clearing it makes the next call start a fresh login.
                    AuthToken = null;  
                    throw new HttpRequestException("Não é possível aceder ao recurso ou entidade por falta de permissões.");

                case HttpStatusCode.Forbidden:  // 403 - Forbidden: caller is does not have permission to execute the API
                    throw new HttpRequestException("O acesso ao recurso ou entidade foi negado.");

                case HttpStatusCode.NotFound:  // 404 - Not Found: the requested resource does not exist
                    throw new HttpRequestException("Ocorreu ao erro ao aceder ao recurso ou entidade e já não estará disponivel.");

                case HttpStatusCode.MethodNotAllowed:  // 405 - Method not allowed, only GET, PUT, POST, and DELETE are allowed
                    throw new HttpRequestException("Ocorreu um erro interno ao serviço. Tente mais tarde (MethodNotAllowed).");

                case HttpStatusCode.RequestTimeout:  // 408 - timeout
                case HttpStatusCode.InternalServerError:  // 500 - Internal Server Error: an unexpected server error condition
                    throw new HttpRequestException("Ocorreu um erro interno ao serviço. Tente mais tarde.");

                case HttpStatusCode.BadGateway:  // 502 - Bad Gateway: service unavailable

                case HttpStatusCode.ServiceUnavailable:  // 503 - Service Unavailable
                case HttpStatusCode.GatewayTimeout:  // 504 - Gateway Timeout
                    throw new HttpRequestException("O serviço não está disponivel. Tente mais tarde.");

                default:
                    throw new HttpRequestException("Ocorreu um erro ao aceder ao serviço. Tente mais tarde.");

                case HttpStatusCode.HttpVersionNotSupported:  // 505 - HTTP Version Not Supported
                case HttpStatusCode.PaymentRequired:  // 402 - Payment Required
                case HttpStatusCode.ProxyAuthenticationRequired:  // 407 - Proxy Authentication Required
                    break;
            }
        }
        #endregion
    }
}
