using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 大管家运单推送
    /// </summary>
    public class DaGuanJiaWayBillPush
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
        /// 收货人
        /// </summary>
        public string Consignees { get; set; }
        /// <summary>
        /// CustNumer
        /// </summary>
        public string CustNumer { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// GoodsNatureNumber
        /// </summary>
        public string GoodsNatureNumber { get; set; }
        /// <summary>
        /// PDF
        /// </summary>
        public string PDF { get; set; }
        /// <summary>
        /// PortNumber
        /// </summary>
        public string PortNumber { get; set; }
        /// <summary>
        /// 邮编
        /// </summary>
        public string Postcode { get; set; }
        /// <summary>
        /// Qty
        /// </summary>
        public int? Qty { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// ShippingChannelNumber
        /// </summary>
        public string ShippingChannelNumber { get; set; }
        /// <summary>
        /// 州/省
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; }
        /// <summary>
        /// Token
        /// </summary>
        public string Token { get; set; }
    }
}
