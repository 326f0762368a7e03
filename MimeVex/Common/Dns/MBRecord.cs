/*
 * Models an MB resource record whose data is a single domain name after the common fields that
 * ResourceRecord handles. The name is parsed from the shared cursor and written back after the
 * base bytes.
 */
namespace MimeVex.Common.Dns
{
    using System.IO;
    using System.Text;
    public class MBRecord : ResourceRecord
    {
        private DnsName mailboxName;
        public MBRecord()
        {
        }
        /// <summary>
        /// The name is parsed from where the base constructor left index, and DnsName receives
        /// index and count by reference.
        /// </summary>
        public MBRecord(byte[] bytes, ref int index, ref int count)
            : base(bytes, ref index, ref count)
        {
            this.mailboxName = new DnsName(bytes, ref index, ref count);
        }
        /// <summary>
        /// MailboxName must be set first; the parameterless constructor leaves it null, which
        /// throws here. The output is the base bytes followed directly by the name bytes.
        /// </summary>
        public override byte[] ToByteArray()
        {
            byte[] baseBytes = base.ToByteArray();
            byte[] mailboxNameBytes = this.mailboxName.ToByteArray();
            byte[] buffer = new byte[baseBytes.Length
                + mailboxNameBytes.Length];
            Stream stream = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(stream);
            bw.Write(baseBytes);
            bw.Write(mailboxNameBytes);
            bw.Close();
            return buffer;
        }
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("MB: {0}, madname={1}",
                base.ToString(),
                this.mailboxName.ToString());
            return sb.ToString();
        }
        public DnsName MailboxName
        {
            get
            {
                return this.mailboxName;
            }
            set
            {
                this.mailboxName = value;
            }
        }
    }
}
