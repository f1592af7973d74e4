/*
 * Carries one delivery line with its driver, vehicle, charges and the delivery orders on it; as a
 * pure data model it has no behaviour, and every value may be null.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送路线视图
    /// </summary>
    public class V_DeliveryLineModel : BaseModel
    {
        public decimal? AdvanceCharge { get; set; }
        /// <summary>
        /// DeliveryId is one nullable id, while DeliveryIds holds ids as a single string that this
        /// class never parses.
        /// </summary>
        public long? DeliveryId { get; set; }
        public string DeliveryIds { get; set; }
        public long? DriverId { get; set; }
        public long? Id { get; set; }
        public string LineNumber { get; set; }
        public string Number { get; set; }
        public string OrderType { get; set; }
        /// <summary>
        /// The expense fields are independent nullable decimals; TotalExpenses is not computed from
        /// the others here.
        /// </summary>
        public decimal? OtherExpenses { get; set; }
        public long? SalerId { get; set; }
        public string Status { get; set; }
        public decimal? TotalExpenses { get; set; }
        public decimal? UnitPrice { get; set; }
        public long? VehicleId { get; set; }
        /// <summary>
        /// deliveryOrders stays null until a caller assigns a list.
        /// </summary>
        public List<V_DeliveryOrderModel> deliveryOrders { get; set; }
        /// <summary>
        /// 区域
        /// </summary>
        public string Area { get; set; }

        /// <summary>
        /// DeliveryDateInfo
        /// </summary>
        public string DeliveryDateInfo { get; set; }

        /// <summary>
        /// DriverIC
        /// </summary>
        public string DriverIC { get; set; }

        /// <summary>
        /// DriverName
        /// </summary>
        public string DriverName { get; set; }

        /// <summary>
        /// DriverTel
        /// </summary>
        public string DriverTel { get; set; }

        /// <summary>
        /// PickUpTime
        /// </summary>
        public DateTime? PickUpTime { get; set; }
    }
}
