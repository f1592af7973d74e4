using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class PortInfoModel
    {

        public int? ForbidStatus { get; set; }
        public string IdList { get; set; }
    }
}
