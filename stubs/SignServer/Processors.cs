// Stand-in for the signing server that the NetSignAgent library talks to: the processors that the
// library names, doing the PKCS#7 and RSA work with System.Security.Cryptography.Pkcs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Brivetor.NetSign.Stubs
{
    public partial class SignServer
    {
        private const byte TAG_PROCESSOR = 1, TAG_RESULT = 4, TAG_ERROR_MSG = 5, TAG_PLAIN_TEXT = 10,
            TAG_CRYPTO_TEXT = 11, TAG_TSA_TEXT = 12, TAG_USE_TSA = 13, TAG_CERT = 14, TAG_TRANS_CERT = 15,
            TAG_ENC_CERT_DN = 16, TAG_SIGN_CERT_DN = 17, TAG_DIGEST_ALG = 18, TAG_SYMMETRICAL_ALG = 19,
            TAG_SIGN_CERT_SUBJECT = 20, TAG_ENC_CERT_SUBJECT = 25, TAG_TSA_GEN_TIME = 30;

        private const int UNKNOWN_SUBJECT = -1, UNKNOWN_ALGORITHM = -2, BAD_SIGNATURE = -3,
            CANNOT_DECRYPT = -4, UNKNOWN_PROCESSOR = -5, BAD_REQUEST = -6;

        private static readonly Dictionary<String, String> symmetricOids = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase)
        {
            { "DESede", "1.2.840.113549.3.7" },
            { "3DES", "1.2.840.113549.3.7" },
            { "AES128", "2.16.840.1.101.3.4.1.2" },
            { "AES192", "2.16.840.1.101.3.4.1.22" },
            { "AES256", "2.16.840.1.101.3.4.1.42" },
        };

        private void Process(Dictionary<byte, byte[]> request, MemoryStream reply)
        {
            String processor = Text(request, TAG_PROCESSOR);
            byte[] plain = Value(request, TAG_PLAIN_TEXT);
            byte[] crypto = Value(request, TAG_CRYPTO_TEXT);
            switch (processor)
            {
                case "AttachedSignProcessor":
                case "DetachedSignProcessor":
                    Signed(request, reply, Sign(request, plain, processor == "DetachedSignProcessor"));
                    break;
                case "RAWSignProcessor":
                    RSA key = Key(Text(request, TAG_SIGN_CERT_DN)).GetRSAPrivateKey();
                    Signed(request, reply, key.SignData(plain, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                    break;
                case "AttachedVerifyProcessor":
                case "DetachedVerifyProcessor":
                    bool attached = processor == "AttachedVerifyProcessor";
                    SignedCms cms = attached ? new SignedCms() : new SignedCms(new ContentInfo(plain), true);
                    cms.Decode(crypto);
                    CheckSignature(cms);
                    if (attached)
                    {
                        Put(reply, TAG_PLAIN_TEXT, (byte)'b', cms.ContentInfo.Content);
                    }
                    Verified(request, reply, cms.SignerInfos[0].Certificate, crypto);
                    break;
                case "RAWVerifyProcessor":
                    X509Certificate2 signer = X509CertificateLoader.LoadCertificate(Value(request, TAG_CERT));
                    if (!signer.GetRSAPublicKey().VerifyData(plain, crypto, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    {
                        throw new Fault(BAD_SIGNATURE, "bad signature");
                    }
                    Verified(request, reply, signer, crypto);
                    break;
                case "MakeEnvelopedMSGProcessor":
                    Put(reply, TAG_CRYPTO_TEXT, (byte)'b', Envelope(request, plain));
                    break;
                case "MakeMSEnvelopedMSGProcessor":
                    Put(reply, TAG_CRYPTO_TEXT, (byte)'b', Envelope(request, Sign(request, plain, false)));
                    break;
                case "DecryptoEnvelopedMSGProcessor":
                case "DecryptoMSEnvelopedMSGProcessor":
                    X509Certificate2 enc = Key(Text(request, TAG_ENC_CERT_DN));
                    EnvelopedCms envelope = new EnvelopedCms();
                    envelope.Decode(crypto);
                    try
                    {
                        envelope.Decrypt(new X509Certificate2Collection(enc));
                    }
                    catch (CryptographicException e)
                    {
                        throw new Fault(CANNOT_DECRYPT, "can't decrypt: " + e.Message);
                    }
                    byte[] content = envelope.ContentInfo.Content;
                    if (processor == "DecryptoMSEnvelopedMSGProcessor")
                    {
                        SignedCms inner = new SignedCms();
                        inner.Decode(content);
                        CheckSignature(inner);
                        content = inner.ContentInfo.Content;
                        CertFields(reply, TAG_SIGN_CERT_SUBJECT, inner.SignerInfos[0].Certificate);
                    }
                    Put(reply, TAG_PLAIN_TEXT, (byte)'b', content);
                    CertFields(reply, TAG_ENC_CERT_SUBJECT, enc);
                    break;
                default:
                    throw new Fault(UNKNOWN_PROCESSOR, "unknown processor: " + processor);
            }
        }

        private static byte[] Value(Dictionary<byte, byte[]> request, byte tag)
        {
            byte[] value;
            return request.TryGetValue(tag, out value) ? value : null;
        }

        private static String Text(Dictionary<byte, byte[]> request, byte tag)
        {
            byte[] value = Value(request, tag);
            return value == null ? null : Encoding.Default.GetString(value);
        }

        private X509Certificate2 Key(String subject)
        {
            X509Certificate2 cert;
            if (subject == null || !keys.TryGetValue(subject, out cert))
            {
                throw new Fault(UNKNOWN_SUBJECT, "unknown subject: " + subject);
            }
            return cert;
        }

        private byte[] Sign(Dictionary<byte, byte[]> request, byte[] plain, bool detached)
        {
            X509Certificate2 cert = Key(Text(request, TAG_SIGN_CERT_DN));
            String digest = Text(request, TAG_DIGEST_ALG);
            Oid digestOid;
            try
            {
                digestOid = Oid.FromFriendlyName(digest, OidGroup.HashAlgorithm);
            }
            catch (Exception)
            {
                throw new Fault(UNKNOWN_ALGORITHM, "unknown digest algorithm: " + digest);
            }
            return SignWith(cert, digestOid, plain, detached);
        }

        private static byte[] SignWith(X509Certificate2 cert, Oid digestOid, byte[] content, bool detached)
        {
            SignedCms cms = new SignedCms(new ContentInfo(content), detached);
            CmsSigner signer = new CmsSigner(cert);
            signer.DigestAlgorithm = digestOid;
            signer.IncludeOption = X509IncludeOption.EndCertOnly;
            cms.ComputeSignature(signer);
            return cms.Encode();
        }

        private static void CheckSignature(SignedCms cms)
        {
            try
            {
                // The signature alone: the certificates are self-signed.
                cms.CheckSignature(true);
            }
            catch (CryptographicException e)
            {
                throw new Fault(BAD_SIGNATURE, "bad signature: " + e.Message);
            }
        }

        // The signature, and with the use-TSA flag a timestamp over its digest and the time.
        private void Signed(Dictionary<byte, byte[]> request, MemoryStream reply, byte[] signature)
        {
            Put(reply, TAG_CRYPTO_TEXT, (byte)'b', signature);
            byte[] useTsa = Value(request, TAG_USE_TSA);
            if (useTsa != null && useTsa[0] == 1)
            {
                String time = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                byte[] stamped = Encoding.Default.GetBytes(time + "|" + Convert.ToHexString(SHA256.HashData(signature)));
                Put(reply, TAG_TSA_TEXT, (byte)'b', SignWith(tsaKey, new Oid("2.16.840.1.101.3.4.2.1"), stamped, false));
                Put(reply, TAG_TSA_GEN_TIME, time);
            }
        }

        private void Verified(Dictionary<byte, byte[]> request, MemoryStream reply, X509Certificate2 signer, byte[] signature)
        {
            CertFields(reply, TAG_SIGN_CERT_SUBJECT, signer);
            byte[] transCert = Value(request, TAG_TRANS_CERT);
            if (transCert != null && transCert[0] == '1')
            {
                Put(reply, TAG_CERT, (byte)'b', signer.RawData);
            }
            byte[] tsa = Value(request, TAG_TSA_TEXT);
            if (tsa != null)
            {
                SignedCms stamp = new SignedCms();
                stamp.Decode(tsa);
                CheckSignature(stamp);
                String[] parts = Encoding.Default.GetString(stamp.ContentInfo.Content).Split('|');
                if (stamp.SignerInfos[0].Certificate.Thumbprint != tsaKey.Thumbprint || parts.Length != 2
                    || parts[1] != Convert.ToHexString(SHA256.HashData(signature)))
                {
                    throw new Fault(BAD_SIGNATURE, "the timestamp is not this server's over this signature");
                }
                Put(reply, TAG_TSA_GEN_TIME, parts[0]);
            }
        }

        // Subject, serial number, issuer, then start and end as seconds since 1970.
        private static void CertFields(MemoryStream reply, byte firstTag, X509Certificate2 cert)
        {
            Put(reply, firstTag, cert.Subject);
            Put(reply, (byte)(firstTag + 1), cert.SerialNumber);
            Put(reply, (byte)(firstTag + 2), cert.Issuer);
            Put(reply, (byte)(firstTag + 3), new DateTimeOffset(cert.NotBefore).ToUnixTimeSeconds().ToString());
            Put(reply, (byte)(firstTag + 4), new DateTimeOffset(cert.NotAfter).ToUnixTimeSeconds().ToString());
        }

        // For the certificate in the request or, where none is sent, the enc subject's.
        private byte[] Envelope(Dictionary<byte, byte[]> request, byte[] content)
        {
            byte[] der = Value(request, TAG_CERT);
            X509Certificate2 recipient = der != null ? X509CertificateLoader.LoadCertificate(der) : Key(Text(request, TAG_ENC_CERT_DN));
            String alg = Text(request, TAG_SYMMETRICAL_ALG);
            String oid;
            if (alg == null || !symmetricOids.TryGetValue(alg, out oid))
            {
                throw new Fault(UNKNOWN_ALGORITHM, "unknown symmetric algorithm: " + alg);
            }
            EnvelopedCms envelope = new EnvelopedCms(new ContentInfo(content), new AlgorithmIdentifier(new Oid(oid)));
            envelope.Encrypt(new CmsRecipient(recipient));
            return envelope.Encode();
        }
    }
}
