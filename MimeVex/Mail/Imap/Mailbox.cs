namespace MimeVex.Mail.Imap
{
	
	/// <summary> 
	/// A class to store mailbox information.
	/// <br>
	/// Mailbox objects get populated when either of the methods 
	/// <code>IMAP4.LIST</code>, <code>IMAP4.LSUB</code>, <code>IMAP4.STATUS</code>,
	/// <code>IMAP4.SELECT</code> are called.
	/// </br>
	/// </summary>
	/// <seealso cref="IMAP4.list">
	/// </seealso>
	/// <seealso cref="IMAP4.lsub">
	/// </seealso>
	/// <seealso cref="IMAP4.select">
	/// </seealso>
	/// <seealso cref="IMAP4.status">
	/// </seealso>
	public class Mailbox
	{
		//accessing the properties
		public System.String Delimeter
		{
			get
			{
				return delimeter;
			}
			
			set
			{
				delimeter = value;
			}
		}
		/// <summary>
		/// Holds the flags as one unparsed string.
		/// </summary>
		public System.String Flags 
		{
			get
			{
				return flags;
			}
			
			set
			{
				flags = value;
			}
		}
		public System.String Name 
		{
			get
			{
				return name;
			}
			
			set
			{
				name = value;
			}			
		}

		/// <summary>
		/// Internal so the parser can fill the fields directly without going through the setters.
		/// </summary>
		internal System.String delimeter;
		internal System.String flags;
		internal System.String name;
	}
}
