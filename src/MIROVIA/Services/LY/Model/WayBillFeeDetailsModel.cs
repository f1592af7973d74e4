/*
 * Holds the fee breakdown for one waybill: freight with its unit price and formula, a series of
 * surcharge and service fees, discounts and membership amounts, tax, totals and write-off, plus
 * the creator, company and customer it belongs to, and payment state. Each amount is a nullable
 * decimal, so a fee that was never set reads as null rather than zero, and any code summing them
 * must decide how to treat null. Dates mix types: CreateDate and SetFreightTime are strings while
 * PaymentDate is a DateTime?.
 */
using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单费用明细
    /// </summary>
    public class WayBillFeeDetailsModel
    {
        public decimal? ActualPayment { get; set; }
        public decimal? ChargeVolume { get; set; }
        public decimal? Coupon { get; set; }
        public decimal? CustomsClearanceFee { get; set; }
        public decimal? DeliveryCharge { get; set; }
        public decimal? EXTRALONGFEE { get; set; }
        public decimal? ExtrasAmount { get; set; }
        /// <summary>
        /// Formula is text stored beside the numbers; nothing here checks that it agrees with
        /// Freight or TotalAmount.
        /// </summary>
        public string Formula { get; set; }
        /// <summary>
        /// 运费
        /// </summary>
        public decimal? Freight { get; set; }
        public decimal? FumigationCost { get; set; }
        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }
        public decimal? InsuranceCost { get; set; }
        public decimal? OVERWEIGHTFEE { get; set; }
        public decimal? PackingCharge { get; set; }
        public decimal? PayCharge { get; set; }
        /// <summary>
        /// PaymentStatus sits beside the Y/N IsPay flag and PaymentDate further down; this class
        /// does not keep the three consistent.
        /// </summary>
        public string PaymentStatus { get; set; }
        public decimal? PreferentialAmount { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        public decimal? SST { get; set; }
        public decimal? SURCHARGE { get; set; }
        public decimal? SpecialOperationFee { get; set; }
        public decimal? SpecialOperationPrice { get; set; }
        public string SpecialOperationUnit { get; set; }
        public decimal? Tax { get; set; }
        /// <summary>
        /// 总金额
        /// </summary>
        public decimal? TotalAmount { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal? UnitPrice { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
        public decimal? WriteOffAmount { get; set; }
        public decimal? CalRadio { get; set; }
        public decimal? CostFreight { get; set; }
        /// <summary>
        /// ForkliftFee is decimal? here but long? in WayBillModel, so fractional values do not
        /// carry across unchanged.
        /// </summary>
        public decimal? ForkliftFee { get; set; }
        /// <summary>
        /// IsForbidMembership is a string flag, not a bool, read alongside MembershipAmount and
        /// MembershipDiscount.
        /// </summary>
        public string IsForbidMembership { get; set; }
        public decimal? MembershipAmount { get; set; }
        /// <summary>
        /// MembershipDiscount is decimal? here but int? in WayBillModel, so a value copied between
        /// them needs a conversion.
        /// </summary>
        public decimal? MembershipDiscount { get; set; }
        /// <summary>
        /// OverweightCount and OverweightPrice are stored next to OVERWEIGHTFEE; no product of them
        /// is computed in this class.
        /// </summary>
        public decimal? OverweightCount { get; set; }
        public decimal? OverweightPrice { get; set; }
        public string SetFreightTime { get; set; }
        public decimal? VolumeWeight { get; set; }
    
        /// <summary>
        /// 公司ID
        /// </summary>
        public long? CompanyId { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 客户类型
        /// </summary>
        public string CustomerType { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateDate { get; set; }
        /// <summary>
        /// 是否已付（Y/N）
        /// </summary>
        public string IsPay { get; set; }
        /// <summary>
        /// 付款日期
        /// </summary>
        public DateTime? PaymentDate { get; set; }
    }
}
