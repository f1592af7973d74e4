/*
 * Holds one receivable bill line: waybill id and number, volume, weight, quantity, goods name,
 * remarks and in-stock date.
 */
using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 应收单明细
    /// </summary>
    public class ReceivableEntryModel
    {
        public long? Id { get; set; }
        public string WayBillNumber { get; set; }
        public long? WayBillId { get; set; }
        public decimal? Volume { get; set; }
        public decimal? Weight { get; set; }
        public decimal? QTY { get; set; }
        public string GoodsName { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// Nullable, so an entry can lack an in-stock date.
        /// </summary>
        public DateTime? InstockDate { get; set; }
    }
}
