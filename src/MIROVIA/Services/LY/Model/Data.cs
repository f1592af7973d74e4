/*
 * Wraps one Shipment in the lowercase shipment property, null until assigned.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class Data
    {
        public Shipment shipment { get; set; }
    }
}
