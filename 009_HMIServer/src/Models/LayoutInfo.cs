/*
 * A layout's name with its ordered list of layer names.
 */
using System.Collections.Generic;

namespace HMIServer.Models
{
    public class LayoutInfo
    {
        public string Name { get; set; }
        public List<string> Layers { get; set; }

   }
}
