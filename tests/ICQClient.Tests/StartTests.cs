/*
 * Checks that the shared server answers api/Config with a JSON array whose first item is "Config",
 * serves Web/Home.html containing "IQ4Client", and returns 404 for a web file that does not exist.
 */
using System.Net;
using Xunit;

namespace ICQClient.Tests
{
    [Collection("Server")]
    public class StartTests
    {
        private readonly ServerFixture m_server;

        public StartTests(ServerFixture server)
        {
            m_server = server;
        }

        [Fact]
        public void ServerAnswersApiAndServesWebFiles()
        {
            Assert.Equal("Config", (string)m_server.Get("api/Config")[0]);
            var page = m_server.Client.GetAsync("Web/Home.html").Result;
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Contains("IQ4Client", page.Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.NotFound, m_server.Client.GetAsync("Web/Nothing.html").Result.StatusCode);
        }
    }
}
