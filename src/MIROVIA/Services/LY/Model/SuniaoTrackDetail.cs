/*
 * Holds one tracking entry, with occurDate kept as an unparsed string.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class SuniaoTrackDetail
    {
        public string comment { get; set; }
        public string occurDate { get; set; }
        public string trackArea { get; set; }
    }
}
