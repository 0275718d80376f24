using Microsoft.AspNetCore.StaticFiles;

namespace HMIServer.Helpers
{
    /// <summary>
    /// 按文件扩展名给出 Content-Type
    /// </summary>
    public class MimeTypes
    {
        private readonly FileExtensionContentTypeProvider _provider = new FileExtensionContentTypeProvider();

        public string GetContentType(string fileName)
        {
            return _provider.TryGetContentType(fileName, out var contentType) ? contentType : "application/octet-stream";
        }
    }
}
