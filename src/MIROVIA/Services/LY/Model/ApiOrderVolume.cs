using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class ApiOrderVolume
    {
        public string bagNum { get; set; }
        public decimal? height { get; set; }
        public decimal? length { get; set; }
        public decimal? quantity { get; set; }
        public double? rweight { get; set; }
        public decimal? width { get; set; }
    }
}
