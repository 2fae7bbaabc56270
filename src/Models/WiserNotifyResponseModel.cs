/*
 * A plain data class with two settable string properties and no behaviour.
 */
using Nop.Core;

namespace Nop.Plugin.Galnovex.WiserNotify.Models
{
    public class WiserNotifyResponseModel
    {
        public string pt { get; set; }
        public string ti { get; set; }
    }
}
