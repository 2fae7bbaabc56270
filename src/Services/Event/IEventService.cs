using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Nop.Plugin.Galnovex.WiserNotify.Services.Event
{
    /// <summary>
    /// Sends store data to the notification service. Callers pass batches; the event consumers pass
    /// one item at a time.
    /// </summary>
    public interface IEventService
    {
        Task ProductReviewEvent(IList<ProductReview> productReviews);

        /// <summary>
        /// Event when new order is placed
        /// </summary>
        /// <returns></returns>
        Task OrderPlaceEvent(IList<Order> orders);

        /// <summary>
        /// Verify if the Api_key and password are correct or not
        /// </summary>
        /// <returns></returns>
        Task<bool> VerifyAPI(); 
        
        /// <summary>
        /// Sends the latest orders and reviews in bulk; VerifyAPI calls it once a key is verified.
        /// </summary>
        Task ReviewOrderSync();
    }
}
