/*
 * Carries one per-order result: awb_no, status and reason, each kept as a plain string.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class JTCreateOrderDetailResponseModel
    {
        public string awb_no { get; set; }
        public string reason { get; set; }
        public string status { get; set; }
    }
}
