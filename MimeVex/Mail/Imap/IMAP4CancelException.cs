using System;

namespace MimeVex.Mail.Imap
{

	/// <summary> Exception class that is thrown when a command is canceled</summary>
	public class IMAP4CancelException:Exception
	{
		// c'tor
		public IMAP4CancelException(String s):base(s)
		{
			// The empty return has no effect; the base constructor already stored the message.
			return ;
		}

		/// <summary> Constructor 
		/// 
		/// </summary>
		/// <param name="String">exception message
		/// </param>
		/// <param name="Exception">nested exception
		/// </param>
		public IMAP4CancelException(String s, Exception e):base(s, e)
		{
			// Keeps the nested exception as InnerException so callers can see the cause of the
			// cancel.
			return ;
		}
	}
}
