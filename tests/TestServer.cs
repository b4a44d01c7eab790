/*
 * Answers each HTTP request with the status and body registered for its path, or with 404 and an
 * empty body, and counts requests per path. The constructor finds a free loopback port by briefly
 * binding a TcpListener to port 0, then starts an HttpListener on it and a background loop. Listen
 * handles one request at a time until Dispose closes the listener, which ends the loop. A module
 * initializer points XDG_CONFIG_HOME at a new temp folder before any test runs.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Serves the bodies that a test sets, by path, on 127.0.0.1 and counts the requests of each path.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Concurrent because Serve and Requests run on the test thread while Listen runs on a pool
        /// thread.
        /// </summary>
        private readonly ConcurrentDictionary<string, Tuple<int, byte[]>> _responses = new ConcurrentDictionary<string, Tuple<int, byte[]>>();
        private readonly ConcurrentDictionary<string, int> _requests = new ConcurrentDictionary<string, int>();

        public TestServer()
        {
            // Port 0 makes the system pick a free port. Stop releases it before HttpListener
            // registers the prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(Listen);
        }

        public string Url { get; private set; }

        /// <summary>
        /// The program's data folder is made anew for the test run.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryDataFolder()
        {
            // Module initializers run when the assembly loads, so the variable is set before any
            // test code can read it.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
        }

        public void Serve(string path, int status, string body)
        {
            Serve(path, status, Encoding.UTF8.GetBytes(body));
        }

        public void Serve(string path, int status, byte[] body)
        {
            // A later call for the same path replaces the earlier response, including one already
            // served.
            _responses[path] = Tuple.Create(status, body);
        }

        public int Requests(string path)
        {
            int count;
            // A path that was never requested reports 0.
            return _requests.TryGetValue(path, out count) ? count : 0;
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Once Dispose closes the listener this call throws, and the catch ends the
                    // loop.
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // AbsolutePath drops the query string, so "/a?x=1" is looked up and counted as
                // "/a".
                string path = context.Request.Url.AbsolutePath;
                // Counted before the lookup, so requests that get 404 are counted too.
                _requests.AddOrUpdate(path, 1, (p, n) => n + 1);
                Tuple<int, byte[]> response;
                if (!_responses.TryGetValue(path, out response))
                    response = Tuple.Create(404, new byte[0]);
                context.Response.StatusCode = response.Item1;
                context.Response.OutputStream.Write(response.Item2, 0, response.Item2.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
