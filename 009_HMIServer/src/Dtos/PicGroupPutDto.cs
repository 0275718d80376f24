/*
 * Request body carrying only the name of a picture group.
 */
namespace HMIServer.Dtos
{
    public class PicGroupPutDto
    {
        public string GroupName { get; set; }
    }
}
