// Stand-in for the servers that can't be had here: the eight platforms' APIs and the sign-in servers
// of Allegro, Apilo and Google. One small HTTP/1.1 server on 127.0.0.1 (a TcpListener: HttpListener refuses the bodiless POSTs that the clients send); every answer is computed from the store,
// which is loaded from the data file (each platform's records in that platform's wire form).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public class PlatformServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly List<Func<Exchange, bool>> parts;

        public PlatformServer(string dataFile, int port)
        {
            Store = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(dataFile), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            Url = "http://127.0.0.1:" + port;
            listener = new TcpListener(IPAddress.Loopback, port);
            parts = new List<Func<Exchange, bool>>
            {
                new WooCommerce(Store["woocommerce"]).Handle,
                new FakturaXL(Store["fakturaxl"]).Handle,
                new Fakturownia(Store["fakturownia"]).Handle,
                new Shopify(Store["shopify"]).Handle,
                new Shoper(Store["shoper"]).Handle,
                new BaseLinker(Store["baselinker"]).Handle,
                new Apilo(Store["apilo"]).Handle,
                new Allegro(Store["allegro"]).Handle,
                new Google(Store["google"]).Handle,
            };
        }

        public JObject Store { get; }

        public string Url { get; }

        /// <summary>Method, path and query of every request, in the order they came.</summary>
        public List<string> Requests { get; } = new List<string>();

        /// <summary>A server on a free port, started, with the data file beside this program unless another is named.</summary>
        public static PlatformServer StartOnFreePort(string dataFile = null)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new PlatformServer(dataFile ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), port);
            server.Start();
            return server;
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            var exchange = new Exchange(client);
            try
            {
                lock (Store)
                {
                    Requests.Add(exchange.Method + " " + exchange.Target);
                    if (!parts.Any(part => part(exchange)))
                        exchange.Json(404, new { error = "not_found", message = "No such resource: " + exchange.Path });
                }
            }
            catch (Exception e)
            {
                if (!exchange.Answered)
                    exchange.Json(500, new { error = "server_error", message = e.Message });
            }
            exchange.Close();
        }

        public void Dispose()
        {
            listener.Stop();
        }

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("PlatformServer.exe <data.json> <port>");
                return 2;
            }
            using (var server = new PlatformServer(args[0], int.Parse(args[1])))
            {
                server.Start();
                Console.WriteLine("Listening on " + server.Url + "/");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
