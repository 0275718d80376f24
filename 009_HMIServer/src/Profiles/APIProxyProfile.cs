/*
 * Registers AutoMapper maps between RouteInfo and RouteInfoDto in both directions.
 */
using HMIServer.Dtos.APIProxy;
using HMIServer.Models.APIProxy;
using AutoMapper;

namespace HMIServer.Profiles
{
    public class APIProxyProfile : Profile
    {
        public APIProxyProfile()
        {
            CreateMap<RouteInfo, RouteInfoDto>().ReverseMap();
        }
    }
}
