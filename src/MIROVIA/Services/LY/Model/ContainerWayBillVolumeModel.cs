using System;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子运单材积模型
    /// </summary>
    public class ContainerWayBillVolumeModel
    {
        /// <summary>
        /// BillingMethod
        /// </summary>
        public string BillingMethod { get; set; }

        /// <summary>
        /// 计费体积
        /// </summary>
        public decimal? ChargeVolume { get; set; }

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
        /// 入库日期
        /// </summary>
        public DateTime? StorageDate { get; set; }

        /// <summary>
        /// StorageLocation
        /// </summary>
        public string StorageLocation { get; set; }

        /// <summary>
        /// TVolume
        /// </summary>
        public decimal? TVolume { get; set; }

        /// <summary>
        /// TWeight
        /// </summary>
        public decimal? TWeight { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public decimal? UnitPrice { get; set; }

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

        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// CompanyEnName
        /// </summary>
        public string CompanyEnName { get; set; }

        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public int? PCS { get; set; }

        /// <summary>
        /// Phone
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// 单件重量
        /// </summary>
        public decimal? UnitWeight { get; set; }

        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
        /// <summary>
        /// 币种编码
        /// </summary>
        public string CurrencyNumber { get; set; }

        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }
    }
}
