using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ICQClient.Tests
{
    /// <summary>
    /// The server as Program starts it, in the test output folder, which holds the program's data.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private readonly IDisposable m_server;
        public readonly HttpClient Client = new HttpClient();

        public ServerFixture()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string url = "http://localhost:" + port + "/";
            m_server = WebApp.Start<StartUp>(url);
            Client.BaseAddress = new Uri(url);
        }

        public JToken Get(string path)
        {
            return JToken.Parse(Client.GetStringAsync(path).Result);
        }

        public JObject Send(string method, string path, object body)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), path);
            request.Content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            return JObject.Parse(Client.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
        }

        public void Dispose()
        {
            m_server.Dispose();
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
