/*
 * One package's height, length, width and weight, held as strings rather than numbers.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class orderVolumeParam
    {
        public string volume_height { get; set; }
        public string volume_length { get; set; }
        public string volume_weight { get; set; }
        public string volume_width { get; set; }
    }
}
