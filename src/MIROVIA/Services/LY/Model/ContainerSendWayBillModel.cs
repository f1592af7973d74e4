using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 装柜运单
    /// </summary>
    public class ContainerSendWayBillModel
    {
        /// <summary>
        /// CabinetTypeCode
        /// </summary>
        public string CabinetTypeCode { get; set; }
        /// <summary>
        /// CompanyAddr
        /// </summary>
        public string CompanyAddr { get; set; }
        /// <summary>
        /// CompanyEnName
        /// </summary>
        public string CompanyEnName { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public long? CompanyId { get; set; }
        /// <summary>
        /// CompanyLogo
        /// </summary>
        public string CompanyLogo { get; set; }
        /// <summary>
        /// CompanyName
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// CompanyTel
        /// </summary>
        public string CompanyTel { get; set; }
        /// <summary>
        /// 柜子ID
        /// </summary>
        public long? ContainerId { get; set; }
        /// <summary>
        /// CorporateName
        /// </summary>
        public decimal? CorporateName { get; set; }
        /// <summary>
        /// 币别
        /// </summary>
        public string CurrencyName { get; set; }
        /// <summary>
        /// CustomerAddress
        /// </summary>
        public string CustomerAddress { get; set; }
        /// <summary>
        /// CustomerContact
        /// </summary>
        public string CustomerContact { get; set; }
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
        /// CustomerTel
        /// </summary>
        public string CustomerTel { get; set; }
        /// <summary>
        /// CustomsClearanceFee
        /// </summary>
        public decimal? CustomsClearanceFee { get; set; }
        /// <summary>
        /// CustRemarks
        /// </summary>
        public string CustRemarks { get; set; }
        /// <summary>
        /// DeliveryNo
        /// </summary>
        public string DeliveryNo { get; set; }
        /// <summary>
        /// EstimatedArrivalDate
        /// </summary>
        public string EstimatedArrivalDate { get; set; }
        /// <summary>
        /// ExportDoDate
        /// </summary>
        public string ExportDoDate { get; set; }
        /// <summary>
        /// ExpressNo
        /// </summary>
        public string ExpressNo { get; set; }
        /// <summary>
        /// ExpressNos
        /// </summary>
        public string ExpressNos { get; set; }
        /// <summary>
        /// ExternalNO
        /// </summary>
        public string ExternalNO { get; set; }
        /// <summary>
        /// 运费
        /// </summary>
        public decimal? Freight { get; set; }
        /// <summary>
        /// FromPortNumber
        /// </summary>
        public string FromPortNumber { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// GoodsNatureName
        /// </summary>
        public string GoodsNatureName { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// ID集合，逗号分隔
        /// </summary>
        public string Ids { get; set; }
        /// <summary>
        /// ImageUrl
        /// </summary>
        public string ImageUrl { get; set; }
        /// <summary>
        /// 柜号（内部编号）
        /// </summary>
        public string InsideNO { get; set; }
        /// <summary>
        /// IsShow
        /// </summary>
        public string IsShow { get; set; }
        /// <summary>
        /// IsZG
        /// </summary>
        public string IsZG { get; set; }
        /// <summary>
        /// JobNo
        /// </summary>
        public string JobNo { get; set; }
        /// <summary>
        /// LadingNo
        /// </summary>
        public string LadingNo { get; set; }
        /// <summary>
        /// LicensePlate
        /// </summary>
        public string LicensePlate { get; set; }
        /// <summary>
        /// 装柜日期
        /// </summary>
        public string LoadingDate { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// OtherTotalCost
        /// </summary>
        public decimal? OtherTotalCost { get; set; }
        /// <summary>
        /// Pdf
        /// </summary>
        public string Pdf { get; set; }
        /// <summary>
        /// 目的港
        /// </summary>
        public string PortName { get; set; }
        /// <summary>
        /// PortNumber
        /// </summary>
        public string PortNumber { get; set; }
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
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 业务员ID
        /// </summary>
        public long? SalerId { get; set; }
        /// <summary>
        /// SerialNumber
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// ShipAddress
        /// </summary>
        public string ShipAddress { get; set; }
        /// <summary>
        /// 运输方式
        /// </summary>
        public string ShippingMethodName { get; set; }
        /// <summary>
        /// ShipToContact
        /// </summary>
        public string ShipToContact { get; set; }
        /// <summary>
        /// ShipToPostCode
        /// </summary>
        public string ShipToPostCode { get; set; }
        /// <summary>
        /// ShipToState
        /// </summary>
        public string ShipToState { get; set; }
        /// <summary>
        /// ShipToTel
        /// </summary>
        public string ShipToTel { get; set; }
        /// <summary>
        /// 入仓日期
        /// </summary>
        public string StorageDate { get; set; }
        /// <summary>
        /// 税费
        /// </summary>
        public decimal? Tax { get; set; }
        /// <summary>
        /// TitleNO
        /// </summary>
        public string TitleNO { get; set; }
        /// <summary>
        /// 总金额
        /// </summary>
        public decimal? TotalAmount { get; set; }
        /// <summary>
        /// UpdateRemarks
        /// </summary>
        public string UpdateRemarks { get; set; }
        /// <summary>
        /// 体积
        /// </summary>
        public decimal? Volume { get; set; }
        /// <summary>
        /// WayBillCollection
        /// </summary>
        public List<WayBillModel> WayBillCollection { get; set; }
        /// <summary>
        /// WaybillDate
        /// </summary>
        public DateTime? WaybillDate { get; set; }
        /// <summary>
        /// WayBillVolumeCollection
        /// </summary>
        public List<ContainerWayBillVolumeModel> WayBillVolumeCollection { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
        /// <summary>
        /// WriteOffStatus
        /// </summary>
        public string WriteOffStatus { get; set; }
        /// <summary>
        /// 订单类型
        /// </summary>
        public string OrderType { get; set; }
        /// <summary>
        /// 来源单号
        /// </summary>
        public string SourceNumber { get; set; }
        /// <summary>
        /// YH公司ID
        /// </summary>
        public long? YHCompanyId { get; set; }
    }
}
