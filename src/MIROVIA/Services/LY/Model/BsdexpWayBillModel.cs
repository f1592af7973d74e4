/*
 * Carries a record's address fields, customer and channel account names, status, and two child
 * lists of express and volume rows; it contains no logic.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class BsdexpWayBillModel : BaseModel
    {
        public string Address { get; set; }
        public string ChannelAccount { get; set; }
        public string City { get; set; }
        public string Company { get; set; }
        public string Consignees { get; set; }
        public string CustomerName { get; set; }
        /// <summary>
        /// Like VolumeCollection, this list stays null until set; nothing here creates either list.
        /// </summary>
        public List<WayBillExpressModel> ExpressCollection { get; set; }
        public long? Id { get; set; }
        public string Number { get; set; }
        public string PortNumber { get; set; }
        public string Postcode { get; set; }
        public long? SalerId { get; set; }
        public string State { get; set; }
        public string Status { get; set; }
        public List<WayBillVolumeModel> VolumeCollection { get; set; }
    }
}
