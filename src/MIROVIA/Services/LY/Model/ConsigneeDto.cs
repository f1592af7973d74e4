/*
 * Five string fields with no logic; ComoneModel holds one as its consigneeDto property.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class ConsigneeDto
    {
        public string address { get; set; }
        public string company { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string postcode { get; set; }
    }
}
