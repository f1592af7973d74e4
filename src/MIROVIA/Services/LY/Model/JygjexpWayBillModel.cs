/*
 * Extends BaseModel with a waybill record. It holds consignee address and contact fields, channel
 * supplier identifiers, status, tracking number, quantity and weight, and three child lists for
 * declarations, express numbers and volumes.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class JygjexpWayBillModel : BaseModel
    {
        public string Address { get; set; }
        public string Area { get; set; }
        public long? ChannelSupplierId { get; set; }
        public string ChannelSupplierNumber { get; set; }
        public string City { get; set; }
        public string Company { get; set; }
        public string Consignees { get; set; }
        public string CustomerName { get; set; }
        /// <summary>
        /// The three collections are reference properties with no initializer, so they are null
        /// until set. Any code that walks DeclareCollection, ExpressCollection or VolumeCollection
        /// has to handle null as well as an empty list.
        /// </summary>
        public List<WayBillDeclareModel> DeclareCollection { get; set; }
        public string Email { get; set; }
        public List<WayBillExpressModel> ExpressCollection { get; set; }
        public long? Id { get; set; }
        public string Number { get; set; }
        public string OrderType { get; set; }
        public string PortNumber { get; set; }
        public string Postcode { get; set; }
        /// <summary>
        /// QTY is a decimal here while JygjexpModel.pieces is an int, so copying between them needs
        /// an explicit conversion.
        /// </summary>
        public decimal? QTY { get; set; }
        public long? SalerId { get; set; }
        public string State { get; set; }
        public string Status { get; set; }
        public string SupplierCode { get; set; }
        public string Tel { get; set; }
        public string TrackNo { get; set; }
        public List<WayBillVolumeModel> VolumeCollection { get; set; }
        public decimal? Weight { get; set; }
    }
}
