namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子卸柜运单
    /// </summary>
    public class CabinetWaybillModel
    {
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }

        /// <summary>
        /// 柜号
        /// </summary>
        public string ContainerNo { get; set; }

        /// <summary>
        /// 运单号
        /// </summary>
        public string DONO { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public long? CTN { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// 卸柜明细行ID
        /// </summary>
        public long? CabinetLineId { get; set; }
    }
}
