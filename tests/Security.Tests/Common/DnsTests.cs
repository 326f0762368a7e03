/*
 * Tests the DNS code against the test name server at Servers.Dns and against hand-built wire
 * bytes. It covers mail server lookups through MailServer, a raw query and reply through
 * DnsClient, and DnsClient.Parse of replies whose records must write back the same bytes and text.
 * Record and Text lay out the hand-built resource records and character strings in DNS wire form.
 * The server's zone is expected to hold mail.test with two MX records and aonly.mail.test with A
 * records only, and none.mail.test must not exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MimeVex.Common.Dns;
using MimeVex.Common.EmailChecker;
using Xunit;

namespace Security.Tests.Common
{
    public class DnsTests
    {
        /// <summary>
        /// Passed as strings to the GetMailServerNames overload that takes server names;
        /// ADomainWithoutMxGivesItsAddresses uses the IPAddress overload.
        /// </summary>
        private static readonly string[] DnsServers = { Servers.Dns };

        [Fact]
        public void MailServerNamesComeMostPreferredFirst()
        {
            // The exact order is asserted, so the names must be sorted by MX preference, lowest
            // first: mx1 has 10 and mx2 has 20, as AReplyHoldsTheServersRecords shows.
            Assert.Equal(new[] { "mx1.mail.test", "mx2.mail.test" }, MailServer.GetMailServerNames(DnsServers, "mail.test", 5000));
        }

        [Fact]
        public void ADomainWithoutMxGivesItsAddresses()
        {
            string[] names = MailServer.GetMailServerNames(new[] { IPAddress.Parse(Servers.Dns) }, "aonly.mail.test", 5000);
            // With no MX record, the addresses of the A records stand in as the names; their order
            // is not fixed, so they are sorted before comparing.
            Assert.Equal(new[] { "127.0.0.7", "127.0.0.8" }, names.OrderBy(n => n));
        }

        [Fact]
        public void ANameThatDoesNotExistRaisesTheResponseCode()
        {
            // Response code 3 is the DNS name error for a domain that does not exist; it must
            // surface as an EmailCheckerException whose message carries the code.
            var e = Assert.Throws<EmailCheckerException>(() => MailServer.GetMailServerNames(DnsServers, "none.mail.test", 5000));
            Assert.Contains("error code 3", e.Message);
        }

        [Fact]
        public void TheServerListIsThisMachinesResolvers()
        {
            // Only the IPv4 nameserver lines of /etc/resolv.conf count, each taken once in file
            // order, so this test needs that file; the result must match DnsServerList element for
            // element.
            var configured = File.ReadAllLines("/etc/resolv.conf").Where(l => l.StartsWith("nameserver"))
                .Select(l => IPAddress.Parse(l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)[1]))
                .Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).Distinct();
            Assert.Equal(configured, DnsClient.DnsServerList);
        }

        [Fact]
        public void AReplyHoldsTheServersRecords()
        {
            var client = new DnsClient(IPAddress.Parse(Servers.Dns)) { ReceiveTimeout = 5000 };
            // RecursionDesired shows as rd=1 in the text, and a message without the response flag
            // prints as Request.
            var query = new DnsMessage { Identifier = 77, RecursionDesired = true };
            query.DnsQuestions.Add(new DnsQuestion("mail.test", (ushort)DnsQuestion.QTypes.MX, (ushort)DnsQuestion.QClasses.IN));
            Assert.StartsWith("Request: id=77, opcode=0, rd=1" + Environment.NewLine, query.ToString());
            client.Send(query);
            DnsMessage reply = client.Receive();
            Assert.True(reply.Response);
            // The reply must echo identifier 77 and the question, which ties it to this query.
            Assert.Equal(77, reply.Identifier);
            Assert.Equal("mail.test", ((DnsQuestion)reply.DnsQuestions[0]).DnsName);
            var mx = reply.AnswerResourceRecords.Cast<MXRecord>().OrderBy(r => r.Preference).ToList();
            Assert.Equal(new ushort[] { 10, 20 }, mx.Select(r => r.Preference));
            Assert.Equal("mx1.mail.test", mx[0].ExchangeName.Name);
            // The server is expected to put an exchange's address in the additional section; it is
            // compared as dotted text.
            Assert.Contains(reply.AdditionalResourceRecords.OfType<ARecord>(), a => new IPAddress(a.Address).ToString() == "127.0.0.1");
        }

        /// <summary>
        /// Lays out one resource record: the encoded name, the type as two bytes with a zero high
        /// byte, class 1 (IN), TTL 0x00000E10 (3600), then the data length as two bytes with a zero
        /// high byte, so data is limited to 255 bytes.
        /// </summary>
        private static byte[] Record(string name, DnsQuestion.QTypes type, params byte[] data)
        {
            var bytes = new List<byte>(new DnsName(name).ToByteArray());
            bytes.AddRange(new byte[] { 0, (byte)type, 0, 1, 0, 0, 0x0E, 0x10, 0, (byte)data.Length });
            bytes.AddRange(data);
            return bytes.ToArray();
        }

        /// <summary>
        /// Encodes each string as a DNS character string, a length byte followed by its ASCII
        /// bytes; Text("cpu", "os") gives 1+3+1+2 = 7 bytes.
        /// </summary>
        private static byte[] Text(params string[] texts)
        {
            return texts.SelectMany(t => new[] { (byte)t.Length }.Concat(Encoding.ASCII.GetBytes(t))).ToArray();
        }

        [Fact]
        public void ParsedRecordsWriteBackTheirWireBytesAndText()
        {
            byte[] name = new DnsName("m.test").ToByteArray();
            var records = new[]
            {
                Record("a.test", DnsQuestion.QTypes.A, 127, 0, 0, 9),
                Record("a.test", DnsQuestion.QTypes.MX, new byte[] { 0, 5 }.Concat(name).ToArray()),
                Record("a.test", DnsQuestion.QTypes.MB, name),
                Record("a.test", DnsQuestion.QTypes.MD, name),
                Record("a.test", DnsQuestion.QTypes.MF, name),
                Record("a.test", DnsQuestion.QTypes.MG, name),
                Record("a.test", DnsQuestion.QTypes.MR, name),
                Record("a.test", DnsQuestion.QTypes.MINFO, name.Concat(new DnsName("e.test").ToByteArray()).ToArray()),
                Record("a.test", DnsQuestion.QTypes.HINFO, Text("cpu", "os")),
                Record("a.test", DnsQuestion.QTypes.ISDN, Text("150862028003217", "004")),
                Record("a.test", DnsQuestion.QTypes.GPOS),
            };
            // Header: id 9, flags 0x8180 (response, recursion desired and available, rcode 0), one
            // question, records.Length answers, and no authority or additional records.
            var header = new byte[] { 0, 9, 0x81, 0x80, 0, 1, 0, (byte)records.Length, 0, 0, 0, 0 };
            var question = new DnsQuestion("a.test", (ushort)DnsQuestion.QTypes.ALL, (ushort)DnsQuestion.QClasses.IN).ToByteArray();
            byte[] wire = header.Concat(question).Concat(records.SelectMany(r => r)).ToArray();

            DnsMessage message = DnsClient.Parse(wire, wire.Length);
            // Writing the parsed message back must reproduce every input byte, so each record
            // class must keep its name, fields and data length as read.
            Assert.Equal(wire, message.ToByteArray());
            string[] lines = message.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("Response: id=9, opcode=0, aa=0, tc=0, ra=1, rcode=no error", lines[0]);
            Assert.Equal("qname=a.test, qtype=255, qclass=1", lines[2]);
            // Record lines follow in input order from index 4. In the MX line below, the data is 2
            // preference bytes plus the 8 bytes of m.test (1+1+1+4+1), giving rdlength=10; MINFO's
            // two names give 8+8 = 16.
            Assert.Equal("A: name=a.test, type=1, class=1, ttl=3600, rdlength=4, address=127.0.0.9", lines[4]);
            Assert.Equal("MX: name=a.test, type=15, class=1, ttl=3600, rdlength=10, preference=5, exchange=m.test", lines[5]);
            Assert.Equal("MINFO: name=a.test, type=14, class=1, ttl=3600, rdlength=16, rmailbx=m.test, emailbx=e.test", lines[11]);
            Assert.Equal("HINFO: name=a.test, type=13, class=1, ttl=3600, rdlength=7, cpu=cpu, os=os", lines[12]);
            // GPOS, the eleventh record, lands at index 14; it is built with no data, so
            // rdlength=0 and no fields follow.
            Assert.Equal("GPOS: name=a.test, type=27, class=1, ttl=3600, rdlength=0", lines[14]);
        }

        [Fact]
        public void CompressedNamesFollowPointersAndRecordsWithoutFieldsSkipTheirData()
        {
            // The answer's name points at the question's name (offset 12); the TXT data, which no
            // record class reads, is skipped by its length, so the A record after it is still read.
            var header = new byte[] { 0, 1, 0x81, 0x80, 0, 1, 0, 2, 0, 0, 0, 0 };
            var question = new DnsQuestion("a.test", 1, 1).ToByteArray();
            // TXT record: pointer name, type 16, class 1, TTL 1, data length 3, then three data
            // bytes.
            var txt = new byte[] { 0xC0, 12, 0, 16, 0, 1, 0, 0, 0, 1, 0, 3, 1, 2, 3 };
            // The A record's name is the label b followed by a pointer to offset 12, so it reads
            // b.a.test.
            var a = new byte[] { 1, (byte)'b', 0xC0, 12, 0, 1, 0, 1, 0, 0, 0, 1, 0, 4, 10, 0, 0, 1 };
            byte[] wire = header.Concat(question).Concat(txt).Concat(a).ToArray();
            DnsMessage message = DnsClient.Parse(wire, wire.Length);
            // A record of a type with no class of its own prints without a type prefix, showing
            // only the common fields.
            Assert.Equal("name=a.test, type=16, class=1, ttl=1, rdlength=3", message.AnswerResourceRecords[0].ToString());
            Assert.Equal("A: name=b.a.test, type=1, class=1, ttl=1, rdlength=4, address=10.0.0.1", message.AnswerResourceRecords[1].ToString());
        }
    }
}
