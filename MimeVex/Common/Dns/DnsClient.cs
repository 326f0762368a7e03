/*
 * Queries one DNS server over UDP and decodes its replies into DnsMessage objects. Send serializes
 * a message to the server's port 53, and Receive blocks for one datagram of up to 512 bytes,
 * within ReceiveTimeout, and passes it to Parse. Parse decodes the 12-byte header, then the
 * question, answer, authority and additional sections in wire order, all sharing one index and
 * count into the buffer.
 */
namespace MimeVex.Common.Dns
{
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    /// <summary>
    /// Sends DNS messages to one server over UDP port 53 and reads its replies.
    /// </summary>
    public class DnsClient
    {
        private const int DnsPort = 53;
        private const int MaxUdpLength = 512;
        private readonly IPEndPoint server;
        private readonly UdpClient udp = new UdpClient(AddressFamily.InterNetwork);
        public DnsClient(IPAddress serverAddress)
        {
            this.server = new IPEndPoint(serverAddress, DnsClient.DnsPort);
        }
        /// <summary>
        /// The IPv4 DNS servers of this machine's network configuration.
        /// </summary>
        public static IPAddress[] DnsServerList
        {
            get
            {
                // Addresses come from all adapters, IPv6 ones are skipped, and a server listed by
                // several adapters appears once, in first-seen order.
                var servers = new List<IPAddress>();
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (IPAddress address in adapter.GetIPProperties().DnsAddresses)
                    {
                        if (address.AddressFamily == AddressFamily.InterNetwork && !servers.Contains(address))
                        {
                            servers.Add(address);
                        }
                    }
                }
                return servers.ToArray();
            }
        }
        /// <summary>
        /// Milliseconds Receive waits for a reply.
        /// </summary>
        public int ReceiveTimeout
        {
            get
            {
                return this.udp.Client.ReceiveTimeout;
            }
            set
            {
                // Set on the underlying socket, this makes Receive throw a SocketException when no
                // datagram arrives in time; 0 waits without limit.
                this.udp.Client.ReceiveTimeout = value;
            }
        }
        public void Send(DnsMessage message)
        {
            byte[] bytes = message.ToByteArray();
            this.udp.Send(bytes, bytes.Length, this.server);
        }
        public DnsMessage Receive()
        {
            // length is the byte count actually received and bounds the parse.
            var buffer = new byte[DnsClient.MaxUdpLength];
            int length = this.udp.Client.Receive(buffer);
            return DnsClient.Parse(buffer, length);
        }
        /// <summary>
        /// The header goes into the message's own properties; questions and records are read by
        /// their parsing constructors.
        /// </summary>
        internal static DnsMessage Parse(byte[] bytes, int length)
        {
            var message = new DnsMessage();
            // The reader covers only the received bytes, so a reply shorter than the 12-byte
            // header throws EndOfStreamException.
            BinaryReader br = new BinaryReader(new MemoryStream(bytes, 0, length));
            message.Identifier = BigEndian.ReadUshort(br);
            // Flag bits from the top: QR, four OpCode bits, AA, TC, RD, RA, three reserved, four
            // RCODE bits. For example, 0x8180 is a response with RD and RA set, OpCode 0 and
            // ResponseCode 0.
            int flags = BigEndian.ReadUshort(br);
            message.Response = (flags & 0x8000) != 0;
            message.OpCode = (flags >> 11) & 0xF;
            message.AuthoritativeAnswer = (flags & 0x400) != 0;
            message.Truncation = (flags & 0x200) != 0;
            message.RecursionDesired = (flags & 0x100) != 0;
            message.RecursionAvailable = (flags & 0x80) != 0;
            message.ResponseCode = flags & 0xF;
            int questions = BigEndian.ReadUshort(br);
            int answers = BigEndian.ReadUshort(br);
            int authorities = BigEndian.ReadUshort(br);
            int additionals = BigEndian.ReadUshort(br);
            br.Close();
            // Questions start right after the 12-byte header, and index and count are passed by
            // reference through every section, so each parse resumes where the previous one
            // stopped.
            int index = 12;
            int count = length - index;
            for (int i = 0; i < questions; i++)
            {
                message.DnsQuestions.Add(new DnsQuestion(bytes, ref index, ref count));
            }
            // The header counts decide how many records each section takes.
            DnsClient.ReadRecords(message.AnswerResourceRecords, answers, bytes, ref index, ref count);
            DnsClient.ReadRecords(message.AuthorityResourceRecords, authorities, bytes, ref index, ref count);
            DnsClient.ReadRecords(message.AdditionalResourceRecords, additionals, bytes, ref index, ref count);
            return message;
        }
        /// <summary>
        /// Each record is read by the class of its type, then index moves to the end of its data
        /// by its data length, whatever that class consumed.
        /// </summary>
        private static void ReadRecords(IList records, int number, byte[] bytes, ref int index, ref int count)
        {
            for (int i = 0; i < number; i++)
            {
                // Copies of index and count let the header be read once to learn the type, without
                // moving the real position.
                int dataIndex = index;
                int dataCount = count;
                var header = new ResourceRecord(bytes, ref dataIndex, ref dataCount);
                ResourceRecord record;
                switch ((DnsQuestion.QTypes)header.Type)
                {
                    case DnsQuestion.QTypes.A: record = new ARecord(bytes, ref index, ref count); break;
                    case DnsQuestion.QTypes.MX: record = new MXRecord(bytes, ref index, ref count); break;
                    case DnsQuestion.QTypes.MB: record = new MBRecord(bytes, ref index, ref count); break;
                    case DnsQuestion.QTypes.MD: record = new MDRecord(bytes, ref index, ref count); break;
                    case DnsQuestion.QTypes.MF: record = new MFRecord(bytes, ref index, ref count); break;
                    case DnsQuestion.QTypes.MG: record = new MGRecord(bytes, ref index, ref count); break;
                    case DnsQuestion.QTypes.MR: record = new MRRecord(bytes, ref index, ref count); break;
                    case DnsQuestion.QTypes.MINFO: record = new MINFORecord(bytes, ref index, ref count); break;
                    case DnsQuestion.QTypes.HINFO: record = new HINFORecord(bytes, ref index, ref count); break;
                    case DnsQuestion.QTypes.ISDN: record = new ISDNRecord(bytes, ref index, ref count); break;
                    case DnsQuestion.QTypes.GPOS: record = new GPOSRecord(bytes, ref index, ref count); break;
                    case DnsQuestion.QTypes.KEY: record = new KEYRecord(bytes, ref index, ref count); break;
                    case DnsQuestion.QTypes.LOC: record = new LOCRecord(bytes, ref index, ref count); break;
                    // For unknown types the header-only object is kept; its data bytes are skipped
                    // by the realignment below.
                    default: record = header; break;
                }
                records.Add(record);
                // dataIndex now sits at the record data, so adding DataLength reaches the next
                // record whatever the type's class consumed: a header ending at offset 40 with
                // DataLength 4 puts index at 44.
                index = dataIndex + header.DataLength;
                count = dataCount - header.DataLength;
            }
        }
    }
}
