/*
 * Parses and rebuilds DNS A records: the base class handles the shared header fields, and this
 * class adds the four IPv4 address bytes that follow them.
 */
namespace MimeVex.Common.Dns
{
    using System.Net;
    using System.Text;
    /// <summary>
    /// Host address: after the common fields come the four bytes of an IPv4 address.
    /// </summary>
    public class ARecord : ResourceRecord
    {
        private const int AddressLength = 4;
        private byte[] address;
        public ARecord()
        {
        }
        /// <summary>
        /// The base constructor leaves index at the record data; the next four bytes are copied as
        /// the address, and index and count then move past them, so index ends just after the
        /// address.
        /// </summary>
        public ARecord(byte[] bytes, ref int index, ref int count)
            : base(bytes, ref index, ref count)
        {
            this.address = new byte[ARecord.AddressLength];
            System.Array.Copy(bytes, index, this.address, 0, ARecord.AddressLength);
            index += ARecord.AddressLength;
            count -= ARecord.AddressLength;
        }
        public override byte[] ToByteArray()
        {
            byte[] baseBytes = base.ToByteArray();
            byte[] buffer = new byte[baseBytes.Length + ARecord.AddressLength];
            baseBytes.CopyTo(buffer, 0);
            this.address.CopyTo(buffer, baseBytes.Length);
            return buffer;
        }
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("A: {0}, address={1}",
                base.ToString(),
                new IPAddress(this.address).ToString());
            return sb.ToString();
        }
        public byte[] Address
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
    }
}
