/*
 * Describes one package line of an API order: bag number, dimensions and weights as double, with a
 * decimal quantity.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class ApiOrderVolume
    {
        public string bagNum { get; set; }
        public double? height { get; set; }
        public double? length { get; set; }
        public decimal? quantity { get; set; }
        public double? rweight { get; set; }
        public double? width { get; set; }
    }
}
