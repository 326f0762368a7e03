namespace MimeVex.Mail.Imap
{

	using System;
/// <summary>
/// Raised for connection-level failures; this class adds no state beyond the base Exception.
/// </summary>
public class IMAP4ConnectionException : Exception
	{
		// c'tor
		/// <summary> Constructor 
		/// 
		/// </summary>
		/// <param name="string">exception message
		/// </param>
		public IMAP4ConnectionException(System.String s) : base (s)
		{
			// The explicit return does nothing; construction is finished by the base call.
			return ;
		}

		/// <summary> Constructor 
		/// 
		/// </summary>
		/// <param name="String">exception message
		/// </param>
		/// <param name="Exception">nested exception
		/// </param>
		public IMAP4ConnectionException(System.String s, Exception e) : base (s, e)
		{
			return ;
		}

	}
}
