using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class KerryOrderModel
    {
        public string items { get; set; }
        public KerryPackage package { get; set; }
        public KerryWayBillSender receiver { get; set; }
        public string sender { get; set; }
        public KerryService service { get; set; }
    }
}
