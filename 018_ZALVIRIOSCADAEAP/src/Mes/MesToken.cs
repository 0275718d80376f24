/*
 * Keeps the process's MES login tickets in one shared TokenManager, keyed by ticket string. Start
 * needs MesUrlResource set, seeds one ticket, and hands RefreshToken to a background
 * AdvancedThread. Request constructors then call GetTicket, which returns the newest cached ticket
 * or logs in live. RefreshToken replaces any ticket older than its Expire seconds with a freshly
 * fetched one, and Stop aborts the thread and drops all tickets.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.EAP.Abstract;
using ZALVIRIO.SCADA.EAP.Helper;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Resource.Helper;
using ZALVIRIO.SCADA.Resource.MesResource;

namespace ZALVIRIO.SCADA.EAP.Mes
{
    public class TokenManager : BaseService<TokenManager>
    {
        private ConcurrentDictionary<string, Token> tokens = new ConcurrentDictionary<string, Token>();

        /// <summary>
        /// 所有用户令牌字典  用户标识符为 key
        /// </summary>
        public ConcurrentDictionary<string, Token> Tokens
        {
            get { return tokens; }
            set { tokens = value; }
        }

        private AdvancedThread thdCheckTokenTimeOut;
        
        private MesUrlResource _mesUrlResource;
        public MesUrlResource MesUrlResource { 
            get { return _mesUrlResource; }
            set { _mesUrlResource = value; } }

        public TokenManager()
        {
        }

        #region 主函数实现

        private bool init = false;
        public override bool Start()
        {
            // Without a resource nothing can log in, so Start fails and starts no thread;
            // EapServer.Init or Init(MesUrlResource) sets it.
            if (MesUrlResource == null)
            {
                return false;
            }
            // Seeds the cache: with nothing cached, GetTicket logs in, and CreateToken stores the
            // result unless it is null or empty.
            CreateToken(GetTicket());
            thdCheckTokenTimeOut = new AdvancedThread(RefreshToken, 10 * 1000, 10);
            thdCheckTokenTimeOut.Start();
            Logger.Debug("TokenManager启动");
            return true;
        }
        /// <summary>
        /// 当前令牌数量
        /// </summary>
        /// <returns></returns>
        public int TokenCount()
        {
            return tokens.Count;
        }
        /// <summary>
        /// 根据Token字符串  创建Token
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Token CreateToken(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            var token = new Token()
            {
                Id = id,
                CreateTime = DateTime.Now
            };
            // TryAdd keeps an existing entry for the same ticket, including its older CreateTime;
            // the new Token is still returned but not stored.
            tokens.TryAdd(token.Id, token);
            return token;
        }
        /// <summary>
        /// /获取一个客户 eap与mes服务器通信的令牌,该令牌本地存储为列表，10秒检查一次
        /// 有就获取，没有请求
        /// </summary>
        /// <returns></returns>
        public string GetTicket()
        {
            //最新的一个
            var mtoken = tokens.Values.OrderByDescending(m => m.CreateTime).FirstOrDefault();
            if (mtoken != null)
            {
                return mtoken.Id;
            }
            // A live login result is returned without being cached, so while the cache is empty
            // every call logs in again.
            return GetTicketFromMes();

        }

        private void RefreshToken()
        {
            try
            {
                // Enumerating a ConcurrentDictionary while entries are added and removed does not
                // throw, so the loop can modify tokens.
                foreach (var token in tokens)
                {
                    // Expire is in seconds: with the default 600, a ticket created 601 seconds ago
                    // is replaced, and one 600 seconds old is kept.
                    if ((DateTime.Now - token.Value.CreateTime).TotalSeconds > token.Value.Expire)
                    {
                        var ticket = token.Value.Id;
                        // The new ticket is added before the old one is removed; if the login
                        // fails, the old one is still removed, the cache can empty, and GetTicket
                        // falls back to live logins.
                        GetAndCreateToken();
                        tokens.TryRemove(ticket, out Token _);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("检查token超时出错:" + ex.Message);
            }
        }

        private void GetAndCreateToken()
        {
            var ticket = GetTicketFromMes();
            if (!string.IsNullOrWhiteSpace(ticket))
            {
                CreateToken(ticket);
            }
        }

        private  string GetTicketFromMes()
        {
            try
            {
                if (MesUrlResource == null)
                {
                    return null;
                }
                // The resource keeps its password DES-encrypted, as the MES settings dialog saves it.
                var authentication = new Authentication(MesUrlResource.UserName, ResourceHelper.DesDecrypt(MesUrlResource.Password));
                // A missing reply, a missing context or a null ticket is logged and falls through
                // to the empty-string return.
                var ret = ApiHelper.Post<MesResponse<MesUser>>(MesUrlResource.MesServerUrl, authentication, 30000);

                var context = ret?.Context;
                if (ret!=null&&context != null && context.Ticket != null)
                {
                    var ticket = context.Ticket;
                    Logger.Trace("mes获取ticket成功");
                    return ticket;
                }
                else
                {
                    Logger.Warn("获取mes的token失败!,错误信息:"+ ret?.Message);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("用户登陆失败" + ex.Message);
            }

            // Failure returns empty, while a missing resource returned null; GetAndCreateToken and
            // CreateToken both ignore either.
            return string.Empty;
        }
        public override bool Stop()
        {
            thdCheckTokenTimeOut?.Abort();
            thdCheckTokenTimeOut = null;
            // With the cache cleared, the next Start logs in afresh instead of reusing a ticket.
            tokens.Clear();
            return true;
        }

        protected override bool Init()
        {
            return true;
        }

        public void Init(MesUrlResource mesUrlResource)
        {
            _mesUrlResource = mesUrlResource;
        }

        public override bool ReStart()
        {
            return Stop() && Start();
        }
        #endregion
    }

    /// <summary>
    /// 定义Token实体
    /// </summary>
    public class Token
    {
        /// <summary>
        /// token的标识
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// token创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 过期时间===》电脑的token   600S
        /// </summary>
        public int Expire { get; set; } = 600;
    }


    public class TrackResopne
    {
        //{"IsSuccess":true,"Error":"","IsFirstItem":false,"IsFirstStrongControl":false,"StringControlQty":null}
        public bool IsSuccess { get; set; }

        public string Error { get; set; }

        public bool  IsFirstItem { get; set; }

        public bool   IsFirstStrongControl { get; set; }

        public int? StringControlQty { get; set; }
    }

}
