namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子及卸柜运单的状态（存于 FSTATUS 的文字）
    /// </summary>
    public static class ContainerStatus
    {
        /// <summary>
        /// 装柜中
        /// </summary>
        public const string Containing = "装柜中";
        /// <summary>
        /// 已完成（装柜完成）
        /// </summary>
        public const string Finish = "已完成";
        /// <summary>
        /// 已预报
        /// </summary>
        public const string ForCast = "已预报";
        /// <summary>
        /// 已到港
        /// </summary>
        public const string Arrived = "已到港";
        /// <summary>
        /// 已卸柜
        /// </summary>
        public const string Unloaded = "已卸柜";
        /// <summary>
        /// 已进仓
        /// </summary>
        public const string EnteredWarehouse = "已进仓";
        /// <summary>
        /// 已安排线路
        /// </summary>
        public const string Routed = "已安排线路";
        /// <summary>
        /// 已出仓
        /// </summary>
        public const string OutOfWarehouse = "已出仓";
        /// <summary>
        /// 已签收
        /// </summary>
        public const string SignFor = "已签收";
    }
}
