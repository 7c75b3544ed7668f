/*
 * Exception carrying a numeric error code with the message. The coded constructor is internal, so
 * callers outside this assembly can only create instances whose code is 0.
 */
using System;

namespace Brivetor.NetSign.Agent
{
    public class ServerProcessException : Exception
    {
        private int errorCode = 0;
        public ServerProcessException()
        {
            this.errorCode = 0;
        }
        public ServerProcessException(string msg)
            : base(msg)
        {

        }

        internal ServerProcessException(int errorCode, string msg)
            : base(msg)
        {
            this.errorCode = errorCode;
        }

        public int GetErrorCode()
        {
            return this.errorCode;
        }
    }
}
