using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 统计报表（按日）
    /// </summary>
    public class StatisticalReportModel
    {

        public DateTime? CreateDate { get; set; }
        public string DeliveryWaybill { get; set; }
        public string NewCustomer { get; set; }
        public string NewForecast { get; set; }
        public string NewWarehousingExpress { get; set; }
        public string NewWaybill { get; set; }
    }
}
