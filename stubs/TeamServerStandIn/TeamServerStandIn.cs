// Stand-in for the management server ("team server") that the agent service registers with and
// reports to. It is not that server: a small HTTP server on 127.0.0.1 that prints each request it
// receives (method, path, headers, body) and answers as plainly as lets the agent's client run:
// 204 No Content to the server update (paths under /Telrario/s/), 200 with the JSON body "{}" to
// everything else (the server startup reply is read as an empty feature configuration).
//
// Start:  mono TeamServerStandIn.exe [port]      (or the environment variable TEAMSERVER_STANDIN_PORT;
//                                                 default 18480). Ctrl+C stops it.
// Then point the service at it with the setting api.url: http://127.0.0.1:<port>
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace TeamServerStandIn
{
    public class RecordedRequest
    {
        public string Method { get; set; }

        public string Path { get; set; }

        public NameValueCollection Headers { get; set; }

        public string Body { get; set; }

        public int AnsweredStatus { get; set; }

        public override string ToString()
        {
            var text = new StringBuilder().AppendLine($"{Method} {Path}");
            foreach (string name in Headers)
            {
                text.AppendLine($"  {name}: {Headers[name]}");
            }

            return text.AppendLine($"  body: {Body}").Append($"  -> {AnsweredStatus}").ToString();
        }
    }

    public sealed class StandInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<RecordedRequest> _requests = new List<RecordedRequest>();
        private volatile bool _stopping;

        /// <summary>
        /// When set, every request is answered with this status and no body.
        /// </summary>
        public HttpStatusCode? AnswerStatus { get; set; }

        public event Action<RecordedRequest> RequestReceived;

        public StandInServer(int port)
        {
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public List<RecordedRequest> Requests
        {
            get { lock (_requests) return new List<RecordedRequest>(_requests); }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "TeamServerStandIn" }.Start();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (_stopping)
                {
                    return;
                }

                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"Could not answer {context.Request.HttpMethod} {context.Request.Url}: {e.Message}");
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var recorded = new RecordedRequest
            {
                Method = request.HttpMethod,
                Path = request.Url.AbsolutePath,
                Headers = request.Headers,
                Body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd()
            };

            var status = AnswerStatus ?? (recorded.Path.StartsWith("/Telrario/s/") ? HttpStatusCode.NoContent : HttpStatusCode.OK);
            recorded.AnsweredStatus = (int)status;
            lock (_requests) _requests.Add(recorded);
            RequestReceived?.Invoke(recorded);

            context.Response.StatusCode = (int)status;
            if (status == HttpStatusCode.OK && AnswerStatus == null)
            {
                var body = Encoding.UTF8.GetBytes("{}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
            }

            context.Response.Close();
        }

        public void Dispose()
        {
            _stopping = true;
            _listener.Close();
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            var portText = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("TEAMSERVER_STANDIN_PORT");
            var port = string.IsNullOrEmpty(portText) ? 18480 : int.Parse(portText);

            using (var server = new StandInServer(port))
            using (var stop = new ManualResetEventSlim())
            {
                server.RequestReceived += request => Console.WriteLine(request + Environment.NewLine);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                server.Start();
                Console.WriteLine($"Team server stand-in listening on http://127.0.0.1:{port}/ (Ctrl+C stops it)");
                stop.Wait();
            }

            return 0;
        }
    }
}
