/*
 * Reads and writes a length-prefixed ASCII string: one length byte followed by that many
 * characters. The parsing constructor moves the shared index and count cursor past both.
 */
namespace MimeVex.Common.Dns
{
    using System.IO;
    using System.Text;
    public class DnsString
    {
        private string text;
        public DnsString()
        {
        }
        /// <summary>
        /// The reader supplies only the length byte; the text is decoded straight from bytes at the
        /// advanced index. For a length byte of 3, index grows by 4 and count shrinks by 4.
        /// </summary>
        public DnsString(byte[] bytes, ref int index, ref int count)
        {
            Stream stream = new MemoryStream(bytes, index, count);
            BinaryReader br = new BinaryReader(stream);
            int length = br.ReadByte();
            index++;
            count--;
            // The length is checked against what remains after the length byte, so data that runs
            // past the available bytes throws EndOfStreamException before any decoding.
            if (length > count)
            {
                br.Close();
                throw new EndOfStreamException();
            }
            this.text = Encoding.ASCII.GetString(bytes, index, length);
            index += length;
            count -= length;
            br.Close();
        }
        public byte[] ToByteArray()
        {
            // One byte for the length plus one per character. A null text writes a single zero
            // byte, which the parsing constructor reads back as an empty string.
            int length = 1;
            if (this.text != null)
            {
                length += this.text.Length;
            }
            byte[] buffer = new byte[length];
            Stream stream = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(stream);
            if (this.text != null)
            {
                bw.Write((byte)this.text.Length);
                bw.Write(Encoding.ASCII.GetBytes(this.text));
            }
            else
            {
                bw.Write((byte)0);
            }
            bw.Close();
            return buffer;
        }
        public override string ToString()
        {
            return this.text;
        }
        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                this.text = value;
            }
        }
    }
}
