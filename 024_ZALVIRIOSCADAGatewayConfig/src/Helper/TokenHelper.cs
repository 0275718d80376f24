/*
 * Holds per-gateway tokens and user names in two static thread-safe dictionaries shared across the
 * process, both keyed by the same gateway or session id. AddToken registers both, UpdateToken
 * later replaces the token, GetToken and GetUserName read them back, and RemoveToken drops both.
 */
using System.Collections.Concurrent;

namespace ZALVIRIO.SCADA.GatewayConfig.Helper
{
    public class TokenHelper
    {
        private static ConcurrentDictionary<string, string> Tokens { get; set; } = new ConcurrentDictionary<string, string>();

        private static ConcurrentDictionary<string, string> Users { get; set; } = new ConcurrentDictionary<string, string>();

        public static string GetToken(string gatewayId)
        {
            if (Tokens.ContainsKey(gatewayId))
            {
                return Tokens[gatewayId];
            }

            // A missing id yields an empty string rather than null, and GatewaySocketChannel sends
            // that empty string as its TokenId.
            return "";
        }


        public static string GetUserName(string gatewayId)
        {
            if (Users.ContainsKey(gatewayId))
            {
                return Users[gatewayId];
            }

            return "";
        }

        public static void UpdateToken(string sessionId, string newTokend)
        {
            if (string.IsNullOrEmpty(newTokend) || string.IsNullOrEmpty(sessionId))
            {
                return;
            }
            // Only an id already added through AddToken is updated; unknown ids and null or empty
            // arguments are ignored.
            if (Tokens.ContainsKey(sessionId))
            {
                Tokens[sessionId] = newTokend;
            }      
        }

        public static void AddToken(string gatewayId, string token, string userName)
        {
            // An existing entry is never overwritten, so the first token and user name registered
            // for an id stay until RemoveToken clears them.
            if (!Tokens.ContainsKey(gatewayId))
            {
                Tokens.TryAdd(gatewayId, token);
            }

            if (!Users.ContainsKey(gatewayId))
            {
                Users.TryAdd(gatewayId, userName);
            }
        }

        public static void RemoveToken(string gatewayId)
        {
            if (Tokens != null && Tokens.ContainsKey(gatewayId))
            {
                Tokens.TryRemove(gatewayId, out _);
            }
            if (Users != null && Users.ContainsKey(gatewayId))
            {
                Users.TryRemove(gatewayId, out _);
            }
        }
    }
}
