/*
 * Appends debug lines to a fixed log file when the static isdebug flag is true, and otherwise does
 * nothing.
 */
using System;
using System.Text;
using System.IO;

namespace Brivetor.NetSign.Agent
{
    internal class Debugger
    {
        private static Boolean isdebug = false;
        private static String file = "c:\\NetSignAgent.log";
        private static FileStream stream = null;

        internal static void debug(String msg)
        {
            if (!isdebug)
            {
                return;
            }
            // The stream is opened once in append mode and kept open for later calls. Each line is
            // flushed at once so it reaches the file.
            if (stream == null)
            {
                if (!File.Exists(file))
                {
                    File.Create(file).Close();
                }
                stream = new FileStream(file, FileMode.Append);
            }
            msg = msg + "\r\n";
            byte[] b = Encoding.Default.GetBytes(msg);
            stream.Write(b, 0, b.Length);
            stream.Flush();
        }
    }

}
