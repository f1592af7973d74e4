using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class AuditCouponModel
    {
        public int? AuditStatus { get; set; }
        public List<long> IdCollection { get; set; }
    }
}
