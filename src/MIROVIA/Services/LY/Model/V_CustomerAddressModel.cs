using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class V_CustomerAddressModel : BaseModel
    {
        public string Contact { get; set; }
        public long? CustomerId { get; set; }
        public string Tag { get; set; }
    }
}
