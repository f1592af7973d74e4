/*
 * Holds one party's name, company, phone and address fields, including a country code.
 * KerryOrderModel uses it for both the sender and the receiver.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class KerryWayBillSender
    {
        public string address { get; set; }
        public string city { get; set; }
        public string company { get; set; }
        public string country_code { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string post_code { get; set; }
        public string province { get; set; }
    }
}
