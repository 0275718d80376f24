/*
 * Downloads one file from a FileTransferServer over a new TCP connection on a thread-pool task,
 * and raises progress events on that task's thread. Init only stores the endpoint and both paths,
 * so it has to run before BeginDownLoad, whose background task reads those fields. DownLoad sends
 * the download command and the remote path. A NotExist reply becomes TransferFileNotExist;
 * otherwise the announced number of bytes is streamed into the local file. Any exception deletes
 * the local file and, unless Dispose has run, is reported as TransferError.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.SuperSocket.Server;

namespace ZALVIRIO.SCADA.SuperSocket.Client.DownLoad
{
    /// <summary>
    /// 下载引擎：Init 指定服务端（FileTransferServer）的文件与本地保存路径，BeginDownLoad 在后台下载；
    /// 事件在传输线程上触发
    /// </summary>
    public class DownLoadEngine : IDisposable
    {
        private string _ip;
        private int _port;
        private string _remoteFile;
        private string _localFile;
        /// <summary>
        /// Set as soon as DownLoad connects, so that Dispose on another thread can close the socket
        /// and end a blocked read.
        /// </summary>
        private volatile TcpClient _client;
        /// <summary>
        /// Lets the error handler stay silent for failures caused by Dispose closing the
        /// connection.
        /// </summary>
        private volatile bool _disposed;

        public event Action<EventArgs> TransferComplete;

        public event Action<TransferErrorEventArgs> TransferError;

        public event Action<TransferFileNotExistEventArgs> TransferFileNotExist;

        public event Action<TransferStepEventArgs> TransferStep;

        public void Init(string ip, int port, string remoteFile, string localFile)
        {
            _ip = ip;
            _port = port;
            _remoteFile = remoteFile;
            _localFile = localFile;
        }

        public void BeginDownLoad()
        {
            Task.Run(() =>
            {
                try
                {
                    DownLoad();
                }
                catch (Exception ex)
                {
                    // Any file at _localFile is removed, including one that already existed if the
                    // failure happened before File.Create, such as a connect timeout.
                    if (File.Exists(_localFile))
                    {
                        File.Delete(_localFile);
                    }
                    if (!_disposed)
                    {
                        TransferError?.Invoke(new TransferErrorEventArgs(ex));
                    }
                }
            });
        }

        private void DownLoad()
        {
            using (var client = _client = FileTransferProtocol.Connect(_ip, _port))
            using (var stream = client.GetStream())
            using (var reader = FileTransferProtocol.Reader(stream))
            using (var writer = FileTransferProtocol.Writer(stream))
            {
                writer.Write(FileTransferProtocol.DownLoad);
                writer.Write(_remoteFile);
                // The state byte picks the path: NotExist ends without TransferComplete, Ok
                // continues, and Error or any other value makes Check throw.
                var state = reader.ReadByte();
                if (state == FileTransferProtocol.NotExist)
                {
                    TransferFileNotExist?.Invoke(new TransferFileNotExistEventArgs(_remoteFile));
                    return;
                }
                TransferEngine.Check(state, reader);
                // The Int64 length follows Ok; for example 150000 bytes with 65536-byte chunks
                // takes at least three reads: 65536, 65536 and 18928.
                var totalLen = reader.ReadInt64();
                var dir = Path.GetDirectoryName(Path.GetFullPath(_localFile));
                // GetFullPath comes first so that a bare file name resolves to the current
                // directory instead of an empty directory name.
                Directory.CreateDirectory(dir);
                using (var file = File.Create(_localFile))
                {
                    var buffer = new byte[FileTransferProtocol.ChunkSize];
                    for (long received = 0; received < totalLen;)
                    {
                        // Each read asks for no more than the bytes still owed, so nothing past
                        // the file's end is taken from the stream.
                        var count = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, totalLen - received));
                        // A zero read means the server closed the connection before sending all
                        // totalLen bytes.
                        if (count <= 0)
                        {
                            throw new EndOfStreamException("下载的文件不完整：" + _remoteFile);
                        }
                        file.Write(buffer, 0, count);
                        received += count;
                        // Raised once per successful read, so the number of steps depends on how
                        // the network delivers data, not only on ChunkSize.
                        TransferStep?.Invoke(new TransferStepEventArgs(received, totalLen));
                    }
                }
            }
            // Raised only after the using blocks have closed both the file and the connection.
            TransferComplete?.Invoke(EventArgs.Empty);
        }

        public void Dispose()
        {
            // Set before closing, so the exception this causes in the transfer task is not
            // reported.
            _disposed = true;
            _client?.Dispose();
        }
    }
}
