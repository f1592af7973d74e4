using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 箱唛标签数据
    /// </summary>
    public class HY_LABELModel2
    {
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 运单号
        /// </summary>
        public string WayBillNumber { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 唛头行
        /// </summary>
        public string ShippingMarks { get; set; }
        /// <summary>
        /// 运输方式行
        /// </summary>
        public string ShippingMethodName { get; set; }
        /// <summary>
        /// 收货人
        /// </summary>
        public string ShipToContact { get; set; }
        /// <summary>
        /// 是否默认目的港
        /// </summary>
        public bool? IsDefault { get; set; }
        /// <summary>
        /// 收货地址
        /// </summary>
        public string ShipToAddress { get; set; }
        /// <summary>
        /// 电话与邮编行
        /// </summary>
        public string ShipToTel { get; set; }
        /// <summary>
        /// 件数行
        /// </summary>
        public string Volume { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// 国家
        /// </summary>
        public string CountryCode { get; set; }
        /// <summary>
        /// 件数
        /// </summary>
        public int? Qty { get; set; }
        /// <summary>
        /// 预报件数
        /// </summary>
        public decimal? ForecastQTY { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Mark { get; set; }
        /// <summary>
        /// 目的港简码
        /// </summary>
        public string ShortNumber { get; set; }
        /// <summary>
        /// 渠道名称
        /// </summary>
        public string ShippingChannelName { get; set; }
        /// <summary>
        /// 派送单号
        /// </summary>
        public string DELIVERYEXPRESSNO { get; set; }
        /// <summary>
        /// 入库日期
        /// </summary>
        public string StorageDate { get; set; }
        /// <summary>
        /// 仓库
        /// </summary>
        public string StockName { get; set; }
        /// <summary>
        /// 业务员代码
        /// </summary>
        public string SalesCode { get; set; }
        /// <summary>
        /// 目的港
        /// </summary>
        public string PortName { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
        /// <summary>
        /// 客户单号
        /// </summary>
        public string CustomerNumber { get; set; }
        /// <summary>
        /// 客户备注
        /// </summary>
        public string CustRemarks { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public string CustomerCode { get; set; }
    }
}
