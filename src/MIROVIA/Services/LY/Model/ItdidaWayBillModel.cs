/*
 * Extends V_WayBillModel with channel and email fields.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class ItdidaWayBillModel : V_WayBillModel
    {
        public string ChannelAccount { get; set; }
        public string ChannelNumber { get; set; }
        public string ChannelRemark { get; set; }
        public string ChannelSupplierRemark { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// The new modifier hides the base members of the same name, so code typed as
        /// V_WayBillModel reads the base values, not these.
        /// </summary>
        public new DateTime? EstimatedArrivalDate { get; set; }
        public new decimal? QTY { get; set; }
    }
}
