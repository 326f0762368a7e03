/*
 * Models an MR resource record whose data is one domain name, the new mailbox, after the common
 * fields that ResourceRecord handles. The name is read from the shared cursor and written after
 * the base bytes.
 */
namespace MimeVex.Common.Dns
{
    using System.IO;
    using System.Text;
    public class MRRecord : ResourceRecord
    {
        private DnsName newMailboxName;
        public MRRecord()
        {
        }
        /// <summary>
        /// The name starts at the index the base constructor left, and DnsName receives index and
        /// count by reference.
        /// </summary>
        public MRRecord(byte[] bytes, ref int index, ref int count)
            : base(bytes, ref index, ref count)
        {
            this.newMailboxName = new DnsName(bytes, ref index, ref count);
        }
        /// <summary>
        /// NewMailboxName must be non-null, and the parameterless constructor leaves it null. The
        /// buffer is exactly the base bytes plus the name bytes.
        /// </summary>
        public override byte[] ToByteArray()
        {
            byte[] baseBytes = base.ToByteArray();
            byte[] newMailboxNameBytes = this.newMailboxName.ToByteArray();
            byte[] buffer = new byte[baseBytes.Length
                + newMailboxNameBytes.Length];
            Stream stream = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(stream);
            bw.Write(baseBytes);
            bw.Write(newMailboxNameBytes);
            bw.Close();
            return buffer;
        }
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("MR: {0}, newname={1}",
                base.ToString(),
                this.newMailboxName.ToString());
            return sb.ToString();
        }
        public DnsName NewMailboxName
        {
            get
            {
                return this.newMailboxName;
            }
            set
            {
                this.newMailboxName = value;
            }
        }
    }
}
