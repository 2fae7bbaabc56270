/*
 * Sends order and product-review activity from the store to a remote notification service as JSON
 * POST requests. Each payload is built from the order or review, the customer's name and billing
 * location, the product's name, picture and public URL, and the store host. OrderPlaceEvent and
 * ProductReviewEvent send one request per order item or per review. ReviewOrderSync sends recent
 * orders and reviews together in a single batch. VerifyAPI checks the configured API key, stores
 * the pixel code and TId that come back, and then runs ReviewOrderSync. Every request goes through
 * IWebRequestService and uses endpoint, key and TId values loaded from WiserNotifySettings.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Seo;
using Nop.Services.Stores;
using System.Collections.Generic;
using System.Net;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Nop.Plugin.Galnovex.WiserNotify.Services.WebRequests;
using Nop.Plugin.Galnovex.WiserNotify.Models;
using Nop.Services.Configuration;
using System.Linq;
using Nop.Services.Directory;
using Nop.Core.Domain.Directory;
using System.Collections;
using Nop.Core.Domain.Catalog;

namespace Nop.Plugin.Galnovex.WiserNotify.Services.Event

{
    /// <summary>
    /// Implements IEventService. No fields change after construction, so the only state shared
    /// between calls is in settings, the database and the current HTTP context. Failures are
    /// written to the log and are not rethrown to callers, except an exception thrown while
    /// ReviewOrderSync or VerifyAPI loads settings before their try blocks.
    /// </summary>
    public class EventService : IEventService
    {
        #region Fields

        private readonly IProductService _productService;
        private readonly IWorkContext _workContext;
        private readonly ICustomerService _customerService;
        private readonly IOrderService _orderService;
        private readonly IStoreContext _storeContext;
        private readonly IStoreService _storeService;
        /// <summary>
        /// Used together with _actionContextAccessor in RouteUrlAsync to build product routes from
        /// the current request's action context.
        /// </summary>
        private readonly IUrlHelperFactory _urlHelperFactory;
        private readonly IActionContextAccessor _actionContextAccessor;
        private readonly IUrlRecordService _urlRecordService;
        private readonly ISettingService _settingService;
        /// <summary>
        /// Carries every outgoing POST. It returns a response body and an error message instead of
        /// throwing on a failed call.
        /// </summary>
        private readonly IWebRequestService _webRequestService;
        private readonly ILogger _logger;
        private readonly IPictureService _pictureService;
        private readonly IAddressService _addressService;
        private readonly ICountryService _countryService;
        private readonly IStateProvinceService _stateProvinceService;
        private readonly IGenericAttributeService _genericAttributeService;
        /// <summary>
        /// Provides the store location, which becomes the bare host value "ht", and the current
        /// request IP used for reviews.
        /// </summary>
        private readonly IWebHelper _webHelper;
        #endregion

        #region Ctor
        /// <summary>
        /// Only stores the injected services. No work is done here, so the object can be created
        /// outside a request; the methods that build URLs still need an action context.
        /// </summary>
        public EventService(IProductService productService,
            IWorkContext workContext,
            ICustomerService customerService,
            IOrderService orderService,
            IStoreContext storeContext,
            IStoreService storeService,
            IUrlHelperFactory urlHelperFactory,
            IActionContextAccessor actionContextAccessor,
            IUrlRecordService urlRecordService,
            ISettingService settingService,
            IWebRequestService webRequestService,
            ILogger logger,
            IPictureService pictureService,
            IAddressService addressService,
            ICountryService countryService,
            IStateProvinceService stateProvinceService,
            IGenericAttributeService genericAttributeService,
            IWebHelper webHelper)
        {
            _productService = productService;
            _workContext = workContext;
            _customerService = customerService;
            _orderService = orderService;
            _storeContext = storeContext;
            _storeService = storeService;
            _urlHelperFactory = urlHelperFactory;
            _actionContextAccessor = actionContextAccessor;
            _urlRecordService = urlRecordService;
            _settingService = settingService;
            _webRequestService = webRequestService;
            _pictureService = pictureService;
            _logger = logger;
            _addressService = addressService;
            _countryService = countryService;
            _stateProvinceService = stateProvinceService;
            _genericAttributeService = genericAttributeService;
            _webHelper = webHelper;
        }

        #endregion

        #region protected

        /// <summary>
        /// Builds an absolute product URL. If no store exists for storeId, the current store is
        /// used, and an exception is thrown if neither can be loaded. A relative route URL is
        /// generated, the application base path is stripped from it, and the result is joined to
        /// the store URL without its trailing slash. Example: with a base path of /app and a
        /// generated path of /app/p/item, the path /p/item is appended to the store URL.
        /// </summary>
        protected virtual async Task<string> RouteUrlAsync(int storeId = 0, string routeName = null, object routeValues = null)
        {
            //try to get a store by the passed identifier
            var store = await _storeService.GetStoreByIdAsync(storeId) ?? await _storeContext.GetCurrentStoreAsync() ??
                        //not found? fall back to the current store, otherwise throw
                        throw new Exception("No store could be loaded");

            //ensure that URL is specified
            if (string.IsNullOrEmpty(store.Url))
                throw new Exception("URL cannot be null");

            //generate a URL with relative path
            var urlHelper = _urlHelperFactory.GetUrlHelper(_actionContextAccessor.ActionContext);
            // Wrapping the route in PathString allows StartsWithSegments below to compare it
            // segment by segment against the request's base path.
            var url = new PathString(urlHelper.RouteUrl(routeName, routeValues));

            //remove the application path from the generated URL if exists
            var pathBase = _actionContextAccessor.ActionContext?.HttpContext?.Request?.PathBase ?? PathString.Empty;
            // The return value is ignored. The out parameter overwrites url with whatever follows
            // the base path, and an empty base path keeps the whole path. This avoids doubling the
            // base path, because the store URL may already include it.
            url.StartsWithSegments(pathBase, out url);

            //compose the result
            return new Uri(WebUtility.UrlDecode($"{store.Url.TrimEnd('/')}{url}"), UriKind.Absolute).AbsoluteUri;
        }
        

        /// <summary>
        /// Prepare the review order request item models
        /// </summary>
        /// <param name="orders">Orders</param>
        /// <returns>Request item models</returns>
        protected virtual async Task<List<ReviewOrderRequestModel>> PrepareOrderRequestItems(IList<Order> orders)
        {
            // Order items from every order are collected into one flat list. This list becomes
            // part of the batch body built in ReviewOrderSync.
            var orderRequestModel = new List<ReviewOrderRequestModel>();
            // The counter is shared by the outer and inner loops, so it limits the total number of
            // order items and not the number of orders. The inner check stops partway through an
            // order once the limit is reached, and the outer check then skips the remaining
            // orders.
            int count = 0;
            foreach (var order in orders)
            {
                // The check comes before any lookups, so no database calls are made for orders
                // after the cap. Because count runs from 0, at most 31 items are added.
                if (count >= 31)
                    break;
                   
                // The customer is looked up only to find a shipping address and the stored name
                // attributes used in the name fallback.
                var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
                var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
                var billingAddress = await _addressService.GetAddressByIdAsync(order.BillingAddressId);
                var shippingAddress = await _customerService.GetCustomerShippingAddressAsync(customer);
                // A missing country or state id becomes 0, and the null-conditional access leaves
                // the name or abbreviation null when no record is found.
                var country = (await _countryService.GetCountryByIdAsync(billingAddress.CountryId ?? 0))?.Name;
                var stateName = (await _stateProvinceService.GetStateProvinceByIdAsync(billingAddress.StateProvinceId ?? 0))?.Abbreviation;
                // The name comes from the first available source, in this order: billing address,
                // then customer shipping address, then the customer's stored first and last name
                // attributes. If the billing address has names, the other sources are never read.
                var firstName = "";
                var lastName = "";
                if (billingAddress != null)
                {
                    firstName = billingAddress.FirstName;
                    lastName = billingAddress.LastName;
                }
                else if (billingAddress == null && shippingAddress != null)
                {
                    firstName = shippingAddress.FirstName;
                    lastName = shippingAddress.LastName;
                }
                else if (billingAddress == null && shippingAddress == null)
                {
                    firstName = await _genericAttributeService.GetAttributeAsync<string>(customer, WiserNotifyDefaults.FirstNameAttribute);
                    lastName = await _genericAttributeService.GetAttributeAsync<string>(customer, WiserNotifyDefaults.LastNameAttribute);
                }
                // Each order item becomes a separate entry, and all entries share the order's
                // customer name, location, IP and creation time.
                foreach (var orderItem in orderItems)
                {
                    if (count >= 31)
                        break;
                    var product = await _productService.GetProductByIdAsync(orderItem.ProductId);
                    // The picture is chosen using the item's attribute XML, so a product variant
                    // can supply its own image. If no picture is found, id 0 is passed and the
                    // default picture URL is requested.
                    var picture = await _pictureService.GetProductPictureAsync(product, orderItem.AttributesXml);
                    var orderLogRequestJson = new ReviewOrderRequestModel
                    {
                        orderId = orderItem.OrderId.ToString(), //order id should be same for all order items
                        un = firstName + " " + lastName,
                        fn = firstName,
                        ln = lastName,
                        e = "", //email is not sent for security reasons
                        ct = billingAddress.City,
                        st = stateName,
                        cn = country,
                        i = order.CustomerIp,
                        pn = product.Name,
                        piu = await _pictureService.GetPictureUrlAsync(picture?.Id ?? 0, showDefaultPicture: true),
                        insdt = order.CreatedOnUtc.ToString(),
                        ht = _webHelper.GetStoreLocation().Replace("https://", "").Replace("http://", "").Replace("www.", ""),
                        pu = await RouteUrlAsync(order.StoreId, "Product", new { SeName = await _urlRecordService.GetSeNameAsync(product, null, true, true) })
                    };
                    // The counter is increased only after an item is added. An order with 5 items
                    // placed when count is 28 adds 3 items and stops at 31.
                    orderRequestModel.Add(orderLogRequestJson);
                    count++;
                }               
            }
            // If orders is empty, an empty list is returned.
            return orderRequestModel;

        }

        /// <summary>
        /// Prepare the product review order request item models
        /// </summary>
        /// <param name="productReviews">Product reviews</param>
        /// <returns>Request item models</returns>
        protected virtual async Task<List<ReviewOrderRequestModel>> PrepareReviewRequestItems(IList<ProductReview> productReviews)
        {
            // There is no item cap here. The number of entries depends only on how many reviews
            // the caller passes, which is 30 at most from ReviewOrderSync.
            var reviewRequestModel = new List<ReviewOrderRequestModel>();
            foreach (var productReview in productReviews)
            {
                var customer = await _customerService.GetCustomerByIdAsync(productReview.CustomerId);
                var product = await _productService.GetProductByIdAsync(productReview.ProductId);
                // The review is reloaded by id, and its fields fill the payload. The passed object
                // is used only for its customer, product and id.
                var productReviewData = await _productService.GetProductReviewByIdAsync(productReview.Id);
                // Every picture of the product is loaded, but only the first one is used for the
                // image URL.
                var productPicture = await _productService.GetProductPicturesByProductIdAsync(product.Id);
                // The billing address comes from the customer record instead of an order. A
                // customer with no billing address id looks up 0, and the name then falls back to
                // the shipping address or to stored attributes.
                var billingAddress = await _addressService.GetAddressByIdAsync(customer.BillingAddressId ?? 0);
                var shippingAddress = await _customerService.GetCustomerShippingAddressAsync(customer);
                var country = (await _countryService.GetCountryByIdAsync(billingAddress?.CountryId ?? 0))?.Name;
                var stateName = (await _stateProvinceService.GetStateProvinceByIdAsync(billingAddress?.StateProvinceId ?? 0))?.Abbreviation;
                // The same three-step name fallback as for orders is used: billing address,
                // shipping address, then generic attributes.
                var firstName = "";
                var lastName = "";
                if (billingAddress != null)
                {
                    firstName = billingAddress.FirstName;
                    lastName = billingAddress.LastName;
                }
                else if (billingAddress == null && shippingAddress != null)
                {
                    firstName = shippingAddress.FirstName;
                    lastName = shippingAddress.LastName;
                }
                else if (billingAddress == null && shippingAddress == null)
                {
                    firstName = await _genericAttributeService.GetAttributeAsync<string>(customer, WiserNotifyDefaults.FirstNameAttribute);
                    lastName = await _genericAttributeService.GetAttributeAsync<string>(customer, WiserNotifyDefaults.LastNameAttribute);
                }
                // Review entries reuse ReviewOrderRequestModel. The review id goes into orderId
                // and the review text and rating are added. City, state and country may be null
                // because the billing address is read with null-conditional access.
                var productReviewLogRequestJson = new ReviewOrderRequestModel
                {
                    orderId = productReviewData.Id.ToString(),
                    un = firstName + " " + lastName,
                    fn = firstName,
                    ln = lastName,
                    rtxt = productReviewData.ReviewText,
                    rtng = productReviewData.Rating.ToString(),
                    pn = product.Name,
                    ht = _webHelper.GetStoreLocation().Replace("https://", "").Replace("http://", "").Replace("www.", ""),
                    pu = await RouteUrlAsync(productReviewData.StoreId, "Product", new { SeName = await _urlRecordService.GetSeNameAsync(product, null, true) }),
                    e = "", //email is not sent for security reasons
                    insdt = productReviewData.CreatedOnUtc.ToString(),
                    piu = await _pictureService.GetPictureUrlAsync(productPicture.FirstOrDefault()?.PictureId ?? 0, showDefaultPicture: true),
                    cn = country,
                    st = stateName,
                    ct = billingAddress?.City,
                    i = _webHelper.GetCurrentIpAddress(),
                };
                // Each review produces exactly one entry, so the output list has the same length
                // as the input.
                reviewRequestModel.Add(productReviewLogRequestJson);
            }
            // If productReviews is empty, an empty list is returned.
            return reviewRequestModel;
        }
        #endregion

        /// <summary>
        /// Sends one POST to the "log" endpoint for each item of each order, as soon as the order
        /// is placed. The outer catch logs any failure during lookups or payload building and stops
        /// processing the remaining orders. The inner catch handles the request only, so a failed
        /// send does not stop the next item.
        /// </summary>
        public async Task OrderPlaceEvent(IList<Order> orders)
        {
            try
            {
                foreach (var order in orders)
                {
                    // The lookups below repeat those in PrepareOrderRequestItems, but the result
                    // is sent right away item by item instead of being collected.
                    var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
                    // Loading settings by the order's StoreId, rather than the admin store scope,
                    // gives each store its own endpoint, key and TId.
                    var wiserNotifySettings = await _settingService.LoadSettingAsync<WiserNotifySettings>(order.StoreId);
                    var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
                    var billingAddress = await _addressService.GetAddressByIdAsync(order.BillingAddressId);
                    var shippingAddress = await _customerService.GetCustomerShippingAddressAsync(customer);
                    var country = (await _countryService.GetCountryByIdAsync(billingAddress.CountryId ?? 0))?.Name;
                    var stateName = (await _stateProvinceService.GetStateProvinceByIdAsync(billingAddress.StateProvinceId ?? 0))?.Abbreviation;
                    // Both names start as empty strings, so if every source is missing, un becomes
                    // a single space: "" + " " + "" = " ".
                    var firstName = "";
                    var lastName = "";
                    if (billingAddress != null)
                    {
                        firstName = billingAddress.FirstName;
                        lastName = billingAddress.LastName;
                    }
                    else if (billingAddress == null && shippingAddress != null)
                    {
                        firstName = shippingAddress.FirstName;
                        lastName = shippingAddress.LastName;
                    }
                    else if (billingAddress == null && shippingAddress == null)
                    {
                        firstName = await _genericAttributeService.GetAttributeAsync<string>(customer, WiserNotifyDefaults.FirstNameAttribute);
                        lastName = await _genericAttributeService.GetAttributeAsync<string>(customer, WiserNotifyDefaults.LastNameAttribute);
                    }
                    // Settings are loaded inside the loop, so each order uses the settings of the
                    // store it was placed in.
                    var baseUrl = wiserNotifySettings.Url + "log";
                    // An order with three items produces three requests that all share the same
                    // orderId, customer fields and creation time.
                    foreach (var orderItem in orderItems)
                    {
                        var product = await _productService.GetProductByIdAsync(orderItem.ProductId);
                        var picture = await _pictureService.GetProductPictureAsync(product, orderItem.AttributesXml);
                        // Only the model type differs from PrepareOrderRequestItems. That method
                        // also passes an extra argument to GetSeNameAsync when it builds the
                        // product URL.
                        var orderLogRequestJson = new OrderPlaceEventConsumerRequestModel
                        {
                            orderId = orderItem.OrderId.ToString(), //order id should be same for all order items
                            un = firstName + " " + lastName,
                            fn = firstName,
                            ln = lastName,
                            e = "", //email is not sent for security reasons
                            ct = billingAddress.City,
                            st = stateName,
                            cn = country,
                            i = order.CustomerIp,
                            pn = product.Name,
                            piu = await _pictureService.GetPictureUrlAsync(picture?.Id ?? 0, showDefaultPicture: true),
                            insdt = order.CreatedOnUtc.ToString(),
                            ht = _webHelper.GetStoreLocation().Replace("https://", "").Replace("http://", "").Replace("www.", ""),
                            pu = await RouteUrlAsync(order.StoreId, "Product", new { SeName = await _urlRecordService.GetSeNameAsync(product, null, true) })
                        };
                        // The model is serialized here, and then serialized again when it is
                        // logged on failure, so the logged body is a JSON-escaped string.
                        var body = JsonConvert.SerializeObject(orderLogRequestJson);
                        // The API key and TId are sent as headers "ak" and "ti". The TId is the
                        // value saved by VerifyAPI, so sends made before a successful verification
                        // carry whatever TId is stored.
                        var headerParams = new Dictionary<string, string>
                            {
                                {"ak", wiserNotifySettings.APIKey },
                                {"ti", wiserNotifySettings.TId}
                            };
                        try
                        {
                            // The null argument leaves the fourth PostRequest parameter empty, and
                            // the headers carry the credentials. A failed transport is reported
                            // through errorMessage, not an exception.
                            var (result, errorMessage) = await _webRequestService.PostRequest(baseUrl, body, "application/json", null, headerParams);
                            // A non-empty body is treated as JSON with a msg field. Anything other
                            // than "success" is logged together with the sent body and the raw
                            // response.
                            if (!string.IsNullOrWhiteSpace(result))
                            {
                                // A body that is not valid JSON throws here and is caught by the
                                // inner catch below.
                                var deserialisedResult = JsonConvert.DeserializeObject<WiserNotifyBaseResponseModel>(result);
                                if (deserialisedResult.msg != "success")
                                {
                                    //logs with error type
                                    await _logger.ErrorAsync("WiserNotify OrderPlaceEvent is Failed. " +
                                        $"{JsonConvert.SerializeObject(body)} \n " +
                                        $"{JsonConvert.SerializeObject(result)}");
                                }
                            }
                            // This is checked separately from the result, so both a failed msg and
                            // a transport error message can be logged for one request.
                            if (!string.IsNullOrWhiteSpace(errorMessage))
                            {
                                //logs with error type
                                await _logger.ErrorAsync($"WiserNotify OrderPlaceEvent Response Error Message - {JsonConvert.SerializeObject(errorMessage)} ");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Catching here keeps one item's request failure from stopping the
                            // items and orders after it.
                            await _logger.ErrorAsync("WiserNotify OrderPlaceEvent error -" + ex.Message, ex);
                        }
                    }
                }               
                // When every order is processed, the method returns. Only an exception outside the
                // per-item try reaches the catch below.
                return;
            }
            catch(Exception ex)
            {
                // Catches failures in lookups, settings loading, URL building or payload creation.
                // The exception is logged, and any orders not yet reached are not sent.
                await _logger.ErrorAsync("WiserNotify OrderPlaceEvent error -" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Sends one POST for each review as it comes in. The catch blocks are arranged the same
        /// way as in OrderPlaceEvent.
        /// </summary>
        public async Task ProductReviewEvent(IList<ProductReview> productReviews)
        {
            try
            {
                foreach (var productReview in productReviews)
                {
                    var customer = await _customerService.GetCustomerByIdAsync(productReview.CustomerId);
                    // Unlike orders, settings come from the active store scope configuration, not
                    // from the review's StoreId. The review's StoreId is used only to build the
                    // product URL.
                    var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
                    var wiserNotifySettings = await _settingService.LoadSettingAsync<WiserNotifySettings>(storeScope);
                    var product = await _productService.GetProductByIdAsync(productReview.ProductId);
                    // The review is reloaded only for its creation date. Text, rating and id come
                    // from the passed object.
                    var productReviewData = await _productService.GetProductReviewByIdAsync(productReview.Id);
                    // Only the first product picture is used, and a product with no pictures
                    // requests the default picture for id 0.
                    var productPicture = await _productService.GetProductPicturesByProductIdAsync(product.Id);
                    var billingAddress = await _addressService.GetAddressByIdAsync(customer.BillingAddressId ?? 0);
                    var shippingAddress = await _customerService.GetCustomerShippingAddressAsync(customer);
                    var country = (await _countryService.GetCountryByIdAsync(billingAddress?.CountryId ?? 0))?.Name;
                    var stateName = (await _stateProvinceService.GetStateProvinceByIdAsync(billingAddress?.StateProvinceId ?? 0))?.Abbreviation;
                    var firstName = "";
                    var lastName = "";
                    if (billingAddress != null)
                    {
                        firstName = billingAddress.FirstName;
                        lastName = billingAddress.LastName;
                    }
                    else if (billingAddress == null && shippingAddress != null)
                    {
                        firstName = shippingAddress.FirstName;
                        lastName = shippingAddress.LastName;
                    }
                    else if (billingAddress == null && shippingAddress == null)
                    {
                        firstName = await _genericAttributeService.GetAttributeAsync<string>(customer, WiserNotifyDefaults.FirstNameAttribute);
                        lastName = await _genericAttributeService.GetAttributeAsync<string>(customer, WiserNotifyDefaults.LastNameAttribute);
                    }
                    var baseUrl = wiserNotifySettings.Url + "log";
                    // The IP comes from the current HTTP request, not from the review, so it
                    // reflects whoever triggers this call.
                    var productReviewLogRequestJson = new ProductReviewEventConsumerRequestModel
                    {
                        orderId = productReview.Id.ToString(),
                        un = firstName + " " + lastName,
                        fn = firstName,
                        ln = lastName,
                        rtxt = productReview.ReviewText,
                        rtng = productReview.Rating.ToString(),
                        pn = product.Name,
                        ht = _webHelper.GetStoreLocation().Replace("https://", "").Replace("http://", "").Replace("www.", ""),
                        pu = await RouteUrlAsync(productReview.StoreId, "Product", new { SeName = await _urlRecordService.GetSeNameAsync(product, null, true) }),
                        e = "", //email is not sent for security reasons
                        insdt = productReviewData.CreatedOnUtc.ToString(),
                        piu = await _pictureService.GetPictureUrlAsync(productPicture.FirstOrDefault()?.PictureId ?? 0, showDefaultPicture: true),
                        cn = country,
                        st = stateName,
                        ct = billingAddress?.City,
                        i = _webHelper.GetCurrentIpAddress(),
                    };
                    // The body is a single JSON object. ReviewOrderSync sends an array instead.
                    var body = JsonConvert.SerializeObject(productReviewLogRequestJson);
                    var headerParams = new Dictionary<string, string>
                {
                    {"ak", wiserNotifySettings.APIKey },
                    {"ti", wiserNotifySettings.TId}
                };
                    try
                    {
                        // The same endpoint, headers and response handling as OrderPlaceEvent, so
                        // a review failure is logged in the same way.
                        var (result, errorMessage) = await _webRequestService.PostRequest(baseUrl, body, "application/json", null, headerParams);
                        if (!string.IsNullOrWhiteSpace(result))
                        {
                            var deserialisedResult = JsonConvert.DeserializeObject<ProductReviewEventConsumerResponseModel>(result);
                            if (deserialisedResult.msg != "success")
                            {
                                //logs with error type
                                await _logger.ErrorAsync($"WiserNotify ProductReviewEvent is Failed. -{JsonConvert.SerializeObject(body)} \n " +
                                $"{JsonConvert.SerializeObject(result)}");
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(errorMessage))
                        {
                            //logs with error type
                            await _logger.ErrorAsync($"WiserNotify ProductReviewEvent Response Error Message - {JsonConvert.SerializeObject(errorMessage)} ");
                        }
                    }
                    catch (Exception ex)
                    {
                        await _logger.ErrorAsync("WiserNotify ProductReviewEvent error -" +  ex.Message, ex);
                    }
                }              
                // All reviews were attempted; only an exception outside the request try reaches
                // the outer catch.
                return;
            }
            catch (Exception ex)
            {
                // Logs the failure, and any reviews not yet reached are not sent.
                await _logger.ErrorAsync("WiserNotify ProductReviewEvent error -" +  ex.Message, ex);
            }            
        }

        /// <summary>
        /// Sends recent orders and reviews from the active store scope together as one JSON array.
        /// Settings are loaded before the try block, so an error while loading them is passed to
        /// the caller and is not logged here.
        /// </summary>
        public async Task ReviewOrderSync()
        {
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var wiserNotifySettings = await _settingService.LoadSettingAsync<WiserNotifySettings>(storeScope);
            // Order entries come first and review entries follow, all inside one array of
            // ReviewOrderRequestModel.
            var requestData = new List<ReviewOrderRequestModel>();
            try
            {
                //Sends products item selections in bulk, max 30 products
                var orders = await _orderService.SearchOrdersAsync(storeId: storeScope, pageSize: 30);
                // This call makes several lookups per order item, so its running time grows with
                // the number of items.
                var orderRequestJson = await PrepareOrderRequestItems(orders);
                requestData.AddRange(orderRequestJson);

                //Sends product review item selections in bulk, max 30 products
                var productReviews = await _productService.GetAllProductReviewsAsync(pageSize: 30, storeId: storeScope);
                var reviewRequestJson = await PrepareReviewRequestItems(productReviews);
                requestData.AddRange(reviewRequestJson);
                var baseUrl = wiserNotifySettings.Url + "log";
                // An empty store with no orders or reviews still produces a request, with the body
                // "[]".
                var body = JsonConvert.SerializeObject(requestData);
                var headerParams = new Dictionary<string, string>
                {
                    {"ak", wiserNotifySettings.APIKey },
                    {"ti", wiserNotifySettings.TId}
                };
                // The inner try handles only the send and response parsing. The outer try also
                // covers the searches and payload building.
                try
                {
                    var (result, errorMessage) = await _webRequestService.PostRequest(baseUrl, body, "application/json", null, headerParams);
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        // The response is parsed with the review response model and the log
                        // messages use the review wording, even though the batch also contains
                        // orders.
                        var deserialisedResult = JsonConvert.DeserializeObject<ProductReviewEventConsumerResponseModel>(result);
                        if (deserialisedResult.msg != "success")
                        {
                            //logs with error type
                            await _logger.ErrorAsync("WiserNotify ProductReviewEvent is Failed. -" +
                                $"{JsonConvert.SerializeObject(body)} \n " +
                                $"{JsonConvert.SerializeObject(result)}");
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(errorMessage))
                    {
                        //logs with error type
                        await _logger.ErrorAsync($"WiserNotify ProductReviewEvent Response Error Message - {JsonConvert.SerializeObject(errorMessage)} ");
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures in the send or the response parsing, such as a non-JSON
                    // body.
                    await _logger.ErrorAsync("WiserNotify ProductReviewEvent error -" + ex.Message, ex);
                }
            }
            catch (Exception ex)
            {
                // Catches failures in the searches or payload building, so nothing is sent for
                // this batch.
                await _logger.ErrorAsync("WiserNotify ProductReviewEvent error -" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Posts the API key and host to the "verifyAPI" endpoint without the "ak"/"ti" headers. It
        /// returns true only if a non-empty response is received and then stored. An error message,
        /// an empty body or an exception returns false.
        /// </summary>
        public async Task<bool> VerifyAPI()
        {
            bool isVerified = false;
            // The active store scope is used both to load settings and to save the returned
            // values, so verification applies to the store being configured.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var wiserNotifySettings = await _settingService.LoadSettingAsync<WiserNotifySettings>(storeScope);
            // Settings.Url is used as a prefix with no separator added, so it must end with the
            // separator the endpoint path needs.
            var baseUrl = wiserNotifySettings.Url + "verifyAPI";
            var body = JsonConvert.SerializeObject(new WiserNotifyRequestModel
            {
                ak = wiserNotifySettings.APIKey,
                ht = _webHelper.GetStoreLocation().Replace("https://", "").Replace("http://", "").Replace("www.","")
            });
            try
            {
                // An empty string, not null, is passed as the fourth argument, and no headers are
                // sent, because the key travels in the body.
                var (result, errorMessage) = await _webRequestService.PostRequest(baseUrl, body, "application/json", "", null);
                // An error message takes priority over any body. Values already stored are left
                // unchanged, and false is returned.
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    //logs with error type
                    await _logger.ErrorAsync($"WiserNotify VerifyAPI Response Error Message - {JsonConvert.SerializeObject(errorMessage)} ");
                    isVerified = false;
                    return isVerified;
                }
                // A response with no body and no error message skips this block, so false is
                // returned without saving anything.
                if (!string.IsNullOrWhiteSpace(result))
                {
                    var deserialisedResult = JsonConvert.DeserializeObject<WiserNotifyResponseModel>(result);
                    // The pixel code and TId returned by the service replace the stored values.
                    // Every later request sends this TId in the "ti" header.
                    wiserNotifySettings.PixelCode = deserialisedResult.pt;
                    wiserNotifySettings.TId = deserialisedResult.ti;
                    // Both values are saved for the current store scope with cache clearing turned
                    // off, and the cache is cleared once after both saves.
                    await _settingService.SaveSettingOverridablePerStoreAsync(wiserNotifySettings, x => x.PixelCode, true, storeScope, false);
                    await _settingService.SaveSettingOverridablePerStoreAsync(wiserNotifySettings, x => x.TId, true, storeScope, false);
                    // The cache must be cleared before ReviewOrderSync, because that method
                    // reloads settings and must see the newly saved TId.
                    await _settingService.ClearCacheAsync();
                    // The first batch sync runs right after verification. It logs its own send and
                    // build errors, so true can be returned even if the sync fails, but an error
                    // while it loads settings falls into the catch below and returns false.
                    await ReviewOrderSync();
                    isVerified = true;
                }
            }
            catch (Exception ex)
            {
                //logs with error type
                await _logger.ErrorAsync("WiserNotify VerifyAPI WiserNotify error -" + ex.Message, ex);
                // Any exception, including invalid JSON in the response or a failed save, is
                // logged and returns false.
                isVerified = false;
            }
            return isVerified;
        }
    }
}
