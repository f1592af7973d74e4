/*
 * Holds a waybill with address parts, goods name, weight, quantity and declared value, plus nested
 * express and volume collections. CreateDate is kept as a string. The numeric fields are nullable,
 * so a missing value stays null instead of becoming zero.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class TdbomsWayBillModel
    {
        public decimal? ActualDeclaredValue { get; set; }
        public string Address { get; set; }
        public string Area { get; set; }
        public string City { get; set; }
        public string CreateDate { get; set; }
        public List<WayBillExpressModel> ExpressCollection { get; set; }
        public string GoodsName { get; set; }
        public long? Id { get; set; }
        public string Number { get; set; }
        public string PortNumber { get; set; }
        public decimal? QTY { get; set; }
        public string State { get; set; }
        public List<WayBillVolumeModel> VolumeCollection { get; set; }
        public decimal? Weight { get; set; }
    }
}
