using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class JunChuanWayBillModel : BaseModel
    {
        public string Address { get; set; }
        public string AssignedBranch { get; set; }
        public string ChannelSupplierName { get; set; }
        public string City { get; set; }
        public string Company { get; set; }
        public string Consignees { get; set; }
        public string CustomerName { get; set; }
        public List<WayBillExpressModel> ExpressCollection { get; set; }
        public string GoodsName { get; set; }
        public long? Id { get; set; }
        public string Ids { get; set; }
        public string Marks { get; set; }
        public long? ModifierId { get; set; }
        public string Number { get; set; }
        public string PortNumber { get; set; }
        public string Postcode { get; set; }
        public string PrimarySortingCode { get; set; }
        public decimal? QTY { get; set; }
        public long? SalerId { get; set; }
        public string SecondarySortingCode { get; set; }
        public string State { get; set; }
        public string Status { get; set; }
        public string Tel { get; set; }
        public string Token { get; set; }
        public string TrackNo { get; set; }
        public decimal? UnitPrice { get; set; }
        public List<WayBillVolumeModel> VolumeCollection { get; set; }
        public decimal? Weight { get; set; }
    }
}
