using System;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子交接单模型
    /// </summary>
    public class ContainerHandoverListModel
    {
        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime? CreateDate { get; set; }

        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }

        /// <summary>
        /// 高
        /// </summary>
        public decimal? Height { get; set; }

        /// <summary>
        /// IsFullVolume
        /// </summary>
        public string IsFullVolume { get; set; }

        /// <summary>
        /// 长
        /// </summary>
        public decimal? Length { get; set; }

        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public int? PCS { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public int? QTY { get; set; }

        /// <summary>
        /// 序号
        /// </summary>
        public int? Seq { get; set; }

        /// <summary>
        /// 体积
        /// </summary>
        public decimal? Volume { get; set; }

        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }

        /// <summary>
        /// 宽
        /// </summary>
        public decimal? Width { get; set; }
    }
}
