// Stand-in for the maker's GALREVAN.Framework: AutoMapper mappers the repositories ask for, built once per type pair.
using AutoMapper;

namespace GALREVAN.Framework.Common;

public static class AutoMapperUtils
{
    public static IMapper GetIgnoreNullMapper<TSource, TDestination>()
    {
        return IgnoreNullMapper<TSource, TDestination>.Instance;
    }

    public static Pagination<TDestination> AutoMap<TSource, TDestination>(this Pagination<TSource> pagination)
    {
        return new Pagination<TDestination>
        {
            Content = Mapper<TSource, TDestination>.Instance.Map<List<TDestination>>(pagination.Content),
            TotalRecords = pagination.TotalRecords
        };
    }

    private static class IgnoreNullMapper<TSource, TDestination>
    {
        public static readonly IMapper Instance = new MapperConfiguration(x => x.CreateMap<TSource, TDestination>()
            .ForAllMembers(o => o.Condition((source, destination, member) => member != null))).CreateMapper();
    }

    private static class Mapper<TSource, TDestination>
    {
        public static readonly IMapper Instance = new MapperConfiguration(x => x.CreateMap<TSource, TDestination>()).CreateMapper();
    }
}
