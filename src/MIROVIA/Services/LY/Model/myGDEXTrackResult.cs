/*
 * Holds the list of myGDEXTrackStatus entries in cnDetailStatusList.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class myGDEXTrackResult
    {
        public List<myGDEXTrackStatus> cnDetailStatusList { get; set; }
    }
}
