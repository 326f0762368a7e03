/*
 * Holds a DNS MX resource: unpack reads its preference and mail exchanger name from the raw reply,
 * and the getters and ToString expose them.
 */
using System.Text;

namespace MimeVex.Common.EmailValidator.Communication
{
	class MailExchange : MimeVex.Common.EmailValidator.Dns.Resource
	{
		private string exchange;
		private int preference;

		public MailExchange(string name, int type, int cls, int timeToLive):base(name, type, cls, timeToLive)
		{			
		}

		public string GetExchange()
		{
			return exchange;
		}
		public int GetPreference()
		{
			return preference;
		}
		public override string ToString()
		{
			return "Preference=" + preference + ",Mail exchanger=" + exchange + "," + base.ToString();
		}
		
		internal override int unpack(byte[] data, int Position, int len, MimeVex.Common.EmailValidator.Dns.Message message)
		{
			// The preference is two bytes, high byte first, so 0x00 0x0A gives 10. The exchanger
			// name follows; uncompress returns the position past it, and unpack hands that back to
			// the reader of the next record.
			preference = ((data[Position++] & 0xFF) << 8) |
						(data[Position++] & 0xFF);

			StringBuilder	name=new StringBuilder();
			Position = message.uncompress(Position, name);
			exchange = name.ToString();

			return Position;
		}
	}
}
