/*
 * Forwards each approved product review to IEventService.ProductReviewEvent, but only while the
 * plugin's Enable setting is true. It does this through HandleEventAsync.
 */
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Plugin.Galnovex.WiserNotify.Services.Event;
using Nop.Services.Events;
using Nop.Services.Messages;
using Nop.Services.Orders;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;

namespace Nop.Plugin.Galnovex.WiserNotify.Events
{
    public class ProductReviewApprovedEventConsumer : IConsumer<ProductReviewApprovedEvent>
    {
        private readonly IEventService _eventServices;
        private readonly IProductService _productService;
        /// <summary>
        /// Only Enable is read from these injected settings.
        /// </summary>
        private readonly WiserNotifySettings _notifySettings;

        public ProductReviewApprovedEventConsumer(IEventService eventServices,
            IProductService productService,WiserNotifySettings notifySettings)
        {
            _eventServices = eventServices;
            _productService = productService;
            _notifySettings = notifySettings;
        }

        public async Task HandleEventAsync(ProductReviewApprovedEvent eventMessage)
        {
            // A disabled plugin drops the review without calling the service.
            if (!_notifySettings.Enable)
            {
                return;
            }

            // The single review is wrapped in a one-item list to match the service signature.
            await _eventServices.ProductReviewEvent(new List<ProductReview>() { eventMessage.ProductReview });
        }
    }
}
