/*
 * Plain data carrier for one waybill tied to a credit record: ids, amounts and who created or
 * changed it.
 */
using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户授信额度运单
    /// </summary>
    public class V_CustomerCreditWayBillModel
    {
        public long? Id { get; set; }
        public long? CreditId { get; set; }
        public long? WayBillId { get; set; }
        public string WayBillNO { get; set; }
        /// <summary>
        /// Nothing here ties WriteOffAmount to WayBillAmount.
        /// </summary>
        public decimal? WayBillAmount { get; set; }
        public decimal? WriteOffAmount { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreaterName { get; set; }
        public DateTime? ModifyDate { get; set; }
        public string ModiferName { get; set; }
    }
}
