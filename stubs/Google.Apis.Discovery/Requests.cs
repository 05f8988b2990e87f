// Stands in for Google.Apis.Requests and Google.Apis.ISerializer of the early Google APIs .NET
// client: a REST call built from a discovery method (path and query parameters, JSON body), sent
// with HttpWebRequest, and its response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Google.Apis.Discovery;
using Newtonsoft.Json;

namespace Google.Apis
{
    public interface ISerializer
    {
        string Format { get; }
        string Serialize(object obj);
        T Deserialize<T>(string input);
    }

    /// <summary>JSON through Json.NET.</summary>
    public class NewtonsoftJsonSerializer : ISerializer
    {
        public string Format { get { return "json"; } }

        public string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public T Deserialize<T>(string input)
        {
            return JsonConvert.DeserializeObject<T>(input);
        }
    }
}

namespace Google.Apis.Requests
{
    public interface IResponse
    {
        HttpStatusCode Status { get; }
        Stream Stream { get; }
        string ReadToEnd();
    }

    public interface IAsyncRequestResult
    {
        /// <summary>The response; throws the error that the call met.</summary>
        IResponse GetResponse();
    }

    public interface IRequest
    {
        IRequest WithBody(string body);
        IRequest WithParameters(IDictionary<string, object> parameters);
        IResponse ExecuteRequest();
        void ExecuteRequestAsync(Action<IAsyncRequestResult> responseHandler);
    }

    public class RequestError
    {
        public int Code { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            return Code + ": " + Message;
        }
    }

    internal class Response : IResponse
    {
        private readonly byte[] m_Content;

        public Response(HttpStatusCode status, byte[] content)
        {
            Status = status;
            m_Content = content;
        }

        public HttpStatusCode Status { get; private set; }

        public Stream Stream { get { return new MemoryStream(m_Content, false); } }

        public string ReadToEnd()
        {
            return Encoding.UTF8.GetString(m_Content);
        }
    }

    internal class AsyncRequestResult : IAsyncRequestResult
    {
        private readonly IResponse m_Response;
        private readonly Exception m_Error;

        public AsyncRequestResult(IResponse response, Exception error)
        {
            m_Response = response;
            m_Error = error;
        }

        public IResponse GetResponse()
        {
            if (m_Error != null)
            {
                throw m_Error;
            }
            return m_Response;
        }
    }

    /// <summary>
    /// One call of a method of a service: path parameters fill the {name} parts of the method
    /// path, the other parameters go to the query string, the body is sent as JSON.
    /// </summary>
    public class Request : IRequest
    {
        private readonly IService m_Service;
        private readonly IMethod m_Method;
        private readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
        private string m_Body;

        public Request(IService service, IMethod method)
        {
            m_Service = service;
            m_Method = method;
            MaximumRetries = 3;
        }

        /// <summary>How often a call failing with a server error (5xx) is sent again.</summary>
        public int MaximumRetries { get; set; }

        public IRequest WithBody(string body)
        {
            m_Body = body;
            return this;
        }

        public IRequest WithParameters(IDictionary<string, object> parameters)
        {
            foreach (var pair in parameters)
            {
                m_Parameters[pair.Key] = pair.Value;
            }
            return this;
        }

        /// <summary>The full address of the call.</summary>
        public Uri BuildRequestUri()
        {
            string path = m_Method.RestPath ?? string.Empty;
            var query = new List<string>();
            foreach (var pair in m_Parameters)
            {
                if (pair.Value == null)
                {
                    continue;
                }
                string value = Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture);
                IParameter parameter;
                bool isPath = m_Method.Parameters != null && m_Method.Parameters.TryGetValue(pair.Key, out parameter)
                    && parameter != null && parameter.ParameterType == "path";
                if (isPath || path.Contains("{" + pair.Key + "}"))
                {
                    path = path.Replace("{" + pair.Key + "}", Uri.EscapeDataString(value));
                }
                else
                {
                    query.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(value));
                }
            }

            string baseUri = m_Service.BaseUri.ToString().TrimEnd('/');
            var builder = new StringBuilder(path.Length > 0 ? baseUri + "/" + path.TrimStart('/') : baseUri);
            if (query.Count > 0)
            {
                builder.Append(builder.ToString().Contains("?") ? "&" : "?");
                builder.Append(string.Join("&", query));
            }
            return new Uri(builder.ToString());
        }

        public IResponse ExecuteRequest()
        {
            int attempt = 0;
            while (true)
            {
                try
                {
                    return Send();
                }
                catch (WebException e)
                {
                    var httpResponse = e.Response as HttpWebResponse;
                    bool serverError = httpResponse != null && (int)httpResponse.StatusCode >= 500;
                    if (!serverError || attempt >= MaximumRetries)
                    {
                        throw;
                    }
                    attempt++;
                }
            }
        }

        public void ExecuteRequestAsync(Action<IAsyncRequestResult> responseHandler)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                IResponse response = null;
                Exception error = null;
                try
                {
                    response = ExecuteRequest();
                }
                catch (Exception e)
                {
                    error = e;
                }
                responseHandler(new AsyncRequestResult(response, error));
            });
        }

        private IResponse Send()
        {
            var request = (HttpWebRequest)WebRequest.Create(BuildRequestUri());
            request.Method = string.IsNullOrEmpty(m_Method.HttpMethod) ? "GET" : m_Method.HttpMethod.ToUpperInvariant();
            request.Accept = "application/json";
            if (m_Service.GZipEnabled)
            {
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }
            if (m_Body != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(m_Body);
                request.ContentType = "application/json; charset=utf-8";
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var content = new MemoryStream())
            {
                stream.CopyTo(content);
                return new Response(response.StatusCode, content.ToArray());
            }
        }
    }
}
