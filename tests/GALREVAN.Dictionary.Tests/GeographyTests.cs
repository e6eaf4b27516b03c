using GALREVAN.Dictionary.Business.Country;
using GALREVAN.Dictionary.Business.Province;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using static GALREVAN.Dictionary.Tests.Host;

namespace GALREVAN.Dictionary.Tests;

public class GeographyTests
{
    private static async Task<string[]> Countries(CountryQueryModel query) =>
        (await Call((ICountryRepository r) => r.GetAllAsync(query))).Content.Select(x => x.CountryCode).ToArray();

    private static async Task<int[]> Provinces(ProvinceQueryModel query) =>
        (await Call((IProvinceRepository r) => r.GetAllAsync(query))).Content.Select(x => x.Id).ToArray();

    private static async Task<int[]> Districts(DistrictQueryModel query) =>
        (await Call((IDistrictRepository r) => r.GetAllAsync(query))).Content.Select(x => x.Id).ToArray();

    private static async Task<int[]> Wards(WardQueryModel query) =>
        (await Call((IWardRepository r) => r.GetAllAsync(query))).Content.Select(x => x.Id).ToArray();

    [Fact]
    public async Task Countries_are_saved_found_searched_patched_and_deleted()
    {
        await Call((ICountryRepository r) => r.SaveAsync(new Country { CountryCode = "VN", ISOCode = "VNM", Name = "Viet Nam", Capital = "Ha Noi", Order = 2, CurrencyCodes = ["VND", "USD"], LanguageList = ["vi"] }));
        await Call((ICountryRepository r) => r.SaveAsync(new Country { CountryCode = "LA", ISOCode = "LAO", Name = "Laos", Order = 1 }));
        // A save with an existing CountryCode replaces that country: the name changes and the
        // currency list becomes only LAK.
        await Call((ICountryRepository r) => r.SaveAsync(new Country { CountryCode = "LA", ISOCode = "LAO", Name = "Lao PDR", Order = 1, CurrencyCodes = ["LAK"] }));

        var laos = await Call((ICountryRepository r) => r.FindAsync("LA"));
        Assert.Equal("Lao PDR", laos.Name);
        Assert.Equal(new[] { "LAK" }, laos.CurrencyCodes);
        // Ordered by Order: LA (1) before VN (2).
        Assert.Equal(new[] { "LA", "VN" }, await Countries(new CountryQueryModel()));
        // A leading "-" sorts descending: "Viet Nam" comes after "Lao PDR".
        Assert.Equal(new[] { "VN", "LA" }, await Countries(new CountryQueryModel { Sort = "-Name" }));
        // "usd" matches VN's second currency code, regardless of case.
        Assert.Equal(new[] { "VN" }, await Countries(new CountryQueryModel { FullTextSearch = "usd" }));
        // "lak" finds LA by currency. "VI" finds VN by its language or its name.
        Assert.Equal(new[] { "LA", "VN" }, await Countries(new CountryQueryModel { ListTextSearch = ["lak", "VI"] }));
        Assert.Equal(new[] { "LA" }, await Countries(new CountryQueryModel { ISOCode = "LAO" }));
        Assert.Equal(new[] { "VN" }, await Countries(new CountryQueryModel { CountryCode = "VN" }));

        // The patch leaves out Name and CurrencyCodes and keeps them. The given LanguageList
        // replaces the old one whole.
        await Call((ICountryRepository r) => r.PatchAsync(new CountryRequestPatchUpdateModel { CountryCode = "VN", Capital = "Hanoi", LanguageList = ["vi", "en"] }));
        var vietnam = await Call((ICountryRepository r) => r.FindAsync("VN"));
        Assert.Equal(("Viet Nam", "Hanoi"), (vietnam.Name, vietnam.Capital));
        Assert.Equal(new[] { "vi", "en" }, vietnam.LanguageList);
        Assert.Equal(new[] { "VND", "USD" }, vietnam.CurrencyCodes);

        // A code of only whitespace counts as missing.
        await AssertRefused("CountryCodeMissing", () => Call((ICountryRepository r) => r.SaveAsync(new Country { CountryCode = " " })));

        await Call((ICountryRepository r) => r.DeleteAsync("VN"));
        Assert.Null(await Call((ICountryRepository r) => r.FindAsync("VN")));
        // Deleting a country that is already gone gives null rather than an error.
        Assert.Null(await Call((ICountryRepository r) => r.DeleteAsync("VN")));
    }

    [Fact]
    public async Task Provinces_are_saved_listed_found_searched_patched_and_deleted()
    {
        var hanoi = await Call((IProvinceRepository r) => r.SaveAsync(new Province { Name = "Hà Nội", NormalizedName = "Ha Noi", Code = "HN", CountryCode = "VN", MaTinhThanhPho = "01", Cap = "Thành phố", Order = 1 }));
        var laoCai = await Call((IProvinceRepository r) => r.SaveAsync(new Province { Name = "Lào Cai", NormalizedName = "Lao Cai", Code = "LC", CountryCode = "VN", MaTinhThanhPho = "10", Cap = "Tỉnh", Order = 2 }));

        Assert.Equal(new[] { hanoi.Id }, await Provinces(new ProvinceQueryModel { Name = "Hà Nội" }));
        Assert.Equal(new[] { laoCai.Id }, await Provinces(new ProvinceQueryModel { CountryCode = "VN", MaTinhThanhPho = "10" }));
        // Lowercase "tỉnh" matches Lào Cai's "Tỉnh". Hà Nội's "Thành phố" does not contain it.
        Assert.Equal(new[] { laoCai.Id }, await Provinces(new ProvinceQueryModel { Cap = "tỉnh" }));
        // "lc" matches only Lào Cai's code "LC".
        Assert.Equal(new[] { laoCai.Id }, await Provinces(new ProvinceQueryModel { FullTextSearch = "lc" }));
        // "hà" finds Hà Nội by name, and "10" finds Lào Cai by MaTinhThanhPho.
        Assert.Equal(new[] { hanoi.Id, laoCai.Id }, await Provinces(new ProvinceQueryModel { ListTextSearch = ["hà", "10"] }));
        Assert.Equal(new[] { hanoi.Id, laoCai.Id }, (await Call((IProvinceRepository r) => r.ListAllAsync(new ProvinceQueryModel { CountryCode = "VN" }))).Select(x => x.Id));
        // The string lookup goes by MaTinhThanhPho.
        Assert.Equal("Lào Cai", (await Call((IProvinceRepository r) => r.FindAsync("10"))).Name);

        await Call((IProvinceRepository r) => r.SaveAsync(new Province { Id = hanoi.Id, Name = "Hà Nội", NormalizedName = "Ha Noi", Code = "HNI", CountryCode = "VN", MaTinhThanhPho = "01", Order = 3 }));
        await Call((IProvinceRepository r) => r.PatchAsync(new ProvinceRequestPatchUpdateModel { Id = laoCai.Id, Code = "LCI", Region = 1 }));
        var saved = await Call((IProvinceRepository r) => r.FindAsync(hanoi.Id));
        Assert.Equal(("HNI", 3), (saved.Code, saved.Order));
        var patched = await Call((IProvinceRepository r) => r.FindAsync(laoCai.Id));
        // The patch sets Code and Region, and keeps Name and Order.
        Assert.Equal(("LCI", 1, "Lào Cai", 2), (patched.Code, patched.Region, patched.Name, patched.Order));

        await Call((IProvinceRepository r) => r.DeleteAsync(hanoi.Id));
        Assert.Null(await Call((IProvinceRepository r) => r.FindAsync(hanoi.Id)));
        // A second delete gives null.
        Assert.Null(await Call((IProvinceRepository r) => r.DeleteAsync(hanoi.Id)));
    }

    [Fact]
    public async Task Districts_are_saved_found_searched_patched_and_deleted()
    {
        var baDinh = await Call((IDistrictRepository r) => r.SaveAsync(new District { Name = "Ba Đình", NormalizedName = "Ba Dinh", ProvinceId = 1, CountryCode = "VN", Cap = "Quận", MaQuanHuyen = "001" }));
        var batXat = await Call((IDistrictRepository r) => r.SaveAsync(new District { Name = "Bát Xát", NormalizedName = "Bat Xat", ProvinceId = 10, CountryCode = "VN", Cap = "Huyện", MaQuanHuyen = "082" }));

        Assert.Equal(new[] { baDinh.Id }, await Districts(new DistrictQueryModel { Name = "Ba Đình", CountryCode = "VN" }));
        Assert.Equal(new[] { batXat.Id }, await Districts(new DistrictQueryModel { ProvinceId = 10 }));
        // Lowercase "huyện" matches Bát Xát's "Huyện".
        Assert.Equal(new[] { batXat.Id }, await Districts(new DistrictQueryModel { Cap = "huyện" }));
        // "001" is Ba Đình's MaQuanHuyen.
        Assert.Equal(new[] { baDinh.Id }, await Districts(new DistrictQueryModel { FullTextSearch = "001" }));
        // "bat" has no diacritic and still finds Bát Xát, whose NormalizedName is "Bat Xat".
        Assert.Equal(new[] { baDinh.Id, batXat.Id }, await Districts(new DistrictQueryModel { ListTextSearch = ["đình", "bat"] }));
        // The string lookup goes by MaQuanHuyen.
        Assert.Equal("Bát Xát", (await Call((IDistrictRepository r) => r.FindAsync("082"))).Name);

        await Call((IDistrictRepository r) => r.SaveAsync(new District { Id = baDinh.Id, Name = "Ba Đình", NormalizedName = "Ba Dinh", Prefix = "Quận", ProvinceId = 1, CountryCode = "VN", MaQuanHuyen = "001" }));
        await Call((IDistrictRepository r) => r.PatchAsync(new DistrictRequestPatchUpdateModel { Id = batXat.Id, Prefix = "Huyện", ProvinceId = 11 }));
        Assert.Equal("Quận", (await Call((IDistrictRepository r) => r.FindAsync(baDinh.Id))).Prefix);
        var patched = await Call((IDistrictRepository r) => r.FindAsync(batXat.Id));
        // The patch moves the province and keeps MaQuanHuyen.
        Assert.Equal(("Huyện", 11, "082"), (patched.Prefix, patched.ProvinceId, patched.MaQuanHuyen));

        await Call((IDistrictRepository r) => r.DeleteAsync(baDinh.Id));
        Assert.Null(await Call((IDistrictRepository r) => r.FindAsync(baDinh.Id)));
        Assert.Null(await Call((IDistrictRepository r) => r.DeleteAsync(baDinh.Id)));
    }

    [Fact]
    public async Task Wards_are_saved_found_searched_patched_and_deleted()
    {
        var phucXa = await Call((IWardRepository r) => r.SaveAsync(new Ward { Name = "Phúc Xá", NormalizedName = "Phuc Xa", ProvinceId = 1, DistrictId = 1, CountryCode = "VN", Cap = "Phường", MaPhuongXa = "00001" }));
        var banQua = await Call((IWardRepository r) => r.SaveAsync(new Ward { Name = "Bản Qua", NormalizedName = "Ban Qua", ProvinceId = 10, DistrictId = 82, CountryCode = "VN", Cap = "Xã", MaPhuongXa = "02839" }));

        // "Phúc" is only part of the name and still matches.
        Assert.Equal(new[] { phucXa.Id }, await Wards(new WardQueryModel { Name = "Phúc", CountryCode = "VN", ProvinceId = 1 }));
        Assert.Equal(new[] { banQua.Id }, await Wards(new WardQueryModel { DistrictId = 82 }));
        // A DistrictId of 0 filters nothing: both wards come back.
        Assert.Equal(new[] { phucXa.Id, banQua.Id }, await Wards(new WardQueryModel { DistrictId = 0 }));
        Assert.Equal(new[] { banQua.Id }, await Wards(new WardQueryModel { Cap = "xã" }));
        Assert.Equal(new[] { banQua.Id }, await Wards(new WardQueryModel { FullTextSearch = "02839" }));
        Assert.Equal(new[] { phucXa.Id, banQua.Id }, await Wards(new WardQueryModel { ListTextSearch = ["phúc", "ban"] }));
        // The string lookup goes by MaPhuongXa.
        Assert.Equal("Bản Qua", (await Call((IWardRepository r) => r.FindAsync("02839"))).Name);

        await Call((IWardRepository r) => r.SaveAsync(new Ward { Id = phucXa.Id, Name = "Phúc Xá", NormalizedName = "Phuc Xa", ProvinceId = 1, DistrictId = 1, CountryCode = "VN", MaPhuongXa = "00001", MaQuanHuyen = "001" }));
        await Call((IWardRepository r) => r.PatchAsync(new WardRequestPatchUpdateModel { Id = banQua.Id, DistrictId = 83 }));
        Assert.Equal("001", (await Call((IWardRepository r) => r.FindAsync(phucXa.Id))).MaQuanHuyen);
        var patched = await Call((IWardRepository r) => r.FindAsync(banQua.Id));
        // The patch changes DistrictId and keeps Name.
        Assert.Equal((83, "Bản Qua"), (patched.DistrictId, patched.Name));

        await Call((IWardRepository r) => r.DeleteAsync(phucXa.Id));
        Assert.Null(await Call((IWardRepository r) => r.FindAsync(phucXa.Id)));
        Assert.Null(await Call((IWardRepository r) => r.DeleteAsync(phucXa.Id)));
    }

    [Fact]
    public async Task Sort_input_orders_by_each_field_in_turn_and_pages_count_every_row()
    {
        // The rows sit under the country code "XS", so no province from another fact falls into
        // these pages.
        foreach (var (name, order) in new[] { ("B", 1), ("A", 1), ("C", 2) })
        {
            await Call((IProvinceRepository r) => r.SaveAsync(new Province { Name = name, NormalizedName = name, CountryCode = "XS", Order = order }));
        }

        // "-Order,+Name" gives C (2), A (1), B (1). Page 2 of size 2 skips two rows and leaves
        // only B.
        var page = await Call((IProvinceRepository r) => r.GetAllAsync(new ProvinceQueryModel { CountryCode = "XS", Sort = "-Order,+Name", CurrentPage = 2, PageSize = 2 }));
        // TotalRecords counts all three matching rows, not just the page.
        Assert.Equal(3, page.TotalRecords);
        Assert.Equal(new[] { "B" }, page.Content.Select(x => x.Name));
        var all = await Call((IProvinceRepository r) => r.ListAllAsync(new ProvinceQueryModel { CountryCode = "XS", Sort = "+Order,-Name" }));
        // "+Order,-Name" gives B, A (both Order 1, names descending), then C (Order 2).
        Assert.Equal(new[] { "B", "A", "C" }, all.Select(x => x.Name));
    }
}
