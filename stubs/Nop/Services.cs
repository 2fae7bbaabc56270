// Stand-in for the host platform's Nop.Services library: the services the plugin calls, over the in-memory tables.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<ISettings> LoadSettingAsync(Type type, int storeId = 0);
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true);
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
            bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0)
            where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task ClearCacheAsync();
    }

    /// <summary>
    /// Keeps each settings property as a row named "{class}.{property}" per store; a store without its
    /// own row falls back to store 0. Nothing is cached, so ClearCacheAsync has nothing to do.
    /// </summary>
    public class SettingService : ISettingService
    {
        private readonly IRepository<Setting> _settingRepository;

        public SettingService(IRepository<Setting> settingRepository)
        {
            _settingRepository = settingRepository;
        }

        private static string GetKey(Type type, string propertyName) => $"{type.Name}.{propertyName}".ToLowerInvariant();

        private static string GetKey<T, TPropType>(Expression<Func<T, TPropType>> keySelector) =>
            GetKey(typeof(T), ((MemberExpression)keySelector.Body).Member.Name);

        private static IEnumerable<PropertyInfo> GetProperties(Type type) =>
            type.GetProperties().Where(p => p.CanRead && p.CanWrite);

        private Setting GetSetting(string key, int storeId) =>
            _settingRepository.Table.FirstOrDefault(s => s.Name == key.ToLowerInvariant() && s.StoreId == storeId);

        private static object FromString(string value, Type type) => type == typeof(List<string>)
            ? value.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList()
            : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);

        private static string ToString(object value) => value switch
        {
            null => string.Empty,
            List<string> list => string.Join(",", list),
            _ => TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value)
        };

        private async Task SetSettingAsync(string key, object value, int storeId)
        {
            var setting = GetSetting(key, storeId);
            if (setting != null)
                setting.Value = ToString(value);
            else
                await _settingRepository.InsertAsync(new Setting { Name = key.ToLowerInvariant(), Value = ToString(value), StoreId = storeId });
        }

        public Task<ISettings> LoadSettingAsync(Type type, int storeId = 0)
        {
            var settings = (ISettings)Activator.CreateInstance(type);
            foreach (var property in GetProperties(type))
            {
                var key = GetKey(type, property.Name);
                var setting = GetSetting(key, storeId) ?? (storeId > 0 ? GetSetting(key, 0) : null);
                if (setting != null)
                    property.SetValue(settings, FromString(setting.Value, property.PropertyType));
            }
            return Task.FromResult(settings);
        }

        public async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new() =>
            (T)await LoadSettingAsync(typeof(T), storeId);

        /// <summary>
        /// The clearCache argument is ignored.
        /// </summary>
        public Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true) =>
            SetSettingAsync(key, (object)value, storeId);

        public async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in GetProperties(typeof(T)))
                await SetSettingAsync(GetKey(typeof(T), property.Name), property.GetValue(settings), storeId);
        }

        public async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
            bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            if (overrideForStore || storeId == 0)
                await SetSettingAsync(GetKey(keySelector), keySelector.Compile()(settings), storeId);
            else if (GetSetting(GetKey(keySelector), storeId) is Setting setting)
                await _settingRepository.DeleteAsync(setting);
        }

        public Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0)
            where T : ISettings, new() => Task.FromResult(GetSetting(GetKey(keySelector), storeId) != null);

        public async Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            var prefix = GetKey(typeof(T), string.Empty);
            // Every row whose name starts with the class prefix is removed, in all stores, whereas
            // nopCommerce removes only the rows named after the class's properties.
            foreach (var setting in _settingRepository.Table.Where(s => s.Name.StartsWith(prefix)).ToList())
                await _settingRepository.DeleteAsync(setting);
        }

        public Task ClearCacheAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task ImportResourcesFromXmlAsync(Language language, StreamReader xmlStreamReader, bool updateExistingResources = true);
        Task DeleteLocaleResourceAsync(string resourceName);
    }

    /// <summary>
    /// Resources of every language in one table; a key with no resource is shown as the key itself.
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly IRepository<LocaleStringResource> _lsrRepository;

        public LocalizationService(IRepository<LocaleStringResource> lsrRepository)
        {
            _lsrRepository = lsrRepository;
        }

        private IEnumerable<LocaleStringResource> Find(string name) =>
            _lsrRepository.Table.Where(r => string.Equals(r.ResourceName, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Takes the first resource with this name in any language, whereas nopCommerce looks only
        /// in the current working language.
        /// </summary>
        public Task<string> GetResourceAsync(string resourceKey) =>
            Task.FromResult(Find(resourceKey).FirstOrDefault()?.ResourceValue ?? resourceKey);

        public async Task ImportResourcesFromXmlAsync(Language language, StreamReader xmlStreamReader, bool updateExistingResources = true)
        {
            foreach (var element in XDocument.Load(xmlStreamReader).Descendants("LocaleResource"))
            {
                var name = element.Attribute("Name").Value;
                var value = element.Element("Value")?.Value ?? string.Empty;
                var resource = Find(name).FirstOrDefault(r => r.LanguageId == language.Id);
                if (resource == null)
                    await _lsrRepository.InsertAsync(new LocaleStringResource { LanguageId = language.Id, ResourceName = name, ResourceValue = value });
                else if (updateExistingResources)
                    resource.ResourceValue = value;
            }
        }

        public async Task DeleteLocaleResourceAsync(string resourceName)
        {
            foreach (var resource in Find(resourceName).ToList())
                await _lsrRepository.DeleteAsync(resource);
        }
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task ErrorAsync(string message, Exception exception = null);
        Task InformationAsync(string message, Exception exception = null);
    }

    /// <summary>
    /// Writes to the host's log.
    /// </summary>
    public class DefaultLogger : ILogger
    {
        /// <summary>
        /// The entry goes to the host's logging only, whereas nopCommerce's DefaultLogger stores
        /// each entry as a row in its log table.
        /// </summary>
        private readonly Microsoft.Extensions.Logging.ILogger _logger;

        public DefaultLogger(Microsoft.Extensions.Logging.ILogger<DefaultLogger> logger)
        {
            _logger = logger;
        }

        public Task ErrorAsync(string message, Exception exception = null)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogError(_logger, exception, "{Message}", message);
            return Task.CompletedTask;
        }

        public Task InformationAsync(string message, Exception exception = null)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogInformation(_logger, exception, "{Message}", message);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Messages
{
    public interface INotificationService
    {
        void SuccessNotification(string message);
        /// <summary>
        /// nopCommerce's INotificationService has no such member, because it leaves reading the
        /// messages to the views.
        /// </summary>
        IList<string> TakeNotifications();
    }

    /// <summary>
    /// Keeps the messages until the next page takes them.
    /// </summary>
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// All messages sit in one list for the instance, whereas nopCommerce keeps them in the
        /// current user's TempData.
        /// </summary>
        private readonly List<string> _messages = new();

        public void SuccessNotification(string message)
        {
            lock (_messages)
                _messages.Add(message);
        }

        public IList<string> TakeNotifications()
        {
            lock (_messages)
            {
                var messages = _messages.ToList();
                _messages.Clear();
                return messages;
            }
        }
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermissionProvider
    {
        public const string ManagePlugins = "ManagePlugins";
    }

    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(string permission);
    }

    /// <summary>
    /// Grants the permissions the host's configuration lists in "Permissions" (default ManagePlugins).
    /// </summary>
    public class PermissionService : IPermissionService
    {
        private readonly string[] _granted;

        public PermissionService(IConfiguration configuration)
        {
            _granted = (configuration["Permissions"] ?? StandardPermissionProvider.ManagePlugins)
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        /// <summary>
        /// The current customer is ignored here, whereas nopCommerce checks the permission against
        /// the customer's roles.
        /// </summary>
        public Task<bool> AuthorizeAsync(string permission) => Task.FromResult(_granted.Contains(permission));
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }

    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
    }

    /// <summary>
    /// Calls every registered consumer of the event in the current scope.
    /// </summary>
    public class EventPublisher : IEventPublisher
    {
        private readonly IServiceProvider _serviceProvider;

        public EventPublisher(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            // An exception thrown by a consumer stops the loop and reaches the caller, whereas
            // nopCommerce logs it and goes on to the next consumer.
            foreach (var consumer in _serviceProvider.GetServices<IConsumer<TEvent>>())
                await consumer.HandleEventAsync(@event);
        }
    }
}

namespace Nop.Services.Plugins
{
    /// <summary>
    /// This stub has only the install pair, whereas nopCommerce's IPlugin also has the
    /// configuration page URL, the descriptor and update hooks.
    /// </summary>
    public interface IPlugin
    {
        Task InstallAsync();
        Task UninstallAsync();
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : Plugins.IPlugin
    {
        Task<IList<string>> GetWidgetZonesAsync();
        string GetWidgetViewComponentName(string widgetZone);
        bool HideInWidgetList { get; }
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<Store> GetStoreByIdAsync(int storeId);
    }

    public class StoreService : IStoreService
    {
        private readonly IRepository<Store> _storeRepository;

        public StoreService(IRepository<Store> storeRepository)
        {
            _storeRepository = storeRepository;
        }

        public Task<Store> GetStoreByIdAsync(int storeId) =>
            Task.FromResult(_storeRepository.Table.FirstOrDefault(s => s.Id == storeId));
    }

    /// <summary>
    /// The current store is the one whose URL has the request's host, else the first; the admin's
    /// store scope is kept in a cookie and is 0 while there is only one store.
    /// </summary>
    public class WebStoreContext : IStoreContext
    {
        private const string StoreScopeCookie = "Nop.StoreScope";
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IRepository<Store> _storeRepository;

        public WebStoreContext(IHttpContextAccessor httpContextAccessor, IRepository<Store> storeRepository)
        {
            _httpContextAccessor = httpContextAccessor;
            _storeRepository = storeRepository;
        }

        public Task<Store> GetCurrentStoreAsync()
        {
            var host = _httpContextAccessor.HttpContext?.Request.Host.Value;
            var stores = _storeRepository.Table.ToList();
            // The request host is matched against the authority of each store's URL, whereas
            // nopCommerce matches it against the store's Hosts list.
            return Task.FromResult(stores.FirstOrDefault(s => host != null && new Uri(s.Url).Authority == host) ?? stores.FirstOrDefault());
        }

        public Task<int> GetActiveStoreScopeConfigurationAsync()
        {
            // The scope is read from a cookie here, whereas nopCommerce keeps it as a generic
            // attribute of the current customer.
            var cookie = _httpContextAccessor.HttpContext?.Request.Cookies[StoreScopeCookie];
            var stores = _storeRepository.Table.ToList();
            var store = stores.Count > 1 && int.TryParse(cookie, out var storeId) ? stores.FirstOrDefault(s => s.Id == storeId) : null;
            return Task.FromResult(store?.Id ?? 0);
        }

        public Task SetActiveStoreScopeConfigurationAsync(int storeId)
        {
            _httpContextAccessor.HttpContext.Response.Cookies.Append(StoreScopeCookie, storeId.ToString());
            return Task.CompletedTask;
        }
    }

    public class WebHelper : IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public WebHelper(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public string GetStoreLocation()
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            return request == null ? string.Empty : $"{request.Scheme}://{request.Host}{request.PathBase}/";
        }

        public string GetCurrentIpAddress() =>
            _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString() ?? string.Empty;
    }
}

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
        Task<IList<ProductPicture>> GetProductPicturesByProductIdAsync(int productId);
        Task<ProductReview> GetProductReviewByIdAsync(int productReviewId);
        Task<IList<ProductReview>> GetAllProductReviewsAsync(int storeId = 0, int pageSize = int.MaxValue);
    }

    public class ProductService : IProductService
    {
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<ProductPicture> _productPictureRepository;
        private readonly IRepository<ProductReview> _productReviewRepository;

        public ProductService(IRepository<Product> productRepository,
            IRepository<ProductPicture> productPictureRepository,
            IRepository<ProductReview> productReviewRepository)
        {
            _productRepository = productRepository;
            _productPictureRepository = productPictureRepository;
            _productReviewRepository = productReviewRepository;
        }

        public Task<Product> GetProductByIdAsync(int productId) =>
            Task.FromResult(_productRepository.Table.FirstOrDefault(p => p.Id == productId));

        public Task<IList<ProductPicture>> GetProductPicturesByProductIdAsync(int productId) =>
            Task.FromResult<IList<ProductPicture>>(_productPictureRepository.Table.Where(p => p.ProductId == productId).ToList());

        public Task<ProductReview> GetProductReviewByIdAsync(int productReviewId) =>
            Task.FromResult(_productReviewRepository.Table.FirstOrDefault(r => r.Id == productReviewId));

        /// <summary>
        /// The newest reviews first; store 0 means every store.
        /// </summary>
        public Task<IList<ProductReview>> GetAllProductReviewsAsync(int storeId = 0, int pageSize = int.MaxValue) =>
            Task.FromResult<IList<ProductReview>>(_productReviewRepository.Table
                .Where(r => storeId == 0 || r.StoreId == storeId)
                .OrderByDescending(r => r.CreatedOnUtc).ThenByDescending(r => r.Id).Take(pageSize).ToList());
    }
}

namespace Nop.Services.Orders
{
    public interface IOrderService
    {
        Task<IList<OrderItem>> GetOrderItemsAsync(int orderId);
        Task<IList<Order>> SearchOrdersAsync(int storeId = 0, int pageSize = int.MaxValue);
    }

    public class OrderService : IOrderService
    {
        private readonly IRepository<Order> _orderRepository;
        private readonly IRepository<OrderItem> _orderItemRepository;

        public OrderService(IRepository<Order> orderRepository, IRepository<OrderItem> orderItemRepository)
        {
            _orderRepository = orderRepository;
            _orderItemRepository = orderItemRepository;
        }

        public Task<IList<OrderItem>> GetOrderItemsAsync(int orderId) =>
            Task.FromResult<IList<OrderItem>>(_orderItemRepository.Table.Where(i => i.OrderId == orderId).ToList());

        /// <summary>
        /// The newest orders first; store 0 means every store.
        /// </summary>
        public Task<IList<Order>> SearchOrdersAsync(int storeId = 0, int pageSize = int.MaxValue) =>
            Task.FromResult<IList<Order>>(_orderRepository.Table
                .Where(o => storeId == 0 || o.StoreId == storeId)
                .OrderByDescending(o => o.CreatedOnUtc).ThenByDescending(o => o.Id).Take(pageSize).ToList());
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<Customer> GetCustomerByIdAsync(int customerId);
        Task<Address> GetCustomerShippingAddressAsync(Customer customer);
    }

    public class CustomerService : ICustomerService
    {
        private readonly IRepository<Customer> _customerRepository;
        private readonly IRepository<Address> _addressRepository;

        public CustomerService(IRepository<Customer> customerRepository, IRepository<Address> addressRepository)
        {
            _customerRepository = customerRepository;
            _addressRepository = addressRepository;
        }

        public Task<Customer> GetCustomerByIdAsync(int customerId) =>
            Task.FromResult(_customerRepository.Table.FirstOrDefault(c => c.Id == customerId));

        public Task<Address> GetCustomerShippingAddressAsync(Customer customer) =>
            Task.FromResult(_addressRepository.Table.FirstOrDefault(a => a.Id == customer.ShippingAddressId));
    }
}

namespace Nop.Services.Common
{
    public interface IAddressService
    {
        Task<Address> GetAddressByIdAsync(int addressId);
    }

    public class AddressService : IAddressService
    {
        private readonly IRepository<Address> _addressRepository;

        public AddressService(IRepository<Address> addressRepository)
        {
            _addressRepository = addressRepository;
        }

        public Task<Address> GetAddressByIdAsync(int addressId) =>
            Task.FromResult(_addressRepository.Table.FirstOrDefault(a => a.Id == addressId));
    }

    public interface IGenericAttributeService
    {
        Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key);
        Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value);
    }

    /// <summary>
    /// Extra values of an entity, kept as text under the entity's type name, id and a key.
    /// </summary>
    public class GenericAttributeService : IGenericAttributeService
    {
        private readonly IRepository<GenericAttribute> _genericAttributeRepository;

        public GenericAttributeService(IRepository<GenericAttribute> genericAttributeRepository)
        {
            _genericAttributeRepository = genericAttributeRepository;
        }

        private GenericAttribute Find(BaseEntity entity, string key) => _genericAttributeRepository.Table.FirstOrDefault(a =>
            a.EntityId == entity.Id && a.KeyGroup == entity.GetType().Name && a.Key == key);

        public Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key)
        {
            var attribute = Find(entity, key);
            return Task.FromResult(attribute == null
                ? default
                : (TPropType)TypeDescriptor.GetConverter(typeof(TPropType)).ConvertFromInvariantString(attribute.Value));
        }

        public async Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value)
        {
            var text = TypeDescriptor.GetConverter(typeof(TPropType)).ConvertToInvariantString(value);
            // An empty text is still stored as a row here, whereas nopCommerce deletes the
            // attribute, or inserts nothing, when the value is empty.
            if (Find(entity, key) is GenericAttribute attribute)
                attribute.Value = text;
            else
                await _genericAttributeRepository.InsertAsync(new GenericAttribute
                {
                    EntityId = entity.Id, KeyGroup = entity.GetType().Name, Key = key, Value = text
                });
        }
    }
}

namespace Nop.Services.Directory
{
    public interface ICountryService
    {
        Task<Country> GetCountryByIdAsync(int countryId);
    }

    public class CountryService : ICountryService
    {
        private readonly IRepository<Country> _countryRepository;

        public CountryService(IRepository<Country> countryRepository)
        {
            _countryRepository = countryRepository;
        }

        public Task<Country> GetCountryByIdAsync(int countryId) =>
            Task.FromResult(_countryRepository.Table.FirstOrDefault(c => c.Id == countryId));
    }

    public interface IStateProvinceService
    {
        Task<StateProvince> GetStateProvinceByIdAsync(int stateProvinceId);
    }

    public class StateProvinceService : IStateProvinceService
    {
        private readonly IRepository<StateProvince> _stateProvinceRepository;

        public StateProvinceService(IRepository<StateProvince> stateProvinceRepository)
        {
            _stateProvinceRepository = stateProvinceRepository;
        }

        public Task<StateProvince> GetStateProvinceByIdAsync(int stateProvinceId) =>
            Task.FromResult(_stateProvinceRepository.Table.FirstOrDefault(s => s.Id == stateProvinceId));
    }
}

namespace Nop.Services.Media
{
    public interface IPictureService
    {
        Task<Picture> GetProductPictureAsync(Product product, string attributesXml);
        Task<string> GetPictureUrlAsync(int pictureId, bool showDefaultPicture = true);
    }

    /// <summary>
    /// Picture URLs lie under the store location's images/ folder.
    /// </summary>
    public class PictureService : IPictureService
    {
        private readonly IRepository<Picture> _pictureRepository;
        private readonly IRepository<ProductPicture> _productPictureRepository;
        private readonly IWebHelper _webHelper;

        public PictureService(IRepository<Picture> pictureRepository,
            IRepository<ProductPicture> productPictureRepository,
            IWebHelper webHelper)
        {
            _pictureRepository = pictureRepository;
            _productPictureRepository = productPictureRepository;
            _webHelper = webHelper;
        }

        public Task<Picture> GetProductPictureAsync(Product product, string attributesXml)
        {
            // The attributesXml argument is ignored and the product's first picture is returned,
            // whereas nopCommerce first tries the picture of the matching attribute combination.
            var pictureId = _productPictureRepository.Table.FirstOrDefault(p => p.ProductId == product.Id)?.PictureId;
            return Task.FromResult(_pictureRepository.Table.FirstOrDefault(p => p.Id == pictureId));
        }

        public Task<string> GetPictureUrlAsync(int pictureId, bool showDefaultPicture = true)
        {
            var picture = _pictureRepository.Table.FirstOrDefault(p => p.Id == pictureId);
            // For picture 3 this gives images/0000003.png with no size or SEO name, whereas
            // nopCommerce serves resized copies from images/thumbs.
            var url = picture != null ? $"{_webHelper.GetStoreLocation()}images/{picture.Id:0000000}.png"
                : showDefaultPicture ? $"{_webHelper.GetStoreLocation()}images/default-image.png" : string.Empty;
            return Task.FromResult(url);
        }
    }
}

namespace Nop.Services.Seo
{
    public interface IUrlRecordService
    {
        Task<string> GetSeNameAsync<T>(T entity, int? languageId = null, bool returnDefaultValue = true,
            bool ensureTwoPublishedLanguages = true) where T : BaseEntity;
    }

    public class UrlRecordService : IUrlRecordService
    {
        private readonly IRepository<UrlRecord> _urlRecordRepository;

        public UrlRecordService(IRepository<UrlRecord> urlRecordRepository)
        {
            _urlRecordRepository = urlRecordRepository;
        }

        /// <summary>
        /// The language and the other flags are ignored, whereas nopCommerce picks the slug of the
        /// requested language among the active records.
        /// </summary>
        public Task<string> GetSeNameAsync<T>(T entity, int? languageId = null, bool returnDefaultValue = true,
            bool ensureTwoPublishedLanguages = true) where T : BaseEntity =>
            Task.FromResult(_urlRecordRepository.Table
                .FirstOrDefault(r => r.EntityId == entity.Id && r.EntityName == typeof(T).Name)?.Slug ?? string.Empty);
    }
}
