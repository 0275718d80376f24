/*
 * Declares a service lifecycle with start and stop operations.
 */
namespace ZALVIRIO.SCADA.WebSocket.Interfaces
{
    public interface MELLARIAService
    {
        void Start();

        void Stop();
    }
}
