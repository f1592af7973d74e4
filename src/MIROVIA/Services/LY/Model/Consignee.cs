/*
 * Seven consignee strings for name, contact and address, each named in snake_case with a
 * consignee_ prefix. None is initialized, so any field may be null.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class Consignee
    {

        public string consignee_city { get; set; }
        public string consignee_email { get; set; }
        public string consignee_name { get; set; }
        public string consignee_postcode { get; set; }
        public string consignee_province { get; set; }
        public string consignee_street { get; set; }
        public string consignee_telephone { get; set; }
    }
}
