/*
 * Declares the per-driver protocol settings: each config class derives from ProtocolConfig and
 * adds only auto-properties, several with starting values, plus the enums those properties use.
 * None of them hold logic, validation or shared state, so a value is whatever was last set or the
 * initializer's default. The file-log drivers (NPM, OmronAOI, FuJiNXT, LogFile) repeat the same
 * FileConfig, LogExpireDay and ReadCycle shape, and the three SMT configs also carry the SMT
 * RemoteIOConfig. Nested settings objects and the SECS list start non-null, while strings and
 * ConnectionStrResource start null.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.IOCore.Config;
using ZALVIRIO.SCADA.IOCore.Device;

// 各驱动的协议配置：设备配置界面读写这些属性，随设备保存在 IOLink.scfg 中

namespace ZALVIRIO.SCADA.IO.PW3335
{
    public class PW3335Config : ProtocolConfig
    {
        public CodeType CodeType { get; set; }

        public StringFormat StringFormat { get; set; }

        /// <summary>
        /// Kept as int here, while the DVP, Memobus, MEWTOCOL and Modbus configs use byte, which
        /// limits their values to 0–255.
        /// </summary>
        public int MaxPackageLength { get; set; } = 60;
    }
}

namespace ZALVIRIO.SCADA.IO.PW3337
{
    public class PW3337Config : ProtocolConfig { }
}

namespace ZALVIRIO.SCADA.IO.NPM
{
    public class NPMConfig : ProtocolConfig
    {
        /// <summary>
        /// Starts as a fresh FileConfig, so a newly created config has both file settings present.
        /// </summary>
        public FileConfig HistoryFileConfig { get; set; } = new FileConfig();

        public FileConfig DataFileConfig { get; set; } = new FileConfig();

        /// <summary>
        /// Zero unless set; the unit and how zero is treated are left to the driver that reads it.
        /// </summary>
        public int LogExpireDay { get; set; }

        public int ReadCycle { get; set; }

        /// <summary>
        /// The same RemoteIOConfig type as in OmronAOIConfig and FuJiNXTConfig; it starts non-null,
        /// so its IsEnable flag starts false.
        /// </summary>
        public SMT.RemoteIOConfig RemoteIOConfig { get; set; } = new SMT.RemoteIOConfig();
    }
}

namespace ZALVIRIO.SCADA.IO.OmronAOI
{
    public class OmronAOIConfig : ProtocolConfig
    {
        public FileConfig HistoryFileConfig { get; set; } = new FileConfig();

        public FileConfig DataFileConfig { get; set; } = new FileConfig();

        public FileConfig OKImagePath { get; set; } = new FileConfig();

        public FileConfig NGImagePath { get; set; } = new FileConfig();

        public int LogExpireDay { get; set; }

        public int ReadCycle { get; set; }

        public bool IsEnableRevise { get; set; }

        public SMT.RemoteIOConfig RemoteIOConfig { get; set; } = new SMT.RemoteIOConfig();
    }
}

namespace ZALVIRIO.SCADA.IO.FuJiNXT
{
    public class FuJiNXTConfig : ProtocolConfig
    {
        public FileConfig HistoryFileConfig { get; set; } = new FileConfig();

        public FileConfig DataFileConfig { get; set; } = new FileConfig();

        public int LogExpireDay { get; set; }

        public int ReadCycle { get; set; }

        public SMT.RemoteIOConfig RemoteIOConfig { get; set; } = new SMT.RemoteIOConfig();
    }
}

namespace ZALVIRIO.SCADA.IO.AiKe
{
    public class AiKeConfig : ProtocolConfig
    {
        /// <summary>
        /// A byte device number defaulting to 0, unlike the int DeviceNo defaulting to 1 in DVP,
        /// Memobus, MEWTOCOL and Modbus.
        /// </summary>
        public byte DeviceNo { get; set; }
    }
}

namespace ZALVIRIO.SCADA.IO.ASM.OIB
{
    public class OIBServerConfig : ProtocolConfig
    {
        public string Server { get; set; }

        public int LocalPort { get; set; }
    }
}

namespace ZALVIRIO.SCADA.IO.CNC.Fanuc
{
    public class FanucConfig : ProtocolConfig
    {
        public string IpAddress { get; set; }

        /// <summary>
        /// A new config starts at port 8193; IpAddress has no default and starts null.
        /// </summary>
        public int Port { get; set; } = 8193;
    }
}

namespace ZALVIRIO.SCADA.IO.CNC.Syntec
{
    public class SyntecConfig : ProtocolConfig
    {
        public string IpAddress { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// An enum property starts at its first member, so a new config is V1.
        /// </summary>
        public CNCVersion Version { get; set; }

        public int PollRate { get; set; } = 1000;
    }

    public enum CNCVersion
    {
        V1,
        V2
    }
}

namespace ZALVIRIO.SCADA.IO.CNC.CNC840DA
{
    public class CNC840DaConfig : ProtocolConfig
    {
        public string IpAddress { get; set; }
    }
}

namespace ZALVIRIO.SCADA.IO.CNC.Haas
{
    public class HaasConfig : ProtocolConfig
    {
        /// <summary>
        /// Starts as Serial, the first member of HaasCommunicationModel.
        /// </summary>
        public HaasCommunicationModel CommunicationModel { get; set; }
    }

    public enum HaasCommunicationModel
    {
        Serial,
        Net
    }
}

namespace ZALVIRIO.SCADA.IO.DLT645
{
    /// <summary>
    /// 表号：12位
    /// </summary>
    public class DLT645Config : ProtocolConfig
    {
        /// <summary>
        /// Held as a string, so leading zeros in the meter address are kept.
        /// </summary>
        public string MeterAddress { get; set; }
    }
}

namespace ZALVIRIO.SCADA.IO.DVP
{
    public class DVPConfig : ProtocolConfig
    {
        public StringFormat StringFormat { get; set; }

        /// <summary>
        /// Defaults to 60 like the other byte-typed package lengths, except Modbus, which starts at
        /// 100.
        /// </summary>
        public byte MaxPackageLength { get; set; } = 60;

        public CommunicationModel CommunicationModel { get; set; }

        public int DeviceNo { get; set; } = 1;
    }

    public enum CommunicationModel
    {
        TCP,
        RTU,
        ASCII
    }
}

namespace ZALVIRIO.SCADA.IO.EAP.DataBase
{
    public class DataBaseConfig : ProtocolConfig
    {
        /// <summary>
        /// 数据库连接（类型、连接配置、表名）
        /// </summary>
        public ZALVIRIO.SCADA.Resource.ConnectionStrResource ConnectionStrResource { get; set; }
    }
}

namespace ZALVIRIO.SCADA.IO.EAP.LogFile
{
    public class LogFileConfig : ProtocolConfig
    {
        public FileConfig HistoryFileConfig { get; set; } = new FileConfig();

        public FileConfig DataFileConfig { get; set; } = new FileConfig();

        public int LogExpireDay { get; set; }

        public int ReadCycle { get; set; }

        public string ContentType { get; set; }
    }
}

namespace ZALVIRIO.SCADA.IO.EAP.SOCKET
{
    public class SocketConfig : ProtocolConfig
    {
        public string ContentType { get; set; }

        public StringFormat StringFormat { get; set; }
    }
}

namespace ZALVIRIO.SCADA.IO.EAP.Webapi
{
    public class WebApiConfig : ProtocolConfig
    {
        public string Url { get; set; }

        public string ContentType { get; set; }

        public UpdateType UpdateType { get; set; }
    }
}

namespace ZALVIRIO.SCADA.IO.EAP.WebService
{
    public class WebServiceConfig : ProtocolConfig
    {
        public string Url { get; set; }

        public string ContentType { get; set; }
    }
}

namespace ZALVIRIO.SCADA.IO.EUROMAP63
{
    public class EUROMAP63Config : ProtocolConfig
    {
        /// <summary>
        /// A file-name pattern; new configs match files ending in .dat inside ShareFolder.
        /// </summary>
        public string DataFileType { get; set; } = "*.dat";

        public string ShareFolder { get; set; }

        /// <summary>
        /// Starts at 10; the unit is not set by this class.
        /// </summary>
        public int CycleTime { get; set; } = 10;

        public bool IsAlarm { get; set; }
    }
}

namespace ZALVIRIO.SCADA.IO.HJ212_2017
{
    public class HJ212_2017Config : ProtocolConfig
    {
        public string IP { get; set; }

        public byte DeviceNo { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// Free text with no default.
        /// </summary>
        public string MN { get; set; }
    }
}

namespace ZALVIRIO.SCADA.IO.SYTERIA102
{
    public class SYTERIA102Config : ProtocolConfig
    {
        public string IpAddress { get; set; }

        public int Port { get; set; }
    }
}

namespace ZALVIRIO.SCADA.IO.SYTERIA104
{
    public class SYTERIA104Config : ProtocolConfig
    {
        public string IpAddress { get; set; }

        /// <summary>
        /// New configs start at 2404, while SYTERIA102Config's Port starts at 0.
        /// </summary>
        public int Port { get; set; } = 2404;
    }
}

namespace ZALVIRIO.SCADA.IO.JuShui
{
    public class JuShuiConfig : ProtocolConfig
    {
        public CodeType CodeType { get; set; }

        public StringFormat StringFormat { get; set; }

        public int MaxPackageLength { get; set; } = 60;
    }
}

namespace ZALVIRIO.SCADA.IO.Memobus
{
    public class MemobusConfig : ProtocolConfig
    {
        public int DeviceNo { get; set; } = 1;

        public StringFormat StringFormat { get; set; }

        public byte MaxPackageLength { get; set; } = 60;
    }
}

namespace ZALVIRIO.SCADA.IO.CaldaZaDownloader
{
    /// <summary>
    /// 下载器配置：程序端口
    /// </summary>
    public class SolvaLor : ProtocolConfig
    {
        /// <summary>
        /// A new downloader config listens on 8888 unless changed.
        /// </summary>
        public int ProgramPort { get; set; } = 8888;
    }
}

namespace ZALVIRIO.SCADA.IO.MEWTOCOL
{
    public class MEWTOCOLConfig : ProtocolConfig
    {
        public int DeviceNo { get; set; } = 1;

        public StringFormat StringFormat { get; set; }

        public byte MaxPackageLength { get; set; } = 60;
    }
}

namespace ZALVIRIO.SCADA.IO.Modbus
{
    /// <summary>
    /// Modbus：站号、单包最大字数、字节序（枚举名即线上字节的排列，A为最高字节）
    /// </summary>
    public class ModbusConfig : ProtocolConfig
    {
        public byte MaxPackageLength { get; set; } = 100;

        public byte DeviceNo { get; set; } = 1;

        public StringFormat StringFormat { get; set; }

        /// <summary>
        /// Starts as TCP, the first member of ProtocolFormat.
        /// </summary>
        public ProtocolFormat ProtocolFormat { get; set; }

        /// <summary>
        /// Starts as LowFirst, the first member of CRCFormat.
        /// </summary>
        public CRCFormat CRCFormat { get; set; }

        /// <summary>
        /// Two-byte order for string registers; AB (first member) is the default.
        /// </summary>
        public WordSwap StringSwap { get; set; }

        public WordSwap Int16Swap { get; set; }

        public DWordSwap Int32Swap { get; set; }

        public DWordSwap Real32Swap { get; set; }

        public LongSwap Int64Swap { get; set; }

        public LongSwap Real64Swap { get; set; }
    }

    public enum ProtocolFormat { TCP, RTU, ASCII, RTUOverTCP }

    public enum CRCFormat { LowFirst, HighFirst }

    public enum WordSwap { AB, BA }

    /// <summary>
    /// Worked example: Int32 0x11223344 has A=11, B=22, C=33, D=44, so ABCD sends 11 22 33 44, CDAB
    /// sends 33 44 11 22, BADC sends 22 11 44 33 and DCBA sends 44 33 22 11.
    /// </summary>
    public enum DWordSwap { ABCD, CDAB, BADC, DCBA }

    /// <summary>
    /// The same naming over eight bytes: GHEFCDAB reverses the order of the four two-byte words,
    /// BADCFEHG swaps bytes inside each word, HGFEDCBA reverses all eight.
    /// </summary>
    public enum LongSwap { ABCDEFGH, GHEFCDAB, BADCFEHG, HGFEDCBA }
}

namespace ZALVIRIO.SCADA.IO.Mqtt
{
    /// <summary>
    /// MQTT 代理地址与登录（ServerName 为用户名）
    /// </summary>
    public class MqttConfig : ProtocolConfig
    {
        public string ClientID { get; set; }

        public string ServerName { get; set; }

        /// <summary>
        /// New configs point at the local machine on port 1883; ClientID and Password start null.
        /// </summary>
        public string ServerHost { get; set; } = "127.0.0.1";

        public string Password { get; set; }

        public int Port { get; set; } = 1883;
    }
}

namespace ZALVIRIO.SCADA.IO.OPCUA
{
    public class OpcUAConfig : ProtocolConfig
    {
        public string UAUrl { get; set; }

        /// <summary>
        /// Starts as Unidentified; the user-name and certificate properties beside it are plain
        /// strings with no default.
        /// </summary>
        public LoginMode LoginMode { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string CertPath { get; set; }

        public string CertKey { get; set; }

        public bool UseSecurity { get; set; }

        /// <summary>
        /// Same UpdateType enum as WebApiConfig uses.
        /// </summary>
        public UpdateType UpdateType { get; set; }
    }

    public enum LoginMode
    {
        Unidentified,
        Username,
        Certificate
    }
}

namespace ZALVIRIO.SCADA.IO.PF4000
{
    public class PF4000Config : ProtocolConfig
    {
        public int DeviceNo { get; set; }
    }
}

namespace ZALVIRIO.SCADA.IO.SECS
{
    public class SECSConfig : ProtocolConfig
    {
        public int DeviceNo { get; set; }

        /// <summary>
        /// Starts as an empty list, so a config with no setup steps still enumerates without a null
        /// check.
        /// </summary>
        public List<SecsStartSetupItem> SecsStartSetups { get; set; } = new List<SecsStartSetupItem>();

        /// <summary>
        /// T1, T2, T4 and LinkTest start at 0, while T3 starts at 45, T5 and T7 at 10, and T6 and
        /// T8 at 5; units are not set here.
        /// </summary>
        public double T1 { get; set; }

        public double T2 { get; set; }

        public double T3 { get; set; } = 45;

        public double T4 { get; set; }

        public double T5 { get; set; } = 10;

        public double T6 { get; set; } = 5;

        public double T7 { get; set; } = 10;

        public double T8 { get; set; } = 5;

        public double LinkTest { get; set; }
    }

    /// <summary>
    /// 连接后依次执行的命令
    /// </summary>
    public class SecsStartSetupItem
    {
        public string Parameter { get; set; }

        public string CommandName { get; set; }

        public string Remark { get; set; }

        /// <summary>
        /// An integer delay per setup step, 0 unless set.
        /// </summary>
        public int ExcuteDelay { get; set; }
    }
}

namespace ZALVIRIO.SCADA.IO.Simulator
{
    /// <summary>
    /// 仿真：生成周期（毫秒）与取值范围
    /// </summary>
    public class SimulatorConfig : ProtocolConfig
    {
        public int Cycle { get; set; } = 1000;

        /// <summary>
        /// A new config spans 0 to 1000; nothing here keeps MinValue at or below MaxValue.
        /// </summary>
        public int MaxValue { get; set; } = 1000;

        public int MinValue { get; set; }
    }
}

namespace ZALVIRIO.SCADA.IO.VBL10
{
    public class VBL10Config : ProtocolConfig
    {
        public int DeviceNo { get; set; }

        /// <summary>
        /// Serial port name as text, null until set.
        /// </summary>
        public string ComPort { get; set; }

        public int StatusScanRate { get; set; }

        public int WaveScanRate { get; set; }
    }
}

namespace ZALVIRIO.SCADA.IO.FINSSerial
{
    public class FINSSerialConfig : ProtocolConfig
    {
        /// <summary>
        /// The only FINS serial setting is the string format.
        /// </summary>
        public StringFormat StringFormat { get; set; }
    }
}
