/*
 * Holds a Token string alongside the user's details as a UserInfoDto.
 */
using HMIServer.Models.User;

namespace HMIServer.Dtos.User
{
    public class LoginDto
    {
        public string Token { get; set; }
        public UserInfoDto User { get; set; }
    }
}
