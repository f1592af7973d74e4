using System.Collections.Generic;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单（接口）
    /// </summary>
    public class WayBillModelApi
    {
        public decimal? ActualDeclaredValue { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }
        public string Area { get; set; }
        /// <summary>
        /// 城市
        /// </summary>
        public string City { get; set; }
        public long? CompanyId { get; set; }
        public string Consignees { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        public string DeclareName { get; set; }
        public string ExpressNo { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }
        public long? GoodsNatureId { get; set; }
        public string GoodsNatureNumber { get; set; }
        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }
        public decimal? InsuranceCost { get; set; }
        public string Marks { get; set; }
        public string OrderType { get; set; }
        public string PaymentMethod { get; set; }
        /// <summary>
        /// 港口ID
        /// </summary>
        public long? PortId { get; set; }
        public string PortNumber { get; set; }
        /// <summary>
        /// 邮编
        /// </summary>
        public string Postcode { get; set; }
        public decimal? Price { get; set; }
        /// <summary>
        /// 件数
        /// </summary>
        public int? QTY { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 渠道ID
        /// </summary>
        public long? ShippingChannelId { get; set; }
        public string ShippingChannelNumber { get; set; }
        /// <summary>
        /// 运输方式ID
        /// </summary>
        public long? ShippingMethodId { get; set; }
        /// <summary>
        /// 州属
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; }
        public decimal? TotalDeclaredValue { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
    
        /// <summary>
        /// 客户单号
        /// </summary>
        public string CustNumer { get; set; }
        /// <summary>
        /// 面单PDF
        /// </summary>
        public string PDF { get; set; }
        /// <summary>
        /// 快递
        /// </summary>
        public List<ExpressModel> ExpressModels { get; set; }
    }
}
