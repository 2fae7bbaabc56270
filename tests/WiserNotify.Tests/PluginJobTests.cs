using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Plugin.Galnovex.WiserNotify;
using Nop.Plugin.Galnovex.WiserNotify.Events;
using Nop.Plugin.Galnovex.WiserNotify.Services.Event;
using Nop.Plugin.Galnovex.WiserNotify.Services.WebRequests;
using Nop.Services.Events;
using Nop.Web.Framework.Menu;
using StoreHost;

namespace WiserNotify.Tests;

/// <summary>
/// Each job of the plugin from its start in the example host, against the stand-in service.
/// </summary>
public class PluginJobTests
{
    private const string Verified = "The API key is verified.";
    private const string Pixel = "<script id=\"wisernotify-pixel\" data-ti=\"";

    /// <summary>
    /// One row of the settings table, as in Row("wisernotifysettings.url", 0, url) giving
    /// "&lt;td&gt;wisernotifysettings.url&lt;/td&gt;&lt;td&gt;0&lt;/td&gt;&lt;td&gt;url&lt;/td&gt;";
    /// store id 0 is the value shared by all stores, and the closing tag means the cell must hold
    /// exactly that value.
    /// </summary>
    private static string Row(string name, int storeId, string value) => $"<td>{name}</td><td>{storeId}</td><td>{value}</td>";

    [Fact]
    public async Task Install_activates_the_widget_saves_the_url_and_imports_the_resources()
    {
        await using var store = await StoreSession.StartAsync();
        await store.PostAsync("/Admin/Plugin/Install");

        var admin = await store.Client.GetStringAsync("/Admin");
        Assert.Contains(Row("widgetsettings.activewidgetsystemnames", 0, "Plugin.Galnovex.WiserNotify"), admin);
        Assert.Contains(Row("wisernotifysettings.url", 0, "https://is.wisernotify.com/api/nopcommerce/"), admin);
        // The translated label shows that the locale resources were imported.
        Assert.Contains("<label for=\"APIKey\">API key</label>", await store.Client.GetStringAsync("/Admin/WiserNotify/Configure"));
    }

    [Fact]
    public async Task Uninstall_deletes_the_settings_and_resources_and_a_reinstall_adds_the_widget_once()
    {
        await using var store = await StoreSession.StartAsync();
        await store.InstallAsync();
        await store.PostAsync("/Admin/Plugin/Uninstall");

        // No setting of the plugin is left in the table for any store.
        Assert.DoesNotContain("wisernotifysettings.", await store.Client.GetStringAsync("/Admin"));
        // The page now shows the raw resource key where the label text stood, which means the
        // resources were deleted.
        Assert.Contains("Nop.Plugin.Galnovex.WiserNotify.Configure.Admin.Filed.APIKey",
            await store.Client.GetStringAsync("/Admin/WiserNotify/Configure"));

        await store.PostAsync("/Admin/Plugin/Install");
        // The cell must hold the system name alone, so a second copy of it in the list would fail
        // this row match.
        Assert.Contains(Row("widgetsettings.activewidgetsystemnames", 0, "Plugin.Galnovex.WiserNotify"), await store.Client.GetStringAsync("/Admin"));
    }

    [Fact]
    public async Task Admin_menu_links_the_configure_page_and_joins_a_root_of_the_same_title()
    {
        await using var store = await StoreSession.StartAsync();
        await store.InstallAsync();
        // The WiserNotify root must be followed by a nested list whose first item links the
        // configure page under the title Configuration.
        Assert.Matches("WiserNotify\\s*<ul>\\s*<li><a href=\"/Admin/WiserNotify/Configure\">Configuration</a>",
            await store.Client.GetStringAsync("/Admin"));

        using var scope = store.Services.CreateScope();
        // The plugin is built from the scope's services so that ManageSiteMapAsync can be called
        // on a tree made by hand.
        var plugin = ActivatorUtilities.CreateInstance<WiserNotifyPlugin>(scope.ServiceProvider);
        var existingRoot = new SiteMapNode { Title = "WiserNotify" };
        var rootNode = new SiteMapNode { ChildNodes = { existingRoot } };
        await plugin.ManageSiteMapAsync(rootNode);
        // The plugin reuses the existing root of the same title instead of adding a second one,
        // and it puts its configure node under that root.
        Assert.Same(existingRoot, Assert.Single(rootNode.ChildNodes));
        Assert.Equal("Configure", Assert.Single(existingRoot.ChildNodes).ActionName);
    }

    [Fact]
    public async Task Without_ManagePlugins_the_configure_page_is_denied_and_the_menu_node_hidden()
    {
        // The session gets only the admin panel permission, so the admin pages load but the
        // plugin's page must refuse.
        await using var store = await StoreSession.StartAsync(permissions: "AccessAdminPanel");
        await store.InstallAsync();

        Assert.DoesNotContain("/Admin/WiserNotify/Configure", await store.Client.GetStringAsync("/Admin"));
        Assert.Equal("Access denied", await store.Client.GetStringAsync("/Admin/WiserNotify/Configure"));
    }

    [Fact]
    public async Task A_store_scope_saves_an_override_for_the_store_and_removes_it_when_unticked()
    {
        await using var store = await StoreSession.StartAsync();
        await store.InstallAsync();
        // At the all-stores scope the form offers no override checkboxes.
        Assert.DoesNotContain("APIKey_OverrideForStore", await store.ConfigureAsync(StoreSession.Key, true));

        await store.Client.GetStringAsync("/Admin/StoreScope/2");
        // Only the APIKey override is ticked, so only the key should gain a row for store 2.
        Assert.Contains("name=\"APIKey_OverrideForStore\"", await store.ConfigureAsync(StoreSession.Key, true, ("APIKey_OverrideForStore", "true")));
        var admin = await store.Client.GetStringAsync("/Admin");
        Assert.Contains(Row("wisernotifysettings.apikey", 2, StoreSession.Key), admin);
        Assert.DoesNotContain("<td>wisernotifysettings.enable</td><td>2</td>", admin);

        // Saving again with the box unticked must delete store 2's key row rather than leave it in
        // place.
        await store.ConfigureAsync(StoreSession.Key, true);
        Assert.DoesNotContain("<td>wisernotifysettings.apikey</td><td>2</td>", await store.Client.GetStringAsync("/Admin"));
    }

    [Fact]
    public async Task Saving_a_known_key_verifies_it_once_and_syncs_the_latest_orders_and_reviews()
    {
        await using var store = await StoreSession.StartAsync();
        await store.InstallAsync();
        // An order and a review exist before any key is saved, so any record received later was
        // synced when the key was saved.
        await store.PlaceOrderAsync(1);
        await store.PostAsync("/Review", ("productId", "2"), ("name", "Bob Stone"), ("text", "Great belt"), ("rating", "4"));

        var page = await store.ConfigureAsync(StoreSession.Key, true);
        Assert.Contains("The settings have been saved.", page);
        Assert.Contains(Verified, page);
        // The verified message appears only on the page returned by the save and not on a later
        // load.
        Assert.DoesNotContain(Verified, await store.Client.GetStringAsync("/Admin/WiserNotify/Configure"));

        var received = await store.ReceivedAsync();
        // The order's item comes first, then the reviewed product, so the sync sends orders before
        // reviews.
        Assert.Equal(["Blue shirt", "Leather belt"], received.Select(r => (string)r!["pn"]!));
        Assert.Equal("Great belt", (string)received[1]!["rtxt"]!);
    }

    [Fact]
    public async Task An_unknown_key_shows_the_failed_text_and_stores_no_pixel()
    {
        await using var store = await StoreSession.StartAsync();
        await store.InstallAsync();

        Assert.Contains("The API key could not be verified.", await store.ConfigureAsync("unknown", true));
        Assert.DoesNotContain(Pixel, await store.Client.GetStringAsync("/"));
    }

    [Fact]
    public async Task The_head_carries_the_pixel_only_while_enabled_and_nothing_is_sent_when_disabled()
    {
        await using var store = await StoreSession.StartAsync();
        await store.InstallAsync();
        await store.ConfigureAsync(StoreSession.Key, true);
        // The pixel must sit directly after the title inside the page head.
        Assert.Matches("</title>\\s*" + Pixel, await store.Client.GetStringAsync("/blue-shirt"));

        // The second store turns it off for its own visitors only.
        await store.Client.GetStringAsync("/Admin/StoreScope/2");
        // Store 2 overrides Enable to false while the shared value stays on.
        await store.ConfigureAsync(StoreSession.Key, false, ("Enable_OverrideForStore", "true"));
        // Back at the all-stores scope, so the next save changes the shared values.
        await store.Client.GetStringAsync("/Admin/StoreScope/0");
        Assert.Contains(Pixel, await store.Client.GetStringAsync("/"));
        // The second store's address gets no pixel, while the first store keeps it.
        Assert.DoesNotContain(Pixel, await store.Client.GetStringAsync("http://127.0.0.1:5001/"));

        await store.ConfigureAsync(StoreSession.Key, false);
        Assert.DoesNotContain(Pixel, await store.Client.GetStringAsync("/"));
        await store.PlaceOrderAsync(1);
        // Nothing arrives: the order placed while disabled is not sent, and the earlier save had
        // no orders or reviews to sync.
        Assert.Empty(await store.ReceivedAsync());
    }

    [Fact]
    public async Task A_placed_order_sends_one_record_per_item()
    {
        await using var store = await StoreSession.StartAsync();
        await store.InstallAsync();
        await store.ConfigureAsync(StoreSession.Key, true);
        // The admin's store scope on another store, with its own key, leaves this store's orders alone.
        await store.Client.GetStringAsync("/Admin/StoreScope/2");
        // Store 2 gets a key the service rejects; the order below must still go out with the
        // shared key.
        await store.ConfigureAsync("unknown", true, ("APIKey_OverrideForStore", "true"));
        await store.PlaceOrderAsync(1, 3);

        var received = await store.ReceivedAsync();
        // The order has two items and yields two records, one per item, in the order the items
        // were given.
        Assert.Equal(["Blue shirt", "Garden chair"], received.Select(r => (string)r!["pn"]!));
        Assert.All(received, record =>
        {
            Assert.Equal("Ann Lee, Albany, NY, United States", $"{record!["un"]}, {record["ct"]}, {record["st"]}, {record["cn"]}");
            // Every record carries the same order id.
            Assert.Equal("1", (string)record["orderId"]!);
        });
        Assert.EndsWith("/garden-chair", (string)received[1]!["pu"]!);
    }

    [Fact]
    public async Task An_approved_review_is_sent_with_the_name_from_billing_then_shipping_address_then_name_attributes()
    {
        await using var store = await StoreSession.StartAsync();
        await store.InstallAsync();
        await store.ConfigureAsync(StoreSession.Key, true);
        await store.PostAsync("/Review", ("productId", "2"), ("name", "Bob Stone"), ("text", "Great belt"), ("rating", "4"));
        var billing = await store.Services.InsertAsync(new Address { FirstName = "Bill", LastName = "Ing" });
        var shipping = await store.Services.InsertAsync(new Address { FirstName = "Ship", LastName = "Ping" });
        // The first customer has both a billing and a shipping address, and the second has only a
        // shipping address.
        foreach (var customer in new[] { new Customer { BillingAddressId = billing.Id, ShippingAddressId = shipping.Id }, new Customer { ShippingAddressId = shipping.Id } })
            await store.Services.InsertAsync(new ProductReview
            {
                CustomerId = (await store.Services.InsertAsync(customer)).Id, ProductId = 1, StoreId = 1, ReviewText = "Fine", Rating = 5
            });

        // Review 1 is the storefront review; reviews 2 and 3 belong to the customers inserted
        // above.
        foreach (var reviewId in new[] { 1, 2, 3 })
            await store.PostAsync($"/Admin/Review/Approve/{reviewId}");

        var received = await store.ReceivedAsync();
        // Review 2 takes the billing name over the shipping name, review 3 falls back to its
        // shipping name, and review 1, whose customer has neither address, takes the name from the
        // storefront post.
        Assert.Equal(["Bob Stone", "Bill Ing", "Ship Ping"], received.Select(r => (string)r!["un"]!));
        Assert.Equal("Great belt 4", $"{received[0]!["rtxt"]} {received[0]!["rtng"]}");
    }

    [Fact]
    public async Task Startup_and_registrar_register_the_services_the_controller_and_consumers_use()
    {
        await using var store = await StoreSession.StartAsync();
        using var scope = store.Services.CreateScope();

        Assert.IsType<EventService>(scope.ServiceProvider.GetRequiredService<IEventService>());
        Assert.IsType<WebRequestService>(scope.ServiceProvider.GetRequiredService<IWebRequestService>());
        // Single fails if a consumer is registered twice, for example once by the platform's scan
        // of IConsumer implementations and again by the plugin's own startup or registrar.
        Assert.IsType<OrderPlacedEventConsumer>(Assert.Single(scope.ServiceProvider.GetServices<IConsumer<OrderPlacedEvent>>()));
        Assert.IsType<ProductReviewApprovedEventConsumer>(Assert.Single(scope.ServiceProvider.GetServices<IConsumer<ProductReviewApprovedEvent>>()));
    }

    [Fact]
    public async Task Web_requests_return_the_body_or_the_error_and_log_the_error_body_and_each_call()
    {
        await using var store = await StoreSession.StartAsync();
        await store.InstallAsync();
        await store.ConfigureAsync(StoreSession.Key, true, ("EnableLogs", "true"));
        // With a wrong stored account id, the service rejects each log call with 401, which gives
        // the error path below.
        await store.PostAsync("/Admin/Setting", ("name", "wisernotifysettings.tid"), ("value", "wrong"));
        await store.PlaceOrderAsync(1);
        // The logged error joins the exception message and the response body that the service
        // sent.
        Assert.Contains(store.Log, l => l.StartsWith("Error: The remote server returned an error: (401) Unauthorized., - {\"msg\":\"Invalid ak or ti header\"}"));
        // Each call is also logged at the information level with its method.
        Assert.Contains(store.Log, l => l.StartsWith("Information: WiserNotify API \n Method Type: POST"));

        using var scope = store.Services.CreateScope();
        var webRequestService = scope.ServiceProvider.GetRequiredService<IWebRequestService>();
        // With the key header, the read returns an empty array because the only post was rejected,
        // and the error is an empty string.
        Assert.Equal(("[]", ""), await webRequestService.GetRequest(store.ApiUrl + "log", headers: new() { { "ak", StoreSession.Key } }));
        var (response, error) = await webRequestService.GetRequest(store.ApiUrl + "log");
        // Without the header the call fails, giving an empty response and only the status message.
        Assert.Equal(("", "The remote server returned an error: (401) Unauthorized."), (response, error));
    }

    [Fact]
    public async Task With_the_service_down_the_order_is_still_placed_and_the_failure_logged()
    {
        await using var store = await StoreSession.StartAsync();
        await store.InstallAsync();
        await store.ConfigureAsync(StoreSession.Key, true);
        // Points the plugin at a loopback port where the test expects no service to answer.
        await store.PostAsync("/Admin/Setting", ("name", "wisernotifysettings.url"), ("value", "http://127.0.0.1:9/api/nopcommerce/"));

        // The failed send must not stop the order from being placed.
        Assert.Contains("Order 1 is placed.", await store.PlaceOrderAsync(1));
        Assert.Contains(store.Log, l => l.StartsWith("Error: WiserNotify OrderPlaceEvent Response Error Message"));
    }
}
