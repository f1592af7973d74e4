using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class Root
    {
        public string body { get; set; }
        public string message { get; set; }
        public string result_code { get; set; }
    }
}
