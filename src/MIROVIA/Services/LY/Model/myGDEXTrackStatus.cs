/*
 * One status entry: scan date, location and status detail, all kept as strings.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class myGDEXTrackStatus
    {
        public string dateScan { get; set; }
        public string location { get; set; }
        public string statusDetail { get; set; }
    }
}
