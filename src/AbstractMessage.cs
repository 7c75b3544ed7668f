/*
 * Holds the fields every message shares: processor name, message type, numeric result and error
 * text. The setters are internal, so code outside this assembly can only read these values.
 */
using System;

namespace Brivetor.NetSign.Agent
{
    public class AbstractMessage
    {
        private string processor;
        private String type;
        /// <summary>
        /// Starts at 1, so a message reports result 1 until something sets it.
        /// </summary>
        private int result = 1;
        private String errMsg;

        public string GetProcessor()
        {
            return processor;
        }

        internal void SetProcessor(string processor)
        {
            this.processor = processor;
        }

        public string GetType()
        {
            return type;
        }

        internal void SetType(string type)
        {
            this.type = type;
        }

        public int GetResult()
        {
            return result;
        }

        internal void SetResult(int result)
        {
            this.result = result;
        }

        public String GetErrMsg()
        {
            return errMsg;
        }

        internal void SetErrMsg(String errMsg)
        {
            this.errMsg = errMsg;
        }
    }
}
