using System;
using System.Collections;
using DnsTypes = MimeVex.Common.Dns.DnsQuestion.QTypes;

namespace MimeVex.Common.EmailValidator.Dns
{
	/// <summary>
	/// Internal transaction cache.
	/// </summary>
	internal class DnsCache
	{
		private ArrayList cache;

		/// <summary>
		/// Creates a DnsCache.
		/// </summary>
		public DnsCache()
		{
			cache=new ArrayList();
		}


		/// <summary>
		/// Adds a resource to cache.
		/// </summary>
		public void add(Resource resource)
		{
			for(int x=0; x < cache.Count; x++)
			{
				// Equality includes TTL, so a record whose TTL changed is appended rather than
				// replaced.
				if(resource.Equals((Resource)cache[x]))
				{
					cache[x]=resource;
					return;
				}
			}
			cache.Add(resource);
		}

		/// <summary>
		/// Adds a transaction to cache.
		/// </summary>
		/// <param name="name">Name of resource.</param>
		/// <param name="type">Type of resource.</param>
		/// <param name="r">List of resource records containing resource data.</param>
		public void add(String name, DnsTypes type, ArrayList r)
		{
			CacheRecord c;
			c=new CacheRecord();
			c.name=name;
			c.type=type;
			c.resources=r;
			// Appends even when the same name and type exist; lookup returns the earliest entry.
			cache.Add(c);
		}

		/// <summary>
		/// Looks up a cached transaction.
		/// </summary>
		/// <param name="name">Name of resource.</param>
		/// <param name="type">Type of resource.</param>
		/// <returns>ArrayList of IResouceRecord.</returns>
		public ArrayList lookup(String name, DnsTypes type)
		{
			for(int x=0; x < cache.Count; x++)
			{
				CacheRecord c=((CacheRecord) cache[x]);
				// Names compare case-insensitively, since DNS names are not case-sensitive.
				if((c.name).ToLower() == name.ToLower()
					&& c.type == type)
				{
					return c.resources;
				}
			}
			return new ArrayList();
		}

	}
}
