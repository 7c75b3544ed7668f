using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Brivetor.NetSign.Agent;
using Brivetor.NetSign.Stubs;
using Xunit;

namespace Brivetor.NetSign.Agent.Tests
{
    /// <summary>
    /// Starts the stand-in signing server once, in this process, for every test that sends a
    /// request.
    /// </summary>
    public class ServerFixture
    {
        /// <summary>
        /// Port 0 makes the stub bind a free loopback port, and Start returns the one it bound. The
        /// stub makes a key and self-signed certificate for Signer and Receiver only, so any other
        /// subject is unknown to it.
        /// </summary>
        public readonly int Port = SignServer.Start(0, AgentCallTests.Signer, AgentCallTests.Receiver);
    }

    /// <summary>
    /// Through ICollectionFixture, xUnit builds one ServerFixture and hands it to every test class
    /// in the "Agent" collection, so the server is started once.
    /// </summary>
    [CollectionDefinition("Agent")]
    public class AgentCollection : ICollectionFixture<ServerFixture>
    {
    }

    // NetSignAgent and ConnectionPool are static, and the pool is not keyed by address, so every
    // test that sends a request runs here, one after another, and starts with an empty pool.
    [Collection("Agent")]
    public class AgentCallTests
    {
        public const String Signer = "CN=Signer, O=Test";
        public const String Receiver = "CN=Receiver, O=Test";
        private static readonly byte[] Text = Encoding.Default.GetBytes("text to sign");
        /// <summary>
        /// Differs from Text only in its last character, so a signature over Text must not verify
        /// against it.
        /// </summary>
        private static readonly byte[] Changed = Encoding.Default.GetBytes("text to sigm");

        private readonly int port;

        /// <summary>
        /// xUnit makes a new instance for each test, so this clearing and Initialize run again
        /// before every test; tests that need other settings call Initialize again afterwards.
        /// </summary>
        public AgentCallTests(ServerFixture server)
        {
            port = server.Port;
            ConnectionPool.clear();
            NetSignAgent.Initialize(ConnectionParameter.GetInstance("127.0.0.1", port));
        }

        // The certificate that the server signs with for this subject, read from a signature.
        private static X509Certificate2 CertificateOf(String subject)
        {
            // The stub signs with EndCertOnly, so the only certificate in the message is the
            // subject's own. It is made once at Start, so this is the same certificate later calls
            // use.
            SignedCms cms = new SignedCms();
            cms.Decode(NetSignAgent.AttachedSignature(Text, subject, "SHA256", false).GetCryptoText());
            return cms.Certificates[0];
        }

        // Signs on a thread of its own, so that it starts at once even while others block.
        private static Task SignInThread()
        {
            // Failures stay in the returned task, where a test can read them from its Exception
            // property.
            return Task.Factory.StartNew(() => NetSignAgent.AttachedSignature(Text, Signer, "SHA256", false),
                TaskCreationOptions.LongRunning);
        }

        // A listener on a free port that the agent is then pointed at.
        private static TcpListener ListenAsServer(int maxConnections)
        {
            // Nothing answers on this listener by itself: the test decides whether to hold, drop
            // or relay each connection the agent opens.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            NetSignAgent.Initialize(ConnectionParameter.GetInstance("127.0.0.1",
                ((IPEndPoint)listener.LocalEndpoint).Port, maxConnections));
            return listener;
        }

        // Passes an accepted connection through to the server; the task ends once the agent's
        // side closes it.
        private Task Relay(TcpClient client)
        {
            // Opens a fresh connection to the stub for each relayed client. The copy towards the
            // agent is left running; the other copy ends when the agent closes its side, and
            // closing the server connection then ends the first copy.
            TcpClient server = new TcpClient("127.0.0.1", port);
            server.GetStream().CopyToAsync(client.GetStream());
            return client.GetStream().CopyToAsync(server.GetStream()).ContinueWith(t => server.Close());
        }

        [Fact]
        public void AttachedSignatureVerifiesWithTextSignerAndCertificate()
        {
            // "SHA1" is turned into a digest OID by name in the stub, so any hash name that Oid
            // knows is accepted.
            NSMessageOpt signed = NetSignAgent.AttachedSignature(Text, Signer, "SHA1", false);
            // The last argument asks for the certificate back; only with it does the stub add the
            // signer's DER, which GetX509Cert is compared with below.
            NSMessageOpt verified = NetSignAgent.AttachedVerify(Convert.ToBase64String(signed.GetCryptoText()), null, true);

            X509Certificate2 cert = CertificateOf(Signer);
            Assert.Equal(0, verified.GetResult());
            Assert.Equal(Text, verified.GetPlainText());
            Assert.Equal(Signer, verified.GetSignSubject());
            Assert.Equal(cert.GetRawCertData(), verified.GetX509Cert().GetRawCertData());
            // The stub sends the start as Unix seconds, and NotBefore is local time. So this
            // expects the agent to turn the seconds back into local time in this format.
            Assert.Equal(cert.NotBefore.ToString("yyyy-MM-dd HH:mm:ss"), verified.GetSignStartTime());
        }

        [Fact]
        public void DetachedSignatureVerifiesOnlyAgainstItsText()
        {
            // The stub signs detached here, so the text is not inside the signature and must be
            // sent again to verify.
            String signature = Convert.ToBase64String(NetSignAgent.DetachedSignature(Text, Signer, "SHA256", false).GetCryptoText());

            Assert.Equal(Signer, NetSignAgent.DetachedVerify(Text, signature, null, false).GetSignSubject());
            // Against Changed the stub's CheckSignature fails and it answers -3. The test only
            // requires some negative code to reach the exception.
            ServerProcessException e = Assert.Throws<ServerProcessException>(() =>
                NetSignAgent.DetachedVerify(Changed, signature, null, false));
            Assert.True(e.GetErrorCode() < 0);
        }

        [Fact]
        public void RawSignatureVerifiesWithBothOverloads()
        {
            // The stub's RAW signature is a plain RSA PKCS#1 signature over SHA-256, with no
            // certificate inside, so the certificate is fetched separately for verifying.
            byte[] signature = NetSignAgent.RawSignature(Text, Signer, false).GetCryptoText();
            byte[] cert = CertificateOf(Signer).RawData;

            // The same signature is checked once as Base64 text and once as bytes; both must reach
            // the stub as the same bytes.
            Assert.Equal(Signer, NetSignAgent.RawVerify(Text, Convert.ToBase64String(signature), null, cert).GetSignSubject());
            Assert.Equal(Signer, NetSignAgent.RawVerify(Text, signature, null, cert).GetSignSubject());
            Assert.Throws<ServerProcessException>(() => NetSignAgent.RawVerify(Changed, signature, null, cert));
        }

        [Fact]
        public void TimestampedSignatureVerifiesWithItsTimestamp()
        {
            // With the flag set, the stub also signs "time|hex SHA-256 of the signature" with its
            // own timestamp key and returns that time.
            NSMessageOpt signed = NetSignAgent.AttachedSignature(Text, Signer, "SHA256", true);
            Assert.NotNull(signed.GetTSAGenerateTime());

            // On verify the stub checks the stamp's signer and that the hash in it matches this
            // signature. It then returns the time written in the stamp, so the two times must be
            // equal.
            NSMessageOpt verified = NetSignAgent.AttachedVerify(Convert.ToBase64String(signed.GetCryptoText()),
                Convert.ToBase64String(signed.GetTSAText()), false);
            Assert.Equal(signed.GetTSAGenerateTime(), verified.GetTSAGenerateTime());
        }

        [Fact]
        public void EnvelopeByCertificateAndBySubjectDecrypts()
        {
            // With DER given, the stub encrypts to that certificate. With only a subject, it uses
            // that subject's own certificate. The stub looks up the algorithm names ignoring case.
            String byCert = Convert.ToBase64String(NetSignAgent.MakeEnvelope(CertificateOf(Receiver).RawData, "DESede", Text).GetCryptoText());
            String bySubject = Convert.ToBase64String(NetSignAgent.MakeEnvelope(Text, Receiver, "AES256").GetCryptoText());

            foreach (String envelope in new[] { byCert, bySubject })
            {
                // Opening needs Receiver's private key, which the stub holds under that subject.
                NSMessageOpt opened = NetSignAgent.DecryptEnvelope(envelope, Receiver);
                Assert.Equal(Text, opened.GetPlainText());
                Assert.Equal(Receiver, opened.GetEncSubject());
            }
        }

        [Fact]
        public void SignedEnvelopeBothFormsDecryptAndVerify()
        {
            // The stub signs the text with Signer's key, then envelopes the signed message for
            // Receiver. The two forms choose the recipient by DER or by subject.
            String byCert = Convert.ToBase64String(NetSignAgent.MakeMSEnvelope(Signer, CertificateOf(Receiver).RawData,
                "SHA256", "AES128", Text).GetCryptoText());
            String bySubject = Convert.ToBase64String(NetSignAgent.MakeMSEnvelope(Text, Signer, Receiver,
                "SHA256", "3DES").GetCryptoText());

            foreach (String envelope in new[] { byCert, bySubject })
            {
                // Opening decrypts, checks the inner signature and reports the inner signer's
                // subject, so GetSignSubject gives Signer, not Receiver.
                NSMessageOpt opened = NetSignAgent.DecryptMSEnvelope(envelope, Receiver);
                Assert.Equal(Text, opened.GetPlainText());
                Assert.Equal(Signer, opened.GetSignSubject());
            }
        }

        [Fact]
        public void UnknownSubjectCarriesTheServerCodeAndMessage()
        {
            // The stub answers -1 with "unknown subject: CN=Nobody". This expects the agent to put
            // both the code and the server's text into the exception message.
            ServerProcessException e = Assert.Throws<ServerProcessException>(() =>
                NetSignAgent.AttachedSignature(Text, "CN=Nobody", "SHA256", false));

            Assert.True(e.GetErrorCode() < 0);
            Assert.Contains("Errid :" + e.GetErrorCode(), e.Message);
            Assert.Contains("CN=Nobody", e.Message);
        }

        [Fact]
        public void ParallelCallsWaitForTheOnlyConnection()
        {
            // Eight iterations, up to four at a time, each make two calls through a single allowed
            // connection. So the calls must queue for it; the stub serves the requests on one
            // connection one after another.
            NetSignAgent.Initialize(ConnectionParameter.GetInstance("127.0.0.1", port, 1));

            Parallel.For(0, 8, new ParallelOptions { MaxDegreeOfParallelism = 4 }, i =>
                Assert.Equal(Text, NetSignAgent.AttachedVerify(Convert.ToBase64String(
                    NetSignAgent.AttachedSignature(Text, Signer, "SHA256", false).GetCryptoText()), null, false).GetPlainText()));
        }

        [Fact]
        public async Task CallWaitingForTheOnlyConnectionWakesWhenItFails()
        {
            TcpListener listener = ListenAsServer(1);
            Task first = SignInThread();
            // The first call's connection is accepted but never answered, so it holds the only
            // connection while the second call waits.
            Socket held = await listener.AcceptSocketAsync();
            Task second = SignInThread();
            await Task.Delay(300);
            // Stopping the listener refuses any new connection, so once the held socket closes
            // neither call can get a connection.
            listener.Stop();
            held.Close();

            // The continuation completes whether or not the calls fault, so the wait below fails
            // only if one of them never returns within ten seconds.
            Task both = Task.WhenAll(first, second).ContinueWith(t => { });
            Assert.Same(both, await Task.WhenAny(both, Task.Delay(10000)));
            Assert.IsType<NetSignAgentException>(second.Exception.InnerException);
        }

        [Fact]
        public async Task ClearDuringACallClosesTheSocketWhenItComesBack()
        {
            TcpListener listener = ListenAsServer(50);
            Task call = SignInThread();
            TcpClient client = await listener.AcceptTcpClientAsync();
            // The pool is cleared while the call still holds its connection. The relay then lets
            // the call finish, and the test expects the agent to close that socket when it comes
            // back, which ends the relay.
            ConnectionPool.clear();
            Task relayed = Relay(client);

            await call;
            Assert.Same(relayed, await Task.WhenAny(relayed, Task.Delay(5000)));
            listener.Stop();
        }

        [Fact]
        public async Task UnreachableServerThrowsAfterTheRetryAndKeepsTheLimit()
        {
            // The port was bound and then released, so nothing listens there and the call should
            // fail to connect.
            ListenAsServer(1).Stop();

            Assert.Throws<NetSignAgentException>(() =>
                NetSignAgent.AttachedSignature(Text, Signer, "SHA256", false));

            TcpListener listener = ListenAsServer(1);
            // With a limit of one, the second call must wait rather than dial. Pending stays false
            // only if no second connection was attempted within the 300 ms.
            Task calls = Task.WhenAll(SignInThread(), SignInThread());
            TcpClient client = await listener.AcceptTcpClientAsync();
            await Task.Delay(300);
            bool secondConnection = listener.Pending();
            listener.Stop();
            // Relaying the one accepted connection lets both calls finish over it, one after the
            // other.
            _ = Relay(client);

            Assert.False(secondConnection);
            await calls;
        }
    }
}
