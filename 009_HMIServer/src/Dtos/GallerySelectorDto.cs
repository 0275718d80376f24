/*
 * Pairs a gallery name with a list of picture name strings.
 */
using System.Collections.Generic;

namespace HMIServer.Dtos
{
    public class GallerySelectorDto
    {
        public string Name { get; set; }
        public List<string> Pics { get; set; }
    }
}
