/*
 * Models an MX resource record whose data is a 16-bit preference followed by the exchange domain
 * name, after the common fields that ResourceRecord handles. Parsing reads the preference through
 * a local reader, moves the shared cursor by hand and then hands it to DnsName. ToByteArray writes
 * the same three parts in the same order.
 */
namespace MimeVex.Common.Dns
{
    using System.IO;
    using System.Text;
    public class MXRecord : ResourceRecord
    {
        /// <summary>
        /// Used both to move the cursor after reading and to size the output buffer, so it must
        /// equal the bytes that BigEndian.ReadUshort consumes and BigEndian.Write produces.
        /// </summary>
        private const int PreferenceLength = 2;
        private ushort preference;
        private DnsName exchangeName;
        public MXRecord()
        {
        }
        /// <summary>
        /// The reader's position is local to its MemoryStream, so index and count are advanced by
        /// PreferenceLength separately before the name is parsed. Example: if the base fields leave
        /// index 40 and count 20, the name is parsed from index 42 with 18 bytes left.
        /// </summary>
        public MXRecord(byte[] bytes, ref int index, ref int count)
            : base(bytes, ref index, ref count)
        {
            Stream stream = new MemoryStream(bytes, index, count);
            BinaryReader br = new BinaryReader(stream);
            this.preference = BigEndian.ReadUshort(br);
            index += MXRecord.PreferenceLength;
            count -= MXRecord.PreferenceLength;
            this.exchangeName = new DnsName(bytes, ref index, ref count);
            br.Close();
        }
        /// <summary>
        /// ExchangeName must be set, since the parameterless constructor leaves it null. The size
        /// is the base bytes, two bytes for the preference and the name bytes, in the order they
        /// are written.
        /// </summary>
        public override byte[] ToByteArray()
        {
            byte[] baseBytes = base.ToByteArray();
            byte[] exchangeNameBytes = this.exchangeName.ToByteArray();
            byte[] buffer = new byte[baseBytes.Length
                + MXRecord.PreferenceLength
                + exchangeNameBytes.Length];
            Stream stream = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(stream);
            bw.Write(baseBytes);
            BigEndian.Write(bw, this.preference);
            bw.Write(exchangeNameBytes);
            bw.Close();
            return buffer;
        }
        public override string ToString()
        {
            var sb = new StringBuilder();
            // The preference prints as a plain number, and the exchange name uses DnsName's own
            // text.
            sb.AppendFormat("MX: {0}, preference={1}, exchange={2}",
                base.ToString(),
                this.preference,
                this.exchangeName.ToString());
            return sb.ToString();
        }
        public DnsName ExchangeName
        {
            get
            {
                return this.exchangeName;
            }
            set
            {
                this.exchangeName = value;
            }
        }
        public ushort Preference
        {
            get
            {
                return this.preference;
            }
            set
            {
                this.preference = value;
            }
        }
    }
}
