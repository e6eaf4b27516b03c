/*
 * Builds a second provider from configuration that holds only DbSettings:ConnectionString, then
 * checks that each listed repository and service resolves from a scope. It also checks that the
 * DbContext uses that connection string and can reach the database. Passing means the registration
 * falls back to DbSettings when DictionaryDbSettings is absent.
 */
using GALREVAN.Dictionary.Business;
using GALREVAN.Dictionary.Business.Bank;
using GALREVAN.Dictionary.Business.CarBrand;
using GALREVAN.Dictionary.Business.Country;
using GALREVAN.Dictionary.Business.Currency;
using GALREVAN.Dictionary.Business.Interfaces;
using GALREVAN.Dictionary.Business.Language;
using GALREVAN.Dictionary.Business.Province;
using GALREVAN.Dictionary.Business.Timezones;
using GALREVAN.Dictionary.DbPostgres;
using GALREVAN.Dictionary.SystemParameters.Business;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.Dictionary.Tests;

public class RegistrationTests
{
    [Fact]
    public void Every_registered_service_resolves_and_DbSettings_stands_in_for_DictionaryDbSettings()
    {
        // This is the variable Host reads through environment configuration, where the double
        // underscore stands for the section separator; here it is copied under the DbSettings key
        // only.
        var connectionString = Environment.GetEnvironmentVariable("DictionaryDbSettings__ConnectionString");
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["DbSettings:ConnectionString"] = connectionString })
            .Build();
        // Host.Start also runs EnsureCreated; the using disposes this provider separately from the
        // shared one.
        using var services = Host.Start(configuration);
        using var scope = services.CreateScope();

        foreach (var type in new[]
                 {
                     typeof(ICountryRepository), typeof(IProvinceRepository), typeof(IDistrictRepository), typeof(IWardRepository),
                     typeof(ILanguageRepository), typeof(ICurrencyRepository), typeof(ICurrencyRateRepository), typeof(IBankRepository),
                     typeof(ICustomsBranchRepository), typeof(IEthnicRepository), typeof(IGenderRepository), typeof(ICarBrandRepository),
                     typeof(IFaQsRepository), typeof(ITimezoneRepository), typeof(ISysParamCategoryRepository),
                     typeof(ISysParamRepository), typeof(ISysParamService)
                 })
        {
            // GetRequiredService throws for an unregistered type, so the loop fails at the first
            // one that is missing.
            Assert.NotNull(scope.ServiceProvider.GetRequiredService(type));
        }

        var database = scope.ServiceProvider.GetRequiredService<DictionaryPostgresDbContext>().Database;
        // Equality shows that the DbContext took its connection string from the DbSettings
        // section.
        Assert.Equal(connectionString, database.GetConnectionString());
        Assert.True(database.CanConnect());
    }
}
