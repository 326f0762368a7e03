/*
 * Exception type that hands its message and optional cause to System.Exception.
 */
namespace MimeVex.Mail.Imap
{

	public class IMAP4BadException : System.Exception
	{
		// c'tor
		public IMAP4BadException(System.String s) : base (s)
		{
		}

		public IMAP4BadException(System.String s, System.Exception e) : base (s, e)
		{
		}

	}
}
