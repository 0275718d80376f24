/*
 * Carries a paged request to the IOT platform for models, and the generic reply of the platform,
 * which holds a success flag and data that may be a page with a total and its items.
 */
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.IOTService
{
    /// <summary>
    /// 向IOT平台查询模型（实体）的请求，分页
    /// </summary>
    public class ModelsRequestDto
    {
        public int StartPosition { get; set; }

        /// <summary>
        /// A request that does not set a page size asks for up to 1000 entries.
        /// </summary>
        public int MaxSize { get; set; } = 1000;

        public string KeyWord { get; set; }
    }

    /// <summary>
    /// IOT平台的应答
    /// </summary>
    public class ResponseDto<T>
    {
        public bool success { get; set; }

        public T data { get; set; }
    }

    public class PageDto<T>
    {
        public int total { get; set; }

        public List<T> items { get; set; } = new List<T>();
    }
}
