/*
 * Groups one order: item lines, a package, a service and two parties. Receiver and sender share
 * the KerryWayBillSender type.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class KerryOrderModel
    {
        public List<KerryWayBillInvoices> items { get; set; }
        public KerryPackage package { get; set; }
        public KerryWayBillSender receiver { get; set; }
        public KerryWayBillSender sender { get; set; }
        public KerryService service { get; set; }
    }
}
