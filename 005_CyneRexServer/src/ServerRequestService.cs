/*
 * Sends named method calls to the backend as JSON in the single form field json_input over HTTP
 * POST, and turns the JSON envelope of each reply into a result or an exception. The public
 * Request overloads pick serializer settings, call RequestRaw and unwrap results. RequestRaw
 * builds the body through BuildRequest and maps cancellation to TimeoutException. The private
 * RequestRaw performs the HTTP exchange and the error checks. Configuration and default settings
 * are static and shared, so ServerConfiguration.Init has to run before this type is first used.
 */
using SolviTro.Core.Extensions;
using SolviTro.Core.Infraestructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ServiceDefinitions.Server;
using CyneRex.Security.Identity;
using CyneRex.Server.Infraestructure;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CyneRex.Server
{
    public class ServerRequestService
    {  
        /// <summary>
        /// Read once at type initialization: without a prior Init the exception from Current
        /// surfaces as a TypeInitializationException. A later Init is not seen here, but overrides
        /// set on the captured instance are.
        /// </summary>
        private static readonly IServerConfiguration Configuration = ServerConfiguration.Current;
        /// <summary>
        /// Shared by every call without a configurator; configured calls get a fresh copy, so this
        /// instance stays unchanged.
        /// </summary>
        private static readonly JsonSerializerSettings SerializationSettings = BuildDefaultSerializationSettings();

        /// <summary>
        /// One named argument, serialized as k plus either v or values.
        /// </summary>
        internal class RequestArgument
        {
            public RequestArgument(KeyValuePair<string, object?> argument)
                : this(argument.Key, argument.Value)
            { }

            public RequestArgument(string key, object? value)
            {
                K = key;
                // Values whose type, or array element type, carries a JsonConverterAttribute go to
                // V and its converter, and other arrays go to Values. Everything else, including
                // null (Map then yields null, not true), goes to V. Example: key "ids" with int[]
                // {1, 2} gives {"k":"ids","values":[1,2]}.
                if (value?.GetType().Map(t =>
                {
                    t = t.HasElementType ? t.GetElementType()! : t;
                    var hasSpecializedSerializer = t.GetCustomAttributes(typeof(JsonConverterAttribute), inherit: true).Length > 0;
                    return hasSpecializedSerializer;
                }) == true)
                {
                    this.V = value;
                }
                else if (value is Array)
                {
                    this.Values = value;
                }
                else
                {
                    this.V = value;
                }
            }

            public string K { get; set; }
            [JsonConverter(typeof(ObbezoKeyValuePairJsonConverter))]
            public object? V { get; set; }
            /// <summary>
            /// Newtonsoft calls ShouldSerialize methods by convention; together these emit exactly
            /// one of v or values, and a null argument still writes v.
            /// </summary>
            public bool ShouldSerializeV() => this.V != null || this.Values == null;
            public object? Values { get; set; }
            public bool ShouldSerializeValues() => this.Values != null;
        }

        internal class RequestMessage : IRequestMessage
        {
            public RequestMessage(string methodName, RequestArgument[] arguments)
            {
                MethodName = methodName.NullIfEmptyOrWhitespace() ?? throw new ArgumentNullException(nameof(methodName));
                MethodParams = arguments;
            }

            public string MethodName { get; set; }
            public RequestArgument[]? MethodParams { get; set; }
        }

        /// <summary>
        /// Reply envelope: Error equal to 0 marks success, and Error_code and Error_desc feed the
        /// exceptions thrown otherwise.
        /// </summary>
        internal class RequestResult
        {
            public int? Error { get; set; }
            public string? Error_code { get; set; }
            public string? Error_desc { get; set; }
        }

        internal class RequestResult<T> : RequestResult
            where T : class
        {
            public T? results { get; set; }
        }

        public async Task Request<TReq>(string methodName, TReq parameters, string? bearer = null, Action<JsonSerializerSettings>? settingsConfigurator = null)
            where TReq : class
        {
            // Configurators receive freshly built defaults, so the shared settings are never
            // altered. RequestRaw has already thrown unless Error was 0, so the check below
            // re-checks the same text parsed with these settings.
            var settings = settingsConfigurator != null ? BuildDefaultSerializationSettings().Apply(s => settingsConfigurator(s)) : SerializationSettings;
            var r = JsonConvert.DeserializeObject<RequestResult>(await RequestRaw(methodName, parameters, bearer, settings), settings);
            if (r == null) { throw new InvalidProgramException("Error deserializing server response."); }

            if (r.Error != 0) { throw new ServiceException(r.Error_desc ?? "Invalid Server Response", r.Error_code ?? "BAD_RESPONSE"); }
            return;
        }

        /// <summary>
        /// parameters may be null, which sends a null methodParams. A missing or null results
        /// throws BAD_RESPONSE even when Error is 0.
        /// </summary>
        public async Task<TResp> Request<TReq, TResp>(string methodName, TReq parameters = null, string? bearer = null, Action<JsonSerializerSettings>? settingsConfigurator = null)
            where TReq : class
            where TResp : class
        {
            var settings = settingsConfigurator != null ? BuildDefaultSerializationSettings().Apply(s => settingsConfigurator(s)) : SerializationSettings;
            var r = JsonConvert.DeserializeObject<RequestResult<TResp>>(await RequestRaw(methodName, parameters, bearer, settings), settings);
            if (r == null) { throw new InvalidProgramException("Error deserializing server response."); }

            if (r.Error != 0) { throw new ServiceException(r.Error_desc ?? "Invalid Server Response", r.Error_code ?? "BAD_RESPONSE"); }
            if (r.results == null) { throw new ServiceException("Missing result data from server response.", "BAD_RESPONSE"); }
            return r.results;
        }

        /// <summary>
        /// Same flow, but the caller supplies a ready message, so no method name is checked.
        /// </summary>
        public async Task Request(IRequestMessage parameters, string? bearer, Action<JsonSerializerSettings>? settingsConfigurator = null)
        {
            var settings = settingsConfigurator != null ? BuildDefaultSerializationSettings().Apply(s => settingsConfigurator(s)) : SerializationSettings;
            var r = JsonConvert.DeserializeObject<RequestResult>(await RequestRaw(parameters, bearer, settings), settings);
            if (r == null) { throw new InvalidProgramException("Error deserializing server response."); }

            if (r.Error != 0) { throw new ServiceException(r.Error_desc ?? "Invalid Server Response", r.Error_code ?? "BAD_RESPONSE"); }
            return;
        }

        public async Task<TResp> Request<TResp>(IRequestMessage parameters, string? bearer = null, Action<JsonSerializerSettings>? settingsConfigurator = null)
            where TResp : class
        {
            var settings = settingsConfigurator != null ? BuildDefaultSerializationSettings().Apply(s => settingsConfigurator(s)) : SerializationSettings;
            var r = JsonConvert.DeserializeObject<RequestResult<TResp>>(await RequestRaw(parameters, bearer, settings), settings);
            if (r == null) { throw new InvalidProgramException("Error deserializing server response."); }

            if (r.Error != 0) { throw new ServiceException(r.Error_desc ?? "Invalid Server Response", r.Error_code ?? "BAD_RESPONSE"); }
            if (r.results == null) { throw new ServiceException("Missing result data from server response.", "BAD_RESPONSE"); }
            return r.results;
        }

        /// <summary>
        /// Building and sending share one try, so an OperationCanceledException from either,
        /// including the TaskCanceledException HttpClient raises on timeout, becomes a
        /// TimeoutException. Other exceptions pass through unchanged.
        /// </summary>
        public async Task<string> RequestRaw<TReq>(string methodName, TReq parameters, string? bearer, JsonSerializerSettings settings)
            where TReq : class
        {
            try
            {
                if (methodName.IsNullOrWhitespace()) { throw new ArgumentNullException(nameof(methodName)); }

                return await RequestRaw(BuildRequest(methodName, parameters, settings), bearer);
            }
            catch (OperationCanceledException e)
            {
                throw new TimeoutException("Server timed out", e);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<string> RequestRaw(IRequestMessage message, string? bearer, JsonSerializerSettings settings)
        {
            try
            {
                return await RequestRaw(BuildRequest(message, settings), bearer);
            }
            catch (OperationCanceledException e)
            {
                throw new TimeoutException("Server timed out", e);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The user's SessionID becomes the bearer; payload must already be a complete form body,
        /// such as one from BuildRequest.
        /// </summary>
        public Task<string> RequestRaw(string payload, IUserIdentity user, JsonSerializerSettings settings)
        {
            return RequestRaw(payload, (user ?? throw new ArgumentNullException(nameof(user))).SessionID);
        }

        /// <summary>
        /// A new handler and HttpClient are created and disposed per call, with gzip and deflate
        /// replies decompressed automatically. Accept-Language is the current thread culture's
        /// two-letter code, e.g. "es" for es-ES.
        /// </summary>
        private async Task<string> RequestRaw(string payload, string? bearer)
        {
            if (payload.IsNullOrWhitespace()) { throw new ArgumentNullException(nameof(payload)); }

            using(var httpClientHandler = new HttpClientHandler()
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            })
            using(var client = new HttpClient(httpClientHandler))
            {
                client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName));
                if (bearer.IsNotNullOrWhitespace())
                {
                    client.DefaultRequestHeaders.Add("X-Bearer", bearer);
                }

                // The POST starts here but is awaited inside the try, so a connection failure
                // surfaces there as HttpRequestException and is rewrapped below.
                var request = client.PostAsync(Configuration.ServiceUri, new StringContent(payload, Encoding.UTF8, "application/x-www-form-urlencoded"));

                string? responseMessage = null;
                HttpResponseMessage? response = null;
                try
                {
                    response = await request; // Can fail
                    // The body is read before EnsureSuccessStatusCode; a non-success status then
                    // throws HttpRequestException, rethrown below with the ReasonPhrase, e.g. "Not
                    // Found", as its message.
                    responseMessage = await response.Content.ReadAsStringAsync();
                    response.EnsureSuccessStatusCode();
                    // Always parsed with the default settings, whatever the caller configured. A
                    // body of null yields the empty-response exception, and malformed JSON throws
                    // a Newtonsoft exception that isn't caught here.
                    var error = JsonConvert.DeserializeObject<RequestResult>(responseMessage, SerializationSettings);
                    if (error == null)
                    {
                        throw new ServiceException("Empty server response", "UNKNOWN_ERROR");
                    }
                    // Success needs Error present and equal to 0. A reply without an error field
                    // falls through to a ServiceException coded UNKNOWN_ERROR unless error_code
                    // was sent.
                    if (error.Error.HasValue && error.Error == 0)
                    { // Success
                        return responseMessage;
                    }
                    // This one code is reported as FormatException with the server's description
                    // instead of a ServiceException.
                    if (error.Error_code == nameof(ObbezoErrors.WRONG_DATASET))
                    {
                        throw new FormatException(error.Error_desc);
                    }
                    else
                    {
                        throw new ServiceException(error.Error_desc ?? "Unknown Server Error", error.Error_code ?? "UNKNOWN_ERROR");
                    }
                }
                catch (HttpRequestException e)
                {
                    // Only HttpRequestException is rewrapped, so ServiceException and
                    // FormatException leave unchanged. When no response arrived, the original
                    // message is kept.
                    throw new HttpRequestException(response?.ReasonPhrase ?? e.Message, e);
                }
            }
        }

        public string BuildRequest<TReq>(string methodName, TReq? parameters, JsonSerializerSettings? settings = null)
            where TReq : class
        {
            if (methodName.IsNullOrWhitespace()) { throw new ArgumentNullException(nameof(methodName)); }

            IRequestMessage param;
            settings ??= SerializationSettings;
            // An IRequestMessage passed as parameters is sent as it stands with its own name;
            // methodName is then only validated.
            if (parameters is IRequestMessage r)
            {
                param = r;
            }
            else
            {
                // Each key/value pair GetValues yields becomes a RequestArgument, so methodParams
                // holds one k object per pair; null parameters leave methodParams null.
                param = new RequestMessage(methodName, parameters?.GetValues().Select(p => new RequestArgument(p)).ToArray());
            }
            // The JSON is sent escaped as the single form field json_input.
            return $"json_input={Uri.EscapeDataString(JsonConvert.SerializeObject(param, settings))}";
        }

        public string BuildRequest(IRequestMessage message, JsonSerializerSettings? settings = null)
        {
            if (message == null) { throw new ArgumentNullException(nameof(message)); }

            settings ??= SerializationSettings;
            return $"json_input={Uri.EscapeDataString(JsonConvert.SerializeObject(message, settings))}";
        }

        public bool IsValidPayload([NotNullWhen(returnValue:true)] string? payload)
        {
            if (payload == null || payload.Length == 0) { return false; }
            // Accepts bare JSON or a json_input= body, matched case-insensitively; further form
            // fields after the JSON stay in the unescaped text and are checked with it.
            if (payload.StartsWith("json_input=", StringComparison.InvariantCultureIgnoreCase))
            {
                // 11 is the length of "json_input=", so only the escaped JSON that follows is
                // checked.
                payload = Uri.UnescapeDataString(payload.Substring(11));
            }

            return payload.IsValidJson();
        }

        /// <summary>
        /// Camel-case naming turns K, MethodName and Error_code into k, methodName and error_code,
        /// while names set through attributes are kept. Dates are converted to UTC, and output is
        /// unindented.
        /// </summary>
        private static JsonSerializerSettings BuildDefaultSerializationSettings()
        {
            return new JsonSerializerSettings()
            {
                ContractResolver = new DefaultContractResolver()
                {
                     NamingStrategy = new CamelCaseNamingStrategy()
                     {
                         OverrideSpecifiedNames = false
                     }
                },
                Formatting = Formatting.None,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc
            };
        }
    }
}
