/*
 * Runs each reference-data repository through a save, read, search, update and delete cycle
 * against the shared database, and checks results by their codes. Each step goes through
 * Host.Call, so it runs in its own scope and sees only what earlier steps stored. The exact code
 * lists in the assertions expect the tables to hold only the rows these tests write, and the steps
 * within a test depend on running in order. Saves that leave fields out are expected to keep the
 * stored values, and a second delete is expected to return null.
 */
using GALREVAN.Dictionary.Business.Bank;
using GALREVAN.Dictionary.Business.CarBrand;
using GALREVAN.Dictionary.Business.Currency;
using GALREVAN.Dictionary.Business.Language;
using GALREVAN.Dictionary.Business.Timezones;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using static GALREVAN.Dictionary.Tests.Host;

namespace GALREVAN.Dictionary.Tests;

public class ReferenceDataTests
{
    /// <summary>
    /// One random user id per run, passed as the acting user to the repositories that take one, and
    /// checked back as LastModifiedByUserId.
    /// </summary>
    private static readonly Guid Actor = Guid.NewGuid();

    /// <summary>
    /// These helpers run a GetAllAsync query and keep only each row's code, so a result compares to
    /// a plain array in the order the repository returns it.
    /// </summary>
    private static async Task<string[]> Languages(LanguageQueryModel query) =>
        (await Call((ILanguageRepository r) => r.GetAllAsync(query))).Content.Select(x => x.Code).ToArray();

    private static async Task<string[]> Currencies(CurrencyQueryModel query) =>
        (await Call((ICurrencyRepository r) => r.GetAllAsync(query))).Content.Select(x => x.Code).ToArray();

    /// <summary>
    /// Each rate becomes base/exchange=rate, with the rate formatted by 0.##, which drops trailing
    /// zeros: 0.9m gives USD/EUR=0.9 and 25000 gives USD/VND=25000.
    /// </summary>
    private static async Task<string[]> Rates(CurrencyQueryModel query) =>
        (await Call((ICurrencyRateRepository r) => r.GetAllAsync(query))).Content.Select(x => $"{x.BaseCode}/{x.ExchangeCode}={x.Rate:0.##}").ToArray();

    private static async Task<string[]> Banks(BankQueryModel query) =>
        (await Call((IBankRepository r) => r.GetAllAsync(query))).Content.Select(x => x.Code).ToArray();

    private static async Task<string[]> CarBrands(CarBrandQueryModel query) =>
        (await Call((ICarBrandRepository r) => r.GetAllAsync(query))).Content.Select(x => x.Code).ToArray();

    private static async Task<string[]> Timezones(TimezoneQueryModel query) =>
        (await Call((ITimezoneRepository r) => r.GetAllAsync(query))).Content.Select(x => x.Code).ToArray();

    [Fact]
    public async Task Languages_are_saved_read_searched_updated_and_deleted()
    {
        // This first save of vi sets Locale and Name; the third save below sends only Code and
        // NativeName.
        await Call((ILanguageRepository r) => r.SaveAsync(new Language { Code = "vi", Locale = "vi-VN", Name = "Vietnamese" }));
        await Call((ILanguageRepository r) => r.SaveAsync(new Language { Code = "en", Locale = "en-US", Name = "English", NativeName = "English" }));
        // A save of an existing code is expected to merge: the returned Locale is still vi-VN,
        // even though this save leaves it out.
        Assert.Equal("vi-VN", (await Call((ILanguageRepository r) => r.SaveAsync(new Language { Code = "vi", NativeName = "Tiếng Việt" }))).Locale);

        var vietnamese = await Call((ILanguageRepository r) => r.GetAsync("vi"));
        Assert.Equal(("vi-VN", "Vietnamese", "Tiếng Việt"), (vietnamese.Locale, vietnamese.Name, vietnamese.NativeName));
        Assert.Equal(new[] { "en", "vi" }, await Languages(new LanguageQueryModel()));
        // FullTextSearch is expected to ignore case, so TIẾNG matches the stored native name Tiếng
        // Việt.
        Assert.Equal(new[] { "vi" }, await Languages(new LanguageQueryModel { FullTextSearch = "TIẾNG" }));
        // A row comes back when any term matches it: en-us matches English's locale whatever the
        // case, and viet matches the name Vietnamese.
        Assert.Equal(new[] { "en", "vi" }, await Languages(new LanguageQueryModel { ListTextSearch = ["en-us", "viet"] }));
        // A save without a code is refused with an ArgumentException whose message is CodeMissing.
        await AssertRefused("CodeMissing", () => Call((ILanguageRepository r) => r.SaveAsync(new Language { Name = "No code" })));

        await Call((ILanguageRepository r) => r.DeleteAsync("en"));
        Assert.Null(await Call((ILanguageRepository r) => r.GetAsync("en")));
        // Deleting a code that is already gone returns null rather than throwing.
        Assert.Null(await Call((ILanguageRepository r) => r.DeleteAsync("en")));
    }

    [Fact]
    public async Task Currencies_are_saved_found_searched_updated_and_deleted()
    {
        await Call((ICurrencyRepository r) => r.SaveAsync(new Currency { Code = "VND", Name = "Dong", NativeName = "Đồng", Symbol = "₫" }));
        await Call((ICurrencyRepository r) => r.SaveAsync(new Currency { Code = "USD", Name = "US Dollar", Symbol = "$", Rounding = 2 }));
        // Updating VND without a Symbol keeps ₫, while Name is replaced and Format is added.
        Assert.Equal("₫", (await Call((ICurrencyRepository r) => r.SaveAsync(new Currency { Code = "VND", Name = "Vietnamese Dong", Format = "#,##0 ₫" }))).Symbol);

        var dong = await Call((ICurrencyRepository r) => r.FindAsync("VND"));
        Assert.Equal(("Vietnamese Dong", "Đồng", "₫", "#,##0 ₫"), (dong.Name, dong.NativeName, dong.Symbol, dong.Format));
        Assert.Equal(new[] { "USD", "VND" }, await Currencies(new CurrencyQueryModel()));
        // Lower-case đồng matches the stored NativeName Đồng.
        Assert.Equal(new[] { "VND" }, await Currencies(new CurrencyQueryModel { FullTextSearch = "đồng" }));
        // dollar can match only the USD name and vnd the VND code, so each term brings back one
        // currency.
        Assert.Equal(new[] { "USD", "VND" }, await Currencies(new CurrencyQueryModel { ListTextSearch = ["dollar", "vnd"] }));
        await AssertRefused("CodeMissing", () => Call((ICurrencyRepository r) => r.SaveAsync(new Currency { Name = "No code" })));

        await Call((ICurrencyRepository r) => r.DeleteAsync("USD"));
        Assert.Null(await Call((ICurrencyRepository r) => r.FindAsync("USD")));
        Assert.Null(await Call((ICurrencyRepository r) => r.DeleteAsync("USD")));
    }

    [Fact]
    public async Task Currency_rates_are_saved_in_lists_updated_by_base_exchange_and_date_searched_and_deleted()
    {
        // All rates share one fixed date, so the later save with the same base, exchange and date
        // lands on the stored USD/VND row.
        var day = new DateTime(2026, 12, 1);
        await Call((ICurrencyRateRepository r) => r.SaveAsync(new[]
        {
            new CurrencyRate { BaseCode = "USD", ExchangeCode = "VND", Rate = 25000, Date = day },
            new CurrencyRate { BaseCode = "USD", ExchangeCode = "EUR", Rate = 0.9m, Date = day }
        }));
        // This has the same base, exchange and date as the first list entry but no Id, and the
        // queries below expect it to replace 25000 with 26000 rather than add a row.
        await Call((ICurrencyRateRepository r) => r.SaveAsync(new CurrencyRate { BaseCode = "USD", ExchangeCode = "VND", Rate = 26000, Date = day, Note = "again" }));
        // No Date is given; the stored rate is expected to receive the current time.
        var undated = await Call((ICurrencyRateRepository r) => r.SaveAsync(new CurrencyRate { BaseCode = "EUR", ExchangeCode = "VND", Rate = 28000 }));

        // The lower-case base filter still matches USD, and only two USD rows come back, which
        // shows that the 26000 save replaced the 25000 one.
        Assert.Equal(new[] { "USD/EUR=0.9", "USD/VND=26000" }, await Rates(new CurrencyQueryModel { BaseCode = "usd" }));
        Assert.Equal(new[] { "EUR/VND=28000", "USD/VND=26000" }, await Rates(new CurrencyQueryModel { FullTextSearch = "vnd" }));
        // The term is eur, yet only USD/EUR is expected and not EUR/VND, so ListTextSearch here is
        // expected to match the exchange code and not the base code.
        Assert.Equal(new[] { "USD/EUR=0.9" }, await Rates(new CurrencyQueryModel { ListTextSearch = ["eur"] }));
        var stored = (await Call((ICurrencyRateRepository r) => r.GetAllAsync(new CurrencyQueryModel { BaseCode = "EUR" }))).Content.Single();
        // The filled-in Date must fall within the last minute of local time, so the check depends
        // on the database clock and the test clock agreeing.
        Assert.InRange(stored.Date.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);

        // Passing the Id updates that row in place, changing both rate and date, and the next
        // query still finds exactly one EUR row.
        await Call((ICurrencyRateRepository r) => r.SaveAsync(new CurrencyRate { Id = undated.Id, BaseCode = "EUR", ExchangeCode = "VND", Rate = 29000, Date = day }));
        Assert.Equal(new[] { "EUR/VND=29000" }, await Rates(new CurrencyQueryModel { BaseCode = "EUR" }));
        // Rates are deleted by Id, not by code.
        await Call((ICurrencyRateRepository r) => r.DeleteAsync(undated.Id));
        Assert.Empty(await Rates(new CurrencyQueryModel { BaseCode = "EUR" }));
        Assert.Null(await Call((ICurrencyRateRepository r) => r.DeleteAsync(undated.Id)));
    }

    [Fact]
    public async Task Banks_are_saved_renamed_searched_and_soft_deleted_and_a_deleted_code_is_saved_again()
    {
        // The first argument is the code used to find an existing bank; the Bank's own Code is the
        // code to store.
        var vcb = await Call((IBankRepository r) => r.SaveAsync("VCB", new Bank { Code = "VCB", Name = "Vietcombank", CountryCode = "VN", SwiftCode = "BFTVVNVX" }, Actor));
        await Call((IBankRepository r) => r.SaveAsync("DBS", new Bank { Code = "DBS", Name = "DBS Bank", CountryCode = "SG", EnName = "Development Bank of Singapore" }, Actor));
        await Call((IBankRepository r) => r.GetAsync("VCB"));
        // Looking up VCB while storing Code VCBANK renames the same row, so the returned Id
        // matches the first save.
        Assert.Equal(vcb.Id, (await Call((IBankRepository r) => r.SaveAsync("VCB", new Bank { Code = "VCBANK", Name = "Vietcombank", CountryCode = "VN", Website = "vietcombank.com.vn" }, Actor))).Id);

        var renamed = await Call((IBankRepository r) => r.GetAsync("VCBANK"));
        // Name and Website come from the rename save, and LastModifiedByUserId records Actor.
        Assert.Equal(("Vietcombank", "vietcombank.com.vn", Actor), (renamed.Name, renamed.Website, renamed.LastModifiedByUserId));
        Assert.Null(await Call((IBankRepository r) => r.GetAsync("VCB")));
        Assert.Equal(new[] { "DBS", "VCBANK" }, await Banks(new BankQueryModel()));
        Assert.Equal(new[] { "VCBANK" }, await Banks(new BankQueryModel { CountryCode = "VN" }));
        // singapore appears only in the DBS EnName, and it matches regardless of case.
        Assert.Equal(new[] { "DBS" }, await Banks(new BankQueryModel { FullTextSearch = "singapore" }));
        Assert.Equal(new[] { "DBS", "VCBANK" }, await Banks(new BankQueryModel { ListTextSearch = ["dbs", "vietcom"] }));
        // A Bank without a Code is refused even when the lookup code names an existing bank.
        await AssertRefused("CodeMissing", () => Call((IBankRepository r) => r.SaveAsync("VCB", new Bank { Name = "No code" }, Actor)));

        // The test name calls this a soft delete, yet GetAsync and the default list both stop
        // returning the bank.
        await Call((IBankRepository r) => r.DeleteAsync("DBS", Actor));
        Assert.Null(await Call((IBankRepository r) => r.GetAsync("DBS")));
        Assert.Equal(new[] { "VCBANK" }, await Banks(new BankQueryModel()));
        // Saving the deleted code again must succeed, and reading it back returns the new name.
        await Call((IBankRepository r) => r.SaveAsync("DBS", new Bank { Code = "DBS", Name = "DBS Bank Ltd" }, Actor));
        Assert.Equal("DBS Bank Ltd", (await Call((IBankRepository r) => r.GetAsync("DBS"))).Name);
        await Call((IBankRepository r) => r.DeleteAsync("DBS", Actor));
        Assert.Null(await Call((IBankRepository r) => r.GetAsync("DBS")));
        // After the second delete, search also skips the deleted row.
        Assert.Empty(await Banks(new BankQueryModel { FullTextSearch = "dbs" }));
        Assert.Null(await Call((IBankRepository r) => r.DeleteAsync("DBS", Actor)));
    }

    [Fact]
    public async Task Car_brands_are_saved_found_by_id_and_code_searched_by_model_updated_and_deleted()
    {
        // ModelLists is stored with the brand; the returned entity carries the Id that later steps
        // use.
        var toyota = await Call((ICarBrandRepository r) => r.SaveAsync(new CarBrand { Code = "TOYOTA", Name = "Toyota", ModelLists = ["Vios", "Camry"] }, Actor));
        await Call((ICarBrandRepository r) => r.SaveAsync(new CarBrand { Code = "VINFAST", Name = "VinFast", ModelLists = ["VF 8"], Order = 1 }, Actor));
        await Call((ICarBrandRepository r) => r.FindAsync(toyota.Id));
        // This updates by Id without a Name or an Order. The read below expects Name to be kept
        // and Order to stay at 0, while ModelLists is replaced by the three-item list in the given
        // order.
        await Call((ICarBrandRepository r) => r.SaveAsync(new CarBrand { Id = toyota.Id, Code = "TOYOTA", ModelLists = ["Vios", "Camry", "Corolla Cross"] }, Actor));

        var found = await Call((ICarBrandRepository r) => r.FindAsync(toyota.Id));
        Assert.Equal(("Toyota", 0), (found.Name, found.Order));
        Assert.Equal(new[] { "Vios", "Camry", "Corolla Cross" }, found.ModelLists);
        Assert.Equal(toyota.Id, (await Call((ICarBrandRepository r) => r.FindAsync("TOYOTA"))).Id);
        Assert.Equal(new[] { "TOYOTA", "VINFAST" }, await CarBrands(new CarBrandQueryModel()));
        // corolla appears only in a model name, so full-text search is expected to reach into
        // ModelLists.
        Assert.Equal(new[] { "TOYOTA" }, await CarBrands(new CarBrandQueryModel { FullTextSearch = "corolla" }));
        // vios and vf 8 each match one brand's models, so both brands come back.
        Assert.Equal(new[] { "TOYOTA", "VINFAST" }, await CarBrands(new CarBrandQueryModel { ListTextSearch = ["vios", "vf 8"] }));
        await AssertRefused("CodeMissing", () => Call((ICarBrandRepository r) => r.SaveAsync(new CarBrand { Name = "No code" }, Actor)));
        // Without an Id, saving an existing Code updates that brand and returns its Id.
        Assert.Equal(toyota.Id, (await Call((ICarBrandRepository r) => r.SaveAsync(new CarBrand { Code = "TOYOTA", Name = "Toyota Motor" }, Actor))).Id);
        Assert.Equal("Toyota Motor", (await Call((ICarBrandRepository r) => r.FindAsync(toyota.Id))).Name);

        // Car brands are deleted by Id; after that, FindAsync by Id returns null.
        await Call((ICarBrandRepository r) => r.DeleteAsync(toyota.Id, Actor));
        Assert.Null(await Call((ICarBrandRepository r) => r.FindAsync(toyota.Id)));
        Assert.Null(await Call((ICarBrandRepository r) => r.DeleteAsync(toyota.Id, Actor)));
    }

    [Fact]
    public async Task Timezones_are_saved_with_audit_times_found_searched_updated_and_soft_deleted()
    {
        // The returned Id is reused to check that later saves by code hit the same row.
        var bangkok = await Call((ITimezoneRepository r) => r.SaveAsync(new Timezone { Code = "SE Asia Standard Time", Name = "Bangkok, Hanoi, Jakarta", Offset = 7, UTC = "UTC+07:00" }, Actor));
        await Call((ITimezoneRepository r) => r.SaveAsync(new Timezone { Code = "Tokyo Standard Time", Name = "Osaka, Sapporo, Tokyo", Offset = 9, UTC = "UTC+09:00", Order = 1 }, Actor));
        // A second save with the same Code and no Id returns the first Id, so rows are matched by
        // code.
        Assert.Equal(bangkok.Id, (await Call((ITimezoneRepository r) => r.SaveAsync(new Timezone { Code = "SE Asia Standard Time", Name = "Bangkok, Hanoi, Jakarta", Description = "Indochina Time", Offset = 7, UTC = "UTC+07:00" }, Actor))).Id);

        var found = await Call((ITimezoneRepository r) => r.FindAsync(bangkok.Id));
        Assert.Equal(("Indochina Time", 7d, Actor), (found.Description, found.Offset, found.LastModifiedByUserId));
        // CreatedOnDate must lie within the last minute and must not be later than
        // LastModifiedOnDate, which the second save updated.
        Assert.InRange(found.CreatedOnDate.Value, DateTime.Now.AddMinutes(-1), found.LastModifiedOnDate.Value);
        // FindAsync also accepts a code and resolves it to the same row.
        Assert.Equal(bangkok.Id, (await Call((ITimezoneRepository r) => r.FindAsync("SE Asia Standard Time"))).Id);
        Assert.Equal(new[] { "SE Asia Standard Time", "Tokyo Standard Time" }, await Timezones(new TimezoneQueryModel()));
        Assert.Equal(new[] { "SE Asia Standard Time" }, await Timezones(new TimezoneQueryModel { FullTextSearch = "indochina" }));
        Assert.Equal(new[] { "SE Asia Standard Time", "Tokyo Standard Time" }, await Timezones(new TimezoneQueryModel { ListTextSearch = ["hanoi", "tokyo"] }));
        await AssertRefused("CodeMissing", () => Call((ITimezoneRepository r) => r.SaveAsync(new Timezone { Name = "No code" }, Actor)));

        // Timezones are deleted by code; after that the code is not found and the default list
        // leaves it out.
        await Call((ITimezoneRepository r) => r.DeleteAsync("Tokyo Standard Time", Actor));
        Assert.Null(await Call((ITimezoneRepository r) => r.FindAsync("Tokyo Standard Time")));
        Assert.Equal(new[] { "SE Asia Standard Time" }, await Timezones(new TimezoneQueryModel()));
        // The deleted code can be saved again and then deleted a second time.
        await Call((ITimezoneRepository r) => r.SaveAsync(new Timezone { Code = "Tokyo Standard Time", Name = "Osaka, Sapporo, Tokyo", Offset = 9 }, Actor));
        await Call((ITimezoneRepository r) => r.DeleteAsync("Tokyo Standard Time", Actor));
        Assert.Null(await Call((ITimezoneRepository r) => r.FindAsync("Tokyo Standard Time")));
        // With no remaining Tokyo row, delete returns null.
        Assert.Null(await Call((ITimezoneRepository r) => r.DeleteAsync("Tokyo Standard Time", Actor)));
        // Saving by Id with a new Code renames the Bangkok row to ICT, so the old code no longer
        // resolves and the list holds only ICT.
        await Call((ITimezoneRepository r) => r.SaveAsync(new Timezone { Id = bangkok.Id, Code = "ICT", Name = "Indochina Time", Offset = 7 }, Actor));
        Assert.Null(await Call((ITimezoneRepository r) => r.FindAsync("SE Asia Standard Time")));
        Assert.Equal(new[] { "ICT" }, await Timezones(new TimezoneQueryModel()));
    }
}
