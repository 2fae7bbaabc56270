/*
 * Holds one settable string, msg, and has no logic.
 */
namespace Nop.Plugin.Galnovex.WiserNotify.Models
{
    public class ProductReviewEventConsumerResponseModel
    {
      public string msg { get; set; }
    }
}
