// Stand-in for the MES server: the one JSON endpoint that EAP and ElectronToolKit POST every call to
// ({ApiType, Method, Context: {InvOrgId, Ticket}, Parameters: [{name: value}, ...]}), answered with
// {Success, Message, Context, Result} worked out from what the request carries. Served through HttpListener
// at the address it is given.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MesServer
{
    /// <summary>
    /// Login (AuthenticationController/Login, parameters ID and Psw) hands out the ticket "T-&lt;ID&gt;" in
    /// the answer's Context. Every other call needs a ticket it handed out, else it answers Success false
    /// with "Ticket无效"; only the organisation lookup (ScadaApiController/GetOrg) is answered without one.
    /// Answers:
    /// - PcbLotDispatchController/GetPcbLotDispatch (equipmentCode, qty): qty lots "&lt;code&gt;-LOT&lt;n&gt;" in
    ///   status 20 (work assigned), each with one panel "&lt;lot&gt;-P1" and one recipe "RCP-&lt;code&gt;" for the
    ///   equipment;
    /// - GetPcbLotDispatchLotCode and TrackInReleaseTaskRecipe (equipmentCode, pnlBarcode): that lot in
    ///   status 20, or Success false when the barcode is empty;
    /// - EapController/EapMoveIn, EapMoveOut, EapTrackIn, EapTrackOut: {IsSuccess} true unless the barcode
    ///   is empty;
    /// - ScadaApiController/GetOrg: the organisation of the request's InvOrgId;
    ///   GetDeviceStopStatus (deviceCode): stopped when the code starts with "STOP".
    /// </summary>
    public sealed class MesHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, bool> _tickets = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentQueue<JObject> _requests = new ConcurrentQueue<JObject>();

        /// <param name="url">listening address, e.g. "http://127.0.0.1:7690/"</param>
        public MesHttpServer(string url)
        {
            Url = url.EndsWith("/") ? url : url + "/";
            _listener.Prefixes.Add(Url);
        }

        public string Url { get; }

        /// <summary>
        /// The request bodies received so far, oldest first.
        /// </summary>
        public List<JObject> Requests
        {
            get { return _requests.ToList(); }
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                var request = JObject.Parse(body);
                _requests.Enqueue(request);
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Handle(request)));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
                context.Response.StatusCode = 400;
            }
            finally
            {
                context.Response.Close();
            }
        }

        private JObject Handle(JObject request)
        {
            string api = (string)request["ApiType"] + "/" + (string)request["Method"];
            var parameters = request["Parameters"] as JArray ?? new JArray();
            int invOrgId = (int?)request["Context"]?["InvOrgId"] ?? 0;
            string ticket = (string)request["Context"]?["Ticket"];

            if (api == "AuthenticationController/Login")
            {
                string id = Param(parameters, "ID");
                if (string.IsNullOrEmpty(id))
                {
                    return Fail("用户名或密码错误");
                }
                ticket = "T-" + id;
                _tickets[ticket] = true;
                return Ok(new JObject { ["UserCode"] = id, ["UserName"] = id, ["InvOrg"] = invOrgId }, ticket, invOrgId);
            }
            if (api != "ScadaApiController/GetOrg" && (ticket == null || !_tickets.ContainsKey(ticket)))
            {
                return Fail("Ticket无效");
            }

            string equipmentCode = Param(parameters, "equipmentCode");
            string barcode = Param(parameters, "pnlBarcode");
            switch (api)
            {
                case "PcbLotDispatchController/GetPcbLotDispatch":
                    int qty = int.TryParse(Param(parameters, "qty"), out int n) ? n : 1;
                    return Ok(new JArray(Enumerable.Range(1, qty).Select(i => Lot(equipmentCode, equipmentCode + "-LOT" + i, true))), ticket, invOrgId);
                case "PcbLotDispatchController/GetPcbLotDispatchLotCode":
                case "PcbLotDispatchController/TrackInReleaseTaskRecipe":
                    return string.IsNullOrEmpty(barcode) ? Fail("批次号为空") : Ok(Lot(equipmentCode, barcode, false), ticket, invOrgId);
                case "EapController/EapMoveIn":
                case "EapController/EapMoveOut":
                case "EapController/EapTrackIn":
                case "EapController/EapTrackOut":
                    bool done = !string.IsNullOrEmpty(barcode);
                    return Ok(new JObject { ["IsSuccess"] = done, ["Error"] = done ? "" : "批次号为空", ["IsFirstItem"] = false, ["IsFirstStrongControl"] = false }, ticket, invOrgId);
                case "ScadaApiController/GetOrg":
                    return Ok(new JArray(new JObject { ["Id"] = invOrgId, ["Code"] = invOrgId, ["Name"] = "Org" + invOrgId }), ticket, invOrgId);
                case "ScadaApiController/GetDeviceStopStatus":
                    string deviceCode = Param(parameters, "deviceCode") ?? "";
                    return Ok(new JObject { ["IsSucess"] = true, ["DeviceCode"] = deviceCode, ["IsStop"] = deviceCode.StartsWith("STOP"), ["Message"] = "" }, ticket, invOrgId);
                default:
                    return Fail("未知接口:" + api);
            }
        }

        private static JObject Lot(string equipmentCode, string lotCode, bool withRecipe)
        {
            var lot = new JObject
            {
                ["EquipmentCode"] = equipmentCode,
                ["LotCode"] = lotCode,
                ["DispatchStatus"] = 20
            };
            if (withRecipe)
            {
                lot["PnlList"] = new JArray(lotCode + "-P1");
                lot["RecipeInfo"] = new JArray(new JObject { ["EquipmentCode"] = equipmentCode, ["LotCode"] = lotCode, ["RecipeName"] = "RCP-" + equipmentCode });
            }
            return lot;
        }

        /// <summary>
        /// The value of the first parameter object that has the named property.
        /// </summary>
        private static string Param(JArray parameters, string name)
        {
            return parameters.OfType<JObject>().Select(p => p[name]).FirstOrDefault(v => v != null)?.ToString();
        }

        private static JObject Ok(JToken result, string ticket, int invOrgId)
        {
            return new JObject
            {
                ["Success"] = true,
                ["Message"] = "",
                ["Context"] = new JObject { ["Ticket"] = ticket, ["InvOrgId"] = invOrgId },
                ["Result"] = result
            };
        }

        private static JObject Fail(string message)
        {
            return new JObject { ["Success"] = false, ["Message"] = message };
        }
    }
}
