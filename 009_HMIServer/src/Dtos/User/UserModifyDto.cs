/*
 * Pairs a UserName string with a full Models.User.UserInfo object.
 */
namespace HMIServer.Dtos.User
{
    public class UserModifyDto
    {
        public string UserName { get; set; }
        public Models.User.UserInfo UserInfo { get; set; }
    }
}
