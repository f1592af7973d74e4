/*
 * Holds several deliver ids as one string, plus a nullable line id.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送单轨迹
    /// </summary>
    public class DeliverTrackModel
    {
        public string DeliverIds { get; set; }
        public long? LineId { get; set; }
    }
}
