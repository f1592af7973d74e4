/*
 * Carries height, length, weight and width, all as strings rather than numbers.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class Volume
    {
        public string height { get; set; }
        public string length { get; set; }
        public string weight { get; set; }
        public string width { get; set; }
    }
}
