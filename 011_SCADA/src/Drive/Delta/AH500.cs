/*
 * Declares drivers for Delta AH500 and AS-series PLCs on top of DVPTcp. They add only device
 * names, the DVP type and three register areas. AS200 inherits those areas unchanged and sets the
 * same AH500 type, so the two classes differ only in TargetDevice.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using SCADA.Attr;
using SCADA.Comm;

namespace SCADA.Drive.Delta
{
    /// <summary>
    /// Both classes default to a TCP link on port 502.
    /// </summary>
    [Company("台达(Delta)")]
    [DisplayName("台达AH500 CPU(TCP)")]
    [Description("此协议 支持台达 AH5xx CPU通信,默认端口 502")]
    [DefaultCommWay(typeof(TcpComm), Port = 502)]
    /// <summary>
    /// AH500 CPU
    /// </summary>
    public class AH500 : DVPTcp
    {
        /// <summary>
        /// The three areas are appended after the base constructor has run, all with decimal
        /// addresses 0 to 255. SM holds bits, while SR and E hold 16-bit words; in SR and E,
        /// four-byte values use CDAB order and eight-byte values EFGHABCD.
        /// </summary>
        public AH500(IComm comm, int address) : base(comm, address)
        {
            this.TargetDevice = "Delta AH500 PLC";
            this.DVPType = DVPTypes.AH500;

            //系统继电器
            RegAreas.Add(new RegArea()
            {
                AreaName = DVPAddressType.SM.ToString(),
                RegSample = "SM0~10",
                AreaDescription = "系统继电器(SM)",
                AddressWidth = AddressWidth.AddressLayoutBit,
                AddressType = AddressType.DEC,
                RegDataType = RegDataType.Bit,
                RegRanges = new List<RegRange>() { new RegRange(0, 255) },
            });

            //系统寄存器
            RegAreas.Add(new RegArea()
            {
                AreaName = DVPAddressType.SR.ToString(),
                RegSample = "SR0~10",
                AreaDescription = "系统寄存器(SR)",
                AddressWidth = AddressWidth.AddressLayoutInt16,
                AddressType = AddressType.DEC,
                RegDataType = RegDataType.Word,
                FourByteSeq = FourByteSeq.CDAB,
                OCTByteSeq = OCTByteSeq.EFGHABCD,
                RegRanges = new List<RegRange>() { new RegRange(0, 255) },
            });

            //报警寄存器
            RegAreas.Add(new RegArea()
            {
                AreaName = DVPAddressType.E.ToString(),
                RegSample = "E0~10",
                AreaDescription = "报警寄存器(E)",
                AddressWidth = AddressWidth.AddressLayoutInt16,
                AddressType = AddressType.DEC,
                RegDataType = RegDataType.Word,
                FourByteSeq = FourByteSeq.CDAB,
                OCTByteSeq = OCTByteSeq.EFGHABCD,
                RegRanges = new List<RegRange>() { new RegRange(0, 255) },

            });

        }

    }


    [Company("台达(Delta)")]
    [DisplayName("台达AS CPU(TCP)")]
    [Description("此协议 支持台达 ASxxx CPU通信,默认端口 502")]
    [DefaultCommWay(typeof(TcpComm), Port = 502)]
    /// <summary>
    /// AS200控制器
    /// </summary>
    public class AS200 : AH500
    {
        /// <summary>
        /// Sets DVPType to AH500 again, so AS200 keeps the AH500 areas and addressing, and only
        /// TargetDevice changes.
        /// </summary>
        public AS200(IComm comm, int address) : base(comm, address)
        {
            this.TargetDevice = "Delta AS200 PLC";
            this.DVPType = DVPTypes.AH500;

        }

    }

}
