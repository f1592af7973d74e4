using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 销售数据统计
    /// </summary>
    public class StatisticsSaleDataModel
    {
        public string DatePeriod1 { get; set; }
        public string DatePeriod2 { get; set; }
        public long? SaleId { get; set; }
        public DateTime? CreateDate { get; set; }
        public string DeliveryWaybill { get; set; }
        public string NewCustomer { get; set; }
        public string NewForecast { get; set; }
        public string NewWarehousingExpress { get; set; }
        public string NewWaybill { get; set; }
    }
}
