/*
 * Describes a waybill view that extends BaseModel, so one object carries both waybill fields such
 * as number, consignee, tracking number, weight and package volumes and the inherited query,
 * paging and token fields.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class AlfredWayBillModel : BaseModel
    {
        public string Address { get; set; }
        public string Consignees { get; set; }
        public long? Id { get; set; }
        public long? ModifierId { get; set; }
        public string Number { get; set; }
        public string Remarks { get; set; }
        public long? SalerId { get; set; }
        public string Status { get; set; }
        public string Tel { get; set; }
        public string TrackNo { get; set; }
        public List<WayBillVolumeModel> VolumeCollection { get; set; }
        public decimal? Weight { get; set; }
    }
}
