/*
 * Carries an order with its container number, ship-to address and contact fields, order type and
 * status, quantity, volume and weight totals, and a list of volume lines; it also inherits the
 * members of BaseModel.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class DiPaiOrderModel : BaseModel
    {
        public string ContainerNo { get; set; }
        public long? CreaterId { get; set; }
        public string DeliveryMethodId { get; set; }
        public long? Id { get; set; }
        public string Number { get; set; }
        public string OrderType { get; set; }
        /// <summary>
        /// The totals on this class are separate fields and are not computed from these lines here.
        /// </summary>
        public List<DiPaiOrderVolume> OrderVolumes { get; set; }
        public string PartitionArea { get; set; }
        public decimal? QTY { get; set; }
        public string Remarks { get; set; }
        public string ShipToADDR { get; set; }
        public string ShipToCity { get; set; }
        public string ShipToContact { get; set; }
        public string ShipToCountry { get; set; }
        public string ShipToPortCode { get; set; }
        public string ShipToPostCode { get; set; }
        public string ShipToState { get; set; }
        public string ShipToTel { get; set; }
        public string Status { get; set; }
        public decimal? Volume { get; set; }
        public decimal? Weight { get; set; }
    }
}
