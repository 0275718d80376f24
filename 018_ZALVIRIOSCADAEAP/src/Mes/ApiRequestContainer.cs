/*
 * Defines the request and reply envelopes exchanged with the MES server. Each request class sets
 * ApiType to a controller name and Method to an action, and fills Parameters with one
 * single-property anonymous object per argument, in argument order. Every class except
 * Authentication also sets Context.Ticket from TokenManager in its constructor, so building a
 * request can itself trigger a MES login when no ticket is cached. Replies arrive as
 * MesResponse<T>, whose Success, Message and Result the task and token code read.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.EAP.Abstract;

namespace ZALVIRIO.SCADA.EAP.Mes
{
    public class Authentication : BaseMesApiRequest
    {
        private User user = new User();
        /// <summary>
        /// Login request; it carries no ticket, because its reply is what supplies one to
        /// TokenManager.
        /// </summary>
        public Authentication(string id, string psw)
        {
            ApiType = "AuthenticationController";
            Method = "Login";

            // ID and Psw are separate objects in the list, not fields of one object.
            Parameters = new List<object>() { new { ID = id }, new { Psw = psw } };
        }
    }

    public class PcbLotDispatchRequest : BaseMesApiRequest
    {
        private User user = new User();
        public PcbLotDispatchRequest(string equipmentCode, int qty = 1)
        {
            ApiType = "PcbLotDispatchController";
            Method = "GetPcbLotDispatch";

            Parameters = new List<object>() { new { equipmentCode = equipmentCode }, new { qty = qty } };

            // GetTicket returns the newest cached ticket or, with none cached, logs in to MES
            // synchronously; after a failed login the ticket can be empty or null.
            Context.Ticket = TokenManager.GetInstance().GetTicket();
        }
    }
    public class GetPcbLotDispatchLotCode : BaseMesApiRequest
    {
        private User user = new User();
        public GetPcbLotDispatchLotCode(string equipmentCode, string lotcode)
        {
            ApiType = "PcbLotDispatchController";
            Method = "GetPcbLotDispatchLotCode";

            // The lot code travels under the pnlBarcode key; the anonymous property names, casing
            // included, name each parameter.
            Parameters = new List<object>() { new { equipmentCode = equipmentCode }, new { pnlBarcode = lotcode } };

            Context.Ticket = TokenManager.GetInstance().GetTicket();
        }
    }

    public class CancelPcbLotDispatchRequest : BaseMesApiRequest
    {
        private User user = new User();
        public CancelPcbLotDispatchRequest(string no)
        {
            ApiType = "PcbLotDispatchController";
            Method = "CancelPcbLotDispatch";

            Parameters = new List<object>() { new { no = no } };

            Context.Ticket = TokenManager.GetInstance().GetTicket();
        }
    }


    public class EapTrackIn : BaseMesApiRequest
    {
        public EapTrackIn(string equipmentCode, string lotcode, int panelQty)
        {
            ApiType = "EapController";
            Method = "EapTrackIn";

            // PanelQty is capitalized here, unlike qty in EapTrackOut and PcbLotDispatchRequest.
            Parameters = new List<object>() { new { equipmentCode = equipmentCode }, new { pnlBarcode = lotcode },new { PanelQty = panelQty } };

            Context.Ticket = TokenManager.GetInstance().GetTicket();
        }
    }

    public class EapTrackOut : BaseMesApiRequest
    {
        public EapTrackOut(string equipmentCode, string lotcode, int qty, int state)
        {
            ApiType = "EapController";
            Method = "EapTrackOut";

            Parameters = new List<object>() { new { equipmentCode = equipmentCode }, new { pnlBarcode = lotcode }, new { qty = qty }, new { state = state } }; 

            Context.Ticket = TokenManager.GetInstance().GetTicket();
        }
    }

    public class GetRecipes : BaseMesApiRequest
    {
        public GetRecipes(string equipmentCode, string lotcode)
        {
            ApiType = "EapController";
            Method = "GetRecipes";

            Parameters = new List<object>() { new { equipmentCode = equipmentCode },  new { pnlBarcode = lotcode } };

            Context.Ticket = TokenManager.GetInstance().GetTicket();
        }
    }

    public class EapMoveIn : BaseMesApiRequest
    {
        public EapMoveIn(string equipmentCode, string lotcode)
        {
            ApiType = "EapController";
            Method = "EapMoveIn";

            Parameters = new List<object>() { new { equipmentCode = equipmentCode }, new { pnlBarcode = lotcode} };

            Context.Ticket = TokenManager.GetInstance().GetTicket();
        }
    }

    public class EapMoveOut : BaseMesApiRequest
    {
        public EapMoveOut(string equipmentCode, string lotcode)
        {
            ApiType = "EapController";
            Method = "EapMoveOut";

            Parameters = new List<object>() { new { equipmentCode = equipmentCode }, new { pnlBarcode = lotcode} };

            Context.Ticket = TokenManager.GetInstance().GetTicket();
        }
    }
    public class TrackInReleaseTaskRecipe : BaseMesApiRequest
    {
        public TrackInReleaseTaskRecipe(string equipmentCode, string sn)
        {
            ApiType = "PcbLotDispatchController";
            Method = "TrackInReleaseTaskRecipe";

            // Goes to the dispatch controller like the other PcbLotDispatch calls, with the serial
            // number under pnlBarcode.
            Parameters = new List<object>() { new { equipmentCode = equipmentCode }, new { pnlBarcode = sn } };

            Context.Ticket = TokenManager.GetInstance().GetTicket();
        }
    }

    /// <summary>
    /// Base envelope; the ScadaController default applies only when a subclass leaves ApiType
    /// unset.
    /// </summary>
    public class BaseMesApiRequest
    {
        public string ApiType { get; set; } = "ScadaController";

        public string Method { get; set; }

        /// <summary>
        /// Created with each request so that constructors can set Context.Ticket directly.
        /// </summary>
        public MesApiRequestContext Context { get; set; } = new MesApiRequestContext();

        public List<object> Parameters { get; set; } = new List<object>();
    }


    public class MesApiRequestContext
    {
        /// <summary>
        /// 工厂工序编号
        /// </summary>
        public int InvOrgId { get; set; } = 1022;
        /// <summary>
        /// 用户取得的token 
        /// 平台会验证这个值是否存在（非空）
        /// 持续使用需要验证。
        /// </summary>
        public string Ticket { get; set; }
    }

    public class User
    {
        public string ID { get; set; } = "SysAdmin";
        public string Psw { get; set; } = "<password>";
    }

    
    /// <summary>
    /// Reply context; TokenManager takes the login ticket from here rather than from Result.
    /// </summary>
    public class ResponseContext
    {
        public string Ticket { get; set; }
       
        public int InvOrgId { get; set; }
    }
    public class BaseMesApiresponse
    {
        public bool Success { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string Message { get; set; }

      
    }

    /// <summary>
    /// Result is typed per call: List&lt;EapTask&gt; for a dispatch query, EapTask for a lot or
    /// track-in query, MesUser for login.
    /// </summary>
    public class MesResponse<T> : BaseMesApiresponse
    {
        public ResponseContext Context { get; set; }
        public T Result { get; set; }
    }

 
}
