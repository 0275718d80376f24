// Stand-in for the devices: the device classes the driver descriptions (Drives/*.dcfg) name for drivers
// whose device or vendor library cannot be had here (meters, SMT machines and PLCs on their own
// protocols, CNC controllers' native libraries, OPC UA, SECS/GEM, EUROMAP 63 file exchange, EAP links).
// They keep their configuration and tags but connect to nothing: their channel never opens, so their
// tags stay NotConnected.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO
{
    /// <summary>
    /// Stand-in device: configures and saves, never connects.
    /// </summary>
    public abstract class StandInDevice : BaseDevice
    {
        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            return false;
        }
    }
}

namespace ZALVIRIO.SCADA.IO.CNC
{
    /// <summary>
    /// Stand-in for CNC devices: lists the standard CNC points of SCADA.CNC.BaseCNCDevice, reads nothing.
    /// </summary>
    public abstract class BaseCNCDevice : StandInDevice
    {
        public virtual object GetSystemPara()
        {
            return typeof(global::SCADA.CNC.BaseCNCDevice).GetFields(BindingFlags.NonPublic | BindingFlags.Static)
                .Where(f => f.IsLiteral && f.FieldType == typeof(string)).Select(f => (string)f.GetRawConstantValue()).ToList();
        }
    }
}

namespace ZALVIRIO.SCADA.IO.CNC.CNC840DA
{
    /// <summary>Siemens 840D sl.</summary>
    public class CNC840DaDevice : BaseCNCDevice { }
}

namespace ZALVIRIO.SCADA.IO.CNC.Haas
{
    /// <summary>Haas CNC.</summary>
    public class HaasDevice : BaseCNCDevice { }
}

namespace ZALVIRIO.SCADA.IO.CNC.Syntec
{
    /// <summary>Syntec CNC.</summary>
    public class SyntecDevice : BaseCNCDevice { }
}

namespace ZALVIRIO.SCADA.IO.CNC.Fanuc.Focas
{
    /// <summary>
    /// Stand-in for the Fanuc FOCAS device (the FOCAS library is not available).
    /// </summary>
    public class FocasDevice : BaseCNCDevice
    {
        public FocasDevice()
        {
            ProtocolConfig = new Fanuc.FanucConfig();
        }
    }
}

namespace ZALVIRIO.SCADA.IO.EAP.DataBase
{
    /// <summary>
    /// Stand-in for the database device: no tables are read.
    /// </summary>
    public class DataBaseDevice : StandInDevice
    {
        public List<string> GetTabeAndViewNames()
        {
            return new List<string>();
        }
    }
}

namespace ZALVIRIO.SCADA.IO.EUROMAP63
{
    /// <summary>
    /// Stand-in for the EUROMAP 63 device: no parameters are known until a machine answers.
    /// </summary>
    public class EUROMAP63Device : StandInDevice
    {
        public List<string> GetSystemPara()
        {
            return new List<string>();
        }
    }
}

namespace ZALVIRIO.SCADA.IO.OPCUA
{
    /// <summary>
    /// Stand-in for the OPC UA device (no OPC UA stack is served here).
    /// </summary>
    public class OpcUaDevice : StandInDevice
    {
        public OpcUaDevice()
        {
            ProtocolConfig = new OpcUAConfig();
        }
    }
}

namespace ZALVIRIO.SCADA.IO.SECS
{
    /// <summary>
    /// Stand-in for the SECS/GEM device: no status variables are known until equipment answers.
    /// </summary>
    public class SECSDevice : StandInDevice
    {
        public List<string> GetStatusVariableName()
        {
            return new List<string>();
        }
    }
}

namespace ZALVIRIO.SCADA.IO.PW3335
{
    /// <summary>HIOKI PW3335 power meter.</summary>
    public class PW3335Device : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.PW3337
{
    /// <summary>HIOKI PW3337 power meter.</summary>
    public class PW3337Device : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.NPM
{
    /// <summary>Panasonic NPM placement machine (its log files).</summary>
    public class NPMDevice : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.FINSSerial
{
    /// <summary>Omron PLC over FINS serial.</summary>
    public class FINSSerialDevice : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.OmronAOI
{
    /// <summary>Omron AOI inspection machine (its log files).</summary>
    public class OmronAOIDevice : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.FuJiNXT
{
    /// <summary>FUJI NXT placement machine (its log files).</summary>
    public class FuJiNXTDevice : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.AiKe
{
    /// <summary>AiKe device.</summary>
    public class AiKeDevice : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.ASM.OIB
{
    /// <summary>ASM OIB server link.</summary>
    public class OIBDevice : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.DVP
{
    /// <summary>Delta DVP PLC.</summary>
    public class DVPDevice : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.EAP.LogFile
{
    /// <summary>EAP log file reader.</summary>
    public class LogFileDevice : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.EAP.SOCKET
{
    /// <summary>EAP socket link.</summary>
    public class SocketDevice : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.EAP.Webapi
{
    /// <summary>EAP Web API link.</summary>
    public class WebApiDevice : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.EAP.WebService
{
    /// <summary>EAP web service link.</summary>
    public class WebServiceDevice : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.HJ212_2017
{
    /// <summary>HJ 212-2017 environmental data link.</summary>
    public class HJ212_2017Device : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.SYTERIA102
{
    /// <summary>IEC 60870-5-102 energy meter link.</summary>
    public class SYTERIA102Device : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.JuShui
{
    /// <summary>JuShui device.</summary>
    public class JuShuiDevice : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.Memobus
{
    /// <summary>Yaskawa MEMOBUS PLC.</summary>
    public class MemobusDevice : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.CaldaZaDownloader
{
    /// <summary>SolvaLor downloader.</summary>
    public class SolvaLorDevice : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.MEWTOCOL
{
    /// <summary>Panasonic MEWTOCOL PLC.</summary>
    public class MEWTOCOLDevice : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.PF4000
{
    /// <summary>Atlas Copco PF4000 tightening controller.</summary>
    public class PF4000Device : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.VBL10
{
    /// <summary>VBL10 device (serial).</summary>
    public class VBL10Device : StandInDevice { }
}
