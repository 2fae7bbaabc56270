/*
 * A plain class of string properties for a product review. Its property list matches
 * ReviewOrderRequestModel name for name and in the same order.
 */
using Nop.Core;

namespace Nop.Plugin.Galnovex.WiserNotify.Models
{
    public class ProductReviewEventConsumerRequestModel
    {
        public string orderId { get; set; }
        public string un { get; set; }
        public string fn { get; set; }
        public string ln { get; set; }
        public string rtxt { get; set; }
        public string rtng { get; set; }
        public string e { get; set; }
        public string ct { get; set; }
        public string st { get; set; }
        public string cn { get; set; }
        public string i { get; set; }
        public string ht { get; set; }
        public string pn { get; set; }
        public string pu { get; set; }
        /// <summary>
        /// Product Image URL
        /// </summary>
        public string piu { get; set; }
        public string insdt { get; set; }
    }
}
