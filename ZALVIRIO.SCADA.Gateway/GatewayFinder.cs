/*
 * Answers discovery requests on a UDP port. A background loop reads each datagram, compares its
 * trimmed ASCII text with a fixed question, and replies to the sender with this machine's name in
 * UTF-8. The constructor binds the port, Start launches the loop, and Stop disposes the client,
 * which ends the loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.Gateway
{
    /// <summary>
    /// 应答组态工具的服务节点搜索：在网关端口（UDP）上收到 "Who is SMCD gateway" 时回送本机名
    /// </summary>
    internal class GatewayFinder
    {
        private const string Question = "Who is SMCD gateway";
        private readonly UdpClient _udp;

        /// <summary>
        /// A UDP port that is taken leaves the gateway unsearchable (a warning), not stopped.
        /// </summary>
        public GatewayFinder(int port)
        {
            try
            {
                // Listens on every local address at the given port.
                _udp = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            }
            catch (SocketException ex)
            {
                Logger.Warn("服务节点搜索端口（UDP）不可用：" + port + "，" + ex.Message);
            }
        }

        public void Start()
        {
            // Binding failed in the constructor, so there is nothing to listen on.
            if (_udp == null)
            {
                return;
            }
            // The task is not kept, so disposing the client through Stop is the only way to end
            // it.
            Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        var request = await _udp.ReceiveAsync();
                        // Trim lets trailing spaces or a newline still match; any other datagram
                        // gets no reply.
                        if (Encoding.ASCII.GetString(request.Buffer).Trim() == Question)
                        {
                            var answer = Encoding.UTF8.GetBytes(Environment.MachineName);
                            await _udp.SendAsync(answer, answer.Length, request.RemoteEndPoint);
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        // Reached after Stop disposes the client, which is the normal way out of
                        // the loop.
                        return;
                    }
                    catch (SocketException ex)
                    {
                        // Other socket errors are logged, and the loop keeps listening.
                        Logger.WarnException(ex);
                    }
                }
            });
        }

        public void Stop()
        {
            _udp?.Dispose();
        }
    }
}
