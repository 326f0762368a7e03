using System;
using System.Collections;
using System.IO;
using System.Text;

namespace MimeVex.Common.EmailValidator.Dns
{
	/// <summary>
	/// A DNS message: packs a query, or parses a reply into its answer resources.
	/// </summary>
	internal class Message
	{
		/// <summary>
		/// The Internet class.
		/// </summary>
		public const int CLASS_IN=1;

		private MemoryStream output;
		private byte[] data;
		private ArrayList answers=new ArrayList();

		/// <summary>
		/// Packs a query for one name, with recursion desired.
		/// </summary>
		public Message(int id, string name, int type, int cls)
		{
			output=new MemoryStream();
			packShort(id);
			packShort(0x0100);
			packShort(1);
			packShort(0);
			packShort(0);
			packShort(0);
			byte[] nameBytes=new MimeVex.Common.Dns.DnsName(name).ToByteArray();
			output.Write(nameBytes, 0, nameBytes.Length);
			packShort(type);
			packShort(cls);
		}

		/// <summary>
		/// Parses a reply. The section counts bound the parse, so data may be longer than the
		/// reply itself.
		/// </summary>
		public Message(byte[] data, int length)
		{
			this.data=data;
			int questions=getShort(4);
			int answerCount=getShort(6);
			int pos=12;
			StringBuilder name=new StringBuilder();
			for(int i=0; i < questions; i++)
			{
				pos=uncompress(pos, name)+4;
			}
			for(int i=0; i < answerCount; i++)
			{
				name=new StringBuilder();
				pos=uncompress(pos, name);
				int type=getShort(pos);
				int cls=getShort(pos+2);
				int ttl=(getShort(pos+4) << 16) | getShort(pos+6);
				int dataLength=getShort(pos+8);
				pos+=10;
				Resource r;
				if(type==(int)MimeVex.Common.Dns.DnsQuestion.QTypes.MX)
					r=new MimeVex.Common.EmailValidator.Communication.MailExchange(name.ToString(), type, cls, ttl);
				else
					r=new Resource(name.ToString(), type, cls, ttl);
				r.unpack(data, pos, dataLength, this);
				answers.Add(r);
				pos+=dataLength;
			}
		}

		public static string ClassToString(int cls)
		{
			Type classes=typeof(MimeVex.Common.Dns.DnsQuestion.QClasses);
			return Enum.IsDefined(classes, cls) ? Enum.GetName(classes, cls) : cls.ToString();
		}

		public ArrayList getAnswers()
		{
			return answers;
		}

		public byte[] getData()
		{
			return output.ToArray();
		}

		private int getShort(int pos)
		{
			return ((data[pos] & 0xFF) << 8) | (data[pos+1] & 0xFF);
		}

		public void packInt(int value)
		{
			packShort(value >> 16);
			packShort(value);
		}

		public void packShort(int value)
		{
			output.WriteByte((byte)(value >> 8));
			output.WriteByte((byte)value);
		}

		/// <summary>
		/// Appends the name at pos to sb, following compression pointers, and returns the position
		/// just after the name where it starts.
		/// </summary>
		public int uncompress(int pos, StringBuilder sb)
		{
			int count=data.Length-pos;
			sb.Append(new MimeVex.Common.Dns.DnsName(data, ref pos, ref count).Name);
			return pos;
		}
	}
}
