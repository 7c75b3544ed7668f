using System;
using System.Net.Sockets;
using System.Collections;
using System.Threading;

namespace Brivetor.NetSign.Agent
{
    /// <summary>
    /// Process-wide pool of TCP sockets shared by every caller; all state is static, so there is
    /// one pool per application domain.
    /// </summary>
    public class ConnectionPool
    {
        /// <summary>
        /// Created lazily on the first getConnection and reset to null by clear.
        /// </summary>
        internal static Queue socketPool = null;
        /// <summary>
        /// Number of sockets currently opened by this pool, whether pooled or handed out; it rises
        /// only on a successful connect and falls only in forceClose.
        /// </summary>
        private static int count = 0;
        private static int maxConnections = 50;
        private static Object sync = new Object();

        /// <summary>
        /// Closes the queued sockets and resets the counter, so sockets already handed out are no
        /// longer counted; threads waiting for a connection are woken.
        /// </summary>
        public static void clear()
        {
            lock (sync)
            {
                if (socketPool != null)
                {
                    foreach (Socket conn in socketPool.ToArray())
                    {
                        conn.Close();
                    }
                    socketPool.Clear();
                    socketPool = null;
                }
                count = 0;
                Monitor.PulseAll(sync);
            }
        }

        internal static void SetMaxConnections(int maxConnections)
        {
            ConnectionPool.maxConnections = maxConnections;
        }

        /// <summary>
        /// Opens a new socket; the caller is expected to hold the sync lock, since count is changed
        /// without its own locking.
        /// </summary>
        internal static Socket getNewConnection(String strIP, int iPort)
        {
            Socket conn = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            conn.NoDelay = true;
            // Linger enabled with a zero timeout makes Close reset the connection at once instead
            // of waiting for unsent data.
            LingerOption linger = new LingerOption(true, 0);
            conn.LingerState = linger;
            // Send and receive each time out after 600000 ms, that is 10 minutes.
            conn.SendTimeout = 600000;
            conn.ReceiveTimeout = 600000;
            try
            {
                conn.Connect(strIP, iPort);
                count++;
            }
            catch (Exception e)
            {
                conn.Close();
                // The original exception type is lost; only its message is kept in the text.
                throw new NetSignAgentException("Cann't connect to Server " + e.Message + " ip:" + strIP + " port:" + iPort);
            }
            return conn;
        }

        /// <summary>
        /// Returns a pooled socket if one is queued, otherwise opens a new one while under the
        /// limit.
        /// </summary>
        internal static Socket getConnection(String strIP, int iPort)
        {
            lock (sync)
            {
                if (socketPool == null)
                {
                    socketPool = Queue.Synchronized(new Queue());
                    count = 0;
                }
                Socket conn = null;
                // At the limit with nothing queued, the thread waits once and then returns null
                // instead of retrying, so callers must handle a null socket.
                if (count >= maxConnections && socketPool.Count == 0)
                {
                    Monitor.Wait(sync);
                }
                else if (socketPool.Count > 0)
                {
                    try
                    {
                        // A failed dequeue leaves conn null and is swallowed.
                        conn = (Socket)socketPool.Dequeue();
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    conn = getNewConnection(strIP, iPort);
                }
                return conn;
            }
        }

        /// <summary>
        /// Returns a socket to the pool and wakes waiting threads; it is closed instead once more
        /// sockets exist than the limit, for example after SetMaxConnections lowers it, or when
        /// clear has dropped the pool since the socket was handed out.
        /// </summary>
        internal static void close(Socket conn)
        {
            lock (sync)
            {
                if (socketPool == null)
                {
                    // clear no longer counts it, so count is left alone.
                    conn.Close();
                }
                else if (count <= maxConnections)
                {
                    socketPool.Enqueue(conn);
                    Monitor.PulseAll(sync);
                }
                else
                {
                    forceClose(conn);
                }
            }
        }

        /// <summary>
        /// Decrements the counter before closing, so the slot is freed even if Close throws. Takes
        /// the sync lock, so that waiting threads are woken whoever calls it.
        /// </summary>
        internal static void forceClose(Socket conn)
        {
            lock (sync)
            {
                try
                {
                    count--;
                    conn.Close();
                    Monitor.PulseAll(sync);
                }
                catch (Exception)
                {
                    //ignore
                }
            }
        }
    }
}
