/*
 * Plain record of one track step: its date as text, plus two names.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class V_DiPaiOrderTrackModel
    {
        public string CreateDate { get; set; }
        public string TrackEnName { get; set; }
        public string TrackName { get; set; }
    }
}
