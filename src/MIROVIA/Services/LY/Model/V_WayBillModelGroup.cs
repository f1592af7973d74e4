using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class V_WayBillModelGroup : BaseModel
    {
        public string City { get; set; }
        public long? CustomerId { get; set; }
        public string EndDate { get; set; }
        public string GoodsNatureIds { get; set; }
    }
}
