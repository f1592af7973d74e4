using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单导出
    /// </summary>
    public class WayBillExportModel : BaseModel
    {
        /// <summary>
        /// ActualDeclaredValue
        /// </summary>
        public decimal? ActualDeclaredValue { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 城市
        /// </summary>
        public string City { get; set; }
        /// <summary>
        /// ClearanceWay
        /// </summary>
        public string ClearanceWay { get; set; }
        /// <summary>
        /// 收货人
        /// </summary>
        public string Consignees { get; set; }
        /// <summary>
        /// 币别
        /// </summary>
        public string CurrencyName { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// 柜号（内部编号）
        /// </summary>
        public string InsideNO { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// OrderDate
        /// </summary>
        public string OrderDate { get; set; }
        /// <summary>
        /// OrderState
        /// </summary>
        public string OrderState { get; set; }
        /// <summary>
        /// PackageDate
        /// </summary>
        public string PackageDate { get; set; }
        /// <summary>
        /// PayState
        /// </summary>
        public string PayState { get; set; }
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
        /// 件数
        /// </summary>
        public int? QTY { get; set; }
        /// <summary>
        /// Shipper
        /// </summary>
        public string Shipper { get; set; }
        /// <summary>
        /// ShipperTel
        /// </summary>
        public string ShipperTel { get; set; }
        /// <summary>
        /// 渠道
        /// </summary>
        public string ShippingChannelName { get; set; }
        /// <summary>
        /// 运输方式
        /// </summary>
        public string ShippingMethodName { get; set; }
        /// <summary>
        /// 州/省
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; }
        /// <summary>
        /// WaybillHeight
        /// </summary>
        public decimal? WaybillHeight { get; set; }
        /// <summary>
        /// WaybillLength
        /// </summary>
        public decimal? WaybillLength { get; set; }
        /// <summary>
        /// WaybillWeight
        /// </summary>
        public decimal? WaybillWeight { get; set; }
        /// <summary>
        /// WaybillWidth
        /// </summary>
        public decimal? WaybillWidth { get; set; }
    }
}
