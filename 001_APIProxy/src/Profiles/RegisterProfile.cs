/*
 * Registers two-way AutoMapper maps between the route and route-table models and their DTOs, so
 * each converts in both directions.
 */
using APIProxy.Abstractions;
using APIProxy.Abstractions.Models;
using APIProxy.Dtos;
using AutoMapper;

namespace APIProxy.Profiles
{
    public class RegisterProfile:Profile
    {
        public RegisterProfile()
        {
             CreateMap<Abstractions.Route, RouteDto>().ReverseMap();
            CreateMap<RouteTable, RouteTableDto>().ReverseMap();

        }
    }
}
