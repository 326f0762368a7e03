/*
 * Represents one question entry of a DNS message: a domain name followed by a 16-bit type and a
 * 16-bit class. It can be built from values or parsed from a byte array, where index and count
 * work as a cursor shared with the other parsers. After parsing, index points just past the
 * question and count is reduced by the same amount. ToByteArray writes the fields back in the same
 * order.
 */
namespace MimeVex.Common.Dns
{
    using System.IO;
    using System.Text;
    public class DnsQuestion
    {
        /// <summary>
        /// The fields are ushort, so these enums serve callers who cast them; ANY and ALL share the
        /// value 255.
        /// </summary>
        public enum QClasses
        {
            IN = 1,
            CS = 2,
            CH = 3,
            HS = 4,
            ANY = 255
        }
        public enum QTypes
        {
            A = 1,
            AAAA = 28,
            AFSDB = 18,
            ATMA = 34,
            CNAME = 5,
            GPOS = 27,
            HINFO = 13,
            ISDN = 20,
            IXFR = 251,
            KEY = 25,
            LOC = 29,
            MAILA = 254,
            MAILB = 253,
            AXFR = 252,
            MB = 7,
            MD = 3,
            MF = 4,
            MG = 8,
            MINFO = 14,
            MR = 9,
            MX = 15,
            NS = 2,
            NSAP = 22,
            NSAPPTR = 23,
            NULL = 10,
            NXT = 30,
            PTR = 12,
            PX = 26,
            RP = 17,
            RT = 21,
            SIG = 24,
            SOA = 6,
            SRV = 33,
            TKEY = 249,
            TSIG = 250,
            TXT = 16,
            WKS = 11,
            X25 = 19,
            ALL = 255
        }
        private const int QuestionTypeLength = 2;
        private const int QuestionClassLength = 2;
        private DnsName domainName;
        private ushort questionType;
        private ushort questionClass;
        /// <summary>
        /// Type and class stay 0 until they are set through the properties.
        /// </summary>
        public DnsQuestion()
        {
            this.domainName = new DnsName();
        }
        public DnsQuestion(string domainName,
            ushort questionType,
            ushort questionClass)
        {
            this.domainName = new DnsName(domainName);
            this.questionType = questionType;
            this.questionClass = questionClass;
        }
        /// <summary>
        /// DnsName receives index and count by reference and must leave them past the name, because
        /// type and class are read from the updated index. The reader only sees the remaining count
        /// bytes, and index and count then advance by the four bytes read.
        /// </summary>
        public DnsQuestion(byte[] bytes, ref int index, ref int count)
        {
            this.domainName = new DnsName(bytes, ref index, ref count);
            Stream stream = new MemoryStream(bytes, index, count);
            BinaryReader br = new BinaryReader(stream);
            this.questionType = BigEndian.ReadUshort(br);
            this.questionClass = BigEndian.ReadUshort(br);
            index += DnsQuestion.QuestionTypeLength
                + DnsQuestion.QuestionClassLength;
            count -= DnsQuestion.QuestionTypeLength
                + DnsQuestion.QuestionClassLength;
            br.Close();
        }
        public byte[] ToByteArray()
        {
            byte[] nameBytes = this.domainName.ToByteArray();
            // The encoded name plus two bytes each for type and class, exactly what is written
            // below.
            byte[] buffer = new byte[nameBytes.Length
                + DnsQuestion.QuestionTypeLength
                + DnsQuestion.QuestionClassLength];
            Stream stream = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(stream);
            bw.Write(nameBytes);
            BigEndian.Write(bw, this.questionType);
            BigEndian.Write(bw, this.questionClass);
            bw.Close();
            return buffer;
        }
        /// <summary>
        /// Type and class print as numbers, not enum names; for example, an MX question shows
        /// qtype=15.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("qname={0}, qtype={1}, qclass={2}",
                this.domainName.ToString(),
                this.questionType,
                this.questionClass);
            return sb.ToString();
        }
        public string DnsName
        {
            get
            {
                return this.domainName.Name;
            }
            set
            {
                this.domainName.Name = value;
            }
        }
        public ushort QuestionClass
        {
            get
            {
                return this.questionClass;
            }
            set
            {
                this.questionClass = value;
            }
        }
        public ushort QuestionType
        {
            get
            {
                return this.questionType;
            }
            set
            {
                this.questionType = value;
            }
        }
    }
}
