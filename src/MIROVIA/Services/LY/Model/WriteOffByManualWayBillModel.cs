using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 手工核销的运单
    /// </summary>
    public class WriteOffByManualWayBillModel
    {
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
        /// <summary>
        /// WriteOffAmount
        /// </summary>
        public decimal? WriteOffAmount { get; set; }
    }
}
