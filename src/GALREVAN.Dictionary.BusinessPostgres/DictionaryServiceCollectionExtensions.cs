/*
 * Registers the dictionary's PostgreSQL-backed services with dependency injection.
 * RegisterDictionaryPostgresDbServiceComponents is the full entry point. It adds the cache, the
 * shared dictionary services, the pooled DbContext and a scoped repository for each listed
 * dictionary entity, then chains into the FAQ, timezone and system-parameter registrations. The
 * FAQ and timezone helpers each register the DbContext themselves, and the timezone helper also
 * registers the cache, so each can be called on its own. The system-parameter helper registers
 * neither. Repositories are scoped, so any that take DictionaryPostgresDbContext get that scope's
 * pooled instance.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Dictionary.Business;
using GALREVAN.Dictionary.Business.Bank;
using GALREVAN.Dictionary.Business.CarBrand;
using GALREVAN.Dictionary.Business.Country;
using GALREVAN.Dictionary.Business.Currency;
using GALREVAN.Dictionary.Business.Interfaces;
using GALREVAN.Dictionary.Business.Language;
using GALREVAN.Dictionary.Business.Province;
using GALREVAN.Dictionary.Business.Timezones;
using GALREVAN.Dictionary.BusinessPostgres.Implementations;
using GALREVAN.Dictionary.BusinessPostgres.Implementations.SystemParameters;
using GALREVAN.Dictionary.DB.Configs;
using GALREVAN.Dictionary.DbPostgres;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Dictionary.SystemParameters.Business;
using GALREVAN.Framework.Cache.Integrations;

namespace GALREVAN.Dictionary.BusinessPostgres;

public static class DictionaryServiceCollectionExtensions
{
    /// <summary>
    /// Registers the whole dictionary on PostgreSQL and returns the same collection so calls can be
    /// chained.
    /// </summary>
    public static IServiceCollection RegisterDictionaryPostgresDbServiceComponents(this IServiceCollection services, IConfiguration configuration)
    {
        services.RegisterCacheComponents(configuration);
        services.RegisterDictionaryServiceComponents(configuration);
        services.RegisterDictionaryPostgresDbComponents(configuration);

        services.AddScoped<ICountryRepository, PostgresCountryRepository>();
        services.AddScoped<IProvinceRepository, PostgresProvinceRepository>();
        services.AddScoped<IDistrictRepository, PostgresDistrictRepository>();
        services.AddScoped<IWardRepository, PostgresWardRepository>();
        services.AddScoped<ILanguageRepository, PostgresLanguageRepository>();
        services.AddScoped<ICurrencyRepository, PostgresCurrencyRepository>();
        services.AddScoped<ICurrencyRateRepository, PostgresCurrencyRateRepository>();
        services.AddScoped<IBankRepository, PostgresServerBankRepository>();
        services.AddScoped<ICustomsBranchRepository, PostgresCustomsBranchRepository>();
        services.AddScoped<IEthnicRepository, PostgresEthnicRepository>();
        services.AddScoped<IGenderRepository, PostgresGenderRepository>();
        services.AddScoped<ICarBrandRepository, PostgresCarBrandRepository>();
        services.RegisterFaQPostgresDbServiceComponents(configuration);
        services.RegisterTimezoneServiceComponents(configuration);
        services.RegisterSysParamServiceComponents(configuration);
        return services;
    }

    /// <summary>
    /// Reads the connection string from the DictionaryDbSettings section. It falls back to the
    /// shared DbSettings section when that section is absent or its ConnectionString is blank. For
    /// example, a configuration with only DbSettings:ConnectionString set ends up using that value.
    /// </summary>
    public static IServiceCollection RegisterDictionaryPostgresDbComponents(this IServiceCollection services, IConfiguration configuration)
    {
        var dbSettings = configuration.GetSection("DictionaryDbSettings").Get<DictionaryDbSettings>();
        if (dbSettings == null || string.IsNullOrWhiteSpace(dbSettings.ConnectionString))
        {
            dbSettings = configuration.GetSection("DbSettings").Get<DictionaryDbSettings>();
        }

        // The options lambda captures dbSettings and runs when the pool builds its context
        // options, so the connection string comes from the settings bound here rather than being
        // re-read from configuration later.
        services.AddDbContextPool<DictionaryPostgresDbContext>(x => { x.UseNpgsql(dbSettings.ConnectionString); });
        return services;
    }

    /// <summary>
    /// Registers the DbContext before the FAQ repository so this method also works standalone. When
    /// it is reached from the full entry point, the context registration runs a second time.
    /// </summary>
    public static IServiceCollection RegisterFaQPostgresDbServiceComponents(this IServiceCollection services, IConfiguration configuration)
    {
        services.RegisterDictionaryPostgresDbComponents(configuration);
        services.AddScoped<IFaQsRepository, PostgresFaQsRepository>();
        return services;
    }

    public static IServiceCollection RegisterTimezoneServiceComponents(this IServiceCollection services, IConfiguration configuration)
    {
        services.RegisterCacheComponents(configuration);
        services.RegisterDictionaryPostgresDbComponents(configuration);
        services.AddScoped<ITimezoneRepository, PostgresTimezoneRepository>();
        return services;
    }

    /// <summary>
    /// Unlike the two helpers above, this registers neither the cache nor the DbContext, and it
    /// accepts configuration without reading it.
    /// </summary>
    public static IServiceCollection RegisterSysParamServiceComponents(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddScoped<ISysParamRepository, PostgresSysParamRepository>();
        services.AddScoped<ISysParamCategoryRepository, PostgresSysParamCategoryRepository>();
        services.AddScoped<ISysParamService, SysParamService>();
        return services;
    }
}
