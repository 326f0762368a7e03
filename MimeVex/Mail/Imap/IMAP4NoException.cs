namespace MimeVex.Mail.Imap
{

	using System;
	/// <summary> Exception class that is thrown when a command returns NO status code</summary>
	public class IMAP4NoException: Exception
	{
		// c'tor
		public IMAP4NoException(System.String s) : base (s)
		{
			// The message should carry the server's NO reply text so callers can report it.
			return ;
		}

		/// <summary> Constructor 
		/// 
		/// </summary>
		/// <param name="String">exception message
		/// </param>
		/// <param name="Exception">nested exception
		/// </param>
		public IMAP4NoException(System.String s, Exception e) : base (s, e)
		{
			return ;
		}

	}
}
