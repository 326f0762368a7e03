/*
 * Models a LOC resource record using only the fields that ResourceRecord handles. Parsing reads
 * nothing after the base fields, leaving index and count as the base constructor set them, and
 * ToByteArray returns a copy of the base bytes.
 */
namespace MimeVex.Common.Dns
{
    using System.IO;
    using System.Text;
    internal class LOCRecord : ResourceRecord
    {
        public LOCRecord()
        {
        }
        public LOCRecord(byte[] bytes, ref int index, ref int count)
            : base(bytes, ref index, ref count)
        {
            Stream stream = new MemoryStream(bytes, index, count);
            BinaryReader br = new BinaryReader(stream);
            br.Close();
        }
        public override byte[] ToByteArray()
        {
            byte[] baseBytes = base.ToByteArray();
            byte[] buffer = new byte[baseBytes.Length];
            Stream stream = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(stream);
            bw.Write(baseBytes);
            bw.Close();
            return buffer;
        }
        /// <summary>
        /// The text is the base record's text with a "LOC:" label in front.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("LOC: {0}",
                base.ToString());
            return sb.ToString();
        }
    }
}
