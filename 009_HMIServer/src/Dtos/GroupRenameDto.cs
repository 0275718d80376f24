/*
 * Request to rename a group from OldName to NewName.
 */
namespace HMIServer.Dtos
{
    public class GroupRenameDto
    {
        public string OldName { get; set; }
        public string NewName { get; set; }
    }
}
