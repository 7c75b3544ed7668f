/*
 * Holds a server reply. Beyond the request fields it inherits, it carries the subject, serial
 * number, issuer and validity times of the signing and the encryption certificates, plus the
 * time-stamp generation time. Every value is kept as a string. On read, only the
 * signing-certificate start and end times are converted, from seconds since the Unix epoch to
 * local date text; every other getter returns the stored string as it is.
 */
using System;

namespace Brivetor.NetSign.Agent
{
    /// <summary>
    /// <p>Title: NetSignAPI for J#</p>
    /// <p>Description: Java版本服务端处理交易之后返回的消息类（认证结果和时间戳服务结果等消息）</p>
    /// </summary>
    public class NSMessageOpt : NSMessage
    {
        private string signSubject = null;
        private string signSerNumber = null;
        private string signIssuerSubject = null;
        private string signStartTime = null;
        private string signEndTime = null;

        private string encSubject = null;
        private string encSerNumber = null;
        private string encIssuerSubject = null;
        private string encStartTime = null;
        private string encEndTime = null;

        private String tsaGenerateTime = null;

        /// <summary>
        /// Internal, so only this assembly creates replies; outside callers receive them from the
        /// NetSignAgent methods.
        /// </summary>
        internal NSMessageOpt()
        {
        }

        public String GetTSAGenerateTime()
        {
            return this.tsaGenerateTime;
        }
        internal void SetTSAGenerateTime(String tsaGenerateTime)
        {
            this.tsaGenerateTime = tsaGenerateTime;
        }

        public String GetSignSubject()
        {
            return this.signSubject;
        }

        internal void SetSignSubject(string signSubject)
        {
            this.signSubject = signSubject;
        }
        public String GetSignSerNumber()
        {
            return this.signSerNumber;
        }

        internal void SetSignSerNumber(string signSerNumber)
        {
            this.signSerNumber = signSerNumber;
        }

        public String GetSignIssuerSubject()
        {
            return this.signIssuerSubject;
        }

        internal void SetSignIssuerSubject(string signIssuerSubject)
        {
            this.signIssuerSubject = signIssuerSubject;
        }

        /// <summary>
        /// Parses the stored text as seconds with the current culture, scales it to milliseconds
        /// and formats it in local time. For example, "86400" gives the epoch plus one day, and an
        /// unset value converts to zero, which gives the epoch itself. Non-numeric text throws.
        /// </summary>
        public String GetSignStartTime()
        {
            return TransUtil.JavaTime2String(Convert.ToDouble(this.signStartTime) * 1000);
        }

        internal void SetSignStartTime(string signStartTime)
        {
            this.signStartTime = signStartTime;
        }

        /// <summary>
        /// Same conversion as GetSignStartTime, applied to the end time.
        /// </summary>
        public String GetSignEndtime()
        {
            return TransUtil.JavaTime2String(Convert.ToDouble(this.signEndTime) * 1000);
        }

        internal void SetSignEndTime(string signEndTime)
        {
            this.signEndTime = signEndTime;
        }

        public String GetEncSubject()
        {
            return this.encSubject;
        }

        internal void SetEncSubject(string encSubject)
        {
            this.encSubject = encSubject;
        }
        public String GetEncSerNumber()
        {
            return this.encSerNumber;
        }

        internal void SetEncSerNumber(string encSerNumber)
        {
            this.encSerNumber = encSerNumber;
        }

        public String GetEncIssuerSubject()
        {
            return this.encIssuerSubject;
        }

        internal void SetEncIssuerSubject(string encIssuerSubject)
        {
            this.encIssuerSubject = encIssuerSubject;
        }

        /// <summary>
        /// Unlike the signing-certificate times, returns the stored text with no conversion.
        /// </summary>
        public String GetEncStartTime()
        {
            return this.encStartTime;
        }

        internal void SetEncStartTime(string encStartTime)
        {
            this.encStartTime = encStartTime;
        }

        public String GetEncEndtime()
        {
            return this.encEndTime;
        }

        internal void SetEncEndTime(string encEndTime)
        {
            this.encEndTime = encEndTime;
        }
    }
}
