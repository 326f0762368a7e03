namespace MimeVex.Mail.Imap
{
	/// <summary> 
	/// Exception class that is thrown if a parse error occurs 
	/// when the method IMAPParse() parses a LIST 
	/// </summary>
	using System;
/// <summary>
/// Holds only the text describing where parsing failed.
/// </summary>
public class ParseException : System.Exception
		{
			/// <summary> Constructor 
			/// 
			/// </summary>
			/// <param name="string">exception message
			/// </param>
			public ParseException(System.String s) : base (s)
			{
			}

			/// <summary> Constructor 
			/// 
			/// </summary>
			/// <param name="String">exception message
			/// </param>
			/// <param name="Exception">nested exception
			/// </param>
			public ParseException(System.String s, Exception e) : base (s, e)
			{
			}
		}
}
