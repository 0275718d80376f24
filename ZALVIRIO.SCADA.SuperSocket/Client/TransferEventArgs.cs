/*
 * Event argument types shared by the upload and download engines. Code outside the class can set
 * none of their values except ServerUploadStateInfo.RemoteIP, which the upload engine fills with
 * an object initializer. TransferStepEventArgs holds running totals, so TransferLen divided by
 * TotalLen gives the fraction done; for example 131072 of 200000 is about 65.5 percent.
 */
using System;

namespace ZALVIRIO.SCADA.SuperSocket.Client
{
    /// <summary>
    /// 传输开始
    /// </summary>
    public class TransferStartEventArgs : EventArgs
    {
    }

    /// <summary>
    /// 传输出错（连接失败、对端拒绝或中断）
    /// </summary>
    public class TransferErrorEventArgs : EventArgs
    {
        public TransferErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        /// <summary>
        /// Whatever the transfer threw, for example a TimeoutException from connecting or an
        /// IOException carrying the server's reason.
        /// </summary>
        public Exception Exception { get; private set; }
    }

    /// <summary>
    /// 传输进度：每传完一块触发一次
    /// </summary>
    public class TransferStepEventArgs : EventArgs
    {
        public TransferStepEventArgs(long transferLen, long totalLen)
        {
            TransferLen = transferLen;
            TotalLen = totalLen;
        }

        /// <summary>
        /// 已传输的字节数
        /// </summary>
        public long TransferLen { get; private set; }

        /// <summary>
        /// 文件的总字节数
        /// </summary>
        public long TotalLen { get; private set; }
    }

    /// <summary>
    /// 服务端正在接收其他客户端上传的文件
    /// </summary>
    public class TransferFileExistUplodingEventArgs : EventArgs
    {
        public TransferFileExistUplodingEventArgs(ServerUploadStateInfo serverUploadStateInfo)
        {
            ServerUploadStateInfo = serverUploadStateInfo;
        }

        public ServerUploadStateInfo ServerUploadStateInfo { get; private set; }
    }

    /// <summary>
    /// 服务端的上传状态
    /// </summary>
    public class ServerUploadStateInfo
    {
        /// <summary>
        /// 正在上传的客户端的 IP
        /// </summary>
        public string RemoteIP { get; set; }
    }
}
