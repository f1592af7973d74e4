namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子费用分摊
    /// </summary>
    public class DistributionModel
    {
        /// <summary>
        /// 柜子费用ID
        /// </summary>
        public long? FeeId { get; set; }

        /// <summary>
        /// 分摊状态
        /// </summary>
        public string FtStatus { get; set; }

        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }

        /// <summary>
        /// 柜子内部编号
        /// </summary>
        public string InsideNO { get; set; }

        /// <summary>
        /// 运单号
        /// </summary>
        public string WayBillNumber { get; set; }

        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }

        /// <summary>
        /// 货物性质
        /// </summary>
        public string GoodsNatureName { get; set; }

        /// <summary>
        /// 体积
        /// </summary>
        public decimal? Volume { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }

        /// <summary>
        /// 总体积
        /// </summary>
        public decimal? Volumes { get; set; }

        /// <summary>
        /// 总重量
        /// </summary>
        public decimal? Weights { get; set; }

        /// <summary>
        /// 分摊体积
        /// </summary>
        public decimal? DistributionVolume { get; set; }

        /// <summary>
        /// 分摊比例
        /// </summary>
        public decimal? Proportion { get; set; }

        /// <summary>
        /// 费用金额
        /// </summary>
        public decimal? FAMOUNT { get; set; }

        /// <summary>
        /// 分摊金额
        /// </summary>
        public decimal? DistributionAmount { get; set; }
    }
}
