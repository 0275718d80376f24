/*
 * Frames packages on a stream as a 9-byte header followed by the body. The header holds the
 * little-endian body length, one type byte and a little-endian id. Write builds the whole frame in
 * one array and writes it under the caller's lock, so concurrent senders cannot interleave bytes.
 * ReadAsync returns null when the stream ends cleanly or when a length falls outside 0 to
 * MaxBodyLength.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.SuperSocket.Message;
using ZALVIRIO.SCADA.SuperSocket.Rpc.Enums;

namespace ZALVIRIO.SCADA.SuperSocket
{
    /// <summary>
    /// 数据包的读写：[长度:4][类型:1][编号:4][内容]
    /// </summary>
    internal static class Package
    {
        private const int HeaderLength = 9;

        /// <summary>
        /// 单个数据包内容的上限，超过即视为错误的数据流
        /// </summary>
        private const int MaxBodyLength = 64 * 1024 * 1024;

        internal static void Write(Stream stream, object sendLock, PackageType type, int id, byte[] body)
        {
            // A null body is sent as an empty one; for example a HeartBeat frame is just the 9
            // header bytes with length 0.
            body = body ?? Array.Empty<byte>();
            var package = new byte[HeaderLength + body.Length];
            BinaryPrimitives.WriteInt32LittleEndian(package, body.Length);
            package[4] = (byte)type;
            BinaryPrimitives.WriteInt32LittleEndian(package.AsSpan(5), id);
            body.CopyTo(package, HeaderLength);
            lock (sendLock)
            {
                stream.Write(package, 0, package.Length);
            }
        }

        /// <summary>
        /// 读取一个数据包；连接已关闭或数据流错误时返回 null
        /// </summary>
        internal static async Task<AppMessage> ReadAsync(Stream stream)
        {
            var header = new byte[HeaderLength];
            // With throwOnEndOfStream set to false, getting fewer than 9 bytes means the peer
            // closed, and this is reported as null rather than as an exception.
            if (await stream.ReadAtLeastAsync(header, HeaderLength, false) < HeaderLength)
            {
                return null;
            }
            int length = BinaryPrimitives.ReadInt32LittleEndian(header);
            // Rejecting such a length keeps a corrupt header from causing an allocation of up to 2
            // GB.
            if (length < 0 || length > MaxBodyLength)
            {
                return null;
            }
            var body = new byte[length];
            // Unlike the header read, a short body throws EndOfStreamException.
            await stream.ReadExactlyAsync(body);
            return new AppMessage
            {
                Type = (PackageType)header[4],
                Id = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(5)),
                Datas = body
            };
        }
    }
}
