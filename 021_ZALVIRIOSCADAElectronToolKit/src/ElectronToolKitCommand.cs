/*
 * Serves MES-facing commands for the server. A device command maps a MES device ID to a MELLARIA
 * device ID through the server's ElectornDic. It then finds that device through the first
 * IOCommand in the host project and calls a method on it by name through reflection. Every lookup
 * failure returns an InvokeResult marked failed, with a message. Organisation, workshop, resource
 * and device queries, data pushes, ticket refresh and stop checks pass through to mesResource,
 * which is built only when the setting holds a MES server URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.ElectronToolKit.Cache;
using ZALVIRIO.SCADA.ElectronToolKit.DAL;
using ZALVIRIO.SCADA.ElectronToolKit.Model;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Command;
using ZALVIRIO.SCADA.IO.SMT;
using System.Collections.Concurrent;

namespace ZALVIRIO.SCADA.ElectronToolKit
{
    public class ElectronToolKitCommand : BaseObject, IBaseCommand
    {
        ElectronToolKitServer _electronServer = null;
        MesResource mesResource;
        /// <summary>
        /// Evaluated on every use, so it follows the project the host currently holds; it yields
        /// null when there is no host, no project or no IOCommand.
        /// </summary>
        IOCommand iocommand { get { return ServerHostManager.GetServerHost()?.Project?.Objects.Values.OfType<IOCommand>().FirstOrDefault(); } }
        public ElectronToolKitCommand(ElectronToolKitServer electronServer)
        {
            // With an empty URL, mesResource stays null: RefreshMesTick then does nothing and
            // IsMesStop returns null.
            if (!String.IsNullOrEmpty(electronServer.Setting.MesServerUrl))
                mesResource = new MesResource(electronServer.Setting.MesServerUrl);
            _electronServer = electronServer;
            this.Name = "ElectronToolKitCommand";
        }
        /// <summary>
        /// Keys of ElectornDic are MES device IDs; an ID that is not a key gives null, which the
        /// callers treat as not found.
        /// </summary>
        string GetMellariaDevcieId(string mesDevcieId)
        {
            if (_electronServer.ElectornDic.ContainsKey(mesDevcieId))
            {
                return _electronServer.ElectornDic[mesDevcieId].MELLARIADeviceId;
            }
            return null; 
        }

        public object GetDeviceStatus(string mesDeviceId)
        {
            var mellariaDeviceId = GetMellariaDevcieId(mesDeviceId);
            if (String.IsNullOrEmpty(mellariaDeviceId))
            {
                Logger.Warn($"Mes设备ID {mesDeviceId} 没有找到");
                return null;
            }
            return null;
        }

        private object ExecuMesCommand(string mesDeviceId, string commandName)
        {
            var mellariaDeviceId = GetMellariaDevcieId(mesDeviceId);
            // Starts as a failure, so each early return below carries the same error code and
            // differs only in its message.
            InvokeResult result = new InvokeResult() { IsSuccess = false, ErrorCode = IOCore.Error.ErrorCode.Falt};

            if (String.IsNullOrEmpty(mellariaDeviceId))
            {
                result.Message = $"Mes设备ID {mesDeviceId} 没有找到,请检查工程配置";
                return result;
            }
            var device = iocommand.GetDevcieById(mellariaDeviceId);
            if (device is null)
            {
                result.Message = $"Mes设备ID {mesDeviceId}  对应的 {mellariaDeviceId} 没有找到,请检查工程配置";
                return result;
            }
            // Finds a public method by name and calls it with no arguments; a device type without
            // that method falls through to the not-SMT message.
            var method = device.GetType().GetMethod(commandName);
            if (method != null)
            {
                var r = method.GetMethodInvoker()(device, null);
                // A result that is not an InvokeResult, such as a bool, is wrapped as a failed
                // InvokeResult whose message is that value's text.
                return r is InvokeResult? r :  new InvokeResult() { IsSuccess = false, Message =$"{r}" };
            }
            result.Message = $"SMDC设备ID{mellariaDeviceId}对应的设备为{device.GetType()} 不是SMT设备";
            return result; 
        }
        public object StopElectronDevice(string mesDeviceId)
        {
            return ExecuMesCommand(mesDeviceId, "StopSMTDevice");
        }

        public object StartElectronDevice(string mesDeviceId)
        {
            return ExecuMesCommand(mesDeviceId, "StartSMTDevice");
        }

        public object ChangeTaskClear(string mesDeviceId)
        {
            return ExecuMesCommand(mesDeviceId, "ClearLog");
        }
        public object GetSMTCurrentData(string mesDeviceId)
        { 
            return ExecuMesCommand(mesDeviceId, "GetCurrentData");
        } 
       public object GetSPIAOICurrentData(string mesDeviceId)
        { 
            return ExecuMesCommand(mesDeviceId, "GetSPIAOICurrentData");
        }

        public  List<OrgInfo> GetOrg()
        {
            return mesResource.GetOrg();
        }
        public  List<ScadaWorkShopInfo> GetWorkShop(double orgId)
        {
            return mesResource.GetWorkShop(orgId);
        }
        public List<ScadaWipResourceInfo> GetWipResource(double orgId, double workShop)
        {
            return mesResource.GetWipResource(orgId, workShop);
        }
        public List<ElectornDevice> GetDevice(double orgId, double line)
        {
            // Copies each MES equipment record into a new ElectornDevice: Code becomes
            // MesDeviceId, and the model code and name fill DeviceModel and DeviceModelDesc.
            // MELLARIADeviceId is left empty.
            return mesResource.GetDevice(orgId, line).Select(t => new ElectornDevice() { MesDeviceId  = t.Code, DeviceName= t.Name, DeviceModelDesc = t.EquipModelName, DeviceModel = t.EquipModelCode }).ToList();
        }
        public MesResponse<object> PushDataToMes(MesRequest request)
        {
           return mesResource.PushDataToMes<Object>(request);
        }
        public void RefreshMesTick(string userName, string passWord)
        {
            // Does nothing when no MES URL was configured.
            mesResource?.RefreshMesTick(userName,passWord);
        }
        public bool? IsMesStop(string devcieId)
        {
           // Returns null when no MES URL was configured; the stop-status loop leaves a device
           // unchanged on any null answer.
           return mesResource?.IsMesStop(devcieId);
        }
    }
}
