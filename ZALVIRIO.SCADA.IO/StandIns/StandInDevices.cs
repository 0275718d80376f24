// Stand-in for the devices: the device classes the driver descriptions (Drives/*.dcfg) name for drivers
// whose device or vendor library cannot be had here (the Focas, 840D and Syntec CNCs' native
// libraries, OPC UA, the SMT machines and the devices on vendor protocols: AiKe, ASM OIB, JuShui,
// SolvaLor, VBL10).
// They keep their configuration and tags but connect to nothing: their channel never opens, so their
// tags stay NotConnected. The SMT machines (NPM, OmronAOI, FuJiNXT) are SMT devices whose start and
// stop over remote IO answer a failure, as neither the machine nor its remote IO module is here.
// The database device reads no tags but lists the tables of its database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Database.Sugar;
using ZALVIRIO.SCADA.InfluxDB.Entities;
using ZALVIRIO.SCADA.IOCore.Command;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Error;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.Resource.Helper;
using ZALVIRIO.SCADA.SqlSugar;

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

namespace ZALVIRIO.SCADA.IO.SMT
{
    /// <summary>
    /// Stand-in for the SMT machines: an SMT device that never connects; MES start and stop fail.
    /// </summary>
    public abstract class StandInSMTDevice : SMTDevice
    {
        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            return false;
        }

        public override InvokeResult StartSMTDevice()
        {
            return new InvokeResult { IsSuccess = false, ErrorCode = ErrorCode.Falt, Message = "设备及其远程IO模块不可用，无法开机" };
        }

        public override InvokeResult StopSMTDevice()
        {
            return new InvokeResult { IsSuccess = false, ErrorCode = ErrorCode.Falt, Message = "设备及其远程IO模块不可用，无法停机" };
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
    /// The database device: reads no tags, lists the tables of its database.
    /// </summary>
    public class DataBaseDevice : StandInDevice
    {
        /// <summary>
        /// The tables (and views where the client lists them) of the database in
        /// DataBaseConfig.ConnectionStrResource; empty when it cannot be listed.
        /// </summary>
        public List<string> GetTabeAndViewNames()
        {
            var resource = (ProtocolConfig as DataBaseConfig)?.ConnectionStrResource;
            var c = resource?.ConnectionConfig;
            try
            {
                var password = ResourceHelper.DesDecrypt(c.Password);
                object config = resource.DbType == "Influxdb"
                    ? new InfluxDbConnectionConfig { ServerName = c.ServerName, DatabaseName = c.DatabaseName, UserName = c.UserName, Password = password, Timeout = c.Timeout }
                    : SugarConnection.Create((DbType)Enum.Parse(typeof(DbType), resource.DbType, true), c.ServerName, c.DatabaseName, c.UserName, password);
                return new DatabaseHelper().CreateDBClient(resource, config).ShowTables(c.DatabaseName, true);
            }
            catch (Exception ex)
            {
                Logger.Warn("获取表失败,错误信息" + ex.Message);
                return new List<string>();
            }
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

namespace ZALVIRIO.SCADA.IO.NPM
{
    /// <summary>Panasonic NPM placement machine (its log files).</summary>
    public class NPMDevice : SMT.StandInSMTDevice { }
}

namespace ZALVIRIO.SCADA.IO.OmronAOI
{
    /// <summary>Omron AOI inspection machine (its log files).</summary>
    public class OmronAOIDevice : SMT.StandInSMTDevice { }
}

namespace ZALVIRIO.SCADA.IO.FuJiNXT
{
    /// <summary>FUJI NXT placement machine (its log files).</summary>
    public class FuJiNXTDevice : SMT.StandInSMTDevice { }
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

namespace ZALVIRIO.SCADA.IO.JuShui
{
    /// <summary>JuShui device.</summary>
    public class JuShuiDevice : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.CaldaZaDownloader
{
    /// <summary>SolvaLor downloader.</summary>
    public class SolvaLorDevice : StandInDevice { }
}

namespace ZALVIRIO.SCADA.IO.VBL10
{
    /// <summary>VBL10 device (serial).</summary>
    public class VBL10Device : StandInDevice { }
}
