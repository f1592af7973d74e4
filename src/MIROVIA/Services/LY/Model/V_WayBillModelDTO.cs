using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单（对外）
    /// </summary>
    public class V_WayBillModelDTO
    {
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 城市
        /// </summary>
        public string City { get; set; }
        public string Consignees { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateDate { get; set; }
        public string CustRemarks { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        public string CustomerNumber { get; set; }
        public long? EndDeliveryId { get; set; }
        public string EstimatedArrivalDate { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }
        public long? GoodsNatureId { get; set; }
        public string GoodsNatureName { get; set; }
        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 内部单号
        /// </summary>
        public string InsideNO { get; set; }
        public string LoadingDate { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string Number { get; set; }
        public string OrderStatus { get; set; }
        public DateTime? PackedDate { get; set; }
        /// <summary>
        /// 港口ID
        /// </summary>
        public long? PortId { get; set; }
        public string PortName { get; set; }
        /// <summary>
        /// 邮编
        /// </summary>
        public string Postcode { get; set; }
        /// <summary>
        /// 件数
        /// </summary>
        public decimal? QTY { get; set; }
        /// <summary>
        /// 渠道ID
        /// </summary>
        public long? ShippingChannelId { get; set; }
        public string ShippingChannelName { get; set; }
        /// <summary>
        /// 运输方式ID
        /// </summary>
        public long? ShippingMethodId { get; set; }
        public string ShippingMethodName { get; set; }
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// 州属
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        public string StorageDate { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; }
        public string TrackNo { get; set; }
        /// <summary>
        /// 体积
        /// </summary>
        public decimal? Volume { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
        public string customerid { get; set; }
        public List<WayBillExpressModel> expresscollection { get; set; }
        public List<WayBillExpenseDetailsModel> feecollection { get; set; }
        public List<WayBillVolumeModel> volumecollection { get; set; }
    }
}
