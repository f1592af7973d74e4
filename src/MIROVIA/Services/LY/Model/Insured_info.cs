/*
 * Holds an insured_name and an integer addtion_ratio.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class Insured_info
    {
        public int? addtion_ratio { get; set; }
        public string insured_name { get; set; }
    }
}
