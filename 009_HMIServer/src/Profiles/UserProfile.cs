/*
 * Registers AutoMapper maps between UserInfo and UserInfoDto in both directions.
 */
using HMIServer.Dtos.User;
using HMIServer.Models.User;
using AutoMapper;

namespace HMIServer.Profiles
{
    public class UserProfile: Profile
    {
        public UserProfile()
        {
            CreateMap<UserInfo, UserInfoDto>().ReverseMap();
        }
    }
}
