/*
 * Holds the server, database name and login used as the IDbConfig when scheduler database
 * connections are opened.
 */
using ZALVIRIO.SCADA.Helper.Utility;
using ZALVIRIO.SCADA.Common;

namespace ZALVIRIO.SCADA.TaskScheduler
{
    public class DbConfig:IDbConfig
    {
        public string ServerName { get; set; }

        public string DbName { get; set; }

        public string Username { get; set; }


        public string Psw { get; set; }
    }
}
