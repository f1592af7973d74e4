/*
 * Gathers the parcel status texts as constants, so callers compare against one definition instead
 * of repeating literals.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 到货快递状态（T_SAL_DELIVERYEXPRESS.FSTATUS）
    /// </summary>
    public static class ExpressStatus
    {
        /// <summary>
        /// The values are the stored text itself, so editing one stops it from matching rows saved
        /// with the old text.
        /// </summary>
        public const string Waitstock = "待入库";
        public const string Instock = "已入库";
        public const string FinishPacking = "已拣货";
        /// <summary>
        /// 已申请出货（FISORDER）
        /// </summary>
        public const string ApplyforShipment = "已下单";
    }
}
