/*
 * 创建日期 2005-8-11
 *
 * 文件名： ByteRotator.cs
 * 
 * 消息打包
 */
using System;
using System.IO;
using System.Text;

namespace Brivetor.NetSign.Agent
{
	/// <summary>
	/// Summary description for ByteRotator.
	/// </summary>
	internal class ByteRotator
	{
		// 标记
		protected const byte TAG_PROCESSOR = 1;  // 处理器类型
		/// <summary>
		/// Every field record begins with one of these tag bytes, and genMsg decides how to decode
		/// the payload from the tag alone. Tags that have no case in genMsg, among them
		/// TAG_CLIENT_ID, TAG_ENC_KEY, TAG_KEY_HASH and TAG_TRANS_CERT, go through its default
		/// branch, which reads past the record and keeps nothing.
		/// </summary>
		protected const byte TAG_TYPE = 2;  // 操作类型
		protected const byte TAG_CLIENT_ID = 3;  // 客户端ID
		protected const byte TAG_RESULT = 4;  // 错误码
		protected const byte TAG_ERROR_MSG = 5;  // 错误信息
		protected const byte TAG_COMM_MODE = 6;  // 包类型
		protected const byte TAG_ZIP_MODE = 7;  // 压缩类型
		protected const byte TAG_ENC_KEY = 8;  // 会话密钥密文
		protected const byte TAG_KEY_HASH = 9;  // 签名会话密钥密文的PKCS1格式的数据
		protected const byte TAG_PLAIN_TEXT = 10;  // 测试使用的原文
		protected const byte TAG_CRYPTO_TEXT = 11;  // 测试使用的密文
		protected const byte TAG_TSA_TEXT = 12;  // 带时间签名的密文
		protected const byte TAG_USE_TSA = 13;  // 是否使用时间戳
		protected const byte TAG_CERT = 14;  // 外挂证书
		protected const byte TAG_TRANS_CERT = 15;  // 是否做了可信验证
		protected const byte TAG_ENC_CERT_DN = 16;  // 解密证书DN
		protected const byte TAG_SIGN_CERT_DN = 17;  // 签名证书DN
		protected const byte TAG_DIGEST_ALG = 18;  // HASH算法
		protected const byte TAG_SYMMETRICAL_ALG = 19;  // 对称算法

		// 签名证书信息
		protected const byte TAG_SIGN_CERT_SUBJECT = 20;
		/// <summary>
		/// Tags 20 to 24 describe the signing certificate and are only decoded, by genMsg, into
		/// strings; generateData never writes them.
		/// </summary>
		protected const byte TAG_SIGN_CERT_SERNUMBER = 21;
		protected const byte TAG_SIGN_CERT_ISSUER_SUBJECT = 22;
		protected const byte TAG_SIGN_CERT_START_TIME = 23;
		protected const byte TAG_SIGN_CERT_END_TIME = 24;
		//加密证书信息
		protected const byte TAG_ENC_CERT_SUBJECT = 25;
		/// <summary>
		/// Tags 25 to 29 are the encryption-certificate counterparts of tags 20 to 24, and genMsg
		/// likewise only reads them, as text.
		/// </summary>
		protected const byte TAG_ENC_CERT_SERNUMBER = 26;
		protected const byte TAG_ENC_CERT_ISSUER_SUBJECT = 27;
		protected const byte TAG_ENC_CERT_START_TIME = 28;
		protected const byte TAG_ENC_CERT_END_TIME = 29;

		/// <summary>
		/// The TSA generation time, tag 30, is also only read, as a string passed to
		/// SetTSAGenerateTime.
		/// </summary>
		protected const byte TAG_TSA_GEN_TIME = 30; // TSA时间

		// 包类型
		protected const byte CLS_PROCESSOR = (byte)'S';  // 处理器类型
		/// <summary>
		/// The class byte is the second byte of each record. In generateData, 'S' goes with strings
		/// encoded by Encoding.Default, 'b' goes with raw byte arrays and the communication-mode
		/// byte, and 'B' goes with one-byte flags.
		/// </summary>
		protected const byte CLS_TYPE = (byte)'S';  // 操作类型
		protected const byte CLS_CLIENT_ID = (byte)'S';  // 客户端ID
		protected const byte CLS_RESULT = (byte)'b';  // 错误码
		protected const byte CLS_ERROR_MSG = (byte)'S';  // 错误信息
		protected const byte CLS_COMM_MODE = (byte)'b';  // 包类型
		protected const byte CLS_ZIP_MODE = (byte)'B';  // 压缩类型
		protected const byte CLS_ENC_KEY = (byte)'b';  // 会话密钥密文
		protected const byte CLS_KEY_HASH = (byte)'b';  // 签名会话密钥密文的PKCS1格式的数据
		protected const byte CLS_PLAIN_TEXT = (byte)'b';  // 测试使用的原文
		protected const byte CLS_CRYPTO_TEXT = (byte)'b';  // 测试使用的密文
		protected const byte CLS_TSA_TEXT = (byte)'b';  // 带时间签名的密文
		protected const byte CLS_USE_TSA = (byte)'B';  // 是否使用时间戳
		protected const byte CLS_CERT = (byte)'b';  // 外挂证书
		protected const byte CLS_TRANS_CERT = (byte)'B';  // 是否做了可信验证
		protected const byte CLS_ENC_CERT_DN = (byte)'S';  // 解密证书DN
		protected const byte CLS_SIGN_CERT_DN = (byte)'S';  // 签名证书DN
		protected const byte CLS_DIGEST_ALG = (byte)'S';  // HASH算法
		protected const byte CLS_SYMMETRICAL_ALG = (byte)'S';  // 对称算法

		// 签名证书信息
		protected const byte CLS_SIGN_CERT_SUBJECT = (byte)'S';
		protected const byte CLS_SIGN_CERT_SERNUMBER = (byte)'S';
		protected const byte CLS_SIGN_CERT_ISSUER_SUBJECT = (byte)'S';
		protected const byte CLS_SIGN_CERT_START_TIME = (byte)'S';
		protected const byte CLS_SIGN_CERT_END_TIME = (byte)'S';
		//加密证书信息
		protected const byte CLS_ENC_CERT_SUBJECT = (byte)'S';
		protected const byte CLS_ENC_CERT_SERNUMBER = (byte)'S';
		protected const byte CLS_ENC_CERT_ISSUER_SUBJECT = (byte)'S';
		protected const byte CLS_ENC_CERT_START_TIME = (byte)'S';
		protected const byte CLS_ENC_CERT_END_TIME = (byte)'S';

		protected const byte CLS_TSA_GEN_TIME = (byte)'S'; // TSA时间


		// 长度
		protected const int LEN_INT = 4;
		protected const int LEN_BOOL = 1;
		protected const int LEN_BYTE = 1;

		/// <summary>
		/// The class is used through its static methods, and the constructor sets up no state.
		/// </summary>
		internal ByteRotator() { }

		/* 将消息对象转换为二进制数据
		 *
		 * 参数<br/>
		 * msg：   消息对象<br/>
		 * 
		 * 返回值<br/>
		 * 打包后的二进制数据
		 */
		internal static byte[] generateData(NSMessage msg)
		{
			// 输出流
			MemoryStream bos = new MemoryStream();

			//	 处理器类型
			if (msg.GetProcessor() != null) {
				// A null value leaves the record out entirely. An empty string still produces a
				// record, with length 000000000000 and no payload.
				String arg = msg.GetProcessor();
				// Each record is a tag byte, a class byte, the payload length as 12 decimal
				// digits, then the payload. A processor of "AB" is written as 1, 'S',
				// "000000000002", 'A', 'B', which is 16 bytes in all.
				bos.WriteByte(TAG_PROCESSOR);
				bos.WriteByte(CLS_PROCESSOR);
				// The length counts encoded bytes, not characters, so it can exceed arg.Length
				// when the default code page needs more than one byte for a character.
				byte[] argBytes = Encoding.Default.GetBytes(arg);
				int len = argBytes.Length;
				// int2bytes yields 12 bytes for any non-negative int, because the largest int has
				// only 10 digits. Writing exactly 12 bytes keeps the header the size that genMsg
				// reads back.
				bos.Write(int2bytes(len), 0, 12);
				bos.Write(argBytes, 0, len);
			}

			//	 操作类型
			if (msg.GetType() != null) {
				// The type record uses the same string layout and the same null rule as the
				// processor record.
				String arg = msg.GetType();
				bos.WriteByte(TAG_TYPE);
				bos.WriteByte(CLS_TYPE);
				byte[] argBytes = Encoding.Default.GetBytes(arg);
				int len = argBytes.Length;
				bos.Write(int2bytes(len), 0, 12);
				bos.Write(argBytes, 0, len);
			}

			//	 通讯模式
			bos.WriteByte(TAG_COMM_MODE);
			bos.WriteByte(CLS_COMM_MODE);
			bos.Write(int2bytes(1), 0, 12);
			bos.WriteByte((byte)msg.GetCommunicateMode());

			//	 是否压缩
			bos.WriteByte(TAG_ZIP_MODE);
			bos.WriteByte(CLS_ZIP_MODE);
			bos.Write(int2bytes(1), 0, 12);
			bos.WriteByte(msg.IsZipMode() ? (byte)1: (byte)0);

			//	 原文数据
			if (msg.GetPlainText() != null) {
				byte[] arg = msg.GetPlainText();
				bos.WriteByte(TAG_PLAIN_TEXT);
				bos.WriteByte(CLS_PLAIN_TEXT);
				int len = arg.Length;
				bos.Write(int2bytes(len), 0, 12);
				bos.Write(arg, 0, len);
			}

			//	 密文数据
			if (msg.GetCryptoText() != null) {
				byte[] arg = msg.GetCryptoText();
				bos.WriteByte(TAG_CRYPTO_TEXT);
				bos.WriteByte(CLS_CRYPTO_TEXT);
				int len = arg.Length;
				bos.Write(int2bytes(len), 0, 12);
				bos.Write(arg, 0, len);
			}

			//	 带时间戳的密文数据
			if (msg.GetTSAText() != null) {
				byte[] arg = msg.GetTSAText();
				bos.WriteByte(TAG_TSA_TEXT);
				bos.WriteByte(CLS_TSA_TEXT);
				int len = arg.Length;
				bos.Write(int2bytes(len), 0, 12);
				bos.Write(arg, 0, len);

			}

			//	 是否使用时间戳数据
			bos.WriteByte(TAG_USE_TSA);
			bos.WriteByte(CLS_USE_TSA);
			bos.Write(int2bytes(1), 0, 12);
			bos.WriteByte(msg.GetUsedTSA() ? (byte)1 : (byte)0);
	
			//	 解密证书DN
			if (msg.GetEncCertDN() != null) {
				String arg = msg.GetEncCertDN();
				bos.WriteByte(TAG_ENC_CERT_DN);
				bos.WriteByte(CLS_ENC_CERT_DN);
				byte[] argBytes = Encoding.Default.GetBytes(arg);
				int len = argBytes.Length;
				bos.Write(int2bytes(len), 0, 12);
				bos.Write(argBytes, 0, len);
			}

			//	 签名证书DN
			if (msg.GetSignCertDN() != null) {
				String arg = msg.GetSignCertDN();
				bos.WriteByte(TAG_SIGN_CERT_DN);
				bos.WriteByte(CLS_SIGN_CERT_DN);
				byte[] argBytes = Encoding.Default.GetBytes(arg);
				int len = argBytes.Length;
				bos.Write(int2bytes(len), 0, 12);
				bos.Write(argBytes, 0, len);
			}

			//	 HASH算法
			if (msg.GetDigestAlg() != null) {
				String arg = msg.GetDigestAlg();
				bos.WriteByte(TAG_DIGEST_ALG);
				bos.WriteByte(CLS_DIGEST_ALG);
				byte[] argBytes = Encoding.Default.GetBytes(arg);
				int len = argBytes.Length;
				bos.Write(int2bytes(len), 0, 12);
				bos.Write(argBytes, 0, len);
			}

			//	 对称算法
			if (msg.GetSymmetricalAlg() != null) {
				String arg = msg.GetSymmetricalAlg();
				bos.WriteByte(TAG_SYMMETRICAL_ALG);
				bos.WriteByte(CLS_SYMMETRICAL_ALG);
				byte[] argBytes = Encoding.Default.GetBytes(arg);
				int len = argBytes.Length;
				bos.Write(int2bytes(len), 0, 12);
				bos.Write(argBytes, 0, len);
			}

			//	 外挂证书
			if (msg.GetCert() != null) {
				byte[] arg = msg.GetCert();
				bos.WriteByte(TAG_CERT);
				bos.WriteByte(CLS_CERT);
				int len = arg.Length;
				bos.Write(int2bytes(len), 0, 12);
				bos.Write(arg, 0, len);

			}

			//	 是否使用可信验证
			bos.WriteByte(TAG_TRANS_CERT);
			bos.WriteByte(CLS_TRANS_CERT);
			bos.Write(int2bytes(1), 0, 12);
			if (msg.IsTransCert()) {
				bos.WriteByte((byte)'1');
			} else {
				bos.WriteByte((byte)'0');
			}

			//总数据
			return bos.ToArray();

		} // End of method generateData

		/* 整型值转换为字节
		 *
		 * 参数<br/>
		 * n：   整型数<br/>
		 * 
		 * 返回值<br/>
		 * 该整数转换后的字节
		 */
		private static byte[] int2bytes(int n)
		{
			// The custom format "000000000000" zero-pads to twelve digits, so 37 becomes
			// "000000000037" and 1234 becomes "000000001234". The digits are then encoded one byte
			// each.
			return Encoding.Default.GetBytes(n.ToString("000000000000"));
		} //End of method

		/* 按长度分配字段缓冲区，长度不得超过剩余数据
		 */
		private static byte[] newField(MemoryStream bis, int len)
		{
			// Every variable-length read in genMsg passes through here, so a negative length, or
			// one longer than the bytes left after the current position, throws
			// EndOfStreamException before any buffer is sized from it. With a 100-byte stream at
			// position 30, a length of 70 passes and a length of 71 throws.
			if (len < 0 || len > bis.Length - bis.Position) {
				throw new EndOfStreamException("Invalid field length: " + len);
			}
			// A length of 0 passes the check and returns an empty array, so an empty field decodes
			// to an empty string or an empty array.
			return new byte[len];
		}

		/* 将二进制数据转换为消息对象
		 *
		 * 参数<br/>
		 * data：   二进制数据<br/>
		 * 
		 * 返回值<br/>
		 * 拆包后的消息对象
		 */
		internal static NSMessageOpt genMsg(byte[] data)
		{
			//输入流
			MemoryStream bis = new MemoryStream(data);
			//消息对象
			NSMessageOpt msg = new NSMessageOpt();

			//标记
			byte tag = 0;
			// Each pass consumes one whole record, which moves the position by 14 plus the payload
			// length. The loop stops once at most one byte is left, so a lone trailing byte is
			// never read as a tag. An empty array returns a message with nothing set.
			while (bis.Position < data.Length-1)
			{
				tag = (byte) bis.ReadByte();
				// The switch is on the tag only. Every branch first reads past the class byte
				// without comparing it with the CLS constants.
				switch (tag) {
					case TAG_PROCESSOR:
						bis.ReadByte();
						byte[] tmpProcessor = new byte[12];
						bis.Read(tmpProcessor, 0, 12);
						string tmpProsString = Encoding.Default.GetString(tmpProcessor);
						// Convert.ToInt32 parses the 12 digits written by int2bytes, turning
						// "000000000002" into 2. Non-digit text raises FormatException, and a
						// value above int.MaxValue raises OverflowException.
						int tmpLen = Convert.ToInt32(tmpProsString);
						// newField checks the parsed length against the bytes remaining before the
						// payload is read.
						byte[] processor = newField(bis, tmpLen);
						bis.Read(processor, 0, tmpLen);
						// Text fields are decoded with Encoding.Default, the same encoding
						// generateData uses, so a string comes back unchanged only if both ends
						// share the same default code page.
						string processorStr = Encoding.Default.GetString(processor);
						msg.SetProcessor(processorStr);
						break;
					case TAG_TYPE:
						bis.ReadByte();
						byte[] tmpType = new byte[12];
						bis.Read(tmpType, 0, 12);
						string tmpTypeString = Encoding.Default.GetString(tmpType);
						int tmpTypeLen = Convert.ToInt32(tmpTypeString);
						byte[] type = newField(bis, tmpTypeLen);
						bis.Read(type, 0, tmpTypeLen);
						string typeStr = Encoding.Default.GetString(type);
						msg.SetType(typeStr);
						break;
					// The result payload is itself decimal text parsed with Convert.ToInt32, so
					// "0" gives 0 and "-1" gives -1. DataSender treats a negative result as a
					// server error.
					case TAG_RESULT:
						bis.ReadByte();
						//解密出长度
						byte[] tmpResLen = new byte[12];
						bis.Read(tmpResLen, 0, 12);
						string tmpStr = Encoding.Default.GetString(tmpResLen);
						int itmpResLen =Convert.ToInt32(tmpStr);
						//解密出数据
						byte[] res = newField(bis, itmpResLen);
						bis.Read(res, 0, itmpResLen);
						string resStr = Encoding.Default.GetString(res);
						// A non-numeric result payload throws here, which ends the whole parse.
						int resInt =  Convert.ToInt32(resStr);
						msg.SetResult(resInt);
						break;
					
					case TAG_ERROR_MSG:
						bis.ReadByte();
						byte[] tmpErr = new byte[12];
						bis.Read(tmpErr, 0, 12);
						string tmpErrStr = Encoding.Default.GetString(tmpErr);
						int itmpErr = Convert.ToInt32(tmpErrStr);
						byte[] err = newField(bis, itmpErr);
						bis.Read(err, 0, itmpErr);
						string errMsg = Encoding.Default.GetString(err);
						msg.SetErrMsg(errMsg);
						break;

					//签名证书信息
					case TAG_SIGN_CERT_SUBJECT:
						// Each certificate-detail case reads a text field the same way: skip the
						// class byte, parse the 12-digit length, read that many bytes, and decode
						// them with Encoding.Default before passing the string to the matching
						// setter.
						bis.ReadByte();
						byte[] tmpSignSubject = new byte[12];
						bis.Read(tmpSignSubject, 0, 12);
						string tmpStrSignSbj = Encoding.Default.GetString(tmpSignSubject);
						int itmpSignSbjLen =Convert.ToInt32(tmpStrSignSbj);
						//解密出数据
						byte[] signSubject = newField(bis, itmpSignSbjLen);
						bis.Read(signSubject, 0, itmpSignSbjLen);
						string signSubjectStr = Encoding.Default.GetString(signSubject);
						msg.SetSignSubject(signSubjectStr);
						break;
					case TAG_SIGN_CERT_SERNUMBER:
						bis.ReadByte();
						byte[] tmpSignSerNumber = new byte[12];
						bis.Read(tmpSignSerNumber, 0, 12);
						string tmpStrSignSer = Encoding.Default.GetString(tmpSignSerNumber);
						int itmpSignSerLen =Convert.ToInt32(tmpStrSignSer);
						//解密出数据
						byte[] signSerNumber = newField(bis, itmpSignSerLen);
						bis.Read(signSerNumber, 0, itmpSignSerLen);
						string signSerNumberStr = Encoding.Default.GetString(signSerNumber);
						msg.SetSignSerNumber(signSerNumberStr);
						break;
					case TAG_SIGN_CERT_ISSUER_SUBJECT:
						bis.ReadByte();
						byte[] tmpSignIssuerSubject = new byte[12];
						bis.Read(tmpSignIssuerSubject, 0, 12);
						string tmpStrSignIsu = Encoding.Default.GetString(tmpSignIssuerSubject);
						int itmpSignIsuLen =Convert.ToInt32(tmpStrSignIsu);
						//解密出数据
						byte[] signIssuerSubject = newField(bis, itmpSignIsuLen);
						bis.Read(signIssuerSubject, 0, itmpSignIsuLen);
						string signIssuerSubjectStr = Encoding.Default.GetString(signIssuerSubject);
						msg.SetSignIssuerSubject(signIssuerSubjectStr);
						break;
					case TAG_SIGN_CERT_START_TIME:
						bis.ReadByte();
						byte[] tmpSignStartTime = new byte[12];
						bis.Read(tmpSignStartTime, 0, 12);
						string tmpStrSignStt = Encoding.Default.GetString(tmpSignStartTime);
						int itmpSignSttLen =Convert.ToInt32(tmpStrSignStt);
						//解密出数据
						byte[] signStartTime = newField(bis, itmpSignSttLen);
						bis.Read(signStartTime, 0, itmpSignSttLen);
						string signStartTimeStr = Encoding.Default.GetString(signStartTime);
						msg.SetSignStartTime(signStartTimeStr);
						break;
					case TAG_SIGN_CERT_END_TIME:
						bis.ReadByte();
						byte[] tmpSignEndTime = new byte[12];
						bis.Read(tmpSignEndTime, 0, 12);
						string tmpStrSignEnt = Encoding.Default.GetString(tmpSignEndTime);
						int itmpSignEntLen =Convert.ToInt32(tmpStrSignEnt);
						//解密出数据
						byte[] signEndTime = newField(bis, itmpSignEntLen);
						bis.Read(signEndTime, 0, itmpSignEntLen);
						string signEndTimeStr = Encoding.Default.GetString(signEndTime);
						msg.SetSignEndTime(signEndTimeStr);
						break;

					//加密证书信息
					case TAG_ENC_CERT_SUBJECT:
						// The encryption-certificate cases repeat the signing-certificate steps
						// and differ only in the setter each one calls.
						bis.ReadByte();
						byte[] tmpEncSubject = new byte[12];
						bis.Read(tmpEncSubject, 0, 12);
						string tmpEncSbjString = Encoding.Default.GetString(tmpEncSubject);
						int tmpEncSbjLen = Convert.ToInt32(tmpEncSbjString);
						byte[] encSubject = newField(bis, tmpEncSbjLen);
						bis.Read(encSubject, 0, tmpEncSbjLen);
						string encSubjectStr = Encoding.Default.GetString(encSubject);
						msg.SetEncSubject(encSubjectStr);
						break;
					case TAG_ENC_CERT_SERNUMBER:
						bis.ReadByte();
						byte[] tmpEncSerNumber = new byte[12];
						bis.Read(tmpEncSerNumber, 0, 12);
						string tmpEncSerNumberStr = Encoding.Default.GetString(tmpEncSerNumber);
						int tmpEncSerLen = Convert.ToInt32(tmpEncSerNumberStr);
						byte[] encSerNumber = newField(bis, tmpEncSerLen);
						bis.Read(encSerNumber, 0, tmpEncSerLen);
						string encSerNumberStr = Encoding.Default.GetString(encSerNumber);
						msg.SetEncSerNumber(encSerNumberStr);
						break;
					case TAG_ENC_CERT_ISSUER_SUBJECT:
						bis.ReadByte();
						byte[] tmpEncIssuerSubject = new byte[12];
						bis.Read(tmpEncIssuerSubject, 0, 12);
						string tmpEncIssSbjStr = Encoding.Default.GetString(tmpEncIssuerSubject);
						int tmpEncIssSbjLen = Convert.ToInt32(tmpEncIssSbjStr);
						byte[] encIssuerSubject = newField(bis, tmpEncIssSbjLen);
						bis.Read(encIssuerSubject, 0, tmpEncIssSbjLen);
						string encIssuerSubjectStr = Encoding.Default.GetString(encIssuerSubject);
						msg.SetEncIssuerSubject(encIssuerSubjectStr);
						break;
					case TAG_ENC_CERT_START_TIME:
						bis.ReadByte();
						byte[] tmpEncStartTime = new byte[12];
						bis.Read(tmpEncStartTime, 0, 12);
						string tmpEncStartTimeStr = Encoding.Default.GetString(tmpEncStartTime);
						int tmpEncStartTimeLen = Convert.ToInt32(tmpEncStartTimeStr);
						byte[] encStartTime = newField(bis, tmpEncStartTimeLen);
						bis.Read(encStartTime, 0, tmpEncStartTimeLen);
						string encStartTimeStr = Encoding.Default.GetString(encStartTime);
						msg.SetEncStartTime(encStartTimeStr);
						break;
					case TAG_ENC_CERT_END_TIME:
						bis.ReadByte();
						byte[] tmpEncEndTime = new byte[12];
						bis.Read(tmpEncEndTime, 0, 12);
						string tmpEncEndTimeStr = Encoding.Default.GetString(tmpEncEndTime);
						int tmpEncEndTimeLen = Convert.ToInt32(tmpEncEndTimeStr);
						byte[] encEndTime = newField(bis, tmpEncEndTimeLen);
						bis.Read(encEndTime, 0, tmpEncEndTimeLen);
						string encEndTimeStr = Encoding.Default.GetString(encEndTime);
						msg.SetEncEndTime(encEndTimeStr);
						break;

					// The TSA generation time is kept as the decoded text and is not parsed into a
					// date.
					case TAG_TSA_GEN_TIME:
						bis.ReadByte();
						byte[] tmpGenerateTime = new byte[12];
						bis.Read(tmpGenerateTime, 0, 12);
						string tmpGenerateTimeStr = Encoding.Default.GetString(tmpGenerateTime);
						int tmpGenerateTimeLen = Convert.ToInt32(tmpGenerateTimeStr);
						byte[] generateTime = newField(bis, tmpGenerateTimeLen);
						bis.Read(generateTime, 0, tmpGenerateTimeLen);
						string strTSAGenerateTime = Encoding.Default.GetString(generateTime);
						msg.SetTSAGenerateTime(strTSAGenerateTime);
						break;
					
					
					// The mode and flag cases read the 12-digit length into a buffer without
					// parsing it and then take exactly one payload byte. They rely on the payload
					// being one byte long, as generateData writes it.
					case TAG_COMM_MODE:
						//解密出长度
						bis.ReadByte();
						byte[] tmpComMod = new byte[12];
						bis.Read(tmpComMod, 0, 12);
						//解密出数据
						int commuMod = bis.ReadByte();
						msg.SetCommunicateMode(commuMod);
						break;
					case TAG_ZIP_MODE:
						//解密出长度
						bis.ReadByte();
						byte[] tmpZipMod = new byte[12];
						bis.Read(tmpZipMod, 0, 12);
						//解密出数据
						int zipMod = bis.ReadByte();
						// Only the byte 1 means true; 0 or any other value gives false.
						msg.SetZipMode(zipMod == 1);
						break;
					// The three text payloads and the attached certificate below are stored as raw
					// byte arrays with no decoding.
					case TAG_PLAIN_TEXT:
						bis.ReadByte();
						//解密出长度
						byte[] tmpSouBuf = new byte[12];
						bis.Read(tmpSouBuf, 0, 12);
						string tmpSouStr = Encoding.Default.GetString(tmpSouBuf);
						int tmpSouLen = Convert.ToInt32(tmpSouStr);
						//解密出数据
						byte[] sourceBuf = newField(bis, tmpSouLen);
						bis.Read(sourceBuf, 0, tmpSouLen);
						msg.SetPlainText(sourceBuf);
						break;
					case TAG_CRYPTO_TEXT:					
						bis.ReadByte();
						//解密出长度
						byte[] tmpCryBuf = new byte[12];
						bis.Read(tmpCryBuf, 0, 12);
						string tmpCryStr = Encoding.Default.GetString(tmpCryBuf);
						int tmpCryLen = Convert.ToInt32(tmpCryStr);
						//解密出数据
						byte[] cryptoBuf = newField(bis, tmpCryLen);
						bis.Read(cryptoBuf, 0, tmpCryLen);
						msg.SetCryptoText(cryptoBuf);
						break;
					case TAG_TSA_TEXT:
						bis.ReadByte();
						//解密出长度
						byte[] tmpTsaBuf = new byte[12];
						bis.Read(tmpTsaBuf, 0, 12);
						string tmpTsaStr = Encoding.Default.GetString(tmpTsaBuf);
						int tmpTsaLen = Convert.ToInt32(tmpTsaStr);
						//解密出数据
						byte[] tsaBuf = newField(bis, tmpTsaLen);
						bis.Read(tsaBuf, 0, tmpTsaLen);
						msg.SetTSAText(tsaBuf);
						break;
					case TAG_USE_TSA:
						//解密出长度
						bis.ReadByte();
						byte[] tmpUsedTsa = new byte[12];
						bis.Read(tmpUsedTsa, 0, 12);
						//解密出数据
						int usedTsa = bis.ReadByte();
						// As with the zip flag, only 1 counts as true.
						msg.SetUsedTSA(usedTsa == 1);
						break;
					case TAG_ENC_CERT_DN:
						//解密出长度
						bis.ReadByte();
						byte[] tmpEccdn = new byte[12];
						bis.Read(tmpEccdn, 0, 12);
						string tmpEccdnStr = Encoding.Default.GetString(tmpEccdn);
						int tmpEccdnLen = Convert.ToInt32(tmpEccdnStr);
						//解密出数据
						byte[] encDN = newField(bis, tmpEccdnLen);
						bis.Read(encDN, 0, tmpEccdnLen);
						string encDNStr = Encoding.Default.GetString(encDN);
						msg.SetEncCertDN(encDNStr);
						break;
					case TAG_SIGN_CERT_DN:
						//解密出长度
						bis.ReadByte();
						byte[] tmpSigCdn = new byte[12];
						bis.Read(tmpSigCdn, 0, 12);
						string tmpSigCdnStr = Encoding.Default.GetString(tmpSigCdn);
						int tmpSigCdnLen = Convert.ToInt32(tmpSigCdnStr);
						//解密出数据
						byte[] signDN = newField(bis, tmpSigCdnLen);
						bis.Read(signDN, 0, tmpSigCdnLen);
						string signDNStr = Encoding.Default.GetString(signDN);
						msg.SetSignCertDN(signDNStr);
						break;
					case TAG_SYMMETRICAL_ALG:
						//解密出长度
						bis.ReadByte();
						byte[] tmpSymAlg = new byte[12];
						bis.Read(tmpSymAlg, 0, 12);
						string tmpSymAlgStr = Encoding.Default.GetString(tmpSymAlg);
						int tmpSymAlgLen = Convert.ToInt32(tmpSymAlgStr);
						//解密出数据
						byte[] symAlg = newField(bis, tmpSymAlgLen);
						bis.Read(symAlg, 0, tmpSymAlgLen);
						string symAlgStr = Encoding.Default.GetString(symAlg);
						msg.SetSymmetricalAlg(symAlgStr);
						break;
					case TAG_DIGEST_ALG:
						//解密出长度
						bis.ReadByte();
						byte[] tmpDigAlg = new byte[12];
						bis.Read(tmpDigAlg, 0, 12);
						string tmpDigAlgStr = Encoding.Default.GetString(tmpDigAlg);
						int tmpDigAlgLen = Convert.ToInt32(tmpDigAlgStr);
						//解密出数据
						byte[] digAlg = newField(bis, tmpDigAlgLen);
						bis.Read(digAlg, 0, tmpDigAlgLen);
						string digAlgStr = Encoding.Default.GetString(digAlg);
						msg.SetDigestAlg(digAlgStr);
						break;
					case TAG_CERT:
						//解密出长度
						bis.ReadByte();
						byte[] tmpCert = new byte[12];
						bis.Read(tmpCert, 0, 12);
						string tmpCertStr = Encoding.Default.GetString(tmpCert);
						int itmpCertLen = Convert.ToInt32(tmpCertStr);
						//解密出数据
						byte[] certBuf = newField(bis, itmpCertLen);
						bis.Read(certBuf, 0, itmpCertLen);
						msg.SetCert(certBuf);
						break;

					// Unknown tags are skipped by reading a record in the standard layout and
					// discarding its payload, which leaves the position on the next tag. A bad
					// length here still throws from Convert.ToInt32 or newField.
					default:
						bis.ReadByte();
						byte[] temp = new byte[12];
						bis.Read(temp, 0, 12);
						string tmpArgString = Encoding.Default.GetString(temp);
						int tmpArgLen = Convert.ToInt32(tmpArgString);
						// The skipped payload still goes through newField, so an unknown tag
						// cannot declare more bytes than remain.
						byte[] tmpArg = newField(bis, tmpArgLen);
						bis.Read(tmpArg, 0, tmpArgLen);
						break;
				} // End of switch
			} // End of while loop

			// Fields that have no record in the data keep whatever the NSMessageOpt constructor
			// set.
			return msg;
		} // End of method
	}// End of class
} // End of namespace
