using System;
using System.IO;
using System.Text;
using System.Net.Sockets;
using System.Security.Cryptography;
using MimeVex.Mail;
using MimeVex.Mail.Smtp;
using MimeVex.Mail.Message.Build;

//need to use long instead of int because the email
//can be larger than 2 GB.
namespace MimeVex.Mail.Smtp
{
	/// <summary>
	/// Runs the SMTP conversation over an ISMTPTransport and writes the exchange to a log file when
	/// one is set.
	/// </summary>
	internal class Transporter
	{
		private Stream stream_;
		private StreamWriter writer_;
		private string log_filename_;
		/// <summary>
		/// esmtp_ is set when the server accepted EHLO, and pipelining_ when that reply also offered
		/// PIPELINING.
		/// </summary>
		private bool esmtp_;
		private bool pipelining_;
		private bool authorized_;
		private ISMTPTransport proto_;


		public Transporter()
		{
			this.authorized_ = false;
			this.log_filename_ = null;
			esmtp_ = false;
			pipelining_ = false;

			// Use standard socket methods
			proto_ = new NotSSL();
			proto_.SetWriteToLog(new WriteToLog(this.log));
		}

		public int Authorize(SMTPAuthMode mode, string account, string password)
		{
			// Only CramMD5 and AuthLogin trigger a login; any other mode leaves the session
			// unauthorized.
			if(mode == SMTPAuthMode.CramMD5)
				if(Cram(account, password) == 0)
					authorized_ = true;
			if(mode == SMTPAuthMode.AuthLogin)
				if(this.Auth(account, password) == 0)
					authorized_ = true;
			return 0;
		}

		public void close()
		{
			try
			{
				quit();
			}
			finally
			{
				try
				{
					if(writer_ != null)
						writer_.Close();
				}
				finally
				{
					try
					{
						stream_.Close();
					}
					catch(Exception)
					{
					}
				}
			}
		}

		// Connect to the server.
		public int Connect(string server, int port, string domain, int i)
		{
			string str;
			this.log("Connecting to server " + server + ". Port: " + port +  " " + DateTime.Now);
			proto_.connect(server, port);
			str = "";
					
			// After a TLS start the greeting has already been handled, so reading it again would
			// block.
			if(!proto_.StartedTLS())
			{
				// Get notification from the connection if we didn't do a TLS startup
				proto_.recv(ref str, 1500);
				if(!str.StartsWith("220"))
					throw new SMTPInnerException("Bad welcome response from server: " + str);
			}

			proto_.send("EHLO " + domain + "\r\n", true);

			proto_.recv(ref str, 1500);
							
			// A server that refuses EHLO is retried with HELO, and then DSN and pipelining stay
			// off.
			if(str.StartsWith("250"))
			{
				this.esmtp_ = true;
				if(str.IndexOf("PIPELINING") != -1)
					this.pipelining_ = true;
			}
			else
			{
				proto_.send("HELO " + domain + "\r\n", true);
				proto_.recv(ref str, 1500);
				if(!str.StartsWith("250"))
					throw new SMTPInnerException("Bad HELO response from server: " + str);
			}

			return 0;
		}

		private int Auth(string name, string password)
		{
			string result = sendCommand("Auth login\r\n");
			
			if(!result.StartsWith("334"))
				throw new SMTPInnerException(result);

			// AUTH LOGIN sends the name and password base64-encoded, each on its own line after a
			// 334 prompt.
			proto_.send(Utils.base64(name), true); // send name
										
			result = sendCommand("\r\n");

			proto_.send(Utils.base64(password), true); // send password
			result = sendCommand("\r\n");
			if(result.StartsWith("235"))
			{
				this.authorized_ = true;
				return 0;
			}
			else
				throw new SMTPInnerException(result);
		}

		private int Cram(string name, string password)
		{
			string result = sendCommand("AUTH CRAM-MD5\r\n");
			if(!result.StartsWith("334"))
				throw new SMTPInnerException(result);

			// Strips the "334 " prefix and the trailing CRLF before decoding the challenge.
			byte[] c = Convert.FromBase64String(result.Substring(4, result.Length - 6));
			result = Encoding.ASCII.GetString(c);
			int startchallenge = result.IndexOf("<");
			if(startchallenge >= 0)
			{
				int endchallenge = result.IndexOf(">");
				if(endchallenge >= 0)
				{
					StringBuilder sb = new StringBuilder();
					// Only the text from '<' to '>' is kept and signed.
					result = result.Substring(startchallenge, endchallenge - startchallenge + 1);
					Encoding enc = Encoding.ASCII;
					byte[] bytes = enc.GetBytes(result);
					byte[] key = Encoding.Default.GetBytes(password);
					MD5 hasher = new MD5CryptoServiceProvider();
					MimeVex.Mail.Encryption.Security.Cryptography.HMAC s = new MimeVex.Mail.Encryption.Security.Cryptography.HMAC(hasher, key);
					byte[] hash = s.ComputeHash(bytes);

					// The reply is the user name, a space and the lowercase hex HMAC-MD5 digest,
					// all base64-encoded.
					sb.Append(name + " ");
					int i;
					for(i = 0; i < hash.Length; i++)
						sb.Append(string.Format("{0:x2}", hash[i]));

					string auth = Convert.ToBase64String(enc.GetBytes(sb.ToString()));
					result = sendCommand(auth + "\r\n");
					if(!result.StartsWith("235"))
						throw new SMTPInnerException(result);

					return 0;
				}
			}
			throw new SMTPInnerException("Error decoding CRAM-MD5 response");

		}


		private long log(string str)
		{
			// Lone CRLFs are not logged; the file is opened lazily in append mode on first use.
			if(str != "\r\n" && log_filename_ != null)
			{
				try
				{
					if(null == stream_)
					{
						if(log_filename_.Length > 0)
						{
							stream_ = new FileStream(log_filename_, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
							writer_ = new StreamWriter(stream_);
							writer_.AutoFlush = true;
							writer_.NewLine = "\r\n";
						}
					}
					// Text that already holds CRLF is written as is so line breaks are not
					// doubled.
					if(str.IndexOf("\r\n") == -1)
						writer_.WriteLine(str);
					else
						writer_.Write(str);
					writer_.Flush();
				}
				catch(Exception)
				{
				}
			}
			return 0;
		}


		// Disconnect from the server.
		public void quit()
		{
			try
			{
				if(proto_.IsConnected())
					sendCommand("QUIT\r\n", false);
			}
			catch(Exception)
			{
			}
			//We must reset in case we try to 
			//reconnect
			reset();
		}


		// send a message to the recipients supplied - this is used when we simply want to copy a message read
		// from a pop3 server to a smtp one. The message is already in its raw form so we don't to to parse it
		// and then reserialize it another time.
		public void relay(string name, string from, string to)
		{
			long cnt;
			string[] recips;

			if(!proto_.IsConnected())
				throw  new SMTPInnerException("No connection.");

			FileInfo fi = new FileInfo(name);
			string result = sendCommand("MAIL FROM:<" + Utils.trim(from) + ">\r\n", false);
			if(!result.StartsWith("250"))
				throw new SMTPInnerException(result);

			recips = to.Split(',');
			foreach(string recip in recips)
			{
				result = sendCommand("RCPT TO:<" + Utils.trim(recip) + ">\r\n", false);
				if((!result.StartsWith("250")) && (!result.StartsWith("251")))
					throw new SMTPInnerException(result);
			}

			result = sendCommand("DATA\r\n");

			if(!result.StartsWith("354"))
				throw new SMTPInnerException(result);
			
			cnt = 0;
			Utils.sendFile(name, proto_, null, ref cnt, 0);
			
			// Sends the CRLF . CRLF end-of-data marker after the raw file.
			result = sendCommand("\r\n.\r\n", false);
			if((!result.StartsWith("250")))
				throw new SMTPInnerException(result);
		}

		private void reset()
		{
			try
			{
				proto_.Close();
			}
			catch(Exception)
			{
			}
			proto_ = new NotSSL();
			proto_.SetWriteToLog(new WriteToLog(this.log));
		}

		// send a command to the server.
		internal string sendCommand(string command)
		{
			return this.sendCommand(command, false);
		}

		private string sendCommand(String command, Boolean noresponse)
		{
			try
			{
				proto_.send(command, true);
				// When no response is wanted, nothing is read back, so the reply can be collected
				// later for pipelining.
				if(noresponse)
					return "";

				proto_.Flush();
				string result = null;
				proto_.recv(ref result, 1500);
				return result;
			}
			catch(Exception)
			{
				throw new SMTPInnerException("Error communicating with socket");
			}
		}


		// send a mime encoded message to the server
		public int sendMessage(MimeMessage message, int i, Options opt)
		{
			if(!proto_.IsConnected())
				throw  new SMTPInnerException("No connection.");

			// No options means the defaults: no DSN parameters and no pipelining.
			if(opt == null)
				opt = new Options();

			long bytecount = 0;

			message.Recipients.Reset();
			message.From.Reset();
			message.BodyParts.Reset();
			message.Attachments.Reset();


			message.From.MoveNext();

			StringBuilder sb = new StringBuilder(1500);

			sb.Append("MAIL FROM:<" + ((Addressee)message.From.Current).EmailAddress + ">");

			// The AUTH= parameter is added only after a successful login, unless the message opts
			// out.
			if(authorized_ && ((message.Options & OptionFlags.NoAuthInFrom) == 0))
				sb.Append(" AUTH=<" + ((Addressee)message.From.Current).EmailAddress + ">");

			//if we are on esmtp, DSN is possible
			if(this.esmtp_ && (opt != null))
			{
				// DSN parameters are sent only over ESMTP; RET and ENVID are joined by a single
				// space, e.g. "RET=FULL ENVID=x".
				if(opt.ReturnFlags != DSNReturnFlags.Default || opt.DSNID.Length > 0)
				{
					sb.Append(" ");

					if(opt.ReturnFlags == DSNReturnFlags.Header)
						sb.Append("RET=HDRS");
					else if(opt.ReturnFlags == DSNReturnFlags.Message)
						sb.Append("RET=FULL");
				
					if(opt.ReturnFlags != DSNReturnFlags.Default && opt.DSNID.Length > 0)
						sb.Append(" ");

					if(opt.DSNID.Length > 0)
						sb.Append("ENVID=" + opt.DSNID);
				}
			}

			sb.Append("\r\n");

			// With pipelining on and offered by the server, replies are not read here but gathered
			// after the RCPT loop.
			string result = this.sendCommand(sb.ToString(), opt.Pipelining ? this.pipelining_ : false);
			if((!opt.Pipelining) || (!this.pipelining_))
				if(!result.StartsWith("250"))
					throw new SMTPInnerException(result);
				
			// Over ESMTP every recipient carries the chosen notifications, e.g. " NOTIFY=SUCCESS,FAILURE";
			// NEVER stands alone.
			string notify = "";
			if(this.esmtp_ && opt.NotifyFlags != DSNNotifyFlags.Default)
				notify = " NOTIFY=" + ((opt.NotifyFlags & DSNNotifyFlags.Never) != 0 ? "NEVER" : opt.NotifyFlags.ToString().ToUpper().Replace(" ", ""));

			foreach(Addressee a in message.Recipients)
			{
				result = this.sendCommand("RCPT TO:<" + Utils.trim(a.EmailAddress) + ">" + notify + "\r\n", opt.Pipelining ? pipelining_ : false);
				if((!opt.Pipelining) || (!this.pipelining_))
				{
					if((!result.StartsWith("250") && (!result.StartsWith("251")))	)
						throw new SMTPInnerException(result);

					bytecount += 40;
				}
			}

			bytecount += 10;

			//receive responses send so far
			if(opt.Pipelining && this.pipelining_)
			{
				this.proto_.Flush();
				// The first reply belongs to MAIL FROM, then one per recipient.
				this.proto_.recv(ref result, 1500);
				if(! result.StartsWith("250"))
					throw new SMTPInnerException(result);

				int count = message.Recipients.Count;
				for(int reply = 0; reply < count; reply++)
				{
					proto_.recv(ref result, 1500);
					if((!result.StartsWith("250")) && (!result.StartsWith("251")))
						throw new SMTPInnerException(result);
				}
			}

			result = this.sendCommand("DATA\r\n");

			if(!result.StartsWith("354"))
				throw new SMTPInnerException(result);

			bytecount += 90;

			// Reset the parts for the second iteration
			message.Recipients.Reset();
			message.From.Reset();
			message.BodyParts.Reset();
			message.Attachments.Reset();


			message.From.MoveNext();

			message.WriteHeaders(proto_, null);
			message.WriteBody(proto_, null, ref bytecount, 0);

			result = this.sendCommand("\r\n.\r\n", false);

			if(!result.StartsWith("250"))
				throw new SMTPInnerException(result);

			return 0;
		}

		public void Shutdown()
		{
			proto_.Shutdown(SocketShutdown.Both);
		}

		public bool Connected
		{
			get
			{
				return proto_.IsConnected();
			}
		}

		public string LogFile
		{
			get
			{
				return log_filename_;
			}
			set
			{
				log_filename_ = value;
			}
		}

		// Get/Set private SMTP socket object
		public ISMTPTransport Proto
		{
			get { return proto_; }
			set { proto_ = value; }
		}

		public int Timeout
		{
			// Get/Set how long transporter should wait for a time out (in seconds)
			get
			{
				int iRc = proto_.GetTimeoutValue();
				// The transport stores milliseconds; this property reads and writes seconds, e.g.
				// 30000 reads back as 30.
				if(iRc > 0)
					iRc = iRc / 1000;
				return iRc;
			}
			set
			{
				proto_.SetTimeoutValue(value * 1000);
			}
		}
	}
}
