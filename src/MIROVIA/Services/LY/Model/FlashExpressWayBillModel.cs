using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class FlashExpressWayBillModel : BaseModel
    {
        public string Address { get; set; }
        public string City { get; set; }
        public string Consignees { get; set; }
        public decimal? Height { get; set; }
        public long? Id { get; set; }
        public decimal? Length { get; set; }
        public string PaymentMethod { get; set; }
        public string PaymentStatus { get; set; }
        public string Postcode { get; set; }
        public long? SalerId { get; set; }
        public string State { get; set; }
        public string SysmBOL { get; set; }
        public string Tel { get; set; }
        public decimal? TotalAmount { get; set; }
        public string TrackNo { get; set; }
        public decimal? Weight { get; set; }
        public decimal? Width { get; set; }
    }
}
