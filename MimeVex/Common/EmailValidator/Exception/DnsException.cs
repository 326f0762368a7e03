namespace MimeVex.Common.EmailValidator.Exception
{
	/// <summary>
	/// A DNS query could not be answered.
	/// </summary>
	internal class DnsException : System.Exception
	{
		public DnsException(string message) : base(message)
		{
		}
	}
}
