using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class SuNiaoReturnModel
    {
        public string data { get; set; }
        public string retMsg { get; set; }
        public string success { get; set; }
    }
}
