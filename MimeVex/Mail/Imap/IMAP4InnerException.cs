namespace MimeVex.Mail.Imap
{
	using System;

	/// <summary> Exception class that is thrown when a communications error occurs.
	/// Examples of communication errors: opening connections, reading/writing 
	/// from/to sockets.
	/// </summary>
	public class IMAP4InnerException: Exception
	{
		// c'tor
		/// <summary> Constructor 
		/// 
		/// </summary>
		/// <param name="string">exception message
		/// </param>
		public IMAP4InnerException(System.String s) : base (s)
		{
			// IMAPSocket raises this type for every DNS, connect, send and receive failure.
			return ;
		}

		/// <summary> Constructor 
		/// 
		/// </summary>
		/// <param name="String">exception message
		/// </param>
		/// <param name="Exception">nested exception
		/// </param>
		public IMAP4InnerException(System.String s, Exception e) : base (s, e)
		{
			// The nested exception is kept so the low-level socket error is not lost.
			return ;
		}

	}
}
