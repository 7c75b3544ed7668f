/*
 * Defines the negative numeric codes this client attaches to its own failures, such as network,
 * encoding and content-parsing errors. NetSignAgent passes the form and file content codes to
 * NetSignAgentException when an item length falls outside the buffer.
 */
namespace Brivetor.NetSign.Agent
{
    public class AgentErrorRes
    {
        /// <summary>
        /// Codes count down from -1000. -1006 to -1009 are not assigned here, so the encoding and
        /// content codes begin at -1010.
        /// </summary>
        public const int INVALID_SERVER_IP = -1000;
        /** 创建Socket时出错 */
        public const int NEW_CONNECTION_ERROR = -1001;
        /** 从队列中取Socket时出错 */
        public const int GET_CONNECTION_ERROR = -1002;
        /** 网络传输时出错 */
        public const int TRANS_MSG_ERROR = -1003;
        /** Socket被关闭 */
        public const int SOCKET_INTERRUPTED_ERROR = -1004;
        /** 消息类名称非法 */
        public const int INVALID_MSG_CLASS = -1005;
        /** Base64编码错误 */
        public const int BASE64_ENCODE_ERROR = -1010;
        /** Base64解码错误 */
        public const int BASE64_DECODE_ERROR = -1011;
        /** 压缩消息错误 */
        public const int ZIP_MSG_ERROR = -1012;
        /** 解压消息错误 */
        public const int UNZIP_MSG_ERROR = -1013;
        /** 消息格式非法 */
        public const int INVALID_MSG_FORMAT = -1014;
        /** 加密消息错误 */
        public const int ENCRYPT_MSG_ERROR = -1015;
        /** 解密消息错误 */
        public const int DECRYPT_MSG_ERROR = -1016;
        /** 获取签名证书错误*/
        public const int GET_SIGNCERTEXTERN_ERROR = -1017;
        /** 消息内容非法 */
        public const int INVALID_CHARACTER_CONTENT = -1018;
        /** Byte数组消息内容非法 */
        public const int INVALID_BYTEARRAY_CONTENT = -1019;
        /** 表单消息内容非法 */
        public const int INVALID_FORM_CONTENT = -1020;
        /** 文件消息内容非法 */
        public const int INVALID_FILE_CONTENT = -1021;
    }
}
