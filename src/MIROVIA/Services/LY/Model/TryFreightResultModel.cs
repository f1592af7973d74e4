/*
 * Carries one channel's trial freight result: channel and shipping-method details, the charge
 * breakdown, the formula text and display information. Freight and UnitPrice are non-nullable and
 * read 0 when unset. The other amounts, weights and fees are nullable, so a missing fee stays null
 * rather than zero. Several weight fields, SEQ and SURCHARGE are held as strings.
 */
using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 试算运费结果
    /// </summary>
    public class TryFreightResultModel
    {
        public string BillingMethod { get; set; }
        /// <summary>
        /// CalculationFormula and CalculationFormulaToShow are stored side by side, and nothing
        /// here keeps them in step with each other or with the amounts.
        /// </summary>
        public string CalculationFormula { get; set; }
        public string CalculationFormulaToShow { get; set; }
        public string ChannelEName { get; set; }
        public long? ChannelId { get; set; }
        public string ChannelName { get; set; }
        public string ChannelType { get; set; }
        public decimal? ChargeVolume { get; set; }
        public string Coin { get; set; }
        public string ContinuationWeight { get; set; }
        public decimal? Discount { get; set; }
        public decimal? EXTRALONGFEE { get; set; }
        public string FirstUnitWeight { get; set; }
        public string FirstWeight { get; set; }
        /// <summary>
        /// 运费
        /// </summary>
        public decimal Freight { get; set; }
        public string GoodsType { get; set; }
        public string IsOnLine { get; set; }
        public decimal? LimitWeight { get; set; }
        public string LineFeature { get; set; }
        public string MailLimit { get; set; }
        /// <summary>
        /// OVERWEIGHTFEE, PROCESSINGFEE and EXTRALONGFEE are nullable and separate from OtherFee
        /// and Tax, and nothing here adds them into TotalAmount.
        /// </summary>
        public decimal? OVERWEIGHTFEE { get; set; }
        public decimal? OtherFee { get; set; }
        public decimal? PROCESSINGFEE { get; set; }
        /// <summary>
        /// 港口ID
        /// </summary>
        public long? PortId { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        public string SEQ { get; set; }
        public string SURCHARGE { get; set; }
        public string ShippingChannelLogo { get; set; }
        public string ShippingMethodName { get; set; }
        public string Sysmbol { get; set; }
        public decimal? Tax { get; set; }
        public string Timeliness { get; set; }
        /// <summary>
        /// 总金额
        /// </summary>
        public decimal? TotalAmount { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal UnitPrice { get; set; }
        public string UnitWeight { get; set; }
        public decimal? VolumeWeight { get; set; }
    }
}
