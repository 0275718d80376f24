/*
 * Upload payload pairing a target path with a form file.
 */
namespace HMIServer.Models
{
    public class FileWrite
    {
        public string Path { get; set; }

        public Microsoft.AspNetCore.Http.IFormFile File { get; set; }
    }
}
