/*
 * Holds a single settable string, msg, and has no behaviour.
 */
namespace Nop.Plugin.Galnovex.WiserNotify.Models
{
    public class WiserNotifyBaseResponseModel
    {
        public string msg { get; set; }
    }
}
