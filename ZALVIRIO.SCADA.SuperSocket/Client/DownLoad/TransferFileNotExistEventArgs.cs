/*
 * Carries the remote path that the server answered with NotExist, exactly as it was given to
 * DownLoadEngine.Init.
 */
using System;

namespace ZALVIRIO.SCADA.SuperSocket.Client.DownLoad
{
    /// <summary>
    /// 要下载的服务端文件不存在
    /// </summary>
    public class TransferFileNotExistEventArgs : EventArgs
    {
        public TransferFileNotExistEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }
}
