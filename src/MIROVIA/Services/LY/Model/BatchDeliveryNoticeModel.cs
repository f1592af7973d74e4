using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class BatchDeliveryNoticeModel
    {

        public string DONOCollection { get; set; }
        public long? DeliveryCompanyId { get; set; }
        public long? DriverId { get; set; }
        public string IdCollection { get; set; }
        public int? State { get; set; }
    }
}
