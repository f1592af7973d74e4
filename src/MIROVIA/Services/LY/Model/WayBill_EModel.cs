namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单关联快递
    /// </summary>
    public class WayBill_EModel
    {
        public long? ExpressId { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WaybillId { get; set; }
    }
}
