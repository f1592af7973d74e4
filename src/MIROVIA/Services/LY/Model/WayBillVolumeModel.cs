using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单体积明细
    /// </summary>
    public class WayBillVolumeModel
    {
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// CWGoodsName
        /// </summary>
        public string CWGoodsName { get; set; }
        /// <summary>
        /// CWQTY
        /// </summary>
        public decimal? CWQTY { get; set; }
        /// <summary>
        /// CWVolume
        /// </summary>
        public decimal? CWVolume { get; set; }
        /// <summary>
        /// ExpressNumber
        /// </summary>
        public string ExpressNumber { get; set; }
        /// <summary>
        /// GoodsEnName
        /// </summary>
        public string GoodsEnName { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// Goodsnature
        /// </summary>
        public long? Goodsnature { get; set; }
        /// <summary>
        /// 高
        /// </summary>
        public decimal? Height { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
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
        /// PackagingId
        /// </summary>
        public long? PackagingId { get; set; }
        /// <summary>
        /// PCS
        /// </summary>
        public int? PCS { get; set; }
        /// <summary>
        /// Picture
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
        /// UnitWeight
        /// </summary>
        public decimal? UnitWeight { get; set; }
        /// <summary>
        /// 体积
        /// </summary>
        public decimal? Volume { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
        /// <summary>
        /// WayBillNumber
        /// </summary>
        public string WayBillNumber { get; set; }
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
