/*
 * Carries one error message string in a property named msg.
 */
namespace Nop.Plugin.Galnovex.WiserNotify.Models
{
    public class WiserNotifyErrorResponseModel
    {
        public string msg { get; set; }
    }
}
