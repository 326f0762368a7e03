/*
 * Builds and serializes a DNS message: a 16-bit identifier, a flags word packed into a
 * BitVector32, and four lists holding the questions and the answer, authority and additional
 * records. Callers fill the lists through the list properties and set flags through the typed
 * properties, each of which reads or writes one section of the shared flags value. ToByteArray
 * first serializes every question and record to size an exact buffer, then writes a fixed header
 * followed by the four sections in list order. ToString shows the same state as text, with
 * response-only or request-only flags chosen by the response bit.
 */
namespace MimeVex.Common.Dns
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.IO;
    using System.Text;
    /// <summary>
    /// The lists are untyped, but ToByteArray and ToString cast their entries to DnsQuestion or
    /// ResourceRecord, so an entry of any other type throws InvalidCastException there.
    /// </summary>
    public class DnsMessage
    {
        /// <summary>
        /// OpCode takes and returns a plain int, so callers cast these values; the opcode section
        /// has room for 0 to 15.
        /// </summary>
        public enum OpCodes
        {
            Query = 0,
            InverseQuery = 1,
            Status = 2,
            Unknown = 3,
            Notify = 4,
            Update = 5
        }
        /// <summary>
        /// Names for the codes GetResponseCodeString knows; 11 to 15 have no member, and because
        /// the responseCode section holds only 0 to 15, members 16 to 18 cannot be stored through
        /// ResponseCode.
        /// </summary>
        public enum ResponseCodes
        {
            NoError = 0,
            FormatError = 1,
            ServerFailure = 2,
            NameError = 3,
            NotImplemented = 4,
            Refused = 5,
            DnsNameShouldNotExist = 6,
            RecordSetShouldNotExist = 7,
            RecordSetDoesNotExist = 8,
            NotAuthoritativeForZone = 9,
            NameNotZone = 10,
            BadSignature = 16,
            BadKey = 17,
            BadTimestamp = 18
        }
        /// <summary>
        /// Six 16-bit fields: identifier, flags and the four section counts, written in that order
        /// by ToByteArray.
        /// </summary>
        private const int DnsHeaderLength = 12;
        /// <summary>
        /// Sections of the 16-bit flags word are static, so every instance shares the same layout
        /// and keeps its own bits in flags.
        /// </summary>
        private static readonly BitVector32.Section responseCode;
        private static readonly BitVector32.Section z;
        private static readonly BitVector32.Section recursionAvailable;
        private static readonly BitVector32.Section recursionDesired;
        private static readonly BitVector32.Section truncation;
        private static readonly BitVector32.Section authoritativeAnswer;
        private static readonly BitVector32.Section opCode;
        private static readonly BitVector32.Section response;
        /// <summary>
        /// Only the low 16 bits are used because the last section ends at bit 15, which is why
        /// ToByteArray can cast Data to ushort without losing flags.
        /// </summary>
        private BitVector32 flags;
        private IList dnsQuestions;
        private IList answerResourceRecords;
        private IList authorityResourceRecords;
        private IList additionalResourceRecords;
        private ushort identifier;
        /// <summary>
        /// Order matters here: each CreateSection call starts right after the section passed to it,
        /// so from bit 0 the layout is rcode (4 bits), z (3), ra, rd, tc, aa, opcode (4) and the
        /// response bit at 15. For example, a request with only RecursionDesired set has Data
        /// 0x0100, and setting Response adds 0x8000.
        /// </summary>
        static DnsMessage()
        {
            responseCode = BitVector32.CreateSection(15);
            z = BitVector32.CreateSection(7, responseCode);
            recursionAvailable = BitVector32.CreateSection(1, z);
            recursionDesired = BitVector32.CreateSection(1, recursionAvailable);
            truncation = BitVector32.CreateSection(1, recursionDesired);
            authoritativeAnswer = BitVector32.CreateSection(1, truncation);
            opCode = BitVector32.CreateSection(15, authoritativeAnswer);
            response = BitVector32.CreateSection(1, opCode);
        }
        /// <summary>
        /// All flags start at zero, so a new message is a request with opcode 0, rcode 0,
        /// identifier 0 and four empty lists.
        /// </summary>
        public DnsMessage()
        {
            this.flags = default(BitVector32);
            this.dnsQuestions = new ArrayList();
            this.answerResourceRecords = new ArrayList();
            this.authorityResourceRecords = new ArrayList();
            this.additionalResourceRecords = new ArrayList();
            Dns.ShowNagDialog();
        }
        /// <summary>
        /// Used only by ToString; a code with no case, such as 11, falls through to its decimal
        /// form "11".
        /// </summary>
        private static string GetResponseCodeString(int responseCode)
        {
            switch (responseCode)
            {
                case (int)ResponseCodes.NoError:
                    return "no error";
                case (int)ResponseCodes.FormatError:
                    return "format error";
                case (int)ResponseCodes.ServerFailure:
                    return "server failure";
                case (int)ResponseCodes.NameError:
                    return "name error";
                case (int)ResponseCodes.NotImplemented:
                    return "not implemented";
                case (int)ResponseCodes.Refused:
                    return "refused";
                case (int)ResponseCodes.DnsNameShouldNotExist:
                    return "DNS name should not exist";
                case (int)ResponseCodes.RecordSetShouldNotExist:
                    return "record set should not exist";
                case (int)ResponseCodes.RecordSetDoesNotExist:
                    return "record set does not exist";
                case (int)ResponseCodes.NotAuthoritativeForZone:
                    return "not authoritative for zone";
                case (int)ResponseCodes.NameNotZone:
                    return "name not zone";
                case (int)ResponseCodes.BadSignature:
                    return "bad signature";
                case (int)ResponseCodes.BadKey:
                    return "bad key";
                case (int)ResponseCodes.BadTimestamp:
                    return "bad time stamp";
                default:
                    return responseCode.ToString();
            }
        }
        /// <summary>
        /// Works in two passes: each question and record is turned into bytes and the lengths are
        /// added to the 12-byte header, then a buffer of exactly that size is filled. Derived
        /// classes may override it.
        /// </summary>
        public virtual byte[] ToByteArray()
        {
            int length = DnsMessage.DnsHeaderLength;
            // Bytes are kept per entry, so each entry's ToByteArray runs only once and the second
            // pass only copies.
            byte[][] questionBytes = new byte[this.dnsQuestions.Count][];
            for (int i = 0; i < this.dnsQuestions.Count; i++)
            {
                questionBytes[i] = ((DnsQuestion)this.dnsQuestions[i]).ToByteArray();
                length += questionBytes[i].Length;
            }
            byte[][] answerBytes = new byte[this.answerResourceRecords.Count][];
            for (int i = 0; i < this.answerResourceRecords.Count; i++)
            {
                answerBytes[i] = ((ResourceRecord)this.answerResourceRecords[i]).ToByteArray();
                length += answerBytes[i].Length;
            }
            byte[][] authorityBytes = new byte[this.authorityResourceRecords.Count][];
            for (int i = 0; i < this.authorityResourceRecords.Count; i++)
            {
                authorityBytes[i] = ((ResourceRecord)this.authorityResourceRecords[i]).ToByteArray();
                length += authorityBytes[i].Length;
            }
            byte[][] additionalBytes = new byte[this.additionalResourceRecords.Count][];
            for (int i = 0; i < this.additionalResourceRecords.Count; i++)
            {
                additionalBytes[i] = ((ResourceRecord)this.additionalResourceRecords[i]).ToByteArray();
                length += additionalBytes[i].Length;
            }
            // A MemoryStream over a fixed array cannot grow, so the computed length must match
            // what is written; writing past the end throws.
            byte[] buffer = new byte[length];
            Stream stream = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(stream);
            // The casts keep only the low 16 bits, so a count field can express at most 65535
            // entries.
            BigEndian.Write(bw, this.identifier);
            BigEndian.Write(bw, (ushort)this.flags.Data);
            BigEndian.Write(bw, (ushort)this.dnsQuestions.Count);
            BigEndian.Write(bw, (ushort)this.answerResourceRecords.Count);
            BigEndian.Write(bw, (ushort)this.authorityResourceRecords.Count);
            BigEndian.Write(bw, (ushort)this.additionalResourceRecords.Count);
            // Sections follow in the same order as the four counts above.
            foreach (byte[] writeValue in questionBytes)
            {
                bw.Write(writeValue);
            }
            foreach (byte[] writeValue in answerBytes)
            {
                bw.Write(writeValue);
            }
            foreach (byte[] writeValue in authorityBytes)
            {
                bw.Write(writeValue);
            }
            foreach (byte[] writeValue in additionalBytes)
            {
                bw.Write(writeValue);
            }
            // Closing the writer closes the stream too; the byte array stays usable and is
            // returned.
            bw.Close();
            return buffer;
        }
        /// <summary>
        /// Prints a header line, then one block per non-empty section. aa, tc, ra and rcode are
        /// shown only for responses and rd only for requests. Example: a request with id 7 and rd
        /// set starts "Request: id=7, opcode=0, rd=1".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            if (this.flags[response] == 1)
            {
                sb.Append("Response: ");
            }
            else
            {
                sb.Append("Request: ");
            }
            sb.AppendFormat("id={0}, opcode={1}",
                this.identifier,
                this.flags[opCode]);
            if (this.flags[response] == 1)
            {
                sb.AppendFormat(", aa={0}, tc={1}, ra={2}, rcode={3}",
                    this.flags[authoritativeAnswer],
                    this.flags[truncation],
                    this.flags[recursionAvailable],
                    GetResponseCodeString(this.flags[responseCode]));
            }
            else
            {
                sb.AppendFormat(", rd={0}",
                    this.flags[recursionDesired]);
            }
            sb.Append(Environment.NewLine);
            // An empty list prints nothing, not even its heading.
            if (this.dnsQuestions.Count > 0)
            {
                sb.Append(Environment.NewLine + "Questions" + Environment.NewLine);
                foreach (DnsQuestion question in this.dnsQuestions)
                {
                    sb.Append(question.ToString());
                    sb.Append(Environment.NewLine);
                }
            }
            if (this.answerResourceRecords.Count > 0)
            {
                sb.Append(Environment.NewLine + "Answer Records" + Environment.NewLine);
                foreach (ResourceRecord resourceRecord in this.answerResourceRecords)
                {
                    sb.Append(resourceRecord.ToString());
                    sb.Append(Environment.NewLine);
                }
            }
            if (this.authorityResourceRecords.Count > 0)
            {
                sb.Append(Environment.NewLine + "Authority Records" + Environment.NewLine);
                foreach (ResourceRecord resourceRecord in this.authorityResourceRecords)
                {
                    sb.Append(resourceRecord.ToString());
                    sb.Append(Environment.NewLine);
                }
            }
            if (this.additionalResourceRecords.Count > 0)
            {
                sb.Append(Environment.NewLine + "Additional Records" + Environment.NewLine);
                foreach (ResourceRecord resourceRecord in this.additionalResourceRecords)
                {
                    sb.Append(resourceRecord.ToString());
                    sb.Append(Environment.NewLine);
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// These properties return the live lists rather than copies, so adding to them changes
        /// what ToByteArray writes; without setters, the list objects stay the ones made by the
        /// constructor.
        /// </summary>
        public IList AdditionalResourceRecords
        {
            get
            {
                return this.additionalResourceRecords;
            }
        }
        public IList AnswerResourceRecords
        {
            get
            {
                return this.answerResourceRecords;
            }
        }
        /// <summary>
        /// Each bool property reads or writes one single-bit section, 1 for true and 0 for false,
        /// leaving the other bits of flags untouched.
        /// </summary>
        public bool AuthoritativeAnswer
        {
            get
            {
                return this.flags[authoritativeAnswer] == 1;
            }
            set
            {
                this.flags[authoritativeAnswer] = value ? 1 : 0;
            }
        }
        public IList AuthorityResourceRecords
        {
            get
            {
                return this.authorityResourceRecords;
            }
        }
        public IList DnsQuestions
        {
            get
            {
                return this.dnsQuestions;
            }
        }
        public ushort Identifier
        {
            get
            {
                return this.identifier;
            }
            set
            {
                this.identifier = value;
            }
        }
        /// <summary>
        /// Raw opcode section, 0 to 15; values from OpCodes can be cast in.
        /// </summary>
        public int OpCode
        {
            get
            {
                return this.flags[opCode];
            }
            set
            {
                this.flags[opCode] = value;
            }
        }
        public bool RecursionAvailable
        {
            get
            {
                return this.flags[recursionAvailable] == 1;
            }
            set
            {
                this.flags[recursionAvailable] = value ? 1 : 0;
            }
        }
        public bool RecursionDesired
        {
            get
            {
                return this.flags[recursionDesired] == 1;
            }
            set
            {
                this.flags[recursionDesired] = value ? 1 : 0;
            }
        }
        public bool Response
        {
            get
            {
                return this.flags[response] == 1;
            }
            set
            {
                this.flags[response] = value ? 1 : 0;
            }
        }
        /// <summary>
        /// Raw rcode section, 0 to 15; GetResponseCodeString turns it into text.
        /// </summary>
        public int ResponseCode
        {
            get
            {
                return this.flags[responseCode];
            }
            set
            {
                this.flags[responseCode] = value;
            }
        }
        public bool Truncation
        {
            get
            {
                return this.flags[truncation] == 1;
            }
            set
            {
                this.flags[truncation] = value ? 1 : 0;
            }
        }
    }
}
