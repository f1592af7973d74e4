using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class ItdidaWayBillModel : BaseModel
    {
        public string Address { get; set; }
        public string Area { get; set; }
        public string ChannelAccount { get; set; }
        public string ChannelNumber { get; set; }
        public string ChannelRemark { get; set; }
        public string ChannelSupplierRemark { get; set; }
        public string City { get; set; }
        public string Company { get; set; }
        public string Consignees { get; set; }
        public string CustomerName { get; set; }
        public string Email { get; set; }
        public DateTime? EstimatedArrivalDate { get; set; }
        public List<WayBillExpressModel> ExpressCollection { get; set; }
        public string GoodsEnName { get; set; }
        public string GoodsName { get; set; }
        public long? Id { get; set; }
        public string InsideNO { get; set; }
        public string Marks { get; set; }
        public string Number { get; set; }
        public string OrderType { get; set; }
        public string PortNumber { get; set; }
        public string Postcode { get; set; }
        public decimal? QTY { get; set; }
        public long? SalerId { get; set; }
        public string ShipmentPortName { get; set; }
        public string State { get; set; }
        public string Status { get; set; }
        public string SupplierCode { get; set; }
        public string Tel { get; set; }
        public string TrackNo { get; set; }
        public decimal? Volume { get; set; }
        public List<WayBillVolumeModel> VolumeCollection { get; set; }
        public decimal? Weight { get; set; }
    }
}
