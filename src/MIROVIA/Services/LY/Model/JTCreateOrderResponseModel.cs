/*
 * Holds a reply with a success value kept as text and a list of JTCreateOrderDetailResponseModel
 * entries.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class JTCreateOrderResponseModel
    {
        public List<JTCreateOrderDetailResponseModel> details { get; set; }
        public string success { get; set; }
    }
}
