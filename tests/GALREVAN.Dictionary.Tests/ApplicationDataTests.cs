using GALREVAN.Dictionary.Business;
using GALREVAN.Dictionary.Business.Interfaces;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Dictionary.SystemParameters.Business;
using static GALREVAN.Dictionary.Tests.Host;

namespace GALREVAN.Dictionary.Tests;

public class ApplicationDataTests
{
    /// <summary>
    /// One actor and one application serve every fact here, so the exact lists for FAQs and
    /// categories assume no other fact writes FAQs or categories under this application.
    /// </summary>
    private static readonly Guid Actor = Guid.NewGuid();
    private static readonly Guid Application = Guid.NewGuid();

    private static async Task<string[]> Branches(CustomsBranchQueryModel query) =>
        (await Call((ICustomsBranchRepository r) => r.GetFilterAsync(query))).Content.Select(x => x.Code).ToArray();

    private static async Task<string[]> Ethnics(EthnicQueryModel query) =>
        (await Call((IEthnicRepository r) => r.GetFilterAsync(query))).Content.Select(x => x.Name).ToArray();

    private static async Task<string[]> Faqs(FaqQueryModel query) =>
        (await Call((IFaQsRepository r) => r.GetAllAsync(Application, query))).Content.Select(x => x.Question).ToArray();

    private static async Task<string[]> Categories(SysParamCategoryQueryModel query) =>
        (await Call((ISysParamCategoryRepository r) => r.GetAllAsync(Application, query))).Content.Select(x => x.Key).ToArray();

    [Fact]
    public async Task Customs_branches_are_saved_filtered_listed_by_parent_updated_keeping_null_fields_and_deleted()
    {
        var hanoi = await Call((ICustomsBranchRepository r) => r.SaveAsync(new CustomsBranch { Code = "01", Name = "Cục Hải quan Hà Nội", Phone = "024 3873 4121", IsActive = true }));
        var noiBai = await Call((ICustomsBranchRepository r) => r.SaveAsync(new CustomsBranch { Code = "01B1", Name = "Chi cục Nội Bài", Fax = "024 3584 0037", IsActive = true, ParentId = hanoi.Id }));
        var closed = await Call((ICustomsBranchRepository r) => r.SaveAsync(new CustomsBranch { Code = "01X", Name = "Đã đóng", IsActive = false, ParentId = hanoi.Id }));
        // The branch is read once before the update, so the read after it shows that a save is
        // seen after an earlier read of the same id.
        await Call((ICustomsBranchRepository r) => r.GetByIdAsync(noiBai.Id));
        // The update carries no Name, and the stored name survives; null fields on a save leave
        // the row's values in place.
        Assert.Equal("Chi cục Nội Bài", (await Call((ICustomsBranchRepository r) => r.SaveAsync(new CustomsBranch { Id = noiBai.Id, Code = "01B2", Email = "noibai@customs.gov.vn", IsActive = true }))).Name);

        var updated = await Call((ICustomsBranchRepository r) => r.GetByIdAsync(noiBai.Id));
        // Fax and ParentId were also left out of the update and are kept.
        Assert.Equal(("01B2", "Chi cục Nội Bài", "024 3584 0037", hanoi.Id), (updated.Code, updated.Name, updated.Fax, updated.ParentId));
        Assert.Equal(new[] { "01", "01B2", "01X" }, await Branches(new CustomsBranchQueryModel()));
        Assert.Equal(new[] { "01B2" }, await Branches(new CustomsBranchQueryModel { Code = "01B2" }));
        Assert.Equal(new[] { "01B2" }, await Branches(new CustomsBranchQueryModel { IsActive = true, ParentId = hanoi.Id }));
        // The search terms match in any field given: "3873" is only in Hà Nội's phone, and "đã"
        // matches "Đã đóng" regardless of case.
        Assert.Equal(new[] { "01", "01X" }, await Branches(new CustomsBranchQueryModel { ListTextSearch = ["3873", "đã"] }));
        // The inactive 01X is left out. The order shown matches the branch names alphabetically,
        // not their codes.
        Assert.Equal(new[] { "01B2", "01" }, (await Call((ICustomsBranchRepository r) => r.GetAllActiveAsync())).Content.Select(x => x.Code));
        // A branch without a code is refused with "CodeMissing".
        await AssertRefused("CodeMissing", () => Call((ICustomsBranchRepository r) => r.SaveAsync(new CustomsBranch { Name = "No code" })));

        // One call deletes several ids.
        await Call((ICustomsBranchRepository r) => r.DeleteAsync([noiBai.Id, closed.Id]));
        Assert.Equal(new[] { "01" }, await Branches(new CustomsBranchQueryModel()));
        Assert.Null(await Call((ICustomsBranchRepository r) => r.GetByIdAsync(noiBai.Id)));
    }

    [Fact]
    public async Task Ethnic_groups_are_saved_filtered_listed_in_order_updated_keeping_null_fields_and_deleted()
    {
        var tay = await Call((IEthnicRepository r) => r.SaveAsync(new Ethnic { Name = "Tày", OtherName = "Thổ", Order = 2 }));
        var kinh = await Call((IEthnicRepository r) => r.SaveAsync(new Ethnic { Name = "Kinh", OtherName = "Việt", Order = 1 }));
        // The update omits OtherName, and "Thổ" is kept.
        Assert.Equal("Thổ", (await Call((IEthnicRepository r) => r.SaveAsync(new Ethnic { Id = tay.Id, Name = "Tày", Order = 3 }))).OtherName);

        var updated = await Call((IEthnicRepository r) => r.GetAsync(tay.Id));
        Assert.Equal(("Thổ", 3), (updated.OtherName, updated.Order));
        // Kinh (Order 1) comes before Tày (Order 3).
        Assert.Equal(new[] { "Kinh", "Tày" }, await Ethnics(new EthnicQueryModel()));
        // Lowercase "thổ" finds Tày through its other name.
        Assert.Equal(new[] { "Tày" }, await Ethnics(new EthnicQueryModel { FullTextSearch = "thổ" }));
        // "việt" matches only Kinh's other name, and "tày" matches only Tày's name, so any one
        // term is enough to include a row.
        Assert.Equal(new[] { "Kinh", "Tày" }, await Ethnics(new EthnicQueryModel { ListTextSearch = ["việt", "tày"] }));
        Assert.Equal(new[] { "Kinh", "Tày" }, (await Call((IEthnicRepository r) => r.GetAllActiveAsync())).Content.Select(x => x.Name));
        await AssertRefused("NameMissing", () => Call((IEthnicRepository r) => r.SaveAsync(new Ethnic { OtherName = "No name" })));

        await Call((IEthnicRepository r) => r.DeleteAsync([tay.Id, kinh.Id]));
        // Empty only if no other fact leaves active ethnic groups in the store.
        Assert.Empty((await Call((IEthnicRepository r) => r.GetAllActiveAsync())).Content);
        Assert.Null(await Call((IEthnicRepository r) => r.GetAsync(tay.Id)));
    }

    [Fact]
    public async Task Genders_are_saved_found_listed_in_order_updated_and_deleted()
    {
        var male = await Call((IGenderRepository r) => r.SaveAsync(new Gender { Code = "M", Name = "Nam", Order = 2 }));
        var female = await Call((IGenderRepository r) => r.SaveAsync(new Gender { Code = "F", Name = "Nữ", Order = 1 }));
        // "O" starts with Order 0, which would sort it first. The listing below puts it last, so
        // the update to Order 3 has taken effect.
        var other = await Call((IGenderRepository r) => r.SaveAsync(new Gender { Code = "O", Name = "Khác", Order = 0 }));
        await Call((IGenderRepository r) => r.SaveAsync(new Gender { Id = other.Id, Code = "O", Name = "Khác", Order = 3 }));

        Assert.Equal(3, (await Call((IGenderRepository r) => r.FindAsync(other.Id))).Order);
        Assert.Equal(new[] { "F", "M", "O" }, (await Call((IGenderRepository r) => r.GetAllActiveAsync())).Content.Select(x => x.Code));

        await Call((IGenderRepository r) => r.DeleteAsync([male.Id, other.Id]));
        Assert.Equal(new[] { female.Id }, (await Call((IGenderRepository r) => r.GetAllActiveAsync())).Content.Select(x => x.Id));
        Assert.Null(await Call((IGenderRepository r) => r.FindAsync(other.Id)));
    }

    [Fact]
    public async Task Faqs_are_saved_found_searched_within_an_application_updated_and_soft_deleted()
    {
        var card = Guid.NewGuid();
        var payment = await Call((IFaQsRepository r) => r.SaveAsync(Application, "general", new QuestionAnswer { Question = "How do I pay?", Answer = "By card.", LanguageCode = "en", LabelsObjs = ["Payment"], RelatedObjs = [card], IsPublished = true, Order = 1 }, Actor));
        var account = await Call((IFaQsRepository r) => r.SaveAsync(Application, "general", new QuestionAnswer { Question = "Tạo tài khoản?", Answer = "Đăng ký.", LanguageCode = "vi", LabelsObjs = ["Account"], Order = 2 }, Actor));
        await Call((IFaQsRepository r) => r.SaveAsync(Application, "billing", new QuestionAnswer { Question = "Invoices?", Answer = "Monthly.", LanguageCode = "en", Order = 3 }, Actor));
        // This FAQ has the same label under another application. The label filter below must not
        // return it.
        await Call((IFaQsRepository r) => r.SaveAsync(Guid.NewGuid(), "general", new QuestionAnswer { Question = "Elsewhere?", LabelsObjs = ["Payment"] }, Actor));
        // An update by id under the same application and type.
        var saved = await Call((IFaQsRepository r) => r.SaveAsync(Application, "general", new QuestionAnswer { Id = payment.Id, Question = "How do I pay?", Answer = "By card or transfer.", LanguageCode = "en", LabelsObjs = ["Payment"], RelatedObjs = [card], IsPublished = true }, Actor));
        // The update keeps the creator and returns the application the row belongs to.
        Assert.Equal((Application, Actor), (saved.ApplicationId, saved.CreatedByUserId));

        var found = await Call((IFaQsRepository r) => r.FindAsync(Application, payment.Id));
        // The same actor is recorded as the last modifier.
        Assert.Equal(("By card or transfer.", Actor), (found.Answer, found.LastModifiedByUserId));
        // The right id under another application finds nothing.
        Assert.Null(await Call((IFaQsRepository r) => r.FindAsync(Guid.NewGuid(), payment.Id)));
        // The type is part of the lookup: a "general" row is not found as "billing".
        Assert.Null(await Call((IFaQsRepository r) => r.FindAsync(Application, "billing", payment.Id)));
        // Deleting from the wrong application is refused, and the row is still listed below.
        await AssertRefused("QuestionAnswerNotFound", () => Call((IFaQsRepository r) => r.DeleteAsync(Guid.NewGuid(), "general", payment.Id)));
        Assert.Equal(new[] { "How do I pay?", "Tạo tài khoản?", "Invoices?" }, await Faqs(new FaqQueryModel()));
        // Labels match regardless of case: "payment" finds "Payment".
        Assert.Equal(new[] { "How do I pay?" }, await Faqs(new FaqQueryModel { Labels = ["payment"] }));
        // The language code also matches regardless of case.
        Assert.Equal(new[] { "Invoices?" }, await Faqs(new FaqQueryModel { Type = "billing", LanguageCode = "EN" }));
        Assert.Equal(new[] { "How do I pay?" }, await Faqs(new FaqQueryModel { IsPublished = true }));
        // FAQs saved without IsPublished count as unpublished.
        Assert.Equal(new[] { "Tạo tài khoản?", "Invoices?" }, await Faqs(new FaqQueryModel { IsPublished = false }));
        Assert.Equal(new[] { "How do I pay?" }, await Faqs(new FaqQueryModel { RelatedObjId = [card] }));
        Assert.Equal(new[] { "Tạo tài khoản?" }, await Faqs(new FaqQueryModel { ListId = [account.Id] }));
        // The search looks at answers too: "đăng" is in "Đăng ký.", and "monthly" is in
        // "Monthly.".
        Assert.Equal(new[] { "Tạo tài khoản?", "Invoices?" }, await Faqs(new FaqQueryModel { ListTextSearch = ["đăng", "monthly"] }));
        // "transfer" exists only in the updated answer, so the search sees the update.
        Assert.Equal(new[] { "How do I pay?" }, await Faqs(new FaqQueryModel { FullTextSearch = "transfer" }));

        await Call((IFaQsRepository r) => r.DeleteAsync(Application, "general", account.Id));
        Assert.Null(await Call((IFaQsRepository r) => r.FindAsync(Application, "general", account.Id)));
        // After the soft delete, the row is left out of the default listing.
        Assert.Equal(new[] { "How do I pay?", "Invoices?" }, await Faqs(new FaqQueryModel()));
        // Deleting an unknown id is refused, not ignored.
        await AssertRefused("QuestionAnswerNotFound", () => Call((IFaQsRepository r) => r.DeleteAsync(Application, "general", Guid.NewGuid())));
    }

    [Fact]
    public async Task System_parameter_categories_are_paged_as_models_found_saved_under_unique_keys_and_deleted()
    {
        var mail = await Call((ISysParamCategoryRepository r) => r.SaveAsync(Application, new SysParamCategory { Key = "mail", Value = "Mail", IsActive = true, Order = 1 }, Actor));
        var sms = await Call((ISysParamCategoryRepository r) => r.SaveAsync(Application, new SysParamCategory { Key = "sms", Value = "SMS", Order = 2 }, Actor));
        // The returned category carries the application it was saved under.
        Assert.Equal(Application, (await Call((ISysParamCategoryRepository r) => r.SaveAsync(Application, new SysParamCategory { Id = mail.Id, Key = "mail", Value = "E-mail", IsActive = true, Order = 1 }, Actor))).ApplicationId);

        Assert.Equal("E-mail", (await Call((ISysParamCategoryRepository r) => r.FindAsync(Application, mail.Id))).Value);
        Assert.Null(await Call((ISysParamCategoryRepository r) => r.FindAsync(Guid.NewGuid(), mail.Id)));
        // A category can also be found by its key within the application.
        Assert.Equal(sms.Id, (await Call((ISysParamCategoryRepository r) => r.FindAsync(Application, "sms"))).Id);
        Assert.Equal(new[] { "mail", "sms" }, await Categories(new SysParamCategoryQueryModel()));
        // "e-mail" matches the updated Value, and the text search ignores case.
        Assert.Equal(new[] { "mail" }, await Categories(new SysParamCategoryQueryModel { IsActive = true, FullTextSearch = "e-mail" }));
        // Id and text filters apply together.
        Assert.Equal(new[] { "sms" }, await Categories(new SysParamCategoryQueryModel { ListId = [sms.Id], ListTextSearch = ["SMS"] }));
        await AssertRefused("KeyMissing", () => Call((ISysParamCategoryRepository r) => r.SaveAsync(Application, new SysParamCategory { Value = "No key" }, Actor)));
        await AssertRefused("ValueMissing", () => Call((ISysParamCategoryRepository r) => r.SaveAsync(Application, new SysParamCategory { Key = "push" }, Actor)));
        // A new category may not reuse an existing key.
        await AssertRefused("KeyExists", () => Call((ISysParamCategoryRepository r) => r.SaveAsync(Application, new SysParamCategory { Key = "sms", Value = "Again" }, Actor)));
        // Renaming an existing category to a key held by another is refused as well.
        await AssertRefused("KeyExists", () => Call((ISysParamCategoryRepository r) => r.SaveAsync(Application, new SysParamCategory { Id = mail.Id, Key = "sms", Value = "Mail" }, Actor)));

        await Call((ISysParamCategoryRepository r) => r.DeleteAsync(Application, sms.Id, Actor));
        // Deleted categories stay in the store and are listed when IsDeleted is true.
        Assert.Equal(new[] { "sms" }, await Categories(new SysParamCategoryQueryModel { IsDeleted = true }));
        await Call((ISysParamCategoryRepository r) => r.DeleteManyAsync(Application, [mail.Id], Actor));
        // The default listing leaves out deleted categories.
        Assert.Empty(await Categories(new SysParamCategoryQueryModel()));
        // Unknown ids are refused with "IdMissing", both in batches and singly.
        await AssertRefused("IdMissing", () => Call((ISysParamCategoryRepository r) => r.DeleteManyAsync(Application, [Guid.NewGuid()], Actor)));
        await AssertRefused("IdMissing", () => Call((ISysParamCategoryRepository r) => r.DeleteAsync(Application, Guid.NewGuid(), Actor)));
    }
}
