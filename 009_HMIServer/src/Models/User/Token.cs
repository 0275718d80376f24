/*
 * Session record for one user: a GUID string id by default, creation and last refresh times,
 * Expire (600 by default) and IP address.
 */
using System;

namespace HMIServer.Models.User
{
    public class Token
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();

        public string UserName { get; set; }
        public DateTime CreateTime { get; set; }

        public DateTime LastRefreshTime { get; set; }

        public int Expire { get; set; } = 600;

        public string IpAddress { get; set; }
    }
}
