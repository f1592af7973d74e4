/*
 * Extends V_WayBillModel with branch, sorting-code, supplier-name, token and modifier fields, so
 * it carries every base member plus these six.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class JunChuanWayBillModel : V_WayBillModel
    {
        public string AssignedBranch { get; set; }
        public string ChannelSupplierName { get; set; }
        public long? ModifierId { get; set; }
        public string PrimarySortingCode { get; set; }
        public string SecondarySortingCode { get; set; }
        public string Token { get; set; }
    }
}
