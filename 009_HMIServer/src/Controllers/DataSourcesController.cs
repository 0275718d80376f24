/*
 * Manages a project's data source list and the script attached to each data source. Each endpoint
 * gets the project's data sources config path through DirectoryProvider and loads the whole
 * DataSourcesConfig with FileHelper. It then edits the DataSources list in memory and saves the
 * whole object back. Data sources are keyed by Name, compared exactly and with case. A data
 * source's ScriptFile holds either "mellaria", "iot" or null, or else the name of a .js file in
 * the project's script directory. Clients see a .js name as "custom", and the file itself is
 * handled only by the script endpoints.
 */
using HMIServer.Dtos;
using HMIServer.Helpers;
using HMIServer.Models;
using HMIServer.Models.DataSources;
using HMIServer.Servers;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace HMIServer.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class DataSourcesController : ControllerBase
    {
        private readonly IConfiguration _configuration;
        private readonly DirectoryProvider _directoryProvider;
        private readonly MimeTypes _mimeTypes;
        private readonly FileHelper _fileHelper;

        public DataSourcesController(IConfiguration configuration, DirectoryProvider directoryProvider, MimeTypes mimeTypes, FileHelper fileHelper)
        {
            _configuration = configuration;
            _directoryProvider = directoryProvider;
            _mimeTypes = mimeTypes;
            _fileHelper = fileHelper;
        }

        /// <summary>
        /// Copies the writable fields. ScriptFile is not taken from the DTO; in this controller
        /// only PutScript assigns it.
        /// </summary>
        DataSource ConvertWriteDtoToModel(DataSourceWriteDto dto)
        {
            DataSource ds = new DataSource
            {
                Name = dto.Name,
                IsDefault = dto.IsDefault,
                Type = dto.Type,
                Url = dto.Url,
                APISelectors = dto.APISelectors,
                Description = dto.Description
            };
            return ds;
        }

        /// <summary>
        /// Hides generated script file names: a ScriptFile such as "&lt;guid&gt;.js" is reported as
        /// "custom", while "mellaria", "iot" or null pass through unchanged.
        /// </summary>
        DataSourceDto ConvertToDto(DataSource ds)
        {
            DataSourceDto dto = new DataSourceDto
            {
                Name = ds.Name,
                IsDefault = ds.IsDefault,
                Type = ds.Type,
                Url = ds.Url,
                APISelectors = ds.APISelectors,
                ScriptFile = ds.ScriptFile?.EndsWith(".js") == true ? "custom" : ds.ScriptFile,
                Description = ds.Description
            };
            return dto;
        }

        [HttpGet()]
        public async Task<ActionResult<List<DataSourceDto>>> Get([FromQuery]string project)
        {
            var configPath = _directoryProvider.GetProjectConfigDataSourcesPath(project);
            var config = await _fileHelper.ReadListFromFile<DataSourcesConfig>(configPath);
            // The null-conditional passes a missing list through as null rather than throwing.
            return Ok(config.DataSources?.Select(ds=> ConvertToDto(ds)));
        }

        [HttpGet("used")]
        public async Task<ActionResult<List<DataSourceDto>>> GetUsedDataSource([FromQuery] string project)
        {
            var configPath = _directoryProvider.GetProjectConfigDataSourcesPath(project);
            var dataSource = await _fileHelper.ReadListFromFile<DataSourcesConfig>(configPath);
            // Reads and maps the list exactly as Get does.
            return Ok(dataSource.DataSources?.Select(ds => ConvertToDto(ds)));
        }

        [HttpGet("datasource")]
        public async Task<ActionResult<DataSourceDto>> GetDataSource([FromQuery] string project, [FromQuery] string name)
        {
            var configPath = _directoryProvider.GetProjectConfigDataSourcesPath(project);
            var config = await _fileHelper.ReadListFromFile<DataSourcesConfig>(configPath);
            var dataSources = config.DataSources;
            var dataSourceItem = dataSources.FirstOrDefault(d => d.Name == name);
            if (dataSourceItem == null)
            {
                return NotFound(name);
            }
            return Ok(ConvertToDto(dataSourceItem));
        }

        [HttpPut("datasource")]
        public async Task<IActionResult> AddDataSource([FromQuery]string project, [FromBody] DataSourceWriteDto dataSourceDto)
        {
            // Conversion happens before the file is read, so the new entry never carries a
            // ScriptFile from the request.
            DataSource dataSource = ConvertWriteDtoToModel(dataSourceDto);
            var configPath = _directoryProvider.GetProjectConfigDataSourcesPath(project);
            var config = await _fileHelper.ReadListFromFile<DataSourcesConfig>(configPath);
            // A config with no list yet gets an empty one so the first data source can be added.
            if (config.DataSources == null)
            {
                config.DataSources = new List<DataSource>();
            }
            var dataSources = config.DataSources;
            // Names must be unique. A duplicate is refused with 400 and "repeat <name>" before
            // anything is saved.
            if (dataSources.Any(d => d.Name == dataSource.Name))
            {
                return BadRequest("repeat " + dataSource.Name);
            }
            dataSources.Add(dataSource);
            // fix isDefault
            if (dataSource.IsDefault)
            {
                // When the new entry is default, every other entry loses its flag, so the new
                // entry is the only default. A non-default addition leaves existing flags as they
                // were.
                dataSources.ForEach(d =>
                {
                    if (d != dataSource)
                    {
                        d.IsDefault = false;
                    }
                });
            }
            await _fileHelper.SaveToFile(config, configPath);
            // The 201 body is the stored DataSource model, not a DataSourceDto, so ScriptFile is
            // not turned into "custom" here.
            return CreatedAtAction(nameof(GetDataSource), new { project, name = dataSource.Name }, dataSource);
        }

        [HttpPost("datasource")]
        public async Task<ActionResult> UpdateDataSource([FromQuery]string project, [FromBody] DataSourceWriteDto dataSourceDto)
        {
            var configPath = _directoryProvider.GetProjectConfigDataSourcesPath(project);
            var config = await _fileHelper.ReadListFromFile<DataSourcesConfig>(configPath);
            var dataSources = config.DataSources;
            // The entry is found by the DTO's name, so this endpoint cannot rename a data source;
            // the Name assignment below writes back the same value.
            int index = dataSources.FindIndex(d => d.Name == dataSourceDto.Name);
            if (index == -1)
            {
                return NotFound(dataSourceDto.Name);
            }

            // The stored object is edited in place, which keeps its ScriptFile and its position in
            // the list.
            DataSource dataSource = dataSources[index];

            // write back default properties
            dataSource.Name = dataSourceDto.Name;
            dataSource.IsDefault = dataSourceDto.IsDefault;
            dataSource.Type = dataSourceDto.Type;
            dataSource.Url = dataSourceDto.Url;
            dataSource.APISelectors = dataSourceDto.APISelectors;
            dataSource.Description = dataSourceDto.Description;

            // fix isDefault
            if (dataSource.IsDefault)
            {
                // Same rule as AddDataSource: setting IsDefault clears it on every other entry.
                // Clearing it never promotes another entry, so the list can end with no default.
                dataSources.ForEach(d =>
                {
                    if (d != dataSource)
                    {
                        d.IsDefault = false;
                    }
                });
            }
            await _fileHelper.SaveToFile(config, configPath);

            return CreatedAtAction(nameof(GetDataSource), new { project, name = dataSource.Name }, dataSource);
        }

        [HttpDelete("datasource")]
        public async Task<ActionResult> DeleteDataSource([FromQuery] string project, [FromQuery]string name)
        {
            var configPath = _directoryProvider.GetProjectConfigDataSourcesPath(project);
            var config = await _fileHelper.ReadListFromFile<DataSourcesConfig>(configPath);

            var dataSources = config.DataSources;
            // Removes every entry with that name and saves even when nothing matched, answering
            // 204 in both cases. A script file the entry pointed to stays on disk.
            dataSources.RemoveAll(d => d.Name == name);
            await _fileHelper.SaveToFile(config, configPath);

            return NoContent();
        }

        [HttpGet("script/{dataSource}")]
        public async Task<ActionResult<string>> GetScript([FromQuery]string project, [FromRoute] string dataSource)
        {
            var configPath = _directoryProvider.GetProjectConfigDataSourcesPath(project);
            var config = await _fileHelper.ReadListFromFile<DataSourcesConfig>(configPath);
            var ds = config.DataSources?.Find(item => item.Name == dataSource);
            if (ds == null)
            {
                return NotFound("DataSource " + dataSource);
            }
            // Null and the two built-in markers have no file behind them, so the stored value
            // itself is returned.
            if (ds.ScriptFile == null || ds.ScriptFile == "mellaria" || ds.ScriptFile == "iot")
            {
                return ds.ScriptFile;
            }
            // Any other value is a file name relative to the project's script directory; if that
            // file is missing the result is 404.
            var scriptPath = Path.Combine(_directoryProvider.GetProjectScriptDir(project), ds.ScriptFile);
            if (System.IO.File.Exists(scriptPath))
            {
                var script = await System.IO.File.ReadAllTextAsync(scriptPath);
                return Ok(script);
            }
            return NotFound();
        }

        [HttpPut("script/{dataSource}")]
        public async Task<ActionResult> PutScript([FromQuery]string project, [FromRoute]string dataSource, [FromBody] string content)
        {
            var configPath = _directoryProvider.GetProjectConfigDataSourcesPath(project);
            var config = await _fileHelper.ReadListFromFile<DataSourcesConfig>(configPath);
            var ds = config.DataSources?.Find(item => item.Name == dataSource);
            if (ds == null)
            {
                return NotFound();
            }
            // A body equal to a marker switches the data source to that built-in script. Any
            // previous custom .js file is deleted first so it is not left behind.
            if (content == "mellaria" || content == "iot")
            {
                if (ds.ScriptFile?.EndsWith(".js") == true)
                {
                    var scriptPath = Path.Combine(_directoryProvider.GetProjectScriptDir(project), ds.ScriptFile);
                    if (System.IO.File.Exists(scriptPath))
                    {
                        System.IO.File.Delete(scriptPath);
                    }
                }
                ds.ScriptFile = content;
            }
            else
            {
                // Otherwise the body is script text. A data source without a .js file gets a fresh
                // GUID-based name, so a ScriptFile of "iot" becomes "<guid>.js". An existing
                // custom file keeps its name and is overwritten.
                if (ds.ScriptFile?.EndsWith(".js") != true)
                {
                    var fileName = System.Guid.NewGuid().ToString();
                    ds.ScriptFile = fileName + ".js";
                }
                var dir = _directoryProvider.GetProjectScriptDir(project);
                // Creates the script directory on first use; a null body is written as an empty
                // file.
                Directory.CreateDirectory(dir);
                await System.IO.File.WriteAllTextAsync(Path.Combine(dir, ds.ScriptFile), content ?? "");
            }

            // The config is saved after the file work so that a newly generated ScriptFile name is
            // persisted.
            await _fileHelper.SaveToFile(config, configPath);

            return NoContent();
        }

        [HttpGet("local-iot-entity")]
        public ActionResult GetIOTEntityFile()
        {
            // The entity file has a fixed name and sits in the global config directory, so every
            // caller gets the same file.
            string iotEntityFileName = "local-iot-entity.json";
            // Directory path.
            string globalConfigDir = _directoryProvider.GetGlobalConfigDir();
            string globalEntityFilePath = Path.Combine(globalConfigDir, iotEntityFileName);

            if (System.IO.File.Exists(globalEntityFilePath))
            {
                // The same file name also selects the content type through MimeTypes.
                return _fileHelper.ReadFileStream(globalEntityFilePath, _mimeTypes.GetContentType(iotEntityFileName), iotEntityFileName);
            }

            return NotFound();
        }
    }
}
