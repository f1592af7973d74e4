using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class V_InvitedCustomersModel : BaseModel
    {
        public string ids { get; set; }
    }
}
