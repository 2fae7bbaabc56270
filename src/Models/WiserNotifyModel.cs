/*
 * HeadHtmlTagComponent fills this from settings and passes it to its Default view.
 */
using Nop.Core;

namespace Nop.Plugin.Galnovex.WiserNotify.Models
{
    public class WiserNotifyModel
    {
        public string TId { set; get; }
        public string PixelCode { set; get; }
    }
}
