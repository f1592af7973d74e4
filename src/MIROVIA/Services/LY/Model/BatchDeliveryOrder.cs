/*
 * Carries a batch operation on delivery orders. Ids holds the targets as a single string,
 * OperationType names the action, and the other fields hold the values it may need, such as time,
 * pickup address, images and remarks.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送单批量操作
    /// </summary>
    public class BatchDeliveryOrder
    {
        public string ContainerNo { get; set; }
        public string Ids { get; set; }
        public List<string> ImageList { get; set; }
        public string IsSelfPickup { get; set; }
        public string IsShowAddress { get; set; }
        public string Number { get; set; }
        public string OperationTime { get; set; }
        public string OperationType { get; set; }
        public long? PickupAddressId { get; set; }
        public string Remarks { get; set; }
        public string Token { get; set; }
        public string UrgentLevel { get; set; }
    }
}
