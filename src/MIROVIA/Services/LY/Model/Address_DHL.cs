using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class Address_DHL
    {
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string city { get; set; }
        public string country { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string postCode { get; set; }
        public int? state { get; set; }
    }
}
