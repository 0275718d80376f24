/*
 * Turns a nullable stored status into a TaskStatus. A null input converts to 0, and ToBeDispatched
 * is returned only if the conversion throws.
 */
namespace ZALVIRIO.SCADA.TaskScheduler
{
    public class EnumHelper
    {
        public static TaskStatus StatusConverter(int? par)
        {
            try
            {
                return (TaskStatus)(System.Convert.ToInt32(par));
            }
            catch
            {
                return TaskStatus.ToBeDispatched;
            }
        }
    }
}
