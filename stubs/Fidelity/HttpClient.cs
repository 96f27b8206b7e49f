// Stand-in for Fidelity's HTTP client: JSON requests over System.Net.Http with the given request headers;
// a response that is not a success raises RequestException with its HTTP status in responseCode (0 when
// no answer came).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Fidelity.Authentication
{
    public class RequestException : Exception
    {
        public readonly long responseCode;

        public RequestException(long responseCode, string message, Exception inner = null) : base(message, inner)
        {
            this.responseCode = responseCode;
        }
    }

    public interface IHttpClient
    {
        Task<string> DoGet(string url, Dictionary<string, string> headers);
        Task<string> DoPost(string url, string json, Dictionary<string, string> headers);
        Task<string> DoDelete(string url, string json, Dictionary<string, string> headers);
    }

    public class HttpClient : IHttpClient
    {
        private static readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly UnityEngine.ILogger logger;
        private readonly CancellationTokenSource cancellationTokenSource;

        public HttpClient(UnityEngine.ILogger logger, CancellationTokenSource cancellationTokenSource)
        {
            this.logger = logger;
            this.cancellationTokenSource = cancellationTokenSource;
        }

        public Task<string> DoGet(string url, Dictionary<string, string> headers) => Send(HttpMethod.Get, url, null, headers);

        public Task<string> DoPost(string url, string json, Dictionary<string, string> headers) => Send(HttpMethod.Post, url, json, headers);

        public Task<string> DoDelete(string url, string json, Dictionary<string, string> headers) => Send(HttpMethod.Delete, url, json, headers);

        private async Task<string> Send(HttpMethod method, string url, string json, Dictionary<string, string> headers)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, url);
            if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers) request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            logger?.Log(LogType.Log, $"[HttpClient] {method} {url}");
            HttpResponseMessage response;
            try
            {
                response = await client.SendAsync(request, cancellationTokenSource?.Token ?? CancellationToken.None).ConfigureAwait(false);
            }
            catch (HttpRequestException e)
            {
                throw new RequestException(0, $"{method} {url} failed: {e.Message}", e);
            }
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new RequestException((long)response.StatusCode, $"{method} {url} answered {(int)response.StatusCode}: {body}");
            }
            return body;
        }
    }
}
