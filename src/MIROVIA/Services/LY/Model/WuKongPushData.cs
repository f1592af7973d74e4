namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 悟空推送数据（快递入库）
    /// </summary>
    public class WuKongPushData
    {
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? customerid { get; set; }
        /// <summary>
        /// 快递单号
        /// </summary>
        public string expressno { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string status { get; set; }
    }
}
