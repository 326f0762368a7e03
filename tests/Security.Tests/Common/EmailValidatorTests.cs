/*
 * Tests the DNS Connection of the EmailValidator namespace against the test name server on
 * Servers.DnsOtherPort. It covers MX and A answers and their text, a cache that ignores case, and
 * failover from a server that never answers. Asked counts MX queries in the name server's log
 * file, so the cache test needs that server to log its queries there.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using MimeVex.Common.EmailValidator.Communication;
using MimeVex.Common.EmailValidator.Dns;
using MimeVex.Common.EmailValidator.Exception;
using Xunit;
using DnsTypes = MimeVex.Common.Dns.DnsQuestion.QTypes;

namespace Security.Tests.Common
{
    public class EmailValidatorTests
    {
        [Fact]
        public void MxAnswersCarryPreferenceAndExchange()
        {
            var answers = new Connection(Servers.Dns, Servers.DnsOtherPort).GetRecords("mail.test", DnsTypes.MX).Cast<MailExchange>().OrderBy(m => m.GetPreference()).ToList();
            Assert.Equal(new[] { 10, 20 }, answers.Select(m => m.GetPreference()));
            Assert.Equal(new[] { "mx1.mail.test", "mx2.mail.test" }, answers.Select(m => m.GetExchange()));
            // TTL 3725 is written out as 1 hour, 2 minutes and 5 seconds (3600 + 120 + 5); the
            // text is compared exactly, trailing space included.
            Assert.Equal("Preference=10,Mail exchanger=mx1.mail.test,Name=mail.test,Class=IN,TTL=3725 (1 hour(s) 2 minutes(s) 5 second(s)) ", answers[0].ToString());
        }

        [Fact]
        public void AAnswersAreResourcesNamingTheRecord()
        {
            var answers = new Connection(Servers.Dns, Servers.DnsOtherPort).GetRecords("aonly.mail.test", DnsTypes.A);
            Assert.Equal(2, answers.Count);
            Assert.All(answers.Cast<Resource>(), r => Assert.StartsWith("Name=aonly.mail.test,Class=IN,TTL=3725 (1 hour(s) 2 minutes(s) 5 second(s))", r.ToString()));
        }

        private static int Asked(string name)
        {
            string log = File.ReadAllText("/tmp/security-tests/dnsmasq.log");
            // Counts the log lines for MX queries of exactly this name; the name is escaped so its
            // dots match only dots.
            return Regex.Matches(log, @"query\[MX\] " + Regex.Escape(name) + " from").Count;
        }

        [Fact]
        public void TheCacheAnswersARepeatedQuery()
        {
            var cached = new Connection(Servers.Dns, Servers.DnsOtherPort) { UseCache = true };
            var first = cached.GetRecords("mail.test", DnsTypes.MX);
            int asked = Asked("mail.test");
            // The second lookup differs only in case and must return the same list object, with no
            // new query in the log.
            Assert.Same(first, cached.GetRecords("MAIL.test", DnsTypes.MX));
            Assert.Equal(asked, Asked("mail.test"));

            var uncached = new Connection(Servers.Dns, Servers.DnsOtherPort);
            uncached.GetRecords("mail.test", DnsTypes.MX);
            uncached.GetRecords("mail.test", DnsTypes.MX);
            // Without UseCache each lookup reaches the server, adding two log lines.
            Assert.Equal(asked + 2, Asked("mail.test"));
        }

        [Fact]
        public void AServerThatNeverAnswersFailsTheQueryUnlessTheNextOneAnswers()
        {
            using (var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // The UDP socket is bound but never read, so no reply comes.
                var connection = new Connection("127.0.0.1", ((IPEndPoint)silent.Client.LocalEndPoint).Port);
                connection.SetTimeout(200);
                var clock = System.Diagnostics.Stopwatch.StartNew();
                Assert.Throws<DnsException>(() => connection.GetRecords("mail.test", DnsTypes.MX));
                // The failure must come no sooner than the 200 set by SetTimeout and within 2500
                // milliseconds on the stopwatch.
                Assert.InRange(clock.ElapsedMilliseconds, 200, 2500);
                var failover = new Connection("127.0.0.1", ((IPEndPoint)silent.Client.LocalEndPoint).Port);
                failover.AddServer(Servers.Dns, Servers.DnsOtherPort);
                failover.SetTimeout(200);
                // With a second server added, the query that times out on the first is answered by
                // the second with both MX records.
                Assert.Equal(2, failover.GetRecords("mail.test", DnsTypes.MX).Count);
            }
        }
    }
}
