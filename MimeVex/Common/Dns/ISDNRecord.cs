/*
 * Models an ISDN resource record whose data is two length-prefixed strings, the address then the
 * subaddress, after the common fields that ResourceRecord handles. Parsing and serialization use
 * the same order, and DnsString advances the shared index and count cursor.
 */
namespace MimeVex.Common.Dns
{
    using System.IO;
    using System.Text;
    internal class ISDNRecord : ResourceRecord
    {
        private DnsString address;
        private DnsString subAddress;
        public ISDNRecord()
        {
        }
        /// <summary>
        /// The address is read from where the base constructor left index, and the subaddress
        /// follows it directly.
        /// </summary>
        public ISDNRecord(byte[] bytes, ref int index, ref int count)
            : base(bytes, ref index, ref count)
        {
            this.address = new DnsString(bytes, ref index, ref count);
            this.subAddress = new DnsString(bytes, ref index, ref count);
        }
        /// <summary>
        /// Address and SubAddress must both be set first, because the parameterless constructor
        /// leaves them null and this method would throw. The buffer is sized to the three parts
        /// written in sequence.
        /// </summary>
        public override byte[] ToByteArray()
        {
            byte[] baseBytes = base.ToByteArray();
            byte[] addressBytes = this.address.ToByteArray();
            byte[] subAddressBytes = this.subAddress.ToByteArray();
            byte[] buffer = new byte[baseBytes.Length
                + addressBytes.Length
                + subAddressBytes.Length];
            Stream stream = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(stream);
            bw.Write(baseBytes);
            bw.Write(addressBytes);
            bw.Write(subAddressBytes);
            bw.Close();
            return buffer;
        }
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("ISDN: {0}, ISDN-address={1}, sa={2}",
                base.ToString(),
                this.address.ToString(),
                this.subAddress.ToString());
            return sb.ToString();
        }
        public DnsString Address
        {
            get
            {
                return this.address;
            }
            set
            {
                this.address = value;
            }
        }
        public DnsString SubAddress
        {
            get
            {
                return this.subAddress;
            }
            set
            {
                this.subAddress = value;
            }
        }
    }
}
