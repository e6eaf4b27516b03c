/*
 * EF Core context for the PostgreSQL store, exposing one DbSet per dictionary entity and mapping
 * DateTime properties to timestamp columns without time zone.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Dictionary.Entities;

namespace GALREVAN.Dictionary.DbPostgres;

public class DictionaryPostgresDbContext : DbContext
{
    /// <summary>
    /// Options arrive through this typed constructor, so the provider and connection are chosen
    /// wherever the context is registered.
    /// </summary>
    public DictionaryPostgresDbContext(DbContextOptions<DictionaryPostgresDbContext> options) : base(options)
    {
    }

    /// <summary>
    /// By EF Core convention, each DbSet property name becomes its default table name, such as
    /// Countries, CustomsBranchs or FAQs, unless configured otherwise.
    /// </summary>
    public DbSet<Country> Countries { get; set; }
    public DbSet<Province> Provinces { get; set; }
    public DbSet<District> Districts { get; set; }
    public DbSet<Ward> Wards { get; set; }
    public DbSet<Language> Languages { get; set; }
    public DbSet<Currency> Currencies { get; set; }
    public DbSet<CurrencyRate> CurrencyRates { get; set; }
    public DbSet<Bank> Banks { get; set; }
    public DbSet<CustomsBranch> CustomsBranchs { get; set; }
    public DbSet<Ethnic> Ethnics { get; set; }
    public DbSet<Gender> Genders { get; set; }
    public DbSet<CarBrand> CarBrands { get; set; }
    public DbSet<QuestionAnswer> FAQs { get; set; }
    public DbSet<Timezone> Timezones { get; set; }
    public DbSet<SysParamCategory> SysParamCategories { get; set; }

    // The repositories write DateTime.Now (local time), which Npgsql refuses for "timestamp with time zone".
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        configurationBuilder.Properties<DateTime>().HaveColumnType("timestamp without time zone");
    }
}
