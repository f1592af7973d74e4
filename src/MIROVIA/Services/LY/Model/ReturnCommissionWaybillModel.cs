using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class ReturnCommissionWaybillModel : BaseModel
    {
        public string ReturnCommissionStatus { get; set; }
    }
}
