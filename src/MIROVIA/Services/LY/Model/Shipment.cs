/*
 * Pairs a tracking number with a language string; plain data only.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class Shipment
    {
        public string language { get; set; }
        public string tracking_number { get; set; }
    }
}
