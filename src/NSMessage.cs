/*
 * Carries one request to the signing server, adding to the base message the payload and options
 * that the NetSignAgent entry points fill before sending. Plain text, signed or encrypted bytes, a
 * time-stamp token and a DER certificate travel as byte arrays, while certificate subjects and
 * algorithm names travel as strings. Each operation sets only the fields it needs, so the rest
 * keep their defaults: plain communicate mode, no zipping, no time stamp and null references.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Brivetor.NetSign.Agent
{
    public class NSMessage : AbstractMessage
    {
        /// <summary>
        /// Starts as TransUtil.COMMUNICATE_PLAIN_MODE, which is 1; COMMUNICATE_ENCRYPT_MODE is 0.
        /// </summary>
        private int communicateMode = TransUtil.COMMUNICATE_PLAIN_MODE;
        private bool zipMode;
        private byte[] plainText;
        private byte[] cryptoText;
        private byte[] tsaText;
        private bool usedTSA;
        private byte[] cert;
        private bool transCert;
        /// <summary>
        /// Names a certificate held on the server, used in place of sending cert bytes;
        /// MakeEnvelope and DecryptEnvelope set it from their subject argument.
        /// </summary>
        private String encCertDN;
        private String signCertDN;
        private String digestAlg;
        private String symmetricalAlg;

        public int GetCommunicateMode()
        {
            return communicateMode;
        }

        internal void SetCommunicateMode(int communicateMode)
        {
            this.communicateMode = communicateMode;
        }

        public bool IsTransCert()
        {
            return transCert;
        }

        internal void SetTransCert(bool transCert)
        {
            this.transCert = transCert;
        }

        internal void SetUsedTSA(bool flag)
        {
            this.usedTSA = flag;
        }

        public bool GetUsedTSA()
        {
            return usedTSA;
        }

        public bool IsZipMode()
        {
            return zipMode;
        }

        internal void SetZipMode(bool zipMode)
        {
            this.zipMode = zipMode;
        }

        public byte[] GetPlainText()
        {
            return this.plainText;
        }

        internal void SetPlainText(byte[] plainText)
        {
            this.plainText = plainText;
        }

        public byte[] GetCryptoText()
        {
            return this.cryptoText;
        }

        internal void SetCryptoText(byte[] cryptoText)
        {
            this.cryptoText = cryptoText;
        }

        public byte[] GetTSAText()
        {
            return tsaText;
        }

        internal void SetTSAText(byte[] tsaText)
        {
            this.tsaText = tsaText;
        }

        public byte[] GetCert()
        {
            return cert;
        }

        internal void SetCert(byte[] cert)
        {
            this.cert = cert;
        }

        /// <summary>
        /// Builds a new X509Certificate from the stored bytes on every call, so it fails when cert
        /// is unset or is not a certificate encoding.
        /// </summary>
        public X509Certificate GetX509Cert()
        {
            return new X509Certificate(cert);
        }

        public String GetEncCertDN()
        {
            return encCertDN;
        }

        internal void SetEncCertDN(String certDN)
        {
            this.encCertDN = certDN;
        }

        public String GetSignCertDN()
        {
            return signCertDN;
        }

        internal void SetSignCertDN(String certDN)
        {
            this.signCertDN = certDN;
        }

        public String GetDigestAlg()
        {
            return digestAlg;
        }

        internal void SetDigestAlg(String digestAlg)
        {
            this.digestAlg = digestAlg;
        }

        public String GetSymmetricalAlg()
        {
            return symmetricalAlg;
        }

        internal void SetSymmetricalAlg(String symmetricalAlg)
        {
            this.symmetricalAlg = symmetricalAlg;
        }
    }
}
