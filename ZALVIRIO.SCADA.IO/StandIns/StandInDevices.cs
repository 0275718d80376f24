// Stand-in for the devices: the device classes the configuration parts name for drivers whose device or vendor
// library cannot be had here (CNC controllers' native libraries, OPC UA, SECS/GEM, EUROMAP 63 file
// exchange, database link). They keep their configuration and tags but connect to nothing: their
// channel never opens, so their tags stay NotConnected.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.CNC
{
    /// <summary>
    /// Stand-in for CNC devices: lists the standard CNC points of SCADA.CNC.BaseCNCDevice, reads nothing.
    /// </summary>
    public abstract class BaseCNCDevice : BaseDevice
    {
        public virtual object GetSystemPara()
        {
            return typeof(global::SCADA.CNC.BaseCNCDevice).GetFields(BindingFlags.NonPublic | BindingFlags.Static)
                .Where(f => f.IsLiteral && f.FieldType == typeof(string)).Select(f => (string)f.GetRawConstantValue()).ToList();
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            return false;
        }
    }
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
    public class DataBaseDevice : BaseDevice
    {
        public List<string> GetTabeAndViewNames()
        {
            return new List<string>();
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            return false;
        }
    }
}

namespace ZALVIRIO.SCADA.IO.EUROMAP63
{
    /// <summary>
    /// Stand-in for the EUROMAP 63 device: no parameters are known until a machine answers.
    /// </summary>
    public class EUROMAP63Device : BaseDevice
    {
        public List<string> GetSystemPara()
        {
            return new List<string>();
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            return false;
        }
    }
}

namespace ZALVIRIO.SCADA.IO.OPCUA
{
    /// <summary>
    /// Stand-in for the OPC UA device (no OPC UA stack is served here).
    /// </summary>
    public class OpcUaDevice : BaseDevice
    {
        public OpcUaDevice()
        {
            ProtocolConfig = new OpcUAConfig();
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            return false;
        }
    }
}

namespace ZALVIRIO.SCADA.IO.SECS
{
    /// <summary>
    /// Stand-in for the SECS/GEM device: no status variables are known until equipment answers.
    /// </summary>
    public class SECSDevice : BaseDevice
    {
        public List<string> GetStatusVariableName()
        {
            return new List<string>();
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            return false;
        }
    }
}
