/*
 * Extends BaseModel with a waybill record: consignee address and phone, goods name, declared
 * value, weight, two quantity fields, status, several number fields and a list of declarations.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class KerryWayBillModel : BaseModel
    {
        public int? Account { get; set; }
        public decimal? ActualDeclaredValue { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Consignees { get; set; }
        public List<WayBillDeclareModel> DeclareCollection { get; set; }
        public string GoodsName { get; set; }
        public long? Id { get; set; }
        public long? ModifierId { get; set; }
        public string Number { get; set; }
        public string PortNumber { get; set; }
        public string Postcode { get; set; }
        public decimal? QTY { get; set; }
        public string ReferenceNumber { get; set; }
        public string State { get; set; }
        public string Status { get; set; }
        public string SysmBOL { get; set; }
        public string Tel { get; set; }
        /// <summary>
        /// TrackNO and TrackingNumber are two independent properties, so setting one leaves the
        /// other unchanged.
        /// </summary>
        public string TrackNO { get; set; }
        public string TrackingNumber { get; set; }
        public decimal? WQTY { get; set; }
        public decimal? Weight { get; set; }
    }
}
