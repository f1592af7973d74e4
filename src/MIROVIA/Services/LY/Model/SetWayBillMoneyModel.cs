/*
 * Carries an optional amount and free-text Type for the waybill named by WayBillId; nothing here
 * validates them.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 设置运单金额
    /// </summary>
    public class SetWayBillMoneyModel
    {
        public decimal? Money { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
    }
}
