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
    /// <summary>
    /// Inserts the entity and hands the same object back, so callers can read the Id the repository
    /// assigned.
    /// </summary>
    public static async Task<T> InsertAsync<T>(this IServiceProvider services, T entity) where T : BaseEntity
    {
        await services.GetRequiredService<IRepository<T>>().InsertAsync(entity);
        return entity;
    }

    /// <summary>
    /// Order matters here: each product is inserted before the picture link and slug that use its
    /// Id, and each country before the states that point at it.
    /// </summary>
    public static async Task SeedAsync(IServiceProvider services, string storeUrl)
    {
        // The main store uses the URL the host was given, or the default address when none is
        // configured.
        await services.InsertAsync(new Store { Name = "Main store", Url = storeUrl });
        // A second store gives the admin more than one store to choose as the scope.
        await services.InsertAsync(new Store { Name = "Second store", Url = "http://127.0.0.1:5001/" });
        await services.InsertAsync(new Language { Name = "English", LanguageCulture = "en-US", Published = true });

        // Each slug is the lowercased name with spaces turned into hyphens, so "Garden chair"
        // becomes "garden-chair", which the storefront's product route resolves.
        foreach (var name in new[] { "Blue shirt", "Leather belt", "Garden chair" })
        {
            var product = await services.InsertAsync(new Product { Name = name });
            var picture = await services.InsertAsync(new Picture());
            await services.InsertAsync(new ProductPicture { ProductId = product.Id, PictureId = picture.Id });
            await services.InsertAsync(new UrlRecord { EntityId = product.Id, EntityName = nameof(Product), Slug = name.ToLowerInvariant().Replace(' ', '-') });
        }

        var usa = await services.InsertAsync(new Country { Name = "United States" });
        var canada = await services.InsertAsync(new Country { Name = "Canada" });
        // States are linked to countries by the ids the countries got on insert.
        await services.InsertAsync(new StateProvince { CountryId = usa.Id, Name = "New York", Abbreviation = "NY" });
        await services.InsertAsync(new StateProvince { CountryId = usa.Id, Name = "California", Abbreviation = "CA" });
        await services.InsertAsync(new StateProvince { CountryId = canada.Id, Name = "Ontario", Abbreviation = "ON" });
    }
}
