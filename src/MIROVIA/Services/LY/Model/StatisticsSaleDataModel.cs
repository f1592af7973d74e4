using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 销售数据统计
    /// </summary>
    public class StatisticsSaleDataModel
    {
        /// <summary>
        /// 日期段一
        /// </summary>
        public string DatePeriod1 { get; set; }
        /// <summary>
        /// 日期段二
        /// </summary>
        public string DatePeriod2 { get; set; }
        /// <summary>
        /// 业务员ID
        /// </summary>
        public long? SaleId { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime? CreateDate { get; set; }
        /// <summary>
        /// 派送运单数
        /// </summary>
        public string DeliveryWaybill { get; set; }
        /// <summary>
        /// 新增客户数
        /// </summary>
        public string NewCustomer { get; set; }
        /// <summary>
        /// 新增预报数
        /// </summary>
        public string NewForecast { get; set; }
        /// <summary>
        /// 新入库包裹数
        /// </summary>
        public string NewWarehousingExpress { get; set; }
        /// <summary>
        /// 新增运单数
        /// </summary>
        public string NewWaybill { get; set; }
    }
}
