/*
 * Carries a freight calculation for a waybill: billing method and formula, charge and customer
 * volumes, cost-side volume, freight and unit prices, first and continuation weights, discount,
 * tax, extra fees, total, and a customer id.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单运费
    /// </summary>
    public class WayBillFeeModel
    {
        public string BillingMethod { get; set; }
        public string CalculationFormula { get; set; }
        public decimal? ChargeVolume { get; set; }
        /// <summary>
        /// FirstWeight and ContinuationWeight are strings, while FirstUnitWeight and UnitWeight are
        /// decimals, so readers get text and numbers side by side.
        /// </summary>
        public string ContinuationWeight { get; set; }
        public decimal? CostChargeVolume { get; set; }
        public decimal? CostFreight { get; set; }
        public decimal? CostUnitPrice { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        public decimal? CustomerVolume { get; set; }
        public decimal? Discount { get; set; }
        public decimal? EXTRALONGFEE { get; set; }
        public decimal? FirstUnitWeight { get; set; }
        public string FirstWeight { get; set; }
        /// <summary>
        /// 运费
        /// </summary>
        public decimal? Freight { get; set; }
        public decimal? OVERWEIGHTFEE { get; set; }
        public decimal? OtherFee { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// SURCHARGE is a string here, unlike the decimal? SURCHARGE in WayBillFeeDetailsModel and
        /// WayBillModel, so copying between them needs a conversion.
        /// </summary>
        public string SURCHARGE { get; set; }
        public decimal? Tax { get; set; }
        /// <summary>
        /// 总金额
        /// </summary>
        public decimal? TotalAmount { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal? UnitPrice { get; set; }
        public decimal? UnitWeight { get; set; }
        public decimal? VolumeWeight { get; set; }
        /// <summary>
        /// 处理费 is a decimal? property named with Chinese characters, which C# accepts as an
        /// identifier.
        /// </summary>
        public decimal? 处理费 { get; set; }
    }
}
