/*
 * Exception type with no members of its own beyond two pass-through constructors.
 */
namespace MimeVex.Mail.Imap
{

using System;
public class OperationInProgressException : System.Exception
		{
			// c'tor
			public OperationInProgressException(System.String s) : base (s)
			{
			}


			/// <summary>
			/// Keeps e as InnerException for whoever catches this.
			/// </summary>
			public OperationInProgressException(System.String s, Exception e) : base (s, e)
			{
			}
		}
}
