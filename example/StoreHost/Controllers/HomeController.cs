// The example host's storefront: pages, the order form and the review form.
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Seo;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Events;

namespace StoreHost.Controllers;

/// <summary>
/// The class has no route prefix, so each action carries its own route.
/// </summary>
public class HomeController : Controller
{
    private readonly IServiceProvider _services;

    public HomeController(IServiceProvider services)
    {
        _services = services;
    }

    /// <summary>
    /// Resolves the repository of an entity type from the services this controller was given.
    /// </summary>
    private IRepository<T> Table<T>() where T : BaseEntity => _services.GetRequiredService<IRepository<T>>();

    [HttpGet("/")]
    public IActionResult Index() => View();

    /// <summary>
    /// A single path segment is read as a product slug, and the route is named Product so that
    /// links to it can be built by that name.
    /// </summary>
    [HttpGet("{SeName}", Name = "Product")]
    public IActionResult Product(string seName)
    {
        // Looks up the UrlRecord with this slug among the Product records. With none, productId is
        // null, no product matches a null Id, and the page is a 404. For example, /blue-shirt
        // gives the id of the seeded Blue shirt.
        var productId = Table<UrlRecord>().Table.FirstOrDefault(r => r.EntityName == nameof(Nop.Core.Domain.Catalog.Product) && r.Slug == seName)?.EntityId;
        var product = Table<Product>().Table.FirstOrDefault(p => p.Id == productId);
        return product == null ? NotFound() : View(product);
    }

    [HttpPost("/Order")]
    public async Task<IActionResult> Order(int[] productIds, string firstName, string lastName, string city, int countryId, int stateProvinceId)
    {
        // Each order gets a new Address and a new Customer. InsertAsync returns the entity with
        // its Id set, and the next inserts use that Id.
        var address = await _services.InsertAsync(new Address
        {
            FirstName = firstName, LastName = lastName, City = city, CountryId = countryId, StateProvinceId = stateProvinceId
        });
        var customer = await _services.InsertAsync(new Customer { BillingAddressId = address.Id });
        // The store is chosen from the current request, so the order is filed under whichever
        // store the store context picks for it.
        var store = await _services.GetRequiredService<IStoreContext>().GetCurrentStoreAsync();
        var order = await _services.InsertAsync(new Order
        {
            StoreId = store.Id,
            CustomerId = customer.Id,
            BillingAddressId = address.Id,
            CustomerIp = _services.GetRequiredService<IWebHelper>().GetCurrentIpAddress(),
            CreatedOnUtc = DateTime.UtcNow
        });
        // Each id in the array becomes its own OrderItem, so an id sent twice gives two items.
        foreach (var productId in productIds)
            await _services.InsertAsync(new OrderItem { OrderId = order.Id, ProductId = productId });

        // The event is published only after the items are inserted, so consumers can load them by
        // the order's Id.
        await _services.GetRequiredService<IEventPublisher>().PublishAsync(new OrderPlacedEvent(order));
        // TempData keeps the message across the redirect to the home page.
        TempData["message"] = $"Order {order.Id} is placed.";
        return Redirect("/");
    }

    [HttpPost("/Review")]
    public async Task<IActionResult> Review(int productId, string name, string text, int rating)
    {
        // Each review gets a new Customer with no address.
        var customer = await _services.InsertAsync(new Customer());
        // The name is split at the first space only. "Ann Lee Smith" gives "Ann" and "Lee Smith",
        // "Ann" alone gives an empty LastName, and a null name gives an empty FirstName.
        var names = (name ?? string.Empty).Split(' ', 2);
        var genericAttributeService = _services.GetRequiredService<IGenericAttributeService>();
        // The names are stored as generic attributes of the new customer, under its Id.
        await genericAttributeService.SaveAttributeAsync(customer, "FirstName", names[0]);
        await genericAttributeService.SaveAttributeAsync(customer, "LastName", names.ElementAtOrDefault(1) ?? string.Empty);
        var store = await _services.GetRequiredService<IStoreContext>().GetCurrentStoreAsync();
        // IsApproved is left false, so the review waits for the admin's Approve action.
        await _services.InsertAsync(new ProductReview
        {
            CustomerId = customer.Id, ProductId = productId, StoreId = store.Id, ReviewText = text, Rating = rating, CreatedOnUtc = DateTime.UtcNow
        });
        TempData["message"] = "Your review waits for approval.";
        return Redirect("/");
    }
}
