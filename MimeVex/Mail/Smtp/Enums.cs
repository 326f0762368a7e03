using System;

namespace MimeVex.Mail.Smtp
{
	public enum SMTPAuthMode
	{
		None,
		AuthLogin,
		CramMD5
	}

	public enum ConnectionErrors
	{
		ErrorConnecting,
		NoMailServerSpecified
	}

	public enum ImportErrors
	{
		GetResponse
	}

	/// <summary>
	/// What a delivery status notification returns of the message (RET).
	/// </summary>
	public enum DSNReturnFlags
	{
		Default,
		Header,
		Message
	}

	/// <summary>
	/// When delivery status notifications are wanted (NOTIFY).
	/// </summary>
	[Flags]
	public enum DSNNotifyFlags
	{
		Default = 0,
		Never = 1,
		Success = 2,
		Failure = 4,
		Delay = 8
	}

	public enum AddressValidationOptions
	{
		None,
		IgnoreCase
	}
}
