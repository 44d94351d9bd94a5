// Stand-in for the ticket service, for the tests: an HttpListener on 127.0.0.1 that answers the two
// calls QRService makes (auth and task creation) and keeps the tasks it creates.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Pyrus
{
    public sealed class PyrusServer : IDisposable
    {
        public class CreatedTask
        {
            public int FormId;
            public Dictionary<string, string> Fields;
        }

        private readonly string _login;
        private readonly string _securityKey;
        private readonly string _prefix;
        private readonly HttpListener _listener = new HttpListener();
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly List<CreatedTask> _tasks = new List<CreatedTask>();

        public PyrusServer(string login, string securityKey)
        {
            _login = login;
            _securityKey = securityKey;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _prefix = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(_prefix);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string AuthUrl => _prefix + "api/v4/auth";

        public List<CreatedTask> Tasks
        {
            get { lock (_tasks) return _tasks.ToList(); }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }
                using (HttpListenerResponse response = context.Response)
                {
                    JObject answer = Answer(context.Request);
                    if (answer == null)
                    {
                        response.StatusCode = 401;
                        continue;
                    }
                    byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
                    response.ContentType = "application/json; charset=utf-8";
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        /// <summary>
        /// Null for a refused request.
        /// </summary>
        private JObject Answer(HttpListenerRequest request)
        {
            JObject body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = JObject.Parse(reader.ReadToEnd());

            lock (_tasks)
            {
                if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/api/v4/auth")
                {
                    if ((string)body["login"] != _login || (string)body["security_key"] != _securityKey)
                        return null;
                    string token = Guid.NewGuid().ToString("N");
                    _tokens.Add(token);
                    return new JObject { ["access_token"] = token, ["api_url"] = _prefix + "v4/" };
                }
                if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/v4/tasks")
                {
                    string authorization = request.Headers["Authorization"] ?? "";
                    if (!authorization.StartsWith("Bearer ") || !_tokens.Contains(authorization.Substring(7)))
                        return null;
                    _tasks.Add(new CreatedTask
                    {
                        FormId = (int)body["form_id"],
                        Fields = body["fields"].ToDictionary(f => (string)f["name"], f => (string)f["value"])
                    });
                    return new JObject { ["task"] = new JObject { ["id"] = _tasks.Count } };
                }
                return null;
            }
        }
    }
}
