using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单（视图）
    /// </summary>
    public class V_WayBillModel : BaseModel
    {
        /// <summary>
        /// AccountPeriod
        /// </summary>
        public string AccountPeriod { get; set; }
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
        /// BaseCurrencyAmountTotal
        /// </summary>
        public decimal? BaseCurrencyAmountTotal { get; set; }
        /// <summary>
        /// BatchMarks
        /// </summary>
        public string BatchMarks { get; set; }
        /// <summary>
        /// BeatingFrameCharge
        /// </summary>
        public decimal? BeatingFrameCharge { get; set; }
        /// <summary>
        /// BillId
        /// </summary>
        public string BillId { get; set; }
        /// <summary>
        /// BillRemarks
        /// </summary>
        public string BillRemarks { get; set; }
        /// <summary>
        /// CabinetType
        /// </summary>
        public string CabinetType { get; set; }
        /// <summary>
        /// CabinetTypeName
        /// </summary>
        public string CabinetTypeName { get; set; }
        /// <summary>
        /// CalRadio
        /// </summary>
        public decimal? CalRadio { get; set; }
        /// <summary>
        /// ChannelSupplierId
        /// </summary>
        public long? ChannelSupplierId { get; set; }
        /// <summary>
        /// ChannelSupplierNumber
        /// </summary>
        public string ChannelSupplierNumber { get; set; }
        /// <summary>
        /// ChargeQuantity
        /// </summary>
        public decimal? ChargeQuantity { get; set; }
        /// <summary>
        /// ChargeVolume
        /// </summary>
        public string ChargeVolume { get; set; }
        /// <summary>
        /// 城市
        /// </summary>
        public string City { get; set; }
        /// <summary>
        /// ClearanceWay
        /// </summary>
        public string ClearanceWay { get; set; }
        /// <summary>
        /// CMHC
        /// </summary>
        public string CMHC { get; set; }
        /// <summary>
        /// 公司
        /// </summary>
        public string Company { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public long? CompanyId { get; set; }
        /// <summary>
        /// CompanyIds
        /// </summary>
        public string CompanyIds { get; set; }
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
        /// ContainerCollection
        /// </summary>
        public List<WayBillContainerModel> ContainerCollection { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public string CreateDate { get; set; }
        /// <summary>
        /// 币别ID
        /// </summary>
        public string CurrencyId { get; set; }
        /// <summary>
        /// 币别
        /// </summary>
        public string CurrencyName { get; set; }
        /// <summary>
        /// CurrencyNumber
        /// </summary>
        public string CurrencyNumber { get; set; }
        /// <summary>
        /// CustNumer
        /// </summary>
        public string CustNumer { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public string CustomerId { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public string CustomerNumber { get; set; }
        /// <summary>
        /// CustomerServiceName
        /// </summary>
        public string CustomerServiceName { get; set; }
        /// <summary>
        /// CustomerVolume
        /// </summary>
        public string CustomerVolume { get; set; }
        /// <summary>
        /// CustomsClearanceFee
        /// </summary>
        public decimal? CustomsClearanceFee { get; set; }
        /// <summary>
        /// CustRemarks
        /// </summary>
        public string CustRemarks { get; set; }
        /// <summary>
        /// CVolumeCollection
        /// </summary>
        public List<WayBillVolumeModel> CVolumeCollection { get; set; }
        /// <summary>
        /// DeclareCollection
        /// </summary>
        public List<WayBillDeclareModel> DeclareCollection { get; set; }
        /// <summary>
        /// DeliveryCharge
        /// </summary>
        public decimal? DeliveryCharge { get; set; }
        /// <summary>
        /// DeliveryCompanyId
        /// </summary>
        public long? DeliveryCompanyId { get; set; }
        /// <summary>
        /// 派送日期
        /// </summary>
        public string DeliveryDate { get; set; }
        /// <summary>
        /// DELIVERYEXPRESSNO
        /// </summary>
        public string DELIVERYEXPRESSNO { get; set; }
        /// <summary>
        /// DestinationPortId
        /// </summary>
        public long? DestinationPortId { get; set; }
        /// <summary>
        /// EndDeliveryId
        /// </summary>
        public long? EndDeliveryId { get; set; }
        /// <summary>
        /// EstimatedArrivalDate
        /// </summary>
        public string EstimatedArrivalDate { get; set; }
        /// <summary>
        /// ExportType
        /// </summary>
        public string ExportType { get; set; }
        /// <summary>
        /// ExpressCollection
        /// </summary>
        public List<WayBillExpressModel> ExpressCollection { get; set; }
        /// <summary>
        /// ExpressDetailsCollection
        /// </summary>
        public List<ExpressModel> ExpressDetailsCollection { get; set; }
        /// <summary>
        /// ExpressNo
        /// </summary>
        public string ExpressNo { get; set; }
        /// <summary>
        /// ExternalNO
        /// </summary>
        public string ExternalNO { get; set; }
        /// <summary>
        /// ExtrasAmount
        /// </summary>
        public decimal? ExtrasAmount { get; set; }
        /// <summary>
        /// FeeCollection
        /// </summary>
        public List<WayBillExpenseDetailsModel> FeeCollection { get; set; }
        /// <summary>
        /// Formula
        /// </summary>
        public string Formula { get; set; }
        /// <summary>
        /// 运费
        /// </summary>
        public decimal? Freight { get; set; }
        /// <summary>
        /// FumigationCost
        /// </summary>
        public decimal? FumigationCost { get; set; }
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
        /// GoodsNatureName
        /// </summary>
        public string GoodsNatureName { get; set; }
        /// <summary>
        /// GoodsNatureNumber
        /// </summary>
        public string GoodsNatureNumber { get; set; }
        /// <summary>
        /// 高
        /// </summary>
        public decimal? Height { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// ID集合，逗号分隔
        /// </summary>
        public string Ids { get; set; }
        /// <summary>
        /// 柜号（内部编号）
        /// </summary>
        public string InsideNO { get; set; }
        /// <summary>
        /// InsuranceCost
        /// </summary>
        public decimal? InsuranceCost { get; set; }
        /// <summary>
        /// IsComplete
        /// </summary>
        public string IsComplete { get; set; }
        /// <summary>
        /// IsGroup
        /// </summary>
        public string IsGroup { get; set; }
        /// <summary>
        /// IsPayment_D
        /// </summary>
        public string IsPayment_D { get; set; }
        /// <summary>
        /// LadingNo
        /// </summary>
        public string LadingNo { get; set; }
        /// <summary>
        /// LatestTrack
        /// </summary>
        public string LatestTrack { get; set; }
        /// <summary>
        /// 长
        /// </summary>
        public decimal? Length { get; set; }
        /// <summary>
        /// 装柜日期
        /// </summary>
        public string LoadingDate { get; set; }
        /// <summary>
        /// lstNumber
        /// </summary>
        public string lstNumber { get; set; }
        /// <summary>
        /// LuTeStockName
        /// </summary>
        public string LuTeStockName { get; set; }
        /// <summary>
        /// MarkList
        /// </summary>
        public List<string> MarkList { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// OrderId
        /// </summary>
        public string OrderId { get; set; }
        /// <summary>
        /// OrderType
        /// </summary>
        public string OrderType { get; set; }
        /// <summary>
        /// OtherTotalCost
        /// </summary>
        public decimal? OtherTotalCost { get; set; }
        /// <summary>
        /// PackedDate
        /// </summary>
        public DateTime? PackedDate { get; set; }
        /// <summary>
        /// PackingCharge
        /// </summary>
        public decimal? PackingCharge { get; set; }
        /// <summary>
        /// PayCharge
        /// </summary>
        public decimal? PayCharge { get; set; }
        /// <summary>
        /// PaymentDate
        /// </summary>
        public DateTime? PaymentDate { get; set; }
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
        /// platform
        /// </summary>
        public string platform { get; set; }
        /// <summary>
        /// 目的港ID
        /// </summary>
        public long? PortId { get; set; }
        /// <summary>
        /// 目的港
        /// </summary>
        public string PortName { get; set; }
        /// <summary>
        /// PortNumber
        /// </summary>
        public string PortNumber { get; set; }
        /// <summary>
        /// PortRemark
        /// </summary>
        public string PortRemark { get; set; }
        /// <summary>
        /// 邮编
        /// </summary>
        public string Postcode { get; set; }
        /// <summary>
        /// PSWCDate
        /// </summary>
        public DateTime? PSWCDate { get; set; }
        /// <summary>
        /// 件数
        /// </summary>
        public int? QTY { get; set; }
        /// <summary>
        /// ReceivableList
        /// </summary>
        public List<ReceivableInfoModel> ReceivableList { get; set; }
        /// <summary>
        /// ReceveCompany
        /// </summary>
        public string ReceveCompany { get; set; }
        /// <summary>
        /// ReciveRemarks
        /// </summary>
        public string ReciveRemarks { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 业务员ID
        /// </summary>
        public long? SalerId { get; set; }
        /// <summary>
        /// 业务员
        /// </summary>
        public string SalerName { get; set; }
        /// <summary>
        /// ScanCount
        /// </summary>
        public int? ScanCount { get; set; }
        /// <summary>
        /// ShipCompany
        /// </summary>
        public string ShipCompany { get; set; }
        /// <summary>
        /// ShipmentId
        /// </summary>
        public long? ShipmentId { get; set; }
        /// <summary>
        /// ShipmentName
        /// </summary>
        public string ShipmentName { get; set; }
        /// <summary>
        /// 渠道ID
        /// </summary>
        public long? ShippingChannelId { get; set; }
        /// <summary>
        /// 渠道
        /// </summary>
        public string ShippingChannelName { get; set; }
        /// <summary>
        /// ShippingChannelNumber
        /// </summary>
        public string ShippingChannelNumber { get; set; }
        /// <summary>
        /// 运输方式ID
        /// </summary>
        public long? ShippingMethodId { get; set; }
        /// <summary>
        /// 运输方式
        /// </summary>
        public string ShippingMethodName { get; set; }
        /// <summary>
        /// ShippingMethodNumber
        /// </summary>
        public string ShippingMethodNumber { get; set; }
        /// <summary>
        /// SignForCollection
        /// </summary>
        public List<SignForModel> SignForCollection { get; set; }
        /// <summary>
        /// Size
        /// </summary>
        public string Size { get; set; }
        /// <summary>
        /// SortField
        /// </summary>
        public string SortField { get; set; }
        /// <summary>
        /// SpecialOperationFee
        /// </summary>
        public decimal? SpecialOperationFee { get; set; }
        /// <summary>
        /// SST
        /// </summary>
        public decimal? SST { get; set; }
        /// <summary>
        /// StartDate
        /// </summary>
        public DateTime? StartDate { get; set; }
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
        public int? STOCKID { get; set; }
        /// <summary>
        /// 仓库
        /// </summary>
        public string STOCKNAME { get; set; }
        /// <summary>
        /// 入仓日期
        /// </summary>
        public string StorageDate { get; set; }
        /// <summary>
        /// StorageName
        /// </summary>
        public string StorageName { get; set; }
        /// <summary>
        /// SubOrderCollection
        /// </summary>
        public List<WayBillSubOrderModel> SubOrderCollection { get; set; }
        /// <summary>
        /// Supplier
        /// </summary>
        public string Supplier { get; set; }
        /// <summary>
        /// SupplierCode
        /// </summary>
        public string SupplierCode { get; set; }
        /// <summary>
        /// SupportTrackCollection
        /// </summary>
        public List<V_SupportTrackModel> SupportTrackCollection { get; set; }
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
        /// TotalQty
        /// </summary>
        public decimal? TotalQty { get; set; }
        /// <summary>
        /// TotalVolume
        /// </summary>
        public decimal? TotalVolume { get; set; }
        /// <summary>
        /// TotalWeight
        /// </summary>
        public decimal? TotalWeight { get; set; }
        /// <summary>
        /// TrackEstimatedArrivalDate
        /// </summary>
        public string TrackEstimatedArrivalDate { get; set; }
        /// <summary>
        /// 跟踪号
        /// </summary>
        public string TrackNo { get; set; }
        /// <summary>
        /// TrackStartDate
        /// </summary>
        public string TrackStartDate { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public string UnitPrice { get; set; }
        /// <summary>
        /// UnpackingDate
        /// </summary>
        public string UnpackingDate { get; set; }
        /// <summary>
        /// UnReceiveAmount
        /// </summary>
        public decimal? UnReceiveAmount { get; set; }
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
        /// VVolume
        /// </summary>
        public decimal? VVolume { get; set; }
        /// <summary>
        /// WaybillAdress
        /// </summary>
        public string WaybillAdress { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
        /// <summary>
        /// 宽
        /// </summary>
        public decimal? Width { get; set; }
        /// <summary>
        /// WriteOffStatus
        /// </summary>
        public string WriteOffStatus { get; set; }
        /// <summary>
        /// WWeight
        /// </summary>
        public decimal? WWeight { get; set; }
        /// <summary>
        /// WxGroupName
        /// </summary>
        public string WxGroupName { get; set; }
        /// <summary>
        /// BillingMethod
        /// </summary>
        public string BillingMethod { get; set; }

        /// <summary>
        /// COMPANYADDRESS
        /// </summary>
        public string COMPANYADDRESS { get; set; }

        /// <summary>
        /// COMPANYWEBSITE
        /// </summary>
        public string COMPANYWEBSITE { get; set; }

        /// <summary>
        /// CompanyRemarks
        /// </summary>
        public string CompanyRemarks { get; set; }

        /// <summary>
        /// CustServiceId
        /// </summary>
        public long? CustServiceId { get; set; }
        /// <summary>
        /// Difference
        /// </summary>
        public string Difference { get; set; }

        /// <summary>
        /// ExpenseAmount
        /// </summary>
        public decimal? ExpenseAmount { get; set; }

        /// <summary>
        /// ExpenseTypeName
        /// </summary>
        public string ExpenseTypeName { get; set; }

        /// <summary>
        /// ExpressNoFindWillWay
        /// </summary>
        public string ExpressNoFindWillWay { get; set; }
        /// <summary>
        /// FeeTotal
        /// </summary>
        public decimal? FeeTotal { get; set; }

        /// <summary>
        /// 发票号
        /// </summary>
        public string InvoiceNo { get; set; }

        /// <summary>
        /// Omnipotent
        /// </summary>
        public string Omnipotent { get; set; }
        /// <summary>
        /// PreferentialAmount
        /// </summary>
        public decimal? PreferentialAmount { get; set; }

        /// <summary>
        /// PsRemarks
        /// </summary>
        public string PsRemarks { get; set; }

        /// <summary>
        /// SalesTal
        /// </summary>
        public string SalesTal { get; set; }

        /// <summary>
        /// ShelfNO
        /// </summary>
        public string ShelfNO { get; set; }
        /// <summary>
        /// ShipmentPortName
        /// </summary>
        public string ShipmentPortName { get; set; }

        /// <summary>
        /// SysmBOL
        /// </summary>
        public string SysmBOL { get; set; }

        /// <summary>
        /// TVolume
        /// </summary>
        public decimal? TVolume { get; set; }

        /// <summary>
        /// TWeight
        /// </summary>
        public decimal? TWeight { get; set; }

        /// <summary>
        /// TotalDeclaredValue
        /// </summary>
        public decimal? TotalDeclaredValue { get; set; }
        /// <summary>
        /// ExportIoDate
        /// </summary>
        public DateTime? ExportIoDate { get; set; }
    }
}
