using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 可瑞小包面单数据
    /// </summary>
    public class KECHySmallLABELModel
    {
        /// <summary>
        /// 跟踪号
        /// </summary>
        public string TrackNo { get; set; }
        /// <summary>
        /// 运单号
        /// </summary>
        public string WayBillNumber { get; set; }
        /// <summary>
        /// 收货人
        /// </summary>
        public string ShipToContact { get; set; }
        /// <summary>
        /// 目的国
        /// </summary>
        public string PortName { get; set; }
        /// <summary>
        /// 实际申报价值
        /// </summary>
        public decimal? ActualDeclaredValue { get; set; }
        /// <summary>
        /// 收货地址
        /// </summary>
        public string ShipToAddress { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
        /// <summary>
        /// 公司简称
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// 收货城市
        /// </summary>
        public string ShipToCity { get; set; }
        /// <summary>
        /// 收货州/省
        /// </summary>
        public string ShipToState { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public string CustomerNumber { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 收货邮编
        /// </summary>
        public string ShipToPostCode { get; set; }
        /// <summary>
        /// 收货电话
        /// </summary>
        public string ShipToTel { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 供应商账号
        /// </summary>
        public string AccountSupplier { get; set; }
        /// <summary>
        /// 供应商渠道名
        /// </summary>
        public string NameSupplier { get; set; }
        /// <summary>
        /// 渠道名称
        /// </summary>
        public string NameChannel { get; set; }
        /// <summary>
        /// 渠道编码
        /// </summary>
        public string NumberChannel { get; set; }
        /// <summary>
        /// 申报价值
        /// </summary>
        public decimal? DeclareValue { get; set; }
        /// <summary>
        /// 件数
        /// </summary>
        public decimal? Qty { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string NumberSupplier { get; set; }
        /// <summary>
        /// 公司Logo
        /// </summary>
        public string CompanyLogo { get; set; }
        /// <summary>
        /// 到付金额
        /// </summary>
        public decimal? PayCharge { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string ShippingMarks { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// 付款方式
        /// </summary>
        public string PayMentMethod { get; set; }
        /// <summary>
        /// 实付金额
        /// </summary>
        public decimal? ActualPayment { get; set; }
        /// <summary>
        /// 子单
        /// </summary>
        public List<WayBillSubOrderModel> SubOrderCollection { get; set; }
    }
}
