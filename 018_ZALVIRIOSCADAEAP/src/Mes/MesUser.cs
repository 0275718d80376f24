/*
 * Result type of the MES login reply; TokenManager reads only the reply's context ticket.
 */
namespace ZALVIRIO.SCADA.EAP.Mes
{
    public class MesUser
    {
        public double? UserId { get; set; }

        public double? EmployeeId { get; set; }

        public string UserCode { get; set; }

        public string UserName { get; set; }

        public int InvOrg { get; set; }


    }
}
