using System;
using System.Collections;
using DnsTypes = MimeVex.Common.Dns.DnsQuestion.QTypes;

namespace MimeVex.Common.EmailValidator.Dns
{
	/// <summary>
	/// One cached transaction: the records a query for name and type gave.
	/// </summary>
	internal class CacheRecord
	{
		public String name;
		public DnsTypes type;
		public ArrayList resources;
	}
}
