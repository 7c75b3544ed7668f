/*
 * Builds form and file blocks by hand in a format of 8-digit decimal byte counts, then checks that
 * NetSignAgent's parsers read them back. It also checks that bad lengths are rejected with the
 * expected error codes. Item, FormBlock and FileItem nest: a form block is a total length followed
 * by items, and a file item is a length followed by an Item for the name and then the raw content.
 * The last test checks DER2Certificate against a freshly made certificate.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Brivetor.NetSign.Agent;
using Xunit;

namespace Brivetor.NetSign.Agent.Tests
{
    public class ItemParsingTests
    {
        private static String Item(String content)
        {
            // Item("first") gives "00000005first": the count is of bytes in Encoding.Default, not
            // of characters.
            return Encoding.Default.GetByteCount(content).ToString("00000000") + content;
        }

        // The 8-digit total counts from the block's start, its own header included.
        private static String FormBlock(params String[] items)
        {
            String body = String.Concat(Array.ConvertAll(items, Item));
            // For "first" and "second item", the items take 13 and 19 bytes, so the total is 8 +
            // 32 = 40 and the block starts "00000040".
            return (8 + Encoding.Default.GetByteCount(body)).ToString("00000000") + body;
        }

        // The file length counts the name-length field, the name and the content.
        private static String FileItem(String name, String content)
        {
            // FileItem("a.txt", "alpha") gives "00000018" + "00000005a.txt" + "alpha", since 8 + 5
            // + 5 = 18.
            return (8 + Encoding.Default.GetByteCount(name + content)).ToString("00000000") + Item(name) + content;
        }

        private static byte[] Bytes(String s)
        {
            return Encoding.Default.GetBytes(s);
        }

        [Fact]
        public void FormItemsComeBackInOrder()
        {
            byte[] block = Bytes(FormBlock("first", "second item"));

            Assert.Equal(new[] { "first", "second item" }, NetSignAgent.GetFormItems(block));
            byte[][] raw = NetSignAgent.GetFormItemsBytes(block);
            Assert.Equal(2, raw.Length);
            Assert.Equal(Bytes("second item"), raw[1]);
        }

        [Fact]
        public void EmptyFormBlockGivesNullAndOverlongItemThrows()
        {
            // A block whose total is zero is expected to give null rather than an empty array.
            Assert.Null(NetSignAgent.GetFormItems(Bytes("00000000")));
            Assert.Null(NetSignAgent.GetFormItemsBytes(Bytes("00000000")));

            // Only 19 bytes follow, while the header claims 30 and the first item claims 50, so
            // both parsers must stop with INVALID_FORM_CONTENT.
            byte[] overlong = Bytes("00000030" + "00000050" + "abc");
            Assert.Equal(AgentErrorRes.INVALID_FORM_CONTENT,
                Assert.Throws<NetSignAgentException>(() => NetSignAgent.GetFormItems(overlong)).GetErrorCode());
            Assert.Equal(AgentErrorRes.INVALID_FORM_CONTENT,
                Assert.Throws<NetSignAgentException>(() => NetSignAgent.GetFormItemsBytes(overlong)).GetErrorCode());
        }

        [Fact]
        public void FileItemsFollowTheFormBlockAndComeBackByName()
        {
            byte[] block = Bytes(FormBlock("field") + "0000000000000000"
                + FileItem("a.txt", "alpha") + FileItem("b.bin", "beta content"));

            Hashtable files = NetSignAgent.GetFileItems(block);
            Assert.Equal(2, files.Count);
            Assert.Equal(Bytes("alpha"), files["a.txt"]);
            Assert.Equal(Bytes("beta content"), files["b.bin"]);

            // Here the keys are the names as byte arrays, which compare by reference, so the
            // entries are walked and decoded instead of looked up.
            Hashtable raw = NetSignAgent.GetFileItemsBytes(block);
            Assert.Equal(2, raw.Count);
            foreach (DictionaryEntry e in raw)
            {
                String name = Encoding.Default.GetString((byte[])e.Key);
                Assert.Equal(name == "a.txt" ? Bytes("alpha") : Bytes("beta content"), e.Value);
            }
        }

        [Fact]
        public void CorruptFileLengthThrows()
        {
            // The file claims 99 bytes, while only 18 follow its length field.
            byte[] block = Bytes(FormBlock("field") + "0000000000000000" + "00000099" + Item("a.txt") + "alpha");

            Assert.Equal(AgentErrorRes.INVALID_FILE_CONTENT,
                Assert.Throws<NetSignAgentException>(() => NetSignAgent.GetFileItems(block)).GetErrorCode());
            Assert.Equal(AgentErrorRes.INVALID_FILE_CONTENT,
                Assert.Throws<NetSignAgentException>(() => NetSignAgent.GetFileItemsBytes(block)).GetErrorCode());
        }

        [Fact]
        public void DER2CertificateKeepsTheSubject()
        {
            using (RSA rsa = RSA.Create(2048))
            {
                CertificateRequest request = new CertificateRequest("CN=Parsed, O=Test", rsa,
                    HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1)))
                {
                    Assert.Equal("CN=Parsed, O=Test", NetSignAgent.DER2Certificate(cert.RawData).Subject);
                }
            }
        }
    }
}
