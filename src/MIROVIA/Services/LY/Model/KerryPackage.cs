/*
 * Holds package totals: an actual weight, a declared value with its currency string, a payment
 * method and a reference number.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class KerryPackage
    {
        public decimal? actual_weight { get; set; }
        public decimal? declared_value { get; set; }
        public string declared_value_currency { get; set; }
        public string payment_method { get; set; }
        public string reference_number { get; set; }
    }
}
