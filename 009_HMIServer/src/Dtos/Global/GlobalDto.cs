/*
 * Carries global settings; here only the API proxy server address.
 */
using HMIServer.Models.User;
using System.Text.Json.Serialization;

namespace HMIServer.Dtos.Global
{
    public class GlobalDto
    {
        // API 代理服务器地址
        public string APIProxyAddress { get; set; }
    }
}
