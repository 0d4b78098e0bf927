/*
 * Lets tests read what the mail folder and the licensing log under the STANDINS folder hold, and
 * route web requests through a local listener that answers once. Tests in this assembly run one at
 * a time because Through swaps the process-wide WebRequest.DefaultWebProxy and the tests read
 * shared files.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// What the stand-ins started by stubs/run.sh left behind, and a one-reply listener of the
    /// tests' own for the answers that the licensing stand-in never gives.
    /// </summary>
    static class StandIns
    {
        /// <summary>
        /// This is read once, when the class is first used. If the variable is unset, Path.Combine
        /// throws ArgumentNullException.
        /// </summary>
        static string Folder = Environment.GetEnvironmentVariable("STANDINS");

        public static string Mail(string text)
        {
            // SingleOrDefault gives null when no mail matches and throws when several do, which is
            // why the tests search for GUID-unique text.
            return Directory.GetFiles(Path.Combine(Folder, "mail", "new")).Select(File.ReadAllText).SingleOrDefault(m => m.Contains(text));
        }

        public static string LastRequest()
        {
            // The last line of the log is the most recent request.
            return File.ReadAllLines(Path.Combine(Folder, "licensing.log")).Last();
        }

        /// <summary>Runs call with the web proxy on a listener that answers reply once; no reply: nothing listens.</summary>
        public static T Through<T>(string reply, Func<T> call)
        {
            // Port 0 lets the system choose a free port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // With a null reply, the listener is stopped at once, so the port refuses connections
            // and the call finds the server unreachable.
            if (reply == null)
                listener.Stop();
            else
                Task.Run(() => Answer(listener, reply));
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // Requests that use the default proxy reach the listener, which receives them as a
            // proxy would.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            try
            {
                return call();
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                listener.Stop();
            }
        }

        static void Answer(TcpListener listener, string reply)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream);
                int length = 0;
                // Header lines are read up to the blank line. "Content-Length:" is 15 characters
                // long, so " 42" remains and int.Parse reads 42.
                for (string line = reader.ReadLine(); line != ""; line = reader.ReadLine())
                {
                    if (line.StartsWith("Content-Length:"))
                        length = int.Parse(line.Substring(15));
                }
                // The body is read before answering, so that the client finishes sending.
                reader.Read(new char[length], 0, length);
                // With ASCII text, reply.Length equals the byte count; for example,
                // "true\ntrue\ntrue\n" gives 15. HTTP/1.0 means the connection ends after this
                // answer.
                byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + reply.Length + "\r\n\r\n" + reply);
                stream.Write(answer, 0, answer.Length);
            }
        }
    }
}
