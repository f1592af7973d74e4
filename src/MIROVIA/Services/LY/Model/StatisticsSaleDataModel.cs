using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class StatisticsSaleDataModel
    {
        public string DatePeriod1 { get; set; }
        public string DatePeriod2 { get; set; }
        public long? SaleId { get; set; }
    }
}
