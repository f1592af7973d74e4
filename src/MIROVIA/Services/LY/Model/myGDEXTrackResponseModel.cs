/*
 * Track response pairing string s with r, a myGDEXTrackResult.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class myGDEXTrackResponseModel
    {
        public myGDEXTrackResult r { get; set; }
        public string s { get; set; }
    }
}
