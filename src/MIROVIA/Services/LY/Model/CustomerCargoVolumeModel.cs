namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户货量表模型
    /// </summary>
    public class CustomerCargoVolumeModel : BaseModel
    {

        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }

        /// <summary>
        /// 客户编码
        /// </summary>
        public string CustomerNumber { get; set; }

        /// <summary>
        /// 渠道商
        /// </summary>
        public string CustomerUpperName { get; set; }

        /// <summary>
        /// 渠道编码
        /// </summary>
        public string CustomerUpperNumber { get; set; }

        /// <summary>
        /// 销售员ID
        /// </summary>
        public long? SalerId { get; set; }

        /// <summary>
        /// 销售员名称
        /// </summary>
        public string SalerName { get; set; }

        /// <summary>
        /// 渠道商ID
        /// </summary>
        public long? CustomerUpperId { get; set; }

        /// <summary>
        /// 建档人ID
        /// </summary>
        public long? CreaterId { get; set; }

        /// <summary>
        /// 建档人名称
        /// </summary>
        public string CreaterName { get; set; }

        /// <summary>
        /// 建档日期
        /// </summary>
        public string CreateDate { get; set; }

        /// <summary>
        /// 1月份客户货量
        /// </summary>
        public decimal JanuaryVolume { get; set; }

        /// <summary>
        /// 2月份客户货量
        /// </summary>
        public decimal FebruaryVolume { get; set; }

        /// <summary>
        /// 3月份客户货量
        /// </summary>
        public decimal MarchVolume { get; set; }

        /// <summary>
        /// 4月份客户货量
        /// </summary>
        public decimal AprilVolume { get; set; }

        /// <summary>
        /// 5月份客户货量
        /// </summary>
        public decimal MayVolume { get; set; }

        /// <summary>
        /// 6月份客户货量
        /// </summary>
        public decimal JuneVolume { get; set; }

        /// <summary>
        /// 7月份客户货量
        /// </summary>
        public decimal JulyVolume { get; set; }

        /// <summary>
        /// 8月份客户货量
        /// </summary>
        public decimal AugustVolume { get; set; }

        /// <summary>
        /// 9月份客户货量
        /// </summary>
        public decimal SeptemberVolume { get; set; }

        /// <summary>
        /// 10月份客户货量
        /// </summary>
        public decimal OctoberVolume { get; set; }

        /// <summary>
        /// 11月份客户货量
        /// </summary>
        public decimal NovemberVolume { get; set; }

        /// <summary>
        /// 12月份客户货量
        /// </summary>
        public decimal DecemberVolume { get; set; }

        /// <summary>
        /// 总货量
        /// </summary>
        public decimal TotalVolume { get; set; }

        /// <summary>
        /// 运输方式ID
        /// </summary>
        public long? ShippingMethodId { get; set; }

        /// <summary>
        /// 区( 境内-填国内分区; 境外-填目的地分区)
        /// </summary>
        public long? PortId { get; set; }

        /// <summary>
        /// 月份区间
        /// </summary>
        public string MonthRange { get; set; } = "计费月";
    }
}
