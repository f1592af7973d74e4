/*
 * Groups one parcel request: from and to parties, a parcel job, a reference, a requested tracking
 * number, and service level and service type strings.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class NinjavanPush
    {
        public From from { get; set; }
        public Parcel_job parcel_job { get; set; }
        public Reference reference { get; set; }
        public string requested_tracking_number { get; set; }
        public string service_level { get; set; }
        public string service_type { get; set; }
        public To to { get; set; }
    }
}
