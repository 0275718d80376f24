/*
 * Pairs one uploaded file with a list of gallery selectors.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;

namespace HMIServer.Dtos
{
    public class PutGalleryCompressDto
    {
        public IFormFile File { get; set; }
        public List<GallerySelectorDto> GallerySelectors { get; set; }
    }
}
