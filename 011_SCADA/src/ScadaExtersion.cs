using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SCADA
{
    /// <summary>
    /// Trace output shared by the drivers and links.
    /// </summary>
    public static class ScadaExtersion
    {
        public static void PrintDebugLine(string msg)
        {
            Debug.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {msg}");
        }

        public static void PrintTraceLine(string msg)
        {
            Trace.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {msg}");
        }

        public static void PrintTraceError(string msg)
        {
            Trace.TraceError($"{DateTime.Now:HH:mm:ss.fff} {msg}");
        }

        public static void Print(this Exception ex)
        {
            PrintTraceError(ex?.ToString());
        }
    }

    public static class BitHelper
    {
        /// <summary>
        /// 置位 bit 位(0 为最低位)
        /// </summary>
        public static int SetBit(int value, int bit)
        {
            return value | (1 << bit);
        }

        /// <summary>
        /// 复位 bit 位(0 为最低位)
        /// </summary>
        public static int ReSetBit(int value, int bit)
        {
            return value & ~(1 << bit);
        }
    }

    public static class ListExtersion
    {
        /// <summary>
        /// Takes count items from index out of the list and returns them.
        /// </summary>
        public static List<T> GetAndRemoveRange<T>(this List<T> list, int index, int count)
        {
            var range = list.GetRange(index, count);
            list.RemoveRange(index, count);
            return range;
        }

        /// <summary>
        /// 累加和校验: the sum of all bytes modulo 256.
        /// </summary>
        public static byte CheckSum(this IEnumerable<byte> bytes)
        {
            byte sum = 0;
            foreach (var b in bytes)
            {
                sum += b;
            }
            return sum;
        }
    }
}
