/*
 * Carries one flag, TokenExpired, which is false unless set.
 */
namespace ZALVIRIO.MDC.HMI.Transform.Entities
{
    public class TokenExpiredData
    {
        public bool TokenExpired { get; set; }
    }
}
