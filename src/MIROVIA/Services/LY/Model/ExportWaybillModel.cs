using System;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单导出模型
    /// </summary>
    public class ExportWaybillModel
    {
        /// <summary>
        /// ExpressNos
        /// </summary>
        public string ExpressNos { get; set; }

        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }

        /// <summary>
        /// 高
        /// </summary>
        public decimal? Height { get; set; }

        /// <summary>
        /// 柜号
        /// </summary>
        public string InsideNO { get; set; }

        /// <summary>
        /// 长
        /// </summary>
        public decimal? Length { get; set; }

        /// <summary>
        /// 装柜日期
        /// </summary>
        public DateTime? LoadingDate { get; set; }

        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }

        /// <summary>
        /// 运单号
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public int? QTY { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// TotleWeight
        /// </summary>
        public decimal? TotleWeight { get; set; }

        /// <summary>
        /// 跟踪号
        /// </summary>
        public string TrackNo { get; set; }

        /// <summary>
        /// 体积
        /// </summary>
        public decimal? Volume { get; set; }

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
