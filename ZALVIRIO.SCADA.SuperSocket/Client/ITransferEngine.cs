/*
 * Declares the public upload contract and its event hub. Callers get an engine from
 * TransferEngineFactory, subscribe to FileUploadingEvents, then call StartUpLoad. The engine
 * raises each event through the matching internal On method, which invokes it only when a handler
 * is attached. FileExist is the only event whose return value the engine uses: it becomes the
 * overwrite answer sent back to the server.
 */
using System;

namespace ZALVIRIO.SCADA.SuperSocket.Client
{
    /// <summary>
    /// 上传文件到服务端（FileTransferServer）的传输引擎
    /// </summary>
    public interface ITransferEngine : IDisposable
    {
        /// <summary>
        /// 上传过程的事件，在 StartUpLoad 前挂接
        /// </summary>
        FileUploadingEvents FileUploadingEvents { get; }

        /// <summary>
        /// 在后台把本地文件 localFile 上传为服务端的 remoteFile；无法开始时 err 为原因并触发 TransferError
        /// </summary>
        void StartUpLoad(string ip, int port, string localFile, string remoteFile, ref string err);
    }

    /// <summary>
    /// 上传过程的事件（在传输线程上触发）
    /// </summary>
    public class FileUploadingEvents
    {
        public event Action<TransferStartEventArgs> TransferStart;

        /// <summary>
        /// 服务端已有同名文件：返回 true 覆盖，否则以 TransferError 结束
        /// </summary>
        public event Func<EventArgs, bool> FileExist;

        public event Action<EventArgs> TransferComplete;

        public event Action<TransferErrorEventArgs> TransferError;

        public event Action<TransferFileExistUplodingEventArgs> TransferFileExistUploding;

        public event Action<TransferStepEventArgs> TransferStep;

        internal void OnTransferStart()
        {
            TransferStart?.Invoke(new TransferStartEventArgs());
        }

        internal bool OnFileExist()
        {
            // With several FileExist handlers, only the last handler's return value counts. With
            // none, the result is false and the upload ends without overwriting.
            return FileExist?.Invoke(EventArgs.Empty) == true;
        }

        internal void OnTransferComplete()
        {
            TransferComplete?.Invoke(EventArgs.Empty);
        }

        internal void OnTransferError(Exception exception)
        {
            TransferError?.Invoke(new TransferErrorEventArgs(exception));
        }

        internal void OnTransferFileExistUploding(string remoteIP)
        {
            // Wraps the IP that the server reported as the current uploader into a
            // ServerUploadStateInfo.
            TransferFileExistUploding?.Invoke(new TransferFileExistUplodingEventArgs(new ServerUploadStateInfo { RemoteIP = remoteIP }));
        }

        internal void OnTransferStep(long transferLen, long totalLen)
        {
            TransferStep?.Invoke(new TransferStepEventArgs(transferLen, totalLen));
        }
    }

    public static class TransferEngineFactory
    {
        /// <summary>
        /// Returns a new engine on each call; engines share no state with each other.
        /// </summary>
        public static ITransferEngine CreateTransferEngine()
        {
            return new TransferEngine();
        }
    }
}
