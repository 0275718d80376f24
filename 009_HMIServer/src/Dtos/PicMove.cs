/*
 * Identifies a picture by old group and name, together with a new group, a new name and an Index.
 */
namespace HMIServer.Dtos
{
    public class PicMove
    {
        public string OldGroupName { get; set; }
        public string OldName { get; set; }
        public string NewGroupName { get; set; }
        public string NewName { get; set; }
        public int Index { get; set; }
    }
}
