/*
 * Wraps the database connection settings the task scheduler is configured with.
 */
namespace ZALVIRIO.SCADA.TaskScheduler
{
    public class TaskConfig
    {
        public DbConfig DbConfig { get; set; }
    }
}
