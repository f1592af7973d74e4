/*
 * Seven lowercase address and contact strings. None is initialized, so each stays null until
 * assigned; the class has no behavior.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class ConsigneeAddress
    {
        public string address1 { get; set; }
        public string city { get; set; }
        public string country { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string province { get; set; }
        public string zipCode { get; set; }
    }
}
