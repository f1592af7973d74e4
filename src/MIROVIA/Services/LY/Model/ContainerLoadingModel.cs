namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 扫描装柜
    /// </summary>
    public class ContainerLoadingModel
    {
        /// <summary>
        /// 柜子ID
        /// </summary>
        public long? Id { get; set; }

        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }

        /// <summary>
        /// 运单号
        /// </summary>
        public string WayBillNumber { get; set; }

        /// <summary>
        /// 是否已扫描（1是）
        /// </summary>
        public string IsScan { get; set; }

        /// <summary>
        /// 是否装柜（0否）
        /// </summary>
        public string IsLoading { get; set; }
    }
}
