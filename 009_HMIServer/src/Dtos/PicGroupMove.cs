/*
 * Names a picture group by old and new name, with an Index.
 */
namespace HMIServer.Dtos
{
    public class PicGroupMove
    {
        public string OldName { get; set; }
        public string NewName { get; set; }
        public int Index { get; set; }
    }
}
