namespace MimeVex.Mail.Imap

{
	using System;

	/// <summary>
	/// Plain TCP socket used for IMAP; TLS is never started, so StartedTLS always returns false.
	/// </summary>
	internal class IMAPSocket: System.Net.Sockets.Socket,IIMAPSSL
	{

		/// <summary>
		/// IPv4 only; IPv6 server addresses cannot be reached through this constructor.
		/// </summary>
		public IMAPSocket():base(System.Net.Sockets.AddressFamily.InterNetwork,System.Net.Sockets.SocketType.Stream,System.Net.Sockets.ProtocolType.Tcp)
		{
			logger_ = null;
		}

		/// <summary>
		/// The caller chooses the protocol, but the address family is still fixed to IPv4.
		/// </summary>
		public IMAPSocket(System.Net.Sockets.ProtocolType pt):base(System.Net.Sockets.AddressFamily.InterNetwork,System.Net.Sockets.SocketType.Stream,pt)
		{
			logger_ = null;
		}

		/// <summary>
		/// The argument is ignored and 1 is always returned.
		/// </summary>
		public int ActiveProtocol(int i)
		{
			return(1);
		}
		/// <summary>
		/// Returns 0 on success; every failure is thrown as IMAP4InnerException, never returned as
		/// a code.
		/// </summary>
		public long connect(System.String server,int port)
		{
			System.Net.IPEndPoint ep = null;

			// Dotted numeric input is parsed directly and is not looked up in DNS.
			if (isIpAddress(server))
			{
				try
				{
					ep = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(server), port);
				}
				catch(System.Exception)
				{
					throw new IMAP4InnerException("DNS Error IP to EndPoint");
				}
			}
			else
			{
				try
				{
					// Only the first resolved address is tried; if it refuses, the other addresses
					// are never attempted.
					System.Net.IPHostEntry h = System.Net.Dns.GetHostByName(server);
					if (h == null)
					{
						if (logger_ != null)
							logger_("DNS Error GetHostByName\r\n");
						throw new IMAP4InnerException("DNS Error GetHostByName");
					}
					ep = new System.Net.IPEndPoint(h.AddressList[0], port);
				}
				catch(System.Exception)
				{
					// This catch also wraps the null-host exception thrown above, so both paths
					// surface with the same message.
					throw new IMAP4InnerException("DNS Error GetHostByName");
				}
			}

			if (ep == null)
			{
				if (logger_ != null)
					logger_("IPEndPoint error. \r\n");
				throw new IMAP4InnerException("Error invalid IPEndPoint.");
			}

			try
			{
				base.Connect(ep);
			
				// The stream must exist before recv, Flush or getReader are used; it is only set
				// after a successful Connect.
				stream_ = new System.Net.Sockets.NetworkStream(this);
				reader_ = new System.IO.StreamReader(stream_);
				return(0);
			}
			catch(System.Exception)
			{
				if (logger_ != null)
					logger_("Error connecting to server " + server);
				throw new IMAP4InnerException("Error connecting to server " + server);
			}
		}

		public void Flush()
		{
			if (stream_ != null)
				stream_.Flush();
		}

		public System.IO.StreamReader getReader()
		{
			// A new reader is made on each call; it does not see what recv's reader has read ahead.
			return new System.IO.StreamReader(stream_, System.Text.Encoding.GetEncoding("KOI8-R"));
		}

		public int GetTimeoutValue()
		{
			// Reports only the send timeout; SetTimeoutValue keeps send and receive equal, so this
			// stands for both.
			return Convert.ToInt32(GetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.SendTimeout));
		}

		public bool IsConnected()
		{
			return Connected;
		}

		private bool isIpAddress(System.String name)
		{
			for (int i = 0; i != name.Length; ++i)
				if (char.IsLetter(name, i) && name[i] != '.')
					return false;
			return true;
		}

		void IIMAPSSL.Close()
		{
			Close();
		}

		int IIMAPSSL.Receive(byte[] buffer, int size, System.Net.Sockets.SocketFlags flags)
		{
			return Receive(buffer, size, flags);
		}

		void IIMAPSSL.Shutdown(System.Net.Sockets.SocketShutdown how)
		{
			Shutdown(how);
		}

		/// <summary>
		/// Reads one reply, which may span several lines, into str and returns 0; size only sizes the
		/// buffer, for example size = 100 reserves 150 chars.
		/// </summary>
		public int recv(ref System.String str, int size)
		{
			if (!Connected)
				throw new IMAP4InnerException("Socket not connected. Either you did not call connect or the connection was closed.");

			try
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder((int)(size * 1.5));
				// The connection's one reader, with the default UTF-8 decoding, unlike getReader.
				System.String line = reader_.ReadLine();

				// if the buffer is empty or just a line feed or return retry
				if (line == null) throw new IMAP4InnerException("Error receiving data from socket. ");
				// One leading empty line is skipped; a second empty line is taken as the final
				// line.
				if (line.Length <= 0)
					line = reader_.ReadLine();
				do	// do-while
				{
					sb.Append(line);
					sb.Append("\r\n");

					// is there more?
					if (line.Length <= 3 || line.Substring(3, 1) != "-")
					{
						str = sb.ToString();		// reached the end, so update str
						if (logger_ != null)
							logger_(str);
						return(0);
					}

					// A null here, caused by the connection closing mid-reply, makes line.Length
					// throw; the catch below turns that into IMAP4InnerException.
					line = reader_.ReadLine();
				}
				while (true);
			}
			catch(System.Exception e)
			{
				if (logger_ != null)
					logger_("Error receiving data from socket. " + e.ToString());
				throw new IMAP4InnerException("Error receiving data from socket.");
			}
		}

		/// <summary>
		/// ASCII encoding replaces any character above 127 with '?'.
		/// </summary>
		public long send (System.String str, bool log)
		{
			//call another version of this method with the default encoding
			return send (str, log, System.Text.Encoding.ASCII);
		}
		
		/// <summary>
		/// Unlike the string overloads, this does not check Connected and rethrows the raw socket
		/// exception.
		/// </summary>
		public long send(byte[] bytes, int size)
		{
			//send the bytes and bubble up any exception
			try
			{
				return Send(bytes, size, System.Net.Sockets.SocketFlags.None);
			}
			catch (System.Exception e)
			{
				if (logger_ != null)
					logger_("Error sending data to socket. " + e.ToString());
				throw e;
			}
		}
		
		public long send(System.String str, bool log, System.Text.Encoding charSet)
		{
			if (!Connected)
				throw new IMAP4InnerException("Socket not connected. Either you did not call connect or the connection was closed.");

			try
			{
				//use the input encoding
				byte[] buffer = charSet.GetBytes(str.ToCharArray());

				//write the data
				if (logger_ != null)
				{ 
					// log lets callers keep sensitive commands such as passwords out of the log.
					if (log) logger_(str);
				}

				// Socket.Send may return fewer bytes than buffer.Length; the count is returned as
				// is.
				return Send(buffer, 0, buffer.Length, System.Net.Sockets.SocketFlags.None);
			}
			catch(System.Exception e)
			{
				if (logger_ != null)
					logger_("Error sending data to socket. " + e.ToString());
				throw new IMAP4InnerException("Error writing to socket.");
			}
		}

		public void SetTimeoutValue(int t)
		{
			// Units are milliseconds; 0 means no timeout at the socket level.
			SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReceiveTimeout, t);
			SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.SendTimeout, t);
		}

		public void SetWriteToLog(System.Object log)
		{
			// The cast throws InvalidCastException unless log is a WriteToLog delegate or null.
			logger_ = (WriteToLog)log;
		}

		public bool StartedTLS()
		{
			return false;
		}

		private MimeVex.Mail.Imap.WriteToLog logger_;
		private System.Net.Sockets.NetworkStream stream_;
		// Made on connect and kept, so lines read ahead with one reply stay for the next.
		private System.IO.StreamReader reader_;
	}
}
