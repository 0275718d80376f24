/*
 * Maps Delta PLC areas onto Modbus addresses and runs reads and writes as Modbus requests. A
 * scan's blocks come from BaseProtocol packing, are split where the DVP map jumps, and reach
 * SendCmd, which maps the area address, builds and caches the PDU and wraps it in an MBAP header.
 * The request goes straight out over TCP, or through ReadSerial, which turns it into an RTU or
 * ASCII frame and turns the reply back into TCP form. DVPMessage checks the reply against the
 * request and decodes the values; WriteReg sends values prepared by the GetWriteByte overloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SCADA.Comm;

namespace SCADA.Drive.Delta
{
    /// <summary>
    /// 台达 CPU 系列
    /// </summary>
    public enum DVPTypes
    {
        /// <summary>
        /// The first member, so DVPType is DVP unless a subclass sets it.
        /// </summary>
        DVP,
        AH500,
    }

    /// <summary>
    /// 报文格式: Modbus TCP, or RTU / ASCII over a serial line
    /// </summary>
    public enum DVPFrames
    {
        /// <summary>
        /// The first member, so a new driver frames as Modbus TCP until Frame is set.
        /// </summary>
        TCP,
        RTU,
        ASCII,
    }

    /// <summary>
    /// 台达软元件
    /// </summary>
    public enum DVPAddressType
    {
        X,
        Y,
        M,
        S,
        T,
        C,
        D,
        SM,
        SR,
        E,
    }

    /// <summary>
    /// Delta PLCs over Modbus TCP, RTU or ASCII (Frame). Each area maps to a Modbus address block
    /// of the CPU series; bit areas are read with function 01 (the DVP inputs X with 02) and written
    /// with 05/15, word areas with 03 and 06/16. The unit id is the device address.
    /// </summary>
    public class DVPTcp : BaseProtocol
    {
        /// <summary>
        /// Modbus start address of each area, per CPU series.
        /// </summary>
        private static readonly Dictionary<DVPTypes, Dictionary<string, int>> ModbusStart = new Dictionary<DVPTypes, Dictionary<string, int>>
        {
            {
                DVPTypes.DVP, new Dictionary<string, int>
                {
                    { DVPAddressType.S.ToString(), 0x0000 },
                    { DVPAddressType.X.ToString(), 0x0400 },
                    { DVPAddressType.Y.ToString(), 0x0500 },
                    { DVPAddressType.T.ToString(), 0x0600 },
                    { DVPAddressType.M.ToString(), 0x0800 },
                    { DVPAddressType.C.ToString(), 0x0E00 },
                    { DVPAddressType.D.ToString(), 0x1000 },
                }
            },
            {
                DVPTypes.AH500, new Dictionary<string, int>
                {
                    { DVPAddressType.SM.ToString(), 0x4000 },
                    { DVPAddressType.SR.ToString(), 0xC000 },
                    { DVPAddressType.E.ToString(), 0xFE00 },
                }
            },
        };

        /// <summary>
        /// DVP 的 M1536 起与 D4096 起在 Modbus 地址的另一段：区域、该段的首个地址与其 Modbus 起始地址
        /// </summary>
        private static readonly Dictionary<string, (int From, int Start)> DVPHighBlocks = new Dictionary<string, (int From, int Start)>
        {
            { DVPAddressType.M.ToString(), (1536, 0xB000) },
            { DVPAddressType.D.ToString(), (4096, 0x9000) },
        };

        /// <summary>
        /// Shared by every request of this driver; SendCmd increments it atomically and keeps its
        /// low 16 bits.
        /// </summary>
        private int transactionId;

        /// <summary>
        /// The DVP areas: X and Y numbered in octal, T and C read as their present values (C0~C199,
        /// the 16-bit counters), M0~4095 and D0~9999 over the two blocks of their Modbus map. A CPU series of
        /// its own (AH500) adds its own areas instead.
        /// </summary>
        public DVPTcp(IComm comm, int address) : base(comm, address)
        {
            // A subclass such as a series of its own skips the DVP areas and registers its own.
            if (GetType() != typeof(DVPTcp))
            {
                return;
            }
            RegAreas.Add(Area(DVPAddressType.X, "X0~17", "输入继电器(X)", RegDataType.Bit, AddressType.OCT, 255));
            RegAreas.Add(Area(DVPAddressType.Y, "Y0~17", "输出继电器(Y)", RegDataType.Bit, AddressType.OCT, 255));
            RegAreas.Add(Area(DVPAddressType.M, "M0~10", "辅助继电器(M)", RegDataType.Bit, AddressType.DEC, 4095));
            RegAreas.Add(Area(DVPAddressType.S, "S0~10", "步进继电器(S)", RegDataType.Bit, AddressType.DEC, 1023));
            RegAreas.Add(Area(DVPAddressType.T, "T0~10", "定时器当前值(T)", RegDataType.Word, AddressType.DEC, 255));
            RegAreas.Add(Area(DVPAddressType.C, "C0~10", "计数器当前值(C)", RegDataType.Word, AddressType.DEC, 199));
            RegAreas.Add(Area(DVPAddressType.D, "D0~10", "数据寄存器(D)", RegDataType.Word, AddressType.DEC, 9999));
        }

        /// <summary>
        /// Bit areas get a bit address width and word areas a 16-bit one; every area has one range,
        /// from 0 to max.
        /// </summary>
        private static RegArea Area(DVPAddressType type, string sample, string description, RegDataType dataType, AddressType addressType, int max)
        {
            return new RegArea
            {
                AreaName = type.ToString(),
                RegSample = sample,
                AreaDescription = description,
                AddressWidth = dataType == RegDataType.Bit ? AddressWidth.AddressLayoutBit : AddressWidth.AddressLayoutInt16,
                AddressType = addressType,
                RegDataType = dataType,
                FourByteSeq = FourByteSeq.CDAB,
                OCTByteSeq = OCTByteSeq.EFGHABCD,
                RegRanges = new List<RegRange> { new RegRange(0, max) },
            };
        }

        public DVPTypes DVPType { get; protected set; }

        public DVPFrames Frame { get; set; }

        /// <summary>
        /// Every requested name or range of a known area is listened.
        /// </summary>
        public override bool OnBeforeScan(List<string> regNames)
        {
            // The base call marks the packages as changed, so the next scan packs the listened
            // registers again.
            base.OnBeforeScan(regNames);
            // Names of unknown areas are skipped; GetRegisters expands a range such as "D0~10"
            // into its single registers.
            foreach (var name in regNames.Where(t => GetRegArea(t) != null))
            {
                foreach (var reg in GetRegisters(name))
                {
                    if (RegAnnotations.TryGetValue(reg.Key, out var annotation))
                    {
                        reg.Value.Comment = annotation;
                    }
                    AddVarToListenReg(reg.Key, reg.Value);
                }
            }
            return true;
        }

        /// <summary>
        /// A DVP block that reaches over M1535/M1536 or D4095/D4096 is read as two, one in each part of
        /// the Modbus map.
        /// </summary>
        protected override List<ListenPackage> GetRegsRange(Dictionary<string, RegInfo> regs)
        {
            // The base keeps this same list as ListenPackages, so the blocks split and added here
            // are also the ones each scan reads.
            var packages = base.GetRegsRange(regs);
            foreach (var package in packages.ToList())
            {
                // Example: a block from M1530 with Count 10 becomes M1530 with Count 6 and a new
                // block from M1536 with Count 1530 + 10 - 1536 = 4, each register going to the
                // block that holds its address.
                if (DVPType == DVPTypes.DVP && DVPHighBlocks.TryGetValue(package.RegArea.AreaName, out var high)
                    && package.StartAddress < high.From && package.StartAddress + package.Count > high.From)
                {
                    var upper = new ListenPackage { RegArea = package.RegArea, StartAddress = high.From, Count = package.StartAddress + package.Count - high.From };
                    upper.Regs.AddRange(package.Regs.Where(t => t.Address >= high.From));
                    package.Regs.RemoveAll(t => t.Address >= high.From);
                    package.Count = high.From - package.StartAddress;
                    packages.Add(upper);
                }
            }
            return packages;
        }

        protected override BaseMessage SendCmd(BaseCmd cmd)
        {
            // An area with no start address in the series table cannot be addressed, so it fails
            // like an unanswered command.
            if (Comm == null || !ModbusStart.TryGetValue(DVPType, out var starts)
                || !starts.TryGetValue(cmd.RegArea.AreaName, out int start))
            {
                return null;
            }
            if (cmd.Bytes == null)
            {
                // Built once per command and kept in cmd.Bytes. Example: D100 gives 0x1000 + 100 =
                // 0x1064, while D4100 lies in the high block and gives 0x9000 + 4100 - 4096 =
                // 0x9004.
                cmd.Bytes = BuildPdu(cmd, DVPType == DVPTypes.DVP && DVPHighBlocks.TryGetValue(cmd.RegArea.AreaName, out var high) && cmd.StartAddress >= high.From
                    ? high.Start + cmd.StartAddress - high.From : start + cmd.StartAddress);
            }
            // The mask keeps the id in 0..65535 even after the int counter wraps; 0x1234 is sent
            // as 0x12, 0x34.
            int tid = Interlocked.Increment(ref transactionId) & 0xFFFF;
            // The MBAP length counts the unit id plus the PDU: a 5-byte read PDU gives 6.
            int length = cmd.Bytes.Count + 1;
            // Protocol id 0, then the unit id, which is the device address.
            var frame = new List<byte> { (byte)(tid >> 8), (byte)tid, 0, 0, (byte)(length >> 8), (byte)length, (byte)DeviceAddress };
            frame.AddRange(cmd.Bytes);
            // For TCP the reply's 6-byte header ends in its own length field, so a header with
            // length 6 frames a reply of 6 + 6 = 12 bytes.
            var reply = Frame != DVPFrames.TCP ? ReadSerial(frame) : Comm.ReadBytes(frame, new ResponseInfo(ResponseType.LengthAndUnknownLength)
            {
                Length = 6,
                ComputeLengthFromData = data => data[4] << 8 | data[5]
            });
            if (reply == null)
            {
                return null;
            }
            // The request frame goes along so Decoding can compare ids and function code.
            var message = new DVPMessage(this, cmd, frame);
            try
            {
                message.Decoding(reply);
                return message;
            }
            catch (Exception ex)
            {
                // A bad reply is logged with the link info and returns null, so the scan counts it
                // as a failed read.
                Log?.Warn($"{Comm.CommInfo} {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// RTU sends the unit id and PDU with a CRC-16 (low byte first); ASCII sends them as hex
        /// text after ':' with an LRC, ended by CR LF. A reply whose check fails is no reply; a good
        /// one gets the request's MBAP header in front, as a TCP reply has.
        /// </summary>
        private List<byte> ReadSerial(List<byte> frame)
        {
            // Drops the 6 MBAP bytes and keeps the unit id and PDU, the part both serial frames
            // carry.
            var adu = frame.Skip(6).ToList();
            List<byte> reply;
            if (Frame == DVPFrames.RTU)
            {
                // BitConverter gives the CRC low byte first on a little-endian machine.
                adu.AddRange(BitConverter.GetBytes(Crc16(adu)));
                reply = Comm.ReadBytes(adu, new ResponseInfo(ResponseType.LengthAndUnknownLength)
                {
                    Length = 3,
                    ComputeLengthFromData = data => (data[1] & 0x80) != 0 ? 2 : data[1] <= 4 ? data[2] + 2 : 5
                });
                // A CRC run over a frame together with its own CRC gives 0 when the frame is
                // intact.
                if (reply == null || Crc16(reply) != 0)
                {
                    return null;
                }
                reply.RemoveRange(reply.Count - 2, 2);
            }
            else
            {
                // The LRC is the two's complement of the byte sum: bytes summing to 0x104 give
                // 0xFC.
                adu.Add((byte)-adu.Sum(t => t));
                // Reads two hex characters at index as one byte; index 3 is the function code and
                // 5 the next byte, after ':' and the unit id.
                int Hex(List<byte> chars, int index) => Convert.ToInt32(Encoding.ASCII.GetString(chars.GetRange(index, 2).ToArray()), 16);
                var text = Comm.ReadBytes(Encoding.ASCII.GetBytes(":" + Convert.ToHexString(adu.ToArray()) + "\r\n"), new ResponseInfo(ResponseType.LengthAndUnknownLength)
                {
                    Length = 7,
                    ComputeLengthFromData = data => (Hex(data, 3) & 0x80) != 0 ? 4 : Hex(data, 3) <= 4 ? Hex(data, 5) * 2 + 4 : 10
                });
                // Skips the leading ':' and drops CR LF, then turns the hex text into unit id, PDU
                // and LRC bytes.
                reply = text == null ? null : Convert.FromHexString(Encoding.ASCII.GetString(text.ToArray(), 1, text.Count - 3)).ToList();
                // Bytes plus their LRC sum to 0 modulo 256 when the frame is intact.
                if (reply == null || (byte)reply.Sum(t => t) != 0)
                {
                    return null;
                }
                reply.RemoveAt(reply.Count - 1);
            }
            // The request's transaction id and protocol id end up in front, so Decoding's id check
            // passes for serial replies as it does for TCP ones.
            return frame.Take(6).Concat(reply).ToList();
        }

        private static ushort Crc16(List<byte> bytes)
        {
            // Starts at 0xFFFF and shifts right with 0xA001, the bit-reversed form of the Modbus
            // polynomial.
            int crc = 0xFFFF;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1;
                }
            }
            return (ushort)crc;
        }

        private static List<byte> BuildPdu(BaseCmd cmd, int address)
        {
            bool bit = cmd.RegArea.RegDataType == RegDataType.Bit;
            var values = cmd.WriteValues;
            var pdu = new List<byte>();
            if (values == null)
            {
                // Word areas read with 03, the input area X with 02 and any other bit area with
                // 01.
                pdu.Add((byte)(!bit ? 0x03 : cmd.RegArea.AreaName == DVPAddressType.X.ToString() ? 0x02 : 0x01));
                pdu.AddRange(new[] { (byte)(address >> 8), (byte)address, (byte)(cmd.Count >> 8), (byte)cmd.Count });
            }
            else if (values.Length == 1)
            {
                // A single coil is written as 0xFF00 for on and 0 for off; a single word is sent
                // as it is.
                int value = bit ? (values[0] != 0 ? 0xFF00 : 0) : values[0];
                pdu.Add((byte)(bit ? 0x05 : 0x06));
                pdu.AddRange(new[] { (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value });
            }
            else
            {
                pdu.Add((byte)(bit ? 0x0F : 0x10));
                pdu.AddRange(new[] { (byte)(address >> 8), (byte)address, (byte)(values.Length >> 8), (byte)values.Length });
                if (bit)
                {
                    // Coils are packed low bit first, eight per byte: 10 values take 2 bytes and
                    // value 9 sets bit 1 of the second.
                    var bits = new byte[(values.Length + 7) / 8];
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (values[i] != 0)
                        {
                            bits[i / 8] |= (byte)(1 << (i % 8));
                        }
                    }
                    pdu.Add((byte)bits.Length);
                    pdu.AddRange(bits);
                }
                else
                {
                    // Two bytes per register, high byte first.
                    pdu.Add((byte)(values.Length * 2));
                    pdu.AddRange(values.SelectMany(t => new[] { (byte)(t >> 8), (byte)t }));
                }
            }
            return pdu;
        }

        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            var regArea = GetRegArea(regName);
            if (regArea == null || @params == null || @params.Length == 0)
            {
                return new ExecuteResult<bool>(false) { ErrorMessage = regName + " 寄存器地址格式不正确" };
            }
            var cmd = new BaseCmd
            {
                RegArea = regArea,
                StartAddress = GetRegRange(regName, regArea.AddressType).Min,
                Count = @params.Length,
                WriteValues = @params
            };
            // True only when the device answered with a reply that matched the request.
            return SendCmd(cmd) != null;
        }

        /// <summary>
        /// Numbers are written as they are; a string takes one word per two bytes, low byte first,
        /// padded with 0 to a whole word.
        /// </summary>
        public override List<int> GetWriteByte(RegInfo firstReg, Encoding encoding, object[] objs)
        {
            var values = new List<int>();
            foreach (var obj in objs)
            {
                if (obj is string text)
                {
                    // A string is encoded with the given encoding, or else the first register's
                    // own.
                    var bytes = (encoding ?? firstReg.GetEncoding()).GetBytes(text).ToList();
                    if (bytes.Count % 2 == 1)
                    {
                        bytes.Add(0);
                    }
                    for (int i = 0; i < bytes.Count; i += 2)
                    {
                        // "AB" gives 0x41 | 0x42 << 8 = 0x4241; "ABC" is padded and gives 0x4241
                        // and 0x0043.
                        values.Add(bytes[i] | bytes[i + 1] << 8);
                    }
                }
                else
                {
                    values.Add(Convert.ToInt32(obj));
                }
            }
            return values;
        }

        public override List<object> GetWriteByte(RegInfo reg, Encoding encoding, string value)
        {
            // "12" becomes the number 12; text that does not parse stays a string and is turned
            // into words by the other overload.
            return new List<object> { int.TryParse(value, out int number) ? number : value };
        }
    }

    /// <summary>
    /// A Modbus TCP reply: it must carry the request's transaction id, unit id and function code
    /// (an exception reply sets bit 7 of the function code).
    /// </summary>
    class DVPMessage : BaseMessage
    {
        private readonly BaseCmd cmd;
        private readonly List<byte> request;

        public DVPMessage(BaseProtocol protocol, BaseCmd cmd, List<byte> request) : base(protocol, cmd.RegArea)
        {
            this.cmd = cmd;
            this.request = request;
        }

        public override void Decoding(List<byte> responseMsg)
        {
            // At least 9 bytes: 6 MBAP bytes, unit id, function code and one more byte.
            // Transaction id and unit id must match the request.
            if (responseMsg.Count < 9 || responseMsg[0] != request[0] || responseMsg[1] != request[1] || responseMsg[6] != request[6])
            {
                throw new InvalidDataException("回复与请求不对应");
            }
            // A different function code means an exception reply, whose byte 8 is the exception
            // code.
            if (responseMsg[7] != request[7])
            {
                throw new InvalidDataException($"设备返回异常码 {responseMsg[8]}");
            }
            // A write reply only echoes, so nothing is decoded.
            if (cmd.WriteValues != null)
            {
                return;
            }
            for (int i = 0; i < cmd.Count; i++)
            {
                // Byte 8 is the byte count. Bits: value i=10 is bit 2 of byte 10. Words are read
                // high byte first as signed 16-bit, so 0xFFFF gives -1.
                Values[cmd.StartAddress + i] = request[7] <= 0x02
                    ? (responseMsg[9 + i / 8] >> (i % 8)) & 1
                    : (short)(responseMsg[9 + 2 * i] << 8 | responseMsg[10 + 2 * i]);
            }
        }
    }
}
