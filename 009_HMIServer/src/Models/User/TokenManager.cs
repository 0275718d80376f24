/*
 * Keeps login sessions in a concurrent dictionary keyed by token id. CreateToken issues a token
 * for a user name or returns one already stored for it, GetToken and UpdateToken stamp
 * LastRefreshTime on the token found, and Logout removes the entry. Tokens are shared mutable
 * objects, so these stamps change the stored token itself.
 */
using System;
using System.Collections.Concurrent;

namespace HMIServer.Models.User
{
    public class TokenManager
    {
        private const int AutoLogOffInterval = 600;

        private ConcurrentDictionary<string, Token> tokens = new ConcurrentDictionary<string, Token>();

        public ConcurrentDictionary<string, Token> Tokens
        {
            get
            {
                return tokens;
            }
            set
            {
                tokens = value;
            }
        }

        public Token CreateToken(string user)
        {
            // If a stored token already has this user name, that token is returned unchanged and
            // no new one is added.
            foreach(var t in Tokens.Values)
            {
                if (t.UserName == user)
                {
                    return t;
                }
            }
            var token = new Token
            {
                CreateTime = DateTime.Now,
                LastRefreshTime = DateTime.Now,
                UserName = user,
                Expire = AutoLogOffInterval
            };
            tokens.TryAdd(token.Id, token);
            return token;
        }

        public bool Logout(string tokenId)
        {
            if (tokens.ContainsKey(tokenId))
            {
                // TryRemove still decides the result, so if another caller removes the token
                // between the two calls this returns false.
                var success = tokens.TryRemove(tokenId, out var t);
                return success;
            }
            return false;
        }

        public void UpdateToken(string tokenId)
        {
            if (tokens.TryGetValue(tokenId, out var token))
            {
                token.LastRefreshTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Returns null for an unknown id; passing isRefresh as false reads the token without
        /// touching LastRefreshTime.
        /// </summary>
        public Token GetToken(string tokenId, bool isRefresh = true)
        {
            if (tokens.TryGetValue(tokenId, out var token))
            {
                if (isRefresh)
                {
                    token.LastRefreshTime = DateTime.Now;
                }
                return token;
            }
            return null;
        }
    }
}
