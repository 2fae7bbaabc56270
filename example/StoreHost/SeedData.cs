// The example host's data: two stores, English, a few products with pictures, countries and states.
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace StoreHost;

public static class SeedData
{
    private static async Task<T> InsertAsync<T>(IServiceProvider services, T entity) where T : BaseEntity
    {
        await services.GetRequiredService<IRepository<T>>().InsertAsync(entity);
        return entity;
    }

    public static async Task SeedAsync(IServiceProvider services, string storeUrl)
    {
        await InsertAsync(services, new Store { Name = "Main store", Url = storeUrl });
        await InsertAsync(services, new Store { Name = "Second store", Url = "http://127.0.0.1:5001/" });
        await InsertAsync(services, new Language { Name = "English", LanguageCulture = "en-US", Published = true });

        foreach (var name in new[] { "Blue shirt", "Leather belt", "Garden chair" })
        {
            var product = await InsertAsync(services, new Product { Name = name });
            var picture = await InsertAsync(services, new Picture());
            await InsertAsync(services, new ProductPicture { ProductId = product.Id, PictureId = picture.Id });
            await InsertAsync(services, new UrlRecord { EntityId = product.Id, EntityName = nameof(Product), Slug = name.ToLowerInvariant().Replace(' ', '-') });
        }

        var usa = await InsertAsync(services, new Country { Name = "United States" });
        var canada = await InsertAsync(services, new Country { Name = "Canada" });
        await InsertAsync(services, new StateProvince { CountryId = usa.Id, Name = "New York", Abbreviation = "NY" });
        await InsertAsync(services, new StateProvince { CountryId = usa.Id, Name = "California", Abbreviation = "CA" });
        await InsertAsync(services, new StateProvince { CountryId = canada.Id, Name = "Ontario", Abbreviation = "ON" });
    }
}
