using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class CustomerCouponModel
    {
        public string BegDate { get; set; }
        public string CouponCode { get; set; }
        public long? CouponId { get; set; }
        public long? CreaterId { get; set; }
        public long? CustomerId { get; set; }
        public string EndDate { get; set; }
        public string IsDisable { get; set; }
    }
}
