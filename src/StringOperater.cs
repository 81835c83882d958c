using System;
using System.Linq;
using System.Text;

namespace Infrastructure.Services
{
    /// <summary>
    /// Hex text and Modbus RTU frame helpers for the serial services.
    /// </summary>
    public class StringOperater
    {
        public static readonly StringOperater Instance = new StringOperater();

        /// <summary>
        /// Turns a frame written as hex bytes ("05 03 4E 21 00 06") into its bytes and appends the
        /// Modbus RTU CRC-16, low byte first.
        /// </summary>
        public byte[] GenerateCRCB(string frame)
        {
            var bytes = StrToHexByte(frame);
            ushort crc = 0xFFFF;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var i = 0; i < 8; i++)
                {
                    crc = (crc & 1) == 1 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return bytes.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }

        /// <summary>
        /// Takes the registers out of a read-holding-registers reply (address, function code, byte
        /// count, two bytes a register high byte first, CRC) as four hex digits each.
        /// </summary>
        public string[] OriginalBytesToDataArray(byte[] reply, int dataLength)
        {
            return Enumerable.Range(0, dataLength).Select(i => reply[3 + i * 2].ToString("X2") + reply[4 + i * 2].ToString("X2")).ToArray();
        }

        /// <summary>
        /// Joins the texts of the bits set in a register given as four hex digits, bit 0 first.
        /// </summary>
        public string AnalyBitMessage(string word, string[] texts)
        {
            var value = Convert.ToUInt16(word, 16);
            var sb = new StringBuilder();
            for (var bit = 0; bit < texts.Length; bit++)
            {
                if ((value >> bit & 1) == 1)
                {
                    sb.Append(texts[bit]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Turns hex text, spaces allowed, into its bytes.
        /// </summary>
        public byte[] StrToHexByte(string hex)
        {
            hex = hex.Replace(" ", "");
            return Enumerable.Range(0, (hex.Length + 1) / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}
