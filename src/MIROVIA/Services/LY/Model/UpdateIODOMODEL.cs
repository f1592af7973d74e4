/*
 * Pairs one number string, No, and a type string with a list of waybill IDs.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 更新运单IO/DO号
    /// </summary>
    public class UpdateIODOMODEL
    {
        public string No { get; set; }
        public List<long> WayBillIds { get; set; }
        public string type { get; set; }
    }
}
