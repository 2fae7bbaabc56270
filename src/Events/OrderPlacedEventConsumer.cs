/*
 * Forwards each newly placed order to IEventService.OrderPlaceEvent when the plugin is enabled.
 * nopCommerce calls HandleEventAsync when it publishes an OrderPlacedEvent.
 */
using Nop.Core.Domain.Orders;
using Nop.Plugin.Galnovex.WiserNotify.Services.Event;
using Nop.Services.Events;
using Nop.Services.Orders;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;

namespace Nop.Plugin.Galnovex.WiserNotify.Events
{
    /// <summary>
    /// Represents the event consumer on order placed event
    /// </summary>
    public class OrderPlacedEventConsumer : IConsumer<OrderPlacedEvent>
    {
        private readonly IEventService _eventServices;
        private readonly IOrderService _orderService;
        /// <summary>
        /// Settings object injected from the container; only its Enable flag is read here.
        /// </summary>
        private readonly WiserNotifySettings _notifySettings;

        public OrderPlacedEventConsumer(IEventService eventServices,
            IOrderService orderService,WiserNotifySettings notifySettings)
        {
            _eventServices = eventServices;
            _orderService = orderService;
            _notifySettings = notifySettings;
        }

        /// <summary>
        /// Handle order placed event
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        public async Task HandleEventAsync(OrderPlacedEvent eventMessage)
        {
            // When Enable is false the event is ignored and no call is made.
            if (!_notifySettings.Enable)
            {
                return;
            }

            // The service accepts a list, so the single order is wrapped in a one-item list.
            await _eventServices.OrderPlaceEvent(new List<Order>() { eventMessage.Order });
        }
    }
}
