using System;
using System.IO;
using System.Threading;
using Xunit;

// The mail tests share the servers' mailboxes, so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// Where tests/servers/start.sh runs the real servers, and the mailboxes they deliver to.
    /// </summary>
    internal static class Servers
    {
        public const string Dns = "127.0.0.2";
        public const int DnsOtherPort = 5353;
        public const string Mail = "127.0.0.1";
        public const int Pop3Port = 1110;
        public const int ImapPort = 1143;
        public const string Password = "secret";
        private const string MailRoot = "/tmp/security-tests/mail/example.test/";

        /// <summary>Removes every message of a test mailbox.</summary>
        public static void Empty(string user)
        {
            foreach (string folder in new[] { "new", "cur" })
                foreach (string file in Directory.GetFiles(MailRoot + user + "/" + folder)) File.Delete(file);
        }

        /// <summary>Waits for the given number of messages in a mailbox and returns their texts.</summary>
        public static string[] Delivered(string user, int number)
        {
            for (int i = 0; i < 100; i++)
            {
                string[] files = Directory.GetFiles(MailRoot + user + "/new");
                if (files.Length >= number)
                {
                    Array.Sort(files);
                    return Array.ConvertAll(files, File.ReadAllText);
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("no mail for " + user);
        }
    }
}
