using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class SummaryDeliveryNotieModel
    {

        public string All { get; set; }
        public string CheckIn { get; set; }
        public string CheckOut { get; set; }
        public string Delivered { get; set; }
        public string Incoming { get; set; }
        public string OutForDelivery { get; set; }
    }
}
