/*
 * A plain data class with two settable string properties and no logic.
 */
using Nop.Core;

namespace Nop.Plugin.Galnovex.WiserNotify.Models
{
    public class WiserNotifyRequestModel
    {
        public string ak { get; set; }
        public string ht { get; set; }
    }
}
