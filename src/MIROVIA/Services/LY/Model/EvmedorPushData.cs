namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单推送队列（T_BD_WAYBILLPUSH）
    /// </summary>
    public class EvmedorPushData
    {
        public long? ID { get; set; }
        /// <summary>
        /// 运单（快递）ID
        /// </summary>
        public long? WayBillId { get; set; }
        /// <summary>
        /// 运单号（快递单号）
        /// </summary>
        public string WayBillNumber { get; set; }
        /// <summary>
        /// 推送类型：推送柜号、推送轨迹、推送快递
        /// </summary>
        public string PushType { get; set; }
        /// <summary>
        /// 单据内容：柜号/轨迹状态
        /// </summary>
        public string ForMno { get; set; }
        /// <summary>
        /// 推送内容
        /// </summary>
        public string PushContent { get; set; }
        /// <summary>
        /// 推送次数
        /// </summary>
        public int? PushCount { get; set; }
    }
}
