/*
 * Holds one postal address as eight string properties with lower-case, underscore names; the class
 * has no methods, defaults or validation.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class Address
    {
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string address_type { get; set; }
        public string area { get; set; }
        public string city { get; set; }
        public string country { get; set; }
        public string postcode { get; set; }
        public string state { get; set; }
    }
}
