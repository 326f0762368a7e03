namespace MimeVex.Common.Dns
{
    using System.Text;
    /// <summary>
    /// A domain name. On the wire it is a run of length-prefixed labels ended by a zero byte, or
    /// ended by a two-byte compression pointer to an earlier name in the same message.
    /// </summary>
    public class DnsName
    {
        private string name;
        public DnsName()
        {
        }
        public DnsName(string name)
        {
            this.name = name;
        }
        /// <summary>
        /// bytes must hold the whole message, since pointers count from its first byte. index and
        /// count move only past the bytes of this name: up to its zero byte or its first pointer.
        /// </summary>
        public DnsName(byte[] bytes, ref int index, ref int count)
        {
            var sb = new StringBuilder();
            int position = index;
            bool jumped = false;
            while (true)
            {
                int length = bytes[position];
                if ((length & 0xC0) == 0xC0)
                {
                    if (!jumped)
                    {
                        index += 2;
                        count -= 2;
                    }
                    jumped = true;
                    position = ((length & 0x3F) << 8) | bytes[position + 1];
                    continue;
                }
                // A length byte that is neither a label (below 64) nor a pointer ends the name, as
                // the zero byte does.
                int size = length < 64 ? length : 0;
                if (!jumped)
                {
                    index += size + 1;
                    count -= size + 1;
                }
                if (size == 0)
                {
                    break;
                }
                if (sb.Length > 0)
                {
                    sb.Append('.');
                }
                sb.Append(Encoding.ASCII.GetString(bytes, position + 1, size));
                position += size + 1;
            }
            this.name = sb.ToString();
        }
        /// <summary>
        /// Each dot-separated label with its length byte, then the zero byte; no compression.
        /// </summary>
        public byte[] ToByteArray()
        {
            var bytes = new System.Collections.Generic.List<byte>();
            foreach (string label in (this.name ?? "").Split('.'))
            {
                if (label.Length == 0)
                {
                    continue;
                }
                bytes.Add((byte)label.Length);
                bytes.AddRange(Encoding.ASCII.GetBytes(label));
            }
            bytes.Add(0);
            return bytes.ToArray();
        }
        public override string ToString()
        {
            return this.name;
        }
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }
    }
}
