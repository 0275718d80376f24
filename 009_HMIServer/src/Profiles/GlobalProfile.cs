/*
 * Registers AutoMapper maps between Global and GlobalDto in both directions.
 */
using AutoMapper;
using HMIServer.Dtos.Global;
using HMIServer.Models;

namespace HMIServer.Profiles
{
    public class GlobalProfile : Profile
    {
        public GlobalProfile()
        {
            CreateMap<Global, GlobalDto>().ReverseMap();
        }
    }
}
