/*
 * Base for message bodies. Subclasses append items to a byte list with AddList and AddAscii, and
 * both write the item header through AddHeader. A list header carries the number of child items,
 * while an ASCII header carries the byte count.
 */
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.IO.SECSHelper
{
    /// <summary>
    /// SECS-II 消息体：Encoding 按 SEMI E5 的数据项格式编出消息体（不含消息头）
    /// </summary>
    public abstract class BaseSxFx
    {
        public abstract List<byte> Encoding();

        /// <summary>
        /// 列表项头：count 为子项个数
        /// </summary>
        protected static void AddList(List<byte> data, int count)
        {
            AddHeader(data, 0x00, count);
        }

        /// <summary>
        /// ASCII 数据项
        /// </summary>
        protected static void AddAscii(List<byte> data, string text)
        {
            var bytes = System.Text.Encoding.ASCII.GetBytes(text ?? string.Empty);
            AddHeader(data, 0x40, bytes.Length);
            data.AddRange(bytes);
        }

        /// <summary>
        /// 格式字节（格式码左移两位，低两位为长度字节数）后接大端长度
        /// </summary>
        private static void AddHeader(List<byte> data, byte format, int length)
        {
            // The header uses as few length bytes as fit: 200 takes one byte, 300 takes two (0x01,
            // 0x2C), and 70000 takes three.
            if (length <= 0xFF)
            {
                data.Add((byte)(format | 1));
            }
            else if (length <= 0xFFFF)
            {
                data.Add((byte)(format | 2));
                data.Add((byte)(length >> 8));
            }
            else
            {
                data.Add((byte)(format | 3));
                data.Add((byte)(length >> 16));
                data.Add((byte)(length >> 8));
            }
            // The low byte goes last, completing the big-endian length.
            data.Add((byte)length);
        }
    }
}
