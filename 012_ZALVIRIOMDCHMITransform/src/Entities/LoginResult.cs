/*
 * Carries a single integer, AutoLogOffInterval, which defaults to 0.
 */
namespace ZALVIRIO.MDC.HMI.Transform.Entities
{
    public class LoginResult
    {
        public int AutoLogOffInterval { get; set; }
    }
}
