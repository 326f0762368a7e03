using MimeVex.Mail.Common;

namespace MimeVex.Mail.Imap
{
	/// <summary> 
	/// A class for storing mailbox information returned from LIST method call.
	/// Extends Collection, contains a collection of Mailbox objects.
	/// </summary>
	/// <seealso cref="IMAP4.list">
	/// </seealso>
	public class MailboxCollection:Collection
	{
		public void  Add(Mailbox MailboxObj)
		{
			// Null and duplicate entries are accepted; order follows the insertion order.
			pArray.Add(MailboxObj);
		}
		public Mailbox this[int i]
		{
			get
			{
				// Throws if i is outside 0..Count-1.
				return (Mailbox) (pArray[i]);
			}
		}
	}
}
