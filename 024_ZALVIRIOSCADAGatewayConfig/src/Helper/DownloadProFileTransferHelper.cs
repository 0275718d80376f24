/*
 * Moves SCADA project files between this workstation and a gateway, driving the transfer with
 * remote method calls over the gateway channel plus a separate file-transfer engine on a fixed
 * port. Each method first queries or notifies the gateway, then registers handlers on the engine
 * and starts the transfer, so completion, errors and progress are handled later on thread-pool
 * tasks. Every handler that ends a transfer hides the control's progress overlay through its
 * dispatcher, and the progress handler shows it. StartDownloadPro pushes a zipped local project to
 * the gateway, StartUploadPro pulls one back and unpacks it, and GetProjectFile fetches a single
 * file and hands its path to a caller-supplied callback.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using ZALVIRIO.SCADA.GatewayConfig.Clients;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ScadaEnvironment;
using ZALVIRIO.SCADA.Helper.ZipHelper;
using ZALVIRIO.SCADA.SuperSocket.Client;
using ZALVIRIO.SCADA.SuperSocket.Client.DownLoad;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.GatewayConfig.Helper
{
    public class DownloadProFileTransferHelper
    {
        /// <summary>
        /// Copies the local project into a temp folder, zips it, and uploads the zip to the gateway
        /// directory reported by the gateway. Once the upload completes, it asks the gateway to
        /// apply that zip. The method returns once the upload starts, so transfer results reach the
        /// user through the handlers and message boxes, not through errMsg.
        /// </summary>
        public static void StartDownloadPro(BaseMELLARIAUserControl control, ITransferEngine engine, IGatewayChannel gatewayChannel, string ip, string sourceDirPath, out string errMsg, System.Collections.Generic.IEnumerable<string> excludeFiles)
        {
            errMsg = string.Empty;
            // Asks the gateway for its project storage directory, waiting up to 5000 ms; a null
            // result also covers a null channel.
            var invokeMessage = gatewayChannel?.ExecRemoteMethod<InvokeMessage>("GetDownloadProDir", null, null, 5000);
            // Rejects three cases: no reply, a failed call, or a successful call with an empty
            // path.
            if (invokeMessage == null || !invokeMessage.IsSuccess || (invokeMessage.IsSuccess && string.IsNullOrEmpty(invokeMessage.ReturnBody)))
            {
                // A missing reply or empty path gets a locally built explanation. A failed call
                // instead passes the gateway's own error text through unchanged.
                if (invokeMessage == null || (invokeMessage.IsSuccess && string.IsNullOrEmpty(invokeMessage.ReturnBody)))
                {
                    errMsg = ip + "：无法获取远程存储工程文件的路径\r\n";
                    if (invokeMessage == null)
                    {
                        errMsg += "可能为网络超时，请确认网络是否连通或者网络是否稳定\r\n";
                    }
                    else
                    {
                        errMsg += "远程调用成功返回，但返回远程存储工程文件的路径为空\r\n";
                    }
                }
                else
                {
                    errMsg = invokeMessage.ErrorMsg;
                }
                control.Dispatcher.Invoke(() => { control.AnimationConfig.Hide(); });
                return;
            }

            // Joins the configured exclude paths with the extra names using ';'. For example, a
            // config value "a;b" with extra files ["x","y"] gives "a;b;x;y". An empty, non-null
            // list leaves a trailing ';'.
            string excludeStr = SystemConfigService.GetInstance().SystemConfig.DownOrUploadExcludePaths + (excludeFiles == null ? "" : ";" + string.Join(";", excludeFiles));

            string tmpFileDir = string.Empty;
            string zipFileOutPath = string.Empty;
            string userName = TokenHelper.GetUserName(gatewayChannel?.SessionId);
            if (!string.IsNullOrWhiteSpace(userName))
            {
                Logger.Info($"#Gateway ExecRemoteMethod: 读取工程  user: {userName}");
            }
            try
            {
                //复制工程目录下的配置文件到一个临时目录
                tmpFileDir = FolderAndFileHelper.CopyFolder(sourceDirPath, OSCommand.GetSystemTmpDir(), excludeStr);

                // The copy helper returns the new folder's path, so a missing folder means the
                // copy did not produce anything to zip.
                if (!Directory.Exists(tmpFileDir))
                {
                    var msg = "复制工程到临时文件夹不成功";
                    Logger.Warn(msg);
                    ScadaWorkbenchManager.ShowMessage(msg, null);
                    control.Dispatcher.Invoke(() => { control.AnimationConfig.Hide(); });
                    return;
                }

                //压缩临时目录下的配置文件到临时目录
                zipFileOutPath = tmpFileDir + ".zip";
                // The zip sits beside the temp folder with the same name, so a temp folder
                // "/tmp/Proj" yields "/tmp/Proj.zip".
                ZipHelper.Compress(tmpFileDir, zipFileOutPath, true, false);

                //删除拷贝临时文件夹中的文件
                if (Directory.Exists(tmpFileDir))
                {
                    // Only the zip is needed from here on. The copied folder is removed now, while
                    // the zip itself is kept until the upload finishes.
                    Directory.Delete(tmpFileDir, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "拷贝工程到临时文件夹出错或者压缩工程文件时出现错误或者删除临时文件出现异常，原因可能为打开了相应目录");
                control.Dispatcher.Invoke(() => { control.AnimationConfig.Hide(); });
                return;
            }
            // Places the zip's file name under the gateway directory and converts backslashes to
            // '/'. For example, "D:\proj" and "Proj.zip" become "D:/proj/Proj.zip".
            string remoteSaveFileName = (Path.Combine(invokeMessage.ReturnBody, Path.GetFileName(zipFileOutPath)) ?? "").Replace("\\", "/");

            //计算上传速度的计时器
            DateTime dtTime = DateTime.Now;
            var tmpErrMsg = string.Empty;
            //构造传输对象
            engine.FileUploadingEvents.TransferStart += args => { };
            // Answers true to every existing-file query the engine raises.
            engine.FileUploadingEvents.FileExist += (args) => { return true; };
            // The follow-up call is only made after the bytes have arrived. It runs on a task so
            // the engine callback does not wait through the call's 60-second timeout.
            engine.FileUploadingEvents.TransferComplete += args =>
            {
                Task.Factory.StartNew(() =>
                {
                    var rpcInvokeMessage = gatewayChannel?.ExecRemoteMethod<InvokeMessage>("DownLoadProject", new object[] { remoteSaveFileName }, null, 60000);

                    if (rpcInvokeMessage == null || !rpcInvokeMessage.IsSuccess)
                    {
                        var aTmpErrMsg = rpcInvokeMessage == null ? "调用写入工程超时" : rpcInvokeMessage.ErrorMsg;
                        var msg = ip + "：" + aTmpErrMsg + "\r\n";
                        Logger.Warn(msg);
                        ScadaWorkbenchManager.ShowMessage(msg, null);
                    }
                    // The local zip is deleted whether or not the gateway accepted the project.
                    if (File.Exists(zipFileOutPath))
                    {
                        File.Delete(zipFileOutPath);
                    }
                    control.Dispatcher.Invoke(() => { control.AnimationConfig.Hide(); });
                });
            };
            engine.FileUploadingEvents.TransferError += args =>
            {
                Task.Factory.StartNew(() =>
                {
                    var msg = ip + "：传输错误：" + args.Exception.Message + "\r\n";
                    Logger.Warn(msg);
                    ScadaWorkbenchManager.ShowMessage(msg, null);
                    control.Dispatcher.Invoke(() => { control.AnimationConfig.Hide(); });
                });
            };
            engine.FileUploadingEvents.TransferFileExistUploding += args =>
            {
                Task.Factory.StartNew(() =>
                {
                    // The engine reports that another client is already uploading; the message
                    // names that client's remote IP.
                    var msg = ip + "：存在有其他客户端（" + args.ServerUploadStateInfo.RemoteIP + "）正在上传文件到服务器，请稍后再尝试\r\n";
                    Logger.Warn(msg);
                    ScadaWorkbenchManager.ShowMessage(msg, null);
                    control.Dispatcher.Invoke(() => { control.AnimationConfig.Hide(); });
                });
            };
            engine.FileUploadingEvents.TransferStep += args =>
            {
                //计算出速度实时
                var speedMsg = string.Format("{0}Mb/s", (float) args.TransferLen/1024/1024*1000/(DateTime.Now - dtTime).TotalMilliseconds);
                // Progress is transferred bytes times 100 over total. For example, 5 MB of 20 MB
                // gives 25.
                var percent = args.TransferLen*100/args.TotalLen;
                control.Dispatcher.Invoke(() =>
                {
                    control.AnimationConfig.Show();
                    control.AnimationConfig.MsgContent = $"正在传输到{ip} 传输完成 {percent}%";
                });
            };
            string tag = string.Empty;
            engine.StartUpLoad(ip, 7673, zipFileOutPath, remoteSaveFileName, ref tag);

            if (!string.IsNullOrEmpty(tmpErrMsg))
            {
                errMsg += tmpErrMsg;
            }
        }

        /// <summary>
        /// Asks the gateway to package the project at projectPath, then downloads the resulting zip
        /// into desDirPath and extracts it there. Like StartDownloadPro, it returns once the
        /// download begins.
        /// </summary>
        public static void StartUploadPro(BaseMELLARIAUserControl control, DownLoadEngine downLoadEngine, IGatewayChannel gatewayChannel, string ip, string projectPath, string desDirPath, out string errMsg)
        {
            errMsg = string.Empty;
            // The gateway's reply body is the remote path of the zip it prepared; the wait allows
            // up to 60000 ms.
            var invokeMessage = gatewayChannel?.ExecRemoteMethod<InvokeMessage>("UpLoadProject", new object[] { projectPath },null,60000);


            if (invokeMessage == null || !invokeMessage.IsSuccess || (invokeMessage.IsSuccess && string.IsNullOrEmpty(invokeMessage.ReturnBody)))
            {  
                // A failed or missing reply gets a generic header line. Detail is then added from
                // the gateway's error text if any, otherwise from a network-timeout hint.
                if (invokeMessage == null || !invokeMessage.IsSuccess)
                {
                    errMsg = ip + "：调用读取工程失败\r\n";
                    if (!string.IsNullOrEmpty(invokeMessage?.ErrorMsg))
                    { 
                        // An error text containing "Premission" is replaced with a login-required
                        // message instead of being shown verbatim.
                        if (invokeMessage.ErrorMsg.Contains("Premission"))
                        {
                            errMsg += "用户需要登录才能进行读取操作！\r\n";
                        }
                        else
                        {
                            errMsg += invokeMessage.ErrorMsg + "\r\n";
                        }
                    }
                    else
                    {
                        errMsg += "可能为网络超时，请确认网络是否联通或者网络是否稳定\r\n";
                    }
                }
                else if (invokeMessage.IsSuccess && string.IsNullOrEmpty(invokeMessage.ReturnBody))
                {
                    errMsg += "无法获取服务器的工程文件的所在路径，远程调用成功返回，但返回的路径为空\r\n";
                }
                control.Dispatcher.Invoke(() => { control.AnimationConfig.Hide(); });

                return;
            }

            string userName = TokenHelper.GetUserName(gatewayChannel?.SessionId);
            if (!string.IsNullOrWhiteSpace(userName))
            {
                Logger.Info($"#Gateway ExecRemoteMethod: 下发工程  user: {userName}");
            }

            string remoteFilePath = invokeMessage.ReturnBody;
           
            //从网关下载的工程文件的而路径
            string localSaveFileTmpName = Path.Combine(desDirPath, Guid.NewGuid() + ".zip");
            //计算上传速度的计时器
            DateTime dtTime = DateTime.Now;
            downLoadEngine.TransferComplete += args =>
            {
                Task.Factory.StartNew(() =>
                {
                    var isSuccess = true;
                    // The completion event alone is not trusted. Extraction runs only if the zip
                    // actually exists locally.
                    if (File.Exists(localSaveFileTmpName))
                    {
                        isSuccess = true;
                        //解压到工程
                        try
                        {
                            ZipHelper.UnZip(localSaveFileTmpName, desDirPath);
                        }
                        catch (Exception ex)
                        {
                            isSuccess = false;
                            Logger.Exception(ex);
                            ScadaWorkbenchManager.ShowException(ex, "解压工程文件时出现错误");
                        }
                    }
                    else
                    {
                        isSuccess = false;
                        ScadaWorkbenchManager.ShowMessage("读取出现错误，未能找到临时的压缩文件", null);
                    }

                    //删除临时文件
                    if (File.Exists(localSaveFileTmpName))
                    {
                        // The temporary zip is removed whether extraction succeeded or not, so
                        // only the extracted files remain.
                        File.Delete(localSaveFileTmpName);
                    }
                    control.Dispatcher.Invoke(() => { control.AnimationConfig.Hide(); });
                    // The completion message is shown only when extraction ran without an
                    // exception.
                    if (isSuccess)
                    {
                        ScadaWorkbenchManager.ShowMessage("读取工程完成", null);
                    }
                });
            };
            downLoadEngine.TransferError += args =>
            {
                Task.Factory.StartNew(() =>
                {
                    Logger.Exception(args.Exception);
                    ScadaWorkbenchManager.ShowMessage("传输错误：" + args.Exception.Message, null);
                    control.Dispatcher.Invoke(() => { control.AnimationConfig.Hide(); });
                });
            };
            downLoadEngine.TransferFileNotExist += args =>
            {
                Task.Factory.StartNew(() =>
                {
                    ScadaWorkbenchManager.ShowMessage("服务器文件不存在：" + args.FileName, null);
                    control.Dispatcher.Invoke(() => { control.AnimationConfig.Hide(); });
                });
            };
            downLoadEngine.TransferStep += args =>
            {
                //计算出速度实时
                var speedMsg = string.Format("{0}Mb/s", (float) args.TransferLen/1024/1024*1000/(DateTime.Now - dtTime).TotalMilliseconds);
                var percent = args.TransferLen*100/args.TotalLen;
                control.Dispatcher.Invoke(() =>
                {
                    control.AnimationConfig.Show();
                    control.AnimationConfig.MsgContent = $"正在从{ip}传输 传输进度 {percent}%";
                });
            };
            // The engine is configured with the remote zip path and local target before the
            // download is started.
            downLoadEngine.Init(ip, 7673, remoteFilePath, localSaveFileTmpName);

            downLoadEngine.BeginDownLoad();
        }

        /// <summary>
        /// Downloads one gateway file to localSaveFileTmpName on a fresh engine, then raises
        /// completeEvent with that local path. Because downLoadEngine is passed by ref, the
        /// caller's variable ends up holding the new engine.
        /// </summary>
        public static void GetProjectFile(BaseMELLARIAUserControl control, IGatewayChannel gatewayChannel, ref DownLoadEngine downLoadEngine, string ip, string localSaveFileTmpName, string serverIOFilePath, EventHandler<TransferCompleteEventArgs> completeEvent)
        {
            // With no server path, the method only logs a warning and returns, so no engine is
            // created and no transfer starts.
            if (string.IsNullOrEmpty(serverIOFilePath))
            {
                Logger.Warn("无法获取服务器工程文件所在路径" + serverIOFilePath);
                return;
            }
            // A stale file from an earlier run is removed so the completed download is the only
            // content at that path.
            if (File.Exists(localSaveFileTmpName))
            {
                File.Delete(localSaveFileTmpName);
            }
            // Any engine from a previous call is disposed before being replaced, which drops the
            // handlers it held.
            downLoadEngine?.Dispose();
            downLoadEngine=new DownLoadEngine();
            downLoadEngine.TransferComplete += args =>
            {
                //完成复制
                Task.Factory.StartNew(() =>
                {
                    // The callback runs on a thread-pool task with a null sender. Any UI work it
                    // does must be marshalled to the dispatcher by the callback itself.
                    completeEvent.Invoke(null, new TransferCompleteEventArgs(localSaveFileTmpName));
                });
            };
            downLoadEngine.TransferError += args =>
            {
                Task.Factory.StartNew(() =>
                {
                    Logger.Exception(args.Exception);
                    ScadaWorkbenchManager.ShowMessage(@"传输出现异常，请关闭页面重新加载！详情：" + Environment.NewLine + args.Exception.Message, null);
                    control.Dispatcher.Invoke(() => { control.AnimationConfig.Hide(); });
                });
            };
            downLoadEngine.TransferFileNotExist += args =>
            {
                Task.Factory.StartNew(() =>
                {
                    var msg = ("服务器文件不存在：" + args.FileName);
                    Logger.Warn(msg);
                    ScadaWorkbenchManager.ShowMessage(msg, null);
                    control.Dispatcher.Invoke(() => { control.AnimationConfig.Hide(); });
                });
            };
            downLoadEngine.TransferStep += args =>
            {
            };
            downLoadEngine.Init(ip, 7673, serverIOFilePath, localSaveFileTmpName);

            downLoadEngine.BeginDownLoad();
        }
    }


    /// <summary>
    /// Carries the local path of a finished download to the completion callback of GetProjectFile.
    /// The path can be set only through the constructor.
    /// </summary>
    public class TransferCompleteEventArgs : EventArgs
    {
        public string ZipFilePath { get; private set; }

        public TransferCompleteEventArgs(string zipFilePath)
        {
            ZipFilePath = zipFilePath;
        }
    }
}
