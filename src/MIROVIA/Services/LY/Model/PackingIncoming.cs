namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 入仓装箱模型
    /// </summary>
    public class PackingIncoming
    {
        /// <summary>
        /// 区域
        /// </summary>
        public string Area { get; set; }

        /// <summary>
        /// Marking
        /// </summary>
        public string Marking { get; set; }

        /// <summary>
        /// ReferenceNo
        /// </summary>
        public string ReferenceNo { get; set; }

        /// <summary>
        /// ContainerNo
        /// </summary>
        public string ContainerNo { get; set; }

        /// <summary>
        /// Cust
        /// </summary>
        public string Cust { get; set; }

        /// <summary>
        /// KGS
        /// </summary>
        public decimal? KGS { get; set; }

        /// <summary>
        /// M3
        /// </summary>
        public decimal? M3 { get; set; }

        /// <summary>
        /// PC
        /// </summary>
        public string PC { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public int? Qty { get; set; }

        /// <summary>
        /// Remark
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 州
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// StickerNo
        /// </summary>
        public string StickerNo { get; set; }
    }
}
