/*
 * Models an HINFO resource record whose data is two length-prefixed strings, CPU type then OS
 * type, after the common fields that ResourceRecord handles. Parsing and serialization use the
 * same order, and DnsString advances the shared index and count cursor.
 */
namespace MimeVex.Common.Dns
{
    using System.IO;
    using System.Text;
    public class HINFORecord : ResourceRecord
    {
        private DnsString cpuType;
        private DnsString osType;
        public HINFORecord()
        {
        }
        /// <summary>
        /// The CPU string is read from where the base constructor left index, and the OS string
        /// starts right after it.
        /// </summary>
        public HINFORecord(byte[] bytes, ref int index, ref int count)
            : base(bytes, ref index, ref count)
        {
            this.cpuType = new DnsString(bytes, ref index, ref count);
            this.osType = new DnsString(bytes, ref index, ref count);
        }
        /// <summary>
        /// Both strings must be set first: a record made with the parameterless constructor holds
        /// null for each, and that throws NullReferenceException here. The output is the base
        /// bytes, then the CPU string, then the OS string.
        /// </summary>
        public override byte[] ToByteArray()
        {
            byte[] baseBytes = base.ToByteArray();
            byte[] cpuTypeBytes = this.cpuType.ToByteArray();
            byte[] osTypeBytes = this.osType.ToByteArray();
            byte[] buffer = new byte[baseBytes.Length
                + cpuTypeBytes.Length
                + osTypeBytes.Length];
            Stream stream = new MemoryStream(buffer);
            BinaryWriter bw = new BinaryWriter(stream);
            bw.Write(baseBytes);
            bw.Write(cpuTypeBytes);
            bw.Write(osTypeBytes);
            bw.Close();
            return buffer;
        }
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("HINFO: {0}, cpu={1}, os={2}",
                base.ToString(),
                this.cpuType.ToString(),
                this.osType.ToString());
            return sb.ToString();
        }
        public DnsString CpuType
        {
            get
            {
                return this.cpuType;
            }
            set
            {
                this.cpuType = value;
            }
        }
        public DnsString OsType
        {
            get
            {
                return this.osType;
            }
            set
            {
                this.osType = value;
            }
        }
    }
}
