using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户报表
    /// </summary>
    public class CustomerReportModel
    {

        /// <summary>
        /// 余额
        /// </summary>
        public decimal? BalanceAmount { get; set; }
        /// <summary>
        /// 代码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 国家名称
        /// </summary>
        public string CountryName { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime? CreateDate { get; set; }
        /// <summary>
        /// 在库包裹数
        /// </summary>
        public string ExpressInWarehouse { get; set; }
        public decimal? FLAmount { get; set; }
        public string FSTAR { get; set; }
        /// <summary>
        /// 首单距今天数
        /// </summary>
        public string FirstOrderDuration { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 末单距今天数
        /// </summary>
        public string LastOrderDuration { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 订单数
        /// </summary>
        public int? OrderCount { get; set; }
        /// <summary>
        /// 推荐客户数
        /// </summary>
        public int? ReferrCount { get; set; }
        /// <summary>
        /// 推荐人
        /// </summary>
        public string ReferrerName { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 业务员
        /// </summary>
        public string SaleerName { get; set; }
        /// <summary>
        /// 发货频率
        /// </summary>
        public string SendingFrequency { get; set; }
        /// <summary>
        /// 累计消费
        /// </summary>
        public decimal? TotalConsume { get; set; }
        /// <summary>
        /// 累计体积
        /// </summary>
        public decimal? TotalVolume { get; set; }
    }
}
