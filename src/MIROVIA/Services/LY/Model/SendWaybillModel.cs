using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送运单模型（发票/装箱单导出）
    /// </summary>
    public class SendWaybillModel
    {
        /// <summary>
        /// 申报价值
        /// </summary>
        public decimal? ActualDeclaredValue { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }

        /// <summary>
        /// 船名航次
        /// </summary>
        public string CMHC { get; set; }

        /// <summary>
        /// ClearanceWayName
        /// </summary>
        public string ClearanceWayName { get; set; }

        /// <summary>
        /// 公司ID
        /// </summary>
        public long? CompanyId { get; set; }

        /// <summary>
        /// CompanyLogo
        /// </summary>
        public string CompanyLogo { get; set; }

        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// 收件人
        /// </summary>
        public string Consignees { get; set; }

        /// <summary>
        /// 柜子ID
        /// </summary>
        public long? ContainerId { get; set; }

        /// <summary>
        /// 币种编码
        /// </summary>
        public string CurrencyNumber { get; set; }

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
        /// CustomsClearanceFee
        /// </summary>
        public decimal? CustomsClearanceFee { get; set; }

        /// <summary>
        /// DELIVERYEXPRESSNO
        /// </summary>
        public string DELIVERYEXPRESSNO { get; set; }

        /// <summary>
        /// DeclareCollection
        /// </summary>
        public List<WayBillDeclareModel> DeclareCollection { get; set; }

        /// <summary>
        /// 申报品名
        /// </summary>
        public string DeclareName { get; set; }

        /// <summary>
        /// DeclareQTY
        /// </summary>
        public int? DeclareQTY { get; set; }

        /// <summary>
        /// DeliveryNo
        /// </summary>
        public string DeliveryNo { get; set; }

        /// <summary>
        /// DestinationPort
        /// </summary>
        public string DestinationPort { get; set; }

        /// <summary>
        /// DischargePort
        /// </summary>
        public string DischargePort { get; set; }

        /// <summary>
        /// DparturePort
        /// </summary>
        public string DparturePort { get; set; }

        /// <summary>
        /// 外部柜号
        /// </summary>
        public string ExternalNO { get; set; }

        /// <summary>
        /// 运费
        /// </summary>
        public decimal? Freight { get; set; }

        /// <summary>
        /// FromPortEName
        /// </summary>
        public string FromPortEName { get; set; }

        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }

        /// <summary>
        /// 高
        /// </summary>
        public string Height { get; set; }

        /// <summary>
        /// 柜号
        /// </summary>
        public string InsideNO { get; set; }

        /// <summary>
        /// 发票号
        /// </summary>
        public string InvoiceNo { get; set; }

        /// <summary>
        /// IsSeparateCustomsClearance
        /// </summary>
        public string IsSeparateCustomsClearance { get; set; }

        /// <summary>
        /// IsShow
        /// </summary>
        public int? IsShow { get; set; }

        /// <summary>
        /// 长
        /// </summary>
        public string Length { get; set; }

        /// <summary>
        /// 装柜日期
        /// </summary>
        public string LoadingDate { get; set; }

        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }

        /// <summary>
        /// 运单号
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// OtherFee
        /// </summary>
        public decimal? OtherFee { get; set; }

        /// <summary>
        /// OutQTY
        /// </summary>
        public int? OutQTY { get; set; }

        /// <summary>
        /// PackagingTypeName
        /// </summary>
        public string PackagingTypeName { get; set; }

        /// <summary>
        /// PortOfLoading
        /// </summary>
        public string PortOfLoading { get; set; }

        /// <summary>
        /// 邮编
        /// </summary>
        public string Postcode { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public decimal? Price { get; set; }

        /// <summary>
        /// QGFSysbol
        /// </summary>
        public string QGFSysbol { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public int? QTY { get; set; }

        /// <summary>
        /// ReceivableInfos
        /// </summary>
        public List<V_ReceivableInfoModel> ReceivableInfos { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// SSTAmount
        /// </summary>
        public decimal? SSTAmount { get; set; }

        /// <summary>
        /// 序号
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// ShipAddress
        /// </summary>
        public string ShipAddress { get; set; }

        /// <summary>
        /// ShipCompanyName
        /// </summary>
        public string ShipCompanyName { get; set; }

        /// <summary>
        /// ShipToAddr
        /// </summary>
        public string ShipToAddr { get; set; }

        /// <summary>
        /// ShipToTel
        /// </summary>
        public string ShipToTel { get; set; }

        /// <summary>
        /// ShippingMarksNumber
        /// </summary>
        public string ShippingMarksNumber { get; set; }

        /// <summary>
        /// 开船日期
        /// </summary>
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// 州
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// 税费
        /// </summary>
        public decimal? Tax { get; set; }

        /// <summary>
        /// TaxRate
        /// </summary>
        public decimal? TaxRate { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; }

        /// <summary>
        /// UEN
        /// </summary>
        public string UEN { get; set; }

        /// <summary>
        /// UENCOMPANY
        /// </summary>
        public string UENCOMPANY { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public decimal? UnitPrice { get; set; }

        /// <summary>
        /// 单件重量
        /// </summary>
        public decimal? UnitWeight { get; set; }

        /// <summary>
        /// 体积
        /// </summary>
        public decimal? Volume { get; set; }

        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WaybillId { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }

        /// <summary>
        /// 宽
        /// </summary>
        public string Width { get; set; }

        /// <summary>
        /// XFSYFSysbol
        /// </summary>
        public string XFSYFSysbol { get; set; }

        /// <summary>
        /// YDAmount
        /// </summary>
        public decimal? YDAmount { get; set; }

        /// <summary>
        /// YFSysbol
        /// </summary>
        public string YFSysbol { get; set; }

        /// <summary>
        /// 计费体积
        /// </summary>
        public decimal? ChargeVolume { get; set; }

        /// <summary>
        /// 城市
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// ConfirmVolume
        /// </summary>
        public decimal? ConfirmVolume { get; set; }

        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime? CreateDate { get; set; }

        /// <summary>
        /// CustNumer
        /// </summary>
        public string CustNumer { get; set; }

        /// <summary>
        /// ExShelfNO
        /// </summary>
        public string ExShelfNO { get; set; }

        /// <summary>
        /// ExStorageDate
        /// </summary>
        public string ExStorageDate { get; set; }

        /// <summary>
        /// 快递单号
        /// </summary>
        public string ExpressNo { get; set; }

        /// <summary>
        /// GoodsNatureName
        /// </summary>
        public string GoodsNatureName { get; set; }

        /// <summary>
        /// LuTeStockName
        /// </summary>
        public string LuTeStockName { get; set; }

        /// <summary>
        /// Manufacturer
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        /// PickerName
        /// </summary>
        public string PickerName { get; set; }

        /// <summary>
        /// 图片路径
        /// </summary>
        public string Picture { get; set; }

        /// <summary>
        /// 港口
        /// </summary>
        public string PortName { get; set; }

        /// <summary>
        /// PsRemarks
        /// </summary>
        public string PsRemarks { get; set; }

        /// <summary>
        /// QGAmount
        /// </summary>
        public decimal? QGAmount { get; set; }

        /// <summary>
        /// QTY_V
        /// </summary>
        public int? QTY_V { get; set; }

        /// <summary>
        /// Quality
        /// </summary>
        public string Quality { get; set; }

        /// <summary>
        /// SalerName
        /// </summary>
        public string SalerName { get; set; }

        /// <summary>
        /// ShelfNO
        /// </summary>
        public string ShelfNO { get; set; }

        /// <summary>
        /// ShippingChannelName
        /// </summary>
        public string ShippingChannelName { get; set; }

        /// <summary>
        /// ShippingMethodName
        /// </summary>
        public string ShippingMethodName { get; set; }

        /// <summary>
        /// Size
        /// </summary>
        public string Size { get; set; }

        /// <summary>
        /// StockName
        /// </summary>
        public string StockName { get; set; }

        /// <summary>
        /// 入库日期
        /// </summary>
        public string StorageDate { get; set; }

        /// <summary>
        /// Unit
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// VolumeInfos
        /// </summary>
        public List<WayBillVolumeModel> VolumeInfos { get; set; }

        /// <summary>
        /// WayBillRemarks
        /// </summary>
        public string WayBillRemarks { get; set; }
    }
}
