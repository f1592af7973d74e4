/*
 * Pairs one WayBillModel holding address values with the IDs of the waybills to change.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 批量修改运单地址
    /// </summary>
    public class BatchWaybillAddress
    {
        public WayBillModel WayBills { get; set; }
        public List<long> WaybillIds { get; set; }
    }
}
