/*
 * Request to create a named group under a group path at an index.
 */
namespace HMIServer.Models
{
    public class ViewGroupWrite
    {
        public string GroupPath { get; set; }
        public int InsertIndex { get; set; }

        public string Name { get; set; }
    }
}
