namespace MimeVex.Mail.Imap
{

	/// <summary> 
	/// Exception class that is thrown when the IMAP server returns 
	/// a bad string 
	/// </summary>
	
using System;
/// <summary>
/// Adds no fields; the message text is the only detail callers get about the bad reply.
/// </summary>
public class IMAP4ProtocolException : Exception
		{
			/// <summary> Constructor 
			/// 
			/// </summary>
			/// <param name="string">exception message
			/// </param>
			public IMAP4ProtocolException(System.String s) : base (s)
			{
			}
			
			/// <summary> Constructor 
			/// 
			/// </summary>
			/// <param name="String">exception message
			/// </param>
			/// <param name="Exception">nested exception
			/// </param>
			public IMAP4ProtocolException(System.String s, Exception e) : base (s, e)
			{
			}
		}
}
