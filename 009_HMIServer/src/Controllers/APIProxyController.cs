/*
 * Serves read and edit endpoints for the route table in a project's API proxy configuration file.
 * Every action gets the file path from the project query value through DirectoryProvider and loads
 * the whole APIProxyConfig with FileHelper. It then works on the RouteTableInfo list in memory
 * and, for writes, saves the whole object back. AutoMapper converts between the stored RouteInfo
 * and the RouteInfoDto sent to clients. A route is identified by UpstreamPathTemplate compared
 * without regard to case, so "/api/Foo" and "/api/foo" name the same entry.
 */
using AutoMapper;
using HMIServer.Dtos.APIProxy;
using HMIServer.Helpers;
using HMIServer.Models.APIProxy;
using HMIServer.Servers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace HMIServer.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class APIProxyController : ControllerBase
    {
        private readonly ILogger _logger;
        private readonly IMapper _mapper;
        private readonly DirectoryProvider _directoryProvider;
        private readonly MimeTypes _mimeTypes;
        private readonly FileHelper _fileHelper;

        public APIProxyController(DirectoryProvider directoryProvider, MimeTypes mimeTypes, IMapper mapper,
            FileHelper fileHelper, ILogger<APIProxyController> logger)
        {
            _directoryProvider = directoryProvider;
            _mimeTypes = mimeTypes;
            _fileHelper = fileHelper;
            _mapper = mapper;
            _logger = logger;
        }

        [HttpGet()]
        public async Task<ActionResult<List<RouteInfoDto>>> Get([FromQuery] string project)
        {
            // Returns every route, mapped to DTOs, in file order.
            var path = _directoryProvider.GetProjectAPIProxyConfigPath(project);
            var info = await _fileHelper.ReadListFromFile<APIProxyConfig>(path);
            var routeInfoDtos = _mapper.Map<List<RouteInfoDto>>(info.RouteTableInfo);
            return Ok(routeInfoDtos);
        }

        [HttpGet("item")]
        public async Task<ActionResult<RouteInfoDto>> GetItem([FromQuery] string project, [FromQuery] string upstream)
        {
            var path = _directoryProvider.GetProjectAPIProxyConfigPath(project);
            var info = await _fileHelper.ReadListFromFile<APIProxyConfig>(path);
            // The null-conditional lets a config without a route list fall through to the 404
            // below instead of throwing.
            var routeInfo = info.RouteTableInfo?.FirstOrDefault(r => string.Equals(upstream, r.UpstreamPathTemplate, System.StringComparison.OrdinalIgnoreCase));
            if (routeInfo == null)
            {
                return NotFound(new { upstream });
            }
            var routeInfoDto = _mapper.Map<RouteInfoDto>(routeInfo);
            return Ok(routeInfoDto);
        }

        /// <summary>
        /// POST only replaces an existing route in place; new routes are added through PUT.
        /// </summary>
        [HttpPost("item")]
        public async Task<ActionResult> PostItem([FromQuery]string project, [FromBody]RouteInfoDto routeInfoDto)
        {
            if (routeInfoDto == null)
            {
                return BadRequest();
            }

            var path = _directoryProvider.GetProjectAPIProxyConfigPath(project);
            var apiProxyConfig = await _fileHelper.ReadListFromFile<APIProxyConfig>(path);
            // 根据 upstream 查找 index
            int index = apiProxyConfig.RouteTableInfo?.FindIndex(r=> string.Equals(routeInfoDto.UpstreamPathTemplate, r.UpstreamPathTemplate, System.StringComparison.OrdinalIgnoreCase)) ?? -1;
            if (index == -1)
            {
                return NotFound();
            }
            // The mapped DTO replaces the whole entry at the same position. The stored upstream
            // takes the DTO's spelling, so updating "/api/Foo" with "/api/foo" changes the saved
            // casing.
            var routeInfo = _mapper.Map<RouteInfo>(routeInfoDto);
            apiProxyConfig.RouteTableInfo[index] = routeInfo;
            await _fileHelper.SaveToFile(apiProxyConfig, path);

            // Responds 201 with a location built from GetItem's route, project and upstream.
            return CreatedAtAction(nameof(GetItem), new { project, upstream = routeInfoDto.UpstreamPathTemplate }, routeInfoDto);
        }

        [HttpPut("item")]
        public async Task<ActionResult> PutItem([FromQuery] string project, [FromBody] RouteInfoDto routeInfoDto)
        {
            if (routeInfoDto == null)
            {
                return BadRequest();
            }

            var path = _directoryProvider.GetProjectAPIProxyConfigPath(project);
            var apiProxyConfig = await _fileHelper.ReadListFromFile<APIProxyConfig>(path);
            // Comparing with true turns the null from Any on a missing list into false, so a
            // duplicate in any casing is refused with 400.
            bool hasItem = apiProxyConfig.RouteTableInfo?.Any(r => string.Equals(routeInfoDto.UpstreamPathTemplate, r.UpstreamPathTemplate, System.StringComparison.OrdinalIgnoreCase)) == true;
            if (hasItem)
            {
                return BadRequest("repeat item");
            }
            var routeInfo = _mapper.Map<RouteInfo>(routeInfoDto);
            // A config without a route list gets a new one holding just this route.
            if (apiProxyConfig.RouteTableInfo == null)
            {
                apiProxyConfig.RouteTableInfo = new List<RouteInfo> { routeInfo };
            }
            else
            {
                apiProxyConfig.RouteTableInfo.Add(routeInfo);
            }
            await _fileHelper.SaveToFile(apiProxyConfig, path);

            return CreatedAtAction(nameof(GetItem), new { project, upstream = routeInfoDto.UpstreamPathTemplate }, routeInfoDto);
        }


        [HttpDelete("item")]
        public async Task<ActionResult> DeleteItem([FromQuery] string project, [FromQuery] string upstream)
        {
            var path = _directoryProvider.GetProjectAPIProxyConfigPath(project);
            var apiProxyConfig = await _fileHelper.ReadListFromFile<APIProxyConfig>(path);

            // A missing or empty list skips both the removal and the save. The response is 200
            // either way, even when no route matched.
            if (apiProxyConfig.RouteTableInfo?.Count > 0)
            {
                // RemoveAll drops every entry whose upstream matches, not only the first.
                apiProxyConfig.RouteTableInfo.RemoveAll(r => string.Equals(upstream, r.UpstreamPathTemplate, System.StringComparison.OrdinalIgnoreCase));
                await _fileHelper.SaveToFile(apiProxyConfig, path);
            }

            return Ok();
        }
    }
}
