// Stand-in for the signing server that the NetSignAgent library talks to: it listens on 127.0.0.1,
// reads the library's framing and records, and answers each request in the same format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Brivetor.NetSign.Stubs
{
    public partial class SignServer
    {
        private readonly Dictionary<String, X509Certificate2> keys = new Dictionary<String, X509Certificate2>();
        private readonly X509Certificate2 tsaKey = NewCertificate("CN=SignServer Timestamp");

        public static void Main(String[] args)
        {
            int port = Start(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("SignServer listening on 127.0.0.1 port " + port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Makes a key and self-signed certificate for each subject, then serves on the port (0
        /// takes a free one) from background threads; returns the bound port.
        /// </summary>
        public static int Start(int port, params String[] subjects)
        {
            SignServer server = new SignServer();
            foreach (String subject in subjects)
            {
                server.keys[subject] = NewCertificate(subject);
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread accept = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => server.Serve(client)) { IsBackground = true }.Start();
                }
            });
            accept.IsBackground = true;
            accept.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static X509Certificate2 NewCertificate(String subject)
        {
            CertificateRequest request = new CertificateRequest(subject, RSA.Create(2048),
                HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        }

        // One connection carries requests one after another until the client closes it.
        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte[] head;
                    while ((head = ReadFully(stream, 13)) != null)
                    {
                        byte[] body = ReadFully(stream, int.Parse(Encoding.Default.GetString(head, 1, 12)));
                        if (body == null)
                        {
                            return;
                        }
                        byte[] reply = Handle(ReadRecords(body));
                        stream.WriteByte(2);
                        stream.Write(Encoding.Default.GetBytes(reply.Length.ToString("000000000000")));
                        stream.Write(reply);
                    }
                }
                catch (IOException)
                {
                    // The client reset the connection.
                }
            }
        }

        // Returns null when the stream ends before count bytes arrive.
        private static byte[] ReadFully(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }

        // Each record: a tag byte, a class byte, a 12-digit decimal length, then the value.
        private static Dictionary<byte, byte[]> ReadRecords(byte[] body)
        {
            Dictionary<byte, byte[]> records = new Dictionary<byte, byte[]>();
            int pos = 0;
            while (pos + 14 <= body.Length)
            {
                int len = int.Parse(Encoding.Default.GetString(body, pos + 2, 12));
                records[body[pos]] = body.AsSpan(pos + 14, len).ToArray();
                pos += 14 + len;
            }
            return records;
        }

        private static void Put(MemoryStream reply, byte tag, byte cls, byte[] value)
        {
            reply.WriteByte(tag);
            reply.WriteByte(cls);
            reply.Write(Encoding.Default.GetBytes(value.Length.ToString("000000000000")));
            reply.Write(value);
        }

        private static void Put(MemoryStream reply, byte tag, String text)
        {
            Put(reply, tag, (byte)'S', Encoding.Default.GetBytes(text));
        }

        // The result comes first: "0" with the processor's records, or a negative code and why.
        private byte[] Handle(Dictionary<byte, byte[]> request)
        {
            MemoryStream fields = new MemoryStream();
            MemoryStream reply = new MemoryStream();
            try
            {
                Process(request, fields);
                Put(reply, TAG_RESULT, (byte)'b', Encoding.Default.GetBytes("0"));
                fields.WriteTo(reply);
            }
            catch (Exception e)
            {
                int code = e is Fault ? ((Fault)e).Code : BAD_REQUEST;
                Put(reply, TAG_RESULT, (byte)'b', Encoding.Default.GetBytes(code.ToString()));
                Put(reply, TAG_ERROR_MSG, e.Message);
            }
            return reply.ToArray();
        }

        private class Fault : Exception
        {
            internal readonly int Code;

            internal Fault(int code, String message) : base(message)
            {
                Code = code;
            }
        }
    }
}
