/*
 * Reads and writes DNS integers most significant byte first, building 32-bit values from two
 * 16-bit halves.
 */
namespace MimeVex.Common.Dns
{
    using System.IO;
    /// <summary>
    /// Network byte order for the 16- and 32-bit fields of DNS messages.
    /// </summary>
    public class BigEndian
    {
        public static ushort ReadUshort(BinaryReader br)
        {
            // The operands of | are evaluated left to right, so the first byte read becomes the
            // high byte: 0x01 then 0x02 gives 0x0102.
            return (ushort)((br.ReadByte() << 8) | br.ReadByte());
        }
        public static uint ReadUint(BinaryReader br)
        {
            return ((uint)ReadUshort(br) << 16) | ReadUshort(br);
        }
        public static void Write(BinaryWriter bw, ushort value)
        {
            bw.Write((byte)(value >> 8));
            bw.Write((byte)value);
        }
        public static void Write(BinaryWriter bw, uint value)
        {
            Write(bw, (ushort)(value >> 16));
            Write(bw, (ushort)value);
        }
    }
}
