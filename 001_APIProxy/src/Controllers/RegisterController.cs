/*
 * Lets clients register their route tables with the proxy, list them, check that one still exists,
 * and remove them. Each action hands off to the injected route table manager, and AutoMapper
 * converts between the wire DTOs and the stored RouteTable models. Registration returns the
 * table's Guid, which clients then pass to the refresh and delete routes.
 */
using APIProxy.Abstractions.Interfaces;
using APIProxy.Abstractions.Models;
using APIProxy.Dtos;
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace APIProxy.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class RegisterController : ControllerBase
    {
        private readonly IMapper _mapper;
        private readonly IRouteTableManager _routeTableManager;

        public RegisterController(IMapper mapper, IRouteTableManager routeTableManager)
        {
            _mapper = mapper;
            _routeTableManager = routeTableManager;
        }
        /// <summary>
        /// 获取全部路由表
        /// </summary>
        [HttpGet]
        public ActionResult<List<RouteTableDto>> Get()
        {
            // The body wraps the list in an object with count and data, so its shape differs from
            // the declared List type.
            var routeTableDtos = _mapper.Map<List<RouteTableDto>>(_routeTableManager.GetAll());
            return Ok(new
            {
                count = routeTableDtos.Count,
                data = routeTableDtos
            });
        }
        /// <summary>
        /// 客户端进行路由表和路由注册
        /// </summary>
        [HttpPut]
        public ActionResult Put([FromBody]RouteTableDto routeTableDto)
        {
            RouteTable routeTable = _mapper.Map<RouteTable>(routeTableDto);
            // Times and caller address are set here on the server; ClientAddress stays null when
            // the remote IP is unknown.
            routeTable.RegisterTime = DateTime.Now;
            routeTable.RefreshTime = DateTime.Now;
            routeTable.ClientAddress = HttpContext.Connection.RemoteIpAddress?.ToString();
            _routeTableManager.AddRoutes(routeTable);
            return Ok(routeTable.Guid);
        }

        [HttpPost("refresh/{id}")]
        public ActionResult Refresh(Guid id)
        {
            var routeTable = _routeTableManager.QueryRouteTable(id);
            // A failed lookup becomes 404, while success returns 204 with no body.
            if (!routeTable.Succeed)
            {
                return NotFound();
            }
            return NoContent();
        }

        [HttpDelete("{id}")]
        public ActionResult Delete(Guid id)
        {
            // This always returns 204, since nothing here checks whether the id existed.
            _routeTableManager.DeleteRoutes(id);
            return NoContent();
        }
    }
}
