namespace MimeVex.Mail.Imap
{
	/// <summary>
	/// The socket calls an IMAP transport answers itself.
	/// </summary>
	internal interface IIMAPSSL
	{
		void Close();
		int Receive(byte[] buffer, int size, System.Net.Sockets.SocketFlags flags);
		void Shutdown(System.Net.Sockets.SocketShutdown how);
	}

	/// <summary>
	/// Receives the protocol traffic of a transport.
	/// </summary>
	public delegate long WriteToLog(string str);

	/// <summary>
	/// A name and its value.
	/// </summary>
	public class ValuePair
	{
		public System.String Name;
		public System.String Value;
	}
}
