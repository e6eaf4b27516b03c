// Stand-in for the maker's GALREVAN.Framework: AutoMapper mappers the repositories ask for.
using AutoMapper;

namespace GALREVAN.Framework.Common;

public static class AutoMapperUtils
{
    public static IMapper GetIgnoreNullMapper<TSource, TDestination>()
    {
        return new MapperConfiguration(x => x.CreateMap<TSource, TDestination>()
            .ForAllMembers(o => o.Condition((source, destination, member) => member != null))).CreateMapper();
    }

    public static Pagination<TDestination> AutoMap<TSource, TDestination>(this Pagination<TSource> pagination)
    {
        var mapper = new MapperConfiguration(x => x.CreateMap<TSource, TDestination>()).CreateMapper();
        return new Pagination<TDestination>
        {
            Content = mapper.Map<List<TDestination>>(pagination.Content),
            TotalRecords = pagination.TotalRecords
        };
    }
}
