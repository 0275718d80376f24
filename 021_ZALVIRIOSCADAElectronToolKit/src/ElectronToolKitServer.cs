/*
 * Links the project's SMT devices to MES. Load reads the JSON setting and its device map, and Init
 * creates the command and the cache folder. Start writes the MES IDs onto the devices, subscribes
 * to each device's production-data tag and starts one upload thread per SMT device. Boards written
 * to that tag go into SMTCacheManager, and each upload thread drains its device's cache: it
 * uploads AOI images over FTP, pushes each board to MES and deletes the cache entry on success.
 * Two further threads refresh the MES ticket every 300 s and poll the MES stop status every 3 s.
 * Stop unsubscribes the tags, clears isWorking and stops the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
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
    public class ElectronToolKitServer : Runner
    {
        /// <summary>
        /// Run flag shared by every worker thread; Start sets it and Stop clears it, and each loop
        /// checks it on every pass.
        /// </summary>
        private bool isWorking = true; 
        // Counts the starts; a thread of an earlier start ends even when a quick restart sets isWorking again.
        private int startCount;
  
        /// <summary>
        /// Filled by Load, which falls back to a default setting when the file yields no model.
        /// </summary>
        public ElectornToolKitSetting Setting { get;set ; }
        /// <summary>
        /// Keyed by MES device ID. Load assigns the very dictionary held in
        /// Setting.ElectornDevices, so changes made through it are saved with the setting.
        /// </summary>
        internal Dictionary<string, ElectornDevice> ElectornDic { get; set; }
        /// <summary>
        /// key MELLARIA DeviceId
        /// </summary>
        internal Dictionary<string, ElectornDevice> MELLARIADevcieId { get; set; }
        /// <summary>
        /// Returns the full type name plus the manifest module file name; the setter ignores any
        /// value.
        /// </summary>
        public override string ClassType
        {
            get { return typeof(ElectronToolKitServer).FullName + "," + typeof(ElectronToolKitServer).Assembly.ManifestModule.Name; }
            set { }
        }
        /// <summary>
        /// Created on the first Start if none was assigned; every Start starts it and Stop stops
        /// it.
        /// </summary>
        public SMTCacheManager CacheManager { get; set; }
        public ElectronToolKitServer()
        {
        }
        /// <summary>
        /// Reads from FullFileName; the fileName argument is not used.
        /// </summary>
        public override bool Load(string fileName)
        {
            Repository = new JsonRepository(FullFileName);
            Repository.Load(typeof(ElectornToolKitSetting));
            this.Setting = Repository.Model as ElectornToolKitSetting ?? new ElectornToolKitSetting();
            this.Setting.Parent = this;
            ElectornDic = Setting.ElectornDevices;
            return true;
        }

        public override bool Init()
        {
            // The command reads Setting.MesServerUrl in its constructor, so Load has to run before
            // Init.
            Command = new ElectronToolKitCommand(this);
            // Resolves to ElectronToolKit/Cache under the project directory, by the rules in
            // GetDirFullName.
            IO.SMT.CacheHelper.Create(GetDirFullName("ElectronToolKit","Cache"));
            return true;
        }

        /// <summary>
        /// Caches only WriteValue events whose value is a BaseSMTBoard; other change types and
        /// other value types are ignored.
        /// </summary>
        private void Tag_ValueChanged(object sender, TagChangedEventArgs e)
        {
            
            var board = e.Value as BaseSMTBoard;
            if (board != null && e.EventType == Common.ValueChangedType.WriteValue)
            {
                Logger.Trace($"设备:{board.DeviceId},条码:{board.Barcode} 加入到缓存");
                CacheManager.Add(board.DeviceId, e.Value as BaseSMTBoard);
            }
        }

        /// <summary>
        /// Chooses the MES method by board type: SMTBoardData goes to SMTPickUp and AOIBoardData to
        /// SMTWipMove, both on the same API type. Any other type sends empty strings.
        /// </summary>
        bool PushData(object data)
        {
            try
            {

            
            string apiType = "";
            string method = "";
            if (data is SMTBoardData)
            {
                apiType = "ScadaApiController";
                method = "SMTPickUp";
            }
            else if (data is AOIBoardData)
            {
                apiType = "ScadaApiController";
                method = "SMTWipMove";
            }
            //数据上传
            var request = new MesRequest()
            {
                ApiType = apiType,
                Method = method,
                Parameters = new List<object> { new { data } },
                Context = new MesResponseContext() { InvOrgId = 1 }
            };
            // The request wraps the board in an anonymous object with one member named data, and
            // it fixes the organisation ID at 1.
            var result = (Command as ElectronToolKitCommand).PushDataToMes(request);
            // A value that is not a BaseSMTBoard makes this cast throw, and the catch below turns
            // that into false.
            BaseSMTBoard smtboard = (BaseSMTBoard)data;
            // A push fails only when the response is null, or when it failed with exactly this
            // message; the code then logs and waits 3 s before returning false. Any other
            // response, including other failures, returns true, and the caller then deletes the
            // cache entry.
            if (result == null || (!result.Success && result.Message == "Ticket无效"))
            {
                    Logger.Error(smtboard.DeviceId +":"+smtboard.Barcode +" Mes 上传失败");
                    Logger.Error(result?.Message??"");
                        Thread.Sleep(3000);
                        return false;
            }
            Logger.Trace($"{smtboard.DeviceId + ":" + smtboard.Barcode} MES上传成功");
                return true;

            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
                 
            }
            return false;
        }
        /// <summary>
        /// Worker loop for one execution-system device: drains its cache file by file until it is
        /// empty or a push fails, then sleeps 1 s. Runs until isWorking is cleared.
        /// </summary>
        void UpdateSMTDataToMes(object mesDeviceId)
        {
            int start = startCount;
            while (isWorking && start == startCount)
            {
                try
                {

               
                // Holds one copy of the thread's ID for each map entry that matches it; with no
                // match, each pass only sleeps 1 s.
                var keys = ElectornDic.Values.Where(t => t.MesDeviceId == (string)mesDeviceId).Select(t => t.MesDeviceId).ToList();
                foreach (var key in keys)//将每个设备中的数据上传,上传成功删除cache
                {
                    List<BaseSMTBoard> boards;
                    bool pushed = true;
                    // Repeats while the cache returns boards and they are pushed; a failed push or a
                    // stop leaves it, so the board is retried after the pause below.
                    do
                    {
                        string flieName;
                            // flieName is handed back to DeleteCache, so a successful push removes
                            // this same cache file.
                            boards = CacheManager.GetSMTBoards(key, out flieName);
                            foreach (var board in boards)
                            {
                                if (board is SMTBoardData)
                                {
                                    // The assignment inside the condition stores the result in
                                    // pushed, so a failed SMT push ends the do-while and leaves
                                    // its file for the next pass.
                                    if (pushed = PushData(board))
                                        CacheManager.DeleteCache(key, flieName);
                                }
                                // Checked on its own rather than as an else. A board that is
                                // neither SMT nor AOI is neither pushed nor deleted here.
                                AOIBoardData data = board as AOIBoardData;
                                if (data != null)
                                {
                                    //先从缓存删除,失败再重新增加
                                    CacheManager.DeleteCache(key, flieName);
                                    // ImageInfos lives inside the board, so a board re-added after
                                    // a failed push carries its upload results into its next try.
                                    foreach (var info in data.PartDetectionInfos)
                                    {
                                        // An image already uploaded by an earlier try of this board
                                        // is not sent again; one whose upload failed is tried again
                                        // and keeps its one entry.
                                        var image = data.ImageInfos.FirstOrDefault(t => t.ImageFileName == info.ImageFileName);
                                        if (image != null && image.UpLoadResutl) { info.ImageUrl = image.ImageUrl; continue; }
                                        if (File.Exists(info.ImageFileName))
                                        {
                                            if (image == null)
                                                data.ImageInfos.Add(image = new ImageInfo() { ImageFileName = info.ImageFileName, ImageIndex = data.ImageInfos.Count + 1 });
                                            if (UpLoadFile(Setting.MesFileServer.LogLocation, Setting.MesFileServer.UserName, Setting.MesFileServer.Password, info.ImageFileName, "/ElectronToolKit/" + data.DeviceId + "/", Path.GetFileName(info.ImageFileName) ?? ""))
                                            {
                                                Logger.Trace("图片" + info.ImageFileName + ",上传成功");
                                                info.ImageUrl = "/ElectronToolKit/" + data.DeviceId + "/" + Path.GetFileName(info.ImageFileName);
                                                image.ImageUrl = info.ImageUrl;
                                                image.UpLoadResutl = true;
                                            }
                                            else
                                            {
                                                // On failure, the entry takes whatever URL the
                                                // detection already had, and UpLoadResutl stays
                                                // false, so a later try uploads the image again.
                                                image.ImageUrl = info.ImageUrl;
                                            }

                                        }
                                        else
                                        if (!String.IsNullOrEmpty(info.ImageFileName))
                                        {
                                            Logger.Warn("没有找到图片文件," + info.ImageFileName);
                                        }
                                    }
                                    // If the push fails, the board goes back into the cache with
                                    // its updated ImageInfos, and pushed set to false ends the
                                    // do-while.
                                    if(!(pushed = PushData(board)))
                                          CacheManager.Add(key, board);
                                }
                            }
                    } while (boards.Count > 0 && pushed && isWorking && start == startCount);
                }
                }
                catch (Exception e)
                {
                    Logger.Error(e.ToString());
                }
                // This pause follows every pass, whether the pass ended with an empty cache, a
                // failed push or an exception.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Refreshes the ticket at once and then after every 300 one-second sleeps. Because the
        /// flags are checked each second, Stop or a restart ends this thread within about 1 s.
        /// </summary>
        private void RefreshMesTickt()
        {
            int start = startCount;
            while (isWorking && start == startCount)
            {
                (this.Command as ElectronToolKitCommand).RefreshMesTick(this.Setting.UserName,this.Setting.Password );
                for (int i = 0; i <300; i++)
                {
                   if(!isWorking || start != startCount)
                        return ;
                    Thread.Sleep(1000);
                }
            }
        }
        /// <summary>
        /// Every 3 s, each mapped SMT device with remote IO enabled is stopped when MES answers
        /// true and started when it answers false, so the device follows MES on every cycle. An
        /// exception ends that pass silently, and the next pass runs after the sleep.
        /// </summary>
        private void CheckMesDevcieStopStatus()
        {
            // Resolved once when the thread begins, unlike the lookup on each call in
            // ElectronToolKitCommand.
            var iocommand = ServerHostManager.GetServerHost()?.Project?.Objects.Values.OfType<IOCommand>().FirstOrDefault();
            int start = startCount;
            while (isWorking && start == startCount)
            {
                try
                {
                    foreach (var item in ElectornDic)
                    {
                        var device = iocommand.GetDevcieById(item.Value.MELLARIADeviceId) as SMTDevice;
                        if (device != null)
                        {
                            if(device.IsRemoteIOEnable)
                            {
                                  // Asked by item.Key, which is the MES device ID.
                                  var r=  (Command as ElectronToolKitCommand).IsMesStop(item.Key);
                                  if(r.HasValue)
                                    {
                                        if(r==true)
                                        device.StopSMTDevice();
                                    else
                                        device.StartSMTDevice();
                                    }
                            }
                        }
                        else
                        {
                            Logger.Warn(item.Value.MELLARIADeviceId + " 设备没有找到,请检查工程配置");
                        }
                    }
                }
                catch (Exception)
                {

                }
                Thread.Sleep(3000);
            }
        }
        /// <summary>
        /// UpdateMesId runs before any thread starts, so each device already carries its MES ID and
        /// file server when uploads begin.
        /// </summary>
        public override bool Start()
        {
            try
            {
                Status = ControllerStatus.Starting;
                if (CacheManager == null)
                    CacheManager = new SMTCacheManager();
                CacheManager.Start();
                //订阅插件设备的事件

                UpdateMesId();

                // Set again here because Stop clears it; a restart would otherwise let the new
                // threads exit at once. The threads of the last start end on their next check.
                isWorking = true;
                // Each thread copies this value when it begins. After Start, Stop and Start the
                // count goes from 1 to 2, and the first-generation threads see 1 != 2 and return.
                startCount++;
                var iocommand = ServerHostManager.GetServerHost()?.Project?.Objects.Values.OfType<IOCommand>().FirstOrDefault();
                // Without an IOCommand, no tag is subscribed and no upload thread starts, but
                // Status still becomes Running and the ticket and stop-status threads still start.
                if (iocommand != null)
                {
                    foreach (var item in ElectornDic)
                    {
                        var device = iocommand.GetDevcieById(item.Value.MELLARIADeviceId);
                        if (device is SMTDevice)
                        {
                            // Stop looks up the same tag by the same name to remove this handler.
                            var tag = device.IoTags["生产过程数据"];
                            if (tag != null)
                                ((ITag)tag).ValueChanged += Tag_ValueChanged;
                            // One upload thread for each SMT device, given its MES device ID. No
                            // reference is kept, so a thread ends only through isWorking or
                            // startCount.
                            new Thread(UpdateSMTDataToMes).Start(item.Value.MesDeviceId);
                        }
                        else
                        {
                            Logger.Warn(item.Value.MELLARIADeviceId + " 设备没有找到,请检查工程配置");
                        }
                    }
                }
                Status = ControllerStatus.Running;
                IsRunning = true;
                new Thread(RefreshMesTickt).Start();
                new Thread(CheckMesDevcieStopStatus).Start();
                return true;
            }
            catch (Exception e)
            {
                // When an exception ends Start early, Status stays Starting and any threads
                // already started keep running.
                Logger.Error(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// 清除SMD设备中的MesId
        /// </summary>
        public void ClearMesId()
        {
            var iocommand = ServerHostManager.GetServerHost()?.Project?.Objects.Values.OfType<IOCommand>().FirstOrDefault();
            if (iocommand != null)
            {
                try
                {
                    foreach (var item in ElectornDic)
                    {
                        var device = iocommand.GetDevcieById(item.Value.MELLARIADeviceId) as SMTDevice;
                        if (device != null)
                        {
                            // Reverses UpdateMesId for each mapped SMT device: it sets an empty
                            // MES ID and no file server.
                            device.MesDeviceId = "";
                            device.MesFileServer = null;
                        }
                        else
                        {
                            Logger.Warn(item.Value.MELLARIADeviceId + " 设备没有找到,请检查工程配置");
                        }
                    }
                   
                }
                catch (Exception)
                {

                }

            }
        }
        /// <summary>
        /// Copies each map key, which is the MES device ID, and the shared MesFileServer onto the
        /// matching SMT device. IDs with no match are only logged, and any exception silently ends
        /// the loop.
        /// </summary>
        public void UpdateMesId()
        {
            var iocommand = ServerHostManager.GetServerHost()?.Project?.Objects.Values.OfType<IOCommand>().FirstOrDefault();
            if (iocommand != null)
            {
                try
                {
                    foreach (var item in ElectornDic)
                    {
                        var device = iocommand.GetDevcieById(item.Value.MELLARIADeviceId) as SMTDevice;
                        if (device != null)
                        {
                            device.MesDeviceId = item.Key;
                            device.MesFileServer = Setting.MesFileServer;
                        }
                        else
                        {
                            Logger.Warn(item.Value.MELLARIADeviceId + " 设备没有找到,请检查工程配置");
                        }
                    }
                }
                catch (Exception)
                {

                }

            }
        }
        /// <summary>
        /// Status reaches Stopped before the tags are released and before isWorking is cleared.
        /// Worker threads see the flag only at their next check, so one may still be pushing after
        /// Stop returns.
        /// </summary>
        public override bool Stop()
        {
            Status = ControllerStatus.Stopping;
             
            // 反订阅插件事件
            Status = ControllerStatus.Stopped;
            var iocommand = ServerHostManager.GetServerHost()?.Project?.Objects.Values.OfType<IOCommand>().FirstOrDefault();
            if (iocommand != null)
            {
                try
                {
                    foreach (var item in ElectornDic)
                    {
                        // Unlike Start, this looks for the tag on any device type, not only on an
                        // SMTDevice.
                        var device = iocommand.GetDevcieById(item.Value.MELLARIADeviceId);
                        if (device != null)
                        {
                            var tag = device.IoTags["生产过程数据"];
                            if (tag != null)
                                ((ITag)tag).ValueChanged -= Tag_ValueChanged;
                        }
                        else
                        {
                            Logger.Warn(item.Value.MELLARIADeviceId + " 设备没有找到,请检查工程配置");
                        }
                    }
                }
                catch (Exception)
                {

                }

            }
            isWorking = false;
            IsRunning = false;
            // CacheManager can be null here only if Start never ran and none was assigned.
            CacheManager?.Stop();
            return true;

        }

        public override bool Exit()
        {
            if (IsRunning)
                this.Stop();
            return true;
        }
        public override bool Save()
        {
            return SaveAs(FullFileName);
        }

        public override bool SaveAs(string fileName)
        {
            // Writes Setting to the given file, including the device map shared with ElectornDic.
            Repository = new JsonRepository(fileName) { Model = Setting };
            Repository.Save();
            return true;
        }

        /// <summary>
        /// Turns both kinds of slash into the platform separator. A relative name is placed under
        /// the project directory, so ElectronToolKit with Cache becomes
        /// &lt;ProjectDir&gt;/ElectronToolKit/Cache. A rooted container, or no project at all, uses
        /// the names as given.
        /// </summary>
        private string GetDirFullName(string containerName,string dirName)
        {
            containerName = containerName.Replace("\\", Path.DirectorySeparatorChar.ToString()).Replace("/", Path.DirectorySeparatorChar.ToString());
            dirName = dirName.Replace("\\", Path.DirectorySeparatorChar.ToString()).Replace("/", Path.DirectorySeparatorChar.ToString());
            var project = ServerHostManager.GetServerHost().Project;
            if (project == null || Path.IsPathRooted(containerName))
                return Path.Combine(containerName, dirName);
            return Path.Combine(project.ProjectDir.Replace("\\", Path.DirectorySeparatorChar.ToString()).Replace("/", Path.DirectorySeparatorChar.ToString()), containerName, dirName);
        }

        /// <summary>
        /// Makes sure the remote folders exist, then streams the file in 102,400-byte chunks to url
        /// + floderPath + fileName. Any exception, such as a missing local file or a refused
        /// upload, returns false.
        /// </summary>
        public bool UpLoadFile(string url, string userName, string password, string sourceFile, string floderPath, string fileName)
        {
            try
            {


                // floderPath must end with '/': only the part before its last '/' is created, and
                // fileName is appended to it directly.
                FtpCheckDirectoryExist(url, userName, password, floderPath);
                FtpWebRequest ftpClient = (FtpWebRequest)FtpWebRequest.Create(url + floderPath + fileName);
                ftpClient.Credentials = new NetworkCredential(userName, password);
                ftpClient.Method = WebRequestMethods.Ftp.UploadFile;
                ftpClient.KeepAlive = false;
                ftpClient.UseBinary = true;
                using (Stream requestStream = ftpClient.GetRequestStream())
                {
                    using (Stream fileStream = new FileStream(sourceFile, FileMode.Open))
                    {
                        long length = fileStream.Length;
                        int bufferLength = 1024 * 100;
                        byte[] buffer = new byte[bufferLength];
                        int readcount = fileStream.Read(buffer, 0, bufferLength);
                        long currentProgress = readcount;
                        while (readcount != 0)//当读取长度为 0时，读取完毕。
                        {
                            requestStream.Write(buffer, 0, readcount);
                            readcount = fileStream.Read(buffer, 0, bufferLength);
                            currentProgress += readcount;
                        }

                        requestStream.Close();

                        ftpClient.Abort();

                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Creates each level in turn, so /ElectronToolKit/D1/ yields /ElectronToolKit/ and then
        /// /ElectronToolKit/D1/. A failure on one level is ignored and the next level is still
        /// tried.
        /// </summary>
        private void FtpCheckDirectoryExist(string url, string userName, string password, string destFilePath)
        {
            string[] list = FtpParseDirectory(destFilePath).Split('/');

            string destDir = "/";

            for (int i = 0; i < list.Length; i++)
            {
                string subDir = list[i];
                if (subDir != null && subDir.Length > 0)
                {
                    try
                    {
                        destDir = destDir + subDir + "/";
                        FtpMakeDir(url, userName, password, destDir);
                    }
                    catch (Exception )
                    {

                    }
                }
            }
        }
        /// <summary>
        /// With no '/', LastIndexOf returns -1 and Substring throws; UpLoadFile's catch turns that
        /// into false.
        /// </summary>
        private string FtpParseDirectory(string destFilePath)
        { 
            return destFilePath.Substring(0,destFilePath.LastIndexOf("/"));
        }
        /// <summary>
        /// Tests for the directory by listing it. Any failure to list counts as absent and triggers
        /// an attempt to create it, and a failure of that attempt is ignored.
        /// </summary>
        private void FtpMakeDir(string serverPath, string userName, string passWord, string localFile)
        {
            bool fileExists = false;
            FtpWebRequest req = (FtpWebRequest)FtpWebRequest.Create(serverPath + localFile);
            req.Credentials = new NetworkCredential(userName, passWord);
            try
            {
                req.Method = WebRequestMethods.Ftp.ListDirectory;
                FtpWebResponse response = (FtpWebResponse)req.GetResponse();
                response.Close();
                fileExists = true;
            }
            catch (Exception ex)
            {
                fileExists = false;
            }
            req.Abort();
            if (fileExists == false)
            {
                //文件不存在就创建一个新的
                FtpWebRequest reqFTP;
                reqFTP = (FtpWebRequest)FtpWebRequest.Create(serverPath + localFile);
                reqFTP.Credentials = new NetworkCredential(userName, passWord);
                reqFTP.Method = WebRequestMethods.Ftp.MakeDirectory;
                try
                {
                    FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                    response.Close();
                }
                catch (Exception ex)
                {
                    reqFTP.Abort();
                }
                reqFTP.Abort();
            }
        }
    }
}
