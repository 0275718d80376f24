/*
 * Holds the wire format used by both ends and the server that speaks it. FileTransferProtocol
 * defines the command and state bytes, the chunk size and timeout, and helpers that connect and
 * wrap a stream in UTF-8 readers and writers that leave the stream open. FileTransferServer
 * accepts connections in a background loop and serves each on its own task; a command byte and a
 * path choose between Receive and Send. Uploads go to a .tmp file that is moved into place only
 * when complete, and only one upload runs at a time, tracked by _upLoadingIP under _upLoadLock.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.SuperSocket.Server
{
    /// <summary>
    /// 文件传输的报文（BinaryWriter 编码，字符串为 UTF-8 带长度前缀）：
    /// 请求 = 命令字节 + 远程路径 [+ 上传时的文件长度 long]；应答 = 状态字节 [+ 附加内容]。
    /// 上传：应答 Ok 后客户端发送文件字节，服务端写完再应答 Ok；远程文件已存在时应答 Exists，
    /// 客户端回一个 bool（是否覆盖）；已有其他客户端在上传时应答 Busy + 其 IP。
    /// 下载：应答 Ok + 文件长度 long + 文件字节，或 NotExist。出错时应答 Error + 原因。
    /// </summary>
    internal static class FileTransferProtocol
    {
        /// <summary>
        /// Command bytes; one of them is the first byte of every request.
        /// </summary>
        public const byte UpLoad = 1;
        public const byte DownLoad = 2;

        /// <summary>
        /// State bytes reuse the command values but appear only in replies.
        /// </summary>
        public const byte Ok = 0;
        public const byte NotExist = 1;
        public const byte Exists = 2;
        public const byte Busy = 3;
        public const byte Error = 4;

        /// <summary>
        /// Both sides read and write in pieces of up to 64 KiB.
        /// </summary>
        public const int ChunkSize = 64 * 1024;
        /// <summary>
        /// Milliseconds, used for socket send and receive timeouts.
        /// </summary>
        public const int Timeout = 30000;

        /// <summary>
        /// 连接服务端（5 秒超时），收发超时为 Timeout
        /// </summary>
        public static TcpClient Connect(string ip, int port)
        {
            var client = new TcpClient { ReceiveTimeout = Timeout, SendTimeout = Timeout };
            // If the connect fails before 5 seconds are up, Wait throws an AggregateException
            // instead of reaching the TimeoutException below.
            if (!client.ConnectAsync(ip, port).Wait(5000))
            {
                client.Dispose();
                throw new TimeoutException(string.Format("连接{0}:{1}超时", ip, port));
            }
            return client;
        }

        public static BinaryReader Reader(Stream stream)
        {
            // leaveOpen is true, so disposing the reader or writer leaves the stream usable by the
            // other and by raw byte copies.
            return new BinaryReader(stream, Encoding.UTF8, true);
        }

        public static BinaryWriter Writer(Stream stream)
        {
            return new BinaryWriter(stream, Encoding.UTF8, true);
        }
    }

    /// <summary>
    /// 文件传输服务端：接收 ITransferEngine 上传的文件，向 DownLoadEngine 提供文件。
    /// 只接受写入 upLoadDirs 之下、读取 downLoadDirs 之下的路径；同一时间只接受一个上传。
    /// </summary>
    public class FileTransferServer
    {
        private readonly int _port;
        private readonly string[] _upLoadDirs;
        private readonly string[] _downLoadDirs;
        private readonly object _upLoadLock = new object();
        /// <summary>
        /// IP of the client whose upload is in progress, or null when there is none; read and
        /// written only under _upLoadLock.
        /// </summary>
        private string _upLoadingIP;
        /// <summary>
        /// Identifies the current listener; Accept loops only while this still matches, so Stop, or
        /// a later Start, ends an older loop.
        /// </summary>
        private volatile TcpListener _listener;

        public FileTransferServer(int port, string[] upLoadDirs, string[] downLoadDirs)
        {
            _port = port;
            // Both lists are made into full paths once, so IsIn can compare them by prefix with
            // request paths, which are normalized the same way.
            _upLoadDirs = upLoadDirs.Select(Path.GetFullPath).ToArray();
            _downLoadDirs = downLoadDirs.Select(Path.GetFullPath).ToArray();
        }

        /// <summary>
        /// 端口无法使用时记录警告并返回 false
        /// </summary>
        public bool Start()
        {
            // IPAddress.Any listens on all local interfaces.
            var listener = new TcpListener(IPAddress.Any, _port);
            try
            {
                listener.Start();
            }
            catch (Exception e)
            {
                Logger.Warn(string.Format("无法使用文件传输端口{0}：{1}", _port, e.Message));
                return false;
            }
            // Assigned before Accept starts, so the loop's first check passes.
            _listener = listener;
            Task.Run(() => Accept(listener));
            return true;
        }

        public void Stop()
        {
            var listener = _listener;
            _listener = null;
            // Stopping the listener makes the pending AcceptTcpClientAsync throw, which ends the
            // Accept loop.
            listener?.Stop();
        }

        private async Task Accept(TcpListener listener)
        {
            while (_listener == listener)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // Not awaited, so the loop goes straight back to accepting while this connection
                // is served.
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = FileTransferProtocol.Reader(stream))
            using (var writer = FileTransferProtocol.Writer(stream))
            {
                // A client that stays silent makes a blocking read fail after 30 seconds, which
                // lands in the catch below.
                stream.ReadTimeout = FileTransferProtocol.Timeout;
                try
                {
                    var command = reader.ReadByte();
                    // GetFullPath resolves segments such as .. before IsIn compares prefixes.
                    var path = Path.GetFullPath(reader.ReadString());
                    // Any other command byte gets no reply, and the connection just closes.
                    if (command == FileTransferProtocol.UpLoad)
                    {
                        Receive(client, reader, writer, path, reader.ReadInt64());
                    }
                    else if (command == FileTransferProtocol.DownLoad)
                    {
                        Send(writer, stream, path);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn("文件传输出错：" + ex.Message);
                    try
                    {
                        writer.Write(FileTransferProtocol.Error);
                        writer.Write(ex.Message);
                    }
                    catch (Exception)
                    {
                        // 连接已断开
                    }
                }
            }
        }

        private void Receive(TcpClient client, BinaryReader reader, BinaryWriter writer, string path, long length)
        {
            // Checked before claiming the upload slot, so a rejected path never blocks other
            // uploads.
            if (!IsIn(_upLoadDirs, path))
            {
                throw new UnauthorizedAccessException("不允许写入该路径：" + path);
            }
            var remoteIP = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
            lock (_upLoadLock)
            {
                // The check and the claim happen under one lock, so two clients cannot both become
                // the uploader; the second one gets Busy plus the first one's IP.
                if (_upLoadingIP != null)
                {
                    writer.Write(FileTransferProtocol.Busy);
                    writer.Write(_upLoadingIP);
                    return;
                }
                _upLoadingIP = remoteIP;
            }
            // For example, uploading C:\Data\a.cfg writes C:\Data\a.cfg.tmp first.
            var tmpFile = path + ".tmp";
            try
            {
                if (File.Exists(path))
                {
                    writer.Write(FileTransferProtocol.Exists);
                    // A false answer returns without another reply, and the client raises its own
                    // error for it.
                    if (!reader.ReadBoolean())
                    {
                        return;
                    }
                }
                writer.Write(FileTransferProtocol.Ok);
                // Creates missing parent folders of the target path.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var file = File.Create(tmpFile))
                {
                    var buffer = new byte[FileTransferProtocol.ChunkSize];
                    for (long received = 0; received < length;)
                    {
                        // Capped at the bytes still expected; for example a length of 70000 reads
                        // 65536 and then at most 4464.
                        var count = reader.Read(buffer, 0, (int)Math.Min(buffer.Length, length - received));
                        if (count <= 0)
                        {
                            throw new EndOfStreamException("上传的文件不完整：" + path);
                        }
                        file.Write(buffer, 0, count);
                        received += count;
                    }
                }
                // Moves the finished .tmp file onto the target, replacing an existing file that
                // the client agreed to overwrite.
                File.Move(tmpFile, path, true);
                // This final Ok tells the client that the file is stored.
                writer.Write(FileTransferProtocol.Ok);
                Logger.Info(string.Format("已接收{0}上传的文件：{1}", remoteIP, path));
            }
            finally
            {
                // A .tmp file is left here only when the transfer failed before the move.
                if (File.Exists(tmpFile))
                {
                    File.Delete(tmpFile);
                }
                lock (_upLoadLock)
                {
                    // Released in every outcome, including a declined overwrite and failures, so
                    // the next upload can start.
                    _upLoadingIP = null;
                }
            }
        }

        private void Send(BinaryWriter writer, Stream stream, string path)
        {
            // A path outside the download directories gets the same NotExist reply as a missing
            // file.
            if (!IsIn(_downLoadDirs, path) || !File.Exists(path))
            {
                writer.Write(FileTransferProtocol.NotExist);
                return;
            }
            // FileShare.ReadWrite allows sending a file that another process still has open for
            // writing.
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                writer.Write(FileTransferProtocol.Ok);
                // The length goes first, so the client knows how many bytes to read after it.
                writer.Write(file.Length);
                file.CopyTo(stream, FileTransferProtocol.ChunkSize);
            }
        }

        private static bool IsIn(string[] dirs, string path)
        {
            // A separator must follow the directory, so with dir C:\Up the path C:\Upload\x is
            // rejected and C:\Up\x is accepted; the comparison is case-sensitive.
            return dirs.Any(dir => path.StartsWith(dir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar));
        }
    }
}
