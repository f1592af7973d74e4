namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单状态
    /// </summary>
    public class WaybillStatusModel
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }
        public string ShippingMethodName { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
    }
}
