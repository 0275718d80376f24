/*
 * Form payload carrying an uploaded file with its name and user name.
 */
namespace HMIServer.Dtos
{
    public class FilePut
    {
        public string Name { get; set; }

        public string UserName { get; set; }

        public Microsoft.AspNetCore.Http.IFormFile File { get; set; }
    }
}
