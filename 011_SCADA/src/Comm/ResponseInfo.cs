using System;
using System.Collections.Generic;

namespace SCADA.Comm
{
    public enum ResponseType
    {
        /// <summary>
        /// 长度未知: everything received so far is one frame.
        /// </summary>
        UnKnown,
        /// <summary>
        /// A header of Length bytes, followed by ComputeLengthFromData(header) more bytes.
        /// </summary>
        LengthAndUnknownLength,
    }

    /// <summary>
    /// 结束符(已被 ResponseInfo 取代)
    /// </summary>
    public class CommEndFlag
    {
    }

    /// <summary>
    /// Tells where a reply frame ends in the bytes received so far.
    /// </summary>
    public class ResponseInfo : IDisposable
    {
        public ResponseInfo(ResponseType responseType)
        {
            ResponseType = responseType;
        }

        public ResponseType ResponseType { get; set; }

        /// <summary>
        /// 报文头长度
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// Given the header (the first Length bytes), the number of bytes that follow it.
        /// </summary>
        public Func<List<byte>, int> ComputeLengthFromData { get; set; }

        /// <summary>
        /// The bytes CheckResponseInfo looks at.
        /// </summary>
        public List<byte> ReceiveBuffer { get; set; }

        /// <summary>
        /// True when ReceiveBuffer holds at least minLength bytes and a whole frame at its start;
        /// frameLength is then that frame's length. An empty or partial buffer gives false.
        /// </summary>
        public bool CheckResponseInfo(int minLength, out int frameLength)
        {
            frameLength = 0;
            var buffer = ReceiveBuffer;
            if (buffer == null || buffer.Count == 0 || buffer.Count < minLength)
            {
                return false;
            }
            if (ResponseType == ResponseType.LengthAndUnknownLength)
            {
                if (buffer.Count < Length)
                {
                    return false;
                }
                frameLength = Length + (ComputeLengthFromData?.Invoke(buffer.GetRange(0, Length)) ?? 0);
                return frameLength > 0 && buffer.Count >= frameLength;
            }
            frameLength = buffer.Count;
            return true;
        }

        /// <summary>
        /// A copy of the template without its buffer, so each session frames on its own.
        /// </summary>
        public ResponseInfo Clone()
        {
            var clone = (ResponseInfo)MemberwiseClone();
            clone.ReceiveBuffer = null;
            return clone;
        }

        public void Dispose()
        {
            ReceiveBuffer = null;
        }
    }
}
