using System;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子运单材积信息
    /// </summary>
    public class ContainerWaybillVolumeInfo
    {
        /// <summary>
        /// 外部柜号
        /// </summary>
        public string ExternalNO { get; set; }

        /// <summary>
        /// 英文品名
        /// </summary>
        public string GoodsEnName { get; set; }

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
        /// 件数
        /// </summary>
        public int? PCS { get; set; }

        /// <summary>
        /// 图片路径
        /// </summary>
        public string Picture { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public int? QTY { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// 入库日期
        /// </summary>
        public DateTime? StorageDate { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public decimal? UnitPrice { get; set; }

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
