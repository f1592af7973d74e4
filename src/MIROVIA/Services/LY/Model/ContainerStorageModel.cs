namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子入仓
    /// </summary>
    public class ContainerStorageModel : BaseModel
    {
        /// <summary>
        /// 柜子ID
        /// </summary>
        public long? Id { get; set; }

        /// <summary>
        /// 柜子内部编号
        /// </summary>
        public string InsideNO { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// 柜号
        /// </summary>
        public string ExternalNO { get; set; }

        /// <summary>
        /// 提单号
        /// </summary>
        public string TitleNO { get; set; }

        /// <summary>
        /// JOB NO
        /// </summary>
        public string JobNo { get; set; }

        /// <summary>
        /// 创建日期
        /// </summary>
        public string CreateDate { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public decimal? CTN { get; set; }

        /// <summary>
        /// 已卸件数
        /// </summary>
        public decimal? UnLoadingCTN { get; set; }

        /// <summary>
        /// 柜子已卸总件数
        /// </summary>
        public decimal? TotalUnLoadingCTN { get; set; }
    }
}
