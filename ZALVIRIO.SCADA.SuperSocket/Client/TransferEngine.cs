/*
 * Uploads a local file to a FileTransferServer on a thread-pool task, opening one TCP connection
 * per StartUpLoad call. StartUpLoad checks the local file synchronously and reports a missing file
 * through both err and TransferError; everything after that is reported only through events.
 * UpLoad sends the command, remote path and length, then handles the Busy and Exists replies and
 * the overwrite answer. It then streams the bytes and waits for the server's final Ok. Check,
 * which DownLoadEngine also uses, turns any reply other than Ok into an IOException.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.SuperSocket.Server;

namespace ZALVIRIO.SCADA.SuperSocket.Client
{
    /// <summary>
    /// 上传引擎：每次 StartUpLoad 开一个连接，按 FileTransferProtocol 发送文件
    /// </summary>
    internal class TransferEngine : ITransferEngine
    {
        /// <summary>
        /// Holds the latest connection so Dispose can close it; if uploads overlap, only the most
        /// recent one is referenced.
        /// </summary>
        private volatile TcpClient _client;
        private volatile bool _disposed;

        public FileUploadingEvents FileUploadingEvents { get; } = new FileUploadingEvents();

        public void StartUpLoad(string ip, int port, string localFile, string remoteFile, ref string err)
        {
            if (!File.Exists(localFile))
            {
                err = "本地文件不存在：" + localFile;
                // Raised synchronously on the caller's thread, unlike every other event of the
                // engine.
                FileUploadingEvents.OnTransferError(new FileNotFoundException(err, localFile));
                return;
            }
            Task.Run(() =>
            {
                try
                {
                    UpLoad(ip, port, localFile, remoteFile);
                }
                catch (Exception ex)
                {
                    if (!_disposed)
                    {
                        FileUploadingEvents.OnTransferError(ex);
                    }
                }
            });
        }

        private void UpLoad(string ip, int port, string localFile, string remoteFile)
        {
            // The file is opened before connecting, so a locked or unreadable file fails before
            // any network traffic; FileShare.Read still lets others read it.
            using (var file = new FileStream(localFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var client = _client = FileTransferProtocol.Connect(ip, port))
            using (var stream = client.GetStream())
            using (var reader = FileTransferProtocol.Reader(stream))
            using (var writer = FileTransferProtocol.Writer(stream))
            {
                var totalLen = file.Length;
                writer.Write(FileTransferProtocol.UpLoad);
                writer.Write(remoteFile);
                // The length is taken once here, and the loop below sends at most this many bytes.
                writer.Write(totalLen);
                var state = reader.ReadByte();
                if (state == FileTransferProtocol.Busy)
                {
                    // Busy is followed by the IP of the client that is uploading now; this ends
                    // the attempt with neither TransferError nor TransferComplete.
                    FileUploadingEvents.OnTransferFileExistUploding(reader.ReadString());
                    return;
                }
                if (state == FileTransferProtocol.Exists)
                {
                    var overwrite = FileUploadingEvents.OnFileExist();
                    // The server waits for this bool after Exists, so it must be sent even when
                    // the answer is no.
                    writer.Write(overwrite);
                    if (!overwrite)
                    {
                        throw new IOException("服务端文件已存在：" + remoteFile);
                    }
                    // After a yes, the server sends a second state byte, normally Ok.
                    state = reader.ReadByte();
                }
                Check(state, reader);
                FileUploadingEvents.OnTransferStart();
                var buffer = new byte[FileTransferProtocol.ChunkSize];
                long sent = 0;
                int count;
                // Each read is capped at the bytes still owed; for example 100000 bytes are sent
                // as 65536 and then 34464.
                while ((count = file.Read(buffer, 0, (int)Math.Min(buffer.Length, totalLen - sent))) > 0)
                {
                    stream.Write(buffer, 0, count);
                    sent += count;
                    FileUploadingEvents.OnTransferStep(sent, totalLen);
                }
                // The server sends this last reply after storing the file; an Error reply carries
                // the server's reason.
                Check(reader.ReadByte(), reader);
                FileUploadingEvents.OnTransferComplete();
            }
        }

        /// <summary>
        /// 服务端应答不是 Ok 时抛出其原因
        /// </summary>
        internal static void Check(byte state, BinaryReader reader)
        {
            // Error is followed by a length-prefixed reason string, which becomes the exception
            // message.
            if (state == FileTransferProtocol.Error)
            {
                throw new IOException(reader.ReadString());
            }
            if (state != FileTransferProtocol.Ok)
            {
                throw new IOException("服务端应答无效：" + state);
            }
        }

        public void Dispose()
        {
            // Set before closing, so the exception the closed socket causes in UpLoad is not
            // reported as TransferError.
            _disposed = true;
            _client?.Dispose();
        }
    }
}
