/*
 * Offers static calls to a remote signing server: sign, verify, and build and open digital
 * envelopes, plus helpers that split the server's packed form and file results. Initialize must
 * run first, because every request reads the server address from the shared static cp. Each
 * operation fills a fresh NSMessage with type request, a processor name from TransUtil and only
 * the fields that operation needs. execute then passes it with cp's address to
 * DataSender.SendAndReceive and returns the NSMessageOpt reply. Base64 arguments are decoded
 * before sending, so malformed text throws before any network call.
 */
using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.IO;

namespace Brivetor.NetSign.Agent
{
    /// <summary>
    /// NetSignAgent.NET 对外接口类, 提供服务端业务方法的调用(认证等)
    /// </summary>
    public class NetSignAgent
    {
        public NetSignAgent()
        {
        }

        /// <summary>
        /// Shared by every call and thread, and replaced on each Initialize; execute reads ip and
        /// port at call time, so later requests go to the new address.
        /// </summary>
        internal static ConnectionParameter cp;
        private const String version = "NetSignAgent.NET V5.2.25.6 Build:201012061400";
        /// <summary>
        /// Set by the first Initialize, so the settings file is written at most once per process
        /// even if later calls change the parameters.
        /// </summary>
        private static Boolean setPara = false;

        public static String GetVersion()
        {
            return version;
        }

        /// <summary>
        /// 创建对象本地连接参数
        /// </summary>
        /// <param name="parameter"></param>
        public static void Initialize(ConnectionParameter parameter)
        {
            // Stores a new ConnectionParameter built from the argument rather than the caller's
            // object, and applies the pool limit on every call.
            cp = new ConnectionParameter(parameter);
            ConnectionPool.SetMaxConnections(parameter.getMaxConnections());
            if (!setPara)
            {
                setPara = true;
                // Writes ip, port and maxConnections as key=value lines to a file named relative
                // to the current directory. Any write failure is ignored, so setup still
                // completes.
                try
                {
                    String[] config = { "ip=" + parameter.ip, "port=" + parameter.port, "maxConnections=" + parameter.getMaxConnections() };
                    File.WriteAllLines("NetSignApi.resources", config);
                }
                catch(Exception)
                {
                }
            }
        }

        /// <summary>
        /// 发送请求到服务端并接收处理结果
        /// </summary>
        /// <param name="req"></param>
        /// <returns>服务端返回结果</returns>
        private static NSMessageOpt execute(NSMessage req)
        {
            // A null request fails here with a message-only exception, whose error code is
            // therefore 0. A null cp, when Initialize was never called, fails on the next line.
            if (req == null)
            {
                throw new NetSignAgentException("REQUEST_IS_EMPTY");
            }
            return DataSender.SendAndReceive(cp.ip, cp.port, req);
        }
        /// <summary>
        /// 获取连接参数
        /// </summary>
        /// <returns>连接参数</returns>
        public static ConnectionParameter getConnectionParameter()
        {
            return cp;
        }

        /// <summary>
        /// 带原文的普通对方P7SignData签名
        /// </summary>
        /// <param name="plainText">原文</param>
        /// <param name="subject">签名证书主题</param>
        /// <param name="digestAlg">摘要算法</param>
        /// <param name="useTSA">是否使用时间戳</param>
        /// <returns>带签名证书或不带签名证书P7SignData结构</returns>
        public static NSMessageOpt AttachedSignature(byte[] plainText, String subject, String digestAlg, Boolean useTSA)
        {
            // Differs from DetachedSignature only in the processor name sent; the plain text,
            // subject, digest name and time-stamp flag are filled the same way.
            NSMessage nsm = new NSMessage();
            nsm.SetType(TransUtil.REQUEST);
            nsm.SetProcessor(TransUtil.ATTACHED_SIGN);
            nsm.SetPlainText(plainText);
            nsm.SetUsedTSA(useTSA);
            nsm.SetSignCertDN(subject);
            nsm.SetDigestAlg(digestAlg);
            return execute(nsm);
        }

        /// <summary>
        /// 带原文的脱离型P7签名
        /// </summary>
        /// <param name="plainText">原文</param>
        /// <param name="subject">签名证书主题</param>
        /// <param name="digestAlg">摘要算法</param>
        /// <param name="useTSA">是否使用时间戳</param>
        /// <returns>带签名证书或不带签名证书脱离型P7SignData结构</returns>
        public static NSMessageOpt DetachedSignature(byte[] plainText, String subject, String digestAlg, Boolean useTSA)
        {
            NSMessage nsm = new NSMessage();
            nsm.SetType(TransUtil.REQUEST);
            nsm.SetProcessor(TransUtil.DETACHED_SIGN);
            nsm.SetPlainText(plainText);
            nsm.SetUsedTSA(useTSA);
            nsm.SetSignCertDN(subject);
            nsm.SetDigestAlg(digestAlg);
            return execute(nsm);
        }

        /// <summary>
        /// RAW签名
        /// </summary>
        /// <param name="plainText">原文</param>
        /// <param name="subject">签名证书主题</param>
        /// <param name="useTSA">是否使用时间戳</param>
        /// <returns>RAW签名P7SignData结构</returns>
        public static NSMessageOpt RawSignature(byte[] plainText, String subject, Boolean useTSA)
        {
            // No digest algorithm is set, so that field stays null in the request; everything else
            // matches the attached and detached signatures.
            NSMessage nsm = new NSMessage();
            nsm.SetType(TransUtil.REQUEST);
            nsm.SetProcessor(TransUtil.RAW_SIGN);
            nsm.SetPlainText(plainText);
            nsm.SetUsedTSA(useTSA);
            nsm.SetSignCertDN(subject);
            return execute(nsm);
        }

        /// <summary>
        /// 不带原文的普通对方P7SignData验签
        /// </summary>
        /// <param name="signedText"> 带签名证书或不带签名证书P7SignData结构, Base64编码后的字符串</param>
        /// <param name="tsaText"> 时间戳, Base64编码后的字符串</param>
        /// <param name="needCert"> 是否传送证书</param>
        /// <returns>验签结果或带证书的验签结果</returns>
        public static NSMessageOpt AttachedVerify(String signedText, String tsaText, bool needCert)
        {
            NSMessage nsm = new NSMessage();
            nsm.SetType(TransUtil.REQUEST);
            nsm.SetProcessor(TransUtil.ATTACHED_VERIFY);
            // Decoding happens first, so bad Base64 or a null signedText throws before anything is
            // sent. No plain text is sent in this form.
            nsm.SetCryptoText(Convert.FromBase64String(signedText));
            // A null or empty time stamp means none is used; any other text must be valid Base64
            // and is sent as the time-stamp token.
            if (tsaText == null || "".Equals(tsaText))
            {
                nsm.SetUsedTSA(false);
            }
            else
            {
                nsm.SetUsedTSA(true);
                nsm.SetTSAText(Convert.FromBase64String(tsaText));
            }
            nsm.SetTransCert(needCert);
            return execute(nsm);
        }

        /// <summary>
        /// 带原文的脱离型P7SignData验签
        /// </summary>
        /// <param name="plainText">原文 </param>
        /// <param name="signedText">带签名证书或不带签名证书P7SignData结构, Base64编码后的字符串</param>
        /// <param name="tsaText">时间戳, Base64编码后的字符串</param>
        /// <param name="needCert">是否传送证书</param>
        /// <returns>验签结果或带证书的验签结果</returns>
        public static NSMessageOpt DetachedVerify(byte[] plainText, String signedText, String tsaText, bool needCert)
        {
            NSMessage nsm = new NSMessage();
            nsm.SetType(TransUtil.REQUEST);
            nsm.SetProcessor(TransUtil.DETACHED_VERIFY);
            nsm.SetPlainText(plainText);
            // Unlike AttachedVerify, the original text is sent alongside the decoded signature.
            nsm.SetCryptoText(Convert.FromBase64String(signedText));
            if (tsaText == null || "".Equals(tsaText))
            {
                nsm.SetUsedTSA(false);
            }
            else
            {
                nsm.SetUsedTSA(true);
                nsm.SetTSAText(Convert.FromBase64String(tsaText));
            }
            nsm.SetTransCert(needCert);
            return execute(nsm);
        }

        /// <summary>
        /// RAW验签（摘要形式）
        /// </summary>
        /// <param name="plainText">原文</param>
        /// <param name="signedText">签名结果, Base64编码后的字符串</param>
        /// <param name="tsaText">时间戳, Base64编码后的字符串</param>
        /// <param name="cert">DER编码的签名证书</param>
        /// <returns>验签结果</returns>
        public static NSMessageOpt RawVerify(byte[] plainText, String signedText, String tsaText, byte[] cert)
        {
            NSMessage nsm = new NSMessage();
            nsm.SetType(TransUtil.REQUEST);
            nsm.SetProcessor(TransUtil.RAW_VERIFY);
            nsm.SetPlainText(plainText);
            // The signer's DER certificate bytes go in cert rather than a subject name, and
            // transCert is left false.
            nsm.SetCryptoText(Convert.FromBase64String(signedText));
            if (tsaText == null || "".Equals(tsaText))
            {
                nsm.SetUsedTSA(false);
            }
            else
            {
                nsm.SetUsedTSA(true);
                nsm.SetTSAText(Convert.FromBase64String(tsaText));
            }
            nsm.SetCert(cert);
            return execute(nsm);
        }
        /// <summary>
        /// RAW验签（摘要形式）
        /// </summary>
        /// <param name="plainText">原文</param>
        /// <param name="signedBytes">签名结果字节数组</param>
        /// <param name="tsaText">时间戳, Base64编码后的字符串</param>
        /// <param name="cert">DER编码的签名证书</param>
        /// <returns>验签结果</returns>
        public static NSMessageOpt RawVerify(byte[] plainText, byte[] signedBytes, String tsaText, byte[] cert)
        {
            // Same as the Base64 overload, except that the signature bytes are sent as given, so
            // only tsaText is decoded.
            NSMessage nsm = new NSMessage();
            nsm.SetType(TransUtil.REQUEST);
            nsm.SetProcessor(TransUtil.RAW_VERIFY);
            nsm.SetPlainText(plainText);
            nsm.SetCryptoText(signedBytes);
            if (tsaText == null || "".Equals(tsaText))
            {
                nsm.SetUsedTSA(false);
            }
            else
            {
                nsm.SetUsedTSA(true);
                nsm.SetTSAText(Convert.FromBase64String(tsaText));
            }
            nsm.SetCert(cert);
            return execute(nsm);
        }

        /// <summary>
        /// 将加密证书发送给服务器，
        /// 将原文用与证书匹配的公钥进行加密，根据加密证书的密钥长度来确定RSA或ECC算法
        /// </summary>
        /// <param name="encCert">加密证书</param>
        /// <param name="sAlg">对称加密算法</param>
        /// <param name="plainText">原文</param>
        /// <returns>将原文用与证书匹配的公钥进行加密, 数字信封Envelope结构, Base64编码后的字符串</returns>
        public static NSMessageOpt MakeEnvelope(byte[] encCert, String sAlg, byte[] plainText)
        {
            // Sends the encryption certificate itself, with transCert set. The other overload
            // names a server-held certificate through encCertDN instead.
            NSMessage nsm = new NSMessage();
            nsm.SetType(TransUtil.REQUEST);
            nsm.SetProcessor(TransUtil.MAKE_ENVELOPE);
            nsm.SetPlainText(plainText);
            nsm.SetTransCert(true);
            nsm.SetCert(encCert);
            nsm.SetSymmetricalAlg(sAlg);
            return execute(nsm);
        }

        /// <summary>
        /// 这种可以不用发送加密证书，但必须在服务器中导入相应的加密证书
        /// 将原文用与证书匹配的公钥进行加密, 根据加密证书的密钥长度来改变RSA 或ECC算法
        /// </summary>
        /// <param name="plainText">原文</param>
        /// <param name="subject">加密证书主题</param>
        /// <param name="sAlg">对称加密算法</param>
        /// <returns>将原文用与证书匹配的公钥进行加密, 数字信封Envelope结构, Base64编码后的字符串</returns>
        public static NSMessageOpt MakeEnvelope(byte[] plainText, String subject, String sAlg)
        {
            // The argument order differs from the certificate overload: plain text comes first,
            // then subject, then algorithm.
            NSMessage nsm = new NSMessage();
            nsm.SetType(TransUtil.REQUEST);
            nsm.SetProcessor(TransUtil.MAKE_ENVELOPE);
            nsm.SetPlainText(plainText);
            nsm.SetEncCertDN(subject);
            nsm.SetSymmetricalAlg(sAlg);
            return execute(nsm);
        }
        /// <summary>
        /// 先对原文进行P7签名，签名证书或者在服务器上通过证书配置安装，或者发给服务器，
        /// 再用与证书匹配的公钥进行加密, 根据加密证书的密钥长度来改变RSA 或ECC算法。
        /// </summary>
        /// <param name="signSubject">签名证书主题</param>
        /// <param name="encCert">加密证书</param>
        /// <param name="digestAlg">摘要算法</param>
        /// <param name="sAlg">对称加密算法</param>
        /// <param name="plainText">原文</param>
        /// <returns>数字信封Envelope结构, Base64编码后的字符串</returns>
        public static NSMessageOpt MakeMSEnvelope(String signSubject, byte[] encCert,
                                                String digestAlg, String sAlg, byte[] plainText)
        {
            // Combines a signing subject with a sent encryption certificate. Both algorithm names
            // are passed as text, and plain text comes last in this overload.
            NSMessage nsm = new NSMessage();
            nsm.SetType(TransUtil.REQUEST);
            nsm.SetProcessor(TransUtil.MAKE_MS_ENVELOPE);
            nsm.SetPlainText(plainText);
            nsm.SetTransCert(true);
            nsm.SetCert(encCert);
            nsm.SetSignCertDN(signSubject);
            nsm.SetSymmetricalAlg(sAlg);
            nsm.SetDigestAlg(digestAlg);
            return execute(nsm);
        }

        /// <summary>
        /// 先对原文进行P7签名，签名证书或者在服务器上通过证书配置安装，或者发给服务器，
        /// 再用与证书匹配的公钥进行加密, 根据加密证书的密钥长度来改变RSA 或ECC算法。
        /// </summary>
        /// <param name="plainText">原文</param>
        /// <param name="signSubject">签名证书主题</param>
        /// <param name="encSubject">加密证书主题</param>
        /// <param name="digestAlg">摘要算法</param>
        /// <param name="sAlg">对称加密算法</param>
        /// <returns>数字信封Envelope结构, Base64编码后的字符串</returns>
        public static NSMessageOpt MakeMSEnvelope(byte[] plainText, String signSubject, String encSubject,
                                                String digestAlg, String sAlg)
        {
            // Both certificates are named by subject here, so no certificate bytes are sent.
            NSMessage nsm = new NSMessage();
            nsm.SetType(TransUtil.REQUEST);
            nsm.SetProcessor(TransUtil.MAKE_MS_ENVELOPE);
            nsm.SetPlainText(plainText);
            nsm.SetEncCertDN(encSubject);
            nsm.SetSignCertDN(signSubject);
            nsm.SetSymmetricalAlg(sAlg);
            nsm.SetDigestAlg(digestAlg);
            return execute(nsm);
        }

        /// <summary>
        /// 用加密证书对应的私钥解密，再用相应的对称密钥解密
        /// </summary>
        /// <param name="encText"> 数字信封Envelope结构, Base64编码后的字符串</param>
        /// <param name="subject">加密密证书主题</param>
        /// <returns>解密结果</returns>
        public static NSMessageOpt DecryptEnvelope(String encText, String subject)
        {
            // Decodes the envelope text from Base64 into cryptoText and names the decrypting
            // certificate by subject. DecryptMSEnvelope fills the same fields and differs only in
            // processor name.
            NSMessage nsm = new NSMessage();
            nsm.SetType(TransUtil.REQUEST);
            nsm.SetProcessor(TransUtil.DECRYPT_ENVELOPE);
            nsm.SetCryptoText(Convert.FromBase64String(encText));
            nsm.SetEncCertDN(subject);
            return execute(nsm);
        }

        /// <summary>
        /// 解密带签名的数字信封
        /// </summary>
        /// <param name="encText">数字信封Envelope结构, Base64编码后的字符串</param>
        /// <param name="subject">加密证书主题</param>
        /// <returns>解密结果</returns>
        public static NSMessageOpt DecryptMSEnvelope(String encText, String subject)
        {
            NSMessage nsm = new NSMessage();
            nsm.SetType(TransUtil.REQUEST);
            nsm.SetProcessor(TransUtil.DECRYPT_MS_ENVELOPE);
            nsm.SetCryptoText(Convert.FromBase64String(encText));
            nsm.SetEncCertDN(subject);
            return execute(nsm);
        }

        /// <summary>
        /// Gets the file items.
        /// </summary>
        /// <param name="byteResults">The byte results.</param>
        /// <returns></returns>
        public static Hashtable GetFileItems(byte[] byteResults)
        {
            // Parses the file section of a packed result into name-to-content pairs, decoding
            // names with the platform default encoding. Lengths are decimal text in 8-byte fields.
            // The 8 bytes at offset 0 hold the form-section length, and file items start 16 bytes
            // past that value.
            Hashtable h = new Hashtable(7);
            // For example, a leading "00000021" puts the first file item at offset 37.
            int length = TransUtil.Bytes2int(byteResults, 0, 8) + 16;
            int fileLength;
            int nameLength;
            String name;
            byte[] content = null;
            // Each item is fileLength, nameLength, name, content. fileLength counts the nameLength
            // field, the name and the content, so content is fileLength - nameLength - 8 bytes.
            // With fileLength 13 and nameLength 3, content is 2 bytes and the item takes 8+8+3+2 =
            // 21 bytes.
            while (length < byteResults.Length)
            {
                // Checks that both length fields fit before parsing them, and the lines below
                // check the name and content ranges before copying. A bad length therefore raises
                // INVALID_FILE_CONTENT instead of an array error, though non-digit text still
                // throws from int.Parse.
                CheckItemBounds(byteResults, length, 16, AgentErrorRes.INVALID_FILE_CONTENT);
                fileLength = TransUtil.Bytes2int(byteResults, length, 8);
                length += 8;
                nameLength = TransUtil.Bytes2int(byteResults, length, 8);
                length += 8;
                CheckItemBounds(byteResults, length, nameLength, AgentErrorRes.INVALID_FILE_CONTENT);
                CheckItemBounds(byteResults, length + nameLength, fileLength - nameLength - 8, AgentErrorRes.INVALID_FILE_CONTENT);
                name = Encoding.Default.GetString(byteResults, length, nameLength);
                length += nameLength;
                content = new byte[fileLength - nameLength - 8];
                Array.Copy(byteResults, length, content, 0, fileLength - nameLength - 8);
                length += fileLength - nameLength - 8;
                // Hashtable.Add throws if two items decode to the same name.
                h.Add(name, content);
            }
            return h;
        }

        /// <summary>
        /// Gets the file items bytes.
        /// </summary>
        /// <param name="byteResults">The byte results.</param>
        /// <returns></returns>
        public static Hashtable GetFileItemsBytes(byte[] byteResults)
        {
            // Uses the same layout as GetFileItems, but names stay raw bytes. Byte-array keys
            // compare by reference, so items with equal names never collide, and lookups need the
            // key array from this table.
            Hashtable h = new Hashtable(7);
            int length = TransUtil.Bytes2int(byteResults, 0, 8) + 16;
            int fileLength;
            int nameLength;
            byte[] nameBytes;
            byte[] content = null;
            while (length < byteResults.Length)
            {
                CheckItemBounds(byteResults, length, 16, AgentErrorRes.INVALID_FILE_CONTENT);
                fileLength = TransUtil.Bytes2int(byteResults, length, 8);
                length += 8;
                nameLength = TransUtil.Bytes2int(byteResults, length, 8);
                // Offsets here add 8 because length still points at the nameLength field until the
                // line below advances it.
                CheckItemBounds(byteResults, length + 8, nameLength, AgentErrorRes.INVALID_FILE_CONTENT);
                CheckItemBounds(byteResults, length + 8 + nameLength, fileLength - nameLength - 8, AgentErrorRes.INVALID_FILE_CONTENT);
                nameBytes = new byte[nameLength];
                length += 8;
                Array.Copy(byteResults, length, nameBytes, 0, nameLength);
                length += nameLength;
                content = new byte[fileLength - nameLength - 8];
                Array.Copy(byteResults, length, content, 0, fileLength - nameLength - 8);
                length += fileLength - nameLength - 8;
                h.Add(nameBytes, content);
            }
            return h;
        }

        /// <summary>
        /// Gets the form items.
        /// </summary>
        /// <param name="byteResults">The byte results.</param>
        /// <returns></returns>
        public static String[] GetFormItems(byte[] byteResults)
        {
            // Reads an 8-byte decimal end offset at 0, then items from offset 8, each an 8-byte
            // decimal length followed by that many bytes, decoded as default-encoding text.
            // Returns null rather than an empty array when no item is read.
            ArrayList list = new ArrayList();
            int length = 0;
            int allLength = TransUtil.Bytes2int(byteResults, length, 8);
            length += 8;
            // Since length is 8 here, the second test holds exactly when allLength is below 1, so
            // together the two tests skip parsing for zero or negative values.
            if (allLength == 0 || length > allLength + 7)
            {
            }
            else
            {
                int contentLength;
                byte[] content;
                // allLength is compared with absolute offsets. For "00000021" followed by
                // "00000005hello", one item is read from 16 to 21 and the loop stops at 21.
                while (length < allLength)
                {
                    // Bounds are checked against the array, not allLength, so an item may run past
                    // allLength as long as it stays inside the buffer.
                    CheckItemBounds(byteResults, length, 8, AgentErrorRes.INVALID_FORM_CONTENT);
                    contentLength = TransUtil.Bytes2int(byteResults, length, 8);
                    length += 8;
                    CheckItemBounds(byteResults, length, contentLength, AgentErrorRes.INVALID_FORM_CONTENT);
                    content = new byte[contentLength];
                    Array.Copy(byteResults, length, content, 0, contentLength);
                    list.Add(Encoding.Default.GetString(content));
                    length += contentLength;
                }
            }
            // Because of this null return, callers must test for null before reading Length.
            if (list.Count == 0)
            {
                return null;
            }
            String[] results = new String[list.Count];
            // Copies the list into a typed array in insertion order.
            IEnumerator e = list.GetEnumerator();
            for (int i = 0, n = results.Length; i < n; i++)
            {
                e.MoveNext();
                results[i] = (String)e.Current;
            }
            return results;
        }

        /// <summary>
        /// Gets the form items bytes.
        /// </summary>
        /// <param name="byteResults">The byte results.</param>
        /// <returns></returns>
        public static byte[][] GetFormItemsBytes(byte[] byteResults)
        {
            // Same parsing as GetFormItems, but each item is kept as its raw bytes, and null is
            // again returned when there are none.
            ArrayList list = new ArrayList();
            int length = 0;
            int allLength = TransUtil.Bytes2int(byteResults, length, 8);
            length += 8;
            if (allLength == 0 || length > allLength + 7)
            {
            }
            else
            {
                int contentLength;
                byte[] content;
                while (length < allLength)
                {
                    CheckItemBounds(byteResults, length, 8, AgentErrorRes.INVALID_FORM_CONTENT);
                    contentLength = TransUtil.Bytes2int(byteResults, length, 8);
                    length += 8;
                    CheckItemBounds(byteResults, length, contentLength, AgentErrorRes.INVALID_FORM_CONTENT);
                    content = new byte[contentLength];
                    Array.Copy(byteResults, length, content, 0, contentLength);
                    list.Add(content);
                    length += contentLength;
                }
            }
            if (list.Count == 0)
            {
                return null;
            }
            byte[][] results = new byte[list.Count][];
            IEnumerator e = list.GetEnumerator();
            for (int i = 0, n = results.Length; i < n; i++)
            {
                e.MoveNext();
                results[i] = (byte[])e.Current;
            }
            return results;
        }
        /// <summary>
        /// 将DER编码格式的中的字节数组转换成Class X509Certificate
        /// </summary>
        /// <param name="cert">DER格式的字节数组</param>
        /// <returns>证书Class实例</returns>
        public static X509Certificate DER2Certificate(byte[] cert)
        {
            // Fails when the bytes are not a certificate encoding; this is the same conversion as
            // NSMessage.GetX509Cert, applied to a given array.
            return new X509Certificate(cert);
        }

        /// <summary>
        /// Rejects negative counts or offsets and any range ending past the array. Comparing offset
        /// with bs.Length - count avoids computing offset + count, which could overflow. With
        /// bs.Length 10 and offset 6, count 4 passes and count 5 throws. The error code tells
        /// callers whether form or file parsing failed.
        /// </summary>
        private static void CheckItemBounds(byte[] bs, int offset, int count, int errorCode)
        {
            if (count < 0 || offset < 0 || offset > bs.Length - count)
            {
                throw new NetSignAgentException(errorCode, "Item length out of range");
            }
        }
    }
}
