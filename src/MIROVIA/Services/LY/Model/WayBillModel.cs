using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单
    /// </summary>
    public class WayBillModel : BaseModel
    {
        /// <summary>
        /// ActualDeclaredValue
        /// </summary>
        public decimal? ActualDeclaredValue { get; set; }
        /// <summary>
        /// ActualPayment
        /// </summary>
        public decimal? ActualPayment { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// Area
        /// </summary>
        public string Area { get; set; }
        /// <summary>
        /// BatchWaybillImageCollection
        /// </summary>
        public List<BatchWaybillImage> BatchWaybillImageCollection { get; set; }
        /// <summary>
        /// BillRemarks
        /// </summary>
        public string BillRemarks { get; set; }
        /// <summary>
        /// CabinetType
        /// </summary>
        public string CabinetType { get; set; }
        /// <summary>
        /// CalculationFormula
        /// </summary>
        public string CalculationFormula { get; set; }
        /// <summary>
        /// CalRadio
        /// </summary>
        public decimal? CalRadio { get; set; }
        /// <summary>
        /// ChannelAccount
        /// </summary>
        public string ChannelAccount { get; set; }
        /// <summary>
        /// ChannelRemark
        /// </summary>
        public string ChannelRemark { get; set; }
        /// <summary>
        /// ChannelSupplierId
        /// </summary>
        public long? ChannelSupplierId { get; set; }
        /// <summary>
        /// ChargeVolume
        /// </summary>
        public decimal? ChargeVolume { get; set; }
        /// <summary>
        /// 城市
        /// </summary>
        public string City { get; set; }
        /// <summary>
        /// ClearanceWay
        /// </summary>
        public string ClearanceWay { get; set; }
        /// <summary>
        /// CombineNO
        /// </summary>
        public string CombineNO { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public long? CompanyId { get; set; }
        /// <summary>
        /// CompanyName
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// ConfirmVolume
        /// </summary>
        public decimal? ConfirmVolume { get; set; }
        /// <summary>
        /// ConfirmWeight
        /// </summary>
        public decimal? ConfirmWeight { get; set; }
        /// <summary>
        /// 收货人
        /// </summary>
        public string Consignees { get; set; }
        /// <summary>
        /// CostFreight
        /// </summary>
        public decimal? CostFreight { get; set; }
        /// <summary>
        /// Coupon
        /// </summary>
        public decimal? Coupon { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public string CreateDate { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 币别ID
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// 币别
        /// </summary>
        public string CurrencyName { get; set; }
        /// <summary>
        /// CustNumer
        /// </summary>
        public string CustNumer { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// CustomerVolume
        /// </summary>
        public decimal? CustomerVolume { get; set; }
        /// <summary>
        /// CustomsClearanceCollection
        /// </summary>
        public List<CustomsClearanceModel> CustomsClearanceCollection { get; set; }
        /// <summary>
        /// CustomsClearanceFee
        /// </summary>
        public decimal? CustomsClearanceFee { get; set; }
        /// <summary>
        /// CustRemarks
        /// </summary>
        public string CustRemarks { get; set; }
        /// <summary>
        /// CustServiceId
        /// </summary>
        public long? CustServiceId { get; set; }
        /// <summary>
        /// DeclareCollection
        /// </summary>
        public List<WayBillDeclareModel> DeclareCollection { get; set; }
        /// <summary>
        /// DeliveryCharge
        /// </summary>
        public decimal? DeliveryCharge { get; set; }
        /// <summary>
        /// DELIVERYEXPRESSNO
        /// </summary>
        public string DELIVERYEXPRESSNO { get; set; }
        /// <summary>
        /// DestinationPortId
        /// </summary>
        public long? DestinationPortId { get; set; }
        /// <summary>
        /// ExpressCollection
        /// </summary>
        public List<WayBillExpressModel> ExpressCollection { get; set; }
        /// <summary>
        /// EXTRALONGFEE
        /// </summary>
        public decimal? EXTRALONGFEE { get; set; }
        /// <summary>
        /// ExtrasAmount
        /// </summary>
        public decimal? ExtrasAmount { get; set; }
        /// <summary>
        /// FeatureId
        /// </summary>
        public long? FeatureId { get; set; }
        /// <summary>
        /// FeeId
        /// </summary>
        public long? FeeId { get; set; }
        /// <summary>
        /// ForkliftFee
        /// </summary>
        public long? ForkliftFee { get; set; }
        /// <summary>
        /// 运费
        /// </summary>
        public decimal? Freight { get; set; }
        /// <summary>
        /// FumigationCost
        /// </summary>
        public decimal? FumigationCost { get; set; }
        /// <summary>
        /// Girth
        /// </summary>
        public decimal? Girth { get; set; }
        /// <summary>
        /// GoodsEnName
        /// </summary>
        public string GoodsEnName { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// GoodsNatureId
        /// </summary>
        public long? GoodsNatureId { get; set; }
        /// <summary>
        /// GroupId
        /// </summary>
        public long? GroupId { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// IdList
        /// </summary>
        public List<long?> IdList { get; set; }
        /// <summary>
        /// ids
        /// </summary>
        public string ids { get; set; }
        /// <summary>
        /// Img
        /// </summary>
        public string Img { get; set; }
        /// <summary>
        /// InsuranceCost
        /// </summary>
        public decimal? InsuranceCost { get; set; }
        /// <summary>
        /// IsCombine
        /// </summary>
        public string IsCombine { get; set; }
        /// <summary>
        /// IsComplete
        /// </summary>
        public string IsComplete { get; set; }
        /// <summary>
        /// IsForbidMembership
        /// </summary>
        public string IsForbidMembership { get; set; }
        /// <summary>
        /// IsInsurance
        /// </summary>
        public string IsInsurance { get; set; }
        /// <summary>
        /// IsSaveAddress
        /// </summary>
        public string IsSaveAddress { get; set; }
        /// <summary>
        /// IsSeparateCustomsClearance
        /// </summary>
        public string IsSeparateCustomsClearance { get; set; }
        /// <summary>
        /// IsTax
        /// </summary>
        public string IsTax { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }
        /// <summary>
        /// MaterialQuality
        /// </summary>
        public string MaterialQuality { get; set; }
        /// <summary>
        /// MembershipAmount
        /// </summary>
        public decimal? MembershipAmount { get; set; }
        /// <summary>
        /// MembershipDiscount
        /// </summary>
        public int? MembershipDiscount { get; set; }
        /// <summary>
        /// 修改人ID
        /// </summary>
        public long? ModifierId { get; set; }
        /// <summary>
        /// 修改日期
        /// </summary>
        public string ModifyDate { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// OrderType
        /// </summary>
        public string OrderType { get; set; }
        /// <summary>
        /// OverweightCount
        /// </summary>
        public decimal? OverweightCount { get; set; }
        /// <summary>
        /// OVERWEIGHTFEE
        /// </summary>
        public decimal? OVERWEIGHTFEE { get; set; }
        /// <summary>
        /// OverweightPrice
        /// </summary>
        public decimal? OverweightPrice { get; set; }
        /// <summary>
        /// PackedDate
        /// </summary>
        public string PackedDate { get; set; }
        /// <summary>
        /// PackingCharge
        /// </summary>
        public decimal? PackingCharge { get; set; }
        /// <summary>
        /// PayCharge
        /// </summary>
        public decimal? PayCharge { get; set; }
        /// <summary>
        /// PaymentMethod
        /// </summary>
        public string PaymentMethod { get; set; }
        /// <summary>
        /// PaymentStatus
        /// </summary>
        public string PaymentStatus { get; set; }
        /// <summary>
        /// PhotoCollection
        /// </summary>
        public List<WaybillPhotoModel> PhotoCollection { get; set; }
        /// <summary>
        /// 目的港ID
        /// </summary>
        public long? PortId { get; set; }
        /// <summary>
        /// 目的港
        /// </summary>
        public string PortName { get; set; }
        /// <summary>
        /// 邮编
        /// </summary>
        public string Postcode { get; set; }
        /// <summary>
        /// PreferentialAmount
        /// </summary>
        public decimal? PreferentialAmount { get; set; }
        /// <summary>
        /// PsRemarks
        /// </summary>
        public string PsRemarks { get; set; }
        /// <summary>
        /// 件数
        /// </summary>
        public int? QTY { get; set; }
        /// <summary>
        /// ReceveCompany
        /// </summary>
        public string ReceveCompany { get; set; }
        /// <summary>
        /// ReferenceNumber
        /// </summary>
        public string ReferenceNumber { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 业务员ID
        /// </summary>
        public long? SalerId { get; set; }
        /// <summary>
        /// SEQ
        /// </summary>
        public string SEQ { get; set; }
        /// <summary>
        /// ShippingChannelEName
        /// </summary>
        public string ShippingChannelEName { get; set; }
        /// <summary>
        /// 渠道ID
        /// </summary>
        public long? ShippingChannelId { get; set; }
        /// <summary>
        /// ShippingChannelNumber
        /// </summary>
        public string ShippingChannelNumber { get; set; }
        /// <summary>
        /// SHIPPINGIDS
        /// </summary>
        public string SHIPPINGIDS { get; set; }
        /// <summary>
        /// 运输方式ID
        /// </summary>
        public long? ShippingMethodId { get; set; }
        /// <summary>
        /// SignForCollection
        /// </summary>
        public List<WaybillPhotoModel> SignForCollection { get; set; }
        /// <summary>
        /// SpecialOperationFee
        /// </summary>
        public decimal? SpecialOperationFee { get; set; }
        /// <summary>
        /// SpecialOperationPrice
        /// </summary>
        public decimal? SpecialOperationPrice { get; set; }
        /// <summary>
        /// SpecialOperationUnit
        /// </summary>
        public string SpecialOperationUnit { get; set; }
        /// <summary>
        /// SplitWaybillId
        /// </summary>
        public long? SplitWaybillId { get; set; }
        /// <summary>
        /// SST
        /// </summary>
        public decimal? SST { get; set; }
        /// <summary>
        /// 州/省
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public long? STOCKID { get; set; }
        /// <summary>
        /// 入仓日期
        /// </summary>
        public string StorageDate { get; set; }
        /// <summary>
        /// Supplier
        /// </summary>
        public string Supplier { get; set; }
        /// <summary>
        /// SupplierCode
        /// </summary>
        public string SupplierCode { get; set; }
        /// <summary>
        /// SURCHARGE
        /// </summary>
        public decimal? SURCHARGE { get; set; }
        /// <summary>
        /// TailMileNo
        /// </summary>
        public string TailMileNo { get; set; }
        /// <summary>
        /// 税费
        /// </summary>
        public decimal? Tax { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; }
        /// <summary>
        /// 总金额
        /// </summary>
        public decimal? TotalAmount { get; set; }
        /// <summary>
        /// TotalDeclaredValue
        /// </summary>
        public decimal? TotalDeclaredValue { get; set; }
        /// <summary>
        /// TrackNO
        /// </summary>
        public string TrackNO { get; set; }
        /// <summary>
        /// type
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal? UnitPrice { get; set; }
        /// <summary>
        /// 体积
        /// </summary>
        public decimal? Volume { get; set; }
        /// <summary>
        /// VolumeCollection
        /// </summary>
        public List<WayBillVolumeModel> VolumeCollection { get; set; }
        /// <summary>
        /// VolumeWeight
        /// </summary>
        public decimal? VolumeWeight { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
        /// <summary>
        /// ZoneId
        /// </summary>
        public long? ZoneId { get; set; }
        /// <summary>
        /// JOB NO
        /// </summary>
        public string JobNo { get; set; }
        /// <summary>
        /// 申报名称
        /// </summary>
        public string DeclareName { get; set; }
        /// <summary>
        /// 快递单号
        /// </summary>
        public string ExpressNo { get; set; }
        /// 是否直发订单（1是）
        /// </summary>
        public string IsNowDelivery { get; set; }
        /// <summary>
        /// LUTESTOCKName
        /// </summary>
        public string LUTESTOCKName { get; set; }

        /// <summary>
        /// 序号
        /// </summary>
        public decimal? SerialNumber { get; set; }
        /// DELIVERYEXPRESSCOMPANY
        /// </summary>
        public string DELIVERYEXPRESSCOMPANY { get; set; }
        /// <summary>
        /// MATERIALQUALITYID
        /// </summary>
        public long? MATERIALQUALITYID { get; set; }
        /// <summary>
        /// PACKAGINGTYPEID
        /// </summary>
        public long? PACKAGINGTYPEID { get; set; }
        /// <summary>
        /// ShelfNO
        /// </summary>
        public string ShelfNO { get; set; }
        /// <summary>
        /// 快递项号
        /// </summary>
        public string ExpressItemNumber { get; set; }
        /// <summary>
        /// 材质
        /// </summary>
        public string Quality { get; set; }
    }
}
