using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单拣货
    /// </summary>
    public class WaybillPickingModel
    {
        /// <summary>
        /// ActualDeclaredValue
        /// </summary>
        public decimal? ActualDeclaredValue { get; set; }
        /// <summary>
        /// ArrivalTime
        /// </summary>
        public DateTime? ArrivalTime { get; set; }
        /// <summary>
        /// Cartons
        /// </summary>
        public int? Cartons { get; set; }
        /// <summary>
        /// CompanyName
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime? CreateDate { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public string CustomerNumber { get; set; }
        /// <summary>
        /// ExpressBag
        /// </summary>
        public int? ExpressBag { get; set; }
        /// <summary>
        /// ExpressCollection
        /// </summary>
        public List<WayBillExpressModel> ExpressCollection { get; set; }
        /// <summary>
        /// GroupId
        /// </summary>
        public string GroupId { get; set; }
        /// <summary>
        /// GroupName
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// GroupNumber
        /// </summary>
        public string GroupNumber { get; set; }
        /// <summary>
        /// IsInsurance
        /// </summary>
        public int? IsInsurance { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 目的港
        /// </summary>
        public string PortName { get; set; }
        /// <summary>
        /// 邮编
        /// </summary>
        public string Postcode { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 业务员
        /// </summary>
        public string SalerName { get; set; }
        /// <summary>
        /// 渠道
        /// </summary>
        public string ShippingChannelName { get; set; }
        /// <summary>
        /// ValueAddedServices
        /// </summary>
        public int? ValueAddedServices { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
        /// <summary>
        /// WovenBags
        /// </summary>
        public int? WovenBags { get; set; }
        /// <summary>
        /// Id
        /// </summary>
        public long? Id { get; set; }
    }
}
