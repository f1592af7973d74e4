/*
 * Bundles a token, a user number, an optional logo flag and a list of FBWayBillData entries.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class FBPush
    {
        public bool? Logo { get; set; }
        public string Token { get; set; }
        public string UserNo { get; set; }
        public List<FBWayBillData> WayBillData { get; set; }
    }
}
