/*
 * A view identified by its required name.
 */
using System.ComponentModel.DataAnnotations;

namespace HMIServer.Models
{
    public class ViewNode
    {
        [Required]
        public string Name { get; set; }
    }
}
