namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单状态（T_SAL_WAYBILL.FSTATUS）
    /// </summary>
    public static class WayBillStatus
    {
        /// <summary>
        /// 已预报
        /// </summary>
        public const string Forecast = "已预报";
        /// <summary>
        /// 快递未到齐
        /// </summary>
        public const string NotArrived = "未到齐";
        /// <summary>
        /// 快递已到齐
        /// </summary>
        public const string Arrived = "已到齐";
        /// <summary>
        /// 已入库
        /// </summary>
        public const string Instock = "已入库";
        /// <summary>
        /// 处理中
        /// </summary>
        public const string InProcess = "处理中";
        /// <summary>
        /// 待测量
        /// </summary>
        public const string WaitMeasured = "待测量";
        /// <summary>
        /// 待装柜
        /// </summary>
        public const string WaitCabinet = "待装柜";
        /// <summary>
        /// 装柜中
        /// </summary>
        public const string ContainerLoading = "装柜中";
        /// <summary>
        /// 待出货
        /// </summary>
        public const string WaitSip = "待出货";
        /// <summary>
        /// 部分出货
        /// </summary>
        public const string PartShipped = "部分出货";
        /// <summary>
        /// 已出货
        /// </summary>
        public const string Shipped = "已出货";
        /// <summary>
        /// 已签收
        /// </summary>
        public const string SignFor = "已签收";
        /// <summary>
        /// 已扣货
        /// </summary>
        public const string Withholded = "已扣货";
        /// <summary>
        /// 已放行
        /// </summary>
        public const string Released = "已放行";
        /// <summary>
        /// 已组合（合单）
        /// </summary>
        public const string Combine = "已组合";
        /// <summary>
        /// 已取消
        /// </summary>
        public const string Cancel = "已取消";
    }
}
