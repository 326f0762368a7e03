/*
 * Exception type whose constructors forward a message, and optionally an inner exception e, to
 * System.Exception.
 */
namespace MimeVex.Mail.Imap
{

using System;
public class OutputStreamException : System.Exception
		{
			// c'tor
			public OutputStreamException(String s) : base (s)
			{
			}


			public OutputStreamException(String s, Exception e) : base (s, e)
			{
			}

		}
}
