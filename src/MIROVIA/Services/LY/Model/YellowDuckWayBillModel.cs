/*
 * Adds to the BaseModel members the consignee address and contact, goods name, marks, port,
 * freight, piece count, weight, declared value and a list of volume entries.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class YellowDuckWayBillModel : BaseModel
    {
        public int? Account { get; set; }
        public decimal? ActualDeclaredValue { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// ChargeVolume is a string while Weight and Freight are nullable decimals.
        /// </summary>
        public string ChargeVolume { get; set; }
        public string City { get; set; }
        public string Consignees { get; set; }
        public string Email { get; set; }
        public decimal? Freight { get; set; }
        public string GoodsName { get; set; }
        public long? Id { get; set; }
        public string Marks { get; set; }
        public long? ModifierId { get; set; }
        public string Number { get; set; }
        public string PortName { get; set; }
        public string PortNumber { get; set; }
        public string Postcode { get; set; }
        public decimal? QTY { get; set; }
        public long? SalerId { get; set; }
        public string State { get; set; }
        public string Tel { get; set; }
        /// <summary>
        /// Each entry is a WayBillVolumeModel; the list stays null until set.
        /// </summary>
        public List<WayBillVolumeModel> VolumeCollection { get; set; }
        public decimal? Weight { get; set; }
    }
}
