using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Security.Tests.Mail
{
    /// <summary>
    /// A loopback peer for the error paths no real server takes: it sends its first line on
    /// connect, then one line in answer to each line it reads. A line holding '\n' goes out a
    /// piece at a time, each after a pause, so that one reply arrives in several segments.
    /// </summary>
    internal sealed class ScriptedServer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public ScriptedServer(params string[] lines)
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        var reader = new StreamReader(stream);
                        var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
                        Send(writer, lines[0]);
                        for (int i = 1; i < lines.Length && reader.ReadLine() != null; i++) Send(writer, lines[i]);
                        reader.ReadLine();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        private static void Send(StreamWriter writer, string line)
        {
            foreach (string part in line.Split('\n'))
            {
                if (part != line) Thread.Sleep(100);
                writer.WriteLine(part);
            }
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
