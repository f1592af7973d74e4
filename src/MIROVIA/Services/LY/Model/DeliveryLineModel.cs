/*
 * Extends BaseModel with a delivery route's ids, status and money fields; each amount is a
 * nullable decimal, and nothing here computes any of them.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送路线
    /// </summary>
    public class DeliveryLineModel : BaseModel
    {
        public decimal? AdvanceCharge { get; set; }
        public long? DriverId { get; set; }
        public long? Id { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
        public string Number { get; set; }
        public decimal? OtherExpenses { get; set; }
        public string PickUpTime { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Set on its own; nothing here sums UnitPrice, AdvanceCharge or OtherExpenses into it.
        /// </summary>
        public decimal? TotalExpenses { get; set; }
        public decimal? UnitPrice { get; set; }
        public long? VehicleId { get; set; }
        public decimal? Volume { get; set; }
    }
}
