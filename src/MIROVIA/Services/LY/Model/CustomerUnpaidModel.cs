using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class CustomerUnpaidModel : BaseModel
    {
        public long? CustomerId { get; set; }
        public string MonthRange { get; set; }
        public long? PortId { get; set; }
        public long? SalerId { get; set; }
        public long? ShippingMethodId { get; set; }
    }
}
