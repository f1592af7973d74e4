using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class ReceiptDeliveryModel
    {

        public decimal? Amount { get; set; }
        public string AmountRange { get; set; }
        public int? AuditStatus { get; set; }
        public DateTime? BegEndDate { get; set; }
        public int? CancelStatus { get; set; }
        public long? CurrencyId { get; set; }
        public long? DeliveryId { get; set; }
        public string FormNO { get; set; }
        public long? Id { get; set; }
        public string Keywords { get; set; }
        public string platform { get; set; }
    }
}
