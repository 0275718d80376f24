/*
 * Converts between tag values and the raw bytes of device registers, sized in 16-bit words by
 * WordCount. Decode and Encode both work in big-endian internally. For little-endian devices the
 * bytes of the whole value are reversed, not swapped word by word, before reading or after
 * writing. Strings are the exception and are never reversed; their byte order only decides which
 * UTF-16 encoding Text picks.
 */
using System;
using System.Buffers.Binary;
using System.Linq;
using System.Text;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IO
{
    /// <summary>
    /// 变量值与寄存器字节的换算：数值按大端或小端（整个值），字符串为 Length 字节不倒序，
    /// 按 StringFormat（Hex 为十六进制文本，Unicode 为与字节序相同的 UTF-16，其余 ASCII）
    /// </summary>
    internal static class WordCodec
    {
        /// <summary>
        /// 变量所占的字数（字符串为 Length 字节）
        /// </summary>
        internal static int WordCount(IIOTag tag)
        {
            switch (tag.Address.DataType)
            {
                case DataType.Int32:
                case DataType.UInt32:
                case DataType.Float:
                    return 2;
                case DataType.Int64:
                case DataType.ULong:
                case DataType.Double:
                    return 4;
                case DataType.String:
                    // Strings round up to whole words: Length 5 gives 3 words, and a Length of 0
                    // or less still reserves one word.
                    return Math.Max(1, (tag.Address.Length + 1) / 2);
                default:
                    return 1;
            }
        }

        private static Encoding Text(StringFormat format, bool bigEndian)
        {
            return format != StringFormat.Unicode ? Encoding.ASCII : bigEndian ? Encoding.BigEndianUnicode : Encoding.Unicode;
        }

        /// <summary>
        /// 布尔变量按 Int16 取值
        /// </summary>
        internal static object Decode(IIOTag tag, byte[] data, bool bigEndian, StringFormat format)
        {
            if (tag.Address.DataType == DataType.String)
            {
                // A positive Length caps the bytes taken, otherwise the whole buffer is decoded;
                // trailing zero characters are trimmed from text so padding does not appear, while
                // Hex output is uppercase and untrimmed.
                var bytes = data.Take(tag.Address.Length > 0 ? tag.Address.Length : data.Length).ToArray();
                return format == StringFormat.Hex ? Convert.ToHexString(bytes) : Text(format, bigEndian).GetString(bytes).TrimEnd('\0');
            }
            // Example: an Int32 read little-endian as 78 56 34 12 is reversed to 12 34 56 78 and
            // yields 0x12345678; big-endian data is read from its start as it is.
            var value = bigEndian ? data : data.Take(WordCount(tag) * 2).Reverse().ToArray();
            switch (tag.Address.DataType)
            {
                case DataType.Int32: return BinaryPrimitives.ReadInt32BigEndian(value);
                case DataType.UInt32: return BinaryPrimitives.ReadUInt32BigEndian(value);
                case DataType.Float: return BinaryPrimitives.ReadSingleBigEndian(value);
                case DataType.Int64: return BinaryPrimitives.ReadInt64BigEndian(value);
                case DataType.ULong: return BinaryPrimitives.ReadUInt64BigEndian(value);
                case DataType.Double: return BinaryPrimitives.ReadDoubleBigEndian(value);
                case DataType.UInt16: return BinaryPrimitives.ReadUInt16BigEndian(value);
                default: return BinaryPrimitives.ReadInt16BigEndian(value);
            }
        }

        internal static byte[] Encode(IIOTag tag, object value, bool bigEndian, StringFormat format)
        {
            var type = IOAddress.ConvertToType(tag.Address.DataType);
            // Types with no word form of their own (object, sbyte, byte) are converted as Int16,
            // so they take one word.
            var v = IOAddress.ChangeType(value, type == typeof(object) || type == typeof(sbyte) || type == typeof(byte) ? typeof(short) : type);
            var data = new byte[WordCount(tag) * 2];
            switch (v)
            {
                case int i: BinaryPrimitives.WriteInt32BigEndian(data, i); break;
                case uint u: BinaryPrimitives.WriteUInt32BigEndian(data, u); break;
                case float f: BinaryPrimitives.WriteSingleBigEndian(data, f); break;
                case long l: BinaryPrimitives.WriteInt64BigEndian(data, l); break;
                case ulong ul: BinaryPrimitives.WriteUInt64BigEndian(data, ul); break;
                case double d: BinaryPrimitives.WriteDoubleBigEndian(data, d); break;
                case ushort us: BinaryPrimitives.WriteUInt16BigEndian(data, us); break;
                case string s:
                    // String bytes are copied into the zeroed word buffer, cut off when longer and
                    // zero-padded when shorter, and returned before the reversal below;
                    // Convert.FromHexString throws on odd-length or non-hex text.
                    var text = format == StringFormat.Hex ? Convert.FromHexString(s) : Text(format, bigEndian).GetBytes(s);
                    Array.Copy(text, data, Math.Min(text.Length, data.Length));
                    return data;
                default: BinaryPrimitives.WriteInt16BigEndian(data, Convert.ToInt16(v)); break;
            }
            if (!bigEndian)
            {
                Array.Reverse(data);
            }
            return data;
        }
    }
}
