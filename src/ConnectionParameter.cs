/*
 * Holds the host, port and maximum connection count for one server connection. Instances come from
 * the GetInstance factories or the internal copy constructor, and the setters change the fields in
 * place. getMaxConnections substitutes 50 for a zero or negative count.
 */
using System;

namespace Brivetor.NetSign.Agent
{
	/// <summary>
	/// NetSignService服务端连接参数类
	/// </summary>
	public class ConnectionParameter
	{
		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="cp">被复制的连接参数</param>
		internal ConnectionParameter(ConnectionParameter cp)
		{
			// Copies all three fields, so later setter calls on cp do not change the copy.
			this.ip = cp.ip;
			this.port = cp.port;
			this.maxConnections = cp.maxConnections;
		}

		internal ConnectionParameter()
		{
		}

		/// <summary>
		/// Defaults to 50, which is the value the two-argument GetInstance leaves in place.
		/// </summary>
		internal int maxConnections = 50;

		/// <summary>
		/// 重载ToString()方法
		/// </summary>
		/// <returns>对象转换字符串的结果</returns>
		public override string ToString()
		{
			return "IP:"+this.ip+" Port:"+this.port+" MaxConnections:"+this.maxConnections;
		}

		internal string ip;
		internal int port;
		/// <summary>
		/// 设置IP
		/// </summary>
		/// <param name="netsign_ip">服务端IP</param>
		public void SetIP(String netsign_ip) {
			this.ip = netsign_ip;
		}

		/// <summary>
		/// 设置Port
		/// </summary>
		/// <param name="netsign_port">服务端Port</param>
		public void SetPort(int netsign_port) {
			this.port = netsign_port;
		}

		/// <summary>
		/// 设置最大连接数
		/// </summary>
		/// <param name="maxConnections">最大连接数</param>
		public void SetMaxConnections(int maxConnections)
		{
			this.maxConnections = maxConnections;
		}
		public int getMaxConnections()
		{
			// A zero or negative count, whether set through SetMaxConnections or GetInstance,
			// reads back as 50: after SetMaxConnections(-5), getMaxConnections() returns 50.
			if ( maxConnections <= 0 ) 
			{
				return 50;
			}
			return maxConnections;
		}
		
		/// <summary>
		/// 根据指定IP和Port创建ConnectionParameter实例
		/// </summary>
		/// <param name="ip">服务端IP</param>
		/// <param name="port">服务端Port</param>
		/// <returns>ConnectionParameter实例</returns>

		public static ConnectionParameter GetInstance(String ip,int port)
		{
			ConnectionParameter parameter = new ConnectionParameter();
			parameter.ip = ip;
			parameter.port = port;
			return parameter;
		}

		public static ConnectionParameter GetInstance(String ip,int port, int maxConnections)
		{
			ConnectionParameter parameter = new ConnectionParameter();
			parameter.ip = ip;
			parameter.port = port;
			parameter.maxConnections = maxConnections;
			return parameter;
		}


	}
}
