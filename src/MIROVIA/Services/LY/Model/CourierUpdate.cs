namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 悟空推送数据（快递客户变更）
    /// </summary>
    public class CourierUpdate
    {
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? customerid { get; set; }
        /// <summary>
        /// 快递单号
        /// </summary>
        public string expressno { get; set; }
    }
}
