/*
 * Contract for a step that handles an HTTP context using an HTTP client and a chosen route.
 */
using APIProxy.Abstractions.Models;
using Microsoft.AspNetCore.Http;
using System.Net.Http;
using System.Threading.Tasks;

namespace APIProxy.Abstractions.Interfaces
{
    public interface ITransform
    {
        Task InvokeAsync(HttpContext context, HttpClient httpClient, Route route);
    }
}
