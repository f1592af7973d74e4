using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class DistributionDeliveryModel
    {

        public DateTime? BegEndDate { get; set; }
        public string FormNO { get; set; }
        public string IsDistribution { get; set; }
        public string Keywords { get; set; }
        public int? Status { get; set; }
    }
}
