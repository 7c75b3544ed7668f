/*
 * Holds the protocol constants that requests share, the processor names that select the server
 * operation, and small converters between millisecond counts from the epoch, .NET dates and
 * decimal text numbers. Times are measured from the Unix epoch expressed in local time, so results
 * depend on the machine's time zone.
 */
using System;
using System.Text;

namespace Brivetor.NetSign.Agent
{
    internal class TransUtil
    {
        /// <summary>
        /// The Unix epoch, converted to local time when the type loads; every time conversion below
        /// is relative to it.
        /// </summary>
        internal static DateTime JAVA_TIME = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime();
        public const int COMMUNICATE_ENCRYPT_MODE = 0;
        public const int COMMUNICATE_PLAIN_MODE = 1;
        public const bool DATA_ZIP_MODE = true;
        public const bool DATA_UNZIP_MODE = false;
        public const int DEFAULT_MAX_THREADS = 200;
        public const String HARD = "hard";
        public const String SOFT = "soft";
        public const String REQUEST = "request";
        public const String RESPONSE = "response";
        public const String ATTACHED_VERIFY = "AttachedVerifyProcessor";
        public const String DETACHED_VERIFY = "DetachedVerifyProcessor";
        public const String RAW_VERIFY = "RAWVerifyProcessor";
        public const String ATTACHED_SIGN = "AttachedSignProcessor";
        public const String DETACHED_SIGN = "DetachedSignProcessor";
        public const String RAW_SIGN = "RAWSignProcessor";
        public const String MAKE_ENVELOPE = "MakeEnvelopedMSGProcessor";
        public const String MAKE_MS_ENVELOPE = "MakeMSEnvelopedMSGProcessor";
        public const String DECRYPT_ENVELOPE = "DecryptoEnvelopedMSGProcessor";
        public const String DECRYPT_MS_ENVELOPE = "DecryptoMSEnvelopedMSGProcessor";
        public const String ADD_DC_SERVER = "AddNewDCServerProcessor";
        public const String ADD_SERVER = "AddNewServerProcessor";
        public const String GEN_P10_REQUEST = "GenerateP10RequestProcessor";
        public const String GET_SYS_INFO = "GetSystemInfoProcessor";
        public const String IMPORT_JKS_CERT = "ImportJKSCertProcessor";
        public const String MODIFY_DC_SERVER = "ModifyDCServerProcessor";
        public const String MODIFY_SERVER = "ModifyServerProcessor";
        public const String REMOVE_DC_SERVER = "RemoveDCServerProcessor";
        public const String REMOVE_SERVER = "RemoveServerProcessor";
        public const String SHUTDOWN_SYS = "ShutdownSystemProcessor";
        public const String START_DEBUG = "StartDebugProcessor";
        public const String STARTUP_DC_SERVER = "StartupDCServerProcessor";
        public const String STARTUP_SERVER = "StartupServerProcessor";
        public const String STOP_DC_SERVER = "StopDCServerProcessor";
        public const String STOP_DEBUG = "StopDebugProcessor";
        public const String STOP_SERVER = "StopServerProcessor";

        /// <summary>
        /// Adds the milliseconds to the local epoch and formats the result with a 24-hour clock;
        /// for example, 3600000 gives one hour after the epoch in local time.
        /// </summary>
        internal static String JavaTime2String(double javaTime)
        {
            return JAVA_TIME.AddMilliseconds(javaTime).ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Inverse of the epoch offset: a DateTime one second after JAVA_TIME yields 1000.
        /// Subtraction ignores DateTimeKind, so a UTC input is treated as if it were local.
        /// </summary>
        internal static double Date2JavaTime(DateTime dt)
        {
            return (dt - JAVA_TIME).TotalMilliseconds;
        }

        /// <summary>
        /// Returns milliseconds since DateTime.MinValue: the local epoch's ticks converted to
        /// milliseconds, plus the parsed value.
        /// </summary>
        internal static double JavaTime2MSTime(String javaTime)
        {
            return TimeSpan.FromTicks(JAVA_TIME.Ticks).TotalMilliseconds + Convert.ToDouble(javaTime);
        }

        /// <summary>
        /// Reads count bytes as decimal text in the platform default encoding, so "00000042" gives
        /// 42; text that is not a number throws FormatException.
        /// </summary>
        internal static int Bytes2int(byte[] bs, int index, int count)
        {
            String temp = Encoding.Default.GetString(bs, index, count);
            return int.Parse(temp);
        }

        internal static int Bytes2int(byte[] bs)
        {
            String temp = Encoding.Default.GetString(bs);
            return int.Parse(temp);
        }

    }

}
