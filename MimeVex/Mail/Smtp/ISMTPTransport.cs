using System.Net.Sockets;
using System.Text;

namespace MimeVex.Mail.Smtp
{
	/// <summary>
	/// What the SMTP client sends and receives through: a socket (NotSSL), a file (NotSSLFiler) or a
	/// stream (NotSSLStreamer).
	/// </summary>
	public interface ISMTPTransport
	{
		int ActiveProtocol(int i);
		void Close();
		long connect(string server, int port);
		void Flush();
		int GetTimeoutValue();
		bool IsConnected();
		int Receive(byte[] buffer, int size, SocketFlags flags);
		int recv(ref string str, int size);
		long send(string str, bool log);
		long send(byte[] bytes, int size);
		long send(string str, bool log, Encoding encoding);
		void SetTimeoutValue(int t);
		void SetWriteToLog(object log);
		void Shutdown(SocketShutdown how);
		bool StartedTLS();
	}

	/// <summary>
	/// Receives the protocol traffic of a transport.
	/// </summary>
	public delegate long WriteToLog(string str);
}
