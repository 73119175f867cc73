/*
 * Sends JSON HTTP requests to BaseUrl joined with a relative path and turns the responses into
 * typed results or a MonitoringCommonActionException. Each verb method builds and sends its
 * request through Execute, then GetResultFromClientResponse deserialises a success body as T or
 * throws a status-bearing exception. Transport failures and HTML 503 or 404 pages become
 * service_unavailable; other error bodies are read as a JSON Status. The class owns its HttpClient
 * and disposes it.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Threading.Tasks;

namespace TORBETOR.Monitoring.Common.Action.Client
{
    public class WebApiClient : IWebApiClient
    {
        private readonly HttpClient _client;
        public string BaseUrl { get; set; }

        public WebApiClient()
        {
            _client = new HttpClient();
            _client.DefaultRequestHeaders.Accept.Clear();
            // hal+json carries the default quality of 1, so it is preferred over plain JSON at
            // 0.5.
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/hal+json"));
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json", 0.5));
        }

        public async Task<T> Get<T>(string requestUri, string correlationId = null)
        {
            return await GetResultFromClientResponse<T>(await Execute(requestUri, HttpMethod.Get, null, correlationId));
        }

        public async Task<T> Post<T>(string requestUri, object content, string correlationId = null)
        {
            return await GetResultFromClientResponse<T>(await Execute(requestUri, HttpMethod.Post, content, correlationId));
        }

        public async Task<T> Put<T>(string requestUri, object content, string correlationId = null)
        {
            return await GetResultFromClientResponse<T>(await Execute(requestUri, HttpMethod.Put, content, correlationId));
        }

        public async Task<T> Delete<T>(string requestUri, string correlationId = null)
        {
            return await GetResultFromClientResponse<T>(await Execute(requestUri, HttpMethod.Delete, null, correlationId));
        }

        private static async Task<T> GetResultFromClientResponse<T>(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }

            // ContentType may be absent; the media type is then null and the HTML check is
            // skipped.
            var mediaType = response.Content.Headers.ContentType?.MediaType;
            if (mediaType == "text/html")
            {
                // Only 503 and 404 HTML pages are mapped here; other HTML errors fall through to
                // the JSON reading below.
                switch (response.StatusCode)
                {
                    case System.Net.HttpStatusCode.ServiceUnavailable:
                    case System.Net.HttpStatusCode.NotFound:
                        throw new MonitoringCommonActionException(GetServiceUnavailableError());
                }
            }

            // Every other failure is assumed to carry a JSON Status body; a non-JSON body makes
            // the deserialiser throw instead, and an empty one gives the reason phrase alone.
            throw new MonitoringCommonActionException(JsonConvert.DeserializeObject<Status>(await response.Content.ReadAsStringAsync())
                ?? new Status { Description = response.ReasonPhrase });
        }

        private async Task<HttpResponseMessage> Execute(string requestUri, HttpMethod method, object value, string correlationId = null)
        {
            var url = BaseUrl.TrimEnd('/') + "/" + requestUri.TrimStart('/');
            var request = new HttpRequestMessage(method, url);
            // Null content, as for Get and Delete, sends no body; otherwise the object is
            // serialised as JSON.
            if (value != null)
            {
                request.Content = new ObjectContent<object>(value, new JsonMediaTypeFormatter());
            }
            // Null, empty or whitespace correlation ids send no X-Request-ID header.
            if (!string.IsNullOrWhiteSpace(correlationId))
            {
                request.Headers.Remove("X-Request-ID");
                request.Headers.Add("X-Request-ID", correlationId);
            }

            // Only HttpRequestException is mapped, with its message appended; other failures, such
            // as cancellation, propagate unchanged.
            try
            {
                return await _client.SendAsync(request);
            }
            catch (HttpRequestException ex)
            {
                throw new MonitoringCommonActionException(GetServiceUnavailableError(ex.Message));
            }
        }

        /// <summary>
        /// Without extra information the description is the fixed text alone; with it, the
        /// information follows in parentheses.
        /// </summary>
        private static Status GetServiceUnavailableError(string extraInfo = null)
        {
            return new Status
            {
                Code = StatusCode.service_unavailable,
                Description = string.IsNullOrEmpty(extraInfo) ? "The CTS service is unavailable" : $"The CTS service is unavailable ({extraInfo})"
            };
        }

         public void Dispose()
        {
            _client.Dispose();
        }
    }

    public interface IWebApiClient : IDisposable
    {
        string BaseUrl { get; set; }
        Task<T> Get<T>(string requestUri, string correlationId = null);
        Task<T> Post<T>(string requestUri, object content, string correlationId = null);
        Task<T> Put<T>(string requestUri, object content, string correlationId = null);
        Task<T> Delete<T>(string requestUri, string correlationId = null);
    }
}
