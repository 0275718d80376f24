/*
 * Form data holding a group name and picture name, the uploaded Content file, and a Profile file
 * with its own name.
 */
using Microsoft.AspNetCore.Http;

namespace HMIServer.Dtos
{
    public class PicWriteDto
    {
        public string GroupName { get; set; }
        public string Name { get; set; }
        public string ProfileName { get; set; }
        public IFormFile Content { get; set; }
        public IFormFile Profile { get; set; }
    }
}
