using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class PustTrackModel
    {

        public int? AWBNum { get; set; }
        public DateTime? ActionDateTime { get; set; }
        public string Location { get; set; }
        public string ReceivedBy { get; set; }
        public string Remarks { get; set; }
        public int? Status { get; set; }
        public int? container_num { get; set; }
    }
}
