/*
 * Sends mail through a list of servers. Connect walks SMTPServers in insertion order, giving the
 * Transporter each server's timeout, then connecting and authorizing when that server has an auth
 * mode. Send and RelayMessage connect on demand when the transporter isn't connected, and
 * afterwards quit only if they opened the connection themselves. Send turns an EmailMessage into a
 * MIME message, uses the domain of the first From address in the greeting, and hands the message
 * to the Transporter; SubmitToExpress writes the message to a file instead. SMTPServer and
 * SMTPServerCollection hold per-server settings, with defaults of port 25 and 30000 ms.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using MimeVex.Mail;
using MimeVex.Mail.Message.Build;

namespace MimeVex.Mail.Smtp
{
	/// <summary>
	/// Wraps a list of servers and one Transporter; Connect greets and authorizes the first listed
	/// server that answers and stops there. A server that fails is passed over for the next one; a
	/// failure on the last one raises an error.
	/// </summary>
	public class SMTP : IDisposable
	{
		private SMTPServerCollection servers_;
		private Transporter transporter_;
		private string domain_;


		public SMTP()
		{
			Reset();
		}

		public SMTP(string server)
		{
			Reset();
			servers_.Add(server);
		}

		/// <summary>
		/// Closes any existing transporter, which sends QUIT if connected, and starts a new one
		/// with an empty server list, so servers added earlier are dropped.
		/// </summary>
		public void Reset()
		{
			if(transporter_ != null)
				transporter_.close();
			transporter_ = new Transporter();
			servers_ = new SMTPServerCollection();
		}


		/// <summary>
		/// Shuts down the transport's socket in both directions without sending QUIT.
		/// </summary>
		public void Cancel()
		{
			transporter_.Shutdown();
		}

		/// <summary>
		/// Uses the local host name as the EHLO domain.
		/// </summary>
		public void Connect()
		{
			domain_ = null;
			Connect(Dns.GetHostName());
		}

		/// <summary>
		/// protocol must implement ISMTPTransport or the cast throws InvalidCastException; it
		/// replaces the Transporter's default transport before connecting.
		/// </summary>
		public void Connect(object protocol)
		{
			transporter_.Proto = (ISMTPTransport)protocol;
			transporter_.Proto.ActiveProtocol(2);
			domain_ = null;
			Connect(Dns.GetHostName());
		}

		public void Connect(object protocol, string Domain)
		{
			transporter_.Proto = (ISMTPTransport)protocol;
			transporter_.Proto.ActiveProtocol(2);
			domain_ = Domain;
			Connect(Domain);
		}

		public void Connect(string domain)
		{
			domain_ = domain;

			if(servers_.Count <= 0)
				throw new SMTPConnectionException("No servers to connect to.", ConnectionErrors.NoMailServerSpecified);
			
			System.Collections.IEnumerator enumerator = servers_.GetEnumerator();

			while(enumerator.MoveNext())
			{
				SMTPServer s = (SMTPServer)enumerator.Current;

				try
				{
					transporter_.Proto.SetTimeoutValue(s.Timeout);

					// Timeout, in milliseconds, is applied before connecting so the greeting and EHLO
					// reads use this server's value.
					transporter_.Connect(s.Name, s.Port, domain, 0);

					// An exception thrown here is caught below, so a connect that leaves no
					// connection moves on to the next server.
					if(transporter_.Connected == false)
						throw new SMTPConnectionException("Error connecting to server", ConnectionErrors.ErrorConnecting);
							
					//See if we need authentication
					if(s.AuthMode != SMTPAuthMode.None)
						transporter_.Authorize(s.AuthMode, s.Account, s.Password);
					// Returning leaves the transporter connected, so later Send or RelayMessage
					// calls reuse the connection.
					return;
				}
				catch(Exception)
				{
					// The last server's error is raised; before another server, quit leaves a fresh
					// transport.
					if(s == servers_[servers_.Count - 1])
						throw;
					transporter_.quit();
				}
			}
		}

		public void Disconnect()
		{
			transporter_.quit();
		}

		//relay an existing message. If you already have a message in 
		//std. Internet Message Format, it would be a waste of time to parse
		//it into a EmailMessage class. Just send it raw.
		public void RelayMessage(string filename, string from, string recipients)
		{
			// mycon records whether this call opened the connection, so the finally block quits
			// only then; a connection made earlier by Connect stays open.
			bool mycon = false;

			if(transporter_.Connected == false)
			{
				mycon = true;
				Connect();
			}

			try
			{
				// recipients is split on commas, each part becoming a RCPT TO, and the file's
				// bytes are sent as the DATA.
				transporter_.relay(filename, from, recipients);
			}
			finally
			{
				if(mycon)
					transporter_.quit();
			}
		}

		public void Send(EmailMessage msg)
		{
			to_file(null, msg, new Options());
		}

		/// <summary>
		/// Pipelining takes effect only if the server also offered PIPELINING in its EHLO reply.
		/// </summary>
		public void Send(EmailMessage msg, string DSNID, DSNNotifyFlags DSNNotify, DSNReturnFlags DSNReturn, bool Pipelining)
		{
			Options o = new Options();
			o.DSNID = DSNID;
			o.NotifyFlags = DSNNotify;
			o.ReturnFlags = DSNReturn;
			o.Pipelining = Pipelining;

			to_file(null, msg, o);
		}

		public SMTPServerCollection SMTPServers
		{
			get { return servers_; }
		}


		/// <summary>
		/// Builds the MIME form with ToMimeMessage(1) and then sends it or saves it; the result is
		/// 0 whenever no exception is thrown.
		/// </summary>
		private int to_file(string path, EmailMessage msg, Options opt)
		{
			to_file(path, msg.ToMimeMessage(1), opt);
			return 0;
		}

		private int to_file(string path, MimeMessage message, Options opt)
		{
			// A non-null path writes the message to that file instead of sending; any failure is
			// rethrown as FileIOException with the original message and the original's inner
			// exception.
			if(path != null)
			{
				try
				{
					message.Serialize(path);
					return 0;
				}
				catch(Exception e)
				{
					throw new FileIOException(e.Message, e.InnerException);
				}
			}

			// Find the from address
			message.From.Reset();
			message.From.MoveNext();
			Addressee addr = ((Addressee)message.From.Current);
			string domain = "";
			try
			{
				string[] minidomain = addr.EmailAddress.Split('@');
				domain = minidomain[1].Trim();
			}
			catch(Exception)
			{
				domain = addr.EmailAddress;
			}
			message.From.Reset();

			bool mycon = false;

			if(transporter_.Connected == false)
			{
				mycon = true;
				// Connects with the sender's domain rather than the host name that Connect() uses.
				Connect(domain);
			}

			try
			{
				transporter_.sendMessage(message, 0, opt);
			}
			finally
			{
				if(mycon)
					transporter_.quit();
			}
			return 0;
		}

		/// <summary>
		/// Appends CR LF when missing and returns the server's reply line.
		/// </summary>
		public string SendSMTPCommand(string Command)
		{
			//Make sure the command is correctly delimited. 
			if(!Command.EndsWith("\r\n"))
				Command += "\r\n";

			return transporter_.sendCommand(Command);
		}


		//need to write to file first
		public void SubmitToExpress(EmailMessage message, string SMTPExpressPath)
		{
			//Generate a unique ID
			Guid guid = Guid.NewGuid();
			// The file name is the GUID's 32 hex digits under SMTPExpressPath\pickup, with an .eml
			// extension.
			to_file(Path.Combine(SMTPExpressPath, "pickup") + @"\" + guid.ToString().Replace("-", "") + ".eml", message, null);
		
		}

		/// <summary>
		/// Closes the transporter, which quits if connected, then drops it and the server list.
		/// </summary>
		public void Dispose()
		{
			if(transporter_ != null)
				transporter_.close();
			transporter_ = null;
			servers_ = null;
		}


		/// <summary>
		/// Send opens the connection here itself, so it quits once the message is sent.
		/// </summary>
		public static void QuickSend(string SMTPServerName, string RecipientEmail, string FromEmail, string Subject, string BodyText, BodyPartFormat BodyFormat)
		{
			SMTP objSMTP = new SMTP(SMTPServerName);

			EmailMessage Message = new EmailMessage(RecipientEmail, FromEmail, Subject, BodyText, BodyFormat);

			objSMTP.Send(Message);
		}

		public bool ValidateEmailAddress(string EmailAddress)
		{
			return ValidateEmailAddress(EmailAddress, @"^[\w-\.]{1,}\@([\da-zA-Z-]{1,}\.){1,}[\da-zA-Z-]{2,}$", AddressValidationOptions.IgnoreCase);
		}

		/// <summary>
		/// AddressValidationOptions.IgnoreCase maps to RegexOptions.IgnoreCase; any other value
		/// matches case-sensitively, and the pattern is compiled again on each call.
		/// </summary>
		public bool ValidateEmailAddress(string name, string re, AddressValidationOptions options)
		{
			Regex r = new Regex(re, options == AddressValidationOptions.IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
			

			return r.IsMatch(name);

		}
	}

	

	/// <summary>
	/// Defaults are port 25, a timeout of 30000 ms and no authentication; each constructor sets
	/// these first and then overrides them with the arguments given.
	/// </summary>
	public class SMTPServer
	{
		private string name_;
		private int port_;
		private int timeout_;
		private SMTPAuthMode authMode_;
		private string account_;
		private string password_;

		public SMTPServer()
		{
			port_ = 25;
			timeout_ = 30000;
			authMode_ = SMTPAuthMode.None;
		}

		public SMTPServer(string Name)
		{
			port_ = 25;
			timeout_ = 30000;
			authMode_ = SMTPAuthMode.None;
			name_ = Name;
		}

		public SMTPServer(string Name, int Port)
		{
			port_ = 25;
			timeout_ = 30000;
			authMode_ = SMTPAuthMode.None;
			name_ = Name;
			port_ = Port;
		}

		public SMTPServer(string Name, int Port, int Timeout)
		{
			port_ = 25;
			timeout_ = 30000;
			authMode_ = SMTPAuthMode.None;
			name_ = Name;
			port_ = Port;
			timeout_ = Timeout;
		}

		public SMTPServer(string Name, int Port, int Timeout, SMTPAuthMode AuthMode, string Account, string Password)
		{
			port_ = 25;
			timeout_ = 30000;
			name_ = Name;
			port_ = Port;
			timeout_ = Timeout;
			authMode_ = AuthMode;
			account_ = Account;
			password_ = Password;
		}

		public string Account
		{
			get
			{
				return account_;
			}
			set
			{
				account_ = value;
			}
		}

		public SMTPAuthMode AuthMode
		{
			get
			{
				return authMode_;
			}
			set
			{
				authMode_ = value;
			}
		}

		public string Name
		{
			get
			{
				return name_;
			}
			set
			{
				name_ = value;
			}
		}

		public string Password
		{
			get
			{
				return password_;
			}
			set
			{
				password_ = value;
			}
		}

		public int Port
		{
			get
			{
				return port_;
			}
			set
			{
				port_ = value;
			}
		}

		/// <summary>
		/// Milliseconds, passed to the transport's SetTimeoutValue before each connect attempt.
		/// </summary>
		public int Timeout
		{
			get
			{
				return timeout_;
			}
			set
			{
				timeout_ = value;
			}
		}
	}

	/// <summary>
	/// Connect tries the servers in the order they were added; Add with only a name uses port 25
	/// and 30000 ms.
	/// </summary>
	public class SMTPServerCollection : MimeVex.Mail.Common.Collection
	{

		public void Add(SMTPServer SMTPServerObj)
		{
			pArray.Add(SMTPServerObj);
		}

		public void Add(string Name)
		{
			pArray.Add(new SMTPServer(Name, 25, 30000));
		}

		public void Add(string Name, int Port)
		{
			pArray.Add(new SMTPServer(Name, Port, 30000));
		}

		public void Add(string Name, int Port, int Timeout)
		{
			pArray.Add(new SMTPServer(Name, Port, Timeout));
		}

		public void Add(string Name, int Port, int Timeout, SMTPAuthMode AuthMode, string Account, string Password)
		{
			pArray.Add(new SMTPServer(Name, Port, Timeout, AuthMode, Account, Password));
		}

		public SMTPServer this[int i]
		{
			get
			{
				return ((SMTPServer)(this.pArray[i]));
			}
		}

	}
}
