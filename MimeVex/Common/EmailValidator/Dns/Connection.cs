using System;
using System.Collections;
using DnsTypes = MimeVex.Common.Dns.DnsQuestion.QTypes;
using System.Net;
using System.Net.Sockets;
using System.Management;

namespace MimeVex.Common.EmailValidator.Dns {
	/// <summary>
	/// Connection to a DNS Name, the Connection class provides
	/// IP Lookup API.
	/// </summary>
	internal class Connection {

		private static int WELL_KNOWN_PORT=53;

		/// <summary>
		/// Flag determining usage of a DnsCache.
		/// </summary>
		public bool UseCache=false;

		private byte[] m_data;

		private int m_id=0;

		private int m_MaxRetries=3;

		/// <summary>
		/// Index of the current DNS server in the server list.
		/// </summary>
		private int m_serverIndex=0;

		private ArrayList m_serverList=new ArrayList();

		private int m_timeout=5000;

		private DnsCache cache=new DnsCache();

		public Connection()
		{
			m_timeout=5000;
			m_MaxRetries=3;
			m_serverList=new ArrayList();
			m_serverIndex=0;
			m_data=new byte[1024];
			UseCache=false;
		}

		/// <summary>
		/// Creates a Connection to a DNS server.
		/// </summary>
		/// <param name="name">DNS name of server.</param>
		public Connection(String name):this()
		{
			AddServer(name);
		}

		/// <summary>
		/// Creates a Connection to a DNS server.
		/// </summary>
		/// <param name="name">DNS name of server.</param>
		/// <param name="port">Port of server.</param>
		public Connection(String name, int port):this()
		{
			AddServer(name, port);
		}

		/// <summary>
		/// Adds the nameservers of the network adapter configuration to the list of DNS Servers to query.
		/// </summary>
		public void AddDefaultServers()
		{
			ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
			ManagementObjectCollection moc = mc.GetInstances();
			foreach(ManagementObject mo in moc) 
			{
				String[] servers=(string[])mo["DNSServerSearchOrder"];
				if(servers!=null)
				{
					foreach(String server in servers)
					{
						AddServer(server);
					}
				}
			}
		}

		/// <summary>
		/// Adds a server to the list of DNS Servers to query.
		/// </summary>
		/// <param name="ip">IP of DNS Server.</param>
		public void AddServer(IPEndPoint ip)
		{
			m_serverList.Add(ip);
		}

		/// <summary>
		/// Adds a server IP to the list of DNS Servers to query on the
		/// default port 53.
		/// </summary>
		/// <param name="s">IP of DNS Server.</param>
		public void AddServer(String s)
		{
			// Only literal IP strings are accepted; a host name makes IPAddress.Parse throw
			// FormatException.
			m_serverList.Add(new IPEndPoint(IPAddress.Parse(s),WELL_KNOWN_PORT));
		}

		/// <summary>
		/// Adds a server to the list of DNS Servers to query.
		/// </summary>
		/// <param name="ip">DNS Server address.</param>
		/// <param name="port">Dns Server port number.</param>
		public void AddServer(IPAddress ip,int port)
		{
			m_serverList.Add(new IPEndPoint(ip, port));
		}

		/// <summary>
		/// Adds a server IP to the list of DNS Servers to query.
		/// </summary>
		/// <param name="s">DNS Server IP.</param>
		/// <param name="port">Port number of server.</param>
		public void AddServer(String s,int port)
		{
			IPAddress ip=IPAddress.Parse(s);
			m_serverList.Add(new IPEndPoint(ip, port));
		}

		/// <summary>
		/// Throws a DnsException if no DNS servers are available.
		/// </summary>
		private void CheckServers()
		{
			// An empty list is filled from the network adapter settings on first use; it throws
			// only if that still yields nothing.
			if (m_serverList.Count==0) AddDefaultServers();
			if(m_serverList.Count==0)
				throw new MimeVex.Common.EmailValidator.Exception.DnsException("No DNS servers specified");
		}

		/// <summary>
		/// Gets cache. For internal use.
		/// </summary>
		internal DnsCache getCache()
		{
			return cache;
		}

		/// <summary>
		/// Gets new DNS transaction Id.
		/// </summary>
		private int getNewId()
		{
			// Ids start at 1 and increase per query; seedId is the only place that sets another
			// start value.
			return ++m_id;
		}

		/// <summary>
		/// Gets DNS records from nameserver cache or DNS Server.
		/// </summary>
		/// <param name="name">Name of resource to look up.</param>
		/// <param name="type">Type of resource to look up.</param>
		public ArrayList GetRecords(string name, DnsTypes type)
		{
			CheckServers();
			ArrayList ret;

			// A cached entry is returned as the list itself, so a caller changing it changes the
			// cache.
			if(UseCache)
			{
				ret= cache.lookup(name, type);
			}
			else
			{
				ret=new ArrayList();
			}

			if(ret.Count==0)
			{
				Message m=query(name, type);
				if(null==m)
				{
					// No message gives an empty list, and that empty result is not cached.
					return new ArrayList();
				}
				else
				{
					ArrayList answers=m.getAnswers();
					for(int i=0; i < answers.Count; i++)
					{
						ret.Add(answers[i]);
					}
					if(UseCache)
					{
						cache.add(name, type, ret);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Gets current server to try.
		/// </summary>
		private IPEndPoint GetServer()
		{
			CheckServers();
			// Wraps back to the first server once the index passes the end of the list.
			if(m_serverIndex >= m_serverList.Count)
			{
				m_serverIndex=0;
			}
			return (IPEndPoint)m_serverList[m_serverIndex];
		}

		/// <summary>
		/// Gets list of servers.
		/// </summary>
		public ArrayList GetServerList()
		{
			return m_serverList;
		}

		/// <summary>
		/// Gets timeout in millis of connection.
		/// </summary>
		public int GetTimeout()
		{
			return m_timeout;
		}

		/// <summary>
		/// Performs query for resource records of the given type.
		/// </summary>
		/// <param name="name">Name of resource to look up.</param>
		/// <param name="type">Type of resource to look up.</param>
		private Message query(String name, DnsTypes type)
		{
			Message m=null;
			Message query;
			query=new Message(getNewId(), name, (int)type, Message.CLASS_IN);
			int currentServer=0;
			// Each server is asked in turn, from the current one on, until one answers; when none
			// does, the query fails.
			while(currentServer < m_serverList.Count)
			{
				IPEndPoint rmtDevice=GetServer();
				Socket s=new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, m_timeout);
				int x=SmartSend(s, query.getData(),rmtDevice);
				s.Close();
				if(x>0)
				{
					// The reply is parsed over the full 1024-byte buffer, not just the received
					// length.
					m=new Message(m_data, m_data.Length);
					return m;
				}
				else
				{
					m_serverIndex++;
					currentServer++;
					if(currentServer >= m_serverList.Count)
					{
						throw new MimeVex.Common.EmailValidator.Exception.DnsException("query failed. " + currentServer + " servers attempted");
					}
				}
			}
			return m;
		}

		/// <summary>
		/// Seeds transaction ids.
		/// </summary>
		private void seedId()
		{
			// This is so when the server restarts we don't use the same transaction ids
			m_id=DateTime.Now.Millisecond;
		}

		/// <summary>
		/// setTimeout
		/// </summary>
		/// <param name="timeout">out Socket timeout in millis (.001 seconds).</param>
		public void SetTimeout(int timeout)
		{
			this.m_timeout=timeout;
		}

		/// <summary>
		/// Sends a datagram packet to server, retrying if no answer is received.
		/// </summary>
		private int SmartSend(Socket s, byte[] message, EndPoint rmtDevice)
		{
			int tries=0;

			do
			{
				int len;
				try
				{
					s.SendTo(message, message.Length,SocketFlags.None,  rmtDevice);
					// A fresh buffer per attempt keeps a reply from an earlier try from being read
					// as this one's.
					m_data=new byte[1024];
					len=s.ReceiveFrom(m_data, ref rmtDevice);
				}
				catch(SocketException ex)
				{
					len=0;
					Console.WriteLine(ex);
				}
				if(len>0)
				{
					return len;
				}
				tries++;
			}
			while(tries <= m_MaxRetries);
			return 0;
		}
	}
}
