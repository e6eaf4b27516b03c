/*
 * Test helpers that the test classes reach through a static import. The shared provider is built
 * once from environment variables, and test code passes lambdas to Call instead of holding
 * repositories across steps.
 */
using GALREVAN.Dictionary.BusinessPostgres;
using GALREVAN.Dictionary.DbPostgres;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GALREVAN.Dictionary.Tests;

// Does a web host's part: the registration from configuration, the schema at start, one DI scope per call.
public static class Host
{
    /// <summary>
    /// Static, so registration and the schema step run once per test process, and the connection
    /// string has to come from environment variables.
    /// </summary>
    public static readonly ServiceProvider Services = Start(new ConfigurationBuilder().AddEnvironmentVariables().Build());

    public static ServiceProvider Start(IConfiguration configuration)
    {
        var services = new ServiceCollection().RegisterDictionaryPostgresDbServiceComponents(configuration).BuildServiceProvider();
        using var scope = services.CreateScope();
        // EnsureCreated only creates the schema when it is missing, so rows from earlier runs stay
        // in place.
        scope.ServiceProvider.GetRequiredService<DictionaryPostgresDbContext>().Database.EnsureCreated();
        return services;
    }

    public static async Task<T> Call<TRepository, T>(Func<TRepository, Task<T>> call)
    {
        // Disposing the scope after each call drops its scoped services, so the next call reads
        // rows back from the database and not from anything the previous scope kept.
        using var scope = Services.CreateScope();
        return await call(scope.ServiceProvider.GetRequiredService<TRepository>());
    }

    /// <summary>
    /// ThrowsAsync accepts only ArgumentException itself, not a subclass, and the message must
    /// equal the given text, such as CodeMissing.
    /// </summary>
    public static async Task AssertRefused(string message, Func<Task> call) =>
        Assert.Equal(message, (await Assert.ThrowsAsync<ArgumentException>(call)).Message);
}
