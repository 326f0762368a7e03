/*
 * Checks whether a mail server accepts a recipient by holding a short SMTP dialogue over TCP, and
 * finds a domain's mail servers through DNS. The static lookups ask each DNS server in turn,
 * collect MX records, sort them by preference and, when there are none, fall back to the domain's
 * A records as IP strings. The string constructor can take either kind of result, since it parses
 * an IP before resolving a name. IsValidEmailAddress uses the Timeout and FromEmailAddress set
 * before the call and leaves the dialogue in SmtpTranscript.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MimeVex.Common.Dns;

namespace MimeVex.Common.EmailChecker {
	public class MailServer {

		#region Stupid internal class

		/// <summary>
		/// Sorts MX records ascending by Preference, so the most preferred (lowest) server comes
		/// first: for preferences 10 and 5, Compare(10, 5) returns 5, which puts the 5 record
		/// ahead.
		/// </summary>
		class MXRecordComparer : IComparer {
			int IComparer.Compare(object x, object y) {
				return ((MXRecord) x).Preference-((MXRecord) y).Preference;
			}
		}

		#endregion

		private const string DefaultFromEmailAddress="support@mailcheck.example";
		private const int DefaultPort=25;
		private const int DefaultTimeout=60000;
		private const string HeloCommand="HELO {0}\r\n";
		/// <summary>
		/// Only the RCPT TO reply is compared with this code, as a text prefix in IsGoodResponse.
		/// </summary>
		private const int MailActionOk=250;
		private const string MailFrom="MAIL FROM:<{0}>\r\n";
		private const string QuitCommand="QUIT\r\n";
		private const string RcptTo="RCPT TO:<{0}>\r\n";
		private const int ReceiveBufferLength=1024;

		private string fromEmailAddress=DefaultFromEmailAddress;
		private IPEndPoint serverAddress;
		private string smtpTranscript;
		private int timeout=DefaultTimeout;
		
		#region Public methods

		public MailServer(IPAddress serverAddress) : this(new IPEndPoint(serverAddress, DefaultPort)) {
		}

		public MailServer(IPEndPoint serverAddress) {
			EmailChecker.ShowNagDialog();
			this.serverAddress=serverAddress;
		}

		/// <summary>
		/// Accepts either a literal IP or a host name; a name is resolved and only its first
		/// address is used. Resolution errors leave the constructor unwrapped, and the port is
		/// always 25.
		/// </summary>
		public MailServer(String serverAddress) {
			EmailChecker.ShowNagDialog();
			IPAddress address;

			try {
				// Assume server address is an IP address
				address=IPAddress.Parse(serverAddress);
			}
			catch (FormatException) {
				// If not, assume it's a DNS name and try to resolve it
				IPHostEntry entry=System.Net.Dns.GetHostByName(serverAddress);
				// Just use the first address
				address=entry.AddressList[0];
			}
			
			this.serverAddress=new IPEndPoint(address, DefaultPort);
		}

		/// <summary>
		/// Tries the DNS servers in array order and returns the first list obtained without an
		/// exception, even if it is empty. If every server fails, the first exception is rethrown
		/// and the later ones are only traced.
		/// </summary>
		private static ArrayList GetARecords(System.Net.IPAddress[] dnsServerAddresses, String domainName, int timeout) {
			Exception exception;
			int i;
			ArrayList result;
			
			exception=null;
			for (i=0; i<dnsServerAddresses.Length; i++) {
				try {
					result=GetARecords(dnsServerAddresses[i], domainName, timeout);
					return result;
				}
				catch (Exception e) {
					EmailChecker.Trace("Error getting A records using DNS server "+dnsServerAddresses[i].ToString()+": "+e.ToString());
					if (exception==null) {
						exception=e;
					}
				}
			}
			throw exception;
		}

		/// <summary>
		/// Reference:
		///		http://www.ietf.org/rfc/rfc0883.txt
		///		http://www.ietf.org/rfc/rfc1034.txt
		///		http://www.ietf.org/rfc/rfc1035.txt
		/// </summary>
		private static ArrayList GetARecords(IPAddress dnsServerAddress, String domainName, int timeout) {
			EmailChecker.Trace("Connecting to DNS server: "+dnsServerAddress.ToString());
			DnsClient client=new DnsClient(dnsServerAddress);
		
			DnsMessage dnsQuery=new DnsMessage();
			dnsQuery.OpCode=(int) DnsMessage.OpCodes.Query;
			dnsQuery.RecursionDesired=true;
			dnsQuery.DnsQuestions.Add(new DnsQuestion(domainName, (ushort) DnsQuestion.QTypes.A, (ushort) DnsQuestion.QClasses.IN));

			client.ReceiveTimeout=timeout;
			client.Send(dnsQuery);

			DnsMessage dnsReply=client.Receive();

			// A nonzero response code becomes an exception, so the caller moves on to the next DNS
			// server.
			if (dnsReply.ResponseCode!=(int) DnsMessage.ResponseCodes.NoError) {
				throw new EmailCheckerException("The DNS response returned error code "+dnsReply.ResponseCode);
			}

			ArrayList result=new ArrayList();
			// Only the answer section is read, and only records whose exact runtime type is
			// ARecord are kept.
			foreach (ResourceRecord record in dnsReply.AnswerResourceRecords) {
				if (record.GetType()==typeof(ARecord)) {
					result.Add(record);
				}
			}

			return result;
		}
				
		/// <summary>
		/// Uses the servers listed by DnsClient.DnsServerList. EmailCheckerException passes through
		/// as is; any other error is traced and wrapped in one.
		/// </summary>
		public static string[] GetMailServerNames(String domainName, int timeout) {
			try {
				IPAddress[] dnsServers=DnsClient.DnsServerList;
				if (dnsServers.Length==0) {
					throw new EmailCheckerException("There are no configured DNS servers.");
				}
				return GetMailServerNames(dnsServers, domainName, timeout);
			}
			catch (EmailCheckerException) {
				throw;
			}
			catch (Exception e) {
				EmailChecker.Trace(e.ToString());
				throw new EmailCheckerException("Error getting mail server names.", e);
			}
		}

		/// <summary>
		/// Reference:
		///		http://www.ietf.org/rfc/rfc0883.txt
		///		http://www.ietf.org/rfc/rfc1034.txt
		///		http://www.ietf.org/rfc/rfc1035.txt
		/// </summary>
		public static string[] GetMailServerNames(IPAddress[] dnsServerAddresses, String domainName, int timeout) {
			EmailChecker.ShowNagDialog();
			try {
				
				ArrayList records=GetMXRecords(dnsServerAddresses, domainName, timeout);
			
				records.Sort(new MXRecordComparer());

				string[] servers=new string[records.Count];
				for (int i=0; i<records.Count; i++) {
					servers[i]=((MXRecord) records[i]).ExchangeName.Name;
					EmailChecker.Trace("Mail server: "+servers[i]);
				}
			
				if (records.Count==0) {
					ArrayList A=GetARecords(dnsServerAddresses, domainName, timeout);
					servers=new string[A.Count];
					
					for (int i=0; i<A.Count; i++) {
						servers[i]=new IPAddress(((ARecord) A[i]).Address).ToString();
						EmailChecker.Trace("Mail server: "+servers[i]);
					}
				}

				return servers;
			}
			catch (EmailCheckerException) {
				throw;
			}
			catch (Exception e) {
				EmailChecker.Trace(e.ToString());
				throw new EmailCheckerException("Error getting mail server names.", e);
			}
		}

		/// <summary>
		/// Each entry is parsed as an IP or else resolved by name, keeping the first address.
		/// Errors from this resolution happen outside the wrapping try of the overload it calls, so
		/// they arrive unwrapped.
		/// </summary>
		public static String[] GetMailServerNames(String[] dnsServerAddresses, String domainName, int timeout) {
			IPAddress[] ips=new IPAddress[dnsServerAddresses.Length];
			for (int i=0; i<dnsServerAddresses.Length; i++) {
				try {
					// Assume it's an IP address
					ips[i]=IPAddress.Parse(dnsServerAddresses[i]);
				}
				catch (FormatException) {
					// If not, assume it's a hostname and do a lookup
					IPHostEntry entry=System.Net.Dns.GetHostByName(dnsServerAddresses[i]);
					ips[i]=entry.AddressList[0];
				}
			}

			return GetMailServerNames(ips, domainName, timeout);
		}

		/// <summary>
		/// Same server-by-server fallback as the A-record version: the first list returned without
		/// an exception wins, or else the first exception is rethrown.
		/// </summary>
		private static ArrayList GetMXRecords(System.Net.IPAddress[] dnsServerAddresses, String domainName, int timeout) {
			Exception exception;
			int i;
			ArrayList result;
			
			exception=null;
			for (i=0; i<dnsServerAddresses.Length; i++) {
				try {
					result=GetMXRecords(dnsServerAddresses[i], domainName, timeout);
					return result;
				}
				catch (Exception e) {
					EmailChecker.Trace("Error getting MX records using DNS server "+dnsServerAddresses[i].ToString()+": "+e.ToString());
					if (exception==null) {
						exception=e;
					}
				}
			}
			throw exception;
		}

		/// <summary>
		/// Reference:
		///		http://www.ietf.org/rfc/rfc0974.txt
		///		http://www.ietf.org/rfc/rfc1034.txt
		/// 	http://www.ietf.org/rfc/rfc1035.txt
		/// </summary>
		private static ArrayList GetMXRecords(IPAddress dnsServerAddress, String domainName, int timeout) {
			EmailChecker.Trace("Connecting to DNS server: "+dnsServerAddress.ToString());
			DnsClient client=new DnsClient(dnsServerAddress);
		
			DnsMessage dnsQuery=new DnsMessage();
			dnsQuery.OpCode=(int) DnsMessage.OpCodes.Query;
			dnsQuery.RecursionDesired=true;
			dnsQuery.DnsQuestions.Add(new DnsQuestion(domainName, (ushort) DnsQuestion.QTypes.MX, (ushort) DnsQuestion.QClasses.IN));

			client.ReceiveTimeout=timeout;
			client.Send(dnsQuery);

			DnsMessage dnsReply=client.Receive();

			if (dnsReply.ResponseCode!=(int) DnsMessage.ResponseCodes.NoError) {
				throw new EmailCheckerException("The DNS response returned error code "+dnsReply.ResponseCode);
			}

			// MX records are gathered from the answer, authority and additional sections, in that
			// order, before the caller sorts them by preference.
			ArrayList result=new ArrayList();
			foreach (ResourceRecord record in dnsReply.AnswerResourceRecords) {
				if (record.GetType()==typeof(MXRecord)) {
					result.Add(record);
				}
			}

			foreach (ResourceRecord record in dnsReply.AuthorityResourceRecords) {
				if (record.GetType()==typeof(MXRecord)) {
					result.Add(record);
				}
			}
					
			foreach (ResourceRecord record in dnsReply.AdditionalResourceRecords) {
				if (record.GetType()==typeof(MXRecord)) {
					result.Add(record);
				}
			}

			return result;
		}

		/// <summary>
		/// Checks only the start of the reply, so a multi-line reply is judged by its first line:
		/// "250 OK" is good, while "251 ..." and "550 ..." are not.
		/// </summary>
		private bool IsGoodResponse(String response) {
			return response.Trim().StartsWith(MailActionOk.ToString());
		}

		private static string ReceiveReply(Socket socket, byte[] bytes) {
			// A reply ends with a whole line whose code is not followed by '-'; a multi-line reply,
			// or one split over several segments, takes more than one Receive.
			string reply=String.Empty;
			string[] lines;
			do {
				int length=socket.Receive(bytes);
				if (length==0) {
					break;
				}
				reply+=Encoding.ASCII.GetString(bytes, 0, length);
				lines=reply.Split('\n');
			} while (!reply.EndsWith("\n") || (lines[lines.Length-2].Length>3 && lines[lines.Length-2][3]=='-'));
			return reply;
		}

		/// <summary>
		/// Strips CR and LF so the value stays on the one SMTP command line it is formatted into;
		/// null stays null, which AppendFormat writes as empty text.
		/// </summary>
		private static string RemoveLineBreaks(string text) {
			if (text==null) {
				return null;
			}
			return text.Replace("\r", String.Empty).Replace("\n", String.Empty);
		}

		/// <summary>
		/// Reads the greeting, then sends HELO with the local host name, MAIL FROM, RCPT TO and
		/// QUIT, reading one reply after each. Only the RCPT TO reply decides the result; the other
		/// replies are recorded but not checked. Any error other than EmailCheckerException is
		/// traced and rethrown, wrapped with the address.
		/// </summary>
		public bool IsValidEmailAddress(String emailAddress) {
			try {
				using (Socket socket=new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)) {
					
					StringBuilder transcript=new StringBuilder();
					// Cleared first, so a failed call leaves SmtpTranscript null rather than an
					// earlier dialogue; the new transcript is stored only after the QUIT reply.
					smtpTranscript=null;
					
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeout);
					
					EmailChecker.Trace("Connecting to SMTP server: "+serverAddress);
					socket.Connect(serverAddress);
					
					byte[] bytes=new byte[ReceiveBufferLength];
					string s=ReceiveReply(socket, bytes);
					transcript.Append(s);
					EmailChecker.Trace("Received: "+s);
					
					StringBuilder builder=new StringBuilder();
					builder.AppendFormat(HeloCommand, System.Net.Dns.GetHostName());
					string helo=builder.ToString();
					transcript.Append(helo);
					EmailChecker.Trace("Sending: "+helo);
					byte[] heloBytes=Encoding.ASCII.GetBytes(helo);
					socket.Send(heloBytes);

					s=ReceiveReply(socket, bytes);
					transcript.Append(s);
					EmailChecker.Trace("Received: "+s);

					builder=new StringBuilder();
					builder.AppendFormat(MailFrom, RemoveLineBreaks(fromEmailAddress));
					string mail=builder.ToString();
					transcript.Append(mail);
					EmailChecker.Trace("Sending: "+mail);
					byte[] mailFromBytes=Encoding.ASCII.GetBytes(mail);
					socket.Send(mailFromBytes);

					s=ReceiveReply(socket, bytes);
					transcript.Append(s);
					EmailChecker.Trace("Received: "+s);

					builder=new StringBuilder();
					builder.AppendFormat(RcptTo, RemoveLineBreaks(emailAddress));
					string rcpt=builder.ToString();
					transcript.Append(rcpt);
					EmailChecker.Trace("Sending: "+rcpt);
					byte[] rcptToBytes=Encoding.ASCII.GetBytes(rcpt);
					socket.Send(rcptToBytes);
					
					s=ReceiveReply(socket, bytes);
					transcript.Append(s);
					EmailChecker.Trace("Received: "+s);

					// Taken before QUIT, so the QUIT reply does not change it, though a failure
					// while quitting still throws.
					bool result=IsGoodResponse(s);
					
					transcript.Append(QuitCommand);
					EmailChecker.Trace("Sending: "+QuitCommand);
					byte[] quitBytes=Encoding.ASCII.GetBytes(QuitCommand);
					socket.Send(quitBytes);

					s=ReceiveReply(socket, bytes);
					transcript.Append(s);
					EmailChecker.Trace("Received: "+s);

					smtpTranscript=transcript.ToString();

					return result;
				}
			}
			catch (EmailCheckerException) {
				throw;
			}
			catch (Exception e) {
				EmailChecker.Trace(e.ToString());
				throw new EmailCheckerException("Error validating email address "+emailAddress, e);
			}
		}

		/// <summary>
		/// Sender used in MAIL FROM; line breaks are removed when it is sent, not when it is set.
		/// </summary>
		public string FromEmailAddress {
			get {
				return fromEmailAddress;
			}
			set {
				fromEmailAddress=value;
			}
		}

		public string SmtpTranscript {
			get {
				return smtpTranscript;
			}
		}

		/// <summary>
		/// Receive timeout in milliseconds for the SMTP socket only; the static DNS methods take
		/// their own timeout argument.
		/// </summary>
		public int Timeout {
			get {
				return timeout;
			}
			set {
				timeout=value;
			}
		}

		#endregion
	}
}
