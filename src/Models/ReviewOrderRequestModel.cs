/*
 * A plain class of string properties with the same names and order as
 * ProductReviewEventConsumerRequestModel. It adds rtxt and rtng to the order model's set.
 */
using Nop.Core;

namespace Nop.Plugin.Galnovex.WiserNotify.Models
{
    public class ReviewOrderRequestModel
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
