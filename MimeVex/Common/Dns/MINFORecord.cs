/*
 * Models an MINFO resource record whose data is two domain names, the responsible mailbox then the
 * error mailbox, after the common fields that ResourceRecord handles. The fields are declared in
 * the other order, but the parsing constructor and ToByteArray both use responsible first, so that
 * order is the one on the wire.
 */
namespace MimeVex.Common.Dns
{
    using System.IO;
    using System.Text;
    public class MINFORecord : ResourceRecord
    {
        private DnsName errorMailboxName;
        private DnsName responsibleMailboxName;
        public MINFORecord()
        {
        }
        /// <summary>
        /// The responsible name is read from where the base constructor left index, and the error
        /// name is read from wherever DnsName leaves the cursor after it; swapping these two lines
        /// would swap the meanings of the two fields.
        /// </summary>
        public MINFORecord(byte[] bytes, ref int index, ref int count)
            : base(bytes, ref index, ref count)
        {
            this.responsibleMailboxName = new DnsName(bytes, ref index, ref count);
            this.errorMailboxName = new DnsName(bytes, ref index, ref count);
        }
        /// <summary>
        /// Both names must be set first, since the parameterless constructor leaves them null. They
        /// are written in the same order the constructor reads them, directly after the base bytes.
        /// </summary>
        public override byte[] ToByteArray()
        {
            byte[] baseBytes = base.ToByteArray();
            byte[] responsibleMailboxNameBytes = this.responsibleMailboxName.ToByteArray();
            byte[] errorMailboxNameBytes = this.errorMailboxName.ToByteArray();
            byte[] buffer = new byte[baseBytes.Length
                + responsibleMailboxNameBytes.Length
                + errorMailboxNameBytes.Length];
            Stream stream = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(stream);
            bw.Write(baseBytes);
            bw.Write(responsibleMailboxNameBytes);
            bw.Write(errorMailboxNameBytes);
            bw.Close();
            return buffer;
        }
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("MINFO: {0}, rmailbx={1}, emailbx={2}",
                base.ToString(),
                this.responsibleMailboxName.ToString(),
                this.errorMailboxName.ToString());
            return sb.ToString();
        }
        public DnsName ErrorMailboxName
        {
            get
            {
                return this.errorMailboxName;
            }
            set
            {
                this.errorMailboxName = value;
            }
        }
        public DnsName ResponsibleMailboxName
        {
            get
            {
                return this.responsibleMailboxName;
            }
            set
            {
                this.responsibleMailboxName = value;
            }
        }
    }
}
