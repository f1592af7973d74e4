/*
 * Holds a status update keyed by a nullable shipper ID and an order reference. The timestamp stays
 * unparsed text.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class Track_ReceiveModel
    {
        public long? shipper_id { get; set; }
        public string shipper_order_ref_no { get; set; }
        public string status { get; set; }
        public string timestamp { get; set; }
    }
}
