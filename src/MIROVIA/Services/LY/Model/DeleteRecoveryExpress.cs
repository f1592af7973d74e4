using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class DeleteRecoveryExpress
    {

        public long? CustomerId { get; set; }
        public string CustomerNumber { get; set; }
        public DateTime? DeleteDate { get; set; }
        public long? DeleteUserId { get; set; }
        public string ExpressIdList { get; set; }
        public string ExpressNoList { get; set; }
        public DateTime? RemainTime { get; set; }
        public int? limit { get; set; }
        public int? page { get; set; }
    }
}
