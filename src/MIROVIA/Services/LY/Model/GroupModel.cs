using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 拼团
    /// </summary>
    public class GroupModel : BaseModel
    {
        public string Addr { get; set; }
        public string Area { get; set; }
        public DateTime? BegDate { get; set; }
        public long? ChannelSupplierId { get; set; }
        /// <summary>
        /// 城市
        /// </summary>
        public string City { get; set; }
        public string Contact { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        public DateTime? EndDate { get; set; }
        public List<WayBillExpressModel> ExpressCollection { get; set; }
        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }
        public List<long> IdCollection { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// 港口ID
        /// </summary>
        public long? PortId { get; set; }
        /// <summary>
        /// 邮编
        /// </summary>
        public string Postcode { get; set; }
        /// <summary>
        /// 件数
        /// </summary>
        public int? QTY { get; set; }
        /// <summary>
        /// 销售员ID
        /// </summary>
        public long? SalerId { get; set; }
        /// <summary>
        /// 渠道ID
        /// </summary>
        public long? ShippingChannelId { get; set; }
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
        /// <summary>
        /// 体积
        /// </summary>
        public decimal? Volume { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
        public string WayBillNumbers { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
    }
}
