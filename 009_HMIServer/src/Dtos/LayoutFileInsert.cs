/*
 * Form payload for adding a layout: its name, the uploaded file, its layer names and an insert
 * position.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;

namespace HMIServer.Dtos
{
    public class LayoutFileInsert
    {
        public string Name { get; set; }

        public IFormFile File { get; set; }

        public List<string> Layers { get; set; }

        public int Index { get; set; }
    }
}
