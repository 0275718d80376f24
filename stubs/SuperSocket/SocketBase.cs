// Stand-in for SuperSocket.SocketBase (SuperSocket 1.6): the session delegates, close reasons, server
// configuration, logging and protocol types that the product's WebSocket server uses.
namespace SuperSocket.SocketBase
{
    public delegate void SessionHandler<TAppSession>(TAppSession session);

    public delegate void SessionHandler<TAppSession, TParam>(TAppSession session, TParam value);

    /// <summary>
    /// Why a session was closed.
    /// </summary>
    public enum CloseReason
    {
        Unknown,
        ServerShutdown,
        ClientClosing,
        ServerClosing,
        ApplicationError,
        SocketError,
        TimeOut,
        ProtocolError,
        InternalError
    }
}

namespace SuperSocket.SocketBase.Config
{
    /// <summary>
    /// Listening address and limits of a server. Ip "Any" listens on all interfaces.
    /// </summary>
    public class ServerConfig
    {
        public string Ip { get; set; } = "Any";

        public int Port { get; set; }

        public int MaxConnectionNumber { get; set; } = 100;

        /// <summary>
        /// Longest request (message) in bytes; a session that sends a longer one is closed.
        /// </summary>
        public int MaxRequestLength { get; set; } = 1024;

        /// <summary>
        /// Socket buffer sizes: kept for configuration only, the sockets are owned by the HTTP listener.
        /// </summary>
        public int ReceiveBufferSize { get; set; } = 4096;

        public int SendBufferSize { get; set; } = 2048;
    }
}

namespace SuperSocket.SocketBase.Logging
{
    public interface ILog
    {
        void Info(string message);

        void Error(string message, System.Exception exception);
    }

    public interface ILogFactory
    {
        ILog GetLog(string name);
    }
}

namespace SuperSocket.SocketBase.Protocol
{
    /// <summary>
    /// A request received by a server.
    /// </summary>
    public interface IRequestInfo
    {
    }
}
