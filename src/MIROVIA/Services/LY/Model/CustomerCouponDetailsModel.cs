using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class CustomerCouponDetailsModel
    {
        public string ChannelIds { get; set; }
        public string ChannelType { get; set; }
        public decimal? CouponAmount { get; set; }
        public long? CurrencyId { get; set; }
        public long? CustomerId { get; set; }
        public decimal? LimitAmount { get; set; }
        public string Status { get; set; }
        public long? WaybillId { get; set; }
        public string platform { get; set; }
    }
}
