/*
 * Defines the SMTP client's exception types, most of them carrying an error code; constructors
 * given no code default to ErrorConnecting for connection failures and GetResponse for import
 * failures.
 */
using System;
using MimeVex.Mail.Message.Build;

namespace MimeVex.Mail.Smtp
{
	/// <summary>
	/// Raised by SMTP.Connect, for example with NoMailServerSpecified for an empty server list or
	/// ErrorConnecting when no connection results.
	/// </summary>
	public class SMTPConnectionException : Exception
	{
		private ConnectionErrors error_;

		public SMTPConnectionException(string description)
			:base(description)
		{
			this.error_ = ConnectionErrors.ErrorConnecting;
		}

		public SMTPConnectionException(string description, ConnectionErrors code)
			:base(description)
		{
			this.error_ = code;
		}

		public SMTPConnectionException(string description, Exception inner)
			:base(description, inner)
		{
			this.error_ = ConnectionErrors.ErrorConnecting;
		}

		public SMTPConnectionException(string description, Exception inner, ConnectionErrors code)
			:base(description, inner)
		{
			this.error_ = code;
		}

		public ConnectionErrors ErrorCode
		{
			get
			{
				return this.error_;
			}
		}

	}

	public class SMTPImportException : Exception
	{
		private ImportErrors error_;

		public SMTPImportException(string description)
			:base(description)
		{
			this.error_ = ImportErrors.GetResponse;
		}

		public SMTPImportException(string description, ImportErrors code)
			:base(description)
		{
			this.error_ = code;
		}

		public SMTPImportException(string description, Exception inner)
			:base(description, inner)
		{
			this.error_ = ImportErrors.GetResponse;
		}

		public SMTPImportException(string description, Exception inner, ImportErrors code)
			:base(description, inner)
		{
			this.error_ = code;
		}

		public ImportErrors ErrorCode
		{
			get
			{
				return this.error_;
			}
		}
	}

	/// <summary>
	/// Raised by Transporter for unexpected server replies or socket errors, with the reply text as
	/// its message; SMTP.Connect catches it and tries the next server unless this was the last one.
	/// </summary>
	internal class SMTPInnerException : Exception
	{
		public SMTPInnerException(string str)
			:base(str)
		{
		}

		public SMTPInnerException(string str, Exception e)
			:base(str, e)
		{
		}
	}
}
