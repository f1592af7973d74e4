/*
 * Holds one scan entry: the station, the time as a string, and a remark.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class PodInfoDTOListItem
    {
        public string remark { get; set; }
        public string scanStation { get; set; }
        public string scanTime { get; set; }
    }
}
