/*
 * Holds an integer ReturnValue and a list of TrackingEventList items, which stays null until set.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// CNE轨迹接口返回
    /// </summary>
    public class CNEMes
    {
        public int ReturnValue { get; set; }
        public List<TrackingEventList> trackingEventList { get; set; }
    }
}
