/*
 * Exception for failures this client detects itself, carrying an optional numeric code such as
 * those in AgentErrorRes. Only the two-argument constructor sets the code; otherwise it stays 0.
 */
using System;

namespace Brivetor.NetSign.Agent
{
    public class NetSignAgentException : Exception
    {
        private int errorCode = 0;
        public NetSignAgentException()
        {
            this.errorCode = 0;
        }
        public NetSignAgentException(string msg)
            : base(msg)
        {

        }

        public NetSignAgentException(int errorCode, string msg)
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
