/*
 * Reads and writes the header that each DNS resource record begins with: an owner name followed by
 * ten fixed bytes of type, class, TTL and data length. Subclasses call the parsing constructor
 * first and read their data from where it stops, and take ToByteArray's header bytes before
 * appending their own.
 */
namespace MimeVex.Common.Dns
{
    using System.IO;
    using System.Text;
    /// <summary>
    /// The fields every record starts with: name, type, class, TTL and data length. Records of
    /// types without a class of their own are kept as plain ResourceRecord.
    /// </summary>
    public class ResourceRecord
    {
        /// <summary>
        /// Two bytes each of type, class and data length, plus four bytes of TTL, make the ten
        /// fixed bytes.
        /// </summary>
        private const int FixedLength = 10;
        private DnsName name;
        private ushort type;
        private ushort recordClass;
        private uint timeToLive;
        private ushort dataLength;
        public ResourceRecord()
        {
            this.name = new DnsName();
        }
        /// <summary>
        /// Reads the common fields and leaves index and count at the record data.
        /// </summary>
        public ResourceRecord(byte[] bytes, ref int index, ref int count)
        {
            this.name = new DnsName(bytes, ref index, ref count);
            // The stream starts at the fixed fields after the name, so the reads below need no
            // offset; index itself moves only once all of them are read.
            Stream stream = new MemoryStream(bytes, index, count);
            BinaryReader br = new BinaryReader(stream);
            this.type = BigEndian.ReadUshort(br);
            this.recordClass = BigEndian.ReadUshort(br);
            this.timeToLive = BigEndian.ReadUint(br);
            this.dataLength = BigEndian.ReadUshort(br);
            index += ResourceRecord.FixedLength;
            count -= ResourceRecord.FixedLength;
            br.Close();
        }
        public virtual byte[] ToByteArray()
        {
            byte[] nameBytes = this.name.ToByteArray();
            // The name is written uncompressed, so the result can be longer than the bytes it was
            // parsed from; dataLength is written as stored, not recomputed.
            byte[] buffer = new byte[nameBytes.Length + ResourceRecord.FixedLength];
            Stream stream = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(stream);
            bw.Write(nameBytes);
            BigEndian.Write(bw, this.type);
            BigEndian.Write(bw, this.recordClass);
            BigEndian.Write(bw, this.timeToLive);
            BigEndian.Write(bw, this.dataLength);
            bw.Close();
            return buffer;
        }
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("name={0}, type={1}, class={2}, ttl={3}, rdlength={4}",
                this.name.ToString(),
                this.type,
                this.recordClass,
                this.timeToLive,
                this.dataLength);
            return sb.ToString();
        }
        internal ushort Type
        {
            get
            {
                return this.type;
            }
        }
        internal ushort DataLength
        {
            get
            {
                return this.dataLength;
            }
        }
    }
}
