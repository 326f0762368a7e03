/*
 * Models an MF resource record whose data is one domain name, the mail agent, after the common
 * fields that ResourceRecord handles. The parsing constructor and ToByteArray both place the name
 * straight after the base portion.
 */
namespace MimeVex.Common.Dns
{
    using System.IO;
    using System.Text;
    public class MFRecord : ResourceRecord
    {
        private DnsName mailAgentName;
        public MFRecord()
        {
        }
        /// <summary>
        /// The name is read from the index the base constructor left behind, and index and count
        /// are passed on by reference.
        /// </summary>
        public MFRecord(byte[] bytes, ref int index, ref int count)
            : base(bytes, ref index, ref count)
        {
            this.mailAgentName = new DnsName(bytes, ref index, ref count);
        }
        /// <summary>
        /// Requires MailAgentName to be set, since it is null after the parameterless constructor.
        /// The output is the base bytes with the name bytes appended.
        /// </summary>
        public override byte[] ToByteArray()
        {
            byte[] baseBytes = base.ToByteArray();
            byte[] mailAgentNameBytes = this.mailAgentName.ToByteArray();
            byte[] buffer = new byte[baseBytes.Length
                + mailAgentNameBytes.Length];
            Stream stream = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(stream);
            bw.Write(baseBytes);
            bw.Write(mailAgentNameBytes);
            bw.Close();
            return buffer;
        }
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("MF: {0}, madname={1}",
                base.ToString(),
                this.mailAgentName.ToString());
            return sb.ToString();
        }
        public DnsName MailAgentName
        {
            get
            {
                return this.mailAgentName;
            }
            set
            {
                this.mailAgentName = value;
            }
        }
    }
}
