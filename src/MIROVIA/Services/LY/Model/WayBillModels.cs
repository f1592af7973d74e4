/*
 * Groups a list of waybills under one set of customer, saler, channel and quality fields, and
 * holds data only.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 批量运单
    /// </summary>
    public class WayBillModels
    {
        public long? ChannelId { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        public string Quality { get; set; }
        /// <summary>
        /// 销售员ID
        /// </summary>
        public long? SalerId { get; set; }
        public string SalerName { get; set; }
        /// <summary>
        /// The sales channel pair sits beside ChannelId, and every field here is nullable or a
        /// reference with no default.
        /// </summary>
        public long? SalesChannelId { get; set; }
        public string SalesChannelName { get; set; }
        /// <summary>
        /// Holds WayBillModel items, not WayBillModelApi, and stays null unless a caller assigns
        /// it.
        /// </summary>
        public List<WayBillModel> wayBills { get; set; }
    }
}
