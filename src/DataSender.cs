/*
 * 创建日期 2008-4-29
 *
 * 文件名： DataSender.cs
 * 
 * 消息发送
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Brivetor.NetSign.Agent
{
	/// <summary>
	/// Summary description for DataSender.
	/// </summary>
	internal class DataSender
	{
		internal DataSender() {}

		/// <summary>
		/// Returns a new sender on each call; the class holds no fields.
		/// </summary>
		internal static DataSender GetInstance() {
			return new DataSender();
		}

		// 发送并接收
		internal NSMessageOpt SendAndReceiveUnpooled(NSMessage req)
		{
			string remoteHost = "192.168.0.69";
			int port = 40013;
			//连接服务器
			Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			//解析IP地址
			IPAddress ip = IPAddress.Parse(remoteHost);
			//使用指定的 IP 地址和端口号初始化 EndPoint 类的新实例。
			IPEndPoint remoteEP = new IPEndPoint(ip, port);
			// Turning off Nagle's algorithm sends the small framed request without waiting to
			// combine it with later writes.
			s.NoDelay = true;
			//关闭时不等待未发送数据，立即释放连接。
			LingerOption lingerOption = new LingerOption(true, 0);
			//设置套接字的延迟关闭选项。
			s.LingerState = lingerOption;
			try {
				s.Connect(remoteEP);

				//将数据打成字节数组
				byte[] data = ByteRotator.generateData(req);
				// The frame is a type byte 2, the body length as 12 ASCII digits, and the body. A
				// 300-byte body goes out as 2, "000000000300", then the 300 bytes, which is 313
				// bytes in all.
				int dataLen = data.Length;
				byte[] len = Int2bytes(dataLen);
				MemoryStream bos = new MemoryStream();
				bos.WriteByte(2);
				bos.Write(len, 0, 12);
				bos.Write(data, 0, dataLen);
				s.Send(bos.ToArray());

				//接收
				BinaryReader reader = new BinaryReader(new NetworkStream(s));
				byte[] replyType = new byte[1];
				// The reply type byte is consumed and not inspected before the 12-digit reply
				// length is read.
				s.Receive(replyType);
				byte[] receiveLenBytes = ReadBody(reader, 12);
				int receiveLen = Bytes2int(receiveLenBytes);
				byte[] receiveBytes = ReadBody(reader, receiveLen);
				// Unlike SendAndReceive, this method returns a negative server result instead of
				// throwing.
				return ByteRotator.genMsg(receiveBytes);
			}
			finally {
				s.Close();
			}
		}

		// 重发
		internal static NSMessageOpt SendAndReceiveAgain(String strIP, int iPort, NSMessage req) {
			Socket sSocket = null;
			NSMessageOpt recv = null;
			try {
				// Uses getNewConnection rather than the pooled getConnection. Any failure
				// force-closes the socket and is rethrown as NetSignAgentException, so this path
				// does not retry again.
				sSocket = ConnectionPool.getNewConnection(strIP, iPort);

				NetworkStream soc = new NetworkStream(sSocket);
				BinaryReader socin = new BinaryReader(soc);
				BinaryWriter socout = new BinaryWriter(soc);

				//组织要发送的数据
				byte[] tmp = ByteRotator.generateData(req);
				int tmpLen = tmp.Length;
				byte socType = 2;

				//发送
				if (soc.CanWrite) {
					socout.Write(socType);
					socout.Write(Int2bytes(tmpLen));
					socout.Write(tmp);
				}

				//接收
				byte[] lens = new byte[12];
				int len = 0;
				if (soc.CanRead) {
					socin.ReadByte();
					lens = socin.ReadBytes(12);
					len = Bytes2int(lens);
					
				}

				//返回需要接收的数据
				byte[] data = new byte[0];
				if (soc.CanRead) {
					data = ReadBody(socin, len);
				}

				//进行解包
				recv = ByteRotator.genMsg(data);

			} 
			catch (Exception e) {
				if (sSocket != null) {
					ConnectionPool.forceClose(sSocket);
				}
				// Setting the reference to null keeps the finally block from also handing the
				// force-closed socket to ConnectionPool.close.
				sSocket = null;
				throw new NetSignAgentException("Error while send and receive:" + e.ToString());
			} 
			finally {
				if (sSocket != null) {
					ConnectionPool.close(sSocket);
				}
			}

			// A negative result code from the server becomes a ServerProcessException carrying the
			// code and the error text.
			if (recv.GetResult() < 0)
			{
				String msg = "Errid :" + recv.GetResult() + " Errmsgis :"
					+ recv.GetErrMsg();
				throw new ServerProcessException(recv.GetResult(),msg);
			}
			return recv;
		}

		// 发送并接收
		internal static NSMessageOpt SendAndReceive(String strIP, int iPort, NSMessage req) {

			Socket sSocket = null;
			NSMessageOpt recv = null;
			try {
				// Polls the pool until it hands out a socket, sleeping 2 ms between attempts, with
				// no limit on the total wait.
				while ( sSocket == null )
				{
					sSocket = ConnectionPool.getConnection(strIP, iPort);
					if (sSocket==null) {
						System.Threading.Thread.Sleep(2);
					}
				}

				NetworkStream soc = new NetworkStream(sSocket);
				BinaryReader socin = new BinaryReader(soc);
				BinaryWriter socout = new BinaryWriter(soc);

				//组织要发送的数据
				byte[] tmp = ByteRotator.generateData(req);
				int tmpLen = tmp.Length;
				byte socType = 2;

				//发送
				if (soc.CanWrite) {
					socout.Write(socType);
					socout.Write(Int2bytes(tmpLen));
					socout.Write(tmp);
				}

				//接收
				byte[] lens = new byte[12];
				int len = 0;
				if (soc.CanRead) {
					socin.ReadByte();
					lens = socin.ReadBytes(12);
					len = Bytes2int(lens);
				}

				//返回需要接收的数据
				byte[] data = new byte[0];
				if (soc.CanRead) {
					data = ReadBody(socin, len);
				}

				//进行解包
				recv = ByteRotator.genMsg(data);
	
			} 
			catch (Exception )
			{
				// A socket that was never obtained was never counted, so there is nothing to free.
				if (sSocket != null) {
					ConnectionPool.forceClose(sSocket);
				}
				sSocket = null;
				// Any failure in the exchange, including a parse error from genMsg, is retried
				// once through SendAndReceiveAgain on a fresh connection. The result or exception
				// of that retry is what reaches the caller.
				return SendAndReceiveAgain(strIP, iPort, req);
			} 
			finally {
				if (sSocket != null) {
					ConnectionPool.close(sSocket);
				}
			}

			if (recv.GetResult() < 0)
			{
				String msg = "Errid :" + recv.GetResult() + " Errmsgis :"
					+ recv.GetErrMsg();
				throw new ServerProcessException(recv.GetResult(),msg);
			}
			return recv;

		}

		// Int型转换为Byte
		private static byte[] Int2bytes(int n)
		{
			// Uses the same 12-digit zero-padded form as ByteRotator.int2bytes, so 313 becomes
			// "000000000313".
			return System.Text.Encoding.Default.GetBytes(n.ToString("000000000000"));
		} //End of method

		// 按声明长度分块读取数据
		private static byte[] ReadBody(BinaryReader reader, int len)
		{
			// A negative length is rejected before any buffer is sized from it.
			if (len < 0) {
				throw new IOException("Invalid length: " + len);
			}
			MemoryStream buf = new MemoryStream();
			// Reads in chunks of at most 8192 bytes until the declared length has arrived, so a
			// len of 20000 needs at least three reads. A len of 0 gives a zero-sized chunk, skips
			// the loop and returns an empty array.
			byte[] chunk = new byte[Math.Min(len, 8192)];
			int remaining = len;
			while (remaining > 0) {
				int n = reader.Read(chunk, 0, Math.Min(remaining, chunk.Length));
				// A zero read means the peer closed the stream before the declared length arrived.
				if (n <= 0) {
					throw new EndOfStreamException("Stream closed after " + (len - remaining) + " of " + len + " bytes");
				}
				buf.Write(chunk, 0, n);
				remaining -= n;
			}
			return buf.ToArray();
		}

		// Byte型转换为Int
		private static int Bytes2int(byte[] bs)
		{
			// Parses the 12 digits of a frame length; non-digit bytes raise FormatException.
			string str = System.Text.Encoding.Default.GetString(bs);
			return Convert.ToInt32(str);
		}
	}

}
