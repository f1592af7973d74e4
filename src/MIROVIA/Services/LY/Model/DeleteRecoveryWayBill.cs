using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class DeleteRecoveryWayBill
    {

        public string CustomerNumber { get; set; }
        public DateTime? DeleteDate { get; set; }
        public long? DeleteUserId { get; set; }
        public string WaybillIdList { get; set; }
        public string WaybillMarksList { get; set; }
        public string WaybillNumberList { get; set; }
        public int? limit { get; set; }
        public int? page { get; set; }
    }
}
