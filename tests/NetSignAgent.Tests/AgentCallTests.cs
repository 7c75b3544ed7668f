using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Brivetor.NetSign.Agent;
using Xunit;

namespace Brivetor.NetSign.Agent.Tests
{
    // NetSignAgent and ConnectionPool are static, so every test that sends a request runs here,
    // one after another.
    [Collection("Agent")]
    public class AgentCallTests
    {
        [Fact]
        public void UnreachableServerThrowsAfterTheRetry()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            ConnectionPool.clear();
            NetSignAgent.Initialize(ConnectionParameter.GetInstance("127.0.0.1", port));

            Assert.Throws<NetSignAgentException>(() =>
                NetSignAgent.AttachedSignature(Encoding.Default.GetBytes("text"), "CN=Signer", "SHA256", false));
        }
    }
}
