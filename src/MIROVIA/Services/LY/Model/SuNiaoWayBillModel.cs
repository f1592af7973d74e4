using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class SuNiaoWayBillModel : BaseModel
    {
        public int? Account { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Consignees { get; set; }
        public string GoodsName { get; set; }
        public long? Id { get; set; }
        public string Number { get; set; }
        public string PortNumber { get; set; }
        public string Postcode { get; set; }
        public long? SalerId { get; set; }
        public string Tel { get; set; }
        public string TrackNo { get; set; }
        public string VolumeCollection { get; set; }
    }
}
