/*
 * Request to rename one item inside a named group.
 */
namespace HMIServer.Dtos
{
    public class GroupItemRenameDto
    {
        public string GroupName { get; set; }

        public string OldName { get; set; }

        public string NewName { get; set; }
    }
}
